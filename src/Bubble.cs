/*
 * Runs one pooled bubble, which grows from MinSize to MaxSize over a random time, shrinks while
 * the player holds it, and becomes ready to pop once a hold has brought it down to MinSize. World
 * calls Setup when the bubble leaves the pool, HoldBubble on each frame the mouse holds it, and
 * ReleaseBubble when the hold ends. While its size fraction is above the configured threshold, the
 * bubble feeds damage into GameManager's bar for its type every frame. It also registers itself
 * once as a damage maker for that type. A looping FMOD riot sound follows the size, and a reduce
 * sound plays during a hold.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Pairs a bubble type with the material its renderers get; BubbleSO.BubbleMats lists these pairs.
/// </summary>
[Serializable]
public class BubbleMat
{
    public BubbleType Type;
    public Material Material;
}

public class Bubble : MonoBehaviour
{
    [SerializeField]
    private Renderer[] renderers;
    [SerializeField]
    private GameObject root;
    [SerializeField]
    private GameObject bubblesRoot;
    [SerializeField]
    private GameObject bubbleModel;
    [SerializeField]
    private Collider collider;

    /// <summary>
    /// Read from the GameManager singleton on every access, so all bubbles share one config asset.
    /// </summary>
    private BubbleSO bubbleData => Singleton<GameManager>.Instance.BubbleData;

    /// <summary>
    /// Filled once in Awake; Reset looks up the material for the chosen type here.
    /// </summary>
    private Dictionary<BubbleType, BubbleMat> BubbleMatsDict = new Dictionary<BubbleType, BubbleMat>();

    /// <summary>
    /// Seconds needed to grow from MinSize to MaxSize, drawn again on each Reset; -1 until then.
    /// </summary>
    private float timeToReachMaxSize = -1;
    /// <summary>
    /// How much t advances per second.
    /// </summary>
    private float deltaIncrease = -1;
    private float startScale = -1;
    private float currentScale = -1;
    private bool isHeld;
    private bool isMakingDamage;
    private FMOD.Studio.EventInstance bubbleRiotInstance;
    /// <summary>
    /// Lerp position between MinSize (0) and MaxSize (1); ReleaseBubble rebuilds it from the
    /// current scale so growth resumes from the held size.
    /// </summary>
    private float t;
    private FMOD.Studio.EventInstance bubbleReduceInstance;

    public bool CanIncreaseSize => currentScale < bubbleData.MaxSize;
    public bool CanDecreaseSize => currentScale > bubbleData.MinSize;
    public bool CanBeDestroyed { get; private set; }
    public int BubbleId { get; private set; }
    public BubbleType BubbleType { get; private set; }

    /// <summary>
    /// Needs MaxSize to differ from MinSize; for example, with Min 0.5, Max 2.5 and a scale of 2,
    /// the fraction is 1.5 / 2 = 0.75.
    /// </summary>
    public float SizePercentage => (currentScale - bubbleData.MinSize) / (bubbleData.MaxSize - bubbleData.MinSize);
    

    private void Awake()
    {
        // World uses this as the key in its bubble dictionaries; it is set once per object, so a
        // pooled bubble keeps the same id on every reuse.
        this.BubbleId = Guid.NewGuid().GetHashCode();
        
        //Initialize
        foreach (var mat in this.bubbleData.BubbleMats)
        {
            // Add throws if BubbleMats lists the same type twice.
            BubbleMatsDict.Add(mat.Type, mat);
        }

        // Created here, not in Start: World calls Setup, which starts it, as soon as the bubble
        // leaves the pool, before its Start has run.
        this.bubbleRiotInstance = RuntimeManager.CreateInstance("event:/bubble_riot");
    }

    public void Setup()
    {
        Reset();
        // The riot event created in Awake is started on every Setup, each time the bubble leaves
        // the pool.
        this.bubbleRiotInstance.start();
    }

    /// <summary>
    /// A bubble going back to the pool, popped or cleared by World.ResetAll while still held, stops
    /// its sounds; Setup starts the riot again.
    /// </summary>
    private void OnDisable()
    {
        this.bubbleRiotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        this.bubbleReduceInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    private void Reset()
    {
        // Restores a reused pooled bubble to its starting state, with a fresh growth time, type
        // and material.
        this.SetCurrentScale(this.bubbleData.MinSize);
        this.GenerateTimeToReachMaxSize();
        this.collider.enabled = true;
        this.t = 0f;
        this.isHeld = false;
        this.isMakingDamage = false;
        this.CanBeDestroyed = false;
        this.collider.transform.localScale = new Vector3(this.bubbleData.MaxSize, this.bubbleData.MaxSize, this.bubbleData.MaxSize);
        
        //new material
        this.BubbleType = (BubbleType) UnityEngine.Random.Range(1, 4);

        foreach (var renderer in this.renderers)
        {
            // sharedMaterial assigns the asset material itself instead of a per-renderer copy.
            renderer.sharedMaterial = BubbleMatsDict[this.BubbleType].Material;
        }
    }
    
    private void SetCurrentScale(float scale)
    {
        currentScale = scale;
        this.root.transform.localScale = new Vector3(this.currentScale, this.currentScale, this.currentScale);
    }
    
    private void GenerateTimeToReachMaxSize()
    {
        // The float overload can return either bound. With MinTime 4 and MaxTime 8, a draw of 5
        // gives deltaIncrease 0.2, so t reaches 1 after 5 seconds.
        timeToReachMaxSize = UnityEngine.Random.Range(this.bubbleData.MinTime, this.bubbleData.MaxTime);
        deltaIncrease = 1f / timeToReachMaxSize;
    }

    private void Update()
    {
        // Growth, damage and the sound parameter all stay frozen outside a round.
        if (!Singleton<GameManager>.Instance.IsPlaying) return;

        this.bubbleRiotInstance.setParameterByName("bubble_instensity", 100f * SizePercentage);
        
        //GROW OVER TIME
        if (!isHeld && CanIncreaseSize)
        {
            // The size is taken from t before t advances, so the scale trails t by one frame.
            float size = Mathf.Lerp(this.bubbleData.MinSize, this.bubbleData.MaxSize, t);
            SetCurrentScale(size);
            t += deltaIncrease * Time.deltaTime;
            t = Mathf.Clamp01(t);
        }
        
        //DAMAGE
        //fill the bar
        if (SizePercentage > this.bubbleData.ThresholdToIncreaseBar)
        {
            // The flag makes the counter go up once per crossing, and the else branch brings it
            // back down, so GameManager's count stays balanced.
            if (!isMakingDamage)
            {
                isMakingDamage = true;
                Singleton<GameManager>.Instance.AddDamageMakerCounter(this.BubbleType);
                RuntimeManager.PlayOneShot("event:/UI_alert");
            }
            
            // This runs every frame above the threshold, and MakeDamage scales by deltaTime, so
            // BarIncreaseAmount is points per second per bubble. Two bubbles of one type at 0.2
            // add 0.4 per second.
            Singleton<GameManager>.Instance.MakeDamage(this.BubbleType, this.bubbleData.BarIncreaseAmount);
        }
        else
        {
            if (isMakingDamage)
            {
                isMakingDamage = false;
                Singleton<GameManager>.Instance.RemoveDamageMakerCounter(this.BubbleType);
            }
        }
    }

    public void HoldBubble()
    {
        // Only the first frame of a hold creates and starts the reduce sound.
        if (!this.isHeld)
        {
            this.bubbleReduceInstance = RuntimeManager.CreateInstance("event:/bubble_reduce");
            this.bubbleReduceInstance.start();
            // Released now, as each hold makes a new instance: FMOD frees it once it is stopped.
            this.bubbleReduceInstance.release();
            this.bubbleReduceInstance.setParameterByName("bubble_instensity", 100f * (1f - SizePercentage));
        }

        this.isHeld = true;
        
        if (CanDecreaseSize)
        {
            // The shrink rate is MaxSize / DecreaseTime per second. With MaxSize 2 and
            // DecreaseTime 4, it shrinks 0.5 per second, so going from 2 to MinSize 0.5 takes 3
            // seconds.
            float scaleDecreaseAmount = this.bubbleData.MaxSize / this.bubbleData.DecreaseTime * Time.deltaTime;
            SetCurrentScale(Mathf.Max(this.currentScale - scaleDecreaseAmount, this.bubbleData.MinSize));
            this.bubbleReduceInstance.setParameterByName("bubble_instensity", 100f * (1f - SizePercentage));
        }
        else
        {
            // Set on the first held frame after the scale has reached MinSize; World checks this
            // right after the call and pops the bubble.
            this.CanBeDestroyed = true;
            this.bubbleReduceInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            this.bubbleRiotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }

    public void ReleaseBubble()
    {
        // With Min 0.5, Max 2.5 and a released scale of 1.5, t becomes 0.5, so growth continues
        // from there at the bubble's own rate.
        t = (currentScale - this.bubbleData.MinSize) / (this.bubbleData.MaxSize - this.bubbleData.MinSize);
        t = Mathf.Clamp01(t);
        isHeld = false;
        // Only the reduce sound stops; the riot sound keeps playing.
        this.bubbleReduceInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
}
