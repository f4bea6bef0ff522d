/*
 * Runs an arrow-key quick-time event as a tug of war between the two handles of a progress slider.
 * A "QTEStart" event starts two coroutines: one spawns random arrow patterns and one later pushes
 * the lower handle up. Meanwhile Update drains the upper handle and lets the front queued arrow
 * read input. Each arrow's Passed or Failed event dequeues it and moves the upper handle. The game
 * ends in success when the upper handle reaches 1 and in failure when the handles meet, and both
 * outcomes are reported to analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Analytics;
using static GameSceneDataStructure;

public class LabGameController : MonoBehaviour
{
    private Camera MainCamera;
    /// <summary>
    /// Static, so the count outlives this component and keeps counting attempts across instances.
    /// </summary>
    private static int TimesAttempted = 0;
    private PostProcessVolume PostProcess;
    const string LevelName = "TwilightLabQTE";
    public PostProcessProfile PostProcessProfile;
    public QTEArrow QTEArrowPrefab;
    public MinMaxSlider ProgressSlider;
    public GameObject Reticle;


    /// <summary>
    /// Holds arrows in spawn order; only the front one is checked each frame.
    /// </summary>
    Queue<QTEArrow> ArrowQueue = new Queue<QTEArrow>();

    private bool Running = false;

    private float TimeBetweenPatterns = 1;

    List<System.Action> PatternList = new List<System.Action>();

    private void Awake()
    {
        MainCamera = Camera.main;
        PostProcess = MainCamera.gameObject.GetComponent<PostProcessVolume>();

        EventSystem.Connect(gameObject, "QTEStart", OnQTEStart);
    }

    private void OnQTEStart(EventData obj)
    {
        Running = true;
        StartCoroutine(SpawnPatterns());
        StartCoroutine(TentacleMoving());


        Dictionary<string, object> analyticsData = new Dictionary<string, object>
        {
            { "version", GameGlobals.CurrentVersion },
            { "times_attempted", TimesAttempted }
        };
        Analytics.CustomEvent("Lab_QTE_Start", analyticsData);
        TimesAttempted++;

        elapsedDuration = 0;
        succeededArrows = 0;
        failedArrows = 0;
    }

    private const float DefaultOffset = 25f;
    private const float KeyDistance = 5f;
    private const float IconMoveSpeed = 0.0345f;
    private void Start()
    {
        // Each pattern spawns its arrows and sets the base wait before the next pattern, which
        // SpawnPatterns reads right after the call.
        PatternList.Add(() =>
        {
            this.SpawnKey(GetRandomDir(), DefaultOffset);
            TimeBetweenPatterns = 0.66f;
        });
        PatternList.Add(() =>
        {
            // Integer Random.Range excludes the upper bound, so this chain has 2 to 4 arrows.
            var count = Random.Range(2, 5);
            this.SpawnChain(GetRandomDir(), count);
            TimeBetweenPatterns = 2;
        });
        PatternList.Add(() =>
        {
            var count = Random.Range(2, 3);
            this.SpawnRandomChain(count);
            TimeBetweenPatterns = 2;
        });
        PatternList.Add(() =>
        {
            var count = Random.Range(2, 3);
            this.SpawnLoop(GetRandomDir(), count, Random.Range(0f, 1f) >= .5f);
            TimeBetweenPatterns = 2;
        });
        PatternList.Add(() =>
        {
            this.SpawnLoop(GetRandomDir(), 2, Random.Range(0f, 1f) >= .5f);
            TimeBetweenPatterns = 1.5f;
        });
    }

    private System.Action GetRandomPattern()
    {
        return PatternList[Random.Range(0, PatternList.Count)];
    }
    IEnumerator<WaitForSeconds> SpawnPatterns()
    {
        yield return new WaitForSeconds(.5f);
        while (Running)
        {
            GetRandomPattern()?.Invoke();
            // The wait shrinks as the handles close in; for example, a 2 s pattern waits 1.6 s at
            // a gap of 0.15.
            yield return new WaitForSeconds(TimeBetweenPatterns * GetEscapeScalar());
        }
    }

    float GetEscapeScalar()
    {
        // The scalar is 0.6 plus 0.4 times the handle gap divided by 0.3, capped at 1. A gap of
        // 0.15 gives 0.8, and any gap of 0.3 or more gives 1.
        return 0.6f + 0.4f * Mathf.Clamp01((ProgressSlider.MaxHandleValue - ProgressSlider.MinHandleValue) / 0.3f);
    }

    IEnumerator<WaitForSeconds> TentacleMoving()
    {
        // The lower handle stays put for the first 10 seconds, and if the game has ended by then
        // nothing happens.
        yield return new WaitForSeconds(10);
        if (!Running)
        {
            yield break;
        }
        EventSystem.DispatchEvent(Game.GameSession, "ScreenShake", new ShakeOnEvent.ShakeEvent(.5f, .8f));
        gameObject.DispatchEvent("TentacleMove");
        while (Running)
        {
            // Rises every frame at half the upper handle's drain rate, about 0.017 per second,
            // until the game ends.
            ProgressSlider.MinHandleValue += IconMoveSpeed * 0.5f * Time.deltaTime;
            yield return null;
        }
    }

    private void OnEnable()
    {
        PostProcess.profile = PostProcessProfile;
    }

    void Update()
    {
        if (!Running || SaveGameManager.LoadingGame)
        {
            return;
        }
        // Drains about 0.0345 per second, so the player must keep passing arrows to hold the gap
        // open.
        ProgressSlider.MaxHandleValue -= IconMoveSpeed * Time.deltaTime;
        elapsedDuration += Time.deltaTime;

        if (ArrowQueue.Count > 0)
        {
            var arrow = ArrowQueue.Peek();
            arrow.CheckState();
        }

        // Handles within 0.015 of each other count as caught.
        if (ProgressSlider.MaxHandleValue <= ProgressSlider.MinHandleValue + 0.015f)
            EndQTE(false);
    }

    private void OnDisable()
    {
        PostProcess.profile = null;
    }

    QTEArrow.Direction GetRandomDir()
    {
        return (QTEArrow.Direction)Random.Range(0, 4);
    }
    void SpawnKey(QTEArrow.Direction dir, float positionOffset = DefaultOffset)
    {
        if (!Running)
            return;
        var arrow = Instantiate(QTEArrowPrefab.gameObject, transform).GetComponent<QTEArrow>();
        // Starts on the reticle with z 10 below this object's, then is pushed back along its own
        // right axis by positionOffset so it travels into the reticle.
        arrow.transform.position = new Vector3(Reticle.transform.position.x, Reticle.transform.position.y, transform.position.z - 10);
        arrow.KeyDirection = dir;
        // Speed grows with progress: at an upper handle of 0.5 the arrow gains 12.5.
        arrow.MoveSpeed += DefaultOffset * ProgressSlider.MaxHandleValue;
        arrow.transform.position += -arrow.transform.right * positionOffset;
        arrow.gameObject.Connect("Passed", OnKeySuccess);
        arrow.gameObject.Connect("Failed", OnKeyFailure);
        ArrowQueue.Enqueue(arrow);
    }

    private void OnKeySuccess(EventData data)
    {
        ProgressSlider.MaxHandleValue += 0.06f;
        // Removes the front arrow, which is the one Update feeds input to.
        ArrowQueue.Dequeue();
        succeededArrows++;
        // Reaching 1 ends the game, but KeyPassed is still dispatched afterwards.
        if (ProgressSlider.MaxHandleValue >= 1)
            EndQTE(true);
        gameObject.DispatchEvent("KeyPassed");
    }

    private void OnKeyFailure(EventData data)
    {
        ProgressSlider.MaxHandleValue -= 0.04f;
        ArrowQueue.Dequeue();
        failedArrows++;
        gameObject.DispatchEvent("KeyFailed");
    }

    float elapsedDuration = 0;
    int succeededArrows = 0;
    int failedArrows = 0;

    void EndQTE(bool success)
    {
        Dictionary<string, object> analyticsData = new Dictionary<string, object>
        {
            { "version", GameGlobals.CurrentVersion },
            { "time_elapsed", elapsedDuration },
            { "arrows_passed", succeededArrows },
            { "arrows_failed", failedArrows },
            { "times_attempted", TimesAttempted }
        };
        // Clearing Running ends both coroutine loops at their next check and makes further
        // SpawnKey calls do nothing.
        Running = false;
        while (ArrowQueue.Count > 0)
        {
            var arrow = ArrowQueue.Dequeue();
            arrow.DestroyButton();
        }
        if (success)
        {
            gameObject.DispatchEvent("QTESuccess");
            Analytics.CustomEvent("Lab_QTE_Success", analyticsData);
        }
        else
        {
            // Pins the upper handle at the catch threshold.
            ProgressSlider.MaxHandleValue = ProgressSlider.MinHandleValue + 0.015f;
            gameObject.DispatchEvent("QTEFailure");
            Analytics.CustomEvent("Lab_QTE_Fail", analyticsData);
        }
        gameObject.DispatchEvent("QTEFinished");
    }

    void SpawnChain(QTEArrow.Direction dir, int count = 3)
    {
        for (int i = 0; i < count; i++)
        {
            // Spawns arrows in the same direction, spaced 5 apart at offsets 25, 30 and 35.
            SpawnKey(dir, DefaultOffset + KeyDistance * i);
        }
    }
    void SpawnRandomChain(int count = 3)
    {
        for (int i = 0; i < count; i++)
        {
            SpawnKey(GetRandomDir(), DefaultOffset + KeyDistance * 1.5f * i);
        }
    }
    void SpawnLoop(QTEArrow.Direction startDir, int count = 3, bool reverse = false)
    {
        for (int i = 0; i < count; i++)
        {
            SpawnKey(startDir, DefaultOffset + KeyDistance * 1.5f * i);
            // Steps through the Direction order with wrap-around. Going forward from Right gives
            // Up next, and going in reverse from Up gives Right.
            int dirNum = (int)startDir + (reverse ? -1 : 1);
            if (dirNum == 4)
            {
                dirNum = 0;
            }
            else if (dirNum == -1)
            {
                dirNum = 3;
            }
            startDir = (QTEArrow.Direction)dirNum;
        }
    }
}
