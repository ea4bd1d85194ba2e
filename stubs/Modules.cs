// Stand-in for Unity's time, input, camera, physics, rendering, animation and UI parts, and for
// TextMeshPro, written from the scripts' calls. Nothing is drawn: the host reads the values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    /// <summary>
    /// Game time: each frame lasts 1 / targetFrameRate seconds, whatever the wall clock says.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
    }

    public enum KeyCode
    {
        Escape = 27,
        R = 114,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly bool[] buttonsHeld = new bool[3];
        private static readonly bool[] buttonsDown = new bool[3];

        /// <summary>
        /// Set by the host, where the mouse points in screen pixels.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButton(int button) => buttonsHeld[button];
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];

        /// <summary>
        /// Stand-in for the keyboard: the key counts as pressed in the coming frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        /// <summary>
        /// Stand-in for the mouse: holds or lets go a button; a new hold counts as pressed in the
        /// coming frame.
        /// </summary>
        public static void SetMouseButton(int button, bool held)
        {
            buttonsDown[button] = held && !buttonsHeld[button];
            buttonsHeld[button] = held;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(buttonsDown);
        }

        internal static void Clear()
        {
            EndFrame();
            Array.Clear(buttonsHeld);
            mousePosition = Vector3.zero;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    /// <summary>
    /// A perspective camera; screen points are pixels from the bottom left.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int pixelWidth = 1280;
        public int pixelHeight = 720;

        public static Camera main => Engine.Components<Camera>().FirstOrDefault(camera => camera.enabled && camera.CompareTag("MainCamera"));

        /// <summary>
        /// World units a pixel spans at a distance of one.
        /// </summary>
        private float UnitsPerPixel => 2 * MathF.Tan(this.fieldOfView * Mathf.Deg2Rad / 2) / this.pixelHeight;

        public Ray ScreenPointToRay(Vector3 position)
        {
            var local = new Vector3((position.x - this.pixelWidth / 2f) * this.UnitsPerPixel, (position.y - this.pixelHeight / 2f) * this.UnitsPerPixel, 1);
            return new Ray(this.transform.position, this.transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(this.transform.rotation) * (position - this.transform.position);
            float pixels = 1 / (local.z * this.UnitsPerPixel);
            return new Vector3(local.x * pixels + this.pixelWidth / 2f, local.y * pixels + this.pixelHeight / 2f, local.z);
        }
    }

    /// <summary>
    /// A sphere of radius half its object's largest world scale.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Finds the nearest enabled collider of an active object in front of the ray.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (Collider collider in Engine.Components<Collider>().Where(collider => collider.enabled))
            {
                Vector3 scale = collider.transform.lossyScale;
                float radius = Mathf.Max(scale.x, scale.y, scale.z) / 2;
                Vector3 toCenter = collider.transform.position - ray.origin;
                float along = Vector3.Dot(toCenter, ray.direction);
                float halfChordSquared = radius * radius - Vector3.Dot(toCenter, toCenter) + along * along;
                float distance = along - MathF.Sqrt(halfChordSquared);
                if (halfChordSquared >= 0 && distance >= 0 && distance < nearest)
                {
                    nearest = distance;
                    hitInfo.collider = collider;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Material : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Stand-in's own: the state last asked to play, null for the default one.
        /// </summary>
        public string stateName { get; private set; }

        public void Play(string stateName)
        {
            this.stateName = stateName;
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public abstract class PropertyAttribute : Attribute
    {
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float value;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
