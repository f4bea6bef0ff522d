using UnityEngine; 
using UnityEngine.EventSystems; 
using static ActionSystem.Action;

/// <summary>
/// This OnEvent component can spawn a sound prefab with the supplied sound data.
/// All spawned AudioSources will also follow the volume settings of the sound type supplied.
/// </summary>
public class SpawnSoundOnEvent : OnEvent
{
    public AudioSettings.SoundType SoundType;
    public AudioClip SoundClip;
    public GameObject SoundBasePrefab;
    public bool Loop;

    [Range(0, 256)]
    public int Priority = 128;
    [Range(0, 1)]
    public float Volume = 1f;
    [Range(-3, 3)]
    public float Pitch = 1f;
    [Range(0, 3)]
    public float PitchVariation;

    public bool DestroySoundOnFinish = true;

    public override void OnEventFunc(EventData data)
    {
        GameObject newSoundObj;

        if (!SoundBasePrefab)
        {
            // With no prefab a bare object is made, and the AudioSource is added below.
            newSoundObj = new GameObject("Spawned Sound (Clone)");
        }
        else
        {
            newSoundObj = Instantiate(SoundBasePrefab);
        }

        newSoundObj.transform.position = transform.position;

        //Now apply the AudioSource settings.
        AudioSource audioSrc = newSoundObj.GetOrAddComponent<AudioSource>();
        audioSrc.clip = SoundClip;
        audioSrc.loop = Loop;
        audioSrc.priority = Priority;
        // Scaled by the sound type's volume: Volume 0.5 with a type volume of 0.8 plays at 0.4.
        audioSrc.volume = Volume * AudioSettings.GetVolumeFromSoundType(SoundType);
        // Pitch 1 with a variation of 0.2 plays anywhere from 0.8 to 1.2.
        audioSrc.pitch = Pitch + PitchVariation * Random.Range(-1f, 1f);
        audioSrc.Play();

        if (DestroySoundOnFinish)
        {
            // The wait is one clip length, with no adjustment for pitch, so a looping sound is
            // removed after one pass.
            var sequence = Sequence(newSoundObj.GetActions(), false);

            sequence.Delay(SoundClip.length);
            sequence.Call(Destroy, newSoundObj);
        }
    }
}
