// Replacement for the CUIColorPicker asset: a component holding the picked colour.
using UnityEngine;

public class CUIColorPicker : MonoBehaviour
{
    /// <summary>
    /// Setting Color only stores it; the asset's setter also redraws the picker.
    /// </summary>
    public Color Color { get; set; }
    public override string Describe() => Color.ToString();
}
