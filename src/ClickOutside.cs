/*
 * Hooks the build menu's backdrop so that a left click outside the menu hides the piece selection.
 * Ensure subscribes once and caches the handler. Destroy unsubscribes and clears it so a later
 * Ensure can hook a new menu.
 */
using UnityEngine;

namespace BetterBuildMenu;

// Closes the menu on a click outside it, through the build menu's "CloseButton" backdrop.
internal static class ClickOutside
{
    private static UIInputHandler _backdrop;
    private static bool _warned;

    public static void Ensure(BuildUi ui)
    {
        if (_backdrop != null) return;

        _backdrop = ui.transform.Find("CloseButton")?.GetComponent<UIInputHandler>();
        if (_backdrop == null)
        {
            if (!_warned) Plugin.Log.LogWarning("Click outside to close: couldn't find the build menu's backdrop");
            // Warns at most once, while later Ensure calls keep retrying the lookup without
            // logging.
            _warned = true;
            return;
        }

        _backdrop.m_onLeftClick += OnClick;
    }

    public static void Destroy()
    {
        if (_backdrop != null) _backdrop.m_onLeftClick -= OnClick;
        _backdrop = null;
    }

    private static void OnClick(UIInputHandler _)
    {
        PlayerController.SetTakeInputDelay(0.2f);
        Hud.HidePieceSelection();
    }
}
