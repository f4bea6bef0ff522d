/*
 * Keeps named inventories in a singleton asset: the player's under "Player", plus one per shop
 * keyed by the shop's identifier. Static helpers route additions, lookups and removals to the
 * inventory chosen by label. On GameLoaded the whole dictionary is replaced from save data. On
 * ResetState it is restored from a deep-copied snapshot, which is first taken on
 * AllTextsInitialized, when the ResetState listener is also connected. SerializableInventory holds
 * InventoryObjectInfo entries that pair an addressable reference with a stack count and a lazily
 * resolved InventoryObject. Adding by name loads the asset asynchronously, so an item appears only
 * once its load completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[CreateAssetMenu(fileName = "InventoryManager", menuName = "Settings/InventoryManager", order = 9)]
public class InventoryManager : ScriptableObject, ISerializationCallbackReceiver
{
	[Serializable]
	public class InventoryStorage : SerializableDictionary<string, SerializableInventory>
	{
		public InventoryStorage(Dictionary<string, SerializableInventory> dict) : base(dict) { }
	}

	public const string PlayerInventoryLabel = "Player";

	private static InventoryManager _Instance;
	public static InventoryManager Instance {
		get {
			if (!_Instance)
				_Instance = Resources.Load<InventoryManager>("ScriptableObjects/InventoryManager");
			return _Instance;
		}
	}

	public Dictionary<string, SerializableInventory> Inventories = new Dictionary<string, SerializableInventory>
	{
		{ PlayerInventoryLabel, new SerializableInventory() }
	};
	private Dictionary<string, SerializableInventory> OriginalInventories;

	private static InventoryObject _SelectedObject;
	public static InventoryObject SelectedObject
	{
		get => _SelectedObject;
		set
		{
			// A null selection sends a null sprite on SetMinicon; a real object sends its sprite
			// and makes the minicon a raycast target.
			if (!value)
				EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(null));
			else
			{
				EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(value.ItemSprite));                
				MouseMinicon.MiniconIsRaycastTarget = true;
			}

			_SelectedObject = value;
		}
	}

	public SerializableInventory Inventory
	{
		// Throws KeyNotFoundException if the dictionary from a save or reset has no "Player"
		// entry.
		get => Inventories[PlayerInventoryLabel];
		set => Inventories[PlayerInventoryLabel] = value;
	}

	public void OnEnable()
	{
		// Each connection made here or in OnAllTextsInitialized is undone in OnDisable.
		OnValidate();
		EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded);
		EventSystem.Connect(Game.GameSession, "AllTextsInitialized", OnAllTextsInitialized);
	}

	private void OnAllTextsInitialized(EventData obj)
	{
		EventSystem.Connect(Game.GameSession, "ResetState", OnResetState);
		GetOriginalInventories();
	}

	private void GetOriginalInventories()
	{
		// Clones every inventory, and each inventory clones its entries, so later stack changes in
		// the live data do not reach the snapshot.
		OriginalInventories = new Dictionary<string, SerializableInventory>(Inventories.Count);
		foreach (var kvp in Inventories)
		{
			OriginalInventories.Add(kvp.Key, kvp.Value.Clone());
		}
	}

	private void OnGameLoaded(EventData eventData)
	{
		// Replaces every inventory, shops included, with the saved ones; labels missing from the
		// save are dropped.
		var saveData = (SaveGameManager.SaveFileInfo)(eventData as EventData<SaveGameManager.SaveFileInfo>);
		Inventories = saveData.PlayerInventories.ToDictionary();

		EventSystem.DispatchEvent(Game.GameSession, "InventoryLoaded");
    }

	public void OnDisable()
	{
		EventSystem.Disconnect(Game.GameSession, "GameLoaded", OnGameLoaded);
		EventSystem.Disconnect(Game.GameSession, "ResetState", OnResetState);
		EventSystem.Disconnect(Game.GameSession, "AllTextsInitialized", OnAllTextsInitialized);
	}

	private void OnResetState(EventData obj)
	{
		// The live dictionary takes over the snapshot object itself, then a fresh clone is taken
		// so further play cannot alter what the next reset restores.
		Inventories = OriginalInventories;
		GetOriginalInventories();
	}

	public void ResetToDefault()
	{
		// Empties only the player inventory; shop inventories stay as they are.
		ClearInventory(PlayerInventoryLabel);
	}

	public void OnValidate()
	{

	}

	public void Reload()
	{
		OnValidate();
	}

	public void OnBeforeSerialize()
	{

	}

	public void ClearInventory(string label = PlayerInventoryLabel)
	{
		// An unknown label does nothing.
		if (Inventories.TryGetValue(label, out SerializableInventory inv))
			inv.ClearInventory();
	}

	public static void AddItem(string name, int count = 1, string label = PlayerInventoryLabel)
	{
		SerializableInventory inv;
		// An unknown label gets a new empty inventory first, so adding to a new shop label works.
		if (!Instance.Inventories.TryGetValue(label, out inv))
		{
			inv = new SerializableInventory();
			Instance.Inventories.Add(label, inv);
		}

		inv.AddItem(name, count);
	}

	public static SerializableInventory GetOrAddInventory(string shopName)
	{
		SerializableInventory items;
		if (!Instance.Inventories.TryGetValue(shopName, out items))
		{
			items = new SerializableInventory();
			Instance.Inventories.Add(shopName, items);
		}
		return items;
	}

	public static void AddShop(ItemShop shop)
	{
		// Rebuilds the shop's inventory from scratch, adding one unit per call. If no enabled
		// stock has a positive Amount, no entry exists for the shop afterwards.
		Instance.Inventories.Remove(shop.ConstantIdentifier);

		foreach (ItemShop.ItemStock itemStock in shop.InitialStock)
		{
			if (!itemStock.Disabled)
				for(int i = 0; i < itemStock.Amount; i++)
					AddItem(itemStock.Item.ConstantIdentifier, 1, shop.ConstantIdentifier);
		}
	}

	public static bool HasItem(string name, string label = PlayerInventoryLabel)
	{
		return TryGetItem(name, out _, label);
	}

	public static bool TryGetItem(string name, out InventoryObjectInfo info, string label = PlayerInventoryLabel)
	{
		// An unknown label returns false with null info.
		if (Instance.Inventories.TryGetValue(label, out SerializableInventory inv))
		{
			return inv.TryGetItem(name, out info);
		}

		info = null;
		return false;
	}

	public static void RemoveItem(string name, int count = 1, string label = PlayerInventoryLabel)
	{
		if (Instance.Inventories.TryGetValue(label, out SerializableInventory inv))
		{
			inv.RemoveItem(name, count);
		}
	}

	public static void RemoveItemAtIndex(int index, int count = 1, string label = PlayerInventoryLabel)
	{
		if (Instance.Inventories.TryGetValue(label, out SerializableInventory inv))
		{
			inv.RemoveItemAtIndex(index, count);
		}
	}

	public void OnAfterDeserialize()
	{

	}
}

/// <summary>
/// Ordered list of inventory entries that also raises OnItemAdded whenever a new entry is appended.
/// </summary>
[Serializable]
public class SerializableInventory : IEnumerable<InventoryObjectInfo>
{
	[SerializeField]
	private List<InventoryObjectInfo> Inventory;
	public event Action<InventoryObjectInfo> OnItemAdded;

	public int Count => Inventory.Count;

	public void ClearInventory()
	{
		Inventory = new List<InventoryObjectInfo>();
	}

	/// <summary>
	/// Copies clone each entry so stack counts stay independent; OnItemAdded subscribers are not
	/// carried over.
	/// </summary>
	public SerializableInventory(SerializableInventory copyFrom = null)
	{
		if (copyFrom != null)
		{
			Inventory = new List<InventoryObjectInfo>(copyFrom.Inventory.Count);
			foreach (var info in copyFrom.Inventory)
			{
				Inventory.Add(info.Clone());
			}
		}
		else
		{
			Inventory = new List<InventoryObjectInfo>();
		}
	}

	public SerializableInventory Clone()
	{
		return new SerializableInventory(this);
	}

	public void AddItem(string name, int count = 1)
	{
		// An unknown name only logs a warning. The entry is added in the load's Completed
		// callback, so HasItem called right after AddItem can still be false.
		if (AssetManager.Instance.InventoryObjects.GetAsset(name) is var assetRef && assetRef != null)
		{
			AddressableAssetExtensions.LoadWithDependencies<InventoryObject>(assetRef).Completed += (o) =>
			{
				AddItem(assetRef, o.Result, count, name);
			};
		}
		else
		{
			Debug.LogWarning($"No item with name {name} could be found.");
		}
	}

	private void AddItem(AssetReference assetRef, InventoryObject item, int count, string name)
	{
		// A failed load shows an OK confirmation popup and adds nothing.
		if (!item)
		{
			GameGlobals.SpawnOkConfirmation($"Failed to load object: {name}");
			return;
		}

		// If a stackable item is already present, count is added to its stack without raising
		// OnItemAdded (2 plus 3 becomes 5). A unique, non-stackable item that is already present
		// is ignored.
		if (item.Unique || item.Stackable)
		{
			if (TryGetItem(item.ConstantIdentifier, out InventoryObjectInfo info))
			{
				if (item.Stackable)
				{
					info.StackCount += count;
				}
				return;
			}
		}

		// A stackable item gets one entry holding the whole count; a non-stackable item gets count
		// separate entries of one, each raising OnItemAdded.
		if (item.Stackable)
		{
			var invInfo = new InventoryObjectInfo(assetRef, item, count);
			Inventory.Add(invInfo);
			OnItemAdded?.Invoke(invInfo);
		}
		else
		{
			for (; count > 0; count--)
			{
				var invInfo = new InventoryObjectInfo(assetRef, item);
				Inventory.Add(invInfo);
				OnItemAdded?.Invoke(invInfo);
			}
		}
	}

	public bool HasItem(string name)
	{
		return TryGetItem(name, out _);
	}

	public bool TryGetItem(string name, out InventoryObjectInfo info)
	{
		info = null;
		// Linear scan that returns the first entry whose Name matches; Name may trigger a lookup
		// through AssetManager.
		foreach (InventoryObjectInfo inv in Inventory)
		{
			if (inv.Name == name)
			{
				info = inv;
				return true;
			}
		}
		return false;
	}

	public void RemoveItem(string name, int count = 1)
	{
		// Takes units from matching entries in list order until count is used up and deletes
		// emptied entries; index-- offsets RemoveAt so the next entry is not skipped. E.g. [A(1),
		// A(1), B] with count 2 removes both A entries. Any count beyond what exists is ignored.
		for (int index = 0; index < Inventory.Count && count > 0; index++)
		{
			InventoryObjectInfo inv = Inventory[index];
			if (inv.Name == name)
			{
				while (inv.StackCount > 0 && count > 0)
				{
					inv.StackCount--;
					count--;
					if (inv.StackCount <= 0)
					{
						Inventory.RemoveAt(index);
						index--;
					}
				}
			}
		}
	}

	public void RemoveItemAtIndex(int index, int count = 1)
	{
		// An out-of-range index throws from the List indexer. At most count units come off this
		// one entry, and the loop stops once the entry is removed.
		InventoryObjectInfo inv = Inventory[index];
		while (inv.StackCount > 0 && count > 0)
		{
			inv.StackCount--;
			count--;
			if (inv.StackCount <= 0)
			{
				Inventory.RemoveAt(index);
				break;
			}
		}
	}

	public IEnumerator<InventoryObjectInfo> GetEnumerator()
	{
		return Inventory.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return Inventory.GetEnumerator();
	}
}

[Serializable]
public class InventoryObjectInfo
{
	/// <summary>
	/// StackCount's setter raises this on every assignment, even when the value is unchanged.
	/// </summary>
	public event Action<int> OnUpdateStackCount;

	[SerializeField, HideInInspector]
	private int _StackCount;
	public int StackCount
	{
		get => _StackCount;
		set
		{
			_StackCount = value;
			OnUpdateStackCount?.Invoke(value);
		}
	}

	private string _Name;
	public string Name
	{
		get
		{
			// _Name is private and unserialized, so after loading it is empty and gets resolved
			// from AssetRef through AssetManager, then cached.
			if (string.IsNullOrEmpty(_Name))
			{
				_Name = AssetManager.Instance.InventoryObjects.GetTagForAsset(AssetRef);
			}

			return _Name;
		}
		private set => _Name = value;
	}
	public AssetReference AssetRef;
	
	private InventoryObject LoadedObject;
	public InventoryObject Object { get => LoadedObject;
		set
		{
			Name = value ? value.ConstantIdentifier : string.Empty;
			LoadedObject = value;
		}
	}

	/// <summary>
	/// The copy shares AssetRef and the loaded object but not event subscribers.
	/// </summary>
	public InventoryObjectInfo(InventoryObjectInfo rhs)
	{
		StackCount = rhs.StackCount;
		AssetRef = rhs.AssetRef;
		Object = rhs.LoadedObject;
	}

	public InventoryObjectInfo Clone()
	{
		return new InventoryObjectInfo(this);
	}
	
	/// <summary>
	/// Always starts a new async load and returns its handle; on completion the loaded object is
	/// stored and onLoaded receives this entry and the result.
	/// </summary>
	public AsyncOperationHandle<InventoryObject> Load(System.Action<InventoryObjectInfo, InventoryObject> onLoaded = null)
	{
		var op = AssetRef.LoadAssetAsync<InventoryObject>();
		op.Completed += SetLoadedObject;
		op.Completed += (o) =>
		{
			onLoaded?.Invoke(this, o.Result);
		};
		return op;
	}

	/// <summary>
	/// If the object is already loaded, onLoaded runs immediately; otherwise it runs when a new
	/// load completes.
	/// </summary>
	public void Load(System.Action<InventoryObject> onLoaded = null)
	{
		if (!LoadedObject)
		{
			var op = AssetRef.LoadAssetAsync<InventoryObject>();
			op.Completed += SetLoadedObject;
			op.Completed += (o) =>
			{
				onLoaded?.Invoke(o.Result);
			};
		}
		else
		{
			onLoaded?.Invoke(LoadedObject);
		}
	}

	private void SetLoadedObject(AsyncOperationHandle<InventoryObject> obj)
	{
		Object = obj.Result;
	}

	/// <summary>
	/// Object is set last, so a given object sets Name to its identifier, while null leaves Name
	/// empty for the lazy lookup.
	/// </summary>
	public InventoryObjectInfo(AssetReference assetRef, InventoryObject loadedObject = null, int stackCount = 1)
	{
		StackCount = stackCount;
		AssetRef = assetRef;
		Object = loadedObject;
	}
}
