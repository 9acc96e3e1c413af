/*
 * Plays a one-time water splash for a ragdoll. The first trigger contact with a Water-layer
 * collider spawns a short-lived effect and plays a splash sound at the ragdoll's position, and
 * later contacts are ignored.
 */
using UnityEngine;

//splashes in the water and then disables the system there
public class RagdollSplash : MonoBehaviour
{
    [SerializeField] private GameObject splashEffect;

    private bool splashed = false;

    //when contacting the water, the effect plays, the audio effect is put in the world instead of being 2d, and the trigger is disabled
    public void OnTriggerEnter(Collider other)
    {
        if (splashed)
            return;

        // Check the water layer.
        if (other.gameObject.layer == LayerMask.NameToLayer("Water"))
        {
            // The visual effect spawns only when PlayAreaWall.ArCullTest passes for this position,
            // and it is destroyed after 3 seconds. The splashed flag and the sound do not depend
            // on that test.
            if (PlayAreaWall.ArCullTest(transform.position))
            {
                GameObject effect = GameObject.Instantiate(splashEffect, transform.position, Quaternion.identity);
                GameObject.Destroy(effect, 3);
            }

            splashed = true;
            SoundManager.PlaySoundAt(GameSound.Gameplay_Water_Splash, transform.position);
        }
    }

}
