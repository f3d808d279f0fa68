// Stand-in for Unity's input: KeyCode and the Input class, fed by the start program (SetKey, mousePosition, inputString).
using System.Collections.Generic;

namespace UnityEngine
{
    // The keys a player may press here (by name in the start program's commands and the config file) and the mouse buttons.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279,
        RightShift = 303, LeftShift = 304,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; } = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        public static Vector2 mouseScrollDelta { get; set; }
        public static string inputString { get; set; } = "";

        public static void SetKey(KeyCode key, bool held)
        {
            if (held && s_Held.Add(key)) s_Down.Add(key);
            else if (!held) s_Held.Remove(key);
        }
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        internal static void EndFrame() { s_Down.Clear(); inputString = ""; mouseScrollDelta = Vector2.zero; }
        internal static void Clear() { EndFrame(); s_Held.Clear(); mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0); }
    }
}
