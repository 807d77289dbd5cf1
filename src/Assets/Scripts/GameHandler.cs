/*
 * Central game state for one peer. The server loads the board and sends it to everyone, and each
 * peer then sizes its score table and sets up players and board from it. It also holds the player
 * count, own id, team mode, colours, panel switching, loading screens and score totals that the
 * other handlers read.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class GameHandler : NetworkBehaviour
{
    [Header("Managers")]
    [SerializeField] private PlayerHandler playerHandler;
    [SerializeField] private BoardHandler boardHandler;

    [Header("Panels")]
    [SerializeField] private GameObject boardPanel;
    [SerializeField] private GameObject questionPanel;
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private GameObject hostLoadingScreen;
    [SerializeField] private Slider loadingBar;

    /// <summary>
    /// These defaults stay in effect unless the scene sets other colours.
    /// </summary>
    [Header("Colors")]
    [SerializeField] private Color buzzerReadyColor = new Color(0.15f, 0.6f, 0.15f);
    [SerializeField] private Color buzzerPressedColor = new Color(0.2f, 0.4f, 0.9f);
    [SerializeField] private Color buzzerDeactiveColor = new Color(0.4f, 0.4f, 0.4f);
    /// <summary>
    /// Four team colours, reused in turn when there are more teams.
    /// </summary>
    [SerializeField] private Color[] teamColors = { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.9f), new Color(0.2f, 0.7f, 0.2f), new Color(0.9f, 0.8f, 0.1f) };

    private BoardData board;
    private int playerAnzahl;
    private int myId;
    private int[] punkte;

    public void StartUp(string _boardName, int _playerAnzahl, int _myId)
    {
        playerAnzahl = _playerAnzahl;
        myId = _myId;

        // Only the server loads the board; other peers wait for BoardRpc.
        if (isServer)
        {
            BoardRpc(BoardSaver.LoadBoard(Application.persistentDataPath + "/Boards/" + _boardName));
        }
    }

    [ClientRpc]
    private void BoardRpc(BoardData _board)
    {
        // board must be set before GetAnzahlItems, which reads team mode from it; punkte gets one
        // slot per player, or per team in team mode.
        board = _board;
        punkte = new int[playerHandler.GetAnzahlItems()];

        playerHandler.SetUp();
        boardHandler.SetUp(board);
    }

    public int GetPlayerAnzahl()
    {
        return playerAnzahl;
    }

    public int GetMyId()
    {
        return myId;
    }

    public bool IsTeamMode()
    {
        return board.teamModus;
    }

    public int GetMyTeamId()
    {
        // In team mode, ids pair up: players 0 and 1 are team 0, and players 2 and 3 are team 1.
        return IsTeamMode() ? myId / 2 : myId;
    }

    public string GetCategorieName(int _collum)
    {
        return board.categorieNames[_collum];
    }

    public Color GetQuestionColor()
    {
        return new Color(board.colorQuestion[0], board.colorQuestion[1], board.colorQuestion[2]);
    }

    public Color GetBonusQuestionColor()
    {
        return new Color(board.colorDuelQuestion[0], board.colorDuelQuestion[1], board.colorDuelQuestion[2]);
    }

    public Color GetBuzzerReadyColor()
    {
        return buzzerReadyColor;
    }

    public Color GetBuzzerPressedColor()
    {
        return buzzerPressedColor;
    }

    public Color GetBuzzerDeactiveColor()
    {
        return buzzerDeactiveColor;
    }

    public Color GetTeamColor(int _teamId)
    {
        // Wraps around, so team 5 gets the second colour.
        return teamColors[_teamId % teamColors.Length];
    }

    public void SwitchQuestionPanel(bool _question)
    {
        boardPanel.SetActive(!_question);
        questionPanel.SetActive(_question);
    }

    [ClientRpc]
    public void LoadRpc(bool _loading)
    {
        // The host returns early and shows its own screen through ShowLoading.
        if (isServer)
        {
            return;
        }

        loadingScreen.SetActive(_loading);
    }

    public void ShowLoading(bool _loading)
    {
        hostLoadingScreen.SetActive(_loading);
    }

    public void ShowLoadingBar(bool _show)
    {
        loadingBar.gameObject.SetActive(_show);
    }

    public void SetLoadingBar(int _percent)
    {
        loadingBar.value = _percent;
    }

    public int AddPlayerPunkte(int _teamId, int _punkte)
    {
        // _teamId is a score slot index: a team in team mode and a player otherwise. The new total
        // is returned.
        punkte[_teamId] += _punkte;
        return punkte[_teamId];
    }

    [ClientRpc]
    public void PunkteChangedRPC(int _teamId, int _punkte, int _richtung)
    {
        playerHandler.SetPunkte(_teamId, _punkte);
    }
}
