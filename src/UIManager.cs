/*
 * Drives the screen UI: a slider per bubble type shows that type's bar, the day count is shown as
 * years, months and days, and animators switch between menu, in-game and game-over views. Start
 * subscribes these handlers to GameManager's events. The Signal_ methods start a round or return
 * to the menu.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Links a bubble type to the slider that shows its bar.
/// </summary>
[Serializable]
public class UIBarType
{
    public BubbleType bubbleType;
    public Slider slider;
}

public class UIManager : Singleton<UIManager>
{
    /// <summary>
    /// Months count as 30 days and years as 365 for display.
    /// </summary>
    private const int DAYS_IN_MONTH = 30;
    private const int DAYS_IN_YEAR = 365;

    [SerializeField]
    private List<UIBarType> barTypes = new List<UIBarType>();
    
    private Dictionary<BubbleType, UIBarType> barTypesDict = new Dictionary<BubbleType, UIBarType>();

    [SerializeField] 
    private TextMeshProUGUI tfDays;
    [SerializeField] 
    private TextMeshProUGUI tfMonths;
    [SerializeField] 
    private TextMeshProUGUI tfYears;

    public void Start()
    {
        foreach (var barType in this.barTypes)
        {
            // Add throws if two entries use the same bubble type.
            barTypesDict.Add(barType.bubbleType, barType);
        }
        
        ResetUIBars();
        UpdateUITime(Singleton<GameManager>.Instance.TotalDays);
        
        Singleton<GameManager>.Instance.OnBarValueChange += this.UpdateUIBar;
        Singleton<GameManager>.Instance.OnGameStart += this.ResetUIBars;
        Singleton<GameManager>.Instance.OnDaysChanged += this.UpdateUITime;
        Singleton<GameManager>.Instance.OnGameOver += this.GameOver;
    }

    public void UpdateUIBar(BubbleType bubbleType, float value)
    {
        // Throws if no slider is configured for the type.
        barTypesDict[bubbleType].slider.value = value;
    }

    public void ResetUIBars()
    {
        UpdateUIBar(BubbleType.Type1, 0);
        UpdateUIBar(BubbleType.Type2, 0);
        UpdateUIBar(BubbleType.Type3, 0);
    }

    private void UpdateUITime(int totalDays)
    {
        // For example, 400 days gives 1 year with 35 days left over, which is 1 month and 5 days.
        int years = totalDays / DAYS_IN_YEAR;
        int remainingDays = totalDays % DAYS_IN_YEAR;
        int months = remainingDays / DAYS_IN_MONTH;
        int days = remainingDays % DAYS_IN_MONTH;

        this.tfDays.text = days.ToString();
        this.tfMonths.text = months.ToString();
        this.tfYears.text = years.ToString();
        // The game-over text is refreshed on every day change, so it is already current when the
        // game-over animation plays.
        this.tfGameOver.text = $"{years} years, {months} months, {days} days";
    }
    
    [SerializeField] 
    private Animator anim;
    [SerializeField] 
    private Animator animCamera;
    [SerializeField] 
    private Animator animLeftHand;
    [SerializeField] 
    private Animator animRightHand;
    [SerializeField] 
    private TextMeshProUGUI tfGameOver;
    
    public void Signal_OnPlayClicked()
    {
        this.anim.Play("UIAnim_InGame");
        this.animCamera.Play("MainCamera_InGame");
        this.animLeftHand.Play("LeftHand_InGame");
        this.animRightHand.Play("RightHand_InGame");
        // The animations start before StartGame clears the world and turns on play.
        Singleton<GameManager>.Instance.StartGame();
    }
    
    public void Signal_OnMenuClicked()
    {
        this.anim.Play("UIAnim_MainMenu");
        this.animCamera.Play("MainCamera_MainMenu");
        this.animLeftHand.Play("LeftHand_MainMenu");
        this.animRightHand.Play("RightHand_MainMenu");
        // Bars are cleared here because GoToMainMenu zeroes the points without raising
        // OnBarValueChange.
        ResetUIBars();
        Singleton<GameManager>.Instance.GoToMainMenu();
    }
    
    public void GameOver()
    {
        this.anim.Play("UIAnim_GameOver");
    }
}
