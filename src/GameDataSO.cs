/*
 * Asset holding the rate of in-game days per real second, which GameManager multiplies by
 * deltaTime each playing frame.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/GameDataScriptableObjects", order = 1)]
public class GameDataSO : ScriptableObject
{
    public float DaysIncreasEachSeconds = 3f;
}
