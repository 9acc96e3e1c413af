/*
 * Forwards trigger contacts from this collider to the RagdollSplash on this object or a parent.
 * Contacts are ignored when none is found, or before Start has looked it up.
 */
using UnityEngine;

public class RagdollSplashTrigger : MonoBehaviour
{
    RagdollSplash ragdollSplash;

    void Start()
    {
        ragdollSplash = GetComponentInParent<RagdollSplash>();
    }

    //runs the ragdoll's splash trigger if it was called by the body
    void OnTriggerEnter(Collider other)
    {
        if (ragdollSplash != null)
        {
            ragdollSplash.OnTriggerEnter(other);
        }
    }
}
