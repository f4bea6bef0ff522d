using System.Collections.Generic;
using ActionSystem;
using UnityEngine;

//A single QTE arrow that will fly towards the player in a direct line. If the arrow is not hit, it will be destroyed upon touching the back line
public class QTEArrow : MonoBehaviour
{
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }

    Direction _KeyDirection = Direction.Right;
    public Direction KeyDirection { get => _KeyDirection; set { _KeyDirection = value; SetDirection(_KeyDirection); } }

    public float MoveSpeed = 10;

    //The list of directions valid for this Direction
    List<InputCodes> ValidInput = new List<InputCodes>();

    //All arrow input. Used to check if an invalid input is pressed
    List<InputCodes> AllInput = new List<InputCodes>() {
        KeyCode.UpArrow, KeyCode.W,
        KeyCode.DownArrow, KeyCode.S,
        KeyCode.LeftArrow, KeyCode.A,
        KeyCode.RightArrow, KeyCode.D
    };

    //The sprite of the arrow. Used to change sprite colors
    public SpriteRenderer ColoredSprite;
    public Color ReadyColor = Color.blue;

    //Are we colliding with the back of the arrow? Used to prevent a double hit
    public bool Colliding { get; private set; }

    public enum ArrowState { Waiting, Passed, Failed }
    ArrowState State = ArrowState.Waiting;

    void SetDirection(Direction dir)
    {
        switch (dir)
        {
            case Direction.Up:
                transform.localEulerAngles = new Vector3(0, 0, 90);
                ValidInput = new List<InputCodes>() { KeyCode.UpArrow, KeyCode.W };
                return;
            case Direction.Down:
                transform.localEulerAngles = new Vector3(0, 0, -90);
                ValidInput = new List<InputCodes>() { KeyCode.DownArrow, KeyCode.S };
                return;
            case Direction.Left:
                transform.localEulerAngles = new Vector3(0, 0, 180);
                ValidInput = new List<InputCodes>() { KeyCode.LeftArrow, KeyCode.A };
                return;
            case Direction.Right:
                transform.localEulerAngles = new Vector3(0, 0, 0);
                ValidInput = new List<InputCodes>() { KeyCode.RightArrow, KeyCode.D };
                return;
            default:
                return;
        }
    }

    void Awake()
    {
        SetDirection(KeyDirection);
    }

    void Update()
    {
        transform.position += transform.right * MoveSpeed * Time.smoothDeltaTime;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        ColoredSprite.color = ReadyColor;
        Colliding = true;
    }

    /// <summary>
    /// Offscreen arrows ignore input so a keypress meant for a visible arrow does not fail them.
    /// </summary>
    public void CheckState()
    {
        if (!ColoredSprite.isVisible)
        {
            return;
        }

        // Any arrow key outside the hit zone, or a wrong key inside it, fails this arrow.
        if (Colliding && InputManager.IsInputTriggered(ValidInput))
        {
            Pass();
        }
        else if (InputManager.IsInputTriggered(AllInput))
        {
            Fail();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        Colliding = false;
        // Leaving the zone without a pass fails it; an arrow already failed by a key is ignored by
        // Fail.
        if (State != ArrowState.Passed)
            Fail();
    }

    void Pass()
    {
        if (State == ArrowState.Passed)
        {
            return;
        }
        State = ArrowState.Passed;
        gameObject.DispatchEvent("Passed");
        gameObject.Destroy();
    }

    void Fail()
    {
        if (State == ArrowState.Failed)
        {
            return;
        }
        ColoredSprite.color = Color.black;

        Game.GameSession.DispatchEvent("ScreenShake", new ShakeOnEvent.ShakeEvent(0.33f, 0.5f, "both"));
        gameObject.DispatchEvent("Failed");
        DestroyButton();
    }

    public void DestroyButton()
    {
        // Setting Failed first stops Fail from dispatching again while the fade-out runs.
        State = ArrowState.Failed;
        ColoredSprite.color = Color.black;
        var sequence = this.GetActions().Sequence(false);
        sequence.Property(ColoredSprite.GetProperty(o => o.color), Color.clear, 0.33f);
        sequence.Call(Destroy, gameObject);
    }
}
