/*
 * Represents one duel in the editor's duel list. Clicking loads the duel file with the stored
 * index from the current board folder and opens it; delete forwards the index to CreateScript.
 */
using TMPro;
using UnityEngine;

public class DuelItemScript : MonoBehaviour {
    [SerializeField] private TMP_Text nameText;

    private int index;

    public void StartUp(int _index, string _name, Duel _duel) {
        SetIndex(_index);
        SetName(_name);
    }

    public void SetIndex(int _index) {
        index = _index;
    }

    public void SetName(string _name) {
        nameText.text = _name;
    }

    public void Click() {
        CreateScript.Instance.OpenDuel(BoardSaver.LoadDuel(index));
    }

    public void Delete() {
        CreateScript.Instance.DeleteDuel(index);
    }
}
