/*
 * At start, turns off every collider on this object and its active children.
 */
using UnityEngine;

public class RoofSelect : MonoBehaviour
{
    void Start()
    {
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            c.enabled = false;
        }
    }
}
