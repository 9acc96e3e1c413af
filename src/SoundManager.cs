/*
 * Central audio player. An inspector list maps each GameSound to a clip, and static methods play
 * those clips through one shared 2D source. Positional sounds are attenuated by horizontal
 * distance to the followed player. A second source plays menu music or wind, and Update can fade
 * it out over several frames. The static methods use the instance set in Awake, so that object
 * must already exist; it survives scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keys used to look up clips in the sound list. A value with no entry in the list plays nothing.
/// </summary>
public enum GameSound {
    Inventory_Close,
    Inventory_Open,
    Menu_Back,
    Menu_Error,
    Menu_Error_Distorted,
    Menu_Forward,
    Menu_Switch,
    Menu_gunLoad,
    Gameplay_Player_FallingDeath,
    Gameplay_Player_Spawn,
    Gameplay_Bite,
    Gameplay_Consumable_Coin,
    Gameplay_Consumable_CoinPremium,
    Gameplay_Dismount,
    Gameplay_DryFire,
    Gameplay_Equip_Clothing,
    Gameplay_Equip_Weapon,
    Gameplay_FemaleHealing,
    Gameplay_Fire_1911,
    Gameplay_Gas_Alarm,
    Gameplay_MaleHealing,
    Gameplay_MatchEnd,
    Gameplay_Mount,
    Gameplay_ParachuteClose,
    Gameplay_Pickup_RIFLE,
    Gameplay_Pickup_SHOTGUN,
    Gameplay_Pickup_SMG,
    Gameplay_Player_Die,
    Gameplay_Player_DieFemale,
    Gameplay_Player_Hurt,
    Gameplay_Player_HurtFemale_0,
    Gameplay_Player_HurtFemale_1,
    Gameplay_Player_Hurt_0,
    Gameplay_Player_Hurt_1,
    Gameplay_StartStinger,
    Gameplay_Water_Splash,
    Menu_CoinEarn,
    Menu_Coin_ChaChing,
    Menu_DailyPrize,
    Menu_Results_First,
    Menu_Results_Regular,
    Menu_TitleShotgun,
    Menu_TitleSound,
    Menu_unlock,
    PerkSelect_Other,
    PerkSelect_Ratchet,
    Tutorial_LongBeep,
}

public class SoundManager : MonoBehaviour {
    [Serializable]
    public class GameSoundEntry {
        public GameSound gameSound;
        public AudioClip soundClip;
    }
    
    /// <summary>
    /// Searched linearly on every play. When a sound appears more than once, the first entry wins.
    /// </summary>
    [SerializeField] private List<GameSoundEntry> soundDict;
    [SerializeField] private AudioSource audioSource2D;
    [SerializeField] private AudioSource menuMusic;

    [SerializeField] private AudioClip music;
    [SerializeField] private AudioClip wind;

     // Control when sounds faloff when over a certain distance from the listener.
    [SerializeField] private float attenuationFalloffStart;
    [SerializeField] private float attenuationFalloffEnd;
    [SerializeField] private AnimationCurve attenuationFalloffCurve;

    private static SoundManager soundManager;

    void Awake() {
        DontDestroyOnLoad(gameObject);
        soundManager = this;
    }

    /// <summary>
    /// When a followed player exists, the sound plays in 2D at a volume scaled by Attenuate.
    /// Otherwise a 3D one-shot is spawned at the position with the given volume. A volume of zero
    /// or below, including a fully attenuated one, plays nothing.
    /// </summary>
    public static void PlaySoundAt(GameSound sound, Vector3 pos, float vol = 1) {
        if (vol <= 0) {
            return;
        }
        FollowPlayer listener = FollowPlayer.Instance();
        if (listener != null) {
            PlaySound2D(sound, soundManager.Attenuate(listener.transform.position, pos) * vol);
        } else {
            foreach(GameSoundEntry entry in soundManager.soundDict) {
                if (entry.gameSound == sound)
                {
                    AudioSource.PlayClipAtPoint(entry.soundClip, pos, vol);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Returns full volume inside the start distance and silence past the end distance. In between,
    /// it samples the curve at the fraction of the way across. For example, with start 10 and end
    /// 30, a sound 25 units away samples the curve at 0.75.
    /// </summary>
    private float Attenuate(Vector3 listenerPos, Vector3 soundPos) {
        // we only care about the position of the sound relative to the scene, we don't deal with verticality
        float dist = Vector2.Distance(new Vector2(listenerPos.x, listenerPos.z), new Vector2(soundPos.x, soundPos.z));
        if (dist < attenuationFalloffStart) {
            return 1;
        } else if (dist > attenuationFalloffEnd) {
            return 0;
        } else {
            return attenuationFalloffCurve.Evaluate(Mathf.InverseLerp(attenuationFalloffStart, attenuationFalloffEnd, dist));
        }
    }

    public void PlayMenuSound(bool forward) {
        if (forward) {
            PlaySound2D(GameSound.Menu_Forward);
        } else {
            PlaySound2D(GameSound.Menu_Back);
        }
    }

    public void PlayMenuError() {
        PlaySound2D(GameSound.Menu_Error);
    }

    public static void PlayMenuSoundStatic(bool forward) {
        if (soundManager != null) {
            soundManager.PlayMenuSound(forward);
        }
    }

    /// <summary>
    /// Loop is cleared first in case PlayLoop2D left the shared source looping. The one-shot then
    /// plays on top of whatever the source is already playing.
    /// </summary>
    public static void PlaySound2D(GameSound sound, float vol = 1) {
        if (vol <= 0) {
            return;
        }
        foreach(GameSoundEntry entry in soundManager.soundDict) {
            if (entry.gameSound == sound) {
                soundManager.audioSource2D.loop = false;
                soundManager.audioSource2D.PlayOneShot(entry.soundClip, vol);
                return;
            }
        }
    }

    /// <summary>
    /// Replaces the shared source's clip and restarts it. StopSound2D ends this loop.
    /// </summary>
    public static void PlayLoop2D(GameSound sound, float vol = 1) {
        foreach(GameSoundEntry entry in soundManager.soundDict) {
            if (entry.gameSound == sound) {
                // PlayOneShot does not loop, so the clip is assigned to the source itself and
                // played there at the source's volume.
                soundManager.audioSource2D.loop = true;
                soundManager.audioSource2D.clip = entry.soundClip;
                soundManager.audioSource2D.Play();
                return;
            }
        }
    }

    public static void StopSound2D()
    {
        if (soundManager.audioSource2D.isPlaying)
        {
            soundManager.audioSource2D.Stop();
        }
    }

    /// <summary>
    /// Set by StopMenuMusic and read in Update, which lowers the music volume until it reaches
    /// zero.
    /// </summary>
    private bool fading = false;
    public static void StopMenuMusic() {
        soundManager.fading = true;
    }

    public static void PlayMenuMusic() {
        // Cancels any fade in progress, so the music asked for is not faded out and stopped.
        soundManager.fading = false;
        soundManager.menuMusic.clip = soundManager.music;
        if (!soundManager.menuMusic.isPlaying) {
            soundManager.menuMusic.Play();
        }
    }

    /// <summary>
    /// Uses the same source as the menu music, so wind and music never play together, and either
    /// one cancels a pending fade.
    /// </summary>
    public static void PlayWindLoop() {
        soundManager.fading = false;
        soundManager.menuMusic.clip = soundManager.wind;
        if (!soundManager.menuMusic.isPlaying) {
            soundManager.menuMusic.Play();
        }
    }

    void Update() {
        if (fading) {
            // Fades at 0.05 volume per second, so music at 0.3 takes about six seconds to stop.
            // The volume is then reset to 0.3 for the next Play.
            menuMusic.volume -= Time.deltaTime * 0.05f;
            if (menuMusic.volume <= 0.0f) {
                menuMusic.Stop();
                menuMusic.volume = 0.3f;
                fading = false;
            }
        }
    }

    
}
