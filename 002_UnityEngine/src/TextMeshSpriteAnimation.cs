using UnityEngine;
using TMPro;

/// <summary>
/// Sprite Animator component using TMP_SpriteAnimator.
/// Cycles the sprite of one character through a range of frames.
/// </summary>
public class TextMeshSpriteAnimation : TMP_SpriteAnimator
{
    public TMP_SpriteAsset AnimatedAsset;
    public int CharacterIndex;
    public int StartFrame;
    public int EndFrame;

    public int FrameRate;
    private int CurrentFrame;
    private TMP_Text TextComp;
    void Start()
    {
        TextComp = GetComponent<TMP_Text>();
        CurrentFrame = StartFrame;
    }
    float TimePassed;
    void Update()
    {
        TimePassed += Time.deltaTime;

        // At 10 frames per second a frame advances every 0.1 s; a FrameRate of zero makes this
        // threshold infinite, so the sprite never changes.
        if(TimePassed >= 1.0f / FrameRate)
        {
            CurrentFrame++;
            if (CurrentFrame >= EndFrame)
            {
                CurrentFrame = StartFrame;
            }

            // Set after the mesh update, which rebuilds the character info from the text.
            TextComp.ForceMeshUpdate();
            TextComp.textInfo.characterInfo[CharacterIndex].spriteIndex = CurrentFrame;

            TimePassed = 0;
        }
    }
}
