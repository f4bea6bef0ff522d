using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ActionSystem;
using DisCo;
using UnityEngine;

/// <summary>
/// Puts characters on the CharacterNodes: spawns the prefab of the character's pose (loaded through
/// its CharacterSettings) on a node and fades it in, and poses, tints, fades, flips, moves and
/// clears it. Its JSON (the occupant of each node) is saved in the save file; on "GameLoaded" it is
/// read back and the saved room is loaded afresh, and the occupants are placed again when the room
/// is switched on.
/// </summary>
public class PoseManager : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>The side a character comes in from, or goes out to; None only fades.</summary>
    public enum FadeDirection { None, Left, Right }

    /// <summary>The node a character is put on when it has none.</summary>
    private const string DefaultNode = "Center";

    /// <summary>One node and the character on it.</summary>
    public class NodeInfo
    {
        public CharacterNode Node;
        public string YarnInitials;
        public string CurrentPose;
        public CharacterSettings Character;
        /// <summary>Saved item-use settings (JSON) of the occupant.</summary>
        public string DialogueData;
        public GameObject CharacterInstance;
        /// <summary>True while the occupant's prefab is loading.</summary>
        public bool IsCharacterLoading;
        public FadeDirection FadeInDirection { get; set; }
        public FadeDirection FadeOutDirection { get; set; }

        /// <summary>Fired once, when the loading occupant has been placed; then emptied.</summary>
        public event System.Action<NodeInfo> OnAfterCharacterLoadedReset;

        public string NodeName => Node.name;
        /// <summary>The transform characters stand on.</summary>
        public Transform NodePos => Node.transform;
        public bool IsOccupied => !string.IsNullOrEmpty(YarnInitials);
        internal ICharacter Visual => CharacterInstance.GetComponentInChildren<ICharacter>();

        /// <summary>Sets the occupant's pose (once it has loaded).</summary>
        public void SetPose(string pose)
        {
            CurrentPose = pose;
            if (CharacterInstance)
            {
                Visual.Pose = pose;
            }
        }

        /// <summary>
        /// Removes the occupant: it fades out (to direction, else to the node's fade-out side)
        /// unless instant. clearVariables drops its "TalkNode"; clearStoredInfo drops the occupant
        /// the node keeps to restore when the dialogue closes; resetTransform puts the node back.
        /// </summary>
        public void ClearNode(bool instant = false, bool clearVariables = true, bool clearStoredInfo = true, bool resetTransform = true, FadeDirection direction = FadeDirection.None)
        {
            Clear(instant, clearVariables, clearStoredInfo, resetTransform, true, direction == FadeDirection.None ? FadeOutDirection : direction);
        }

        /// <summary>
        /// Gives the occupant the node's place and settings, moving it there over 1/speed seconds
        /// when lerping, then calls onFinished.
        /// </summary>
        public void UpdatePoseSettings(bool lerping, float speed = 1, System.Action onFinished = null)
        {
            if (!CharacterInstance)
            {
                onFinished?.Invoke();
                return;
            }
            Node.ApplyPreNodeSettings(this, CharacterInstance);
            Transform character = CharacterInstance.transform;
            Vector3 scale = character.parent == NodePos ? Vector3.one : NodePos.lossyScale;
            if (lerping)
            {
                Instance.StartCoroutine(Lerp(character, NodePos.position, scale, speed, onFinished));
                return;
            }
            character.position = NodePos.position;
            character.localScale = scale;
            onFinished?.Invoke();
        }

        internal void Clear(bool instant, bool clearVariables, bool clearStoredInfo, bool resetTransform, bool settingsChange, FadeDirection direction)
        {
            if (settingsChange)
            {
                Node.ApplyPostNodeSettings(this, CharacterInstance);
            }
            if (clearStoredInfo)
            {
                Node.ClearNodeInfo();
            }
            if (clearVariables && Character)
            {
                Character.LocalVariables.RemoveValue("TalkNode");
            }
            if (CharacterInstance)
            {
                FadeOut(CharacterInstance, direction, instant);
            }
            if (resetTransform)
            {
                Node.ResetTransform();
            }
            YarnInitials = CurrentPose = DialogueData = null;
            Character = null;
            CharacterInstance = null;
            IsCharacterLoading = false;
            OnAfterCharacterLoadedReset = null;
        }

        internal void Loaded()
        {
            var loaded = OnAfterCharacterLoadedReset;
            OnAfterCharacterLoadedReset = null;
            loaded?.Invoke(this);
        }
    }

    /// <summary>An occupant as saved.</summary>
    [System.Serializable]
    private struct SavedNode
    {
        public string NodeName;
        public CharacterNode.NodeInfo Occupant;
    }

    private static readonly Dictionary<string, NodeInfo> Nodes = new Dictionary<string, NodeInfo>();
    private static PoseManager _Instance;

    /// <summary>
    /// The pose manager, created (and kept across scene loads) on first use when there is none.
    /// </summary>
    public static PoseManager Instance
    {
        get
        {
            if (!_Instance)
            {
                _Instance = FindObjectOfType<PoseManager>() ?? new GameObject("PoseManager").AddComponent<PoseManager>();
            }
            return _Instance;
        }
    }

    /// <summary>The layer of characters on dialogue nodes.</summary>
    public int CharacterLayer;
    /// <summary>Seconds of a character's fade in or out.</summary>
    [SerializeField]
    private float FadeDuration = 0.5f;
    /// <summary>How far a character slides while fading in from, or out to, a side.</summary>
    [SerializeField]
    private float SlideDistance = 1;

    [SerializeField]
    private List<SavedNode> SavedNodes = new List<SavedNode>();

    /// <summary>Made at start, so a save loaded before any character is placed is restored.</summary>
    [RuntimeInitializeOnLoadMethod]
    private static void CreateInstance()
    {
        _ = Instance;
    }

    private void Awake()
    {
        _Instance = this;
        DontDestroyOnLoad(gameObject);
        EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded);
    }

    /// <summary>
    /// Registers the node under its object's name, with its fade sides. A node registered already
    /// (by a game load, before its room was switched on) keeps its occupant.
    /// </summary>
    public static void AddCharacterNode(CharacterNode node, FadeDirection fadeIn, FadeDirection fadeOut)
    {
        if (!Nodes.TryGetValue(node.name, out NodeInfo info) || info.Node != node)
        {
            Nodes[node.name] = info = new NodeInfo { Node = node };
        }
        info.FadeInDirection = fadeIn;
        info.FadeOutDirection = fadeOut;
    }

    public static void RemoveCharacterNode(string nodeName)
    {
        Nodes.Remove(nodeName);
    }

    public static bool TryGetCharacterNode(string nodeName, out NodeInfo info)
    {
        return Nodes.TryGetValue(nodeName, out info);
    }

    /// <summary>The node holding that character, or null.</summary>
    public static NodeInfo GetNodeByInitials(string yarnInitials)
    {
        return Nodes.Values.FirstOrDefault(info => info.IsOccupied && info.YarnInitials == yarnInitials);
    }

    /// <summary>The node holding that character, or null.</summary>
    public static NodeInfo GetNodeWithCharacter(string yarnInitials)
    {
        return GetNodeByInitials(yarnInitials);
    }

    /// <summary>
    /// Applies the transformation to the node and puts the character, in pose (its default pose
    /// when empty), on it. When it is there already with a prefab that has the pose, only the pose
    /// changes; otherwise the node's occupant leaves and the pose's prefab is loaded, spawned on
    /// the node, given the node's settings (applyNodeSettings) and faded in from the node's fade-in
    /// side unless instant. postCharacterSet then runs. The character leaves its other node unless
    /// allowMultiple; with swap, the node's former occupant takes that node instead.
    /// </summary>
    public static void SetCharacterAtNode(string yarnInitials, string nodeName, bool swap, string pose, bool instant, bool allowMultiple, bool applyNodeSettings = false, NodeTransformation transformation = null, System.Action<NodeInfo> postCharacterSet = null)
    {
        if (!TryGetCharacterNode(nodeName, out NodeInfo info))
        {
            Debug.LogWarning("No character node named " + nodeName);
            return;
        }
        CharacterSettings character = Settings.GetCharacterSettings(yarnInitials);
        if (!character)
        {
            Debug.LogWarning("No character with initials " + yarnInitials);
            return;
        }
        pose = string.IsNullOrEmpty(pose) ? character.DefaultPose : pose;
        NodeInfo other = GetNodeByInitials(yarnInitials);
        if (other != null && other != info)
        {
            bool swapping = swap && info.IsOccupied;
            if (swapping || !allowMultiple)
            {
                other.ClearNode(instant, false);
            }
            if (swapping)
            {
                Move(info, other);
            }
        }
        if (transformation != null)
        {
            info.Node.ApplyTransformation(transformation);
        }
        if (info.YarnInitials == yarnInitials && (info.IsCharacterLoading || (info.CharacterInstance && character.IsPoseOnSamePrefab(pose))))
        {
            info.SetPose(pose);
            if (info.IsCharacterLoading)
            {
                info.OnAfterCharacterLoadedReset += postCharacterSet;
            }
            else
            {
                postCharacterSet?.Invoke(info);
            }
            return;
        }
        if (info.IsOccupied)
        {
            info.Clear(instant, false, true, false, true, FadeDirection.None);
        }
        info.YarnInitials = yarnInitials;
        info.Character = character;
        info.CurrentPose = pose;
        info.IsCharacterLoading = true;
        character.GetPrefabForPose(pose, out _, (prefab, assetRef) =>
        {
            if (!info.IsCharacterLoading || info.YarnInitials != yarnInitials)
            {
                return;
            }
            info.IsCharacterLoading = false;
            info.CharacterInstance = Instantiate(prefab, info.NodePos.position, info.NodePos.rotation);
            info.Visual.Pose = info.CurrentPose;
            if (applyNodeSettings)
            {
                info.UpdatePoseSettings(false);
            }
            FadeIn(info.CharacterInstance, info.FadeInDirection, instant);
            postCharacterSet?.Invoke(info);
            info.Loaded();
        });
    }

    /// <summary>
    /// Changes the character's pose, spawning the prefab that has it when that is another one. A
    /// character on no node is put on the "Center" node.
    /// </summary>
    public static void SetCharacterPose(string yarnInitials, string pose, bool instant, bool skipIfSame)
    {
        NodeInfo info = GetNodeByInitials(yarnInitials);
        if (info == null)
        {
            SetCharacterAtNode(yarnInitials, DefaultNode, false, pose, instant, false, true);
        }
        else
        {
            SetPose(info, pose, instant, skipIfSame);
        }
    }

    /// <summary>Changes the pose of the node's occupant.</summary>
    public static void SetNodePose(string nodeName, string pose, bool instant, bool skipIfSame)
    {
        if (TryGetCharacterNode(nodeName, out NodeInfo info) && info.IsOccupied)
        {
            SetPose(info, pose, instant, skipIfSame);
        }
    }

    private static void SetPose(NodeInfo info, string pose, bool instant, bool skipIfSame)
    {
        if (skipIfSame && info.CurrentPose == pose)
        {
            return;
        }
        SetCharacterAtNode(info.YarnInitials, info.NodeName, false, pose, instant, true, true);
    }

    /// <summary>Tints the character over duration seconds (0: at once).</summary>
    public static void SetCharacterColor(string yarnInitials, Color color, float duration)
    {
        WithCharacter(yarnInitials, info =>
        {
            if (duration <= 0)
            {
                info.Visual.Color = color;
            }
            else
            {
                info.CharacterInstance.GetActions().AddAction(info.Visual.GetColorShift(color, duration, default));
            }
        });
    }

    /// <summary>Fades the character to alpha over duration seconds (0: at once).</summary>
    public static void SetCharacterAlpha(string yarnInitials, float alpha, float duration)
    {
        WithCharacter(yarnInitials, info =>
        {
            if (duration <= 0)
            {
                info.Visual.Alpha = alpha;
            }
            else
            {
                info.CharacterInstance.GetActions().AddAction(info.Visual.GetFade(alpha, duration, default));
            }
        });
    }

    public static void SetCharacterFlipX(string yarnInitials, bool flip)
    {
        WithCharacter(yarnInitials, info => info.Visual.FlipX = flip);
    }

    /// <summary>Moves the character from its node to targetNode, then flips and poses it.</summary>
    public static void MoveCharacter(string yarnInitials, string targetNode, bool? flipX, string pose)
    {
        NodeInfo from = GetNodeByInitials(yarnInitials);
        if (from == null || !TryGetCharacterNode(targetNode, out NodeInfo to) || from == to)
        {
            return;
        }
        if (from.IsCharacterLoading)
        {
            from.OnAfterCharacterLoadedReset += _ => MoveCharacter(yarnInitials, targetNode, flipX, pose);
            return;
        }
        if (to.IsOccupied)
        {
            to.ClearNode();
        }
        Move(from, to);
        if (flipX != null)
        {
            SetCharacterFlipX(yarnInitials, flipX.Value);
        }
        if (!string.IsNullOrEmpty(pose))
        {
            SetCharacterPose(yarnInitials, pose, false, true);
        }
    }

    /// <summary>
    /// Clears the node (see NodeInfo.ClearNode). settingsChange false skips the node's own settings
    /// for a leaving character; setPoseFadeToNone fades out without sliding.
    /// </summary>
    public static void ClearNode(string nodeName, bool instant = false, bool clearVariables = true, bool clearStoredInfo = true, bool settingsChange = true, bool setPoseFadeToNone = false)
    {
        if (TryGetCharacterNode(nodeName, out NodeInfo info) && info.IsOccupied)
        {
            info.Clear(instant, clearVariables, clearStoredInfo, true, settingsChange, setPoseFadeToNone ? FadeDirection.None : info.FadeOutDirection);
        }
    }

    public static void ClearAllNodes(bool instant, bool clearVariables)
    {
        foreach (string nodeName in Nodes.Keys.ToList())
        {
            ClearNode(nodeName, instant, clearVariables);
        }
    }

    public static void ClearAllNodesOfType(CharacterNode.NodeType type, bool instant, bool clearVariables, bool clearStoredInfo)
    {
        foreach (NodeInfo info in Nodes.Values.Where(info => info.Node.TypeOfNode == type).ToList())
        {
            ClearNode(info.NodeName, instant, clearVariables, clearStoredInfo);
        }
    }

    /// <summary>Runs act on the character's node now, or once its prefab has loaded.</summary>
    private static void WithCharacter(string yarnInitials, System.Action<NodeInfo> act)
    {
        NodeInfo info = GetNodeByInitials(yarnInitials);
        if (info != null && info.IsCharacterLoading)
        {
            info.OnAfterCharacterLoadedReset += act;
        }
        else if (info != null && info.CharacterInstance)
        {
            act(info);
        }
    }

    /// <summary>Hands from's occupant to the empty node to, which draws it to its place.</summary>
    private static void Move(NodeInfo from, NodeInfo to)
    {
        from.Node.ApplyPostNodeSettings(from, from.CharacterInstance);
        from.Node.ClearNodeInfo();
        to.YarnInitials = from.YarnInitials;
        to.Character = from.Character;
        to.CurrentPose = from.CurrentPose;
        to.DialogueData = from.DialogueData;
        to.CharacterInstance = from.CharacterInstance;
        from.YarnInitials = from.CurrentPose = from.DialogueData = null;
        from.Character = null;
        from.CharacterInstance = null;
        to.UpdatePoseSettings(true);
    }

    private static void FadeIn(GameObject character, FadeDirection direction, bool instant)
    {
        ICharacter visual = character.GetComponentInChildren<ICharacter>();
        if (instant)
        {
            visual.Alpha = 1;
            return;
        }
        visual.Alpha = 0;
        Slide(character, direction, true);
        character.GetActions().AddAction(visual.GetFade(1, Instance.FadeDuration, default));
    }

    private static void FadeOut(GameObject character, FadeDirection direction, bool instant)
    {
        if (instant)
        {
            Destroy(character);
            return;
        }
        Slide(character, direction, false);
        ActionGroup actions = character.GetActions();
        actions.AddAction(character.GetComponentInChildren<ICharacter>().GetFade(0, Instance.FadeDuration, default));
        ActionSequence end = actions.Sequence();
        end.Delay(Instance.FadeDuration);
        end.Call(() => Destroy(character));
    }

    /// <summary>Slides the character in from, or out to, the side while it fades.</summary>
    private static void Slide(GameObject character, FadeDirection direction, bool fadingIn)
    {
        if (direction == FadeDirection.None)
        {
            return;
        }
        Transform t = character.transform;
        Vector3 offset = (direction == FadeDirection.Left ? Vector3.left : Vector3.right) * Instance.SlideDistance;
        Vector3 target = fadingIn ? t.position : t.position + offset;
        if (fadingIn)
        {
            t.position += offset;
        }
        ActionSystem.Action.Property(character.GetActions(), t.GetProperty(o => o.position), target, Instance.FadeDuration);
    }

    private static IEnumerator Lerp(Transform character, Vector3 position, Vector3 scale, float speed, System.Action onFinished)
    {
        Vector3 startPosition = character.position, startScale = character.localScale;
        for (float t = 0; t < 1 && character; t += Time.deltaTime * speed)
        {
            character.position = Vector3.Lerp(startPosition, position, t);
            character.localScale = Vector3.Lerp(startScale, scale, t);
            yield return null;
        }
        if (character)
        {
            character.position = position;
            character.localScale = scale;
        }
        onFinished?.Invoke();
    }

    public void OnBeforeSerialize()
    {
        SavedNodes = Nodes.Values.Where(info => info.IsOccupied)
            .Select(info => new SavedNode { NodeName = info.NodeName, Occupant = new CharacterNode.NodeInfo(info) }).ToList();
    }

    public void OnAfterDeserialize()
    {
    }

    /// <summary>
    /// Empties the nodes, reads the saved occupants and loads the saved room's scene afresh; when
    /// the room is switched on, the nodes' saved data is restored and the occupants placed again.
    /// </summary>
    private void OnGameLoaded(EventData data)
    {
        SaveGameManager.SaveFileInfo info = data as EventData<SaveGameManager.SaveFileInfo>;
        ClearAllNodes(true, false);
        JsonUtility.FromJsonOverwrite(info.PoseManagerJSON, this);
        EventRoutine.Create(Game.GameSession, "PreRoomLoaded", () =>
        {
            SerializedBehaviour<CharacterNode>.DeserializeObjects(info.CharacterNodes);
            // Nodes of the rooms not switched on (all loaded afresh) have not registered themselves.
            foreach (CharacterNode node in RoomLoader.LoadedRooms.Where(room => !room.gameObject.activeSelf).SelectMany(room => room.GetComponentsInChildren<CharacterNode>(true)))
            {
                if (SavedNodes.Any(saved => saved.NodeName == node.name))
                {
                    AddCharacterNode(node, FadeDirection.None, FadeDirection.None);
                }
            }
            foreach (SavedNode saved in SavedNodes)
            {
                string json = saved.Occupant.CurrentDialogueJson;
                SetCharacterAtNode(saved.Occupant.YarnInitials, saved.NodeName, false, saved.Occupant.CurrentPose, true, true, true, null, node =>
                {
                    if (!string.IsNullOrEmpty(json))
                    {
                        node.Node.SetObjectUseComp(node.CharacterInstance, json);
                    }
                });
            }
        });
        RoomManager.LoadRoom(info.RoomInfoData.CurrentRoomName, true);
    }
}
