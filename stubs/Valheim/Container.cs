// Stand-in for the game's containers and wards: what the player can point at, open and may access.
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public class Container : MonoBehaviour, Hoverable
{
    public enum PrivacySetting { Private, Group, Public }

    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public bool m_checkGuardStone;
    // The player who built it; a private container opens only for them.
    public long m_owner;
    public ZNetView m_nview;

    private Inventory m_inventory;

    private void Awake()
    {
        if (m_nview == null) m_nview = GetComponent<ZNetView>();
    }

    public Inventory GetInventory() => m_inventory ??= new Inventory(m_name, m_width, m_height);

    public string GetHoverName() => m_name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string name = Localization.instance.Localize(m_name);
        long id = Game.instance != null ? Game.instance.GetPlayerProfile().GetPlayerID() : 0;
        if (!CheckAccess(id)) return name + "\n(Private)";
        return name + "\n[E] Open";
    }

    public bool CheckAccess(long playerID) => m_privacy != PrivacySetting.Private || m_owner == 0 || m_owner == playerID;

    public bool Interact(Player user)
    {
        long id = Game.instance != null ? Game.instance.GetPlayerProfile().GetPlayerID() : 0;
        if ((m_checkGuardStone && !PrivateArea.CheckAccess(transform.position, 0f, true, false)) || !CheckAccess(id))
        {
            user.Message(MessageHud.MessageType.Center, "You can't open this");
            return false;
        }
        if (InventoryGui.instance == null) return false;
        InventoryGui.instance.Show(this, null);
        return true;
    }
}

// A ward: inside its radius only its owner has access.
public class PrivateArea : MonoBehaviour
{
    public string m_name = "Ward";
    public float m_radius = 10f;
    public long m_ownerId;
    public bool m_enabled = true;

    public bool IsInside(Vector3 point, float radius)
    {
        var p = transform.position;
        float dx = point.x - p.x, dy = point.y - p.y, dz = point.z - p.z;
        float reach = m_radius + radius;
        return dx * dx + dy * dy + dz * dz <= reach * reach;
    }

    // False when the point lies inside an enabled ward of another player.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long id = Game.instance != null ? Game.instance.GetPlayerProfile().GetPlayerID() : 0;
        foreach (var area in Object.FindObjectsByType<PrivateArea>(FindObjectsSortMode.None))
        {
            if (!area.m_enabled || area.m_ownerId == id || !area.IsInside(point, radius)) continue;
            if (flash && Player.m_localPlayer != null) Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Private area");
            return false;
        }
        return true;
    }
}
