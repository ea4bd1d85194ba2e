using UnityEngine;

/// <summary>
/// Marker attribute; the shown code only tags a field with it.
/// </summary>
public class DisplayWithoutEdit : PropertyAttribute { }
