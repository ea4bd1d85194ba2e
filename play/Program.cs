/*
 * Runs the game from text commands on standard input. It starts the scene, then reads lines until
 * input ends, splitting each into words and parsing every word after the first as a number. A
 * command runs only when its name and argument count, and where numbers are needed their parsing,
 * match; anything else prints the usage line. Commands raise the UIManager's button signals,
 * advance engine frames, or go through Player, which sets mouse and key input around runs of
 * frames and prints animator states, bars, calendar, globe rotation, visible bubbles and recorded
 * audio.
 */
using System;
using System.Globalization;
using System.Linq;
using FMODUnity;
using UnityEngine;

const string Usage = "usage: play | menu | wait S | hold X Y S | drag DX DY | key R|Escape | show";

// Invariant culture makes "0.5" parse the same on every system and keeps printed numbers with a
// dot.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
MainScene.Start();
for (string line; (line = Console.ReadLine()) != null;)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    // A word that doesn't parse becomes NaN, so "wait x" gives [NaN], numbersOk is false, and the
    // usage line is printed.
    float[] numbers = words.Skip(1)
        .Select(word => float.TryParse(word, out float number) ? number : float.NaN)
        .ToArray();
    bool numbersOk = !numbers.Any(float.IsNaN);
    switch (words[0])
    {
        case "play" when numbers.Length == 0:
            MainScene.Current.UIManager.Signal_OnPlayClicked();
            break;
        case "menu" when numbers.Length == 0:
            MainScene.Current.UIManager.Signal_OnMenuClicked();
            break;
        case "wait" when numbersOk && numbers.Length == 1:
            Engine.Run(numbers[0]);
            break;
        case "hold" when numbersOk && numbers.Length == 3:
            Player.Hold(numbers[0], numbers[1], numbers[2]);
            break;
        case "drag" when numbersOk && numbers.Length == 2:
            Player.Drag(numbers[0], numbers[1]);
            break;
        // TryParse ignores case, so "escape" works; IsDefined rejects plain numbers such as
        // "9999", which TryParse would accept.
        case "key" when words.Length == 2 && Enum.TryParse(words[1], true, out KeyCode key) && Enum.IsDefined(key):
            Player.Press(key);
            break;
        case "show" when numbers.Length == 0:
            Player.Show();
            break;
        default:
            Console.WriteLine(Usage);
            break;
    }
}

/// <summary>
/// Turns the player's commands into mouse and keys, and shows what the screen and speakers give.
/// </summary>
public static class Player
{
    /// <summary>
    /// Holds the left mouse at a screen point for that many seconds, then lets go.
    /// </summary>
    public static void Hold(float x, float y, float seconds)
    {
        Input.mousePosition = new Vector3(x, y, 0);
        Input.SetMouseButton(0, true);
        // If seconds rounds to zero frames, the button goes down and up with no frame in between.
        Engine.Run(seconds);
        Input.SetMouseButton(0, false);
    }

    /// <summary>
    /// Drags with the right mouse by that many pixels over ten frames, then lets go.
    /// </summary>
    public static void Drag(float dx, float dy)
    {
        Input.SetMouseButton(1, true);
        // One frame with the button down before any move, then ten moves of a tenth each: "drag
        // 100 0" moves 10 pixels per frame from the current mouse position.
        Engine.Frame();
        for (int i = 0; i < 10; i++)
        {
            Input.mousePosition += new Vector3(dx, dy, 0) / 10;
            Engine.Frame();
        }
        Input.SetMouseButton(1, false);
    }

    public static void Press(KeyCode key)
    {
        Input.PressKey(key);
        // One frame after the press, so scripts can read it in their Update.
        Engine.Frame();
    }

    public static void Show()
    {
        MainScene scene = MainScene.Current;
        Console.WriteLine($"animators: UI {State(scene.UI)}, camera {State(scene.CameraAnimator)}, left hand {State(scene.LeftHand)}, right hand {State(scene.RightHand)}");
        Console.WriteLine($"bars: {string.Join(", ", scene.Bars.Select(bar => bar.value.ToString("F1")))}");
        Console.WriteLine($"calendar: {scene.Years.text} years {scene.Months.text} months {scene.Days.text} days; game over text: {scene.GameOverText.text}");
        Console.WriteLine($"globe rotation: {scene.Globe.rotation}");
        foreach (Bubble bubble in scene.ActiveBubbles)
        {
            Vector3 point = Camera.main.WorldToScreenPoint(bubble.transform.position);
            // Child 0 is the prefab's Root, whose x scale gives the size; the screen point's z is
            // the depth from the camera.
            Console.WriteLine($"bubble {bubble.BubbleType} size {bubble.transform.GetChild(0).localScale.x:F2} at {point.x:F0} {point.y:F0}, depth {point.z:F1}");
        }
        var playing = RuntimeManager.Instances.Where(instance => instance.Playing)
            .Select(instance => instance.Path + string.Concat(instance.Parameters.Select(parameter => $" {parameter.Key}={parameter.Value:F0}")));
        Console.WriteLine($"audio playing: {string.Join(", ", playing)}");
        Console.WriteLine($"audio globals: {string.Join(", ", RuntimeManager.StudioSystem.Parameters.Select(parameter => $"{parameter.Key}={parameter.Value:F1}"))}");
        Console.WriteLine($"audio one-shots: {string.Join(", ", RuntimeManager.OneShots)}");
        // Cleared after printing, so the next show lists only the one-shots played since.
        RuntimeManager.OneShots.Clear();
    }

    private static string State(Animator animator)
    {
        return animator.stateName ?? "(default state)";
    }
}
