/*
 * Swaps the machine sprite through a list of damage states as the controller's upper progress
 * handle climbs, shaking the screen and dispatching "MachineBreak" at each step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Analytics;
using static GameSceneDataStructure;

[RequireComponent(typeof(LabGameController))]
public class LabGameSpriteStates : MonoBehaviour
{
    [System.Serializable]
    public struct StateInfo
    {
        public float StateTriggeredVal;
        public Sprite MachineSprite;
    }

    public List<StateInfo> States = new List<StateInfo>();
    public SpriteRenderer MachineSprite;
    private int Index = 0;

    private LabGameController Controller;
    private void Awake()
    {
        Controller = GetComponent<LabGameController>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only the next state is tested, so at most one state advances per frame and thresholds
        // need ascending order. Index never goes back, so each state fires once. For example,
        // thresholds of 0.3 and 0.6 with the handle at 0.65 fire on two successive frames.
        if (Index < States.Count)
        {
            var state = States[Index];
            if (Controller.ProgressSlider.MaxHandleValue >= state.StateTriggeredVal)
            {
                MachineSprite.sprite = state.MachineSprite;
                Game.GameSession.DispatchEvent("ScreenShake", new ShakeOnEvent.ShakeEvent(0.33f, 0.5f, "both"));
                gameObject.DispatchEvent("MachineBreak");

                Index++;
            }
        }
    }
}
