using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ActionSystem;

/// <summary>
/// A ICharacter implementation that supports fading between interchangeable poses in a seamless manner.
/// </summary>
public class PoseClassCharacter : MonoBehaviour, ICharacter
{
    /// <summary>
    /// The OptionFadeFragment used to fade between possible poses.
    /// </summary>
    private OptionFadeFragment _opFrag;

    /// <summary>
    /// The animation curve when a pose is fading in.
    /// This value is passed to the OptionFadeFragment.
    /// </summary>
    public AnimationCurve FadeInCurve = AnimationCurve.Linear(0, 0, 1, 1);
    
    /// <summary>
    /// The animation curve when a pose is fading out.
    /// This value is passed to the OptionFadeFragment.
    /// </summary>
    public AnimationCurve FadeOutCurve = AnimationCurve.Linear(0, 0, 1, 1);

    /// <summary>
    /// The duration the fade happens in.
    /// This value is passed to the OptionFadeFragment.
    /// </summary>
    public float Duration = 0.5f;
    
    /// <summary>
    /// The global visibility of all of the sprites in the characters.
    /// Mostly used for fading in a character from no sprite at all.
    /// </summary>
    [Range(0, 1)]
    public float Visibility = 1;
    
    /// <summary>
    /// The parent transform that all poses exist under.
    /// This allows us to flip all poses by flipping this parent.
    /// Creator note: This parent transform could be better by mirroring all transforms when flipping to avoid having
    ///                 to use this frankly quite useless parent transform object.
    /// </summary>
    public Transform LocalOffset;

    /// <summary>
    /// The list of pose classes that the character contan use. Ex: poses of different clothing types. 
    /// </summary>
    public List<PoseClass> PoseClasses = new List<PoseClass>();

    /// <summary>
    /// The update function which handles fading between poses of the same class.
    /// </summary>
    private void Update() {
        // Update the global visibility of all poses first.
        foreach (var pc in PoseClasses) pc.GlobalVisibility = Visibility;
        
        // After global visibility is updated, update the local visibility of all poses.
        _opFrag.Update(Time.deltaTime);
        // Global visibility is set first; each class then gets its own fade alpha from the
        // fragment, keyed by the class name.
        foreach (var pc in PoseClasses) pc.LocalVisibility = _opFrag.AlphaOf(pc.name);
    }

    /// <summary>
    /// Getter and setter for whether the entire character is flipped or not.
    /// </summary>
    public bool FlipX
    {
        // A negative x scale on the shared parent means flipped.
        get => LocalOffset.localScale.x < 0;
        set
        {
            var localScale = LocalOffset.localScale;
            // Keeps the magnitude of the scale and only changes its sign, so repeated sets never
            // shrink or grow the character.
            localScale.x = Mathf.Abs(localScale.x) * (value ? -1 : 1);
            LocalOffset.localScale = localScale;
        }
    }

    /// <summary>
    /// Getter and setter for the color of all sprites in the character. This sets the color to all poses, leading to
    ///     a visually coherent color.
    /// </summary>
    public Color Color
    {
        // Reads the first class only, and throws if PoseClasses is empty; the setter keeps every
        // class at the same color.
        get => PoseClasses.First().Color;
        set
        {
            foreach (var pose in PoseClasses) pose.Color = value;
        }
    }

    /// <summary>
    /// Whether or not a pose exists in the accessible sprites.
    /// </summary>
    private bool ValidPose(string pose) => PoseClasses.Any(x => x.Poses.Select(y => y.name).Contains(pose));

    /// <summary>
    /// Gets the pose class of a pose.
    /// </summary>
    private PoseClass PoseClassOf(string pose) =>
        PoseClasses.FirstOrDefault(x => x.Poses.Select(y => y.name).Contains(pose));

    /// <summary>
    /// Getter and setter for the pose of the character. In editor this is a dropdown. This setter fades, based on
    ///     the OptionFadeFragment, between poses.
    /// </summary>
    public string Pose
    {
        // Getter:
        // Returns the current pose if a pose is set on this character.
        get => PoseClasses.FirstOrDefault(x => x.name == _opFrag.TargetOption)?.Pose;
        
        // Setter:
        // Sets the pose if the pose exists. If not, then it sets nothing at all. If the pose is already set, then it 
        //      fades from the same pose to it.
        set
        {
            // Unknown pose names are ignored, leaving the current pose and fade untouched.
            if (!ValidPose(value))
            {
                Debug.LogWarning("No pose found of name '" + value + "'");
                return;
            }

            var poseClass = PoseClassOf(value);
            // Same class: the running fade is completed at once and only the pose inside that
            // class changes. Different class: the fragment cross-fades from the old class to the
            // new one.
            if (_opFrag.Option == poseClass.name)
                _opFrag.InstantFinish();
            else
                _opFrag.Option = poseClass.name;
            poseClass.Pose = value;
        }
    }
    
    /// <summary>
    /// Returns an action to fade the character visual representation.
    /// </summary>
    /// <param name="alphaTarget"> The target alpha value of the fade.</param>
    /// <param name="fadeDuration"> The duration of the fade.</param>
    /// <param name="fadeCurve"> The curve of the Action object object. </param>
    public ActionGroup GetFade(float alphaTarget, float fadeDuration, Curve fadeCurve)
    {
        var group = new ActionGroup();
        // Tweens Visibility, which Update pushes to every pose class on each frame.
        Action.Property(group,
            new Property<float>(() => Visibility, v => Visibility = v),
            alphaTarget, fadeDuration, fadeCurve);

        return group;
    }

    /// <summary>
    /// ICharacter interface alpha getter, same thing as visibility.
    /// </summary>
    public float Alpha
    {
        get => Visibility;
        set => Visibility = value;
    }

    /// <summary>
    /// Returns an Action to change the color of the character.
    /// </summary>
    /// <param name="target"> The target color of the group.</param>
    /// <param name="duration"> The duration of the fade. </param>
    /// <param name="curve"> An optional curve that you can give the Action run. </param>
    public ActionGroup GetColorShift(Color target, float duration, Curve curve)
    {
        var group = new ActionGroup();
        // Goes through the Color property, so each step recolors all pose classes together.
        Action.Property(group,
            new Property<Color>(() => Color, c => Color = c),
            target, duration, curve);

        return group;
    }

    /// <summary>
    /// On awake, we set up the OptionFadeFragment we use for changing poses.
    /// </summary>
    private void Awake() => 
        _opFrag = new OptionFadeFragment(options: PoseClasses.Select(x => x.name),
            fadeInDuration: Duration, fadeOutDuration: Duration, fadeInCurve: FadeInCurve, fadeOutCurve: FadeOutCurve);
}
