/*
 * Runs a visual effect on top of DestroyAfter. Enabling it restarts every child particle system
 * and plays the impact sound one frame later unless muted. PreDestroy stops the particles and
 * clears per-use state. With parentToPlayer set, it follows parent each LateUpdate and stops its
 * particles once that player is gone or dead.
 */
using UnityEngine;
using VoxelBusters.NativePlugins.Internal;
using VoxelBusters.NativePlugins;
using System.Collections;
using System.Collections.Generic;

public class ImpactEffect : DestroyAfter {

    [SerializeField] private GameObject visual;
    [SerializeField] public GameSound impactSound = GameSound.Menu_Error;
    [SerializeField] public bool parentToPlayer;
    [HideInInspector] public NetworkedPlayer parent;
    private bool playingParticles;
    public float impactVolume = 1f;
    [HideInInspector] public bool muted;

    private ParticleSystem[] _particleSystems;
    /// <summary>
    /// Cached on first use; it includes inactive children, so systems switched off at that moment
    /// are still found.
    /// </summary>
    private ParticleSystem[] particleSystems
    {
        get
        {
            if (_particleSystems == null)
            {
                _particleSystems = GetComponentsInChildren<ParticleSystem>(true);
            }
            return _particleSystems;
        }
    }

    /// <summary>
    /// Only toggles the visual; particles and sound are unaffected.
    /// </summary>
    public void Impact(bool render)
    {
        if (visual != null)
        {
            visual.SetActive(render);
        }
    }

    private void OnEnable()
    {
        foreach (var p in particleSystems)
        {
            p.Play();
        }

        playingParticles = true;

        StartCoroutine(PlaySound());
    }

    IEnumerator PlaySound()
    {
        // OnEnable runs inside the activation call, so waiting one frame lets the activating code
        // set muted, impactVolume or impactSound before the sound plays.
        yield return null;
        if (!muted)
        {
            SoundManager.PlaySoundAt(impactSound, transform.position, impactVolume);
        }
        // A mute covers a single play only.
        muted = false;
    }

    protected override void PreDestroy()
    {
        muted = false;

        foreach (var p in particleSystems)
        {
            p.Stop();
        }
        playingParticles = false;

        parent = null;
    }

    /// <summary>
    /// LateUpdate runs after all Update calls, so the effect lands on the player's position for
    /// this frame. playingParticles makes the stop happen once rather than every frame.
    /// </summary>
    private void LateUpdate()
    {
        if (parentToPlayer)
        {
            if (parent != null && parent.IsAlive())
            {
                transform.position = parent.transform.position;
            }
            else if (playingParticles)
            {
                foreach (var p in particleSystems)
                {
                    p.Stop();
                }
                playingParticles = false;
            }
        }
    }
}
