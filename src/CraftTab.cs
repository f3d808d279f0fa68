namespace BetterBuildMenu;

// The craft tab an item belongs to.
internal enum CraftTab
{
    Weapons,
    Armour,
    Misc,
}
