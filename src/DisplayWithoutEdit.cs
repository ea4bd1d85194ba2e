using UnityEngine;

/// <summary>
/// Marks a field to be shown in the inspector but not edited.
/// </summary>
public class DisplayWithoutEdit : PropertyAttribute { }
