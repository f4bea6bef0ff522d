using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// The game's settings asset: the settings assets kept in the settings file, the characters and
/// the shops. When enabled it loads the characters and shops of the asset manager, stocks the shops
/// no inventory holds yet, and sends "AllCharactersLoaded" on the game session once they are in.
/// </summary>
[CreateAssetMenu(fileName = "Settings", menuName = "Settings/Settings", order = 0)]
public class Settings : SingletonScriptableObject<Settings>
{
    /// <summary>The settings assets saved in the settings file.</summary>
    public List<ScriptableObject> SettingsList = new List<ScriptableObject>();

    /// <summary>Every loaded character, once each.</summary>
    public static List<CharacterSettings> CharacterList => CharacterSettings.AllCharacters.Where(c => c).Distinct().ToList();

    /// <summary>The loaded shops by name.</summary>
    public static IDictionary<string, ItemShop> ShopMap { get; } = new Dictionary<string, ItemShop>();

    private AsyncOperationHandle<CharacterSettings>[] CharacterHandles;
    private AsyncOperationHandle<ItemShop>[] ShopHandles;

    private void OnEnable()
    {
        CharacterHandles = AssetManager.Instance.Characters.LoadAllAssets();
        ShopHandles = AssetManager.Instance.Shops.LoadAllAssets();
        EventSystem.Connect(Game.GameSession, Events.Update, OnUpdate);
    }

    /// <summary>
    /// Checked every frame from the first one on, so the listeners connected in Start hear
    /// "AllCharactersLoaded".
    /// </summary>
    private void OnUpdate(EventData data)
    {
        if (!CharacterHandles.All(h => h.IsDone) || !ShopHandles.All(h => h.IsDone))
        {
            return;
        }
        EventSystem.Disconnect(Game.GameSession, Events.Update, OnUpdate);
        foreach (var shop in ShopHandles)
        {
            if (shop.Result)
            {
                ShopMap[shop.Result.ConstantIdentifier] = shop.Result;
                // Stocked before "AllTextsInitialized", where InventoryManager snapshots the inventories.
                if (!InventoryManager.Instance.Inventories.ContainsKey(shop.Result.ConstantIdentifier))
                {
                    InventoryManager.AddShop(shop.Result);
                }
            }
        }
        EventSystem.DispatchEvent(Game.GameSession, "AllCharactersLoaded");
    }

    /// <summary>
    /// The character with these Yarn initials, else with this full name; "CC" is the current
    /// character (the initials in $CurrentCharacter). Null when there is none.
    /// </summary>
    public static CharacterSettings GetCharacterSettings(string name)
    {
        if (name == "CC")
        {
            VariableStorage.TryGetVariable("CurrentCharacter", out Yarn.Value current);
            name = current.AsString;
        }
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        var characters = CharacterList;
        return characters.FirstOrDefault(c => c.YarnInitials == name) ?? characters.FirstOrDefault(c => c.FullName == name);
    }
}
