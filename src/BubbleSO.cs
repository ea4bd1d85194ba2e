/*
 * Asset with the bubble tuning that every Bubble reads through GameManager: size range, growth
 * time range, shrink time, materials per type and damage bar rates.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/BubbleScriptableObjects", order = 1)]
public class BubbleSO : ScriptableObject
{
    public float MinSize;
    public float MaxSize;
    public float MinTime;
    public float MaxTime;
    public float DecreaseTime;
    public List<BubbleMat> BubbleMats = new List<BubbleMat>();
    /// <summary>
    /// Compared with SizePercentage (0 to 1); above it, a bubble adds BarIncreaseAmount per second
    /// to its type's bar.
    /// </summary>
    public float ThresholdToIncreaseBar = 0.7f;
    public float BarIncreaseAmount = 0.2f;
    public float BarDecreaseAmount = 0.1f;
}
