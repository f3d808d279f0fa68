// Part of the start program: prints the active UI as text, and finds UI objects by name, path or label.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static class UiText
    {
        private static readonly Vector3[] Corners = new Vector3[4];

        // One line an active UI object under the target (all canvases when null), indented by depth.
        public static string Dump(Transform target)
        {
            var sb = new StringBuilder();
            IEnumerable<Transform> roots = target != null ? new[] { target }
                : Engine.RootTransforms.Where(t => t.GetComponent<Canvas>() != null).ToList();
            foreach (Transform root in roots) Dump(root, 0, sb);
            return sb.ToString();
        }

        private static void Dump(Transform t, int depth, StringBuilder sb)
        {
            if (!t.gameObject.activeInHierarchy) return;
            // Hidden bookkeeping objects are skipped with their children.
            var group = t.GetComponent<CanvasGroup>();
            sb.Append(' ', depth * 2).Append(t.name);
            if (t is RectTransform rt)
            {
                rt.GetWorldCorners(Corners);
                sb.Append(string.Format(CultureInfo.InvariantCulture, " [{0:0},{1:0} {2:0}x{3:0}]",
                    Corners[0].x, Corners[0].y, Corners[2].x - Corners[0].x, Corners[2].y - Corners[0].y));
            }
            var text = t.GetComponent<TMP_Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            var graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled)
            {
                if (graphic is Image image && image.sprite != null) sb.Append(" sprite=").Append(SpriteName(image.sprite));
                if (graphic.color != Color.white) sb.Append(" color=").Append(Hex(graphic.color));
            }
            else if (graphic != null) sb.Append(" (hidden)");
            if (group != null && group.alpha <= 0f) sb.Append(" (transparent)");
            // A focused input field shows its caret, or the selected span.
            if (t.GetComponent<TMP_InputField>() is { isFocused: true } field)
                sb.Append(field.selectionAnchorPosition == field.caretPosition ? $" (focused, caret {field.caretPosition})"
                    : $" (focused, {System.Math.Min(field.selectionAnchorPosition, field.caretPosition)}-{System.Math.Max(field.selectionAnchorPosition, field.caretPosition)} selected)");
            if (t.localRotation != Quaternion.identity) sb.Append(" (tilted)");
            if (t.localPosition.z != 0f) sb.Append(string.Format(CultureInfo.InvariantCulture, " z={0:0}", t.localPosition.z));
            sb.Append('\n');
            foreach (Transform child in t) Dump(child, depth + 1, sb);
        }

        public static string SpriteName(Sprite sprite) =>
            !string.IsNullOrEmpty(sprite.name) ? sprite.name : sprite.texture != null ? sprite.texture.name : "?";

        public static string Hex(Color c) =>
            "#" + string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(x => Mathf.RoundToInt(Mathf.Clamp01(x) * 255).ToString("X2")));

        // Active objects in hierarchy order.
        public static IEnumerable<Transform> Active()
        {
            var stack = new Stack<Transform>(Engine.RootTransforms.Reverse());
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeInHierarchy) continue;
                yield return t;
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }

        // By name, by a/b path ending, or by a label's text (the label's nearest ancestor that takes the pointer).
        public static Transform Find(string target)
        {
            var active = Active().Where(t => t is RectTransform).ToList();
            Transform found = active.FirstOrDefault(t => t.name == target)
                ?? active.FirstOrDefault(t => target.Contains('/') && Path(t).EndsWith("/" + target));
            if (found != null) return found;
            var label = active.FirstOrDefault(t => t.GetComponent<TMP_Text>() is { } x && x.enabled && StripTags(x.text) == target);
            return label == null ? null : PointerTarget(label);
        }

        public static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

        // A label usually doesn't take the pointer; the object that does is the one a click means.
        private static Transform PointerTarget(Transform t)
        {
            for (Transform p = t; p != null; p = p.parent)
                if (p.GetComponent<UnityEngine.EventSystems.IEventSystemHandler>() != null) return p;
            return t;
        }

        public static string StripTags(string s)
        {
            var sb = new StringBuilder();
            bool tag = false;
            foreach (char c in s ?? "")
            {
                if (c == '<') tag = true;
                else if (c == '>') tag = false;
                else if (!tag) sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        public static Vector2 Centre(Transform t)
        {
            ((RectTransform)t).GetWorldCorners(Corners);
            return (Corners[0] + Corners[2]) / 2;
        }
    }
}
