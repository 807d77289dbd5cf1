/*
 * Represents one entry in the editor's board list, showing a board name and a ready mark. Click
 * passes the stored name to the CreateScript given in StartUp, and delete passes the name together
 * with the stored list index.
 */
using TMPro;
using UnityEngine;

public class BoardItemScript : MonoBehaviour {
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private GameObject readyMark;

    private CreateScript createScript;
    private string boardName;
    private int boardIndex;

    public void StartUp(CreateScript _createScript, string _name, int _index) {
        createScript = _createScript;
        boardName = _name;
        nameText.text = _name;
        SetBoardIndex(_index);
    }

    public void IsReady(bool _ready) {
        readyMark.SetActive(_ready);
    }

    public void SetBoardIndex(int _index) {
        boardIndex = _index;
    }

    public void Click() {
        createScript.BoardClick(boardName);
    }

    public void Delete() {
        createScript.DeleteBoard(boardName, boardIndex);
    }
}
