/*
 * Represents one board cell showing a point value on a coloured background; a click reports the
 * cell's column and row to the handler given in StartUp.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoardButtonScript : MonoBehaviour {
    [SerializeField] private TMP_Text wertText;
    [SerializeField] private Image background;

    private IClick clickHandler;
    private int row;
    private int collum;

    public void StartUp(IClick _clickHandler, int _wert, Color _color, int _row, int _collum) {
        clickHandler = _clickHandler;
        row = _row;
        collum = _collum;
        SetWert(_wert);
        SetColor(_color);
    }

    public void SetWert(int _wert) {
        wertText.text = _wert.ToString();
    }

    public void SetColor(Color _color) {
        background.color = _color;
    }

    public void Click() {
        // The column goes first, matching BoardHandler's Click(_inf1, _inf2), which opens the
        // question at that column and row.
        clickHandler.Click(collum, row, 0);
    }
}
