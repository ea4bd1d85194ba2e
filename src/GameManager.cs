/*
 * Holds the round state: the playing flag, a damage bar from 0 to 100 per bubble type, the number
 * of bubbles damaging each type, and the in-game day count. Bubbles report through MakeDamage and
 * the damage-maker counters. Update lowers bars that no bubble is feeding, advances days and sets
 * the FMOD revolt_level parameter. Events tell UIManager about bar values, day changes, round
 * start and game over. A bar that reaches 100 ends the round; StartGame and GoToMainMenu clear the
 * world through World.ResetAll.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class GameManager : Singleton<GameManager>
{
    [SerializeField]
    private BubbleSO bubbleData;
    [SerializeField]
    private WorldSO worldData;
    [SerializeField]
    private GameDataSO gameData;
    [SerializeField]
    private World world;
    
    public bool IsPlaying { get; private set; } = false;

    /// <summary>
    /// Bar value per type, kept between 0 and 100.
    /// </summary>
    private Dictionary<BubbleType, float> points = new Dictionary<BubbleType, float>();
    /// <summary>
    /// Number of bubbles of each type currently above the damage threshold; decay is applied only
    /// to types with a count of 0.
    /// </summary>
    private Dictionary<BubbleType, int> bubblesMakingDamage = new Dictionary<BubbleType, int>();
    private FMOD.Studio.EventInstance bgmPlayInstance;

    public BubbleSO BubbleData => bubbleData;
    public WorldSO WorldData => worldData;
    public GameDataSO GameData => gameData;
    public float CurrentDays { get; private set; }
    /// <summary>
    /// Whole days elapsed, truncated; 4.9 gives 4.
    /// </summary>
    public int TotalDays => (int)CurrentDays;
    public Action OnGameStart;
    public Action OnGameOver;

    public Action<BubbleType, float> OnBarValueChange;
    public Action<int> OnDaysChanged;

    private void Start()
    {
        CurrentDays = 0f;
        OnDaysChanged?.Invoke(0);
        this.ResetPoints();
        // Created once here; GoToMainMenu starts the same instance again after GameOver has faded
        // it out.
        bgmPlayInstance = RuntimeManager.CreateInstance("event:/bgm_play");
        bgmPlayInstance.start();
    }

    private float GetRiotIntensity()
    {
        if (!IsPlaying) return 0f;

        // While playing, the intensity is the highest of the three bars (0 to 100); outside a
        // round it is 0.
        return Mathf.Max(points[BubbleType.Type1], points[BubbleType.Type2], points[BubbleType.Type3]);
    }

    public void ResetPoints()
    {
        // Builds new dictionaries with all three types at 0, so the lookups in GetRiotIntensity
        // and Update always find their keys.
        points = new Dictionary<BubbleType, float>();
        points.Add(BubbleType.Type1, 0);
        points.Add(BubbleType.Type2, 0);
        points.Add(BubbleType.Type3, 0);
        
        bubblesMakingDamage = new Dictionary<BubbleType, int>();
        bubblesMakingDamage.Add(BubbleType.Type1, 0);
        bubblesMakingDamage.Add(BubbleType.Type2, 0);
        bubblesMakingDamage.Add(BubbleType.Type3, 0);
    }

    public void StartGame()
    {
        // Bars and days are zeroed by Start and GoToMainMenu, not here. The world is cleared
        // before IsPlaying turns on, so no frame runs with old bubbles.
        this.world.ResetAll();
        OnGameStart?.Invoke();
        IsPlaying = true;
    }

    public void GoToMainMenu()
    {
        IsPlaying = false;
        this.ResetPoints();
        CurrentDays = 0f;
        OnDaysChanged?.Invoke(0);
        this.world.ResetAll();
        bgmPlayInstance.start();
    }

    public void MakeDamage(BubbleType type, float damage)
    {
        // damage is per second: at 0.2 and 60 fps, each call adds about 0.0033.
        points[type] += damage * Time.deltaTime;
        points[type] = Mathf.Clamp(points[type], 0, 100);
        TriggerBarValueChangeEvent(type);

        if (points[type] >= 100)
        {
            // GameOver clears IsPlaying, so later bubble Updates in the same frame return before
            // calling here again.
            this.GameOver();
            RuntimeManager.PlayOneShot("event:/bgm_end");
        }
    }

    private void TriggerBarValueChangeEvent(BubbleType type)
    {
        this.OnBarValueChange?.Invoke(type, points[type]);
    }

    private void GameOver()
    {
        this.OnGameOver?.Invoke();
        IsPlaying = false;
        bgmPlayInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public void AddDamageMakerCounter(BubbleType type)
    {
        // There is no guard here; calls are paired by the isMakingDamage flag in Bubble.
        bubblesMakingDamage[type]++;
    }
    public void RemoveDamageMakerCounter(BubbleType type)
    {
        bubblesMakingDamage[type]--;
    }

    void Update()
    {
        // Set every frame, including outside a round, where the value is 0.
        RuntimeManager.StudioSystem.setParameterByName("revolt_level", GetRiotIntensity());

        if (IsPlaying && Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape ends a running round only; in the menu or on the game-over screen it does
            // nothing.
            this.GameOver();
        }

        if (!IsPlaying) return;
        
        foreach (var damageMaker in bubblesMakingDamage)
        {
            // A BarDecreaseAmount of 0.1 lowers an idle bar by 6 points per minute. Only points is
            // written inside the loop, not the dictionary being enumerated.
            if (damageMaker.Value == 0 && points[damageMaker.Key] > 0)
            {
                points[damageMaker.Key] -= BubbleData.BarDecreaseAmount * Time.deltaTime;
                points[damageMaker.Key] = Mathf.Clamp(points[damageMaker.Key], 0, 100);
                TriggerBarValueChangeEvent(damageMaker.Key);
            }
        }

        int previousTotalDays = TotalDays;
        CurrentDays += GameData.DaysIncreasEachSeconds * Time.deltaTime;
        // The event fires only when the whole-day count changes; at 3 days per second that is
        // about every third of a second, and a long frame can move it by more than one.
        if (previousTotalDays != TotalDays)
        {
            OnDaysChanged?.Invoke(TotalDays);
        }
    }
}
