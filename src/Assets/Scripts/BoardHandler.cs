/*
 * Builds the game board from BoardData: for each category, one header followed by one button per
 * row. It keeps each button's colour in step with its question's state. Buttons and answered flags
 * share one column-major index, and answered questions count toward the end-of-board multiplier.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class BoardHandler : MonoBehaviour, IClick
{
    [SerializeField] private QuestionHandler questionHandler;
    [SerializeField] private Transform boardHolder;
    [SerializeField] private GameObject headerPrefab;
    [SerializeField] private GameObject questionPrefab;

    private BoardData board;
    private BoardButtonScript[] buttons;
    private bool[] answered;

    public void SetUp(BoardData _board)
    {
        board = _board;
        // The index is column * rows + row, so with 5 rows, column 2, row 3 is entry 13.
        buttons = new BoardButtonScript[board.categorieNames.Length * board.rows];
        answered = new bool[buttons.Length];

        for (int i = 0; i < board.categorieNames.Length; i++)
        {
            TMP_Text header = Instantiate(headerPrefab, boardHolder).GetComponent<TMP_Text>();
            header.text = board.categorieNames[i];
            header.color = ToColor(board.colorHeader);

            for (int j = 0; j < board.rows; j++)
            {
                // Each header is followed by its category's buttons, so the holder's children run
                // column by column.
                buttons[i * board.rows + j] = Instantiate(questionPrefab, boardHolder).GetComponent<BoardButtonScript>();
                buttons[i * board.rows + j].StartUp(this, board.punkte[i * board.rows + j], ToColor(board.colorQuestion), j, i);
            }
        }
    }

    /// <summary>
    /// Uses only the first three values; alpha stays 1.
    /// </summary>
    private static Color ToColor(float[] _color)
    {
        return new Color(_color[0], _color[1], _color[2]);
    }

    public void Click(int _info, int clickId = 0)
    {
    }

    public void Click(int _inf1, int _inf2, int clickId = 0)
    {
        // Only the server opens questions; a click on a client does nothing.
        if (!questionHandler.isServer)
        {
            return;
        }

        questionHandler.OpenQuestionPanel(_inf1, _inf2);
    }

    public void QuestionOpened(int _collum, int _row)
    {
        buttons[_collum * board.rows + _row].SetColor(ToColor(board.colorHeader));
    }

    public void QuestionAnswered(int _collum, int _row)
    {
        answered[_collum * board.rows + _row] = true;
        buttons[_collum * board.rows + _row].SetColor(ToColor(board.colorAnswered));
    }

    public void QuestionClosed(int _collum, int _row)
    {
        // Closing without an answer gives the question its normal colour back; answered questions
        // keep the answered colour.
        if (!answered[_collum * board.rows + _row])
        {
            buttons[_collum * board.rows + _row].SetColor(ToColor(board.colorQuestion));
        }
    }

    public float GetMultiplier()
    {
        // Counts the unanswered questions. With 25 questions and moreForLast 3, the last
        // multiplier applies once 22 are answered.
        return answered.Count(a => !a) <= board.moreForLast ? board.lastMultiplier : 1;
    }

    public float GetStrafeMultiplier()
    {
        return board.strafeMultiplier;
    }
}
