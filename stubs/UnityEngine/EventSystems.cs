// Stand-in for Unity's EventSystem: pointer event data, handler interfaces, ExecuteEvents, and the input-module pass (raycast, hover, click, scroll, selection).
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub. Unity's BaseEventData keeps it and
        /// exposes the current input module and the selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        /// <summary>
        /// This stub fills in only the scroll delta and the button. Unity's PointerEventData also
        /// carries position, delta, press targets and raycast results, so handlers here never see
        /// those.
        /// </summary>
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, e) => h.OnScroll((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        private static bool ShouldSendToComponent(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            if (go == null) return false;
            foreach (var c in go.m_Components) if (c is T && c.IsAlive && ShouldSendToComponent(c)) return true;
            return false;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (var t = root.transform; (object)t != null; t = t.m_Parent) if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.IsAlive) return false;
            int sent = 0;
            foreach (var c in target.m_Components.ToArray())
            {
                if (!(c is T h) || !c.IsAlive || !ShouldSendToComponent(c)) continue;
                try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); }
                sent++;
            }
            return sent > 0;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var h = GetEventHandler<T>(root);
            if (h != null) Execute(h, eventData, callbackFunction);
            return h;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private static EventSystem s_Current;
        public static EventSystem current { get => s_Current != null ? s_Current : null; set => s_Current = value; }

        private GameObject m_CurrentSelected;
        private readonly GameObject[] m_Pressed = new GameObject[3];
        // The objects under the pointer, from the hit object up to its root (the hovered chain).
        private readonly List<GameObject> m_Hovered = new List<GameObject>();

        public GameObject currentSelectedGameObject => m_CurrentSelected != null ? m_CurrentSelected : null;
        public bool alreadySelecting { get; private set; }

        internal static void ResetStatics() { s_Systems.Clear(); s_Current = null; }
        internal override void EngineEnable() { s_Systems.Add(this); if (s_Current == null) s_Current = this; }
        internal override void EngineDisable()
        {
            Engine.RemoveRef(s_Systems, this);
            if (ReferenceEquals(s_Current, this)) s_Current = s_Systems.Count > 0 ? s_Systems[0] : null;
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        private void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            alreadySelecting = true;
            try
            {
                if (selected == currentSelectedGameObject) return;
                var old = currentSelectedGameObject;
                // The new selection is stored before the old object gets its deselect. Unity sends
                // the deselect first, so a deselect handler here already reads the new
                // currentSelectedGameObject.
                m_CurrentSelected = selected;
                if (old != null) ExecuteEvents.Execute(old, pointer, ExecuteEvents.deselectHandler);
                if (selected != null) ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        // The topmost raycast-target Graphic under a screen point, or null: the last one hit, root canvases and their trees in hierarchy order.
        private static GameObject RaycastTop(Vector2 pos)
        {
            GameObject top = null;
            // Hits are not sorted by canvas sorting order or graphic depth, and every canvas is
            // tested as screen-space overlay with no camera. Unity's GraphicRaycaster does both,
            // so overlapping canvases can resolve differently here.
            foreach (var root in Engine.RootTransforms)
                foreach (var canvas in FindRootCanvases(root)) Walk(canvas.transform, pos, canvas.GetComponent<GraphicRaycaster>(), true, ref top);
            return top;
        }

        private static IEnumerable<Canvas> FindRootCanvases(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) yield break;
            var c = t.gameObject.GetComponent<Canvas>();
            if (c != null && c.isRootCanvas) { if (c.isActiveAndEnabled) yield return c; yield break; }
            for (int i = 0; i < t.childCount; i++) foreach (var x in FindRootCanvases(t.GetChild(i))) yield return x;
        }

        private static void Walk(Transform t, Vector2 pos, BaseRaycaster raycaster, bool blocks, ref GameObject top)
        {
            var go = t.gameObject;
            if (!go.m_ActiveSelf) return;
            var nested = go.GetComponent<Canvas>();
            if (nested != null && !nested.isRootCanvas)
            {
                if (!nested.enabled) return;
                var own = go.GetComponent<GraphicRaycaster>();
                if (own != null) raycaster = own;
            }
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled) blocks = blocks && group.blocksRaycasts;
            if (t is RectTransform rt && ClipsChildren(go) && !RectTransformUtility.RectangleContainsScreenPoint(rt, pos, null)) return;
            if (blocks && raycaster != null && raycaster.isActiveAndEnabled)
                foreach (var g in go.m_Components)
                    if (g is Graphic graphic && g.IsAlive && graphic.isActiveAndEnabled && graphic.raycastTarget
                        && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, pos, null))
                    { top = go; break; }
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), pos, raycaster, blocks, ref top);
        }

        private static bool ClipsChildren(GameObject go)
        {
            var m2 = go.GetComponent<RectMask2D>(); if (m2 != null && m2.enabled) return true;
            var m = go.GetComponent<Mask>(); if (m != null && m.enabled) return true;
            var parent = go.transform.m_Parent;
            // A ScrollRect viewport clips raycasts here even with no mask on it. In Unity only
            // raycast filters such as Mask and RectMask2D limit raycasts.
            if (parent != null) foreach (var c in parent.gameObject.m_Components) if (c is ScrollRect sr && sr.IsAlive && sr.viewport == go.transform) return true;
            return false;
        }

        // The input-module pass, run once a frame by Engine.Frame.
        internal void Process()
        {
            Vector2 pos = Input.mousePosition;
            var hit = RaycastTop(pos);
            var data = new PointerEventData(this) { scrollDelta = Input.mouseScrollDelta };
            UpdateHover(hit, data);

            for (int b = 0; b < 3; b++)
            {
                if (m_Pressed[b] != null && !Input.GetMouseButton(b))
                {
                    data.button = (PointerEventData.InputButton)b;
                    ExecuteEvents.Execute(m_Pressed[b], data, ExecuteEvents.pointerUpHandler);
                    // The click comes on release, over the object that took the press.
                    if (m_Pressed[b] == ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit)) ExecuteEvents.Execute(m_Pressed[b], data, ExecuteEvents.pointerClickHandler);
                    m_Pressed[b] = null;
                }
                if (!Input.GetMouseButtonDown(b)) continue;
                data.button = (PointerEventData.InputButton)b;
                var down = ExecuteEvents.ExecuteHierarchy(hit, data, ExecuteEvents.pointerDownHandler);
                var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                m_Pressed[b] = down ?? click;
                // The module selects here, only for the left button and after the pointer-down
                // handlers have run. In Unity a Selectable selects itself in its own
                // OnPointerDown, and the module only clears a changed selection before it sends
                // pointer-down.
                if (b == 0)
                {
                    var selectGo = ExecuteEvents.GetEventHandler<ISelectHandler>(hit);
                    var selectable = selectGo != null ? selectGo.GetComponent<Selectable>() : null;
                    if (selectable != null && selectable.IsInteractable() && selectable.navigation.mode != Navigation.Mode.None || selectable is TMPro.TMP_InputField && selectable.IsInteractable())
                        SetSelectedGameObject(selectGo, data);
                    else if (selectGo != currentSelectedGameObject) SetSelectedGameObject(null, data);
                }
            }

            if (Input.mouseScrollDelta.sqrMagnitude > 0)
                ExecuteEvents.ExecuteHierarchy(hit, data, ExecuteEvents.scrollHandler);
        }

        private void UpdateHover(GameObject hit, PointerEventData data)
        {
            var chain = new List<GameObject>();
            for (var t = hit != null ? hit.transform : null; (object)t != null; t = t.m_Parent) chain.Add(t.gameObject);
            foreach (var old in m_Hovered.ToArray())
                if (old != null && !chain.Contains(old)) ExecuteEvents.Execute(old, data, ExecuteEvents.pointerExitHandler);
            var before = new List<GameObject>(m_Hovered);
            m_Hovered.Clear(); m_Hovered.AddRange(chain);
            foreach (var now in chain)
                if (!before.Contains(now) && now != null && now.activeInHierarchy) ExecuteEvents.Execute(now, data, ExecuteEvents.pointerEnterHandler);
        }
    }
}
