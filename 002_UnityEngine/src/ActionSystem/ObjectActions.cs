using ActionSystem;
using UnityEngine;

/// <summary>
/// Added to an object on demand: holds and ticks the object's own action group (GetActions), so
/// its actions stop with the object, and hosts coroutines run on the object's behalf.
/// </summary>
public class ObjectActions : MonoBehaviour
{
    public ActionGroup Actions { get; } = new ActionGroup(false);

    private void Update()
    {
        Actions.Update(Time.deltaTime);
    }
}
