// Stand-in for the game's small UI components: pointer handler, tooltip, gamepad hint, button text colours, bars, input field and UI groups.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIInputHandler : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Action<UIInputHandler> m_onLeftClick, m_onRightClick, m_onPointerEnter, m_onPointerExit;

    public void OnPointerClick(PointerEventData eventData) =>
        (eventData.button == PointerEventData.InputButton.Left ? m_onLeftClick : eventData.button == PointerEventData.InputButton.Right ? m_onRightClick : null)?.Invoke(this);

    public void OnPointerEnter(PointerEventData eventData) => m_onPointerEnter?.Invoke(this);
    public void OnPointerExit(PointerEventData eventData) => m_onPointerExit?.Invoke(this);
}

public class UITooltip : MonoBehaviour
{
    public string m_text = "";
}

// Shows its hint while a gamepad is in use.
public class UIGamePad : MonoBehaviour
{
    public GameObject m_hint;

    private void Update()
    {
        if (m_hint.activeSelf != ZInput.IsGamepadActive()) m_hint.SetActive(ZInput.IsGamepadActive());
    }
}

// The button's "Text" label takes the default colour while it can be pressed, else the disabled one; other labels the mesh colour.
public class ButtonTextColor : MonoBehaviour
{
    [SerializeField] private Color m_defaultColor = new Color(1f, 0.85f, 0.55f);
    [SerializeField] private Color m_defaultMeshColor = Color.white;
    public Color m_disabledColor = new Color(0.55f, 0.55f, 0.55f);

    private void LateUpdate()
    {
        var button = GetComponent<Button>();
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

    public void SetValue(float value) => m_bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_width * Mathf.Clamp01(value));
    public void SetColor(Color color) => m_barImage.color = color;
    public void ResetColor() => m_barImage.color = m_originalColor;
}

// One focus group of a window; the gamepad works in the active one.
public class UIGroup : MonoBehaviour
{
    public bool m_active;
}

namespace GUIFramework
{
    public class GuiInputField : TMP_InputField { }
}
