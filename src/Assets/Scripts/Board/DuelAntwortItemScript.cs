/*
 * Represents one answer row in the duel editor, holding an editable text and its position. Its
 * delete, switch and insert buttons forward that position to the shared CreateScript instance, and
 * SetIndex updates the position without rebuilding the row.
 */
using TMPro;
using UnityEngine;

public class DuelAntwortItemScript : MonoBehaviour {
    [SerializeField] private TMP_InputField antwortInput;
    [SerializeField] private GameObject einfuegenButton;

    private int index;

    public void StartUp(int _index, string _text) {
        SetIndex(_index);
        antwortInput.text = _text;
    }

    public void SetIndex(int _index) {
        index = _index;
    }

    public void ShowEinfuegen(bool _show) {
        einfuegenButton.SetActive(_show);
    }

    public string GetAntwortInput() {
        return antwortInput.text;
    }

    public void Delete() {
        CreateScript.Instance.DeleteDuelAnswer(index);
    }

    public void Switch() {
        CreateScript.Instance.SwitchDuelAnswer(index);
    }

    public void Einfuegen() {
        CreateScript.Instance.EinfuegenDuelAnswer(index);
    }
}
