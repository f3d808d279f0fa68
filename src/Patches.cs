using System.Collections.Generic;
using System.Linq;
using GUIFramework;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BetterBuildMenu;

// Add the fallback names once the language has been set up.
[HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage))]
internal static class LocalizationSetupLanguagePatch
{
    private static void Postfix(Localization __instance) => MissingNames.Apply(__instance);
}

[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.UpdateSearch))]
internal static class BuildUiUpdateSearchPatch
{
    /// <summary>
    /// Passes the search term on to the postfix through Harmony's state.
    /// </summary>
    private static void Prefix(string term, out string __state) => __state = term;

    private static void Postfix(BuildUi __instance, string __state)
    {
        // Also show the hidden buttons whose piece matches the search.
        string query = Plugin.SearchEnabled.Value && !string.IsNullOrWhiteSpace(__state) ? __state : null;
        if (query != null)
            foreach (BuildUiPieceButton button in __instance.m_pieceButtons)
            {
                // Only buttons the game hid are added; repair and remove pieces stay hidden.
                if (button.gameObject.activeSelf) continue;
                Piece piece = button.Piece;
                if (piece != null && !piece.m_repairPiece && !piece.m_removePiece && SearchIndex.Matches(piece, query))
                    button.gameObject.SetActive(true);
            }

        // Ordering comes first, so sections and navigation work on the new sibling order.
        BuildUiPieceButton first = Order(__instance, query);
        Sections.Apply(__instance, query == null);
        __instance.ConfigureButtonNavigation();
        if (query != null)
            ResultNavigation.Select(__instance, first);
        else
            ResultNavigation.SelectPieceOrFirst(__instance, Highlight.CurrentPiece);
    }

    // Put the best match first instead of the pool order. Stable within a rank.
    private static BuildUiPieceButton Order(BuildUi ui, string query)
    {
        List<BuildUiPieceButton> buttons = ui.m_pieceButtons;
        List<BuildUiPieceButton> order = query == null
            ? buttons
            : buttons.Select((button, index) => (button, index, rank: button.gameObject.activeSelf ? SearchIndex.Rank(button.Piece, query) : int.MaxValue))
                .OrderBy(x => x.rank).ThenBy(x => x.index).Select(x => x.button).ToList();

        BuildUiPieceButton first = null;
        foreach (BuildUiPieceButton button in order)
        {
            // Moving each button to the end in list order rebuilds the whole sibling order. The
            // first active button is returned, or null when nothing is shown.
            button.transform.SetAsLastSibling();
            if (first == null && button.gameObject.activeSelf) first = button;
        }
        return first;
    }
}

[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.OpenBuildMenu))]
internal static class BuildUiOpenBuildMenuPatch
{
    private static void Prefix(BuildUi __instance)
    {
        // Runs before the game opens the menu, so it opens already at the new size.
        MenuSize.Apply(__instance);
        Buildable.Ensure(__instance);
    }

    private static void Postfix(BuildUi __instance)
    {
        SearchClear.Ensure(__instance);
        ClickOutside.Ensure(__instance);
        // With no search, start on the piece the player has selected.
        if (string.IsNullOrWhiteSpace(__instance.m_searchField.text))
        {
            Player.m_localPlayer.GetBuildSelection(out Piece piece, out _, out _, out _, out _);
            ResultNavigation.SelectPieceOrFirst(__instance, piece);
        }
        SearchFocus.Reset(__instance);
        SearchColumn.Refresh(__instance);
        MenuDetails.Sync();
    }
}

[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.OnHoverPiece))]
internal static class BuildUiOnHoverPiecePatch
{
    private static void Postfix(BuildUi __instance, BuildUiPieceButton button)
    {
        // Moving off the grid calls this with null; keep the piece the key navigation highlighted.
        if (button != null)
        {
            Highlight.Show(button);
            return;
        }

        BuildUiPieceButton highlighted = Highlight.Current;
        if (highlighted == null || !highlighted.gameObject.activeInHierarchy) return;
        // Leave the hover details alone while the favourites menu is open.
        if (__instance.m_favoritesDropdown.IsOpen()) return;

        // The highlighted button stands in as the hovered one, so its details stay on the HUD.
        __instance.m_currentHoveredPieceButton = highlighted;
        Hud.instance.OnHoverPiece(highlighted.Piece);
    }
}

[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.Update))]
internal static class BuildUiUpdatePatch
{
    // How long a piece key must stay held before it starts repeating, and the gap between
    // repeats afterwards.
    private const float RepeatDelay = 0.4f;
    private const float RepeatInterval = 0.08f;

    private static bool _searchWasFocused;
    private static bool _pickPending;
    private static int _caret;
    private static int _restoreCaretFrames;

    private static KeyCode _heldKey;
    private static float _nextRepeat;

    // Right click pins the piece under the cursor. Do it before UI processing, and reset the
    // build menu button so the click isn't handled again. While the favourites menu is open,
    // leave the click alone; over a pin it is only swallowed.
    private static void Prefix(BuildUi __instance)
    {
        // Right clicks while a gamepad is active are left to the game.
        if (!Plugin.PinsEnabled.Value || ZInput.IsGamepadActive() || !ZInput.GetMouseButtonDown(1)) return;
        if (PinPanel.HoveredPin != null)
        {
            ZInput.ResetButtonStatus("BuildMenu");
            return;
        }
        if (__instance.m_favoritesDropdown.IsOpen()) return;

        // The search column first, then the grid.
        if (!SearchColumn.UnderMouse(out BuildUiPieceButton button)) button = ButtonUnderMouse(__instance);
        if (button == null || button.Piece == null) return;

        Pins.Toggle(button.Piece);
        ZInput.ResetButtonStatus("BuildMenu");
    }

    // The visible piece button under the mouse, if the mouse is inside the grid's viewport.
    private static BuildUiPieceButton ButtonUnderMouse(BuildUi ui)
    {
        Vector2 mouse = ZInput.pointerPosition;
        // Null in overlay canvases, where the point is already in screen coordinates.
        Canvas canvas = ui.GetComponentInParent<Canvas>()?.rootCanvas;
        Camera camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

        ScrollRect scroll = ui.m_pieceScrollRect;
        // Buttons scrolled outside the viewport are ignored. The scroll rect itself serves as the
        // viewport when none is set.
        if (!RectTransformUtility.RectangleContainsScreenPoint(
                scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform, mouse, camera))
            return null;

        foreach (BuildUiPieceButton button in ui.m_pieceButtons)
            if (button.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(
                    (RectTransform)button.transform, mouse, camera))
                return button;
        return null;
    }

    private static void Postfix(BuildUi __instance)
    {
        Sections.Update(__instance);
        Buildable.Update(__instance);
        SearchClear.Ensure(__instance);
        ClickOutside.Ensure(__instance);
        SearchColumn.Refresh(__instance);

        // Enter only sets this flag. The piece is picked on the next Update, which does nothing
        // else.
        if (_pickPending)
        {
            _pickPending = false;
            BuildUiPieceButton picked = Highlight.Current;
            if (picked != null && picked.gameObject.activeInHierarchy)
                __instance.OnSelectPiece(picked.Piece);
            return;
        }

        // Remember the focus across Update calls instead of relying only on isFocused: the field
        // can briefly report no focus while the grid navigation runs.
        GuiInputField field = __instance.m_searchField;
        bool searchFocused = field.isFocused || _searchWasFocused;
        _searchWasFocused = field.isFocused;

        // Keyboard navigation is off while a gamepad is active or the favourites menu is open;
        // drop the held key so its repeat starts over.
        if (ZInput.IsGamepadActive() || __instance.m_favoritesDropdown.IsOpen())
        {
            // Clearing the held key makes the repeat start over with the full delay.
            _heldKey = KeyCode.None;
            return;
        }

        // Enter builds the piece with the cursor even in the search box.
        if (Highlight.Current != null
                && (ZInput.GetKeyDown(KeyCode.Return, true) || ZInput.GetKeyDown(KeyCode.KeypadEnter, true)))
        {
            _pickPending = true;
            return;
        }

        // Tab steps forward through the results, Shift+Tab back.
        bool shift = ZInput.GetKey(KeyCode.LeftShift, true) || ZInput.GetKey(KeyCode.RightShift, true);
        if (Pressed(KeyCode.Tab)) ResultNavigation.Step(__instance, shift ? -1 : 1, true);

        // Up and down read by which column the selection is in, so a left/right that escapes into
        // the other column is followed by up and down there instead of jumping into the page.
        bool listing = SearchColumn.IsListing;
        // Up and down each call Pressed once per frame; the same holds for the keys below.
        if (Pressed(KeyCode.DownArrow))
        {
            if (listing) ResultNavigation.Step(__instance, 1, false);
            else ResultNavigation.Row(__instance, 1);
        }
        if (Pressed(KeyCode.UpArrow))
        {
            if (listing) ResultNavigation.Step(__instance, -1, false);
            else ResultNavigation.Row(__instance, -1);
        }
        // Left and right step through the results one piece at a time.
        if (Pressed(KeyCode.RightArrow)) ResultNavigation.Step(__instance, 1, false);
        if (Pressed(KeyCode.LeftArrow)) ResultNavigation.Step(__instance, -1, false);

        if (searchFocused) KeepCaret(field);
        SearchFocus.Keep(__instance);
    }

    // The arrow keys used for navigation also move the caret in the search field. Restore the
    // position for a couple of frames after an arrow key, then track wherever editing leaves it.
    private static void KeepCaret(TMP_InputField field)
    {
        if (ZInput.GetKey(KeyCode.UpArrow, true) || ZInput.GetKey(KeyCode.DownArrow, true) ||
            ZInput.GetKey(KeyCode.LeftArrow, true) || ZInput.GetKey(KeyCode.RightArrow, true))
            _restoreCaretFrames = 2;

        if (_restoreCaretFrames > 0)
        {
            _restoreCaretFrames--;
            field.caretPosition = _caret;
        }
        else
        {
            // Tracked only when no arrow is in play, so typing and clicking move the restore
            // point.
            _caret = field.caretPosition;
        }
    }

    // True on the frame the key goes down and then - while it stays held - at a steady rate until
    // it is released.
    private static bool Pressed(KeyCode key)
    {
        // Only one key repeats at a time; pressing another takes over the repeat.
        if (ZInput.GetKeyDown(key, true))
        {
            _heldKey = key;
            // unscaledTime keeps the repeat running when the game's time scale changes. Example:
            // held from t = 0, it fires at 0, 0.4, 0.48, 0.56 and so on.
            _nextRepeat = Time.unscaledTime + RepeatDelay;
            return true;
        }
        if (_heldKey != key) return false;
        // Releasing the key ends the repeat; pressing it again restarts the delay.
        if (!ZInput.GetKey(key, true)) { _heldKey = KeyCode.None; return false; }
        if (Time.unscaledTime < _nextRepeat) return false;

        _nextRepeat = Time.unscaledTime + RepeatInterval;
        return true;
    }
}

[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.UpdatePieceButtons))]
internal static class BuildUiUpdatePieceButtonsPatch
{
    // Called whenever the visible buttons change; left alone while the search field is shown.
    private static void Postfix(BuildUi __instance)
    {
        if (!__instance.m_searchField.isActiveAndEnabled) Sections.Apply(__instance, true);
    }
}

[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.ConfigureButtonNavigation))]
internal static class BuildUiConfigureButtonNavigationPatch
{
    // The game also wires this when the page changes; go around the dividers there too.
    private static void Postfix(BuildUi __instance) => Sections.ConfigureNavigation(__instance);
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
internal static class InventoryGuiUpdateRecipeListPatch
{
    private static void Postfix(InventoryGui __instance, List<Recipe> recipes)
    {
        CraftSections.Apply(__instance, recipes);
    }
}

[HarmonyPatch(typeof(Hud), nameof(Hud.SetupPieceInfo))]
internal static class HudSetupPieceInfoPatch
{
    private static void Postfix(Hud __instance, Piece piece) => RequirementAmounts.Apply(__instance, piece);
}

// Keep every piece icon untinted, whether or not its requirements are met.
[HarmonyPatch(typeof(BuildUiPieceButton), nameof(BuildUiPieceButton.UpdateRequirements))]
internal static class BuildUiPieceButtonUpdateRequirementsPatch
{
    private static bool Prefix(BuildUiPieceButton __instance)
    {
        __instance.m_icon.color = Color.white;
        // Returning false skips the game's method, so its requirement tinting never runs.
        return false;
    }

    internal static void RefreshAll()
    {
        BuildUi ui = Hud.instance?.m_buildUi;
        if (ui == null) return;
        foreach (BuildUiPieceButton button in ui.m_pieceButtons)
            if (button.Piece != null) button.UpdateRequirements();
    }
}

// Keep tag buttons unscaled and upright.
[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.CreateTagButtonFromPool))]
internal static class BuildUiCreateTagButtonFromPoolPatch
{
    private static void Postfix(BuildUi __instance)
        => Reset(__instance.m_tagButtons[__instance.m_tagButtons.Count - 1]);

    internal static void ResetAll()
    {
        BuildUi ui = Hud.instance?.m_buildUi;
        if (ui == null) return;
        foreach (BuildUiTagButton tag in ui.m_tagButtons) Reset(tag);
    }

    private static void Reset(BuildUiTagButton button)
    {
        RectTransform rect = (RectTransform)button.transform;
        rect.localScale = Vector3.one;
        rect.localRotation = Quaternion.identity;
        Vector3 position = rect.anchoredPosition3D;
        rect.anchoredPosition3D = new Vector3(position.x, position.y, 0);
    }
}

[HarmonyPatch(typeof(BuildUiPieceButton), "RefreshFavorite")]
internal static class BuildUiPieceButtonRefreshFavoritePatch
{
    private static void Postfix(BuildUiPieceButton __instance) => PinMarker.Refresh(__instance);
}

// A right click on an item in the player's inventory tries the stack shortcut first; the game
// handles the click when that doesn't place the item.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnRightClickItem))]
internal static class InventoryGuiOnRightClickItemPatch
{
    private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item)
        => grid != __instance.m_playerGrid || !StackShortcut.TryPlace(Player.m_localPlayer, item);
}

[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
internal static class ZNetSceneAwakePatch
{
    private static void Postfix() => Synonyms.Validate();
}
