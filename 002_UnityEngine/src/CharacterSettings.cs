/*
 * Describes one dialogue character as a ScriptableObject: its name parts wrapped in rich-text
 * tags, name colour, local Yarn variables and arrays, a randomly picked date, and a list of
 * persistent poses that place the character at scene nodes. OnEnable adds each instance to a
 * static list, registers its storage under its Yarn initials, connects game-session events and
 * records defaults that ResetToDefault and ResetNamesToDefault later restore. On room load or time
 * passing, SetupPoses walks the persistent poses and calls NodeInfo.TrySetCharacterPose, which
 * hands placement to PoseManager. GetPrefabForPose resolves a pose to an addressable asset and
 * loads it only when the cached prefab's identifier differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UEAT;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using Yarn;
using TMPro;

/// <summary>
/// This is a settings file meant to hold data regarding a certain character who signs a text
/// box (i.e. it has their name in front of it).
/// </summary>
[CreateAssetMenu(fileName = "CharacterSettings", menuName = "Settings/CharacterSettings", order = 3)]
[DefaultUnityInspector]
public class CharacterSettings : ScriptableObject, ISerializationCallbackReceiver, IConstantIdentifier
{
    /// <summary>
    /// Maps pose names to addressable references; LoadPrefabForPose and IsPoseOnSamePrefab read
    /// from it.
    /// </summary>
    public PoseDatabase PoseDatabase = new();
    /// <summary>
    /// FormerlySerializedAs keeps asset data that was saved under the old public names now that the
    /// fields are private and underscored.
    /// </summary>
    [SerializeField, FormerlySerializedAs("FirstName")]
    private NameTagPair _FirstName = new();
    [SerializeField, FormerlySerializedAs("LastName")]
    private NameTagPair _LastName = new();
    [SerializeField, FormerlySerializedAs("Nickname")]
    private NameTagPair _Nickname = new();
    [SerializeField]
    private Color _NameColor = Color.white;
    public RichTextTags Tags = new();
    [SerializeField, FormerlySerializedAs("VisibleInSettings")]
    private bool _VisibleInSettings = true;
    [SerializeField, FormerlySerializedAs("ShowNameBox")]
    private bool _ShowNameBox = true;
    /// <summary>
    /// These initials key everything per character: variable and array registration, the "Setup_"
    /// node, "&lt;initials&gt;.TalkNode", "&lt;initials&gt;.ItemDialogues" and PoseManager lookups.
    /// </summary>
    [TooltipAttribute("How a character is referenced in Yarn."), FormerlySerializedAs("YarnInitials"), SerializeField]
    private string _YarnInitials;
    [SerializeField]
    private string _DefaultPose;
    /// <summary>
    /// Not serialized, so it starts empty in each session; PickNewDate and PickDateByName choose
    /// from it, and OnDisable and OnGameLoaded empty it.
    /// </summary>
    [NonSerialized]
    public List<DateInfo> AvailableDates = new();
    [SerializeField, FormerlySerializedAs("AllowMultiplePoses")]
    private bool _AllowMultiplePoses;
    [SerializeField, FormerlySerializedAs("DefaultDialogueStyle")]
    private FontStyles _DefaultDialogueStyle;
    public VariableStorage LocalVariables
    {
        get => _LocalVariables;
        private set => _LocalVariables = value;
    }
    [SerializeField, FormerlySerializedAs("DefaultDialogueColor")]
    private Color _DefaultDialogueColor = new Color(0.235f, 0.235f, 0.235f);

    /// <summary>
    /// Each CustomNameTag pairs one NameTagPair with the shared Tags; OnEnable wires them, and the
    /// *NameString getters return their tagged text.
    /// </summary>
    private CustomNameTag FirstNameSettings = new();
    private CustomNameTag LastNameSettings = new();
    private CustomNameTag NicknameSettings = new();
    /// <summary>
    /// Registered under the combined tag name "&lt;first tag&gt;+&lt;last tag&gt;" built in
    /// OnEnable.
    /// </summary>
    private CustomGroupedTags FullNameSettings = new();

    [SerializeField]
    private CharacterVoice _Voice;
    public YarnArrayStorage YarnArrays = new();
    public List<NodeInfo> PersistentPoses
    {
        get => _PersistentPoses;
        private set => _PersistentPoses = value;
    }
    /// <summary>
    /// The old name "LocalVariables" now belongs to the property, so the backing field keeps the
    /// data through FormerlySerializedAs.
    /// </summary>
    [SerializeField, FormerlySerializedAs("LocalVariables")]
    private VariableStorage _LocalVariables = new();
    [SerializeField]
    private List<NodeInfo> _PersistentPoses = new();
    /// <summary>
    /// Resolved lazily from the "CurrentDate" variable by the CurrentDate getter.
    /// </summary>
    [NonSerialized]
    private DateInfo _CurrentDate;
    /// <summary>
    /// Snapshot taken on AllTextsInitialized and copied back into PersistentPoses on ResetState and
    /// by ResetToDefault.
    /// </summary>
    private List<NodeInfo> DefaultPersistentPoses = new();

    /// <summary>
    /// Static and shared by all characters; each OnEnable appends its instance.
    /// </summary>
    private static List<CharacterSettings> _AllCharacters = new();
    private RichTextTags InitialTags = new();
    /// <summary>
    /// JSON of LocalVariables taken in OnEnable; ResetToDefault overwrites the live storage from
    /// it.
    /// </summary>
    private string DefaultVariables;
    private string DefaultFirstName;
    private string DefaultLastName;
    private string DefaultNickname;
    private Color DefaultNameColor;
    /// <summary>
    /// Static depth counter keyed by pose name and shared by every character; GetPrefabForPose
    /// raises it around each call and lowers it afterwards.
    /// </summary>
    private static Dictionary<string, int> poseDepths = new();


    public static ReadOnlyCollection<CharacterSettings> AllCharacters => _AllCharacters.AsReadOnly();
    public string DefaultPose => _DefaultPose;
    public string YarnInitials => _YarnInitials;

    public GameObject CurrentCharacterPrefab { get; private set; }
    public AssetReference CurrentAssetRef { get; private set; }

    public NameTagPair FirstName => _FirstName;
    public NameTagPair LastName => _LastName;
    public NameTagPair Nickname => _Nickname;

    /// <summary>
    /// One persistent placement: the node to stand at, the pose, the talk node, optional
    /// transformation, an optional Yarn condition, an optional id and item-use dialogues.
    /// </summary>
    [Serializable]
    public struct NodeInfo
    {
        /// <summary>
        /// A Yarn expression evaluated by IsEnabled; null or empty means the pose always applies.
        /// </summary>
        public string ConditionalStatement;
        [SerializeField, FormerlySerializedAs("Id")]
        private string _Id;
        public string NodeName;
        public string PoseName;
        public string DialogueNode;
        public NodeTransformation Transformation;
        public List<StartDialogueOnInventoryObjectUse.ObjectEventPair> ItemDialogues;
        /// <summary>
        /// Returns true if this node should have its pose set.
        /// </summary>
        public bool IsEnabled =>
            // If the conditional statement is null/empty, return true
            string.IsNullOrEmpty(ConditionalStatement) ||
            // Otherwise, execute the statement as yarn to check.
            DialogueManager.Instance.ExecuteStatement(ConditionalStatement).AsBool;

        public string Id => _Id;

        /// <summary>
        /// If a condition arrives wrapped in quotes, Trim('"') strips every leading and trailing
        /// quote, e.g. "\"$met\"" becomes "$met", so ExecuteStatement receives the bare expression.
        /// </summary>
        public NodeInfo(string nodeName, string poseName, string dialogueNode = "", NodeTransformation transformation = null, string conditional = null, string id = null, List<StartDialogueOnInventoryObjectUse.ObjectEventPair> itemDialogues = null)
        {
            _Id = id;
            NodeName = nodeName;
            PoseName = poseName;
            DialogueNode = dialogueNode;
            Transformation = transformation;
            if (!string.IsNullOrEmpty(conditional))
            {
                Debug.Log(conditional);
                if (conditional.StartsWith("\"") && conditional.EndsWith("\""))
                {
                    conditional = conditional.Trim('"');
                }
            }
            ConditionalStatement = conditional;
            // A null argument becomes an empty list, so later AddRange and foreach calls always
            // have a list to work with.
            ItemDialogues = itemDialogues ?? new();
        }

        /// <summary>
        /// Convenience overload that discards the PoseManager node info.
        /// </summary>
        public bool TrySetCharacterPose(string yarnInitials, bool instant) => TrySetCharacterPose(yarnInitials, instant, out _);

        /// <summary>
        /// Returns false when the node is unknown, inactive or the condition fails. If the node
        /// already shows this pose with a live character, it re-applies the pose and dialogue data,
        /// or clears the node when the condition has turned false. Otherwise it asks PoseManager to
        /// place the character and runs a follow-up callback once placement is done.
        /// </summary>
        public bool TrySetCharacterPose(string yarnInitials, bool instant, out PoseManager.NodeInfo info)
        {
            if (PoseManager.TryGetCharacterNode(NodeName, out info))
            {
                // If node is disabled or missing a character, return
                if (!info.Node.isActiveAndEnabled)
                {
                    return false;
                }
                // The node transform is reset before either branch, and both branches may then
                // apply Transformation to that node.
                info.Node.ResetTransform();
                // Read once, because IsEnabled may run a Yarn statement on every access.
                bool isEnabled = IsEnabled;
                // if we want to keep what we have
                if (info.CurrentPose == PoseName && info.NodeName == NodeName && info.CharacterInstance)
                {
                    if (!isEnabled)
                    {
                        info.ClearNode(true);
                        return false;
                    }
                    // re-set the previous information
                    info.SetPose(PoseName);
                    // If it's loading, this follow-up is done after it finishes
                    if (info.IsCharacterLoading)
                    {
                        // Creating a delegate from a struct's instance method boxes a copy of this
                        // NodeInfo, so the handler sees the values as they are at subscription
                        // time.
                        info.OnAfterCharacterLoadedReset += SetDialogueInformationOnCharacter;
                    }
                    else
                    {
                        SetDialogueInformationOnCharacter(info);
                    }
                    return true;
                }
                if (!isEnabled)
                {
                    return false;
                }

                // Lambdas inside a struct cannot capture this, so the node is copied into
                // currentNode for the callback.
                Action<PoseManager.NodeInfo> modifier = null;
                // Looked up by initials rather than read from an instance; it defaults to false
                // when no settings are found.
                bool allowMultiple = Settings.GetCharacterSettings(yarnInitials)?.AllowMultiplePoses ?? false;
                NodeInfo currentNode = this;
                modifier = (node) =>
                {
                    // The talk node is written before UpdatePoseSettings runs; when multiple poses
                    // are allowed it is set back to null afterwards, so the shared per-character
                    // variable does not hold one node's talk node.
                    VariableStorage.SetVariable(yarnInitials + ".TalkNode", new Yarn.Value(currentNode.DialogueNode));
                    currentNode.SetItemDialogueYarnArray(yarnInitials, currentNode.ItemDialogues);
                    node.UpdatePoseSettings(false);
                    if (allowMultiple)
                    {
                        VariableStorage.SetVariable(yarnInitials + ".TalkNode", null);
                    }
                };

                // The modifier runs as postCharacterSet, after PoseManager has placed the
                // character.
                PoseManager.SetCharacterAtNode(yarnInitials, NodeName, false, PoseName, instant, allowMultiple, transformation: Transformation, postCharacterSet: modifier);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the item-use pairs from InitialPairs plus this node's ItemDialogues, so
        /// repeated calls do not stack entries, then stores the component's JSON on the node's
        /// current info.
        /// </summary>
        private void SetDialogueInformationOnCharacter(PoseManager.NodeInfo info)
        {
            StartDialogueOnInventoryObjectUse dialogueOnItemUse = info.CharacterInstance.GetOrAddComponentInChildren<StartDialogueOnInventoryObjectUse>();
            if (dialogueOnItemUse)
            {
                dialogueOnItemUse.NoItemDialogue = DialogueNode;
                dialogueOnItemUse.ItemDialoguePairs = new(dialogueOnItemUse.InitialPairs);
                dialogueOnItemUse.ItemDialoguePairs.AddRange(ItemDialogues);
                info.Node.UpdateInteractiveAndCollider(info.CharacterInstance);
                info.Node.CurrentNodeInfo.CurrentDialogueJson = JsonUtility.ToJson(dialogueOnItemUse);
            }
            if (Transformation != null)
            {
                Transformation.ApplyTransformation(info.Node.transform, default);
            }
        }

        /// <summary>
        /// Recreates "&lt;initials&gt;.ItemDialogues" with entries "object|node"; e.g. initials
        /// "AB" with object "Key" and node "Door" gives "Key|Door" in "AB.ItemDialogues".
        /// </summary>
        private void SetItemDialogueYarnArray(string yarnInitials, List<StartDialogueOnInventoryObjectUse.ObjectEventPair> itemDialogues)
        {
            string key = yarnInitials + ".ItemDialogues";
            // Removing before adding means entries left from an earlier pose do not carry over.
            YarnArrayStorage.RemoveYarnArray(key);
            var array = YarnArrayStorage.AddYarnArray(key);
            foreach (var idp in ItemDialogues)
            {
                array.Add(new(idp.ObjectName + "|" + idp.NodeName));
            }
        }
    }

    /// <summary>
    /// Save-data snapshot holding the character's variable storage, Yarn arrays and persistent
    /// poses; LoadSaveData assigns them back onto a character.
    /// </summary>
    [Serializable]
    public struct CharacterSettingsInfo
    {
        public VariableStorage Variables;
        public YarnArrayStorage YarnArrays;
        public List<NodeInfo> PersistentPoses;

        public CharacterSettingsInfo(CharacterSettings character)
        {
            Variables = character.LocalVariables;
            YarnArrays = character.YarnArrays;
            PersistentPoses = character.PersistentPoses;
        }

        public void LoadSaveData(CharacterSettings character)
        {
            // Unity's bool conversion also treats a destroyed character as false, so nothing is
            // assigned.
            if (!character)
            {
                return;
            }
            character.LocalVariables = Variables;
            character.YarnArrays = YarnArrays;
            character.PersistentPoses = PersistentPoses;
        }
    }

    /// <summary>
    /// Sets the name of the character.
    /// </summary>
    public void LoadNames(string first_name, string last_name, string nickname, Color name_color)
    {
        // Names are written straight into the NameTagPairs, bypassing the *NameString setters; the
        // speaking character is refreshed once, through the NameColor setter.
        FirstName.Name = first_name;
        LastName.Name = last_name;
        Nickname.Name = nickname;
        NameColor = name_color;
    }

    /// <summary>
    /// Looked up by initials on every access, so it reflects where PoseManager currently has the
    /// character.
    /// </summary>
    public PoseManager.NodeInfo ActiveNode => PoseManager.GetNodeByInitials(YarnInitials);
    /// <summary>
    /// Null when the name box is hidden; Trim drops the separator space when the last name string
    /// is empty, e.g. "Ann" + " " + "" gives "Ann".
    /// </summary>
    public string FullName => ShowNameBox ? (FirstNameString + " " + LastNameString).Trim() : null;
    /// <summary>
    /// Compares against the names captured in OnEnable; ResetNamesToDefault makes this false again.
    /// </summary>
    public bool HasBeenRenamed => FirstName.Name != DefaultFirstName ||
                                  LastName.Name != DefaultLastName ||
                                  Nickname.Name != DefaultNickname;

    /// <summary>
    /// The whole new name goes into the first name and the last name is blanked; each setter
    /// refreshes the speaking character.
    /// </summary>
    public void Rename(string newName)
    {
        FirstNameString = newName;
        LastNameString = "";
    }

    /// <summary>
    /// RGBA hex, e.g. white gives "&lt;color=#FFFFFFFF&gt;".
    /// </summary>
    private string ColorOpeningTag => $"<color=#{ColorUtility.ToHtmlStringRGBA(NameColor)}>";
    private string ColorClosingTag => "</color>";

    public string FirstNameString
    {
        // The getter returns the tagged form from CustomNameTag, while the setter stores the plain
        // name in the NameTagPair.
        get => FirstNameSettings.GetFullTag();
        set
        {
            FirstName.Name = value;
            UpdateSpeakingCharacter();
        }
    }

    public string LastNameString
    {
        get => LastNameSettings.GetFullTag();
        set
        {
            LastName.Name = value;
            UpdateSpeakingCharacter();
        }
    }

    public string NicknameString
    {
        get => NicknameSettings.GetFullTag();
        set
        {
            Nickname.Name = value;
            UpdateSpeakingCharacter();
        }
    }

    /// <summary>
    /// The setter mirrors the voice asset's name into the "VoiceName" variable, so it is saved with
    /// the variables; LoadVoice reads it back after a game load.
    /// </summary>
    public CharacterVoice Voice
    {
        get => _Voice;
        set
        {
            _Voice = value;
            if (_Voice)
            {
                VoiceName = _Voice.name;
            }
            else
            {
                VoiceName = "";
            }
        }
    }
    /// <summary>
    /// Backed by LocalVariables; returns "" when the variable is absent.
    /// </summary>
    private string VoiceName
    {
        get
        {
            if (LocalVariables.TryGetValue("VoiceName", out Yarn.Value v))
            {
                return v.stringValue;
            }
            else
            {
                return "";
            }
        }
        set
        {
            LocalVariables.SetValue("VoiceName", new Yarn.Value(value));
        }
    }
    /// <summary>
    /// Gets the current date of the character.
    /// </summary>
    public DateInfo CurrentDate
    {
        // When no date is cached, LoadDate matches the stored "CurrentDate" name against
        // AvailableDates; the result stays null if nothing matches.
        get
        {
            if (!_CurrentDate)
            {
                LoadDate();
            }
            return _CurrentDate;
        }
        // The previous date is cleared before the new one is set up, and the chosen name, or a
        // null value, is stored in "CurrentDate".
        set
        {
            if (_CurrentDate)
            {
                _CurrentDate.Clear();
            }
            if (value)
            {
                value.Setup();
                LocalVariables.SetValue("CurrentDate", new Yarn.Value(value.DateName));
            }
            else
            {
                LocalVariables.SetValue("CurrentDate", new Yarn.Value(null));
            }
            _CurrentDate = value;
        }
    }
    /// <summary>
    /// Counts nested calls per pose. The first call stores 1; each nested call for the same pose
    /// raises it, and the call that would reach 16 throws before touching the counter. The finally
    /// block lowers the counter even when loading throws.
    /// </summary>
    public AssetReference GetPrefabForPose(string pose, out bool wasChanged, Action<GameObject, AssetReference> onPrefabLoaded)
    {
        // First check recursion depth.
        if (poseDepths.TryGetValue(pose, out int current_depth))
        {
            current_depth++;
            if (current_depth > 15)
            {
                throw new Exception($"Exceeded recursion depth \"{pose}\" on character {name}.");
            }
            poseDepths[pose] = current_depth;
        }
        else
        {
            poseDepths[pose] = 1;
        }
        try { return LoadPrefabForPose(pose, out wasChanged, onPrefabLoaded); }
        finally { poseDepths[pose]--; }
    }

    /// <summary>
    /// Throws, listing the available labels, when the pose is unknown. If the cached prefab already
    /// matches the reference, the callback runs at once and wasChanged stays false. Otherwise an
    /// async load starts, wasChanged becomes true and the callback runs on completion. Either way
    /// the reference is returned immediately.
    /// </summary>
    private AssetReference LoadPrefabForPose(string pose, out bool wasChanged, Action<GameObject, AssetReference> onPrefabLoaded)
    {
        wasChanged = false;
        AssetReference assetRef = PoseDatabase.GetAsset(pose);
        if (assetRef != null)
        {
            if (!IsKeySame(CurrentCharacterPrefab, assetRef))
            {
                // Start loading the prefab associated with the new pose name.
                PoseDatabase.LoadAsset(pose, (o) =>
                {
                    // The cache is updated only when the load completes.
                    CurrentAssetRef = assetRef;
                    CurrentCharacterPrefab = o.Result;
                    // Let the user do whatever they want once the prefab is finished loading.
                    onPrefabLoaded?.Invoke(o.Result, assetRef);
                });
                wasChanged = true;
            }
            else
            {
                onPrefabLoaded?.Invoke(CurrentCharacterPrefab, assetRef);
            }
        }
        else
        {
            string labels = string.Join("\n", PoseDatabase.AssetLabels);
            throw new Exception($"Failed to find pose \"{pose}\" on character {name}.\n=Available poses=\n{labels}");
        }
        return assetRef;
       
    }
    /// <summary>
    /// Matches the UniqueIdentifier found in the prefab hierarchy against the reference's
    /// RuntimeKey, read as a string. It returns false when there is no prefab or no identifier, and
    /// throws when the identifier is empty.
    /// </summary>
    public static bool IsKeySame(GameObject prefab, AssetReference reference)
    {
        if (!prefab)
        {
            return false;
        }
        var identifier = prefab.GetComponentInChildren<UniqueIdentifier>();
        if (identifier)
        {
            if (string.IsNullOrEmpty(identifier.Id))
            {
                throw new Exception($"CONSTANT IDENTIFIER ON PREFAB {prefab.name} SHOULD NOT BE NULL");
            }
            return identifier.Id == (string)reference.RuntimeKey;
        }
        return false;
    }
    /// <summary>
    /// Unity calls this when the asset is edited; it keeps the wrapping colour in step with
    /// NameColor.
    /// </summary>
    public void OnValidate()
    {
        Tags.WrappingColor = NameColor;
        UpdateSpeakingCharacter();
    }

    /// <summary>
    /// Checks and updates the color/name tags of the currently speaking character to be this one.
    /// </summary>
    private void UpdateSpeakingCharacter()
    {
        // Only when this character is already speaking does it assign itself again, so the
        // DialogueManager setter runs with the changed name or colour; other characters leave it
        // alone.
        if (DialogueManager.CharacterSpeaking == this)
        {
            DialogueManager.CharacterSpeaking = this;
        }
    }

    /// <summary>
    /// The setter pushes the shared Tags into all four name tag objects, rebuilds the font prefix
    /// and postfix, then refreshes the speaking character.
    /// </summary>
    public Color NameColor
    {
        get => _NameColor;
        set
        {
            _NameColor = value;
            Tags.WrappingColor = value;

            FirstNameSettings.Tags = Tags;
            LastNameSettings.Tags = Tags;
            NicknameSettings.Tags = Tags;
            FullNameSettings.Tags = Tags;
            UpdateTags();
            UpdateSpeakingCharacter();
        }
    }

    public string ConstantIdentifier => YarnInitials;

    /// <summary>
    /// Uses the first-name settings, which share the same Tags as the other name parts.
    /// </summary>
    public string ColorTextToCharacter(string text)
    {
        return FirstNameSettings.WrapText(text);
    }

    public bool AllowMultiplePoses => _AllowMultiplePoses;
    public bool VisibleInSettings => _VisibleInSettings;
    public bool ShowNameBox => _ShowNameBox;
    public FontStyles DefaultDialogueStyle => _DefaultDialogueStyle;
    public Color DefaultDialogueColor => _DefaultDialogueColor;
    /// <summary>
    /// UpdateTags runs before InitialTags copies the prefix and postfix, and the Voice setter
    /// writes "VoiceName" before DefaultVariables is captured, so both defaults include those
    /// values. The serialized persistent poses are emptied on enable.
    /// </summary>
    private void OnEnable()
    {
        UpdateTags();
        InitialTags.PrefixTags = Tags.PrefixTags;
        InitialTags.PostfixTags = Tags.PostfixTags;
        AddDefaultVariables();
        ClearPersistentPoses();
        Voice = _Voice;
        _AllCharacters.Add(this);
        Tags.WrappingColor = NameColor;
        FirstNameSettings.NameTagPair = FirstName;
        FirstNameSettings.Tags = Tags;
        LastNameSettings.NameTagPair = LastName;
        LastNameSettings.Tags = Tags;
        NicknameSettings.NameTagPair = Nickname;
        NicknameSettings.Tags = Tags;
        // A name part is registered as a replacement tag only when it has a tag name.
        if (!string.IsNullOrEmpty(FirstName.Tag))
        {
            // Adds the first name as the {a} tag
            CustomTags.AddReplacementTag(FirstNameSettings);
        }
        if (!string.IsNullOrEmpty(LastName.Tag))
        {
            // Adds the last name as the {b} tag
            CustomTags.AddReplacementTag(LastNameSettings);
        }
        if (!string.IsNullOrEmpty(Nickname.Tag))
        {
            // Adds the nickname as the {n} tag
            CustomTags.AddReplacementTag(NicknameSettings);
        }
        // The full-name tag is always registered; e.g. tags "a" and "b" give "a+b", and an empty
        // last tag gives "a+".
        FullNameSettings.TagName = FirstName.Tag + '+' + LastName.Tag;
        FullNameSettings.Tags = Tags;
        // Adds the {a+b} (full name tag).
        CustomTags.AddReplacementTag(FullNameSettings);

        // Storage is registered under the initials before the default snapshot is taken.
        VariableStorageManager.RegisterVariableHolder(YarnInitials, LocalVariables);
        VariableStorageManager.RegisterYarnArrayHolder(YarnInitials, YarnArrays);
        DefaultVariables = JsonUtility.ToJson(LocalVariables);
        DefaultFirstName = FirstName.Name;
        DefaultLastName = LastName.Name;
        DefaultNickname = Nickname.Name;
        DefaultNameColor = NameColor;
        EventSystem.Connect(Game.GameSession, "PreRoomLoaded", SetupPersistentPoses, false);
        EventSystem.Connect(Game.GameSession, "PreTimePassed", SetupPersistentPoses, false);
        EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded, false);
        EventSystem.Connect(Game.GameSession, "TextBoxInitialized", OnTextBoxInitialized, false);
        // If Yarn text is still loading, the setup node waits for AllTextsLoaded; otherwise it
        // runs now.
        if (DialogueManager.IsYarnTextLoading)
        {
            EventSystem.Connect(Game.GameSession, "AllTextsLoaded", OnAllTextsLoaded, false);
        }
        else
        {
            OnAllTextsLoaded(null);
        }
        EventSystem.Connect(Game.GameSession, "ResetState", OnResetState);
        EventSystem.Connect(Game.GameSession, "AllTextsInitialized", OnAllTextsInitialized);
    }

    private void OnResetState()
    {
        // Copies the list so later edits leave DefaultPersistentPoses untouched.
        PersistentPoses = new(DefaultPersistentPoses);
    }

    private void OnAllTextsInitialized(EventData obj)
    {
        // Captures whatever PersistentPoses holds once all texts are initialized.
        DefaultPersistentPoses = new(PersistentPoses);
    }

    private void OnAllTextsLoaded(EventData obj)
    {
        // For example, initials "AB" run node "Setup_AB" if that node exists.
        string setupNode = "Setup_" + YarnInitials;
        if (DialogueManager.Instance.NodeExists(setupNode))
        {
            DialogueManager.Instance.ExecuteExistingNode(setupNode);
        }
        // Disconnects itself, so the setup node runs once per enable.
        EventSystem.Disconnect(Game.GameSession, "AllTextsLoaded", OnAllTextsLoaded);
    }

    private void OnTextBoxInitialized(EventData obj)
    {
        UpdateTags();
    }
    /// <summary>
    /// Wraps names in bold with the text box font and the name material. When either is missing the
    /// tags are empty and names render without them; TextBoxInitialized calls this again.
    /// </summary>
    private void UpdateTags()
    {
        Material mat = GameGlobals.Instance.NameMaterial;
        if (TextBoxProController.Instance && mat)
        {
            Tags.PrefixTags = "<b><font=\"" + TextBoxProController.Instance.TextComp.font.name + "\" material=\"" + mat.name + "\">";
            Tags.PostfixTags = "</font></b>";
        }
        else
        {
            Tags.PrefixTags = "";
            Tags.PostfixTags = "";
        }
    }
    private void AddDefaultVariables()
    {
    }

    /// <summary>
    /// Disconnects the handlers connected in OnEnable and empties the session-only date list.
    /// </summary>
    private void OnDisable()
    {
        AvailableDates.Clear();
        EventSystem.Disconnect(Game.GameSession, "PreRoomLoaded", SetupPersistentPoses);
        EventSystem.Disconnect(Game.GameSession, "GameLoaded", OnGameLoaded);
        EventSystem.Disconnect(Game.GameSession, "TextBoxInitialized", OnTextBoxInitialized);
        EventSystem.Disconnect(Game.GameSession, "PreTimePassed", SetupPersistentPoses);
        EventSystem.Disconnect(Game.GameSession, "AllTextsLoaded", OnAllTextsLoaded);
        EventSystem.Disconnect(Game.GameSession, "ResetState", this);
        EventSystem.Disconnect(Game.GameSession, "AllTextsInitialized", OnAllTextsInitialized);
    }

    public void PickDateByName(string name)
    {
        // If no date matches, the current date is kept; assigning it again still runs its Clear
        // and then its Setup.
        CurrentDate = AvailableDates.FirstOrDefault((date) => date.DateName == name) ?? CurrentDate;
    }
    /// <summary>
    /// Picks a new date from the AvailableDates list.
    /// Does nothing if the <c>LockDate</c> variable is <c>true</c>.
    /// </summary>
    public void PickNewDate()
    {
        // With no dates the current date is left as it is.
        if (AvailableDates.Count == 0)
        {
            return;
        }
        LocalVariables.TryGetValue("LockDate", out Yarn.Value lockDate);
        if (lockDate.AsBool)
        {
            return;
        }

        // Choose a date if we have any
        List<DateInfo> currentChoice = new(AvailableDates.Count);
        // Weighted lottery: each date is added to the pool chance times. For example, A at 30 and
        // B at 10 give 40 entries, so A wins with probability 30/40. A chance of -1 or 100 and
        // above picks that date at once, with the first such date in list order winning. If the
        // pool is empty, the date becomes null.
        foreach (var info in AvailableDates)
        {
            int chance = info.GetChance();
            // Return if the chance is -1 => means always chosen
            // Return if the chance is 100 => means always chosen
            if (chance == -1 || chance >= 100)
            {
                CurrentDate = info;
                return;
            }
            for (int i = 0; i < chance; i++)
            {
                currentChoice.Add(info);
            }
        }
        if (currentChoice.Count > 0)
        {
            // The int overload of Random.Range excludes the maximum, so the index stays within the
            // pool.
            int index = UnityEngine.Random.Range(0, currentChoice.Count);
            CurrentDate = currentChoice[index];
        }
        else
        {
            CurrentDate = null;
        }
    }
    private void OnResetToDefault(EventData data)
    {
        // Event-handler wrapper around ResetToDefault.
        ResetToDefault();
        if (name == "Item")
        {
            Debug.Log("Item Reset");
        }
    }

    /*  Persistent pose methods */

    public void RemovePersistentPoses(string[] nodeNames, bool clearIfFound = false)
    {
        // Removes persistent poses whose node name is in the array.
        RemovePersistentPosesByPredicate((pose) => nodeNames.Contains(pose.NodeName), clearIfFound);
    }

    public void RemovePersistentPosesById(string[] ids, bool clearIfFound = false)
    {
        // Removes persistent poses whose id is in the array.
        RemovePersistentPosesByPredicate((pose) => ids.Contains(pose.Id), clearIfFound);
    }

    /// <summary>
    /// Removes any persistent poses that follow the <see cref="Predicate{nodeInfo}"/> provided.
    /// If <c>clear_if_found</c> is true, then any poses found will be cleared if they are on the character.
    /// </summary>
    /// <param name="pred">The corresponding <see cref="Predicate{nodeInfo}"/>.</param>
    /// <param name="clearIfFound">Whether to clear the node if it's found.</param>
    private void RemovePersistentPosesByPredicate(Func<NodeInfo, bool> pred, bool clearIfFound = false)
    {
        // Groups the poses into matching (true) and non-matching (false). Only the non-matching
        // ones are kept, and when no false group exists every pose matched, so the list becomes
        // empty. A matching node is cleared only if it is occupied by this character.
        var dict = PersistentPoses.GroupBy(pred).ToDictionary(x => x.Key, y => y.ToList());
        // First remove the matching poses from the persistent list.
        if (dict.ContainsKey(false))
        {
            PersistentPoses = dict[false].ToList();
        }
        else
        {
            PersistentPoses = new();
        }
        // Next clear the node if requested and the values are on the node.
        if (clearIfFound && dict.ContainsKey(true))
        {
            foreach (var pose in dict[true])
            {
                if (PoseManager.TryGetCharacterNode(pose.NodeName, out PoseManager.NodeInfo info))
                {
                    if (info.IsOccupied && info.YarnInitials == YarnInitials)
                    {
                        info.ClearNode(false, true, true, false, PoseManager.FadeDirection.None);
                    }
                }
            }
        }
    }

    public void AddPersistentPose(string nodeName, string poseName, string dialogueNode = "", bool swap = true, bool instant = false, bool allowMultiple = false, NodeTransformation transformation = null, string conditional = null, string id = null, List<StartDialogueOnInventoryObjectUse.ObjectEventPair> itemDialogues = null, bool setPose = true)
    {
        var info = new NodeInfo(nodeName, poseName, dialogueNode, transformation, conditional, id, itemDialogues);
        // Drops earlier entries for the same node that have no id, so an entry with an id can sit
        // beside others on one node; e.g. ("Bed", no id) is replaced while ("Bed", "x") stays.
        PersistentPoses = PersistentPoses.Where((pose) => !((pose.NodeName == nodeName) && string.IsNullOrEmpty(pose.Id))).ToList();
        PersistentPoses.Add(info);
        // When the character may stand in only one place and swapping is off, its current node is
        // cleared if it differs from the new one.
        if (!allowMultiple && !swap)
        {
            var active = ActiveNode;
            if (active != null && active.NodeName != nodeName)
            {
                PoseManager.ClearNode(active.NodeName, setPoseFadeToNone: true);
            }
        }

        if (setPose)
        {
            info.TrySetCharacterPose(YarnInitials, instant: instant);
        }
    }

    /// <summary>
    /// Edit any part of a persistent pose.
    /// </summary>
    public void EditPersistentPose(string nodeName, string poseName = null, string dialogueNode = null, bool addIfNotFound = false, NodeTransformation transformation = null, string conditional = null, bool setPose = true, bool instant = false, bool allowMultiple = false, string id = null, List<StartDialogueOnInventoryObjectUse.ObjectEventPair> itemDialogues = null)
    {
        // This is a dumb way of doing a lot of it, however it allows us to support both the individual values and the NodeInfo struct in the future.
        for (int i = 0; i < PersistentPoses.Count; i++)
        {
            // Edits the first entry with this node name, and with this id when one is given. Null
            // arguments and an empty item list leave fields unchanged, and a transformation is
            // merged into an existing one.
            NodeInfo info = PersistentPoses[i];
            if (info.NodeName == nodeName && ((id == null) || info.Id == id))
            {
                if (poseName != null)
                {
                    info.PoseName = poseName;
                }
                if (dialogueNode != null)
                {
                    info.DialogueNode = dialogueNode;
                }
                if (itemDialogues != null && itemDialogues.Count > 0)
                {
                    info.ItemDialogues = itemDialogues;
                }
                if (transformation != null)
                {
                    if (info.Transformation != null)
                    {
                        info.Transformation.MergeWith(transformation);
                    }
                    else
                    {
                        info.Transformation = transformation;
                    }
                }
                if (conditional != null)
                {
                    info.ConditionalStatement = conditional;
                }
                // If the character currently stands at this node, its item-use component is
                // updated at once in the same way SetDialogueInformationOnCharacter does it.
                if (ActiveNode != null && ActiveNode.NodeName == info.NodeName)
                {
                    StartDialogueOnInventoryObjectUse dialogueOnItemUse = ActiveNode.CharacterInstance.GetOrAddComponentInChildren<StartDialogueOnInventoryObjectUse>();
                    dialogueOnItemUse.NoItemDialogue = info.DialogueNode;
                    dialogueOnItemUse.ItemDialoguePairs = new(dialogueOnItemUse.InitialPairs);
                    dialogueOnItemUse.ItemDialoguePairs.AddRange(info.ItemDialogues);
                    ActiveNode.Node.UpdateInteractiveAndCollider(ActiveNode.CharacterInstance);
                    ActiveNode.Node.CurrentNodeInfo.CurrentDialogueJson = JsonUtility.ToJson(dialogueOnItemUse);
                }
                // NodeInfo is a struct, so the edited copy must be written back into the list.
                PersistentPoses[i] = info;
                if (setPose)
                {
                    PersistentPoses[i].TrySetCharacterPose(YarnInitials, instant: instant);
                }
                return;
            }
        }
        if (addIfNotFound)
        {
            // The add path uses AddPersistentPose's default swap of true.
            AddPersistentPose(nodeName, poseName, dialogueNode, instant: instant, allowMultiple: allowMultiple, transformation: transformation, conditional: conditional, id: id, itemDialogues: itemDialogues, setPose: setPose);
        }
    }

    public void ClearPersistentPoses()
    {
        PersistentPoses.Clear();
    }

    private void SetupPersistentPoses(EventData data)
    {
        // This is a hack to coordinate fade modifiers.
        // If the game is moving to a different room, handle it on PreTimePassed.
        // Otherwise, always go immediately.
        if (WorldManager.PassingTime)
        {
            // While time is passing, posing is deferred to the PreTimePassed event; otherwise it
            // happens immediately.
            EventRoutine.Create(Game.GameSession, "PreTimePassed", () => { SetupPoses(); });
        }
        else
        {
            SetupPoses();
        }
    }

    public void SetupPoses(bool instant = true)
    {
        // Tried in list order. Entries that fail, such as those with false conditions, fall
        // through to the next, and the first success ends the loop unless multiple poses are
        // allowed. E.g. [A with a false condition, B] places B.
        foreach (var pose in PersistentPoses)
        {
            // if it is successful and we can only have one pose, break
            if (pose.TrySetCharacterPose(YarnInitials, instant) && !AllowMultiplePoses)
            {
                return;
            }
        }
    }

    public void SetupPosesAtNode(string nodeName, bool instant = true)
    {
        // Same as SetupPoses, limited to entries for the given node.
        foreach (var pose in PersistentPoses)
        {
            // If we have posed at the node, and we do not allow multiple characters, return.
            if (pose.NodeName == nodeName && pose.TrySetCharacterPose(YarnInitials, instant) && !AllowMultiplePoses)
            {
                return;
            }
        }
    }
    private void OnGameLoaded(EventData obj)
    {
        // Clearing the cached date makes the getter resolve it from the loaded "CurrentDate".
        _CurrentDate = null;
        // Registers again so the registry points at the current storage objects, which
        // LoadSaveData can replace.
        VariableStorageManager.RegisterVariableHolder(YarnInitials, LocalVariables);
        VariableStorageManager.RegisterYarnArrayHolder(YarnInitials, YarnArrays);
        LoadVoice();
        AvailableDates.Clear();
        // Dropping the cached prefab makes the next pose lookup load again.
        CurrentCharacterPrefab = null;
        CurrentAssetRef = null;
    }

    public void ResetToDefault()
    {
        // The variable storage is overwritten in place, so the object registered with
        // VariableStorageManager stays the same. Names are left alone; ResetNamesToDefault
        // restores them.
        JsonUtility.FromJsonOverwrite(DefaultVariables, LocalVariables);
        PersistentPoses = new(DefaultPersistentPoses);
        Tags = InitialTags;
        YarnArrays.Clear();
        CurrentCharacterPrefab = null;
        CurrentAssetRef = null;
    }

    public void ResetNamesToDefault()
    {
        FirstName.Name = DefaultFirstName;
        LastName.Name = DefaultLastName;
        Nickname.Name = DefaultNickname;
        // The colour goes through its setter, which rebuilds the tags and refreshes the speaking
        // character.
        NameColor = DefaultNameColor;
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // Unity calls this after the asset is deserialized.
        UpdateSpeakingCharacter();
    }

    private void LoadDate()
    {
        // When no stored name matches an available date, _CurrentDate is left unset.
        if (LocalVariables.TryGetValue("CurrentDate", out Value value))
        {
            foreach (var date in AvailableDates)
            {
                if (date.DateName == value.stringValue)
                {
                    _CurrentDate = date;
                    return;
                }
            }
        }
    }
    private void LoadVoice()
    {
        // Assigns the field directly, so the "VoiceName" variable is not rewritten.
        CharacterVoice.AllVoices.TryGetValue(VoiceName, out CharacterVoice voice);
        _Voice = voice;
    }

    /// <summary>
    /// Checks whether the loaded pose prefab is the one we should be. Possibly out of date if a constant identifier is not set. Pretty dumb, actually.
    /// </summary>
    public bool IsPoseOnSamePrefab(string pose)
    {
        // An unknown pose returns true; otherwise the result matches IsKeySame against the cached
        // prefab.
        AssetReference reference = PoseDatabase.GetAsset(pose);
        if (reference != null)
        {
            // Check if the character is the same one.
            bool isSame = IsKeySame(CurrentCharacterPrefab, reference);
            if (!isSame)
            {
                return false;
            }
            // Now we know the character prefab is the same, so only check against that.
            var identifier = CurrentCharacterPrefab.GetOrAddComponentInChildren<UniqueIdentifier>();
            return identifier.Id == (string)reference.RuntimeKey;
        }
        // here's the dilemma: if the id doesn't exist, just pick something and hope for the best?
        // if rename chars uses this, we need a way to tell if the thing needs to be fixed
        return true;
    }
}
