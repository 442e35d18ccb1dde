// Stand-in for the game's Smelter (smelter, blast furnace): conversions, and fuel, ore queue and finished
// output kept in its ZDO. Each call of its tick smelts one ore, burning fuel through SetFuel.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
    }

    public string m_name = "";
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 20;
    public int m_fuelPerProduct = 1;
    public List<ItemConversion> m_conversion = new();
    public ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();
    // The game runs its tick on a timer; here it runs every frame.
    private void Update() => UpdateSmelter();

    public void UpdateSmelter()
    {
        if (!m_nview.IsValid() || !m_nview.IsOwner() || GetQueueSize() == 0) return;
        if (m_fuelItem != null)
        {
            if (GetFuel() < m_fuelPerProduct) return;
            SetFuel(GetFuel() - m_fuelPerProduct);
        }
        SetQueue(Queue().Skip(1));
        m_nview.GetZDO().Set("spawnamount", GetOutputAmount() + 1);
    }

    public float GetFuel() => m_nview.GetZDO().GetFloat("fuel");
    public void SetFuel(float fuel) => m_nview.GetZDO().Set("fuel", fuel);
    private List<string> Queue() => m_nview.GetZDO().GetString("queue").Split(',', System.StringSplitOptions.RemoveEmptyEntries).ToList();
    private void SetQueue(IEnumerable<string> queue) => m_nview.GetZDO().Set("queue", string.Join(",", queue));
    public int GetQueueSize() => Queue().Count;
    public string GetQueuedOre() => Queue().FirstOrDefault() ?? "";
    /// <summary>Finished output waiting to be taken.</summary>
    public int GetOutputAmount() => m_nview.GetZDO().GetInt("spawnamount");

    public bool IsItemAllowed(string itemName) => m_conversion.Any(c => c.m_from.name == itemName);

    /// <summary>A player puts one ore in: refused where it is not allowed or the queue is full.</summary>
    public bool OnAddOre(ItemDrop item)
    {
        if (!IsItemAllowed(item.name))
        {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_wontwork");
            return false;
        }
        if (GetQueueSize() >= m_maxOre) return false;
        SetQueue(Queue().Append(item.name));
        return true;
    }

    public string OnHoverAddOre() => Localization.instance.Localize($"{m_name} ({GetQueueSize()}/{m_maxOre})");
    public string OnHoverAddFuel() => Localization.instance.Localize($"{m_name} ({m_fuelItem.m_itemData.m_shared.m_name} {GetFuel():0}/{m_maxFuel})");
}
