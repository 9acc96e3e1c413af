/*
 * Holds inspector data for one weapon attachment: its slot type, the weapon types it fits, its
 * stat modifiers and whether it silences. Id exposes the private id string.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GunAttachment : MonoBehaviour
{
    // enums

    public enum Type
    {
        OPTIC,
        MUZZLE,
        MAGAZINE,
        STOCK,
        GRIP
    };

    // serialized fields

    [SerializeField]
    string id;
    [SerializeField]
    public Type type;
    [SerializeField]
    public Weapon.Type[] supportedGunTypes;

    /// <summary>
    /// Range only limits values set in the inspector and does not clamp values set from code.
    /// </summary>
    [Range(-10f, 10f)]
    [SerializeField]
    public float damageModifier;
    [Range(-10f, 10f)]
    [SerializeField]
    public float rateOfFireModifier;
    [Range(-10f, 10f)]
    [SerializeField]
    public float accuracyModifier;
    [Range(-100, 100)]
    [SerializeField]
    public int capacityModifier;

    [SerializeField]
    public bool doesSilence;

    // public methods

    public string Id()
    {
        return id;
    }
}
