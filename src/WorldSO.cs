/*
 * Asset with World's spawn settings: sphere radius, spawn interval range and its shrink rate,
 * minimum spacing with its number of placement tries, and the delay before spawning starts.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/WorldScriptableObjects", order = 1)]
public class WorldSO : ScriptableObject
{
    public float radius = 1f;
    public float minTimeBetweenBubbles = 0.3f;
    public float maxTimeBetweenBubbles = 3f;
    public float timeBetweenBubblesReduceSpeed = 1f;
    public float minBubbleDistance = 10f;
    public int maxBubblePosIteration = 10;
    public float initialDelayToSpawn = 5f;
}
