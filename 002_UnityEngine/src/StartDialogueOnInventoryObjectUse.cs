/*
 * Starts a Yarn dialogue node when this object is clicked, chosen by which inventory object is
 * selected. Awake adds the interaction components and hooks the click. A click matches the
 * selection's name against ItemDialoguePairs and otherwise falls back to AnyItemDialogue or a
 * default node. With nothing selected, it runs NoItemDialogue if that is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;
using DisCo;

[Serializable, ExecuteInEditMode]
public class StartDialogueOnInventoryObjectUse : MonoBehaviour
{
    [Serializable]
    public struct ObjectEventPair
    {
        private const string PairGroupName = "ObjectEventPair";
        [HideInInspector] public string ObjectName;

        [SerializeField, HideInInspector] private string _NodeName;
        public string NodeName { get => _NodeName; set => _NodeName = value; }

    }

    public string AnyItemDialogue;
    public string NoItemDialogue;
    public List<ObjectEventPair> ItemDialoguePairs = new List<ObjectEventPair>();

    [HideInInspector]
    public List<ObjectEventPair> InitialPairs;

    private void Awake()
    {
        gameObject.GetOrAddComponent<InteractiveObject>();
        gameObject.GetOrAddComponent<InteractiveMouseEvents>();
        EventSystem.Connect(gameObject, Events.MouseUpAsButton, OnMouseUpAsButtonEvent);
        // Assigns the same list reference, not a copy, so later edits to ItemDialoguePairs show up
        // in InitialPairs too.
        InitialPairs = ItemDialoguePairs;
    }

    /// <summary>
    /// True when a catch-all dialogue is set or the selected object's name matches a pair; with
    /// nothing selected the ?. yields null, which matches only a pair whose ObjectName is null.
    /// </summary>
    public bool SelectedItemIsValid()
    {
        if (!string.IsNullOrEmpty(AnyItemDialogue))
        {
            return true;
        }
        if (ItemDialoguePairs != null)
        {
            foreach (ObjectEventPair pair in ItemDialoguePairs)
            {
                if(InventoryManager.SelectedObject?.name == pair.ObjectName)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void OnMouseUpAsButtonEvent(EventData obj)
    {
        if (InventoryManager.SelectedObject)
        {
            SetCurrentCharacter();
            // Stored before the pair search, so any dialogue started below can read the selected
            // object's name.
            VariableStorage.SetVariable("$Temp.SelectedObject", new Yarn.Value(InventoryManager.SelectedObject.name));
            foreach (ObjectEventPair pair in ItemDialoguePairs)
            {
                if (InventoryManager.SelectedObject.name == pair.ObjectName)
                {
                    // Only the first pair with a matching name is used; the return ends the
                    // search, and ObjectUsed fires only on a match.
                    EventSystem.DispatchEvent(Game.GameSession, "ObjectUsed", new EventData<InventoryObject>(InventoryManager.SelectedObject));
                    if (!string.IsNullOrEmpty(pair.NodeName))
                    {
                        DialogueManager.Instance.StartDialogue(pair.NodeName);
                    }
                    else if(!string.IsNullOrEmpty(NoItemDialogue))
                    {
                        DialogueManager.Instance.StartDialogue(NoItemDialogue);
                    }
                    return;
                }
            }
            // Writing the fallback into the field makes it persist, and SelectedItemIsValid
            // returns true from then on.
            if (string.IsNullOrEmpty(AnyItemDialogue))
            {
                AnyItemDialogue = "Item_NoEffect";
            }
            DialogueManager.Instance.StartDialogue(AnyItemDialogue);
        }
        else
        {
            if(!string.IsNullOrEmpty(NoItemDialogue))
            {
                SetCurrentCharacter();
                DialogueManager.Instance.StartDialogue(NoItemDialogue);
            }
        }
    }
    private void SetCurrentCharacter()
    {
        CharacterNode charNode = GetComponentInParent<CharacterNode>();
        if (charNode)
        {
            VariableStorage.SetVariable("CurrentCharacter", new Yarn.Value(charNode.CurrentYarnInitials));
        }
    }

}
