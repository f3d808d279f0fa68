// Stand-in for the game's small UI components: pointer handler, tooltip, gamepad hint, button text colours, bars, input field and UI groups.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Forwards pointer events to delegates.
public class UIInputHandler : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Action<UIInputHandler> m_onLeftClick;
    public Action<UIInputHandler> m_onRightClick;
    public Action<UIInputHandler> m_onMiddleClick;
    public Action<UIInputHandler> m_onPointerEnter;
    public Action<UIInputHandler> m_onPointerExit;

    public void OnPointerClick(PointerEventData eventData)
    {
        switch (eventData.button)
        {
            case PointerEventData.InputButton.Left: m_onLeftClick?.Invoke(this); break;
            case PointerEventData.InputButton.Right: m_onRightClick?.Invoke(this); break;
            case PointerEventData.InputButton.Middle: m_onMiddleClick?.Invoke(this); break;
        }
    }

    public void OnPointerEnter(PointerEventData eventData) => m_onPointerEnter?.Invoke(this);
    public void OnPointerExit(PointerEventData eventData) => m_onPointerExit?.Invoke(this);
}

public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";
}

// Shows its hint object while a gamepad is in use.
public class UIGamePad : MonoBehaviour
{
    public string m_zinputKey = "";
    public GameObject m_hint;

    private void Update()
    {
        bool show = ZInput.IsGamepadActive();
        if (m_hint != null && m_hint.activeSelf != show) m_hint.SetActive(show);
    }
}

// Colours a button's label: the default colour while it can be pressed, the disabled one otherwise; other labels in it get the mesh colour.
public class ButtonTextColor : MonoBehaviour
{
    [SerializeField] private Color m_defaultColor = new Color(1f, 0.85f, 0.55f);
    [SerializeField] private Color m_defaultMeshColor = Color.white;
    public Color m_disabledColor = new Color(0.55f, 0.55f, 0.55f);

    private void LateUpdate()
    {
        var button = GetComponent<Button>();
        if (button == null) return;
        var label = transform.Find("Text")?.GetComponent<TMP_Text>();
        foreach (var text in GetComponentsInChildren<TMP_Text>(true))
        {
            var color = text == label ? (button.interactable ? m_defaultColor : m_disabledColor) : m_defaultMeshColor;
            if (text.color != color) text.color = color;
        }
    }
}

// A horizontal bar whose fill width follows the value.
public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    public Image m_barImage;
    public float m_width = 100f;
    public Color m_originalColor = Color.white;
    private float m_value = 1f;

    public float GetValue() => m_value;

    public void SetValue(float value)
    {
        m_value = Mathf.Clamp01(value);
        m_bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_width * m_value);
    }

    public void SetColor(Color color) { if (m_barImage != null) m_barImage.color = color; }
    public void ResetColor() { if (m_barImage != null) m_barImage.color = m_originalColor; }
}

// One focus group of a window (a grid, a list); the gamepad works in the active one.
public class UIGroup : MonoBehaviour
{
    public bool m_active;
    public GameObject m_activeMarker;

    public void SetActive(bool active)
    {
        m_active = active;
        if (m_activeMarker != null) m_activeMarker.SetActive(active && ZInput.IsGamepadActive());
    }
}

namespace GUIFramework
{
    public class GuiInputField : TMP_InputField { }
}
