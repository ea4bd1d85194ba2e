/*
 * Spawns and tracks bubbles during a round and handles left-mouse holds on them. Once
 * initialDelayToSpawn has passed since the last reset, it takes bubbles from the pool at spaced
 * random points on a sphere of worldData.radius. The gap between spawns shrinks from the maximum
 * toward the minimum. Live bubbles are tracked by id, position and type. Each frame the left
 * button is down, a raycast holds the bubble under the cursor and pops it once it is destroyable.
 * A frame with no hit releases the bubble held before. ResetAll returns every tracked bubble to
 * the pool and restarts the timers.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;

public class World : MonoBehaviour
{
    /// <summary>
    /// Used both as the pool tag and as the collider tag that the raycast checks.
    /// </summary>
    private const string BUBBLE_TAG = "Bubble";

    [SerializeField]
    private GameObject root;
    [SerializeField]
    private GameObject worldRoot;
    [SerializeField]
    private GameObject worldModel;
    [SerializeField]
    private GameObject bubblesRoot;
    [SerializeField]
    private ObjectPooler bubblesPooler;
    [SerializeField]
    private WorldSO worldData;
    /// <summary>
    /// Shown in the inspector only; it mirrors timeBetweenBubbles.
    /// </summary>
    [SerializeField, DisplayWithoutEdit] 
    private float CurrentSpawnTime;

    public bool CanSpawn => Time.time - startedTime >= worldData.initialDelayToSpawn;

    private float timeBetweenBubbles = 1;
    private float timeToSpawnBubbles;
    private float lastBubbleSpawnTime;
    private float startedTime;

    /// <summary>
    /// Keyed by BubbleId; bubblesPositions holds the matching spawn positions that are used for
    /// spacing.
    /// </summary>
    private Dictionary<int, Bubble> bubbles = new Dictionary<int, Bubble>();
    private Dictionary<int, Vector3> bubblesPositions = new Dictionary<int, Vector3>();
    /// <summary>
    /// The bubble held on the last hit frame, or null.
    /// </summary>
    private BubbleCollider currentBubbleCollider;
    
    private Dictionary<BubbleType, List<Bubble>> bubblesByType = new Dictionary<BubbleType, List<Bubble>>();

    public void ResetAll()
    {
        foreach (var pair in this.bubbles)
        {
            // Returning a bubble deactivates it, which stops its sounds. The maps are cleared
            // after the loop, because removing entries during enumeration would throw.
            this.OnBubbleDestroyed(pair.Value.gameObject);
        }
        
        this.bubbles.Clear();
        this.bubblesPositions.Clear();
        this.bubblesByType.Clear();
        this.Reset();
    }
    
    private void Reset()
    {
        // Each round starts at the longest spawn interval.
        this.timeBetweenBubbles = this.worldData.maxTimeBetweenBubbles;
        this.lastBubbleSpawnTime = Time.time;
        this.startedTime = Time.time;
        this.currentBubbleCollider = null;
    }

    void Update()
    {
        if (!Singleton<GameManager>.Instance.IsPlaying) return;
        if (CanSpawn)
        {
            // With a reduce speed of 1 and a range of 3 to 0.3, the interval falls by one second
            // per second and reaches 0.3 after 2.7 seconds of spawning.
            timeBetweenBubbles -= Time.deltaTime * this.worldData.timeBetweenBubblesReduceSpeed;
            timeBetweenBubbles = Mathf.Clamp(timeBetweenBubbles, this.worldData.minTimeBetweenBubbles, this.worldData.maxTimeBetweenBubbles);
            this.CurrentSpawnTime = timeBetweenBubbles;
        
            if (Time.time - lastBubbleSpawnTime > timeBetweenBubbles)
            {
                //SPAWN BUBBLE
                this.lastBubbleSpawnTime = Time.time;
                // Points are taken around the world origin and used as world positions; the
                // rotation faces away from root's position.
                Vector3 spawnPos = this.GetRandomPointOnSphere(
                                this.worldData.radius,
                                this.worldData.minBubbleDistance,
                                this.bubblesPositions.Values.ToList(),
                                this.worldData.maxBubblePosIteration
                    );
                Vector3 direction = spawnPos - this.root.transform.position;
                Quaternion rotation = Quaternion.LookRotation(direction.normalized);
                GameObject bubbleGO = this.bubblesPooler.SpawnFromPool(BUBBLE_TAG, spawnPos, rotation);
                // Null means the pool is empty. The spawn time has already been updated, so the
                // next try waits a full interval.
                if (bubbleGO != null)
                {
                    Bubble bubble = bubbleGO.GetComponent<Bubble>();
                    if (bubble != null)
                    {
                        // Setup must run first, because Reset picks the BubbleType that is read
                        // below.
                        bubble.Setup();
                        // Add throws if the id is already tracked.
                        bubbles.Add(bubble.BubbleId, bubble);
                        this.bubblesPositions.Add(bubble.BubbleId, bubble.transform.position);
                        //create the first key
                        if (bubblesByType.TryGetValue(bubble.BubbleType, out var bubbleTypeList))
                        {
                            bubbleTypeList.Add(bubble);
                        }
                        else
                        {
                            bubblesByType.Add(bubble.BubbleType, new List<Bubble>());
                            bubblesByType[bubble.BubbleType].Add(bubble);
                        }

                        RuntimeManager.PlayOneShot("event:/bubble_spawn");
                    }
                }
            }
        }
        

        //INPUT
        BubbleCollider hitBubbleCollider = null;
        if (Input.GetMouseButton(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            
            // Takes the nearest collider along the ray, with no distance limit.
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                if (hit.collider != null && hit.collider.CompareTag(BUBBLE_TAG))
                {
                    var bubbleCollider = hit.collider.GetComponent<BubbleCollider>();
                    if (bubbleCollider != null)
                    {
                        hitBubbleCollider = bubbleCollider;
                        this.currentBubbleCollider = bubbleCollider;
                        // Holding runs every frame under the cursor; the same frame checks whether
                        // this hold made the bubble poppable.
                        bubbleCollider.GetBubble().HoldBubble();
                        if (bubbleCollider.GetBubble().CanBeDestroyed)
                        {
                            //DESTROY BUBBLE
                            var bubble = this.currentBubbleCollider.GetBubble();
                            
                            //Remove the id in the dict
                            this.bubbles.Remove(bubble.BubbleId);
                            this.bubblesPositions.Remove(bubble.BubbleId);
                            
                            // The bubble is removed from all three maps before it goes back to the
                            // pool, so spacing and lookups no longer see it.
                            this.bubblesByType[bubble.BubbleType].Remove(bubble);
                            
                            this.OnBubbleDestroyed(bubbleCollider.GetBubble().gameObject);
                        }
                    }
                }
            }
        }

        // A frame with no bubble hit, whether the button is up or the cursor is off every bubble,
        // ends the previous hold.
        if (hitBubbleCollider == null && this.currentBubbleCollider != null)
        {
            this.currentBubbleCollider.GetBubble().ReleaseBubble();
            this.currentBubbleCollider = null;
        }
    }

    private void OnBubbleDestroyed(GameObject obj)
    {
        bubblesPooler.ReturnToPool(BUBBLE_TAG, obj);
    }

    /// <summary>
    /// Draws random points on a sphere of radius r around the origin, trying up to maxIterations
    /// times for one at least minDistance from every existing point. If none is found, it runs once
    /// more with a spacing of 2 and 1000 tries; that run returns its last candidate even if it is
    /// too close. Taking phi as acos of a uniform value in -1..1 spreads the points evenly over the
    /// surface instead of bunching them at the poles.
    /// </summary>
    private Vector3 GetRandomPointOnSphere(float r, float minDistance, List<Vector3> existingPoints, int maxIterations, bool recursive = true)
    {
        Vector3 pointPosition = new Vector3(0, 0, 0);
       
        int noPositionFoundCounter = 0;
        while (noPositionFoundCounter < maxIterations)
        {
            float theta = Random.Range(0, 2 * Mathf.PI);
            float phi = Mathf.Acos(Random.Range(-1f, 1f));
           
            float x = r * Mathf.Sin(phi) * Mathf.Cos(theta);
            float y = r * Mathf.Sin(phi) * Mathf.Sin(theta);
            float z = r * Mathf.Cos(phi);
           
            pointPosition = new Vector3(x, y, z);
            
            //CHECK THE DISTANCE TO EACH POINT, IF THE DISTANCE ARE CLOSER ITERATE AGAIN, ELSE RETURN NEW VECTOR
            bool isTooClose = false;
            foreach (var existingPoint in existingPoints)
            {
                if (Vector3.Distance(pointPosition, existingPoint) < minDistance)
                {
                    isTooClose = true;
                    break;
                }
            }
            if (!isTooClose)
            {
                return pointPosition;
            }
            
            //If code is at this line it means no suitable position was found
            noPositionFoundCounter++;
        }
        
        if (!recursive)
        {
            return pointPosition;
        }
        return this.GetRandomPointOnSphere(r, 2f, existingPoints, 1000, recursive: false);
    }

    private void PrintDebugList(string tag = "") { }
}
