// Stand-in for the engine's input (UnityEngine): the host sets the keys pressed and the axes held
// for one frame. Not the engine itself.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space, Escape, F, Mouse0 }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Host: the key goes down in the coming frame.</summary>
        public static void PressKey(KeyCode key) => pressed.Add(key);

        /// <summary>Host: the axis ("Horizontal", "Vertical", "Mouse X", "Mouse Y") for the coming frame.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            pressed.Clear();
            axes.Clear();
        }

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && pressed.Contains(KeyCode.Mouse0);
        public static bool GetButtonDown(string buttonName) => buttonName == "Jump" && pressed.Contains(KeyCode.Space);
    }
}
