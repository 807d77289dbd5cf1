/*
 * A Unity component class declaring no fields or methods of its own.
 */
using UnityEngine;

public class SettingsScript : MonoBehaviour
{
}
