// Stand-in for the game's CookingStation (cooking rack, oven): slots and fuel kept in its ZDO, a cooking
// tick of one second that burns fuel through SetFuel and calls UpdateVisual. Drawing a slot records what
// it would show.
using System.Collections.Generic;
using UnityEngine;

public class CookingStation : MonoBehaviour
{
    public enum Status { NotDone, Done }

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    public List<ItemConversion> m_conversion = new();
    public Transform[] m_slots = new Transform[0];
    public bool m_useFuel;
    public int m_maxFuel = 10;
    public float m_secPerFuel = 1f;
    public GameObject m_haveFireObject;
    public GameObject m_haveFuelObject;
    public ZNetView m_nview;
    /// <summary>What each slot shows, as SetSlotVisual last drew it.</summary>
    public readonly Dictionary<int, string> m_slotVisuals = new();

    private void Awake() => m_nview = GetComponent<ZNetView>();
    // The game cooks on a timer; here it does so every frame.
    private void Update() => UpdateCooking();

    public void UpdateCooking()
    {
        if (!m_nview.IsValid() || !m_nview.IsOwner()) return;
        bool fireLit = !m_useFuel || GetFuel() > 0f;
        bool cooking = false;
        for (int i = 0; fireLit && i < m_slots.Length; i++)
        {
            GetSlot(i, out string item, out float time, out Status status, out bool used);
            if (!used) continue;
            cooking = true;
            ItemConversion conversion = m_conversion.Find(c => c.m_from.name == item);
            if (conversion != null && time + 1f >= conversion.m_cookTime)
                SetSlot(i, conversion.m_to.name, 0f, Status.Done);
            else
                SetSlot(i, item, time + 1f, status);
        }
        if (m_useFuel && cooking)
            SetFuel(Mathf.Max(0f, GetFuel() - 1f / m_secPerFuel));
        UpdateVisual(fireLit);
    }

    // The game draws the slots, fire and fuel here; with no renderer the stand-in draws nothing.
    private void UpdateVisual(bool fireLit) { }

    public void SetSlotVisual(int slot, string item, bool fireLit, Status status) =>
        m_slotVisuals[slot] = item == "" ? "" : $"{item} {status}{(fireLit ? " on fire" : "")}";

    public float GetFuel() => m_nview.GetZDO().GetFloat("fuel");
    public void SetFuel(float fuel) => m_nview.GetZDO().Set("fuel", fuel);

    public void GetSlot(int slot, out string itemName, out float cookedTime, out Status status, out bool used)
    {
        ZDO zdo = m_nview.GetZDO();
        itemName = zdo.GetString("slot" + slot);
        cookedTime = zdo.GetFloat("slot" + slot + "_time");
        status = (Status)zdo.GetInt("slot" + slot + "_status");
        used = itemName != "";
    }

    private void SetSlot(int slot, string itemName, float cookedTime, Status status)
    {
        ZDO zdo = m_nview.GetZDO();
        zdo.Set("slot" + slot, itemName);
        zdo.Set("slot" + slot + "_time", cookedTime);
        zdo.Set("slot" + slot + "_status", (int)status);
    }

    /// <summary>A player puts an item on the first free slot.</summary>
    public void RPC_AddItem(long sender, string itemName)
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out _, out _, out _, out bool used);
            if (used) continue;
            SetSlot(i, itemName, 0f, Status.NotDone);
            return;
        }
    }

    /// <summary>Takes the first done item off and drops it at the user's point.</summary>
    public void RPC_RemoveDoneItem(long sender, Vector3 userPoint, int amount)
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out string item, out _, out Status status, out bool used);
            if (!used || status != Status.Done) continue;
            SetSlot(i, "", 0f, Status.NotDone);
            new GameObject(item).AddComponent<ItemDrop>().transform.position = userPoint;
            return;
        }
    }
}
