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
    public enum PrivacySetting { Private, Public }

    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public bool m_checkGuardStone;
    // The builder: a private container opens only for them.
    public long m_owner;
    public ZNetView m_nview;

    private Inventory m_inventory;

    public Inventory GetInventory() => m_inventory ??= new Inventory(m_width, m_height);

    public string GetHoverName() => m_name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name) + (CheckAccess(Game.PlayerID()) ? "\n[E] Open" : "\n(Private)");

    public bool CheckAccess(long playerID) => m_privacy != PrivacySetting.Private || m_owner == 0 || m_owner == playerID;

    public void Interact(Player user)
    {
        if ((m_checkGuardStone && !PrivateArea.CheckAccess(transform.position, 0f, true, false)) || !CheckAccess(Game.PlayerID()))
            user.Message(MessageHud.MessageType.Center, "You can't open this");
        else InventoryGui.instance.Show(this, null);
    }
}

// A ward: inside its radius only its owner has access.
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    public long m_ownerId;

    // False when the point lies inside another player's ward.
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        foreach (var area in Object.FindObjectsByType<PrivateArea>(FindObjectsSortMode.None))
        {
            if (area.m_ownerId == Game.PlayerID() || Distance(point, area.transform.position) > area.m_radius + radius) continue;
            if (flash) Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Private area");
            return false;
        }
        return true;
    }

    private static float Distance(Vector3 a, Vector3 b) => (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
}
