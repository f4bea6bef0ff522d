/*
 * Shop definition asset listing initial stock entries. InventoryManager.AddShop adds each enabled
 * entry's Amount of its item to an inventory labelled with the shop's asset name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemShop", menuName = "Settings/ItemShop", order = 9)]
public class ItemShop : ScriptableObject, IConstantIdentifier
{
	[Serializable]
	public struct ItemStock
	{
		public bool Disabled;
		[SerializeField, HideInInspector]
		private InventoryObject _Item;
		public InventoryObject Item {
			get => _Item;
			set
			{
				// Assigning an item while Amount is 0 raises Amount to 1. ItemStock is a struct,
				// so this changes only the copy being edited, and a list element must be written
				// back.
				_Item = value;
				if (_Item && Amount == 0)
					Amount = 1;
			}
		}
		public bool InfiniteStock;
		public int Amount;
	}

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

	public bool IsStorage;
	public List<ItemStock> InitialStock = new List<ItemStock>();

	public string ConstantIdentifier => name;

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
