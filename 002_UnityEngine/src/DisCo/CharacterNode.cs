/*
 * Configures the scene spot where a character is placed. A room node parents the character in the
 * room; a dialogue node detaches it. Awake registers the node with PoseManager and records its
 * starting transform. ApplyPreNodeSettings sets up an arriving character's parent, layers and
 * dialogue component, then its interactivity and collider. ApplyPostNodeSettings lets a room node
 * keep an occupied nodeInfo in StoredNodeInfo and subscribe to DialogueClosed, so OnRestartNode
 * can place that character back. Serialize and Deserialize carry the transform and stored occupant
 * across saves.
 */
namespace DisCo {
  using System.Collections.Generic;
  using UnityEngine;
  using Sirenix.OdinInspector;
  using UEAT;
  using static Game;
  using Yarn.Unity;
  using Yarn;
  using UnityEngine.Serialization;

  [System.Serializable]
  public class CharacterNode : SerializedBehaviour<CharacterNode> {
    [System.Serializable]
    public enum NodeType { RoomNode, DialogueNode }

    /// <summary>
    /// GameSession event after which a room node puts back the occupant it stored.
    /// </summary>
    private const string DialogueEvent = "DialogueClosed";

    [SerializeField, FormerlySerializedAs("TypeOfNode")]
    private NodeType _TypeOfNode = NodeType.DialogueNode;
    public NodeType TypeOfNode { get { return _TypeOfNode; } }

    [System.Serializable]
    public struct NodeInfo {
      public bool IsOccupied { get { return !string.IsNullOrEmpty(YarnInitials); } }

      public string YarnInitials;
      public string CurrentPose;
      public string CurrentDialogueJson;

      /// <summary>
      /// Snapshots the initials and pose, plus the instance's StartDialogueOnInventoryObjectUse in
      /// its children serialized to JSON; without that component the JSON stays empty.
      /// </summary>
      public NodeInfo(PoseManager.NodeInfo info) {
        this.YarnInitials = info.YarnInitials;
        this.CurrentPose = info.CurrentPose;

        CurrentDialogueJson = "";
        if(info.CharacterInstance) {
          var startDialogueOnInventoryObjectUse = info.CharacterInstance.GetComponentInChildren<StartDialogueOnInventoryObjectUse>();
          if(startDialogueOnInventoryObjectUse) {
            CurrentDialogueJson = JsonUtility.ToJson(startDialogueOnInventoryObjectUse);
          }
        }
      }

      /// <summary>
      /// Places the stored character at info's node with the stored pose via PoseManager, then
      /// rebuilds the instance's dialogue component from the saved JSON through the node's
      /// SetObjectUseComp.
      /// </summary>
      public void CopyTo(PoseManager.NodeInfo info, bool instant) { 
        //Before doing anything, need to copy over the use object info.
        var json = CurrentDialogueJson;

        PoseManager.SetCharacterAtNode(YarnInitials, info.NodeName, false, CurrentPose, instant, false, true, null, null);
        info.Node.SetObjectUseComp(info.CharacterInstance, json);
      }

      public void Clear() {
        this.YarnInitials = "";
        this.CurrentPose = "";
        this.CurrentDialogueJson = "";
      }
    };

    //  Yarn Data Begins
    [SerializeField, HideInInspector]
    TransformInfo TransformData;
    
    /// <summary>
    /// Serialized, so an occupant waiting to be restored survives a save and load.
    /// </summary>
    [SerializeField, HideInInspector]
    public NodeInfo StoredNodeInfo;
    /// <summary>
    /// Filled by ApplyPreNodeSettings and cleared by ApplyPostNodeSettings; it is not saved.
    /// </summary>
    [System.NonSerialized]
    public NodeInfo CurrentNodeInfo;

    public TransformInfo InitialTransformData { get; private set; }

    public string CurrentYarnInitials { get { return CurrentNodeInfo.YarnInitials; } }
    public void ApplyTransformation(NodeTransformation transformation) {
      transformation.ApplyTransformation(transform, InitialTransformData);
    }

    [SerializeField]
    PoseManager.FadeDirection FadeInDir = PoseManager.FadeDirection.None;
    [SerializeField]
    PoseManager.FadeDirection FadeOutDir = PoseManager.FadeDirection.None;

    protected override void Awake() {
      base.Awake();

      // OnRestartNode and OnDestroy later find this node in PoseManager by its GameObject name, so
      // the name must stay stable.
      PoseManager.AddCharacterNode(this, FadeInDir, FadeOutDir);
      InitialTransformData = new TransformInfo(transform); // Get transform data after the character manager sets up the children into groups

      // A debug room load snaps the node back to InitialTransformData, undoing any applied
      // transformation.
      EventSystem.Connect(GameSession, "DebugRoomLoaded", OnDebugRoomLoaded);
    }

    void OnDebugRoomLoaded(EventData obj) {
      ResetTransform();
    }

    public void ResetTransform() {
      InitialTransformData.CopyTo(transform);
    }

    void OnEnable() {
      
      
    }

    /// <summary>
    /// Handed by reference to each InteractiveObject set up here as OutlineBehindObjects; Serialize
    /// and Deserialize keep it out of save data.
    /// </summary>
    [SerializeField] private List<InteractiveObject> ObjectsInFront = new List<InteractiveObject>();

    public override SerializationPair Serialize() {
      TransformData = new TransformInfo(transform);

      var objectsInFront = ObjectsInFront;
      // The list is nulled only while base.Serialize runs, so it is left out of the save, and then
      // it is put back.
      ObjectsInFront = null;
      var save = base.Serialize();
      ObjectsInFront = objectsInFront;
      return save;
    }

    public void ApplyPreNodeSettings(PoseManager.NodeInfo nodeInfo, GameObject characterInstance) {
      // A new arrival discards any occupant still waiting to be restored and drops its
      // subscription, so the old occupant is not placed back over the new one.
      if(StoredNodeInfo.IsOccupied) {
        StoredNodeInfo.Clear();
        EventSystem.Disconnect(GameSession, DialogueEvent, OnRestartNode);
      }


      int lightingLayer = LayerMask.GetMask("Lighting");

      // Dialogue nodes detach the character onto the character layer and make it survive scene
      // loads. Room nodes give it this node's layer, reset its scale and parent it under the node,
      // keeping its world position.
      if(TypeOfNode == NodeType.DialogueNode) {
        characterInstance.transform.parent = null;
        characterInstance.SetLayerRecursively(PoseManager.Instance.CharacterLayer, true, lightingLayer);
        characterInstance.GetOrAddComponent<DontDestroyOnLoad>();
      }  
      else if(TypeOfNode == NodeType.RoomNode) {
        characterInstance.SetLayerRecursively(gameObject.layer, true, lightingLayer);
        characterInstance.transform.localScale = Vector3.one;
        characterInstance.transform.SetParent(transform, true);  

        // $talk_node has been declared
        bool hasTalkNode = nodeInfo.Character.LocalVariables.TryGetValue("TalkNode", out var talkNode);
        
        //Get the System Dialogue first,'s that we have it for our InventoryObjectUse
        const string ItemDialoguesKey = "ItemDialogues";
        
        bool hasItemDialogues = nodeInfo.Character.YarnArrays.TryGetValue(ItemDialoguesKey, out var itemDialogueValues) && itemDialogueValues.Count > 0;
        bool hasDialogueData = !string.IsNullOrEmpty(nodeInfo.DialogueData);

        // A non-empty TalkNode or a non-empty ItemDialogues array builds the dialogue component
        // from Yarn data; the DialogueData JSON is used only when neither applies.
        if(hasTalkNode || hasItemDialogues || hasDialogueData) {

          if(!string.IsNullOrEmpty(talkNode.stringValue) || hasItemDialogues) {
            //Derive with this first. 
            var startDialogueObjectUse = characterInstance.GetOrAddComponent<StartDialogueOnInventoryObjectUse>();
            startDialogueObjectUse.NoItemDialogue = talkNode.stringValue;

            if(string.IsNullOrEmpty(talkNode.stringValue)) { // If we have empty, need to disable the collider.
              startDialogueObjectUse.enabled = false;
            }

            if(hasItemDialogues) {
              foreach(var itemDialogue in itemDialogueValues) {
                if(!string.IsNullOrEmpty(itemDialogue.AsString)) {
                  // Each entry has the form ObjectName|NodeName, so "Key|OpenDoor" gives
                  // ObjectName Key and NodeName OpenDoor. An entry with no bar, such as "Key",
                  // uses the TalkNode value as its node, and empty entries are skipped.
                  var pair = itemDialogue.AsString.Split('|');

                  var newDialoguePair = new StartDialogueOnInventoryObjectUse.ObjectEventPair();
                  newDialoguePair.ObjectName = pair[0];

                  //Assign a catch for BackCompat
                  if(pair.Length == 1) {
                    newDialoguePair.NodeName = talkNode.stringValue;
                  }
                  else { // This is a valid Name / Event Pair
                    newDialoguePair.NodeName = pair[1];
                  }
                  startDialogueObjectUse.ItemDialoguePairs.Add(newDialoguePair);
                }         
              }
            }
            //Set the use object, needs to be called AFTER all data assigned.
            UpdateInteractiveAndCollider(characterInstance);
          }
          else if(hasDialogueData) {
            SetObjectUseComp(characterInstance, nodeInfo.DialogueData);
          }
        }
      }

      CurrentNodeInfo = new NodeInfo(nodeInfo);
    }

    /// <summary>
    /// Ensures an outlined InteractiveObject and a collider sized to the sprite. The collider is
    /// enabled only when the dialogue component has a no-item dialogue, at least one item pair, or
    /// an any-item dialogue.
    /// </summary>
    public void UpdateInteractiveAndCollider(GameObject characterInstance) {
      var interactive = characterInstance.GetOrAddComponent<InteractiveObject>();
      interactive.Outline = GameGlobals.Instance.OutlineByDefault;
      interactive.AffectChildLayers = true;
      interactive.OutlineBehindObjects = ObjectsInFront;

      //If we're hovering over the object while it's changing types, need to re-apply that hover effect.
      if(interactive.IsMouseOver) {
        interactive.Select();
      }

      const bool Resize = true;

      //Add / Refresh either the polygon2D or the Box2D to ensure the sprite is set to the right size.
      Collider2D characterCollider = characterInstance.GetComponent<PolygonCollider2D>();

      // An existing PolygonCollider2D is kept as it is; only when there is none is a BoxCollider2D
      // added or reused and resized to the renderer.
      if(!characterCollider) {
        var box = characterInstance.GetOrAddComponent<BoxCollider2D>();
        box.ResizeToRenderer(Resize);
        characterCollider = box;
      }

      var startDialogue = characterInstance.GetOrAddComponent<StartDialogueOnInventoryObjectUse>();

      //If there's a self dialogue set up.
      if(string.IsNullOrEmpty(startDialogue.NoItemDialogue) && startDialogue.ItemDialoguePairs.Count == 0 && string.IsNullOrEmpty(startDialogue.AnyItemDialogue)) {
        characterCollider.enabled = false;
      }
      else { //If there's an item dialogue set.
        characterCollider.enabled = true;
      }
    }

    /// <summary>
    /// Does nothing for a missing or destroyed instance; otherwise json overwrites the component's
    /// fields, and the collider state is then recomputed.
    /// </summary>
    public void SetObjectUseComp(GameObject instance, string json) {
      if(instance) {
        var startUseDialog = instance.GetOrAddComponent<StartDialogueOnInventoryObjectUse>();
        JsonUtility.FromJsonOverwrite(json, startUseDialog);
        UpdateInteractiveAndCollider(instance);
      }
    }

    public void ApplyPostNodeSettings(PoseManager.NodeInfo nodeInfo, GameObject characterInstance) {
      // The current snapshot is always dropped. A room node also saves an occupied nodeInfo and
      // subscribes, so the character can be put back when dialogue closes.
      CurrentNodeInfo.Clear();

      if(TypeOfNode == NodeType.RoomNode) { // We may want to track save data for Unloaded characters, but that necessitates that they can't be deleted...
        if(nodeInfo.IsOccupied) {
          StoredNodeInfo = new NodeInfo(nodeInfo);
          EventSystem.Connect(GameSession, DialogueEvent, OnRestartNode);
        }
      }
    }

    public void ClearNodeInfo() {
      StoredNodeInfo.Clear();
    }

    /// <summary>
    /// Sets the stored occupant without subscribing to DialogueClosed, so a restore fires only
    /// through a subscription made by ApplyPostNodeSettings or Deserialize.
    /// </summary>
    public void SetNodeInfo(string yarnInitials, string poseName) {
      StoredNodeInfo.YarnInitials = yarnInitials;
      StoredNodeInfo.CurrentPose = poseName;
    }

    void OnRestartNode(EventData data) {
      if(StoredNodeInfo.IsOccupied && isActiveAndEnabled) {
        if(PoseManager.TryGetCharacterNode(gameObject.name, out var newNodeInfo)) {
          //Determine whether we need to set the dialogue properly, for the right character.
          StoredNodeInfo.CopyTo(newNodeInfo, instant: false);
        }
        // Cleared even when the lookup fails, so the restore is tried only once; later events do
        // nothing until the node stores an occupant again.
        StoredNodeInfo.Clear();
      }
    }

    public override void Deserialize(SerializationPair data) {
      // base.Deserialize overwrites fields, so the scene-assigned list is copied first and put
      // back afterward.
      var objectsInFrontCopy = new List<InteractiveObject>(ObjectsInFront);

      base.Deserialize(data);

      ObjectsInFront = objectsInFrontCopy;

      TransformData.CopyTo(transform);

      // Re-creates the subscription for an occupant that was waiting when the game was saved.
      if(StoredNodeInfo.IsOccupied) {
        EventSystem.Connect(GameSession, DialogueEvent, OnRestartNode);
      }
    }

    protected override void OnDestroy() {
      base.OnDestroy();

      PoseManager.RemoveCharacterNode(this.gameObject.name);
    }
  }

}
