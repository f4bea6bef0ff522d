/*
 * Shows one inventory item in a UI slot. SetItem stores the item info, subscribes to its
 * stack-count changes and loads the item to set the sprite and whether the counter is shown.
 * Hover, leave and click raise named events through EventSystem.DispatchEvent. The outline follows
 * the mouse every frame. When the count drops to zero or below, the slot destroys itself, and
 * OnDestroy announces this and unsubscribes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryObjectUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    /// <summary>
    /// Set on each accepted click just before ItemTriggered is dispatched, so handlers can tell
    /// which slot fired.
    /// </summary>
    public static InventoryObjectUI LastInventoryObject;
    
    public Image UIImage;
    public GameObject StackCounter;
    public Outline ObjectOutline;
    
    public InventoryObjectInfo ItemInfo { get; private set; }
    public Button ObjectButton { get; private set; }
    public TMP_Text StackCount { get; private set; }

    private void Awake()
    {
        // StackCounter must be assigned and have a TMP_Text child, or UpdateItemCount fails later.
        StackCount = StackCounter.GetComponentInChildren<TMP_Text>();
        ObjectButton = GetComponent<Button>();
    }

    public void UpdateItemCount()
    {
        UpdateItemCount(ItemInfo.StackCount);
    }

    private void UpdateItemCount(int count)
    {
        // Item is probably gone, destroy this slot too
        StackCount.text = count.ToString();
        
        if (count <= 0)
            gameObject.Destroy();
    }
    
    public void SetItem(InventoryObjectInfo item)
    {
        ItemInfo = item;
        
        // The subscription is made before Load, so count changes raised from then on reach the
        // label; OnDestroy removes it.
        ItemInfo.OnUpdateStackCount += UpdateItemCount;
        ItemInfo.Load(SetItem);
    }

    private void SetItem(InventoryObject obj)
    {
        if (UIImage)
        {
            UIImage.sprite = obj.ItemSprite;
        }
        
        StackCounter.SetActive(obj.Stackable);
        
        UpdateItemCount();
    }

    public void UpdateBuyableObject(InventoryObjectInfo info, InventoryObject obj)
    {
        if (!ObjectButton)
            return;
        
        // Enabled only if the item is buyable and Bits covers BuyPrice; for example, 50 Bits
        // against a price of 50 passes.
        ObjectButton.interactable = WorldManager.Instance.Bits >= obj.BuyPrice && obj.Buyable;
    }

    public void UpdateSellableObject(InventoryObjectInfo info, InventoryObject obj)
    {
        if (!ObjectButton)
            return;
        
        ObjectButton.interactable = obj.Sellable;
    }

    private void OnDestroy()
    {
        EventSystem.DispatchEvent(gameObject, "Destroyed", new EventData<InventoryObjectUI>(this));
        
        ItemInfo.OnUpdateStackCount -= UpdateItemCount;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        EventSystem.DispatchEvent(gameObject, "Selected", new EventData<InventoryObjectUI>(this));
        UpdateOutline();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        EventSystem.DispatchEvent(gameObject, "Deselected", new EventData<InventoryObjectUI>(this));
        UpdateOutline();
    }

    private void Update()
    {
        UpdateOutline();
    }

    private void UpdateOutline()
    {
        // Enable the outline only if we are hovering the mouse in the slot
        if (ObjectOutline)
            ObjectOutline.enabled =
                RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform,
                    Input.mousePosition, GameGlobals.Instance.UICanvas.worldCamera);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!ObjectButton.interactable)
            return;
        
        // A second click in a sequence (clickCount 2) is ignored, so a double click triggers only
        // once.
        if (eventData.clickCount > 1)
            return;
        
        LastInventoryObject = this;
        EventSystem.DispatchEvent(gameObject, "ItemTriggered", new EventData<InventoryObjectUI, PointerEventData>(this, eventData));

        // Once the event has been called, the state of the button has probably changed
        // We want to check it late update then
        gameObject.CallFunctionOnLateUpdate(UpdateOutline);
    }
}
