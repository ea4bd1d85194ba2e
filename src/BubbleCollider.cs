/*
 * Sits on a bubble's collider object so that World's raycast hit can reach the owning Bubble.
 */
using UnityEngine;

public class BubbleCollider : MonoBehaviour
{
    [SerializeField] 
    private Bubble bubble;

    public Bubble GetBubble()
    {
        return this.bubble;
    }
}
