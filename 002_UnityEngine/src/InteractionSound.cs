/*
 * Plays sound cues while the cursor is over this object. OnMouseEnter starts one MouseSound
 * coroutine. OnMouseExit clears MouseOver so that coroutine ends and resets CurrentRoutine, and
 * OnDisable resets it as well.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class InteractionSound : MonoBehaviour
{
    public List<SoundCue> SoundsToPlay = new List<SoundCue>();
    public bool OnlyIfMouseDown = true;
    public bool OnlyOnMouseMove = true;

    AudioSource CurrentSound;

    bool MouseOver = false;

    IEnumerator CurrentRoutine;

    private void OnMouseEnter()
    {
        MouseOver = true;
        // Re-entering while the coroutine is still running reuses it, so only one routine requests
        // sounds at a time.
        if (CurrentRoutine == null)
        {
            CurrentRoutine = MouseSound();
            StartCoroutine(CurrentRoutine);
        }
    }

    private void OnMouseExit()
    {
        MouseOver = false;
    }

    private void OnDisable()
    {
        // Deactivating stops the sound routine before it clears itself, so the next OnMouseEnter
        // must be able to start a new one.
        CurrentRoutine = null;
    }

    IEnumerator MouseSound()
    {
        // The start position is taken once per hover. After the cursor moves more than 0.1 units
        // from it, the move condition stays true until exit, even if the mouse stops.
        Vector3 initialMousePos = Input.mousePosition;
        while (MouseOver)
        {
            while (MouseOver && (!OnlyIfMouseDown || Input.GetMouseButton(0)) && (!OnlyOnMouseMove || Vector3.Distance(initialMousePos, Input.mousePosition) > 0.1f))
            {
                // A new effect is requested only after the previous one has stopped playing.
                if (CurrentSound == null || !CurrentSound.isPlaying)
                    CurrentSound = SoundManager.Instance.PlayEffect(SoundsToPlay.ToArray());
                yield return null;
            }
            yield return null;
        }
        CurrentRoutine = null;
        yield break;
    }
}
