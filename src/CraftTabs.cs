/*
 * Puts a row of filter buttons, cloned from the inventory's craft tab, where that tab sits, and
 * returns the chosen filter to the caller. Update computes Shown from the categories present and
 * hides the bar when it is empty. Otherwise it builds the clones once through Ensure and places
 * them through Layout. Button clicks and the gamepad D-pad postfix, through Cycle, both end in
 * Select, which stores _selected and redraws the crafting panel. Layout saves the craft and
 * upgrade tabs' original transforms once per GUI in _moved and the fields after it, Hide puts them
 * back, and Destroy deletes the clones.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BetterBuildMenu;

/// Craft filter tabs. The vanilla CRAFT tab is hidden by scaling it to zero,
/// and the filter tabs take its place in the row.
internal static class CraftTabs {
    private const string ObjectName = "BetterBuildMenu_CraftTab";
    private const float Width = 92f;
    private const float Gap = 7f;

    /// <summary>
    /// Entries and Labels are parallel arrays indexed together; the null entry is the unfiltered
    /// "All" tab, which passes the filter whenever the bar is shown.
    /// </summary>
    private static readonly CraftTab?[] Entries = { null, CraftTab.Weapons, CraftTab.Armour, CraftTab.Misc };
    private static readonly string[] Labels = { "All", "Weapons", "Armour", "Misc" };

    private static Button[] _buttons;
    /// <summary>
    /// Kept across Update calls: if its tab drops out of Shown, Update treats it as All without
    /// overwriting it, so the choice comes back when that category returns.
    /// </summary>
    private static CraftTab? _selected;
    private static readonly List<CraftTab?> Shown = new();

    /// <summary>
    /// Set on the first Layout after a restore and cleared by Hide; while it is non-null, the next
    /// three fields hold the vanilla values to put back.
    /// </summary>
    private static InventoryGui _moved;
    private static Vector3 _craftScale;
    private static Vector3 _upgradePosition;
    private static Vector2 _upgradeSize;

    /// Shows the tab bar (and returns the filter) or hides it (null).
    public static CraftTab? Update(InventoryGui gui, ICollection<CraftTab> present) {
        // Only tabs that actually have pieces are shown.
        Shown.Clear();
        // For example, present = {Weapons} leaves Shown empty and the bar hidden, while {Weapons,
        // Misc} gives All, Weapons, Misc.
        if (Plugin.ItemTabs.Value && present.Count >= 2) {
            Shown.AddRange(Entries.Where(entry => entry is null || present.Contains(entry.Value)));
        }

        if (Shown.Count == 0) {
            Hide();
            return null;
        }

        Ensure(gui);

        var crafting = gui.InCraftTab();
        var current = Shown.Contains(_selected) ? _selected : null;
        Layout(gui, crafting, current);
        // On the upgrade tab the bar stays visible but no filter is returned.
        return crafting ? current : null;
    }

    /// Back to vanilla's lone CRAFT.
    public static void Hide() {
        Shown.Clear();
        if (_buttons is not null) {
            foreach (var button in _buttons) {
                if (button != null) {
                    button.gameObject.SetActive(false);
                }
            }
        }

        // Nothing to restore if Layout has not moved the vanilla tabs since the last restore.
        if (_moved == null) {
            return;
        }

        _moved.m_tabCraft.transform.localScale = _craftScale;
        var upgrade = (RectTransform)_moved.m_tabUpgrade.transform;
        upgrade.localPosition = _upgradePosition;
        upgrade.sizeDelta = _upgradeSize;
        _moved = null;
    }

    public static void Cycle(InventoryGui gui, int step) {
        if (Shown.Count < 2 || !gui.InCraftTab()) {
            return;
        }
        // All is always in Shown, so IndexOf(null) finds it at 0.
        var index = Shown.IndexOf(_selected);
        if (index < 0) {
            index = 0;
        }
        // Adding Count keeps the sum non-negative when stepping back: index 0, step -1, 3 tabs
        // gives (0 - 1 + 3) % 3 = 2, wrapping to the last tab.
        Select(gui, Shown[(index + step + Shown.Count) % Shown.Count]);
    }

    public static void Destroy() {
        Hide();
        if (_buttons is not null) {
            foreach (var button in _buttons) {
                if (button != null) {
                    Object.Destroy(button.gameObject);
                }
            }
        }
        _buttons = null;
    }

    private static void Select(InventoryGui gui, CraftTab? tab) {
        _selected = tab;
        // Sets the crafting state directly rather than through the hidden vanilla tab, then
        // rebuilds the panel.
        gui.SetActiveGroup(gui.m_uiGroups[3], true);
        gui.m_tabCraft.interactable = false;
        gui.m_tabUpgrade.interactable = true;
        gui.UpdateCraftingPanel(true);
    }

    private static void Ensure(InventoryGui gui) {
        // Unity's null check also catches destroyed clones, so losing any one rebuilds the whole
        // set.
        if (_buttons is not null && _buttons.All(button => button != null)) {
            return;
        }
        // Destroy hides the bar, which empties Shown; the tabs to show are kept.
        var shown = Shown.ToList();
        // Clears out the clones that are still alive, so none are duplicated.
        Destroy();
        Shown.AddRange(shown);

        var original = gui.m_tabCraft;
        var colors = original.GetComponent<ButtonTextColor>();
        _buttons = new Button[Entries.Length];
        for (var i = 0; i < Entries.Length; i++) {
            var tab = Entries[i];
            // A copy of the vanilla button rather than a bare one, so it keeps its look
            // and sound. Its gamepad hint is removed.
            var go = Object.Instantiate(original.gameObject, original.transform.parent, false);
            go.name = ObjectName + "_" + Labels[i];
            // The source may already be scaled to zero by Layout, so the copy's scale is reset.
            go.transform.localScale = Vector3.one;
            Object.DestroyImmediate(go.GetComponent<UIGamePad>());
            var hint = go.transform.Find("gamepad_hint");
            if (hint != null) {
                Object.DestroyImmediate(hint.gameObject);
            }

            // The copy's text colours are taken over from the vanilla tab.
            var buttonColors = go.GetComponent<ButtonTextColor>();
            if (colors != null && buttonColors != null) {
                // Traverse reads and writes these fields by reflection.
                var from = Traverse.Create(colors);
                var to = Traverse.Create(buttonColors);
                to.Field("m_defaultColor").SetValue(from.Field("m_defaultColor").GetValue());
                to.Field("m_defaultMeshColor").SetValue(from.Field("m_defaultMeshColor").GetValue());
            }

            go.transform.Find("Text").GetComponent<TMP_Text>().text = Labels[i];
            var button = go.GetComponent<Button>();
            // A fresh event drops any listeners the clone carried over from the vanilla tab.
            button.onClick = new Button.ButtonClickedEvent();
            // Captures this iteration's tab.
            button.onClick.AddListener(() => Select(gui, tab));
            _buttons[i] = button;
        }
    }

    private static void Layout(InventoryGui gui, bool crafting, CraftTab? current) {
        var craft = (RectTransform)gui.m_tabCraft.transform;
        var upgrade = (RectTransform)gui.m_tabUpgrade.transform;
        if (_moved == null) {
            _moved = gui;
            _craftScale = craft.localScale;
            _upgradePosition = upgrade.localPosition;
            _upgradeSize = upgrade.sizeDelta;
        }

        var size = new Vector2(Width, craft.sizeDelta.y);
        var pos = craft.localPosition;
        // Lines the first tab's left edge up with the craft tab's: craft at x 0 with width 150
        // gives x = 0 - 75 + 46 = -29, then 70, 169 for the next shown tabs.
        var x = pos.x - craft.sizeDelta.x / 2f + Width / 2f;

        craft.localScale = Vector3.zero;

        for (var i = 0; i < Entries.Length; i++) {
            var button = _buttons[i];
            // Hidden entries do not advance x, so the visible tabs close up without gaps.
            var shown = Shown.Contains(Entries[i]);
            button.gameObject.SetActive(shown);
            if (!shown) {
                continue;
            }
            var rect = (RectTransform)button.transform;
            rect.sizeDelta = size;
            rect.localPosition = new Vector3(x, pos.y, pos.z);
            x += Width + Gap;
            // The active filter is shown as non-interactable, as Select does with the vanilla
            // craft tab; on the upgrade tab every filter is clickable.
            button.interactable = !crafting || Entries[i] != current;
        }

        // The upgrade tab follows the filter tabs in the row.
        upgrade.sizeDelta = new Vector2(Width, _upgradeSize.y);
        // Uses the saved size and position, since the live ones were changed by earlier calls.
        upgrade.localPosition = new Vector3(x, _upgradePosition.y, _upgradePosition.z);
    }
}

/// Gamepad: D-pad left and right change the filter.
[HarmonyPatch(typeof(InventoryGui), "UpdateRecipeGamepadInput")]
internal static class InventoryGuiUpdateRecipeGamepadInputPatch {
    /// <summary>
    /// Each press moves one step; Cycle ignores it unless at least two tabs are shown and the craft
    /// tab is active.
    /// </summary>
    private static void Postfix(InventoryGui __instance) {
        if (ZInput.GetButtonDown("JoyDPadLeft")) {
            CraftTabs.Cycle(__instance, -1);
        }
        if (ZInput.GetButtonDown("JoyDPadRight")) {
            CraftTabs.Cycle(__instance, 1);
        }
    }
}
