/*
 * Builds the scene "main" in code and starts the game from it. Start clears the engine, registers
 * Build under "main", loads a Loader and runs two frames. Build then runs inside that scene load,
 * so the UI objects made by the property initialisers and every object Build adds are woken only
 * after the whole tree and all field wiring exist. Build fills the data assets, builds the camera,
 * world and a pooler fed by BuildBubble, and hands references to World, GameManager and UIManager
 * by private field name, while the properties give the command loop reach into what it drives and
 * prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The scene "main", built in code as Unity would load it from the scene, the bubble prefab and the
/// data assets; serialized private fields are set by name, as Unity's loader does.
/// </summary>
public class MainScene
{
    /// <summary>
    /// Null from Start until the load of "main" at the end of the first frame runs Build; Program
    /// and Player read it without a null check.
    /// </summary>
    public static MainScene Current { get; private set; }

    public BubbleSO BubbleData { get; } = ScriptableObject.CreateInstance<BubbleSO>();
    public WorldSO WorldData { get; } = ScriptableObject.CreateInstance<WorldSO>();
    public List<Slider> Bars { get; } = new List<Slider>();
    public TextMeshProUGUI Years { get; } = Component<TextMeshProUGUI>("Years");
    public TextMeshProUGUI Months { get; } = Component<TextMeshProUGUI>("Months");
    public TextMeshProUGUI Days { get; } = Component<TextMeshProUGUI>("Days");
    public TextMeshProUGUI GameOverText { get; } = Component<TextMeshProUGUI>("GameOver");
    public Animator UI { get; } = Component<Animator>("UI");
    public Animator LeftHand { get; } = Component<Animator>("LeftHand");
    public Animator RightHand { get; } = Component<Animator>("RightHand");
    public Animator CameraAnimator { get; private set; }
    public Transform Globe { get; private set; }
    public Transform BubblesRoot { get; private set; }
    public ObjectPooler Pooler { get; private set; }
    public UIManager UIManager { get; private set; }

    /// <summary>
    /// Keeps the pool's children whose own active flag is set, in child order, so bubbles switched
    /// off in the pool are skipped.
    /// </summary>
    public IEnumerable<Bubble> ActiveBubbles => Enumerable.Range(0, this.BubblesRoot.childCount)
        .Select(this.BubblesRoot.GetChild)
        .Where(bubble => bubble.gameObject.activeSelf)
        .Select(bubble => bubble.GetComponent<Bubble>());

    /// <summary>
    /// Starts the game as the engine does: the first scene holds Loader, which loads "main".
    /// </summary>
    public static void Start()
    {
        // Reset marks every object from an earlier run destroyed and empties the engine, so Start
        // can be called again for a fresh game.
        Engine.Reset();
        Current = null;
        // Must come before the frames: LoadSceneAsync looks the name up among the registered
        // scenes, and an unknown name throws.
        SceneManager.Register("main", Build);
        Engine.Load(() => new GameObject("Loader").AddComponent<Loader>());
        // The first frame loads "main" at its end; the second starts its scripts.
        Engine.Frame();
        Engine.Frame();
    }

    private static void Build()
    {
        // Creating the instance already creates the UI objects; this runs inside Engine.Load, so
        // their Awake waits until Build returns.
        var scene = new MainScene();
        Current = scene;

        BubbleSO bubbleData = scene.BubbleData;
        bubbleData.MinSize = 0.2f;
        bubbleData.MaxSize = 1f;
        bubbleData.MinTime = 8f;
        bubbleData.MaxTime = 16f;
        bubbleData.DecreaseTime = 1f;
        bubbleData.BarIncreaseAmount = 5f;
        bubbleData.BarDecreaseAmount = 2f;
        // One material per BubbleType, named after it, e.g. "Type2" for BubbleType.Type2.
        foreach (BubbleType type in Enum.GetValues<BubbleType>())
        {
            bubbleData.BubbleMats.Add(new BubbleMat { Type = type, Material = new Material { name = type.ToString() } });
        }
        scene.WorldData.radius = 5f;
        scene.WorldData.minBubbleDistance = 2f;
        scene.WorldData.timeBetweenBubblesReduceSpeed = 0.05f;

        // The camera's default rotation faces +z, so from (0, 0, -15) it faces the origin.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -15);
        scene.CameraAnimator = camera.AddComponent<Animator>();

        GameObject world = new GameObject("World");
        GameObject worldRoot = Child(world, "WorldRoot");
        GameObject globe = Child(worldRoot, "Globe");
        globe.transform.localScale = new Vector3(10, 10, 10);
        globe.AddComponent<Collider>();
        GameObject bubblesRoot = Child(worldRoot, "Bubbles");
        ObjectRotation rotation = world.AddComponent<ObjectRotation>();
        rotation.targetObject = worldRoot.transform;
        // The Camera sits on the object tagged "MainCamera", which Show reaches through
        // Camera.main to project bubbles to the screen.
        rotation.cam = camera.AddComponent<Camera>();
        // Globe is the rotated WorldRoot, not the scaled globe model, so Show reports the rotation
        // ObjectRotation applies to the whole world.
        scene.Globe = worldRoot.transform;
        scene.BubblesRoot = bubblesRoot.transform;

        scene.Pooler = new GameObject("ObjectPooler").AddComponent<ObjectPooler>();
        // The pool's parent is the Bubbles object, which is what ActiveBubbles walks.
        scene.Pooler.pools = new List<ObjectPooler.Pool>
        {
            new ObjectPooler.Pool { tag = "Bubble", prefab = BuildBubble(), size = 40, parent = bubblesRoot.transform },
        };

        World worldScript = world.AddComponent<World>();
        // Each name must match the script's field exactly: GetField gives null for an unknown
        // name, and Engine.Set then throws a NullReferenceException.
        Engine.Set(worldScript, "root", world);
        Engine.Set(worldScript, "worldRoot", worldRoot);
        Engine.Set(worldScript, "worldModel", globe);
        Engine.Set(worldScript, "bubblesRoot", bubblesRoot);
        Engine.Set(worldScript, "bubblesPooler", scene.Pooler);
        Engine.Set(worldScript, "worldData", scene.WorldData);

        GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        Engine.Set(gameManager, "bubbleData", bubbleData);
        Engine.Set(gameManager, "worldData", scene.WorldData);
        Engine.Set(gameManager, "gameData", ScriptableObject.CreateInstance<GameDataSO>());
        Engine.Set(gameManager, "world", worldScript);

        scene.UIManager = new GameObject("UIManager").AddComponent<UIManager>();
        var barTypes = new List<UIBarType>();
        foreach (BubbleType type in Enum.GetValues<BubbleType>())
        {
            // Bars and barTypes follow enum order, which is also the order Show prints the bar
            // values in; Last is the slider just added.
            scene.Bars.Add(Component<Slider>("Bar " + type));
            barTypes.Add(new UIBarType { bubbleType = type, slider = scene.Bars.Last() });
        }
        Engine.Set(scene.UIManager, "barTypes", barTypes);
        Engine.Set(scene.UIManager, "tfDays", scene.Days);
        Engine.Set(scene.UIManager, "tfMonths", scene.Months);
        Engine.Set(scene.UIManager, "tfYears", scene.Years);
        Engine.Set(scene.UIManager, "tfGameOver", scene.GameOverText);
        Engine.Set(scene.UIManager, "anim", scene.UI);
        Engine.Set(scene.UIManager, "animCamera", scene.CameraAnimator);
        Engine.Set(scene.UIManager, "animLeftHand", scene.LeftHand);
        Engine.Set(scene.UIManager, "animRightHand", scene.RightHand);
    }

    /// <summary>
    /// The bubble prefab: a Bubble, a root child with its Renderer and a child tagged "Bubble" whose
    /// collider leads back to the Bubble.
    /// </summary>
    private static GameObject BuildBubble()
    {
        GameObject prefab = new GameObject("Bubble");
        Bubble bubble = prefab.AddComponent<Bubble>();
        // Root is the first child, which Show reads as GetChild(0) for the bubble's size.
        GameObject root = Child(prefab, "Root");
        GameObject hitArea = Child(prefab, "Collider");
        hitArea.tag = "Bubble";
        // These references point inside the prefab tree, so Instantiate's field copy redirects
        // them to each clone's own objects.
        Engine.Set(hitArea.AddComponent<BubbleCollider>(), "bubble", bubble);
        Engine.Set(bubble, "renderers", new[] { root.AddComponent<Renderer>() });
        Engine.Set(bubble, "root", root);
        Engine.Set(bubble, "collider", hitArea.AddComponent<Collider>());
        // This still runs inside Build's open scene load, so these scripts have not been woken;
        // taking the tree out of the engine's objects keeps the prefab itself from ever being
        // woken or updated, while its clones are.
        Engine.Prefab(prefab);
        return prefab;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // With worldPositionStays false the default local values stay, so the child sits at the
        // parent's origin.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static T Component<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }
}
