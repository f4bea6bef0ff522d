/*
 * Item definition asset holding display data, usage flags and prices, identified by its asset
 * name.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[CreateAssetMenu(fileName = "InventoryObject", menuName = "Settings/InventoryObject", order = 9)]
public class InventoryObject : ScriptableObject, IConstantIdentifier
{
	[SerializeField, HideInInspector]
	private string _DisplayName;
	public string DisplayName
	{
		get => _DisplayName;
		set
		{
			_DisplayName = value;
		}
	}

	/// <summary>
	/// Inventory entries are looked up and matched by this name, so renaming the asset changes the
	/// item's key.
	/// </summary>
	public string ConstantIdentifier => name;

	public Sprite ItemSprite;
	[TextArea]
	public string Description;

	public string InteractionNodeName = "";
	public bool Stackable;
	public bool Unique;
	public bool RemoveAfterUse = true;

	public bool Buyable;
	public int BuyPrice;
	public bool Sellable;
	/// <summary>
	/// Half the buy price, truncated, with a minimum of 1; e.g. BuyPrice 5 gives 2, and BuyPrice 0
	/// gives 1.
	/// </summary>
	public int SellPrice { get => Mathf.Max(1, (int)(BuyPrice * .5f)); }

	public void Awake()
	{
		OnValidate();
	}

	public void OnEnable()
	{
		OnValidate();
	}

	public void OnValidate()
	{
		UpdateName();
	}

	private void UpdateName()
	{
		
	}
}
