/*
 * Fills the credits with three sections of names and then scrolls the whole block upward. Awake
 * creates a text entry for each name, rebuilds the layout so the height is known, and places the
 * block just below its anchor by that height. Update then moves the block up until it reaches
 * TargetAnchoredPos and dispatches "EndCredits" once it arrives.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreditsScript : MonoBehaviour
{
    public TMPro.TMP_Text NamePrefab;

    public Transform ScholarsParent;
    public Transform PhilosophersParent;
    public Transform NotablePatronsParent;

    /// <summary>
    /// Scroll speed in anchored units per second.
    /// </summary>
    public float MoveSpeed = 5f;
    public float TargetAnchoredPos = 400f;

    public List<string> Scholars = new List<string>();
    public List<string> Philosophers = new List<string>();
    public List<string> NotablePatrons = new List<string>();

    RectTransform MyRect;

    private void Awake()
    {
        MyRect = (RectTransform)transform;
        AddNames();
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
        Vector2 startPos = MyRect.anchoredPosition;
        // Starts one full height below the anchor. Example: a 1200-unit block starts at y = -1200;
        // at speed 5 it reaches the 400 target after (1200 + 400) / 5 = 320 seconds.
        startPos.y = -MyRect.rect.height;
        MyRect.anchoredPosition = startPos;
    }

    void AddNames() {
        AddNamesToParent(Scholars, (RectTransform)ScholarsParent.transform);
        AddNamesToParent(Philosophers, (RectTransform)PhilosophersParent.transform);
        AddNamesToParent(NotablePatrons, (RectTransform)NotablePatronsParent.transform);
    }

    void AddNamesToParent(List<string> list, RectTransform parent) {
        // An empty list leaves its section as it is and adds nothing.
        if (list.Count == 0) {
            return;
        }
        parent.gameObject.SetActive(true);
        foreach (string listing in list) {
            TMPro.TMP_Text newListing = Instantiate(NamePrefab.gameObject, parent).GetComponent<TMPro.TMP_Text>();
            // Each copy is activated, so the prefab itself can stay hidden.
            newListing.gameObject.SetActive(true);
            newListing.text = listing;
        }
        // Each section is rebuilt first, so the rebuild of the whole block in Awake measures the
        // final section heights.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(parent);
    }

    void Update()
    {
        // Once the position is clamped to the target, this test fails, so "EndCredits" is
        // dispatched only once.
        if (MyRect.anchoredPosition.y < TargetAnchoredPos)
        {
            MyRect.anchoredPosition += new Vector2(0f, MoveSpeed * Time.deltaTime);

            if (MyRect.anchoredPosition.y >= TargetAnchoredPos) {

                MyRect.anchoredPosition = new Vector2(MyRect.anchoredPosition.x, TargetAnchoredPos);

                EventSystem.DispatchEvent(gameObject, "EndCredits");

            }
        }
    }
}
