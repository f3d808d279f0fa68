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
    public interface IPointerMoveHandler : IEventSystemHandler { void OnPointerMove(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() => m_Used = false;
        public virtual void Use() => m_Used = true;
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public BaseInputModule currentInputModule => m_EventSystem != null ? m_EventSystem.GetComponent<BaseInputModule>() : null;
        public GameObject selectedObject { get => m_EventSystem?.currentSelectedGameObject; set => m_EventSystem?.SetSelectedGameObject(value, this); }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance, index;
        public int depth, sortingLayer, sortingOrder;
        public Vector3 worldPosition, worldNormal;
        public Vector2 screenPosition;
        public bool isValid => module != null && gameObject != null;
        public void Clear() => this = default;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        private GameObject m_PointerPress;
        public GameObject pointerPress { get => m_PointerPress; set { if (m_PointerPress != value) { lastPress = m_PointerPress; m_PointerPress = value; } } }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
        public override string ToString() => $"<b>Position</b>: {position}\n<b>button</b>: {button}\n<b>pointerEnter</b>: {pointerEnter}\n<b>pointerPress</b>: {pointerPress}";
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IPointerMoveHandler> pointerMoveHandler { get; } = (h, e) => h.OnPointerMove((PointerEventData)e);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, e) => h.OnScroll((PointerEventData)e);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag((PointerEventData)e);
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, e) => h.OnDrop((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, e) => h.OnUpdateSelected(e);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, e) => h.OnCancel(e);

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

    public abstract class BaseInputModule : UIBehaviour { }
    public class StandaloneInputModule : BaseInputModule { }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private static EventSystem s_Current;
        public static EventSystem current { get => s_Current != null ? s_Current : null; set => s_Current = value; }

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        [SerializeField] private int m_DragThreshold = 10;
        private GameObject m_CurrentSelected;
        private readonly GameObject[] m_Pressed = new GameObject[3];
        private GameObject m_LastHit;
        private Vector2 m_LastPosition;

        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected != null ? m_CurrentSelected : null;
        public bool alreadySelecting { get; private set; }
        public bool isFocused => true;
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        // The objects under the pointer, from the hit object up to its root (the hovered chain).
        public List<GameObject> HoveredChain { get; } = new List<GameObject>();

        internal static void ResetStatics() { s_Systems.Clear(); s_Current = null; }
        internal override void EngineEnable() { s_Systems.Add(this); if (s_Current == null) s_Current = this; }
        internal override void EngineDisable()
        {
            Engine.RemoveRef(s_Systems, this);
            if (ReferenceEquals(s_Current, this)) s_Current = s_Systems.Count > 0 ? s_Systems[0] : null;
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            alreadySelecting = true;
            try
            {
                if (selected == currentSelectedGameObject) return;
                var old = currentSelectedGameObject;
                m_CurrentSelected = selected;
                if (old != null) ExecuteEvents.Execute(old, pointer ?? new BaseEventData(this), ExecuteEvents.deselectHandler);
                if (selected != null) ExecuteEvents.Execute(selected, pointer ?? new BaseEventData(this), ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        public bool IsPointerOverGameObject() => RaycastTop(Input.mousePosition) != null;
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = Raycast(eventData.position);
            for (int i = hits.Count - 1; i >= 0; i--)
                raycastResults.Add(new RaycastResult { gameObject = hits[i].go, module = hits[i].raycaster, screenPosition = eventData.position, index = raycastResults.Count, depth = hits[i].key.Item4 });
        }

        // The topmost raycast-target Graphic under a screen point, or null.
        public GameObject RaycastTop(Vector2 screenPos)
        {
            var hits = Raycast(screenPos);
            return hits.Count > 0 ? hits[hits.Count - 1].go : null;
        }

        private struct Hit { public GameObject go; public BaseRaycaster raycaster; public (int, int, int, int) key; }

        // Every hit graphic, bottom first: sorted by root canvas order, nested canvas order, then hierarchy order.
        private static List<Hit> Raycast(Vector2 pos)
        {
            var hits = new List<Hit>();
            int rootIndex = 0, dfs = 0;
            foreach (var root in new List<Transform>(Engine.RootTransforms))
                foreach (var canvas in FindRootCanvases(root))
                {
                    rootIndex++;
                    var raycaster = canvas.GetComponent<GraphicRaycaster>();
                    Walk(canvas.transform, pos, canvas.sortingOrder, rootIndex, canvas.sortingOrder, raycaster, true, ref dfs, hits);
                }
            hits.Sort((a, b) => a.key.CompareTo(b.key));
            return hits;
        }

        private static IEnumerable<Canvas> FindRootCanvases(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) yield break;
            var c = t.gameObject.GetComponent<Canvas>();
            if (c != null && c.isRootCanvas) { if (c.isActiveAndEnabled) yield return c; yield break; }
            for (int i = 0; i < t.childCount; i++) foreach (var x in FindRootCanvases(t.GetChild(i))) yield return x;
        }

        private static void Walk(Transform t, Vector2 pos, int rootOrder, int rootIndex, int order, BaseRaycaster raycaster, bool blocks, ref int dfs, List<Hit> hits)
        {
            var go = t.gameObject;
            if (!go.m_ActiveSelf) return;
            var nested = go.GetComponent<Canvas>();
            if (nested != null && !nested.isRootCanvas)
            {
                if (!nested.enabled) return;
                if (nested.overrideSorting || nested.sortingOrder != 0) order = nested.sortingOrder;
                var own = go.GetComponent<GraphicRaycaster>();
                if (own != null) raycaster = own;
            }
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled) blocks = (group.ignoreParentGroups || blocks) && group.blocksRaycasts;
            var rt = t as RectTransform;
            if (rt != null && ClipsChildren(go) && !RectTransformUtility.RectangleContainsScreenPoint(rt, pos, null)) return;
            dfs++;
            if (blocks && raycaster != null && raycaster.isActiveAndEnabled)
                foreach (var g in go.m_Components)
                    if (g is Graphic graphic && g.IsAlive && graphic.isActiveAndEnabled && graphic.raycastTarget
                        && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, pos, null) && graphic.Raycast(pos, null))
                    { hits.Add(new Hit { go = go, raycaster = raycaster, key = (rootOrder, rootIndex, order, dfs) }); break; }
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), pos, rootOrder, rootIndex, order, raycaster, blocks, ref dfs, hits);
        }

        private static bool ClipsChildren(GameObject go)
        {
            var m2 = go.GetComponent<RectMask2D>(); if (m2 != null && m2.enabled) return true;
            var m = go.GetComponent<Mask>(); if (m != null && m.enabled) return true;
            var parent = go.transform.m_Parent;
            if (parent != null) foreach (var c in parent.gameObject.m_Components) if (c is ScrollRect sr && sr.IsAlive && sr.viewport == go.transform) return true;
            return false;
        }

        // The input-module pass, run once a frame by Engine.Frame.
        internal void Process()
        {
            Vector2 pos = Input.mousePosition;
            var hit = RaycastTop(pos);
            var data = new PointerEventData(this) { position = pos, delta = pos - m_LastPosition, pointerEnter = hit, scrollDelta = Input.mouseScrollDelta,
                pointerCurrentRaycast = new RaycastResult { gameObject = hit, screenPosition = pos } };
            m_LastPosition = pos;
            UpdateHover(hit, data);
            m_LastHit = hit;

            for (int b = 0; b < 3; b++)
            {
                if (m_Pressed[b] != null && !Input.GetMouseButton(b))
                {
                    data.button = (PointerEventData.InputButton)b;
                    ExecuteEvents.Execute(m_Pressed[b], data, ExecuteEvents.pointerUpHandler);
                    m_Pressed[b] = null;
                }
                if (!Input.GetMouseButtonDown(b)) continue;
                data.button = (PointerEventData.InputButton)b;
                data.pressPosition = pos; data.clickCount = 1; data.clickTime = Time.unscaledTime; data.eligibleForClick = true;
                var down = ExecuteEvents.ExecuteHierarchy(hit, data, ExecuteEvents.pointerDownHandler);
                var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                data.pointerPress = down ?? click; data.rawPointerPress = hit; data.pointerClick = click;
                m_Pressed[b] = down ?? click;
                if (b == 0)
                {
                    var selectGo = ExecuteEvents.GetEventHandler<ISelectHandler>(hit);
                    var selectable = selectGo != null ? selectGo.GetComponent<Selectable>() : null;
                    if (selectable != null && selectable.IsInteractable() && selectable.navigation.mode != Navigation.Mode.None || selectable is TMPro.TMP_InputField && selectable.IsInteractable())
                        SetSelectedGameObject(selectGo, data);
                    else if (selectGo != currentSelectedGameObject) SetSelectedGameObject(null, data);
                }
                if (click != null) ExecuteEvents.Execute(click, data, ExecuteEvents.pointerClickHandler);
            }

            if (Input.mouseScrollDelta.sqrMagnitude > 0)
                ExecuteEvents.ExecuteHierarchy(hit, data, ExecuteEvents.scrollHandler);
        }

        private void UpdateHover(GameObject hit, PointerEventData data)
        {
            var chain = new List<GameObject>();
            for (var t = hit != null ? hit.transform : null; (object)t != null; t = t.m_Parent) chain.Add(t.gameObject);
            foreach (var old in HoveredChain.ToArray())
                if (old != null && !chain.Contains(old)) ExecuteEvents.Execute(old, data, ExecuteEvents.pointerExitHandler);
            var before = new List<GameObject>(HoveredChain);
            HoveredChain.Clear(); HoveredChain.AddRange(chain);
            data.hovered.Clear(); data.hovered.AddRange(chain);
            foreach (var now in chain)
                if (!before.Contains(now) && now != null && now.activeInHierarchy) ExecuteEvents.Execute(now, data, ExecuteEvents.pointerEnterHandler);
        }
    }
}
