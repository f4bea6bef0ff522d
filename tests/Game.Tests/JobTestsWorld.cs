/*
 * Checks the world-side jobs — characters and their name tags, the name prompt, labels, dates,
 * room loading, inventory and shop, held items, interactive triggers, toggle groups and room
 * lighting — through the TestScene helpers and Host input. Tests build Yarn nodes with Node and
 * Dialogue, run commands with Command, and read Yarn variables with Var. Events are recorded by
 * name into the events list, so order and count can be asserted. Several tests clear static state
 * at the end (the selected item, the UI flag) so that the tests after them start clean.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>The world jobs (characters, names, dates, rooms, assets, globals), each started as the game starts it.</summary>
public class JobTestsWorld
{
    /// <summary>
    /// Filled in the order handlers fire. A new class instance per xUnit test keeps it empty at the
    /// start.
    /// </summary>
    readonly List<string> events = new List<string>();

    void Record(GameObject target, params string[] names)
    {
        foreach (string name in names)
        {
            // Each handler appends its own name, as the foreach variable is fresh on every
            // iteration.
            target.Connect(name, d => events.Add(name));
        }
    }

    [Fact]
    public void J09_CharacterRunsItsSetupNodeAndRegistersItsNameTags()
    {
        Begin();
        // The node named Setup_SU sets $SU.Ready. The assertion reads it back as the character's
        // local Ready variable.
        Dialogue(Node("Setup_SU", "<<set $SU.Ready to true>>"));

        CharacterSettings su = Character("SU", "Sue", "Lin");

        Assert.True(su.LocalVariables.GetValue("Ready").AsBool);
        // <SU_F> expands to the first name and <SU_F+SU_L> to first and last joined by a space,
        // each wrapped in a white colour tag.
        Assert.Equal("<color=#FFFFFFFF>Sue</color> <color=#FFFFFFFF>Sue Lin</color>", TextPreprocesser.PreprocessText("<SU_F> <SU_F+SU_L>"));
    }

    [Fact]
    public void J09_NameTagsTakeTheTextBoxFontWithTheNameMaterial()
    {
        GameGlobals globals = Begin();
        // The name material is named "Names". That name, together with the text box font, appears
        // in the expanded tag.
        globals.NameMaterial = new Material(Shader.Find("UI/Default")) { name = "Names" };
        Dialogue();

        Character("NM", "Nia");

        Assert.Equal("<color=#FFFFFFFF><b><font=\"LiberationSans SDF\" material=\"Names\">Nia</font></b></color>", TextPreprocesser.PreprocessText("<NM_F>"));
    }

    [Fact]
    public void J09_EditingThePosesAfterAResetToDefaultKeepsTheDefaults()
    {
        Begin();
        Dialogue();
        CharacterSettings rp = Character("RP", "Rita");
        // The pose is added without being applied. AllTextsInitialized then follows, before any
        // reset.
        rp.AddPersistentPose("Bench", "happy", setPose: false);
        Game.GameSession.DispatchEvent("AllTextsInitialized");

        // Reset, clear, reset: the second reset brings back Bench, so clearing the live poses
        // leaves the stored defaults intact.
        rp.ResetToDefault();
        rp.ClearPersistentPoses();
        rp.ResetToDefault();

        Assert.Equal(new[] { "Bench" }, rp.PersistentPoses.Select(p => p.NodeName));
    }

    [Fact]
    public void J11_TheNamePromptFadesInAndTheTypedNameGoesToYarn()
    {
        Begin();
        Record(Game.GameSession, "StartDialogue");
        var prompt = new GameObject("Prompt").AddComponent<CanvasGroup>();
        var field = prompt.gameObject.AddComponent<TMPro.TMP_InputField>();
        // The private input group is set, and the prompt is parented under EnterName.
        var enter = Make<EnterName>(e => e.Set("_nameInputGroup", prompt));
        prompt.transform.SetParent(enter.transform);
        field.onEndEdit.AddListener(enter.SubmitName);
        Host.Frame();
        // After one frame the prompt is hidden until Yarn asks for it.
        Assert.False(prompt.gameObject.activeSelf);

        // Setting this Yarn variable opens the prompt, which is fully faded in after 0.7 s.
        VariableStorage.SetVariable("$IntroDream_ShowNamePrompt", new Yarn.Value(true));
        Host.RunFor(0.7f);
        Assert.Equal(1f, prompt.alpha);
        // The surrounding spaces are trimmed. The first word becomes $MC_first, the rest $MC_last,
        // and the whole name $MC_name.
        Host.Type(prompt.gameObject, "  Ada Byron King ");
        Host.RunFor(0.7f);

        Assert.Equal(new[] { "Ada", "Byron King", "Ada Byron King" }, new[] { "$MC_first", "$MC_last", "$MC_name" }.Select(v => Var(v).AsString));
        Assert.Equal(new[] { "StartDialogue" }, events);
        Assert.False(prompt.gameObject.activeSelf);
    }

    [Fact]
    public void J11_ALabelRenamedAfterTheNamesFileLoadedReachesTheText()
    {
        GameGlobals globals = Begin();
        var pier = new CustomName { TagName = "Pier", ActualName = "Old Pier" };
        globals.Labels.Add(pier);
        CustomTags.AddReplacementTag(pier);
        Asset<Settings>("Settings", "{}");
        Saves();
        // Two frames let the settings and names load before the label is renamed.
        Host.Frames(2);

        // The rename is made on the entry in GameGlobals.Labels, and the next preprocessing
        // already shows the new name.
        GameGlobals.Instance.Labels[0].ActualName = "New Pier";

        Assert.Equal("New Pier", TextPreprocesser.PreprocessText("<Pier>"));
    }

    [Fact]
    public void J15_ResetToDefaultGivesTheLabelsTheirNamesAsLoaded()
    {
        Begin();
        // Globals loaded from JSON give the Dock tag the name "Old Dock". ResetToDefault restores
        // that name after it has been changed.
        GameGlobals globals = Asset<GameGlobals>("Globals", "{\"Labels\": [{\"_NameTagPair\": {\"Name\": \"Old Dock\", \"Tag\": \"Dock\"}}]}");
        globals.Labels[0].ActualName = "New Dock";

        globals.ResetToDefault();

        Assert.Equal("Old Dock", TextPreprocesser.PreprocessText("<Dock>"));
    }

    [Fact]
    public void J12_PickedDateStartsItsNodeAndEndingItCompletesItAndAutosaves()
    {
        Begin();
        Dialogue(Node("DA_Date_Picnic", "Lovely day.\n<<clearDate DA endDates=true>>"));
        Saves();
        CharacterSettings da = Character("DA", "Dana");
        // The date asset points at the DA character and is not locked. WorldManagerLoaded then
        // makes it DA's only available date.
        var picnic = Asset<DateInfo>("Dates/Picnic", "{\"Character\": {\"asset\": \"Characters/DA\"}, \"LockDate\": false}");
        Game.GameSession.DispatchEvent("WorldManagerLoaded");
        Assert.Equal(new[] { picnic }, da.AvailableDates);

        // pickDate and then startDate move to the date's node and store its name in $CurrentDate.
        Command("pickDate DA");
        Command("startDate DA");
        Assert.Equal("DA_Date_Picnic", Manager.CurrentNodeName);
        Assert.Equal("DA_Date_Picnic", Var("$CurrentDate").AsString);
        Host.RunFor(1f);
        Assert.Same(picnic, da.CurrentDate);
        // No autosave exists while the date is still running.
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Host.PersistentDataPath, "Saves", "Autosave.pone")));
        // Space passes "Lovely day." and runs clearDate with endDates=true. The date is then
        // marked completed, removed from DA, and an autosave is written.
        Host.PressKey(KeyCode.Space);
        Host.RunFor(0.5f);

        Assert.True(WorldManager.Instance.CompletedDates.GetValue("DA_Date_Picnic").AsBool);
        Assert.Empty(da.AvailableDates);
        Assert.Null(da.CurrentDate);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Host.PersistentDataPath, "Saves", "Autosave.pone")));
    }

    [Fact]
    public void J13_LoadRoomOnEventFadesOutSwitchesTheRoomAndFadesIn()
    {
        Begin(RoomScene, "{}", "Hall", "Park");
        Host.Frames(3);
        // The first click only loads Hall. Recording begins afterwards, so the list holds just the
        // switch to Park.
        var door = On<LoadRoomOnEvent>("MouseUpAsButton", d => d.RoomName = "Hall");
        door.gameObject.DispatchEvent("MouseUpAsButton");
        Host.RunFor(2);
        door.RoomName = "Park";
        Record(Game.GameSession, "UIOff", "FadeOut", "FadeOutDone", "RoomExit", "PreRoomLoaded", "FadeIn", "FadeInDone", "RoomLoaded", "PostRoomLoaded");

        door.gameObject.DispatchEvent("MouseUpAsButton");
        Host.RunFor(2);

        Assert.Equal(new[] { "UIOff", "FadeOut", "FadeOutDone", "RoomExit", "PreRoomLoaded", "FadeIn", "FadeInDone", "RoomLoaded", "PostRoomLoaded" }, events);
        // Only Park remains in the scene, so the previous room was removed.
        Assert.Equal(new[] { "Park" }, Object.FindObjectsOfType<Room>().Select(r => r.name));
        Assert.Equal("Park", Var("$CurrentRoom").AsString);
        Assert.False(RoomManager.IsRoomBeingLoaded);
    }

    [Fact]
    public void J13_TheStartingRoomLoadsWhenTheRoomsFinishWithTheUIOn()
    {
        bool uiOn = false;
        Begin(() =>
        {
            var ui = new GameObject("UI");
            Make<UIVisibilityController>(c => c.UIToggleObj = ui);
            RoomScene();
            // The starting room is the Porch prefab, looked up under the key "room-Porch".
            Object.FindObjectOfType<RoomLoader>().StartingRoom = ((GameObject)Assets.Load("room-Porch", typeof(GameObject))).GetComponent<Room>();
            // Captures whether the UI was on at the moment RoomsLoaded fired.
            Game.GameSession.Connect("RoomsLoaded", _ => uiOn = UIVisibilityController.IsUIOn);
        }, "{}", "Porch", "Yard");

        Host.RunFor(2);

        Assert.True(uiOn);
        Assert.Equal("Porch", RoomLoader.CurrentRoom?.name);
        // WasUIOn is static: the tests after this one start with it false.
        Game.GameSession.DispatchEvent("UIOff");
    }

    [Fact]
    public void J20_AddItemStacksStackableItemsAndRemoveItemTakesThemAway()
    {
        Begin(null, "{\"InventoryObjects\": {\"SerializedAssets\": [{\"AssetTag\": \"Apple\", \"AssetRef\": {\"m_AssetGUID\": \"item-apple\"}}, "
            + "{\"AssetTag\": \"Key\", \"AssetRef\": {\"m_AssetGUID\": \"item-key\"}}], \"InventoryMetaInfo\": []}}");
        // Each GUID named in the JSON is registered to its asset. Apple is stackable and Key is
        // not.
        Assets.Register("item-apple", Asset<InventoryObject>("Items/Apple", "{\"Stackable\": true}"));
        Assets.Register("item-key", Asset<InventoryObject>("Items/Key", "{}"));
        Dialogue();

        // Stackable apples merge into one entry of 2+2=4. count=2 of the non-stackable Key makes
        // two entries of 1. Pear has no asset and adds nothing.
        Command("addItem Apple count=2");
        Command("addItem Apple count=2");
        Command("addItem Key count=2");
        Command("addItem Pear");
        Host.Frames(2);
        Assert.Equal(new[] { "Apple 4", "Key 1", "Key 1" }, InventoryManager.Instance.Inventory.Select(i => i.Name + " " + i.StackCount));
        // Taking 3 from the stack of 4 leaves 1. removeItem without a count removes one of the two
        // Key entries.
        Command("removeItem Apple count=3");
        Command("removeItem Key");

        Assert.Equal(new[] { "Apple 1", "Key 1" }, InventoryManager.Instance.Inventory.Select(i => i.Name + " " + i.StackCount));
    }

    /// <summary>
    /// Left without its closing brace, so each test can append further fields and then close it.
    /// </summary>
    const string Apples = "{\"InventoryObjects\": {\"SerializedAssets\": [{\"AssetTag\": \"Apple\", \"AssetRef\": {\"m_AssetGUID\": \"Items/Apple\"}}], \"InventoryMetaInfo\": []}";

    /// <summary>An item slot as the dialogue UI's: a button with the stack count below it.</summary>
    static InventoryObjectUI SlotPrefab()
    {
        GameObject prefab = Host.CreatePrefab("Slot");
        var count = new GameObject("Count");
        count.transform.SetParent(prefab.transform);
        count.AddComponent<TMPro.TextMeshProUGUI>();
        prefab.AddComponent<UnityEngine.UI.Button>();
        var slot = prefab.AddComponent<InventoryObjectUI>();
        // The slot's stack count is shown by the text on the Count child.
        slot.StackCounter = count;
        return slot;
    }

    [Fact]
    public void J20_TheShopScreenStockedFromItsAssetBuysAndSellsOneItemForBits()
    {
        // The Apples JSON is extended with the Market shop and then closed. The popups are set up
        // on the globals that Begin returns.
        Popups(Begin(null, Apples + ", \"Shops\": {\"SerializedAssets\": [{\"AssetTag\": \"Market\", \"AssetRef\": {\"m_AssetGUID\": \"Shops/Market\"}}]}}"));
        Asset<InventoryObject>("Items/Apple", "{\"Stackable\": true, \"Buyable\": true, \"BuyPrice\": 4, \"Sellable\": true}");
        Asset<ItemShop>("Shops/Market", "{\"InitialStock\": [{\"_Item\": {\"asset\": \"Items/Apple\"}, \"Amount\": 2}]}");
        Asset<Settings>("Settings", "{}");
        Dialogue();
        var screen = new GameObject("Shop");
        screen.SetActive(false);
        screen.transform.SetParent(GameGlobals.Instance.UICanvas.transform);
        var shop = screen.AddComponent<ShopUI>();
        shop.SlotPrefab = SlotPrefab();
        shop.ShopSlots = new GameObject("Stock").transform;
        shop.PlayerSlots = new GameObject("Bag").transform;
        // Starting with 5 bits and an apple price of 4.
        VariableStorage.SetVariable("$Bits", new Yarn.Value(5));

        Command("openShop Market");
        Host.Frame();
        InventoryObjectUI stock = shop.ShopSlots.GetComponentInChildren<InventoryObjectUI>();
        // Buying one apple costs 4, leaving 1 bit. The stock slot drops to 1 and its button is
        // disabled, and the bag slot shows 1.
        Host.Click(stock.gameObject);
        Host.Frame();
        InventoryObjectUI bag = shop.PlayerSlots.GetComponentInChildren<InventoryObjectUI>();
        Assert.Equal((1, "1", false, "1"), (WorldManager.Instance.Bits, stock.StackCount.text, stock.ObjectButton.interactable, bag.StackCount.text));
        // Selling the apple back raises bits from 1 to 3 and returns it to stock. The bag slot is
        // destroyed, which Unity's bool conversion reports as false.
        Host.Click(bag.gameObject);
        Host.Frame();

        Assert.Equal((3, "2", false), (WorldManager.Instance.Bits, stock.StackCount.text, InventoryManager.HasItem("Apple")));
        Assert.False(bag);
    }

    [Fact]
    public void J20_ClickingABackpackSlotHoldsItsItemAndClickingItAgainDropsIt()
    {
        Popups(Begin(null, Apples + "}"));
        Asset<InventoryObject>("Items/Apple", "{}");
        Dialogue();
        // The tuple assignment sets both the slot prefab and the parent that slots are placed
        // under.
        var backpack = Make<InventoryUI>(b => (b.SlotPrefab, b.PlayerSlots) = (SlotPrefab(), b.transform));
        Command("addItem Apple");
        Host.Frame();
        GameObject slot = backpack.GetComponentInChildren<InventoryObjectUI>().gameObject;

        // The first click holds the item and the second drops it again.
        Host.Click(slot);
        Assert.Equal("Apple", InventoryManager.SelectedObject.name);
        Host.Click(slot);
        Assert.Null(InventoryManager.SelectedObject);
    }

    [Fact]
    public void J21_UsingUpTheHeldItemDropsIt()
    {
        Popups(Begin(null, Apples + "}"));
        Asset<InventoryObject>("Items/Apple", "{}");
        Dialogue(Node("Eat", "<<removeItem Apple>>\nYum."));
        var backpack = Make<InventoryUI>(b => (b.SlotPrefab, b.PlayerSlots) = (SlotPrefab(), b.transform));
        Command("addItem Apple");
        Host.Frame();
        // The apple is held before the node that removes it runs.
        Host.Click(backpack.GetComponentInChildren<InventoryObjectUI>().gameObject);

        Manager.StartDialogue("Eat");
        Host.RunFor(1f);

        Assert.Equal("Yum.", TextBox.TextComp.text);
        // Once the held item is used up, nothing stays selected.
        Assert.Null(InventoryManager.SelectedObject);
    }

    [Fact]
    public void J21_ClickingACharacterWithAHeldItemStartsTheItemsNode()
    {
        Begin();
        Dialogue(Node("Gift_Apple", "Thanks!"));
        var apple = ScriptableObject.CreateInstance<InventoryObject>();
        apple.name = "Apple";
        apple.ItemSprite = Sprite("apple");
        // Pairs the item name Apple with the node Gift_Apple.
        var talker = Make<StartDialogueOnInventoryObjectUse>(t => t.ItemDialoguePairs.Add(new StartDialogueOnInventoryObjectUse.ObjectEventPair { ObjectName = "Apple", NodeName = "Gift_Apple" }));
        InventoryObject used = null;
        Game.GameSession.Connect("ObjectUsed", d => used = (EventData<InventoryObject>)d);
        // The apple is selected directly, with no backpack involved.
        InventoryManager.SelectedObject = apple;

        Host.Click(talker.gameObject);

        Assert.Same(apple, used);
        // The click stores the used item's name in $Temp.SelectedObject and starts the paired
        // node.
        Assert.Equal("Apple", Var("$Temp.SelectedObject").AsString);
        Assert.Equal("Gift_Apple", Manager.CurrentNodeName);
        // SelectedObject is static, so it is cleared for the tests that follow.
        InventoryManager.SelectedObject = null;
    }

    [Fact]
    public void J22_HoverTintsTheObjectAndAClickFiresItsYarnTrigger()
    {
        GameGlobals globals = Begin();
        Dialogue(Node("Knock", "Who is there?"));
        var door = Make<InteractiveTrigger>(t =>
        {
            t.gameObject.AddComponent<SpriteRenderer>();
            t.gameObject.AddComponent<InteractiveObject>().Tint = true;
        }, "Door");
        // Registers the Knock node as the Yarn trigger for the Door object.
        Command("yarnTrigger Door Knock");

        Host.Hover(door.gameObject, true);
        // Hovering sets the globals' tint colour, and leaving restores white.
        Assert.Equal(globals.InteractiveObjectTintColor, door.GetComponent<SpriteRenderer>().color);
        Host.Hover(door.gameObject, false);
        Assert.Equal(Color.white, door.GetComponent<SpriteRenderer>().color);
        Host.Click(door.gameObject);

        Assert.Equal("Knock", Manager.CurrentNodeName);
        // After firing once, the trigger is no longer registered.
        Assert.False(CommandHandler.TryGetYarnTrigger("Door", out _));
    }

    [Fact]
    public void J23_AToggleGroupKeepsOneChildOnAndShowsItsSpriteAsMinicon()
    {
        Begin();
        var minicons = new List<string>();
        // A null sprite is recorded as "none", so clearing the minicon appears in the list.
        Game.GameSession.Connect("SetMinicon", d => minicons.Add(((EventData<Sprite>)d).Value?.name ?? "none"));
        var group = new GameObject("Group");
        // The group stays inactive while its children are added and is activated once they are all
        // in place.
        group.SetActive(false);
        GameObject[] items = new[] { "pen", "cup" }.Select(n =>
        {
            var item = new GameObject(n);
            item.transform.SetParent(group.transform);
            item.AddComponent<SpriteRenderer>().sprite = Sprite(n);
            var toggle = item.AddComponent<ToggleableObject>();
            toggle.OnToggleOn = new UnityEngine.Events.UnityEvent();
            toggle.OnToggleOff = new UnityEngine.Events.UnityEvent();
            return item;
        }).ToArray();
        group.AddComponent<ToggleableObjectGroup>().SetMiniconFromObject = true;
        group.SetActive(true);
        Host.Frame();

        // Clicking cup while pen is on turns pen off, so at most one child stays on.
        Host.Click(items[0]);
        Host.Click(items[1]);
        Assert.Equal(new[] { false, true }, items.Select(i => i.GetComponent<ToggleableObject>().IsToggled));
        // Clicking the on child again turns it off, leaving no child selected.
        Host.Click(items[1]);

        // The switch from pen to cup sends "none" before "cup", and the final click sends "none"
        // again.
        Assert.Equal(new[] { "pen", "none", "cup", "none" }, minicons);
        Assert.Null(group.GetComponent<ToggleableObjectGroup>().SelectedObject);
    }

    [Fact]
    public void J25_GlowingSpritesLightTheRoomAndUnblockIt()
    {
        Begin();
        var lighting = Make<AnonRoomLighting>(l =>
        {
            l.DarknessSprite = l.gameObject.AddComponent<SpriteRenderer>();
            // The darkness starts at alpha 0.8.
            l.DarknessSprite.color = new Color(0, 0, 0, 0.8f);
            l.gameObject.AddComponent<BoxCollider2D>();
        });
        SpriteRenderer lamp = null;
        foreach (string name in new[] { "Lamp", "Candle" })
        {
            var glow = new GameObject(name);
            glow.SetActive(false);
            glow.transform.SetParent(lighting.transform);
            // ??= gives a SpriteRenderer only to the first glow, Lamp. Candle has none.
            lamp ??= glow.AddComponent<SpriteRenderer>();
            glow.AddComponent<SpriteGlowObject>();
            glow.SetActive(true);
        }

        // With both glows active the darkness falls from 0.8 to 0.4 and the blocking collider is
        // disabled.
        Assert.Equal(0.4f, lighting.DarknessSprite.color.a, 4);
        Assert.False(lighting.GetComponent<BoxCollider2D>().enabled);
        Assert.True(lamp.enabled);
        // Deactivating every glow brings back alpha 0.8 and the collider.
        foreach (var glow in lighting.GetComponentsInChildren<SpriteGlowObject>())
        {
            glow.gameObject.SetActive(false);
        }

        Assert.Equal(0.8f, lighting.DarknessSprite.color.a, 4);
        Assert.True(lighting.GetComponent<BoxCollider2D>().enabled);
    }
}
