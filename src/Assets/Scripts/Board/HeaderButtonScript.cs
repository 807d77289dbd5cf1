/*
 * A category header in the editor that reports its column to CreateScript when clicked.
 */
using TMPro;
using UnityEngine;

public class HeaderButtonScript : MonoBehaviour {
    public TMP_Text nameText;
    public int collum;

    public void Click() {
        CreateScript.Instance.CategorieClick(collum);
    }
}
