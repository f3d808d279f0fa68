// Stand-in for Unity's RectTransform geometry, RectTransformUtility, Canvas, CanvasGroup, CanvasRenderer and Camera.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] private Vector2 m_AnchoredPosition;

        public RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            set { m_AnchoredPosition = value; m_LocalPosition.z = value.z; }
        }

        internal Canvas ScreenCanvas
        {
            get
            {
                var c = m_GameObject?.GetComponent<Canvas>();
                return c != null && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas ? c : null;
            }
        }
        internal override bool IsScreenSpaceRoot => ScreenCanvas != null;

        private Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        public Rect rect
        {
            get
            {
                if (IsScreenSpaceRoot) return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
                var ps = ParentRect.size;
                var size = new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // The anchor reference point in the parent's space: the anchors interpolated by the pivot.
        private Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.xMin + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                                   pr.yMin + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsScreenSpaceRoot) return (object)m_Parent == null ? ScreenCentre : m_Parent.InverseTransformPoint(ScreenCentre);
                var r = AnchorReference + m_AnchoredPosition;
                return new Vector3(r.x, r.y, m_LocalPosition.z);
            }
            set
            {
                m_LocalPosition.z = value.z;
                if (IsScreenSpaceRoot) return;
                m_AnchoredPosition = (Vector2)value - AnchorReference;
            }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set { var d = value - offsetMin; m_SizeDelta -= d; m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot); }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set { var d = value - offsetMax; m_SizeDelta += d; m_AnchoredPosition += Vector2.Scale(d, m_Pivot); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = m_SizeDelta;
            sd[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1 : 0;
            var amin = m_AnchorMin; amin[axis] = a; m_AnchorMin = amin;
            var amax = m_AnchorMax; amax[axis] = a; m_AnchorMax = amax;
            var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            var ap = m_AnchoredPosition;
            ap[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            m_AnchoredPosition = ap;
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0);
            corners[1] = new Vector3(r.xMin, r.yMax, 0);
            corners[2] = new Vector3(r.xMax, r.yMax, 0);
            corners[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        public void ForceUpdateRectTransforms() { }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            var world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0) : cam.ScreenToWorldPoint(screenPoint);
            var l = rect.InverseTransformPoint(world);
            if (float.IsNaN(l.x) || float.IsNaN(l.y)) return false;
            localPoint = new Vector2(l.x, l.y);
            return true;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0) : cam.ScreenToWorldPoint(screenPoint);
            return rect != null;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private bool m_PixelPerfect;
        [SerializeField] private float m_PlaneDistance = 100;
        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public bool pixelPerfect { get => m_PixelPerfect; set => m_PixelPerfect = value; }
        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool isRootCanvas => ParentCanvas == null;
        internal Canvas ParentCanvas
        {
            get
            {
                for (var t = transform?.m_Parent; (object)t != null; t = t.m_Parent) { var c = t.m_GameObject.GetComponent<Canvas>(); if (c != null) return c; }
                return null;
            }
        }
        public Canvas rootCanvas { get { var c = this; for (var p = ParentCanvas; p != null; p = p.ParentCanvas) c = p; return c; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public static void ForceUpdateCanvases() => UI.LayoutPass.RunAll();
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true, m_BlocksRaycasts = true, m_IgnoreParentGroups;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }

    public sealed class CanvasRenderer : Component
    {
        public bool cull { get; set; }
        public void SetAlpha(float a) { }
        public float GetAlpha() => 1f;
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; set; }
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
    }
}
