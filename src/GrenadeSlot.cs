/*
 * Drives the animators and sounds of a grenade slot in the HUD. Populate resets the radial
 * animator when it sits in its full state and plays an equip sound when the count rises.
 * SetComparison switches the "Active" bool on all child Animators collected in Awake, depending on
 * whether a pickup is being compared. UseGrenade picks between the cooldown animator's "Press" and
 * "Error" feedback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GrenadeSlot : MonoBehaviour
{

    [SerializeField]
    Animator radialAnimator;
    [SerializeField]
    Animator cooldownAnimator;

    [HideInInspector]
    public GrenadePickup currentComparisonPickup;
    Animator[] animators;
    /// <summary>
    /// Count from the previous Populate call; it starts at 0, so the first call with a positive
    /// count plays the equip sound.
    /// </summary>
    int lastCount;

    private void Awake()
    {
        animators = GetComponentsInChildren<Animator>();
    }

    public void Populate(int count)
    {
        if (radialAnimator != null)
        {
            // Only layer 0 is checked, and "Clear" fires only while that layer is in the
            // "RadialFull" state.
            if (radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull"))
            {
                radialAnimator.SetTrigger("Clear");
            }
        }

        // For example, 2 then 3 plays the sound, while 3 then 3, 3 then 1, or any 0 stays silent.
        if (count > 0 && count > lastCount)
        {
            SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Weapon, 1f);
        }

        lastCount = count;
    }

    public void SetComparison(GrenadePickup forPickup)
    {
        if (forPickup == null)
        {
            // The Animators are turned off only when a comparison was active, so repeated null
            // calls do nothing.
            if (currentComparisonPickup != null)
            {
                foreach (var anim in animators)
                {
                    anim.SetBool("Active", false);
                }
            }
        }
        else
        {
            foreach (var anim in animators)
            {
                if (!anim.GetBool("Active"))
                {
                    anim.SetBool("Active", true);
                }
            }
        }

        currentComparisonPickup = forPickup;
    }

    public void SelectComparedGrenadePickup(GrenadePickup referencePickup)
    {
        if (currentComparisonPickup != null && currentComparisonPickup == referencePickup)
        {
            if (NetworkedPlayer.myPlayer != null)
            {
            }
        }
    }

    public void UseGrenade()
    {
        bool cooldown = false;

        if (cooldown)
        {
            cooldownAnimator.SetTrigger("Press");
        }
        else
        {
            if (cooldownAnimator.GetCurrentAnimatorStateInfo(0).IsName("CooldownIdle"))
            {
                cooldownAnimator.SetTrigger("Error");
            }
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
        }
    }
}
