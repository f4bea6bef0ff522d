/*
 * Runs timed callbacks from the ProjectileManager instance last set in Awake. Launch registers a
 * Projectile under a fresh id, together with its own elapsed-time state. Each Update adds the
 * frame time, calls Updater with progress at most Frequency times per second, and once Duration
 * has passed calls End and drops both entries. Finish and FinishAll end projectiles early through
 * the same cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Used to handle animations and other projectiles
public class Projectile
{
    public readonly float Duration;
    public readonly float Frequency;
    public readonly Action<float> Updater;
    public readonly Action End;

    public Projectile(float duration = 1f, float frequency = 60f, Action<float> updater = null, Action end = null)
    {
        Duration = duration;
        Frequency = frequency;
        Updater = updater;
        End = end;
    }
}

public class ProjectileManager : MonoBehaviour
{
    private static ProjectileManager Instance;

    /// <summary>
    /// Ids start at 1, so the 0 that Launch returns when no manager exists never names a real
    /// projectile.
    /// </summary>
    private int CurrId = 1;

    private Dictionary<int, Projectile> ActiveProjectiles = new Dictionary<int, Projectile>();

    private Dictionary<int, ProjectileState> ProjectileProgresses = new Dictionary<int, ProjectileState>();

    private class ProjectileState
    {
        public float TimeSinceStart = 0f;
        public float TimeSinceLastAnimate = 0f;
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Expects the id to be present. Update, Finish and FinishAll each check before calling,
    /// because a missing key would throw here.
    /// </summary>
    void FinishAndClearProjectile(int id)
    {
        Projectile pr = ActiveProjectiles[id];
        pr.End?.Invoke();
        ActiveProjectiles.Remove(id);
        ProjectileProgresses.Remove(id);
    }

    private void Update()
    {
        float delta = Time.deltaTime;
        // Loops over a copy of the keys, because Updater or End callbacks may launch or finish
        // projectiles while the loop runs.
        foreach (int id in ActiveProjectiles.Keys.ToList())
        {
            // A callback earlier in this loop may have finished this one already.
            if (!ActiveProjectiles.TryGetValue(id, out Projectile pr))
                continue;
            ProjectileState prState = ProjectileProgresses[id];
            prState.TimeSinceLastAnimate += delta;
            prState.TimeSinceStart += delta;

            // Completion is checked first, so the frame that reaches Duration calls End instead of
            // Updater, and Updater never receives a progress of 1 or more.
            if (prState.TimeSinceStart >= pr.Duration)
                FinishAndClearProjectile(id);
            else if (prState.TimeSinceLastAnimate >= (1f / pr.Frequency))
            {
                // Example: Frequency 60 gives a 1/60 s interval, and with Duration 2 and 1.5 s
                // elapsed, Updater receives 0.75. Resetting to zero drops any overshoot past the
                // interval.
                pr.Updater?.Invoke(prState.TimeSinceStart / pr.Duration);
                prState.TimeSinceLastAnimate = 0f;
            }
        }
    }

    public static int Launch(Projectile pr)
    {
        if (Instance != null)
        {
            int id = Instance.CurrId++;
            Instance.ActiveProjectiles.Add(id, pr);
            Instance.ProjectileProgresses.Add(id, new ProjectileState());
            return id;
        }
        else
        {
            Debug.LogWarning("Attempted to launch project without ProjectileManager attached as component.");
            return 0;
        }
    }

    public static void Finish(int id)
    {
        if (Instance == null)
        {
            Debug.LogWarning("Attempted to finish projectile without ProjectileManager attached as component.");
            return;
        }
        if (!Instance.ActiveProjectiles.ContainsKey(id))
        {
            Debug.LogWarningFormat("Can't finish projectile of unfound id {0}.", id);
            return;
        }

        Instance.FinishAndClearProjectile(id);
    }

    public static void FinishAll()
    {
        if (Instance == null)
        {
            Debug.LogWarning("Attempted to finish projectile without ProjectileManager attached as component.");
            return;
        }

        // Keys are copied and rechecked because one End callback may already have finished other
        // projectiles.
        foreach (int id in Instance.ActiveProjectiles.Keys.ToList())
            if (Instance.ActiveProjectiles.ContainsKey(id))
                Instance.FinishAndClearProjectile(id);
    }
}
