using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BetterBuildMenu;

// The "Buildable" category: a custom tag that lists every piece the player has the materials
// for. The button is cloned from the all-pieces tag button.
internal static class Buildable
{
    /// <summary>
    /// Must differ from -1, which the code uses as the all-pieces tag; the list patches swap this
    /// id for -1 before the original method runs.
    /// </summary>
    public const int TagId = -100;
    private const string ObjectName = "BetterBuildMenu_Buildable";
    private const string Label = "Buildable";

    // How often Update() re-checks whether the player gained or lost materials while the tag
    // is selected.
    private const float CheckInterval = 0.5f;

    private static BuildUiTagButton _button;
    /// <summary>
    /// Null means no baseline yet: the first check after selecting the tag only records the state.
    /// </summary>
    private static int? _lastState;
    private static float _nextCheck;

    // True while the custom tag is the open menu's category.
    public static bool Selected(BuildUi ui) => _button != null && ui.m_currentTagId == TagId;

    // Keeps the button in step with the setting.
    public static void Ensure(BuildUi ui)
    {
        if (ui == null) return;

        if (!Plugin.BuildableCategory.Value)
        {
            if (_button == null) return;

            // Turning the category off while it's the open tab falls back to the all-pieces tag.
            bool wasSelected = Selected(ui);
            // wasSelected has to be read first, because Destroy nulls _button and Selected would
            // then return false.
            Destroy();
            if (wasSelected && ui.isActiveAndEnabled) ui.OnSelectTag(-1);
            return;
        }

        if (_button != null) return;

        // Cloned from the all-pieces button and placed at its position in the layout.
        var source = ui.m_showAllTagsButton;
        var go = Object.Instantiate(source.gameObject, source.transform.parent, false);
        go.name = ObjectName;
        // Taking the source's index pushes the all-pieces button down one, so Buildable sits just
        // before it.
        go.transform.SetSiblingIndex(source.transform.GetSiblingIndex());

        _button = go.GetComponent<BuildUiTagButton>();
        _button.Setup(Label, TagId, false);
        _button.SetToggled(ui.m_currentTagId == TagId);

        // Route the button's events to the menu's own handlers.
        _button.Hover += ui.OnHoverTag;
        _button.Selected += ui.OnSelectTag;
        _button.NavigatedTo += ui.OnNavigatedToTag;

        if (ui.isActiveAndEnabled) ui.ConfigureButtonNavigation();
    }

    public static void Destroy()
    {
        if (_button != null) Object.Destroy(_button.gameObject);
        _button = null;
        // A new button starts with no baseline, so its first check cannot trigger a refresh.
        _lastState = null;
    }

    public static bool TryGetButton(int tagId, out BuildUiTagButton button)
    {
        button = tagId == TagId ? _button : null;
        return button != null;
    }

    // Filters a piece list for the Buildable category.
    public static void Filter(IList<Piece> pieces)
    {
        var player = Player.m_localPlayer;
        if (player == null) return;

        // Repair and remove entries are tools rather than buildable pieces; keep them.
        for (int i = pieces.Count - 1; i >= 0; --i)
        {
            var piece = pieces[i];
            if (!piece.m_repairPiece && !piece.m_removePiece && !HasMaterials(player, piece))
                pieces.RemoveAt(i);
        }
    }

    // Called every frame; does work only while the Buildable tab is selected and on its budget.
    public static void Update(BuildUi ui)
    {
        if (!Selected(ui) || ui.m_currentBuildTool == null)
        {
            _lastState = null;
            return;
        }

        // Unscaled time keeps the budget running while the game's time scale is 0. The first
        // check after selecting the tag runs at once; the budget applies once a baseline is recorded.
        if (_lastState.HasValue && Time.unscaledTime < _nextCheck) return;
        _nextCheck = Time.unscaledTime + CheckInterval;

        var player = Player.m_localPlayer;
        if (player == null) return;

        // Refresh the piece buttons when the buildability state changes.
        int state = 17;
        foreach (var piece in ui.m_currentBuildTool.m_availablePieces)
            state = state * 31 + (HasMaterials(player, piece) ? 1 : 0);

        // A refresh needs an earlier recorded value, so the first check after selection never
        // refreshes.
        bool changed = _lastState.HasValue && _lastState.Value != state;
        _lastState = state;
        if (changed) ui.UpdatePieceButtons();
    }

    private static bool HasMaterials(Player player, Piece piece)
    {
        // The no-cost cheat or the world's free-build key makes every piece count as affordable.
        if (player.NoCostCheat() || ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey()))
            return true;

        var inventory = player.GetInventory();
        foreach (var requirement in piece.m_resources)
        {
            // Requirements with no item or a zero or negative amount never block a piece.
            if (requirement.m_resItem == null || requirement.m_amount <= 0) continue;
            // Counts by the item's shared name, so every stack with that name adds to the total.
            if (inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < requirement.m_amount)
                return false;
        }

        return true;
    }
}

// Lets the menu find the Buildable button by its tag id.
[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.TryGetTagButtonById))]
internal static class BuildUiTryGetTagButtonByIdPatch
{
    private static bool Prefix(int tagId, ref BuildUiTagButton button, ref bool __result)
    {
        // Any other id runs the original lookup.
        if (!Buildable.TryGetButton(tagId, out var match)) return true;
        button = match;
        __result = true;
        // Returning false skips the original, which would otherwise overwrite the result.
        return false;
    }
}

// For the Buildable tag, the lists return all pieces, which are then filtered.
[HarmonyPatch]
internal static class PieceListGetAvailablePiecesWithTagPatch
{
    static IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(ByUsagePieceList), nameof(ByUsagePieceList.GetAvailablePiecesWithTag));
        yield return AccessTools.Method(typeof(ByMaterialPieceList), nameof(ByMaterialPieceList.GetAvailablePiecesWithTag));
        yield return AccessTools.Method(typeof(FavoritePieceList), nameof(FavoritePieceList.GetAvailablePiecesWithTag));
    }

    /// <summary>
    /// __state carries the flag to the postfix, because tagId is rewritten to -1 here so the
    /// original returns every piece.
    /// </summary>
    private static void Prefix(ref int tagId, out bool __state)
    {
        __state = tagId == Buildable.TagId;
        if (__state) tagId = -1;
    }

    private static void Postfix(IList<Piece> resultOut, bool __state)
    {
        if (__state) Buildable.Filter(resultOut);
    }
}

// Moves the material separator one place down when the Buildable button shares its parent,
// so the button stays above it.
[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.PlaceSeparator))]
internal static class BuildUiPlaceSeparatorPatch
{
    private static void Postfix(BuildUi __instance)
    {
        var divider = __instance.m_materialSeparator;
        if (!divider.gameObject.activeSelf
            || !Buildable.TryGetButton(Buildable.TagId, out var button)
            || !button.gameObject.activeSelf
            || button.transform.parent != divider.parent) return;

        // Moves it after the button; without this the separator stays above the button.
        divider.SetSiblingIndex(divider.GetSiblingIndex() + 1);
    }
}
