/*
 * Regroups the active piece buttons in BuildUi's button container into sections by each piece's
 * main material and places them by hand under heading rows, in place of the container's grid.
 * Apply decides whether sections apply, then groups and reorders the buttons. Layout then disables
 * the grid and fitter, positions buttons and headings, and sets the container height. Update
 * repeats this when the width changes, and Restore or Destroy hand the layout back. The shared
 * Active flag records that the grid is off, and ConfigureNavigation relies on it to give the
 * hand-placed buttons explicit controller links found by Neighbour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BetterBuildMenu
{
    static class Sections
    {
        /// <summary>
        /// Children with this name are treated as headings everywhere: found again for reuse,
        /// hidden, moved after the buttons and destroyed.
        /// </summary>
        private const string HeadingName = "BetterBuildMenu_Section";
        private const float HeadingHeight = 26;
        // the space between a heading and its first row of pieces
        private const float HeadingGap = 2;
        private const float SectionGap = 8;

        /// <summary>
        /// Reused between calls and cleared at the start of each Apply; it holds only active
        /// buttons that have a piece.
        /// </summary>
        private static readonly List<BuildUiPieceButton> Buttons = new List<BuildUiPieceButton>();
        /// <summary>
        /// Container width at the last layout; it starts at -1, a width no layout records, so the
        /// first Update after a layout compares against a real value.
        /// </summary>
        private static float _laidOutWidth = -1;

        /// <summary>
        /// True while the grid and fitter are switched off and this class owns the button
        /// positions; Restore, Update and ConfigureNavigation all check it first.
        /// </summary>
        public static bool Active { get; private set; }

        public static void Apply(BuildUi ui, bool allowed)
        {
            // When sections should not show, Restore hides the headings and gives placement back
            // to the grid.
            if (!allowed || !InSectionedTag(ui))
            {
                Restore(ui);
                return;
            }

            Buttons.Clear();
            // Inactive buttons and buttons without a piece are not grouped or positioned.
            foreach (Transform transform in ui.m_pieceButtonsContainer)
            {
                var button = transform.GetComponent<BuildUiPieceButton>();
                if (button != null && transform.gameObject.activeSelf && button.Piece != null)
                    Buttons.Add(button);
            }

            // A setting such as "Wood, Fine wood" becomes ["wood", "finewood"]; empty entries from
            // doubled commas are dropped so they never match.
            var order = Plugin.SectionOrder.Value.Split(',')
                .Select(Normalize)
                .Where(name => name.Length > 0)
                .ToList();

            // Buttons are grouped by material prefab name, with "" for pieces without a material.
            // Groups sort by their material's place in the configured order and, on ties such as
            // several unlisted materials, by where their first button stood; buttons inside a
            // group keep their original order. Example: order "stone" with pieces wood, stone,
            // wood gives the stone section first, then both wood buttons.
            var groups = Buttons
                .Select((button, index) => (button, index, material: MainMaterial(button.Piece)))
                .GroupBy(x => x.material?.gameObject.name ?? "")
                .OrderBy(g => OrderIndex(order, g.First().material))
                .ThenBy(g => g.Min(x => x.index))
                .Select(g => (material: g.First().material, buttons: g.OrderBy(x => x.index).Select(x => x.button).ToList()))
                .ToList();

            // moving each button to the end in turn leaves them in section order
            foreach (var (_, group) in groups)
                foreach (BuildUiPieceButton button in group)
                    button.transform.SetAsLastSibling();

            Layout(ui, groups);
        }

        public static void Update(BuildUi ui)
        {
            if (!Active)
                return;

            // a change in width can change how many columns fit, so lay out again
            if (!Mathf.Approximately(ui.m_pieceButtonsContainer.rect.width, _laidOutWidth))
                Apply(ui, true);
        }

        public static void Restore(BuildUi ui)
        {
            if (ui == null)
                return;

            RectTransform container = ui.m_pieceButtonsContainer;

            // headings are hidden even when sections are not active
            foreach (Transform child in container)
                if (child.name == HeadingName)
                    child.gameObject.SetActive(false);

            // Only an active layout needs the grid and fitter re-enabled and a rebuild; otherwise
            // the grid is already placing the buttons.
            if (!Active)
                return;
            Active = false;

            var grid = container.GetComponent<GridLayoutGroup>();
            var fitter = container.GetComponent<ContentSizeFitter>();
            if (grid != null)
                grid.enabled = true;
            if (fitter != null)
                fitter.enabled = true;

            // Rebuilding immediately puts the buttons back into their grid slots in this frame
            // rather than at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(container);
        }

        // hands the layout back to the grid and removes the headings
        public static void Destroy()
        {
            BuildUi ui = Hud.instance?.m_buildUi;
            if (ui == null)
                return;

            // Setting Active first forces Restore down its full path, re-enabling the grid and
            // fitter even when no sectioned layout was active.
            Active = true;
            Restore(ui);

            // The headings were hidden by Restore and are removed here; Unity destroys them at the
            // end of the frame, not at once.
            foreach (Transform child in ui.m_pieceButtonsContainer)
                if (child.name == HeadingName)
                    UnityEngine.Object.Destroy(child.gameObject);
        }

        private static bool InSectionedTag(BuildUi ui)
        {
            // Sections need a visible tag list with a chosen tag and a current piece list of type
            // ByUsagePieceList; any other state returns false.
            if (!ui.m_tagListContainer.gameObject.activeSelf || ui.m_currentTagId < 0)
                return false;

            var pieceList = ui.m_pieceLists[ui.m_currentPieceList] as ByUsagePieceList;
            if (pieceList == null)
                return false;

            string tag = pieceList.GetTagById(ui.m_currentTagId).ToString();
            // The tag's name is matched against the comma-separated SectionTags setting, ignoring
            // case and surrounding spaces.
            return Plugin.SectionTags.Value.Split(',').Any(name => string.Equals(name.Trim(), tag, StringComparison.OrdinalIgnoreCase));
        }

        // materials not named in the order, and pieces without a material, sort
        // after all the named ones
        private static int OrderIndex(List<string> order, ItemDrop material)
        {
            if (material == null)
                return order.Count;

            // The prefab name is tried first, then the localized display name, both normalized, so
            // the setting may name either.
            int index = order.IndexOf(Normalize(material.gameObject.name));
            if (index < 0)
                index = order.IndexOf(Normalize(Localization.instance.Localize(material.m_itemData.m_shared.m_name)));
            return index >= 0 ? index : order.Count;
        }

        // "Refined stone" matches refinedstone in a list
        private static string Normalize(string name)
        {
            // Trim after removing spaces still strips tabs and line breaks around a name.
            return name.Replace(" ", "").Trim().ToLowerInvariant();
        }

        // the requirement with the largest amount
        public static ItemDrop MainMaterial(Piece piece)
        {
            // Requirements with no item or an amount of zero or less are ignored; on equal amounts
            // the earlier requirement wins because the comparison is strict; null when nothing
            // qualifies.
            Piece.Requirement main = null;
            foreach (Piece.Requirement req in piece.m_resources)
                if (req.m_resItem != null && req.m_amount > 0 && (main == null || req.m_amount > main.m_amount))
                    main = req;
            return main?.m_resItem;
        }

        private static void Layout(BuildUi ui, List<(ItemDrop material, List<BuildUiPieceButton> buttons)> groups)
        {
            RectTransform container = ui.m_pieceButtonsContainer;
            var grid = container.GetComponent<GridLayoutGroup>();
            // Without a grid there are no cell sizes to copy, so the method returns before Active
            // is set.
            if (grid == null)
                return;

            var fitter = container.GetComponent<ContentSizeFitter>();

            Active = true;
            // The grid and fitter are turned off so they do not move the buttons or resize the
            // container over the positions set below.
            grid.enabled = false;
            if (fitter != null)
                fitter.enabled = false;

            Vector2 cell = grid.cellSize;
            Vector2 space = grid.spacing;
            RectOffset pad = grid.padding;

            float width = container.rect.width;
            _laidOutWidth = width;
            // Counts the columns that fit with spacing only between them: width 500, padding 10
            // each side, spacing 5 and cell 70 give (500 - 20 + 5) / 75 = 6.46, so 6 columns; at
            // least one column is kept even when the container is narrower than a cell.
            int columns = Mathf.Max(1, Mathf.FloorToInt((width - pad.horizontal + space.x) / (cell.x + space.x)));

            // Existing headings are reused in child order before new ones are created.
            var headings = new Queue<Transform>(container.Cast<Transform>().Where(t => t.name == HeadingName));

            // y is a running offset downward from the container's top; positions are set as
            // negative values because the anchors sit at the top-left.
            float y = pad.top;
            for (int g = 0; g < groups.Count; g++)
            {
                if (g > 0)
                    y += SectionGap;

                Transform heading = headings.Count > 0 ? headings.Dequeue() : CreateHeading(ui, container);
                SetHeading(heading, groups[g].material, pad, y);
                y += HeadingHeight + HeadingGap;

                List<BuildUiPieceButton> buttons = groups[g].buttons;
                for (int i = 0; i < buttons.Count; i++)
                {
                    var rect = (RectTransform)buttons[i].transform;
                    rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
                    rect.sizeDelta = cell;

                    float x = pad.left + (i % columns) * (cell.x + space.x);
                    float top = y + (i / columns) * (cell.y + space.y);
                    // The anchored position refers to the pivot, so the cell's top-left corner is
                    // shifted by the pivot's share of the cell: a 70 by 70 cell with pivot (0.5,
                    // 0.5) at x 10 and top 30 ends at (45, -65).
                    rect.anchoredPosition = new Vector2(x + cell.x * rect.pivot.x, -(top + cell.y * (1 - rect.pivot.y)));
                }

                // Rounded-up row count with spacing only between rows: 7 buttons in 6 columns take
                // 2 rows, so y grows by two cell heights and one spacing.
                int nRows = (buttons.Count + columns - 1) / columns;
                y += nRows * cell.y + Mathf.Max(0, nRows - 1) * space.y;
            }
            y += pad.bottom;

            // headings left over from an earlier layout with more sections
            while (headings.Count > 0)
                headings.Dequeue().gameObject.SetActive(false);

            // keep the headings after all of the buttons
            foreach (Transform heading in container.Cast<Transform>().ToList())
                if (heading.name == HeadingName)
                    heading.SetAsLastSibling();

            // The height is set by hand because the fitter that would size the container is
            // disabled.
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
        }

        private static void SetHeading(Transform heading, ItemDrop material, RectOffset padding, float y)
        {
            heading.gameObject.SetActive(true);

            // full width between the grid's padding
            var rect = (RectTransform)heading;
            rect.offsetMin = new Vector2(padding.left, 0);
            rect.offsetMax = new Vector2(-padding.right, 0);
            // The vertical position and height are set after the offsets, which also reset the
            // vertical edges.
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -y);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, HeadingHeight);

            // Pieces without a main material get the heading "Free" and no icon.
            string text = material != null
                ? Localization.instance.Localize(material.m_itemData.m_shared.m_name)
                : "Free";
            // no icon for pieces without a material
            Heading.Set(heading, text, material != null ? material.m_itemData.GetIcon() : null);
        }

        private static Transform CreateHeading(BuildUi ui, Transform container)
        {
            // The show-all-tags button's text, searched for including inactive children, is passed
            // to Heading.Create with the heading name, height and a size of 18.
            return Heading.Create(HeadingName, container, HeadingHeight, ui.m_showAllTagsButton.GetComponentInChildren<TMP_Text>(true), 18f);
        }

        // explicit controller navigation between the laid-out buttons, since the
        // grid no longer places them
        public static void ConfigureNavigation(BuildUi ui)
        {
            // While the grid places the buttons, their navigation is left as it is.
            if (!Active)
                return;

            var selectables = new List<Selectable>();
            foreach (Transform child in ui.m_pieceButtonsContainer)
            {
                var selectable = child.GetComponent<Selectable>();
                // Inactive or non-interactable children are left out so navigation never lands on
                // them.
                if (child.gameObject.activeInHierarchy && selectable != null && selectable.IsInteractable())
                    selectables.Add(selectable);
            }

            // A button with nothing to its left leads to the piece list's left edge target; the
            // other directions stay null at the edges.
            Selectable leftEdge = ui.GetPieceListEdgeNavigation().selectOnLeft;
            foreach (Selectable selectable in selectables)
            {
                Navigation navigation = selectable.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnLeft = Neighbour(selectables, selectable, 0, -1) ?? leftEdge;
                navigation.selectOnRight = Neighbour(selectables, selectable, 0, 1);
                // Up uses dy 1 because local y grows upward, while Layout puts later rows at lower
                // y.
                navigation.selectOnUp = Neighbour(selectables, selectable, 1, 0);
                navigation.selectOnDown = Neighbour(selectables, selectable, -1, 0);
                selectable.navigation = navigation;
            }
        }

        // the nearest item in the given direction: vertically the closest row, then
        // the closest column within it; horizontally the closest item in the same row
        public static T Neighbour<T>(IList<T> all, T from, int dy, int dx) where T : Component
        {
            Vector3 origin = from.transform.localPosition;
            T best = null;
            float bestDistance = 0;
            float bestOffset = 0;
            foreach (T candidate in all)
            {
                if (candidate == from)
                    continue;

                Vector3 position = candidate.transform.localPosition;
                // along and across are positive in the requested direction; only values of at
                // least 1 count, which skips items in the same row or column.
                float along = (position.y - origin.y) * dy;
                float across = (position.x - origin.x) * dx;
                if (dy != 0)
                {
                    if (along < 1)
                        continue;
                    float offset = Mathf.Abs(position.x - origin.x);
                    // Rows within 1 unit count as equally far, and the smaller horizontal offset
                    // wins: going up from (100, -50), items at (40, 0) and (110, 0) are both 50
                    // away and the one at (110, 0) is chosen.
                    if (best == null || along < bestDistance - 1 || Mathf.Abs(along - bestDistance) < 1 && offset < bestOffset)
                    {
                        best = candidate;
                        bestDistance = along;
                        bestOffset = offset;
                    }
                }
                else if (Mathf.Abs(position.y - origin.y) < 1 && across >= 1)
                {
                    if (best == null || across < bestOffset)
                    {
                        best = candidate;
                        bestOffset = across;
                    }
                }
            }
            // Null when no candidate lies in that direction.
            return best;
        }
    }
}
