/*
 * Drives the game end to end through the stubbed engine, with no real frames drawn. Each test
 * loads the main scene, steps game time with Engine.Run, Engine.Frame or RunUntil, and feeds input
 * through Player or Input. It then checks scene objects, slider values, UI text, animator states
 * and the audio events RuntimeManager has recorded. The helpers build on each other: StartRound
 * loads the scene and presses Play, and OneFrontBubble retries rounds until it gets a single
 * usable bubble.
 */
using System;
using System.IO;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time, each on a fresh start.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    private static MainScene Scene => MainScene.Current;
    private static GameManager Game => Singleton<GameManager>.Instance;

    /// <summary>
    /// Loads the scene fresh, then presses Play the way the menu button would.
    /// </summary>
    private static void StartRound()
    {
        MainScene.Start();
        Scene.UIManager.Signal_OnPlayClicked();
    }

    /// <summary>
    /// Caps the loop at seconds / deltaTime frames; at 60 fps, 20 seconds allows up to 1200 frames.
    /// The condition is checked before each frame, so if it already holds, no frame runs.
    /// </summary>
    private static void RunUntil(Func<bool> condition, float seconds)
    {
        for (int i = 0; i < seconds / Time.deltaTime && !condition(); i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// The z of the result is depth along the camera's view, which OneFrontBubble uses to tell
    /// front from back.
    /// </summary>
    private static Vector3 ScreenPoint(Bubble bubble) => Camera.main.WorldToScreenPoint(bubble.transform.position);

    /// <summary>
    /// The order here must match the expected state arrays in the tests.
    /// </summary>
    private static string[] AnimatorStates() => new[] { Scene.UI, Scene.CameraAnimator, Scene.LeftHand, Scene.RightHand }.Select(animator => animator.stateName).ToArray();

    /// <summary>
    /// True when any recorded instance with this path is still playing, not merely created.
    /// </summary>
    private static bool Playing(string path) => RuntimeManager.Instances.Any(instance => instance.Path == path && instance.Playing);

    /// <summary>
    /// A round with one bubble, in front of the globe: rounds whose first bubble spawns behind it
    /// are started again. Later spawns are put off.
    /// </summary>
    private static Bubble OneFrontBubble()
    {
        // Up to 50 attempts; each StartRound begins from a freshly loaded scene.
        for (int round = 0; round < 50; round++)
        {
            StartRound();
            // 5.1 s is just past the first spawn; Single throws unless exactly one bubble is out.
            Engine.Run(5.1f);
            Bubble bubble = Scene.ActiveBubbles.Single();
            if (ScreenPoint(bubble).z < 13)
            {
                // With both spawn intervals at 1000 s, no second bubble appears during any of the
                // tests.
                Scene.WorldData.minTimeBetweenBubbles = Scene.WorldData.maxTimeBetweenBubbles = 1000;
                return bubble;
            }
        }
        throw new InvalidOperationException("no bubble spawned in front of the globe");
    }

    [Fact]
    public void LoaderLoadsMainIntoTheMenu()
    {
        MainScene.Start();

        // A frame rate of 60 also fixes Time.deltaTime at 1/60 s for every later Engine.Run.
        Assert.Equal(60, Application.targetFrameRate);
        Assert.False(Game.IsPlaying);
        Assert.All(Scene.Bars, bar => Assert.Equal(0, bar.value));
        Assert.Equal(new[] { "0", "0", "0" }, new[] { Scene.Years.text, Scene.Months.text, Scene.Days.text });
        Assert.True(Playing("event:/bgm_play"));
    }

    [Fact]
    public void PlayButtonStartsTheRound()
    {
        StartRound();

        Assert.Equal(new[] { "UIAnim_InGame", "MainCamera_InGame", "LeftHand_InGame", "RightHand_InGame" }, AnimatorStates());
        Assert.True(Game.IsPlaying);
    }

    [Fact]
    public void BubblesSpawnApartOnTheSphereAfterTheDelay()
    {
        StartRound();
        // 4.9 s falls just short of the spawn delay, so the world is still empty.
        Engine.Run(4.9f);
        Assert.Empty(Scene.ActiveBubbles);

        Engine.Run(10);
        Bubble[] bubbles = Scene.ActiveBubbles.ToArray();
        Assert.True(bubbles.Length >= 3);
        foreach (Bubble bubble in bubbles)
        {
            // Every bubble lies on the radius-5 sphere around the origin, to 3 decimals.
            Assert.Equal(5, bubble.transform.position.magnitude, 3);
            // Single requires exactly one BubbleMats entry for each bubble type.
            Assert.Same(Scene.BubbleData.BubbleMats.Single(mat => mat.Type == bubble.BubbleType).Material, bubble.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial);
            // Every pair of bubbles is at least 2 units apart.
            Assert.All(bubbles.Where(other => other != bubble), other => Assert.True(Vector3.Distance(bubble.transform.position, other.transform.position) >= 2));
        }
        // Each spawn plays exactly one spawn sound.
        Assert.Equal(bubbles.Length, RuntimeManager.OneShots.Count(path => path == "event:/bubble_spawn"));
    }

    [Fact]
    public void UntouchedBubbleGrowsWithItsRiotSound()
    {
        Bubble bubble = OneFrontBubble();
        Assert.True(bubble.SizePercentage < 0.02f);

        Engine.Run(2);
        Assert.InRange(bubble.SizePercentage, 0.12f, 0.27f);
        EventRecord riot = RuntimeManager.Instances.Single(instance => instance.Path == "event:/bubble_riot" && instance.Playing);
        // The riot intensity follows 100 × size. It may lag by up to 0.3 because the size keeps
        // growing after the parameter was last set.
        Assert.InRange(riot.Parameters["bubble_instensity"], 100 * bubble.SizePercentage - 0.3f, 100 * bubble.SizePercentage);
    }

    [Fact]
    public void BarFillsPastTheThresholdAndFallsToZeroOnceNoBubbleIsPast()
    {
        Bubble bubble = OneFrontBubble();
        // Bars are indexed by BubbleType minus 1, so bubble types count from 1.
        var bar = Scene.Bars[(int)bubble.BubbleType - 1];
        RunUntil(() => bar.value > 0, 20);
        Assert.True(bubble.SizePercentage > Scene.BubbleData.ThresholdToIncreaseBar);

        float before = bar.value;
        Engine.Run(1);
        // While a bubble is past the threshold, the bar rises by about 5 per second; precision 0
        // compares rounded values.
        Assert.Equal(before + 5, bar.value, 0);
        Assert.InRange(RuntimeManager.StudioSystem.Parameters["revolt_level"], bar.value - 0.2f, bar.value);
        // The alert fires once, even though the bar has kept rising.
        Assert.Single(RuntimeManager.OneShots, path => path == "event:/UI_alert");

        Vector3 point = ScreenPoint(bubble);
        // Holding for 1 s on the bubble pops it. Afterwards the bar falls by about 2 per second
        // and reaches 0 within the next 5 s.
        Player.Hold(point.x, point.y, 1);
        float popped = bar.value;
        Engine.Run(1);
        Assert.Equal(popped - 2, bar.value, 1);
        Engine.Run(5);
        Assert.Equal(0, bar.value);
    }

    [Fact]
    public void HeldBubbleShrinksResumesFromItsSizeAndPops()
    {
        Bubble bubble = OneFrontBubble();
        Engine.Run(2);
        Vector3 point = ScreenPoint(bubble);
        float before = bubble.SizePercentage;

        // A 0.1 s hold cuts the size by more than 0.1.
        Player.Hold(point.x, point.y, 0.1f);
        float shrunk = bubble.SizePercentage;
        Assert.True(shrunk < before - 0.1f);
        Engine.Run(1);
        // After release the bubble grows again from its shrunk size, 0.05 to 0.15 in one second,
        // rather than jumping back to its old size.
        Assert.InRange(bubble.SizePercentage, shrunk + 0.05f, shrunk + 0.15f);

        Player.Hold(point.x, point.y, 2);
        Assert.Empty(Scene.ActiveBubbles);
        Assert.False(Playing("event:/bubble_riot"));
    }

    [Fact]
    public void DragTurnsTheGlobeWhichCoastsToRestAndRResets()
    {
        MainScene.Start();
        Player.Drag(100, 0);
        // Before Play, dragging leaves the globe unturned.
        Assert.Equal(Quaternion.identity, Scene.Globe.rotation);

        Scene.UIManager.Signal_OnPlayClicked();
        Player.Drag(100, 0);
        Quaternion released = Scene.Globe.rotation;
        Assert.NotEqual(Quaternion.identity, released);
        Engine.Run(1);
        // The globe keeps coasting after the drag ends, then stops: its rotation no longer changes
        // over a further second.
        Assert.NotEqual(released, Scene.Globe.rotation);
        Engine.Run(5);
        Quaternion rest = Scene.Globe.rotation;
        Engine.Run(1);
        Assert.Equal(rest, Scene.Globe.rotation);

        Player.Press(KeyCode.R);
        Assert.Equal(Quaternion.identity, Scene.Globe.rotation);
    }

    [Fact]
    public void CalendarCountsDaysWhilePlaying()
    {
        MainScene.Start();
        // Pushing the first spawn to 1000 s keeps bubbles, and so any game over, out of the
        // calendar run.
        Scene.WorldData.initialDelayToSpawn = 1000;
        Engine.Run(1);
        Assert.Equal("0", Scene.Days.text);

        Scene.UIManager.Signal_OnPlayClicked();
        Engine.Run(135.1f);
        Assert.Equal(new[] { "1", "1", "10" }, new[] { Scene.Years.text, Scene.Months.text, Scene.Days.text });
        Assert.Equal("1 years, 1 months, 10 days", Scene.GameOverText.text);
    }

    [Fact]
    public void FullBarOrEscapeEndsTheRound()
    {
        StartRound();
        // With no input, bubbles grow unchecked until a bar reaches 100; 120 s is the limit.
        RunUntil(() => !Game.IsPlaying, 120);

        Assert.Contains(Scene.Bars, bar => bar.value == 100);
        Assert.Equal("UIAnim_GameOver", Scene.UI.stateName);
        Assert.False(Playing("event:/bgm_play"));
        Assert.Contains("event:/bgm_end", RuntimeManager.OneShots);

        StartRound();
        // Escape ends a round straight away, leading to the same game-over state.
        Player.Press(KeyCode.Escape);
        Assert.False(Game.IsPlaying);
        Assert.Equal("UIAnim_GameOver", Scene.UI.stateName);
    }

    [Fact]
    public void MenuButtonClearsTheRound()
    {
        Bubble bubble = OneFrontBubble();
        Engine.Run(10);
        Input.mousePosition = ScreenPoint(bubble);
        // A new hold counts as pressed only in the next frame, so one Engine.Frame is needed to
        // register it on the bubble before Escape.
        Input.SetMouseButton(0, true);
        Engine.Frame();
        Player.Press(KeyCode.Escape);
        Input.SetMouseButton(0, false);
        Assert.True(Playing("event:/bubble_reduce"));

        Scene.UIManager.Signal_OnMenuClicked();
        Assert.Equal(new[] { "UIAnim_MainMenu", "MainCamera_MainMenu", "LeftHand_MainMenu", "RightHand_MainMenu" }, AnimatorStates());
        Assert.All(Scene.Bars, bar => Assert.Equal(0, bar.value));
        Assert.Equal("0", Scene.Days.text);
        Assert.Empty(Scene.ActiveBubbles);
        // Going back to the menu stops the reduce and riot sounds, so only the music still plays.
        Assert.Equal(new[] { "event:/bgm_play" }, RuntimeManager.Instances.Where(instance => instance.Playing).Select(instance => instance.Path));
    }

    [Fact]
    public void EmptyPoolOrUnknownTagGivesNullAndWorldSkipsTheSpawn()
    {
        MainScene.Start();
        var warnings = new StringWriter();
        // The stub's Debug.LogWarning writes to Console.Error, so this captures the pool's
        // warnings.
        Console.SetError(warnings);
        ObjectPooler pooler = Scene.Pooler;
        Assert.Null(pooler.SpawnFromPool("Coin", Vector3.zero, Quaternion.identity));
        // Forty draws use up the Bubble pool, so the round's spawns get null and play no spawn
        // sound.
        GameObject[] all = Enumerable.Range(0, 40).Select(_ => pooler.SpawnFromPool("Bubble", Vector3.zero, Quaternion.identity)).ToArray();

        Scene.UIManager.Signal_OnPlayClicked();
        Engine.Run(6);
        Assert.DoesNotContain("event:/bubble_spawn", RuntimeManager.OneShots);
        Assert.Contains("Pool with tag Coin doesn't exist.", warnings.ToString());
        Assert.Contains("No object with tag Bubble available in the pool.", warnings.ToString());

        // An object returned to the pool is the next one handed out.
        pooler.ReturnToPool("Bubble", all[0]);
        Assert.Same(all[0], pooler.SpawnFromPool("Bubble", Vector3.zero, Quaternion.identity));
    }

    [Fact]
    public void SingletonFindsTheSceneComponentOrMakesABareOne()
    {
        MainScene.Start();
        Assert.Same(UnityEngine.Object.FindObjectOfType<GameManager>(), Game);

        // Once the scene is reset, no GameManager is left to find, so the singleton makes a bare
        // one named after the type, with no BubbleData.
        Engine.Reset();
        Assert.Equal("GameManager", Game.gameObject.name);
        Assert.Null(Game.BubbleData);
    }

    [Fact]
    public void BubblesStillSpawnOnTheSphereWhenTheirDistanceCantBeMet()
    {
        MainScene.Start();
        // A distance of 100 exceeds the sphere's diameter of 10 and can never be met. Bubbles must
        // still spawn, and still on the sphere.
        Scene.WorldData.minBubbleDistance = 100;
        Scene.UIManager.Signal_OnPlayClicked();
        Engine.Run(12);

        Assert.True(Scene.ActiveBubbles.Count() >= 2);
        Assert.All(Scene.ActiveBubbles, bubble => Assert.Equal(5, bubble.transform.position.magnitude, 3));
    }
}
