/*
 * Builds one shared library of functions that Yarn dialogue scripts can call. Each function is
 * registered under a script-facing name with an argument count, where -1 accepts any number of
 * arguments. The handlers turn script values into calls on the game's managers: they send events
 * and command strings, load scenes, check the time of day, inventory and characters, run nodes or
 * statements through the dialogue manager, and edit named arrays in array storage. Array handlers
 * look up the stored list by name on every call and change it in place, so edits last for later
 * calls. A few helpers write their results into the argument objects themselves.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class YarnLibrary : Yarn.Library
{
    /// <summary>
    /// Backing field for the lazily created shared library; it stays null until Instance is first
    /// read.
    /// </summary>
    private static YarnLibrary _Instance;
    public static YarnLibrary Instance
    {
        get
        {
            // The library is built on the first read and reused after that, so every function is
            // registered exactly once, by the protected constructor.
            if(_Instance == null)
            {
                _Instance = new YarnLibrary();
            }

            return _Instance;
        }
    }

    /// <summary>
    /// Protected so that outside code gets the library through Instance. Every registration happens
    /// here, and a later handler such as ArrayTransform finds functions by the names given here.
    /// </summary>
    protected YarnLibrary()
    {
        // Dispatch event to the active Game Session
        RegisterFunction("DispatchEvent", 1, (parameters) =>
        {
            // The single argument may be a variable reference; DispatchEventToTarget resolves it
            // before the name is used.
            DispatchEventToTarget(parameters[0]);
        });
        
        // Dispatch event to the active Game Session on LineStarted event
        RegisterFunction("DispatchEventOnClick", 1, (parameters) =>
        {
            // The dispatch is deferred: a routine on the game session waits for the LineStarted
            // event and then sends the named event. The function itself returns at once.
            EventRoutine.Create(Game.GameSession, Events.LineStarted, () =>
            {
                DispatchEventToTarget(parameters[0]);
            }, false, false);
        });
        
        // Dispatch event (with data) to the active Game Session
        RegisterFunction("DispatchEventData", 2, (parameters) =>
        {
            DispatchEventToTarget(parameters[0], parameters[1]);
        });
        
        RegisterFunction("LoadScene", 1, (parameters) =>
        {
            // GetValueIfVariable turns a variable reference into its current value, so a script
            // can pass either a literal scene name or a variable that holds one.
            var val = parameters[0].GetValueIfVariable();
            SceneManager.LoadScene(val.AsString);
        });
        
        RegisterFunction("LoadSceneAdditive", 1, (parameters) =>
        {
            // Same resolution as LoadScene, but LoadSceneMode.Additive loads the scene on top of
            // the scenes already open instead of replacing them.
            var val = parameters[0].GetValueIfVariable();
            SceneManager.LoadScene(val.AsString, LoadSceneMode.Additive);
        });
        
        // Select a String from 1 or many parameters (args)
        RegisterFunction("RandomFrom", -1, PickFromRandom);
        
        // Same as RandomFrom but sets an Index variable
        RegisterFunction("RandomFromWithIndex", -1, PickFromRandomWithIndex);
        
        // Select a String from 1 or many parameters (args) using the Index
        RegisterFunction(nameof(SelectIndexFrom), -1, SelectIndexFrom);
        
        // Select a random integer within a range (inclusive, exclusive)
        RegisterFunction(nameof(RandomInt), 2, RandomInt);
        
        // Select a random float within a range (inclusive, inclusive)
        RegisterFunction(nameof(RandomFloat), 2, RandomFloat);
        
        // Bool is true when it's the Morning
        RegisterFunction("IsMorning", 0, Morning);
        
        // Bool is true when it's the Afternoon
        RegisterFunction("IsAfternoon", 0, Afternoon);
        
        // Bool is true when it's the Night
        RegisterFunction("IsNight", 0, Night);
        
        // Bool is true when the world is currently passing time
        RegisterFunction("IsPassingTime", 0, PassingTime);
        
        // Starts a Yarn Dialogue by title (1+ args)
        RegisterFunction(nameof(StartDialogue), -1, StartDialogue);

        // Returns the largest of one or many values
        RegisterFunction(nameof(Max), -1, Max);
        
        // Returns the smallest of one or many values
        RegisterFunction(nameof(Min), -1, Min);
        
        // Clamps a number to the minimum value
        RegisterFunction(nameof(ClampOver), 2, ClampOver);
        
        // Clamps a number to the maximum value
        RegisterFunction(nameof(ClampUnder), 2, ClampUnder);

        // Basic command call, string arrives as as Dispatched string
        RegisterFunction(nameof(Command), -1, Command);
        
        // Same as Command but sent instantly without delaying any Actions
        RegisterFunction(nameof(InstantCommand), -1, InstantCommand);
        
        // Basic command call, string arrives as as Dispatched string outside the actual Conversation
        RegisterFunction(nameof(Commands), -1, Commands);
        
        // This should never be used, you should instead break out into a new node
        RegisterFunction(nameof(ExecuteStatement), -1, ExecuteStatement);
        
        // Do not use this one unless you have no choice... even then, there's a better way
        RegisterFunction(nameof(ExecuteLine), -1, ExecuteLine);
        
        // This method should be avoided at all costs, even though it may seem useful
        RegisterFunction(nameof(ExecuteRaw), -1, ExecuteRaw);
        
        // This should never used, use a Jump instead
        RegisterFunction(nameof(ExecuteNode), -1, ExecuteNode);
        // Runs each named node through the dialogue manager's ExecuteExistingNode, in argument
        // order, and skips empty names.
        RegisterFunction(nameof(ExecuteExistingNode), -1, ExecuteExistingNode);
        
        // A Yarn Variable Concatenator (unoptimized, please use $var directly for a performant version)
        RegisterFunction("Var", -1, VarToString);
        
        // Uses the String to Find a Yarn Variable
        RegisterFunction("FromString", 1, VarFromString);
        
        // Bool is true when a Yarn Node Exists
        RegisterFunction(nameof(NodeExists), 1, NodeExists);
        
        // Bool is true when a Character is in the current set
        RegisterFunction(nameof(IsCharacterActive), 1, IsCharacterActive);
        
        // Inventory queries. The one-argument item forms look in the "Player" inventory.
        // ShopItemCount and ShopHasItem take the shop name first and the item name second, and
        // pass them to TryGetItem in the opposite order.
        RegisterFunction(nameof(ItemCount), 1, ItemCount);
        RegisterFunction(nameof(HasItem), 1, HasItem);
        RegisterFunction(nameof(SelectedItem), 0, SelectedItem);
        RegisterFunction(nameof(ItemDisplayName), 1, ItemDisplayName);
        RegisterFunction(nameof(ShopItemCount), 2, ShopItemCount);
        RegisterFunction(nameof(ShopHasItem), 2, ShopHasItem);
        RegisterFunction(nameof(ShopDisplayName), 1, ShopDisplayName);
        
        // Declares and returns a Yarn Array from a Variable Name
        RegisterFunction(nameof(YarnArray), -1, YarnArray);
        
        // Declares, prepares or Gets the size of an existing Yarn Array
        RegisterFunction(nameof(YarnArraySize), -1, YarnArraySize);
        
        // Removes one or many values from an existing Yarn Array
        RegisterFunction(nameof(RemoveArray), 1, RemoveArray);
        
        // Gets a random value from a Yarn Array
        RegisterFunction(nameof(ArrayRandomFrom), 1, ArrayRandomFrom);
        
        // Adds 1 or more values to a Yarn Array
        RegisterFunction(nameof(ArrayAddTo), -1, ArrayAddTo);
        
        // Removes all matching values
        RegisterFunction(nameof(ArrayRemoveAll), -1, ArrayRemoveAll);
        
        // Removes the first match of each value
        RegisterFunction("ArrayRemoveFrom", -1, ArrayRemoveFirst);
        
        // Returns the index of a value
        RegisterFunction(nameof(ArrayIndexOf), 2, ArrayIndexOf);
        
        // Bool is true when an array contains a value
        RegisterFunction(nameof(ArrayContains), 2, ArrayContains);
        
        // Removes value at a specific index
        RegisterFunction("ArrayRemoveIndex", 2, ArrayRemoveIndexFrom);
        
        // Gets a value at a specific index
        RegisterFunction("ArrayGetIndex", 2, ArrayGetIndexFrom);
        
        // Sets a value at a specific index
        RegisterFunction(nameof(ArraySetIndex), 3, ArraySetIndex);
        
        // Count items in an array
        RegisterFunction(nameof(ArrayCount), 1, ArrayCount);
        
        // Transform one yarn array's values into another, or the same array (third param is optional)
        RegisterFunction(nameof(ArrayTransform), -1, ArrayTransform);
        
        // Formats a Yarn String With Arguments
        RegisterFunction(nameof(FormatString), -1, FormatString);
        
        // Expands a Yarn String with a call to the preprocessor to expand any contained variable data
        RegisterFunction(nameof(ExpandString), 1, ExpandString);
        
        // Splits a String an returns a value from a specified index
        RegisterFunction(nameof(SplitStringReturnIndex), 3, SplitStringReturnIndex);
        
        // Returns the ID from a Choice String
        RegisterFunction(nameof(ChoiceName), 1, ChoiceName);
        
        // Returns the Label from a Choice String settings
        RegisterFunction(nameof(ChoiceLabel), 1, ChoiceLabel);
        
        // Returns a tag value from a Choice String
        RegisterFunction(nameof(ChoiceTagValue), 2, ChoiceTagValue);
        
        // Returns a string in lowercase
        RegisterFunction("ToLower", 1, (param)=>
        {
            // string.ToLower uses the current culture's casing rules.
            return new Yarn.Value(param.Front().AsString.ToLower());
        });
        
        // Returns a string in uppercase
        RegisterFunction("ToUpper", 1, (param)=>
        {
            return new Yarn.Value(param.Front().AsString.ToUpper());
        });
        
        // Returns a bool if a substring is present in a string
        RegisterFunction(nameof(StringContains), 2, StringContains);
        
        // Returns a string with a replaced substring
        RegisterFunction(nameof(StringReplace), 3, StringReplace);
        
        // Clones a value, which is useful for sending to methods that modify a Yarn Array
        RegisterFunction(nameof(Clone), 1, Clone);

        // Returns the last saved version
        RegisterFunction(nameof(SavedVersion), 0, SavedVersion);
        
        // Return the current version
        RegisterFunction(nameof(CurrentVersion), 0, CurrentVersion);
        
        // Return the current node name
        RegisterFunction(nameof(CurrentNodeName), 0, CurrentNodeName);
        
        // Same as Var but more aggressive
        RegisterFunction(nameof(Cat), -1, Cat);
        
        // One line conditional
        RegisterFunction(nameof(Cond), 3, Cond); 
        
        // Get a player preference
        RegisterFunction(nameof(PlayerPref), 1, PlayerPref);
        
        // Get a character color
        RegisterFunction(nameof(GetCharacterColor), 1, GetCharacterColor);
        
        // Colors text to a character color
        RegisterFunction(nameof(ColorTextToCharacter), 2, ColorTextToCharacter);
    }

    /// <summary>
    /// The first argument names the character and the second is the text. When no character
    /// settings are found, the text comes back unchanged, so the call never drops the line.
    /// </summary>
    object ColorTextToCharacter(params Yarn.Value[] parameters)
    {
        var charSettings = Settings.GetCharacterSettings(parameters[0].AsString);

        if (charSettings)
        {
            // The character settings object decides how the text is coloured; this handler only
            // wraps the resulting string.
            return new Yarn.Value(charSettings.ColorTextToCharacter(parameters[1].AsString));
        }
        
        return new Yarn.Value(parameters[1].AsString);
    }
    
    object GetCharacterColor(params Yarn.Value[] parameters)
    {
        var charSettings = Settings.GetCharacterSettings(parameters[0].AsString);

        if (charSettings)
        {
            // ToHtmlStringRGBA gives eight hex digits (RR GG BB AA) with no leading '#'. A script
            // that needs a rich-text colour tag must add the '#' itself.
            return new Yarn.Value(UnityEngine.ColorUtility.ToHtmlStringRGBA(charSettings.NameColor));
        }
        
        // An unknown character yields a default-constructed Value rather than an empty string.
        return new Yarn.Value();
    }
    
    /// <summary>
    /// The arguments are the source text, the text to find and the replacement, and every
    /// occurrence is replaced. string.Replace throws when the text to find is empty.
    /// </summary>
    object StringReplace(params Yarn.Value[] parameters)
    {
        return new Yarn.Value(parameters[0].AsString.Replace(parameters[1].AsString, parameters[2].AsString));
    }
    
    object StringContains(params Yarn.Value[] parameters)
    {
        // The substring test is case-sensitive: "Key" is not found in "key ring".
        return new Yarn.Value(parameters[0].AsString.Contains(parameters[1].AsString));
    }

    Yarn.Value CurrentNodeName(Yarn.Value[] parameters)
    {
        return new Yarn.Value(DialogueManager.Instance.CurrentNodeName);
    }
    
    Yarn.Value SavedVersion(Yarn.Value[] parameters)
    {
        return new Yarn.Value(WorldManager.Instance.SavedVersion);
    }
    
    Yarn.Value CurrentVersion(Yarn.Value[] parameters)
    {
        return new Yarn.Value(GameGlobals.CurrentVersion);
    }

    /// <summary>
    /// A character counts as active when the pose manager finds a node holding that character name.
    /// </summary>
    Yarn.Value IsCharacterActive(Yarn.Value[] parameters)
    {
        return new Yarn.Value(PoseManager.GetNodeWithCharacter(parameters.Front().AsString) != null);
    }

    Yarn.Value ShopDisplayName(Yarn.Value[] parameters)
    {
        var shopName = parameters.Front().AsString;

        // Starts as an empty string so that an unknown shop name returns "" instead of failing.
        var displayName = string.Empty;
        
        if (Settings.ShopMap.TryGetValue(shopName, out var itemShop))
        {
            displayName = itemShop.DisplayName;
        }

        return new Yarn.Value(displayName);
    }

    Yarn.Value ShopHasItem(Yarn.Value[] parameters)
    {
        // parameters[0] is the shop or owner name and parameters[1] is the item; TryGetItem takes
        // the item first and the owner last.
        return new Yarn.Value(InventoryManager.TryGetItem(parameters[1].AsString, out _, parameters[0].AsString));
    }

    Yarn.Value ShopItemCount(Yarn.Value[] parameters)
    {
        // A missing item reports 0 rather than null, so scripts can compare the result with a
        // number directly.
        if (InventoryManager.TryGetItem(parameters[1].AsString, out var item, parameters[0].AsString))
        {
            return new Yarn.Value(item.StackCount);
        }

        return new Yarn.Value(0);
    }

    public Yarn.Value SelectedItem(Yarn.Value[] parameters)
    {
        // The check on SelectedObject covers the case where nothing is selected, and the method
        // then returns null instead of a name.
        if (InventoryManager.SelectedObject)
        {
            return new Yarn.Value(InventoryManager.SelectedObject.name);
        }

        return null;
    }
    
    public Yarn.Value ItemDisplayName(Yarn.Value[] parameters)
    {
        var item = parameters.Front().AsString;

        // The display name comes from the asset manager's inventory table, not from the player's
        // inventory, so it works for items the player does not hold.
        var dispName = AssetManager.Instance.InventoryObjects.GetItemDisplayName(item);

        // A null or empty display name is returned as null, so the caller cannot tell an unknown
        // item from one without a display name.
        if (!string.IsNullOrEmpty(dispName))
        {
            return new Yarn.Value(dispName);
        }

        return null;
    }

    public Yarn.Value ItemCount(Yarn.Value[] parameters)
    {
        var item = parameters[0].AsString;

        // The owner is fixed as "Player"; use ShopItemCount to count items in another inventory.
        if (InventoryManager.TryGetItem(item, out var data, "Player"))
        {
            return new Yarn.Value(data.StackCount);
        }

        return new Yarn.Value(0);
    }

    public Yarn.Value Clone(Yarn.Value[] parameters)
    {
        // Wrapping the value in a new Yarn.Value gives array-editing functions an object of their
        // own rather than the caller's argument object.
        return new Yarn.Value(parameters.Front());
    }
    
    public Yarn.Value HasItem(Yarn.Value[] parameters)
    {
        return new Yarn.Value(InventoryManager.TryGetItem(parameters[0].AsString, out _, "Player"));
    }
    
    public Yarn.Value VarToString(Yarn.Value[] parameters)
    {
        string concat = "";
        
        foreach (var val in parameters)
        {
            // Joins the values with no separator: ("HP: ", 5) gives "HP: 5", with numbers taken
            // through AsString.
            concat += val.AsString;
        }
        
        return new Yarn.Value(concat);
    }
    
    public Yarn.Value VarFromString(Yarn.Value[] parameters)
    {
        var val = new Yarn.Value();
        // The bool from TryGetVariable is not checked, so the result is whatever the storage
        // writes to the out parameter for the given name.
        VariableStorage.TryGetVariable(parameters.Front().AsString, out val);
        return val;
    }
    
    public Yarn.Value ExpandString(Yarn.Value[] parameters)
    {
        // Runs the text through the same preprocessor used for dialogue lines, so embedded
        // variable markup is expanded before it is returned.
        return new Yarn.Value(TextPreprocesser.PreprocessText(parameters.Front().AsString));
    }

    public Yarn.Value FormatString(Yarn.Value[] parameters)
    {
        // A format string needs at least one argument to fill in; a lone format string returns
        // null rather than the unformatted text.
        if (parameters.Length <= 1)
        {
            return null;
        }
        
        string format = parameters.Front().AsString;
        
        // Every argument after the format string becomes a string, so ("{0}/{1}", 3, 5) formats to
        // "3/5". A placeholder index beyond the argument count makes string.Format throw.
        string[] args = new string[parameters.Length - 1];
        
        for (int i = 0; i < parameters.Length - 1; i++)
        {
            args[i] = parameters[i + 1].AsString;
        }

        return new Yarn.Value(string.Format(format, args));
    }
    
    public Yarn.Value ChoiceName(Yarn.Value[] parameters)
    {
        var choice = parameters.Front().AsString;
        
        // The choice ID is the text before the first '|': "Yes | Label: Accept" gives "Yes". A
        // choice with no '|' is returned whole, trimmed.
        return new Yarn.Value(choice.Split('|').Front().Trim());
    }
    
    public Yarn.Value ChoiceLabel(Yarn.Value[] parameters)
    {
        var choice = parameters.Front().AsString;
        
        // ChoiceLabel is ChoiceTagValue with the tag name fixed to "Label".
        var tagName = "Label";
        
        return new Yarn.Value(GetChoiceTagValue(choice, tagName));
    }
    
    public Yarn.Value ChoiceTagValue(Yarn.Value[] parameters)
    {
        var choice = parameters.Front().AsString;
        
        var tagName = parameters[1].AsString;
        
        return new Yarn.Value(GetChoiceTagValue(choice, tagName));
    }
    
    /// <summary>
    /// Shared by ChoiceLabel and ChoiceTagValue. It returns the trimmed text after the first ':' of
    /// the first '|' segment whose trimmed text begins with tagName.
    /// </summary>
    public string GetChoiceTagValue(string choice, string tagName)
    {
        var splitAtTags = choice.Split('|');
        
        for (var index = 0; index < splitAtTags.Length; index++)
        {
            var tag = splitAtTags[index].Trim();
            // This is a prefix match that also checks the first segment, the ID. With "Yes |
            // Label: Accept | Mood: happy", the tag "Label" gives "Accept", and so would the tag
            // "Lab".
            if (tag.StartsWith(tagName))
            {
                // Only the piece between the first and second ':' is kept, so "Label: a:b" gives
                // "a". The search stops at the first matching segment even when that segment has
                // no ':'.
                var splitValue = tag.Split(':');

                if (splitValue.Length > 1)
                {
                    return splitValue[1].Trim();
                }
                
                return null;
            }
        }

        return null;
    }
    
    public Yarn.Value SplitStringReturnIndex(Yarn.Value[] parameters)
    {
        var theString = parameters.Front().AsString;
        
        if (!string.IsNullOrEmpty(theString))
        {
            // Each character of the second argument is its own separator: ("a,b;c", ",;", 2) gives
            // "c". A null separator string passes null to Split, which then splits on whitespace.
            var splitString = theString.Split(parameters[1].AsString?.ToCharArray());
            // The index is truncated toward zero, so 1.9 selects the element at index 1.
            int splitIndex = (int) parameters[2].AsNumber;
            if (splitIndex >= 0 && splitIndex < splitString.Length)
            {
                theString = splitString[splitIndex];
            }
            else
            {
                // An index outside the pieces is logged and the original string is returned
                // unsplit, so a script always gets a string back.
                UnityEngine.Debug.LogError($"Invalid index: {splitIndex}");
            }
        }

        return new Yarn.Value(theString);
    }

    public void Command(Yarn.Value[] parameters)
    {
        string concat = "";
        
        foreach (var val in parameters)
        {
            // Each value gets a leading space, so ("move", "left") becomes " move left". The
            // string is therefore empty only when no arguments were given.
            concat += $" {val.AsString}";
        }
        
        if (string.IsNullOrEmpty(concat))
        {
            return;
        }

        var data = new CommandEventData(concat);
        
        if(UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log($"Command Func: {concat}");
        }

        // Prevent possible contentious callbacks
        data.FinishImmediately = false;
        
        // The command goes out as a "CommandResult" event on the dialogue manager's object, where
        // command handlers pick it up as if the script had issued the command.
        EventSystem.DispatchEvent(DialogueManager.Instance.gameObject, "CommandResult", data);
    }
    
    public void InstantCommand(Yarn.Value[] parameters)
    {
        string concat = "";
        
        foreach (var val in parameters)
        {
            concat += $" {val.AsString}";
        }

        if (string.IsNullOrEmpty(concat))
        {
            return;
        }

        var data = new CommandEventData(concat);
        
        if(UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log($"Command Func: {concat}");
        }

        // Prevent possible contentious callbacks
        data.FinishImmediately = false;
        // The only difference from Command is that the delay count is cleared, so the command is
        // not held back behind pending actions.
        data.DelayCount = 0;
        
        EventSystem.DispatchEvent(DialogueManager.Instance.gameObject, "CommandResult", data);
    }
    
    public void Commands(Yarn.Value[] parameters)
    {
        foreach (var val in parameters)
        {
            // Unlike Command, each argument is a whole command of its own, sent as a separate
            // event in argument order and with no leading space.
            string s = val.AsString;
        
            if (string.IsNullOrEmpty(s))
            {
                continue;
            }

            var data = new CommandEventData(s);
        
            if(UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log($"Command Func: {s}");
            }
            
            data.FinishImmediately = false;
            
            EventSystem.DispatchEvent(DialogueManager.Instance.gameObject, "CommandResult", data);
        }
    }

    public Yarn.Value ExecuteStatement(Yarn.Value[] parameters)
    {
        string s = "";
        
        foreach (var val in parameters)
        {
            // The arguments are joined with leading spaces the same way as in Command. The
            // dialogue manager's result is passed straight back to the script.
            s += $" {val.AsString}";
        }
        
        if (string.IsNullOrEmpty(s))
        {
            return null;
        }
        
        return DialogueManager.Instance.ExecuteStatement(s);
    }
    
    public Yarn.Value ExecuteRaw(Yarn.Value[] parameters)
    {
        string s = "";
        
        foreach (var val in parameters)
        {
            // Same joining as ExecuteStatement, but the text goes to ExecuteRaw.
            s += $" {val.AsString}";
        }
        
        if (string.IsNullOrEmpty(s))
        {
            return null;
        }
        
        return DialogueManager.Instance.ExecuteRaw(s);
    }
    
    public Yarn.Value ExecuteLine(Yarn.Value[] parameters)
    {
        string s = "";
        
        foreach (var val in parameters)
        {
            // Same joining as ExecuteStatement, but the text goes to ExecuteLine.
            s += $" {val.AsString}";
        }
        
        if (string.IsNullOrEmpty(s))
        {
            return null;
        }
        
        return DialogueManager.Instance.ExecuteLine(s);
    }

    public Yarn.Value NodeExists(Yarn.Value[] parameters)
    {
        // Lets a script test a node before jumping to it or running it through ExecuteNode.
        return new Yarn.Value(DialogueManager.Instance.NodeExists(parameters.Front().AsString));
    }
    
    public void ExecuteNode(Yarn.Value[] parameters)
    {
        // Every non-empty name is run in argument order, each by its own call to the dialogue
        // manager.
        foreach (var val in parameters)
        {
            string s = val.AsString;
        
            if (string.IsNullOrEmpty(s))
            {
                continue;
            }
        
            DialogueManager.Instance.ExecuteNode(s);
        } 
    }
    
    public void ExecuteExistingNode(Yarn.Value[] parameters)
    {
        foreach (var val in parameters)
        {
            string s = val.AsString;
        
            if (string.IsNullOrEmpty(s))
            {
                continue;
            }
        
            DialogueManager.Instance.ExecuteExistingNode(s);
        } 
    }
    void StartDialogue(Yarn.Value[] parameters)
    {
        foreach (var val in parameters)
        {
            // Unlike ExecuteNode, empty names are not skipped here. Every argument is passed to
            // StartDialogue with both flags set.
            DialogueManager.Instance.StartDialogue(val.AsString, true, true);
        }
    }
    
    private Yarn.Value ArrayRandomFrom(Yarn.Value[] parameters)
    {
        var name = parameters.Front().AsString;
        // YarnArrayStorage resolves the array by name; it returns null for an array that was never
        // declared.
        var list = YarnArrayStorage.GetYarnArrayFromName(name);
        if (list != null && list.Count > 0)
        {
            // Random.Range with ints leaves out the upper bound, so for 3 elements it picks 0, 1
            // or 2. The stored element itself is returned, not a copy.
            var random = UnityEngine.Random.Range(0, list.Count);
            return list[random];
        }

        return null;
    }
    
    private void RemoveArray(Yarn.Value[] parameters)
    {
        var name = parameters.Front().AsString;
        
        // The storage lookup also rewrites name to the key used inside that storage, and that
        // rewritten name is what RemoveArray receives.
        var storage = VariableStorageManager.GetYarnArrayStorageFromName(name, out name);
        
        storage.RemoveArray(name, true);
    }
    
    private Yarn.Value ArrayRemoveIndexFrom(Yarn.Value[] parameters)
    {
        var name = parameters.Front().AsString;
        var list = YarnArrayStorage.GetYarnArrayFromName(name);
        // The index is truncated to an int. An index outside 0..Count-1 or a missing array leaves
        // the array as it is and returns null.
        var index = (int)parameters[1].AsNumber;

        Yarn.Value val = null;
        
        if (list != null && index >= 0 && index < list.Count)
        {
            val = list[index];
            // Removing shifts the later elements down by one, so removing index 1 from [a, b, c]
            // leaves [a, c] and returns b.
            list.RemoveAt(index);
        }

        return val;
    }
    
    private Yarn.Value ArrayAddTo(Yarn.Value[] parameters)
    {
        // Needs the array name and at least one value; with nothing to add it returns -1 without
        // creating the array.
        if (parameters.Length <= 1)
        {
            return new Yarn.Value(-1);
        }

        var name = parameters.Front().AsString;
        // The array is created when it does not exist yet, so adding to a new name both declares
        // and fills it.
        var yarnArray = YarnArrayStorage.GetOrAddYarnArray(name);

        for (int i = 1; i < parameters.Length; i++)
        {
            yarnArray.Add(parameters[i]);
        }

        // Returns the new length: adding three values to an array of two returns 5.
        return new Yarn.Value(yarnArray.Count);
    }
    
    private Yarn.Value ArrayIndexOf(Yarn.Value[] parameters)
    {
        var name = parameters.Front().AsString;
        var list = YarnArrayStorage.GetYarnArrayFromName(name);
        if (list == null) return new Yarn.Value(-1);
        var value = parameters[1];
        
        for (int i = 0; i < list.Count; i++)
        {
            // Compares with Equals and returns the first match only: searching [a, b, a] for a
            // gives 0. The result is -1 when the array is missing or holds no match.
            if(list[i].Equals(value))
            {
                return new Yarn.Value(i);
            }
        }
        
        return new Yarn.Value(-1);
    }
    
    private Yarn.Value ArrayContains(Yarn.Value[] parameters)
    {
        // Reuses ArrayIndexOf with the same argument layout, so a missing array also reads as
        // false.
        if (ArrayIndexOf(parameters).AsNumber == -1)
        {
            return new Yarn.Value(false);
        }
        
        return new Yarn.Value(true);
    }

    private Yarn.Value ArrayCount(Yarn.Value[] parameters)
    {
        var name = parameters.Front().AsString;
        var list = YarnArrayStorage.GetYarnArrayFromName(name);
        // A missing array counts as 0 elements rather than an error.
        if (list == null) return new Yarn.Value(0);
        return new Yarn.Value(list.Count);
    }
    
    private void ArrayTransform(Yarn.Value[] parameters)
    {
        var sourceName = parameters.Front().AsString;
        var list = YarnArrayStorage.GetYarnArrayFromName(sourceName);
        // There is nothing to transform when the source array is missing or empty. In that case no
        // destination array is created either.
        if (list == null || list.Count == 0) return;
        var functionName = parameters[1].AsString;

        if (parameters.Length >= 3)
        {
            var destinationName = parameters[2].AsString;
            // With a third argument the transform works on a copy stored under the destination
            // name, so the source keeps its values. Without one, the source array is changed in
            // place.
            list = new List<Yarn.Value>(list);
            YarnArrayStorage.AddYarnArray(destinationName, list);
        }

        if (FunctionExists(functionName))
        {
            var function = GetFunction(functionName);
            
            // The mapping function must accept exactly one argument or be variadic, because each
            // element is passed to it on its own. If the check fails, any destination copy has
            // already been stored, untransformed.
            if (function.paramCount != -1 && function.paramCount != 1)
            {
                UnityEngine.Debug.LogError($"Function {functionName} takes more than 1 argument.");
                return;
            }
            
            for (int i = 0; i < list.Count; i++)
            {
                // Each element is replaced by the function's result, for example mapping ToUpper
                // over [a, b] gives [A, B].
                list[i] = function.Invoke(list[i]);
            }
        }
    }
    
    private void ArrayRemoveAll(Yarn.Value[] parameters)
    {
        if (parameters.Length <= 1) return;
        
        var name = parameters.Front().AsString;
        
        // As in RemoveArray, the name is rewritten to the key inside the resolved storage before
        // the array is fetched.
        var storage = VariableStorageManager.GetYarnArrayStorageFromName(name, out name);
        
        if (storage == null)
        {
            return;
        }
        
        var list = storage.GetArray(name);
        if (list == null) return;

        for (int i = 1; i < parameters.Length; i++)
        {
            for (int j = 0; j < list.Count; j++)
            {
                if (parameters[i].Equals(list[j]))
                {
                    list.RemoveAt(j);
                    // Stepping j back after a removal rechecks the element that moved into
                    // position j. Removing a from [a, b, a, a] therefore leaves [b] and not [b,
                    // a].
                    j--;
                }
            }
        }

        if (list.Count == 0)
        {
            // An array emptied by removals is deleted from storage, not kept as an empty list, so
            // later lookups by that name find nothing.
            storage.RemoveArray(name, true);
        }
    }

    private void ArrayRemoveFirst(Yarn.Value[] parameters)
    {
        if (parameters.Length <= 1) return;
        var name = parameters.Front().AsString;
        var storage = VariableStorageManager.GetYarnArrayStorageFromName(name, out name);
        
        if (storage == null)
        {
            return;
        }
        
        var list = storage.GetArray(name);
        if (list == null) return;
        
        for (int i = 1; i < parameters.Length; i++)
        {
            for (int j = 0; j < list.Count; j++)
            {
                if (parameters[i].Equals(list[j]))
                {
                    list.RemoveAt(j);
                    // Only the first occurrence of each argument is removed. Passing a value twice
                    // removes two occurrences: (name, a, a) on [a, b, a] leaves [b].
                    break;
                }
            }
        }
        
        if (list.Count == 0)
        {
            // As in ArrayRemoveAll, an array emptied here is removed from storage entirely.
            storage.RemoveArray(name, true);
        }
    }
    
    private Yarn.Value ArrayGetIndexFrom(Yarn.Value[] parameters)
    {
        var name = parameters.Front().AsString;
        var list = YarnArrayStorage.GetYarnArrayFromName(name);
        var index = (int)parameters[1].AsNumber;

        Yarn.Value val = null;
        
        // Reads without changing the array. It returns null for a missing array or an index
        // outside 0..Count-1.
        if (list != null && index >= 0 && index < list.Count)
        {
            val = list[index];
        }

        return val;
    }
    
    private void ArraySetIndex(Yarn.Value[] parameters)
    {
        var name = parameters.Front().AsString;
        var list = YarnArrayStorage.GetYarnArrayFromName(name);
        var index = (int)parameters[1].AsNumber;
        var value = parameters[2];

        // Only existing slots can be overwritten; an index at or past Count does nothing and does
        // not grow the array.
        if (list != null && index >= 0 && index < list.Count)
        {
            list[index] = value;
        }
    }

    private Yarn.Value YarnArray(Yarn.Value[] parameters)
    {
        // The first argument is the array name and the rest are its elements, so at least one
        // element is needed; a bare name returns null.
        if (parameters.Length <= 1) return null;

        var val = parameters.Front();
        var name = val.AsString;
        var storage = VariableStorageManager.GetYarnArrayStorageFromName(name, out name);
        var paramsAsList = new List<Yarn.Value>(parameters);
        paramsAsList.RemoveAt(0);
        // SetArray gets the elements that follow the name. The handler returns the name value, so
        // the script can keep it as the handle for later array calls.
        storage.SetArray(name, paramsAsList);
        return val;
    }
    
    private Yarn.Value YarnArraySize(Yarn.Value[] parameters)
    {
        if (parameters.Length <= 1) return null;
        var val = parameters.Front();
        var name = val.AsString;
        var storage = VariableStorageManager.GetYarnArrayStorageFromName(name, out name);
        // The second argument is the size, truncated to an int. A negative size makes an empty
        // array, because the capacity is clamped to 0 and the fill loop does not run.
        var size = (int)parameters[1].AsNumber;
        var array = new List<Yarn.Value>( System.Math.Max(size, 0) );
        Yarn.Value valueParam = null;
        
        if (parameters.Length >= 3)
        {
            valueParam = parameters[2];
        }
        
        for (int i = 0; i < size; i++)
        {
            // Each slot gets its own new Value made from the optional third argument, so ("$arr",
            // 3, 0) gives [0, 0, 0] with no shared element objects. Without a third argument, each
            // slot is built from null.
            array.Add(new Yarn.Value(valueParam));
        }
        
        storage.SetArray(name, array);
        
        return val;
    }
    
    static Yarn.Value Morning(params Yarn.Value[] parameters)
    {
        return new Yarn.Value(WorldManager.Instance.CurrentTime == WorldManager.WorldTime.Morning);
    }
    
    static Yarn.Value Afternoon(params Yarn.Value[] parameters)
    {
        return new Yarn.Value(WorldManager.Instance.CurrentTime == WorldManager.WorldTime.Afternoon);
    }
    
    static Yarn.Value Night(params Yarn.Value[] parameters)
    {
        return new Yarn.Value(WorldManager.Instance.CurrentTime == WorldManager.WorldTime.Night);
    }
    
    static Yarn.Value PassingTime(params Yarn.Value[] parameters)
    {
        // True while the world manager is passing time, or when the command handler reports that
        // time will pass.
        return new Yarn.Value(WorldManager.PassingTime || CommandHandler.Instance.TimeWillPass);
    }
    
    static void DispatchEventToTarget(Yarn.Value eventName, Yarn.Value eventData = null)
    {
        // The event name may come in as a variable reference and is resolved first. The data is
        // wrapped even when it is null, as in the one-argument DispatchEvent form.
        eventName = eventName.GetValueIfVariable();
        EventSystem.DispatchEvent(Game.GameSession, eventName.AsString, new EventData<Yarn.Value>(eventData));
    }
    
    // method that picks from random values, storing the picked index (starting at 0) in the first param
    static Yarn.Value PickFromRandomWithIndex(params Yarn.Value[] parameters)
    {
        if (parameters.Length <= 1)
        {
            return null;
        }

        // The index runs from 1 to Length-1, because the upper bound is left out, so parameters[0]
        // is never picked. With ($i, "a", "b", "c"), index is 1, 2 or 3.
        int index = UnityEngine.Random.Range(1, parameters.Length);

        // At this moment we know the value passed is a variable
        parameters[0].type = Yarn.Value.Type.Number;
        // The stored index counts from the first choice, so picking "b" (index 2) sets $i to 1.
        // SelectIndexFrom can then pick the same entry again.
        parameters[0].numberValue = index - 1;
        
        return parameters[index];
    }
    
    static Yarn.Value PickFromRandom(params Yarn.Value[] parameters)
    {
        if (parameters.Length == 0)
        {
            return null;
        }

        // Any argument can be picked, with equal chance; with one argument that argument is always
        // returned.
        return parameters[UnityEngine.Random.Range(0, parameters.Length)];
    }
    
    static Yarn.Value SelectIndexFrom(params Yarn.Value[] parameters)
    {
        if(parameters.Length < 2) return null;

        // The number in parameters[0] is shifted past itself and clamped. With (1, "a", "b", "c")
        // the result is "b"; 10 clamps to "c"; a negative number clamps to 0 and returns the index
        // argument itself.
        return parameters[UnityEngine.Mathf.Clamp((int)parameters[0].AsNumber + 1, 0, parameters.Length - 1)];
    }
    
    static Yarn.Value RandomInt(Yarn.Value[] parameters)
    {
        // Both bounds are truncated, and the integer Random.Range leaves out the upper bound: (1,
        // 4) gives 1, 2 or 3. Equal bounds return that bound.
        return new Yarn.Value(UnityEngine.Random.Range((int)parameters[0].AsNumber, (int)parameters[1].AsNumber));
    }
    
    static Yarn.Value RandomFloat(Yarn.Value[] parameters)
    {
        // The float overload of Random.Range includes both bounds.
        return new Yarn.Value(UnityEngine.Random.Range(parameters[0].AsNumber, parameters[1].AsNumber));
    }
    
    static Yarn.Value ClampUnder(Yarn.Value[] parameters)
    {
        float value = parameters[0].AsNumber;
        float clamp = parameters[1].AsNumber;
        
        if (value > clamp)
        {
            // Caps the value at the second argument, (9, 5) gives 5. The cap is written into the
            // first argument's object and that same object is returned.
            parameters[0].numberValue = clamp;
        }
        
        return parameters[0];
    }
    
    static Yarn.Value ClampOver(Yarn.Value[] parameters)
    {
        float value = parameters[0].AsNumber;
        float clamp = parameters[1].AsNumber;
        
        if (value < clamp)
        {
            // Raises the value to the second argument as a floor, (2, 5) gives 5. Like ClampUnder,
            // it changes and returns the first argument's object.
            parameters[0].numberValue = clamp;
        }
        
        return parameters[0];
    }
    
    static Yarn.Value Min(Yarn.Value[] parameters)
    {
        // Every argument is read as a number before Mathf.Min runs; Mathf.Min returns 0 for an
        // empty list.
        float[] array = new float[parameters.Length];

        for (int i = 0; i < parameters.Length; i++)
        {
            array[i] = parameters[i].AsNumber;
        }
        
        return new Yarn.Value(UnityEngine.Mathf.Min(array));
    }
    
    static Yarn.Value Max(Yarn.Value[] parameters)
    {
        // Same conversion as Min; Mathf.Max also returns 0 when no arguments are given.
        float[] array = new float[parameters.Length];
        
        for (int i = 0; i < parameters.Length; i++)
        {
            array[i] = parameters[i].AsNumber;
        }

        return new Yarn.Value(UnityEngine.Mathf.Max(array));
    }
    

    // method that concatenates parameters
    static Yarn.Value Cat(Yarn.Value[] parameters)
    {
        var strings = new string[parameters.Length];

        // With no arguments an empty string comes back at once.
        if (strings.Length == 0)
        {
            return new Yarn.Value("");
        }
        
        for (int i = 0; i < parameters.Length; i++)
        {
            strings[i] = parameters[i].AsString;
        }
        
        // string.Concat joins the pieces in one pass, with no separator.
        return new Yarn.Value(string.Concat(strings));
    }
    
    static Yarn.Value Cond(Yarn.Value[] parameters)
    {
        // Both branches are evaluated as arguments before the call; this only picks which of the
        // two values to return.
        if (parameters[0].AsBool)
        {
            return parameters[1];
        }
        else
        {
            return parameters[2];
        }
    }

    static Yarn.Value PlayerPref(Yarn.Value[] parameters)
    {
        // The lookup and the type of the returned value are left to PlayerPrefsManager.
        return PlayerPrefsManager.Get(parameters[0].AsString);
    }
}
