/*
 * Builds heading rows from plain UI objects: a horizontal layout holding a square icon, a text
 * label and a faint line that fills the rest of the width. Set fills in the icon and text later,
 * finding the children by the names Create gave them. Rows start inactive and outside the parent's
 * layout, so the caller positions and shows them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BetterBuildMenu;

/// <summary>Group headings: an icon, a name and a line</summary>
internal static class Heading {
    public static Transform Create(string name, Transform parent, float height, TMP_Text style, float fontSize) {
        var row = new GameObject(name, typeof(RectTransform), typeof(LayoutElement));
        row.SetActive(false);
        // Anchored across the parent's top edge with a top-left pivot, so the caller places the
        // row by its y offset.
        row.GetComponent<LayoutElement>().ignoreLayout = true;
        row.transform.SetParent(parent, false);
        var rect = (RectTransform)row.transform;
        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0f, 1f);

        var layout = row.AddComponent<HorizontalLayoutGroup>();
        layout.childAlignment = TextAnchor.MiddleLeft;
        layout.spacing = 6f;
        layout.padding = new RectOffset(2, 0, 0, 0);
        // The group sets child widths from their LayoutElements but leaves heights as set by each
        // sizeDelta.
        layout.childControlWidth = true;
        layout.childControlHeight = false;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;

        // For example, a height of 24 gives a 22 by 22 icon.
        var size = height - 2f;
        var icon = new GameObject("Icon", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        icon.transform.SetParent(row.transform, false);
        ((RectTransform)icon.transform).sizeDelta = new Vector2(size, size);
        icon.GetComponent<Image>().preserveAspect = true;
        icon.GetComponent<Image>().raycastTarget = false;
        var iconElement = icon.GetComponent<LayoutElement>();
        iconElement.preferredWidth = iconElement.minWidth = size;

        var text = new GameObject("Name", typeof(RectTransform));
        // The label object stays inactive while the TextMeshPro component is added and styled, and
        // is switched on afterwards.
        text.SetActive(false);
        text.transform.SetParent(row.transform, false);
        ((RectTransform)text.transform).sizeDelta = new Vector2(0f, height);
        var label = text.AddComponent<TextMeshProUGUI>();
        // Without a style, the label keeps TextMeshPro's default font and colour.
        if (style != null) {
            label.font = style.font;
            label.fontSharedMaterial = style.fontSharedMaterial;
            label.color = style.color;
        }
        label.fontSize = fontSize;
        label.alignment = TextAlignmentOptions.MidlineLeft;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        label.raycastTarget = false;
        text.SetActive(true);

        var line = new GameObject("Line", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        line.transform.SetParent(row.transform, false);
        ((RectTransform)line.transform).sizeDelta = new Vector2(0f, 2f);
        var image = line.GetComponent<Image>();
        image.color = new Color(1f, 1f, 1f, 0.15f);
        image.raycastTarget = false;
        // Takes whatever width remains after the icon and the label.
        line.GetComponent<LayoutElement>().flexibleWidth = 1f;

        return row.transform;
    }

    public static void Set(Transform heading, string text, Sprite icon, Color? color = null) {
        // Expects a row made by Create; the "Icon" and "Name" children are looked up by those
        // names.
        var image = heading.Find("Icon").GetComponent<Image>();
        image.sprite = icon;
        image.enabled = icon != null;
        // Deactivating the icon drops it from the horizontal layout, so the text moves left into
        // its place.
        image.gameObject.SetActive(icon != null);

        var label = heading.Find("Name").GetComponent<TMP_Text>();
        label.text = text;
        // A null colour keeps the label's current colour.
        if (color is not null) {
            label.color = color.Value;
        }
    }
}
