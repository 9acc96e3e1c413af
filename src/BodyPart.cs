/*
 * Base for selectable character parts. Start reads an unlocked flag from PlayerPrefs under the
 * part's id, Unlock writes it back as 1, and subclasses override Select. CreateRandom builds a
 * random head for interface display.
 */
using UnityEngine;

public class BodyPart : MonoBehaviour {

    [SerializeField] protected string id;
    protected bool unlocked;

    private void Awake() {
        
    }

    protected virtual void Start( ) {
        // Only a stored 1 counts as unlocked; a missing key or any other value leaves the part
        // locked.
        if( PlayerPrefs.HasKey( id ) ) {
            unlocked = PlayerPrefs.GetInt( id ) == 1;
        }
        else {
            unlocked = false;
        }
    }

	/// <summary>
	/// Turns off shadows on the random head's renderers and puts the whole hierarchy on the UI
	/// layer.
	/// </summary>
	public static BodyPart CreateRandom() {
		BodyPart bodyPart = null;

        bodyPart = Head.Create(PrefabFactory.Instance.RandomHeadPrefabId());
        
        MeshRenderer[] meshRenderers = bodyPart.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshRenderers.Length; i++) {
            meshRenderers[i].receiveShadows = false;
            meshRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        Util.SetLayerRecursively(bodyPart.gameObject, LayerMask.NameToLayer("UI"));
        bodyPart.name = "RandomBodyPart";

		return bodyPart;
	}

    public string Id() {
        return id;
    }

    public virtual bool IsUnlocked( ) {
        return true;
    }

    public static bool IsUnlocked(string id) {
        return true;
    }

    /// <summary>
    /// Writes 1 under the id key, the value Start reads as unlocked.
    /// </summary>
    public virtual void Unlock() {
        unlocked = true;
        PlayerPrefs.SetInt( id, 1 );
    }

    public Color GetGibsColor( ) {
        return Color.red;
    }

    public void StopAnimations() {
        Animator anim = gameObject.GetComponent<Animator>();
        if (anim != null) {
            anim.enabled = false;
        }
    }

    public virtual bool Select( ) {
        return false;
    }
}
