/*
 * Turns the first touch into swipe flags that other scripts can read each frame. A touch that
 * begins records its start position and sets tap. While the drag continues, the offset from that
 * start is measured each frame. Once the offset passes 100 pixels, its larger axis picks one
 * direction flag and the drag state is reset.
 */
using UnityEngine;

public class Swipe : MonoBehaviour
{
    public bool tap;
    public bool sleft;
    public bool sright;
    public bool sup;
    public bool sdown;
    private bool Dragging;

    public Vector2 Start_Touch, SwipeDelta;
    void Update()
    {
        // The direction flags are cleared at the start of every frame, so each swipe flag stays
        // true for only one frame.
        sleft = sright = sup = sdown = false;

        if (Input.touches.Length > 0)
        {
            if (Input.touches[0].phase==TouchPhase.Began)
            {

                tap = true;
                Dragging = true;

                Start_Touch = Input.touches[0].position;
            }
            else if(Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
            {
                Dragging = false;
                Reset();
            }
        }

        SwipeDelta = Vector2.zero;
        if ( Dragging && Input.touches.Length > 0)
        {
            SwipeDelta = Input.touches[0].position - Start_Touch;
        }

        if(SwipeDelta.magnitude > 100)
        {
            float x = SwipeDelta.x;
            float y = SwipeDelta.y;
            // For a delta of (-150, 40), |x| is larger and x is negative, so sleft is set.
            if(Mathf.Abs(x)> Mathf.Abs(y))
            {
                if(x < 0)
                {
                    sleft = true;
                }
                else
                {
                    sright = true;
                }
            }
            else
            {
                if (y < 0)
                {
                    sdown = true;
                }
                else
                {
                    sup = true;
                }
            }

            // Clearing Dragging here means the rest of the same touch produces no further swipe
            // until a new touch begins.
            Reset();
        }
    }
    private void Reset()
    {
        Dragging = false;
        Start_Touch = SwipeDelta = Vector2.zero;
    }
}
