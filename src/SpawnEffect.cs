/*
 * Moves its object at a constant velocity each frame and destroys it after the configured lifetime
 * in seconds.
 */
using UnityEngine;

public class SpawnEffect : MonoBehaviour
{
    [SerializeField]
    private float ttl;

    [SerializeField]
    private Vector3 velocity;

    private void Start()
    {
        Destroy(this.gameObject, this.ttl);
    }

    private void Update()
    {
        transform.position += velocity * Time.deltaTime;
    }
}
