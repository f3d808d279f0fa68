// Stand-in for Unity's RectTransform geometry, RectTransformUtility, Canvas, CanvasGroup and Camera (screen-space overlay only).
namespace UnityEngine
{
    /// <summary>
    /// Only the overlay mode exists here, while Unity also has ScreenSpaceCamera and WorldSpace.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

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
                return c != null && c.isRootCanvas ? c : null;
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

        /// <summary>
        /// A null or short array throws here, where Unity logs an error and returns.
        /// </summary>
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
    }

    // Screen points are overlay canvas points: the camera is always null here.
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        /// <summary>
        /// The camera argument is ignored and the point is returned unchanged, while Unity projects
        /// through a non-null camera.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            // The point goes straight through the inverse transform, ignoring the camera, where
            // Unity casts a ray into the rect's plane.
            var l = rect.InverseTransformPoint(screenPoint);
            if (float.IsNaN(l.x) || float.IsNaN(l.y)) return false;
            localPoint = l;
            return true;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        /// <summary>
        /// This is always null and has no setter, unlike Unity's worldCamera, which returns and
        /// accepts an assigned camera.
        /// </summary>
        public Camera worldCamera => null;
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
        public static void ForceUpdateCanvases() => UI.LayoutPass.RunAll();
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private bool m_Interactable = true, m_BlocksRaycasts = true;
        /// <summary>
        /// Fixed at 1 and read-only here, while Unity's CanvasGroup.alpha can be set and fades the
        /// group.
        /// </summary>
        public float alpha => 1f;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public class Camera : Behaviour { }
}
