using UnityEngine;

/// <summary>
/// The shop screen, a UILayerObject layer of the dialogue UI: one slot per item of the shop, buyable
/// while the player's Bits cover its BuyPrice, and one per item the player holds, sellable. A slot's
/// "ItemTriggered" buys or sells one item for Bits. Opening a shop sends "OpenShop"
/// (EventData&lt;ItemShop&gt;) on the game session.
/// </summary>
public class ShopUI : InventoryUI
{
    public Transform ShopSlots;

    private ItemShop Shop;
    private SerializableInventory Stock => InventoryManager.GetOrAddInventory(Shop.ConstantIdentifier);

    /// <summary>Opens the loaded shop of that name.</summary>
    public static void OpenShop(string shopName)
    {
        if (Settings.ShopMap.TryGetValue(shopName, out ItemShop shop))
        {
            OpenShop(shop);
        }
        else
        {
            Debug.LogWarning("No shop of name: " + shopName);
        }
    }

    /// <summary>Shows the shop in the scene's one shop screen.</summary>
    public static void OpenShop(ItemShop shop)
    {
        ShopUI shopUI = GameGlobals.Instance.UICanvas.GetComponentInChildren<ShopUI>(true);
        shopUI.Shop = shop;
        shopUI.gameObject.SetActive(true);
        EventSystem.DispatchEvent(Game.GameSession, "OpenShop", new EventData<ItemShop>(shop));
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Stock.OnItemAdded += AddShopSlot;
        foreach (InventoryObjectInfo info in Stock)
        {
            AddShopSlot(info);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Stock.OnItemAdded -= AddShopSlot;
        foreach (Transform slot in ShopSlots)
        {
            Destroy(slot.gameObject);
        }
    }

    protected override void AddPlayerSlot(InventoryObjectInfo info)
    {
        info.Load(AddSlot(PlayerSlots, info, Sell).UpdateSellableObject);
    }

    private void AddShopSlot(InventoryObjectInfo info)
    {
        info.Load(AddSlot(ShopSlots, info, Buy).UpdateBuyableObject);
    }

    private void Buy(EventData data)
    {
        InventoryObject item = InventoryObjectUI.LastInventoryObject.ItemInfo.Object;
        Trade(item, -item.BuyPrice, Shop.ConstantIdentifier, InventoryManager.PlayerInventoryLabel);
    }

    private void Sell(EventData data)
    {
        InventoryObject item = InventoryObjectUI.LastInventoryObject.ItemInfo.Object;
        Trade(item, item.SellPrice, InventoryManager.PlayerInventoryLabel, Shop.ConstantIdentifier);
    }

    /// <summary>
    /// Moves one item from one inventory to the other for the Bits; the slots follow the stacks,
    /// and the shop's slots check again whether the new Bits buy their item.
    /// </summary>
    private void Trade(InventoryObject item, int bits, string from, string to)
    {
        VariableStorage.SetVariable("$Bits", new Yarn.Value(WorldManager.Instance.Bits + bits));
        InventoryManager.RemoveItem(item.ConstantIdentifier, 1, from);
        InventoryManager.AddItem(item.ConstantIdentifier, 1, to);
        foreach (InventoryObjectUI slot in ShopSlots.GetComponentsInChildren<InventoryObjectUI>())
        {
            slot.UpdateBuyableObject(slot.ItemInfo, slot.ItemInfo.Object);
        }
    }
}
