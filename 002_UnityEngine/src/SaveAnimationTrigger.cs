/*
 * Remembers the last animator trigger, whether it came from SetTrigger or from a "PoseChanged"
 * event string, and keeps it in the behaviour's serialized data. After that data is deserialized,
 * the trigger is fired again so the animator returns to the saved pose.
 */
using UnityEngine;

public class SaveAnimationTrigger : SerializedBehaviour<SaveAnimationTrigger>
{

    /// <summary>
    /// Serialized but hidden, so it is saved and loaded with the behaviour while staying out of the
    /// Inspector.
    /// </summary>
    [SerializeField, HideInInspector]
    private string LastTrigger;

    public bool SaveLastTrigger = true;

    Animator Anim;
    #region Unity Methods 

    protected override void Awake()
    {
        base.Awake();
        Anim = GetComponent<Animator>();

        EventSystem.Connect(gameObject, "PoseChanged", OnPoseChanged);
    }

    private void OnPoseChanged(EventData obj)
    {
        LastTrigger = (string)(obj as StringEvent);
    }

    #endregion

    #region Methods 

    public override void Deserialize(SerializationPair data)
    {
        base.Deserialize(data);

        // A null or empty trigger, for example after ClearLastTrigger, fires nothing.
        if (SaveLastTrigger && !string.IsNullOrEmpty(LastTrigger))
            SetTrigger(LastTrigger);
    }

    public void ClearLastTrigger()
    {
        LastTrigger = null;
    }

    public void SetTrigger(string trigger)
    {
        Anim.SetTrigger(trigger);
        LastTrigger = trigger;
    }

    #endregion
}
