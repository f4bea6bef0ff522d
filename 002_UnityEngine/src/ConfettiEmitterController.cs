using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Confetti bursts: Count copies of Piece thrown from a point, falling for Lifetime seconds.
/// </summary>
public class ConfettiEmitterController : MonoBehaviour
{
    private static ConfettiEmitterController Instance;

    [SerializeField]
    private GameObject Piece;
    [SerializeField]
    private int Count = 40;
    /// <summary>Degrees either side of the burst's direction.</summary>
    [SerializeField]
    private float Spread = 30;
    /// <summary>Starting speed (units per second) per unit of force.</summary>
    [SerializeField]
    private float SpeedPerForce = 0.1f;
    [SerializeField]
    private float Gravity = 9.8f, Lifetime = 3;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// A burst at position, thrown up turned by angle degrees (Z rotation), faster with force.
    /// </summary>
    public static void Confetti(float angle, float force, Vector3 position)
    {
        Instance.StartCoroutine(Instance.Burst(angle, force, position));
    }

    private IEnumerator Burst(float angle, float force, Vector3 position)
    {
        var pieces = new List<Transform>();
        var velocities = new List<Vector3>();
        for (int i = 0; i < Count; i++)
        {
            Vector3 direction = Quaternion.Euler(0, 0, angle + Random.Range(-Spread, Spread)) * Vector3.up;
            pieces.Add(Instantiate(Piece, position, Quaternion.identity, transform).transform);
            velocities.Add(direction * force * SpeedPerForce * Random.Range(0.5f, 1f));
        }
        for (float t = 0; t < Lifetime; t += Time.deltaTime)
        {
            for (int i = 0; i < pieces.Count; i++)
            {
                velocities[i] += Vector3.down * Gravity * Time.deltaTime;
                pieces[i].position += velocities[i] * Time.deltaTime;
            }
            yield return null;
        }
        foreach (var piece in pieces)
        {
            Destroy(piece.gameObject);
        }
    }
}
