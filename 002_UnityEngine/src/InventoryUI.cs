using System;
using UnityEngine;

/// <summary>
/// The backpack, a UILayerObject layer of the dialogue UI: one slot per item the player holds,
/// made when it shows and on OnItemAdded (a slot removes itself at 0). A slot's "ItemTriggered"
/// holds its item (InventoryManager.SelectedObject), or drops it when it is held already; the held
/// item is also dropped once the commands run at a line start or at the dialogue's end use up its last one.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    public InventoryObjectUI SlotPrefab;
    public Transform PlayerSlots;

    protected virtual void Awake()
    {
        EventSystem.Connect(Game.GameSession, "LineStarted", DropUsedUpItem);
        EventSystem.Connect(Game.GameSession, "FinishCommands", DropUsedUpItem);
    }

    protected virtual void OnEnable()
    {
        InventoryManager.Instance.Inventory.OnItemAdded += AddPlayerSlot;
        foreach (InventoryObjectInfo info in InventoryManager.Instance.Inventory)
        {
            AddPlayerSlot(info);
        }
    }

    protected virtual void OnDisable()
    {
        InventoryManager.Instance.Inventory.OnItemAdded -= AddPlayerSlot;
        foreach (Transform slot in PlayerSlots)
        {
            Destroy(slot.gameObject);
        }
    }

    protected virtual void AddPlayerSlot(InventoryObjectInfo info)
    {
        AddSlot(PlayerSlots, info, OnItemTriggered);
    }

    protected InventoryObjectUI AddSlot(Transform parent, InventoryObjectInfo info, Action<EventData> onTriggered)
    {
        InventoryObjectUI slot = Instantiate(SlotPrefab, parent);
        slot.SetItem(info);
        slot.gameObject.Connect("ItemTriggered", onTriggered);
        return slot;
    }

    private void DropUsedUpItem(EventData data)
    {
        InventoryObject item = InventoryManager.SelectedObject;
        if (item && !InventoryManager.HasItem(item.ConstantIdentifier))
        {
            InventoryManager.SelectedObject = null;
        }
    }

    private void OnItemTriggered(EventData data)
    {
        InventoryObject item = InventoryObjectUI.LastInventoryObject.ItemInfo.Object;
        InventoryManager.SelectedObject = InventoryManager.SelectedObject == item ? null : item;
    }
}
