/*
 * Offers write-only properties and methods as UnityEvent targets: toggling sprites and 2D
 * colliders under this object, flipping its active state, playing a sound cue, and clearing pose
 * nodes.
 */
using UnityEngine;

public class UnityEventUtility : MonoBehaviour
{

    public bool SetSpriteEnabledRecursive
    {
        set
        {
            gameObject.SetComponentsEnabledRecursive<SpriteRenderer>(value);
        }
    }

    public bool SetCollider2DEnabledRecursive
    {
        set
        {
            gameObject.SetComponentsEnabledRecursive<Collider2D>(value);
        }
    }

    public bool SetSpriteAndCollider2DEnabledRecursive
    {
        set
        {
            SetSpriteEnabledRecursive = value;
            SetCollider2DEnabledRecursive = value;
        }
    }

    public void ToggleObjectActive()
	{
        gameObject.SetActive(!gameObject.activeSelf);
	}

    public void PlaySoundCue(SoundCue cue)
	{
		// Unity's bool conversion skips a null or destroyed cue.
		if(cue)
		{
            cue.Play();
		}
	}

    public void ClearNode(string nodeName)
    {
        PoseManager.ClearNode(nodeName, settingsChange: false);
    }

    public void ClearCharacter(string yarnInitials)
	{
        // Nothing happens when no node holds the character.
        var node = PoseManager.GetNodeWithCharacter(yarnInitials);
        if(node != null)
		{
            node.ClearNode();
		}
	}
}
