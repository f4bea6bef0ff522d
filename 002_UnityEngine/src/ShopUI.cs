using UnityEngine;

/// <summary>
/// Opens shops: "OpenShop" (EventData&lt;ItemShop&gt;) is sent on the game session for the shop
/// screen.
/// </summary>
public static class ShopUI
{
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

    public static void OpenShop(ItemShop shop)
    {
        EventSystem.DispatchEvent(Game.GameSession, "OpenShop", new EventData<ItemShop>(shop));
    }
}
