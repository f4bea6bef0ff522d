/*
 * On a mouse-up-as-button event, loads the referenced item shop asset through the asset manager's
 * shop loader and opens it in the shop UI once loading completes; nothing happens while an
 * inventory object is selected.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Yarn.Unity;

public class OpenShopOnEvent : OnEvent {
    public OpenShopOnEvent() {
        _ListenEventName = Events.MouseUpAsButton;
    }

    [SerializeField, HideInInspector]
    private AssetReference ShopRef;

    public override void OnEventFunc(EventData data) {
        // Cancel if something is selected.
        if (InventoryManager.SelectedObject != null) {
            return;
        }

        AssetManager.Instance.Shops.LoadAssetRef<ItemShop>(ShopRef, OpenShop);
    }

    private void OpenShop(AsyncOperationHandle<ItemShop> async) {
        ShopUI.OpenShop(async.Result);
    }
}
