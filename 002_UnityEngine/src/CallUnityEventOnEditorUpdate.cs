/*
 * Component flagged to run in edit mode; its body declares no members.
 */
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class CallUnityEventOnEditorUpdate : MonoBehaviour
{

}
