/*
 * Gives a physics body a random starting heading. On every physics step it turns that heading by a
 * Perlin-noise amount and pushes the body along it.
 */
using UnityEngine;

/// <summary>
/// Wanders around by pushing its rigidbody in a slowly turning direction.
/// </summary>
public class Runner : MonoBehaviour
{

    private Rigidbody rigidbody;

    private Vector3 runDirection;

    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        runDirection = Quaternion.Euler(0, Random.Range(0.0f, 360f), 0) * Vector3.forward;
    }

	void FixedUpdate ()
    {
        // Noise is sampled along time, so the turn rate changes smoothly between roughly 0 and 30
        // degrees per second and always turns the same way.
        runDirection = Quaternion.Euler(0, Mathf.PerlinNoise(0, Time.time) * 30 * Time.deltaTime, 0) * runDirection;
        rigidbody.AddForce(runDirection * 5);
    }
}
