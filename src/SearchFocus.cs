using TMPro;
using UnityEngine.EventSystems;

namespace BetterBuildMenu;

internal static class SearchFocus
{
    // Once the search field has had focus, it is given focus back whenever
    // something else took it.

    private static bool _used;

    /// <summary>
    /// Called when focus should not be reclaimed until the field is focused again.
    /// </summary>
    public static void Reset(BuildUi ui)
    {
        _used = false;
        // Taking focus back sets this false, so it is restored here.
        ui.m_searchField.onFocusSelectAll = true; // the game's editing UX
    }

    // call after the game's search update: other input may clear the field's
    // focus, which is taken back here
    public static void Keep(BuildUi ui)
    {
        if (!Plugin.FocusSearch.Value) return;
        var field = ui.m_searchField;
        if (field.isFocused) { _used = true; return; }
        if (!_used || !field.gameObject.activeInHierarchy) return;
        // The game's pad mode handles focus itself.
        if (ZInput.IsGamepadActive()) return; // the pad has its own mode
        if (ui.m_favoritesDropdown.IsOpen() || UnifiedPopup.IsVisible() ||
            Console.IsVisible() || TextInput.IsVisible()) return;

        // another text field that holds the selection keeps it
        var current = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
        if (current != null && current != field.gameObject &&
            current.GetComponent<TMP_InputField>() != null) return;

        field.onFocusSelectAll = false; // taking focus back keeps the typed text unselected
        field.ActivateInputField();
    }
}
