/*
 * Represents one lineup entry in the question editor; its delete, switch and insert buttons
 * forward its lineupIndex to the shared CreateScript instance.
 */
using TMPro;
using UnityEngine;

public class LineUpItemScript : MonoBehaviour {
    public TMP_InputField lineUpInput;
    public GameObject einfuegenButton;
    public int lineupIndex;

    public void Delete() {
        CreateScript.Instance.DeleteLineUp(lineupIndex);
    }

    public void Switch() {
        CreateScript.Instance.SwitchLineUp(lineupIndex);
    }

    public void Einfuegen() {
        CreateScript.Instance.EinfuegenLineUp(lineupIndex);
    }
}
