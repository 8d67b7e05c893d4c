// Stand-in for the engine's (Unity's) runtime services: time, input, logging, quitting, resources,
// text assets and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        internal static float time { get; private set; }
        internal static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0;
            time = 0;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these keys exist, and their numbers are not Unity's, where A is 97. Code that casts
        /// a KeyCode to or from int therefore behaves differently.
        /// </summary>
        A, B, C, D, E, F, G, N, P, Q, R, S, T, V, W, X, Z, Escape, Equals, Minus, KeypadPlus, KeypadMinus
    }

    /// <summary>
    /// The host sets each frame's held keys, buttons and axes before it ticks.
    /// </summary>
    public static class Input
    {
        static HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static HashSet<string> _buttonsHeld = new HashSet<string>();
        static HashSet<string> _buttonsDown = new HashSet<string>();
        static Dictionary<string, float> _axes = new Dictionary<string, float>();

        public static void SetFrame(IEnumerable<KeyCode> keys, IEnumerable<string> buttons = null, IDictionary<string, float> axes = null)
        {
            var held = new HashSet<KeyCode>(keys);
            var buttonsHeld = new HashSet<string>(buttons ?? Enumerable.Empty<string>());
            _down = new HashSet<KeyCode>(held.Except(_held));
            _buttonsDown = new HashSet<string>(buttonsHeld.Except(_buttonsHeld));
            _held = held;
            _buttonsHeld = buttonsHeld;
            _axes = new Dictionary<string, float>(axes ?? new Dictionary<string, float>());
        }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetButtonDown(string buttonName) { return _buttonsDown.Contains(buttonName); }

        /// <summary>
        /// Unknown axes read as 0 and values come back exactly as set, unlike Unity, which throws
        /// for an axis that is not set up and smooths keyboard axes.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return _axes.TryGetValue(axisName, out value) ? value : 0f;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            EngineHost.QuitRequested = true;
        }
    }

    /// <summary>
    /// Assets under Resources/ beside the scripts, copied next to the program: a PNG there loads as
    /// a blank Texture2D of its size, named after the file.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Only PNG files are found here, unlike Unity's Resources.Load, which returns any asset
        /// type at that path.
        /// </summary>
        public static Object Load(string path)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (!File.Exists(file))
            {
                return null;
            }
            var header = new byte[24];
            using (var stream = File.OpenRead(file))
            {
                stream.ReadExactly(header, 0, header.Length);
            }
            return new Texture2D(BigEndian(header, 16), BigEndian(header, 20)) { name = Path.GetFileName(path) };
        }

        public static T Load<T>(string path) where T : Object
        {
            var texture = Load(path) as Texture2D;
            if (texture == null || typeof(T) != typeof(Sprite))
            {
                return texture as T;
            }
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) as T;
        }

        static int BigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored here, unlike Unity, which adds the required component when this
        /// class is added.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Imported by the scripts, never called.
    /// </summary>
    public static class Assert
    {
    }
}
