/*
 * A ScriptableObject loaded on demand from Resources holds one typed database per kind of
 * addressable game content and reports how many assets are still loading, across those databases,
 * every character's pose database and a manually adjusted counter. AssetManager.Instance is the
 * shared entry point, and other code, including RoomDatabase.RoomList, reaches the databases
 * through it. RoomDatabase keeps room-to-scene and scene-to-rooms maps, rebuilt after
 * deserialization from a serialized list. RoomList instantiates a scene's rooms and reports
 * progress through "Loading" events. InventoryObjectDatabase restores a name-to-display-name map
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[CreateAssetMenu(fileName = "AssetManager", menuName = "Settings/AssetManager", order = 3)]
[DefaultUnityInspector]
public class AssetManager : ScriptableObject, ISerializationCallbackReceiver
{
    /// <summary>
    /// Cached singleton, filled lazily by the Instance getter.
    /// </summary>
    private static AssetManager _Instance;
    /// <summary>
    /// Loads not tracked by any database; only changed through the clamping OtherAssetsLoading
    /// setter.
    /// </summary>
    private static int _OtherAssetsLoading = 0;

    /// <summary>
    /// Loads the asset from Resources on first access, and again if the cached reference has been
    /// destroyed, because Unity's boolean test treats a destroyed object as false.
    /// </summary>
    public static AssetManager Instance
	{
		get
		{
			if (!_Instance)
			{
				_Instance = Resources.Load<AssetManager>("ScriptableObjects/AssetManager");
			}
			return _Instance;
		}
	}

    /// <summary>
    /// True while the combined count below is above zero, so it recomputes every sum on each read.
    /// </summary>
    public static bool AreAssetsLoading
    {
        get
        {
            return NumberOfAssetsLoading > 0;
        }
    }

    /// <summary>
    /// Summed fresh on every read, so the value can drop between two reads in the same coroutine as
    /// loads finish.
    /// </summary>
    public static int NumberOfAssetsLoading
    {
        get
        {
            // Pose databases are owned by each character rather than by this manager, so they are
            // collected separately.
            int poseAssets = 0;
            foreach (CharacterSettings character in CharacterSettings.AllCharacters)
            {
                poseAssets += character.PoseDatabase.NumberOfAssetsLoading;
            }

            // Eight databases, the manual counter and the pose total; a new database field only
            // takes part in loading progress if it is added here too.
            return Instance.Characters.NumberOfAssetsLoading 
                + Instance.Dates.NumberOfAssetsLoading 
                + Instance.YarnScripts.NumberOfAssetsLoading 
                + Instance.MusicCues.NumberOfAssetsLoading 
                + Instance.SoundCues.NumberOfAssetsLoading 
                + Instance.InventoryObjects.NumberOfAssetsLoading 
                + Instance.Rooms.NumberOfAssetsLoading 
                + Instance.Shops.NumberOfAssetsLoading 
                + OtherAssetsLoading
                + poseAssets;
        }
    }

    /// <summary>
    /// Counter for loads that callers start and finish themselves, raising it before a load and
    /// lowering it after.
    /// </summary>
    public static int OtherAssetsLoading
    {
        get
        {
            return _OtherAssetsLoading;
        }
        set
        {
            // A negative value, such as decrementing from 0 to -1, logs an error and is stored as
            // 0, so the total can never go below zero.
            if (value < 0)
            {
                Debug.LogError("ATTEMPTED TO REDUCE LOADING ASSETS BELOW ZERO.");
            }
            _OtherAssetsLoading = Math.Max(0, value);
        }
    }

    /// <summary>
    /// One database per content type; each reports its own loading count and is reloaded by
    /// ReloadDatabases.
    /// </summary>
    public CharacterDatabase Characters = new CharacterDatabase();
    public DateDatabase Dates = new DateDatabase();
    public TextAssetDatabase YarnScripts = new TextAssetDatabase();
    public MusicCueDatabase MusicCues = new MusicCueDatabase();
    public SoundCueDatabase SoundCues = new SoundCueDatabase();
    public InventoryObjectDatabase InventoryObjects = new InventoryObjectDatabase();
    public RoomDatabase Rooms = new RoomDatabase();
    public ShopDatabase Shops = new ShopDatabase();

    void OnEnable()
    {
    }

    /// <summary>
    /// Reloads the eight databases in field order; character pose databases are not included.
    /// </summary>
    public void ReloadDatabases()
    {
        Characters.ReloadDatabase();
        Dates.ReloadDatabase();
        YarnScripts.ReloadDatabase();
        MusicCues.ReloadDatabase();
        SoundCues.ReloadDatabase();
        InventoryObjects.ReloadDatabase();
        Rooms.ReloadDatabase();
        Shops.ReloadDatabase();
    }

    public void OnBeforeSerialize()
    {
    }
    public void OnAfterDeserialize()
    {
      
    }


}

[Serializable]
public class AtlasDatabase : AssetReferenceDatabase<SpriteAtlas>
{

}

[Serializable]
public class CharacterDatabase : AssetReferenceDatabase<CharacterSettings>
{

}

[Serializable]
public class DateDatabase : AssetReferenceDatabase<DateInfo>
{
  
}

[Serializable]
public class SoundCueDatabase : AssetReferenceDatabase<SoundCue>
{

}

[Serializable]
public class MusicCueDatabase : AssetReferenceDatabase<MusicCue>
{

}

[Serializable]
public class TextAssetDatabase : AssetReferenceDatabase<TextAsset>
{
  
}

[Serializable]
public class ShopDatabase : AssetReferenceDatabase<ItemShop>
{
}



[Serializable]
public class InventoryObjectDatabase : AssetReferenceDatabase<InventoryObject>
{

    /// <summary>
    /// Runtime lookup from item label to metadata; it is not serialized itself and is rebuilt from
    /// InventoryMetaInfo.
    /// </summary>
    Dictionary<string, InventoryObjectMetaInfo> NameToMetaInfo = new Dictionary<string, InventoryObjectMetaInfo>();

    /// <summary>
    /// Serialized copy of the dictionary's values, kept out of the Inspector.
    /// </summary>
    [UnityEngine.SerializeField, UnityEngine.HideInInspector] List<InventoryObjectMetaInfo> InventoryMetaInfo;

    /// <summary>
    /// Keeps an item's display name so it can be read without loading the InventoryObject asset.
    /// </summary>
    [Serializable]
    struct InventoryObjectMetaInfo
    {
        public string Name;
        public string DisplayName;

        public InventoryObjectMetaInfo(string label, InventoryObject obj)
        {
            Name = label;
            DisplayName = obj.DisplayName;
        }
    }

    /// <summary>
    /// Copies the dictionary into the serializable list, since Unity cannot serialize a Dictionary
    /// directly.
    /// </summary>
    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        InventoryMetaInfo = new List<InventoryObjectMetaInfo>(NameToMetaInfo.Values);
    }

    /// <summary>
    /// Rebuilds the dictionary from the list; a repeated Name keeps the last entry.
    /// </summary>
    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();

        // Cleared first so entries from an earlier deserialization do not survive.
        NameToMetaInfo.Clear();
        foreach (InventoryObjectMetaInfo meta in InventoryMetaInfo)
        {
            NameToMetaInfo[meta.Name] = meta;
        }
    }

    /// <summary>
    /// Returns null for an unknown name, because TryGetValue leaves the struct at its default,
    /// whose DisplayName is null.
    /// </summary>
    public string GetItemDisplayName(string itemName)
    {
        NameToMetaInfo.TryGetValue(itemName, out InventoryObjectMetaInfo metaData);

        return metaData.DisplayName;
    }

    public override bool OnProcessObject(ProcessObjectInfo info)
    {
        return base.OnProcessObject(info);
    }
}

/// <summary>
/// Database of room prefabs that also records which scene each room belongs to, so all rooms of a
/// scene can be instantiated together.
/// </summary>
[Serializable]
public class RoomDatabase : ComponentAssetReferenceDatabase<Room>
{
    [Serializable]
    public struct RoomInfo
    {
        public string RoomName;
        public string SceneName;

        public RoomInfo(string roomName, string sceneName)
        {
            RoomName = roomName;
            SceneName = sceneName;
        }
    }

    /// <summary>
    /// A scene's room names in insertion order, each used as a key into the Rooms database's
    /// AssetMap.
    /// </summary>
    [Serializable]
    public class RoomList : List<string>
    {
        public RoomList(int count) : base(count)
        {
        }

        /// <summary>
        /// Coroutine that starts every instantiation at once, then waits on them in order,
        /// reporting "Loading" progress from 0.33 to 0.67 while a room instantiates and from 0.67
        /// to 1.0 while dependent assets finish.
        /// </summary>
        public IEnumerator InstantiateAllRooms(Action<Room[]> onRoomsLoaded = null)
        {
            // Every request is issued before any wait, so the rooms load in parallel.
            AsyncOperationHandle<GameObject>[] asyncs = new AsyncOperationHandle<GameObject>[Count];
            for (int i = 0; i < Count; i++)
            {
                asyncs[i] = Addressables.InstantiateAsync(AssetManager.Instance.Rooms.AssetMap[this[i]]);
            }

            Room[] rooms = new Room[Count];

            for (int i = 0; i < asyncs.Length; i++)
            {
                while (!asyncs[i].IsDone)
                {
                    // With 3 rooms, while room index 1 is pending this sends 0.33 + (1/3) * 0.33 =
                    // 0.44.
                    EventSystem.DispatchEvent(Game.GameSession, "Loading", new FloatEvent(0.33f + (i / (float)asyncs.Length) * 0.33f));
                    yield return asyncs[i];
                }
                yield return null;
                // Snapshot used as the denominator: if 4 assets were loading and 1 remains,
                // progress is 0.67 + (3/4) * 0.33, about 0.92.
                float assetCount = AssetManager.NumberOfAssetsLoading;
                while (AssetManager.AreAssetsLoading)
                {
                    EventSystem.DispatchEvent(
                    Game.GameSession, 
                    "Loading", 
                    new FloatEvent(0.67f + (((assetCount - AssetManager.NumberOfAssetsLoading) / assetCount) * 0.33f)));
                    yield return null;
                }
                // A null Result, or a prefab without a Room component, leaves a null slot at that
                // index.
                rooms[i] = asyncs[i].Result?.GetComponentInChildren<Room>();
            }
            // Called once, with rooms in the same order as the list's names.
            onRoomsLoaded?.Invoke(rooms);
        }
    }

    /// <summary>
    /// Built only by AddRoom; a room name added twice keeps the scene given last.
    /// </summary>
    public Dictionary<string, string> RoomToSceneMap = new Dictionary<string, string>();
    public Dictionary<string, RoomList> SceneToRoomsMap = new Dictionary<string, RoomList>();

    [SerializeField]
    List<RoomInfo> SerializedRooms = new List<RoomInfo>();

    /// <summary>
    /// Both maps are rebuilt from SerializedRooms after each deserialization.
    /// </summary>
    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize(); 
        
        RoomToSceneMap.Clear();
        SceneToRoomsMap.Clear();
        foreach (RoomInfo room in SerializedRooms)
        {
            // Passes false so replaying the saved list does not append it to itself again.
            AddRoom(room, false); 
        }
    }

    void AddRoom(Room room, bool serialize)
    {
        AddRoom(new RoomInfo(room.ConstantIdentifier, room.SceneName), serialize);
    }
    /// <summary>
    /// Adds the room to both maps, creating the scene's list on its first room; with serialize true
    /// it also records the room so it survives the next serialization.
    /// </summary>
    void AddRoom(RoomInfo room, bool serialize)
    {
        string roomName = room.RoomName;
        RoomToSceneMap[roomName] = room.SceneName;
        if (!SceneToRoomsMap.TryGetValue(room.SceneName, out RoomList list))
        {
            list = new RoomList(1);
            SceneToRoomsMap[room.SceneName] = list;
        }
        // Appended without a duplicate check, so adding the same room twice lists it twice for its
        // scene.
        list.Add(roomName);
        if (serialize)
        {
            SerializedRooms.Add(room);
        }
    }

    public override void ReloadDatabase()
    {
        base.ReloadDatabase();
    }

    public override AsyncOperationHandle<GameObject> LoadAsset(string label, Action<AsyncOperationHandle<GameObject>> onComplete = null)
    {
        Addressables.LoadAssetAsync<GameObject>(GetAsset(label));
        return base.LoadAsset(label, onComplete);
    }

    public override AsyncOperationHandle<GameObject>[] LoadAllAssets(Action<AsyncOperationHandle<GameObject>> onObjectLoaded = null)
    {
        Addressables.LoadAssetsAsync<GameObject>(GetAllAssets(), null, Addressables.MergeMode.Union);

        return base.LoadAllAssets(onObjectLoaded);
    }
}

[Serializable]
public class PoseDatabase : AssetReferenceDatabase<GameObject>
{
}
