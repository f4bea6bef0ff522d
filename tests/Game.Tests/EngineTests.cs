using System.Collections;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class EngineTests
{
    public EngineTests()
    {
        Host.Reset();
    }

    [Fact]
    public void J43_PrefabChildInstantiatesOnFirstUpdateAndRebuildsAfterDeferredDestroy()
    {
        GameObject prefab = Host.CreatePrefab("Lamp");
        var holder = new GameObject("Holder") { layer = 5 };
        var child = holder.AddComponent<PrefabChild>();
        child.ChildPrefab = prefab;

        Host.Frame();
        GameObject first = child.PrefabInstance;
        Assert.Equal("Lamp", first.name);
        Assert.Equal(holder.transform, first.transform.parent);
        Assert.Equal(5, first.layer);

        Object.Destroy(first);
        Assert.True(first);
        Host.Frame();
        Assert.True(first == null);
        Host.Frame();
        Assert.NotNull(child.PrefabInstance);
        Assert.NotSame(first, child.PrefabInstance);
    }

    [Fact]
    public void ProjectileManagerAdvancesLaunchedProjectilesEachFrameUntilTheyEnd()
    {
        new GameObject("Projectiles").AddComponent<ProjectileManager>();
        var progress = new List<float>();
        bool ended = false;
        ProjectileManager.Launch(new Projectile(0.5f, 60f, progress.Add, () => ended = true));

        Host.RunFor(0.25f);
        Assert.False(ended);
        Assert.InRange(progress[^1], 0.45f, 0.55f);

        Host.RunFor(0.3f);
        Assert.True(ended);
    }

    class Waiter : MonoBehaviour
    {
        public bool Done;

        public IEnumerator Wait(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Done = true;
        }
    }

    [Fact]
    public void WaitForSecondsCountsScaledTimeOverFrames()
    {
        var waiter = new GameObject("w").AddComponent<Waiter>();
        waiter.StartCoroutine(waiter.Wait(0.5f));

        Host.RunFor(0.4f);
        Time.timeScale = 0;
        Host.RunFor(1f);
        Assert.False(waiter.Done);

        Time.timeScale = 1;
        Host.RunFor(0.2f);
        Assert.True(waiter.Done);
    }

    [Fact]
    public void VariableStorageRoundTripsThroughJsonUtility()
    {
        var storage = new VariableStorage();
        storage.SetValue("Name", new Yarn.Value("Ann"));
        storage.SetValue("Score", new Yarn.Value(3));

        var copy = JsonUtility.FromJson<VariableStorage>(JsonUtility.ToJson(storage));

        Assert.Equal("Ann", copy.GetValue("Name").AsString);
        Assert.Equal(3f, copy.GetValue("Score").AsNumber);
        Assert.Equal(0, copy.SerializedVariableCount);
    }

    [Fact]
    public void InstantiatePointsReferencesInsideTheCopyAtTheCopies()
    {
        var prefab = Host.CreatePrefab("Holder");
        var child = prefab.AddComponent<PrefabChild>();
        child.PrefabInstance = new GameObject("Inner");
        child.PrefabInstance.transform.parent = prefab.transform;
        child.ChildPrefab = Host.CreatePrefab("Outside");

        PrefabChild copy = Object.Instantiate(child);

        Assert.Equal("Holder(Clone)", copy.name);
        Assert.Equal(copy.transform, copy.PrefabInstance.transform.parent);
        Assert.Same(child.ChildPrefab, copy.ChildPrefab);
    }

    [Fact]
    public void LoadSceneReplacesSceneObjectsButKeepsDontDestroyOnLoad()
    {
        Host.RegisterScene("A", () => new GameObject("InA"));
        Host.RegisterScene("B", () => new GameObject("InB"));
        Host.Start("A");
        var kept = new GameObject("Kept");
        Object.DontDestroyOnLoad(kept);

        SceneManager.LoadScene("B");

        Assert.Null(GameObject.Find("InA"));
        Assert.Equal("B", GameObject.Find("InB").scene.name);
        Assert.True(kept);
    }
}
