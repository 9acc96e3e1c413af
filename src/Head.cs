/*
 * Defines a selectable head: which head model is shown, how the head unlocks, and how the
 * character's body is created. Unlock state is stored in PlayerPrefs as 1 under the head's id, the
 * selected head under "selectedHead", and the colour swatch under "headSwatch". The TryUnlock
 * methods check each UnlockDefinition and unlock on the first match. Create builds an instance
 * through PrefabFactory.
 */
using UnityEngine;

public class Head : BodyPart
{
    public enum UnlockType
    {
        NONE,
        GEMS,
        VIDEOS_WATCHED,
        SHARES,
        FOLLOW_INSTA,
        FOLLOW_FACEBOOK,
        SUBSCRIBE_YOUTUBE,
        VIP,
        IAP_SINGLE,
        IAP_PACK,
        LEAGUE
    };

    [System.Serializable]
    public class UnlockDefinition
    {
        public UnlockType unlockType;
        /// <summary>
        /// Threshold used by the counted types; identifier is used instead for the VIP and IAP
        /// types.
        /// </summary>
        public int count;
        public string identifier;

        /// <summary>
        /// For example, a GEMS definition with count 100 unlocks at ct 100 but not at 99, and never
        /// for another type.
        /// </summary>
        public bool UnlockByCount(UnlockType type, int ct)
        {
            if (unlockType == type)
            {
                if (ct >= count)
                {
                    return true;
                }
            }

            return false;
        }

        public bool UnlockByIdentifier(UnlockType type, string id)
        {
            if (unlockType == type)
            {
                // The static string.Equals compares ordinally and treats two nulls as equal.
                if (string.Equals(identifier, id))
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            // For example, GEMS with count 50 gives "GEMS: 50". NONE, or any unlisted value, gives
            // an empty string.
            switch (unlockType)
            {
                case UnlockType.GEMS:
                case UnlockType.VIDEOS_WATCHED:
                case UnlockType.SHARES:
                case UnlockType.FOLLOW_INSTA:
                case UnlockType.FOLLOW_FACEBOOK:
                case UnlockType.SUBSCRIBE_YOUTUBE:
                case UnlockType.LEAGUE:
                {
                    return string.Format("{0}: {1}", unlockType, count);
                }

                case UnlockType.VIP:
                case UnlockType.IAP_SINGLE:
                case UnlockType.IAP_PACK:
                {
                    return string.Format("{0}: {1}", unlockType, identifier);
                }
            }

            return string.Empty;
        }
    }

    [SerializeField]
    public float sortOrder;

    [SerializeField]
    GameObject headModel_normal;
    [SerializeField]
    GameObject headModel_shooting;
    [SerializeField]
    GameObject headModel_blink1;
    [SerializeField]
    GameObject headModel_blink2;

    [SerializeField]
    Body body;
    [SerializeField]
    public bool male;
    [SerializeField]
    public UnlockDefinition[] unlockDefinitions;

    [HideInInspector]
    public bool skipNormalStart = false;

    // public methods

    public Body CreateBody()
    {
        if (body != null)
        {
            // The assigned body prefab is cloned fresh each call; without one, Body.Create builds
            // a body from the male flag.
            return GameObject.Instantiate(body.gameObject).GetComponent<Body>(); 
        }

        return Body.Create(male);
    }

    public override bool IsUnlocked()
    {
        // A head with no definitions counts as unlocked without writing anything to PlayerPrefs.
        if (unlockDefinitions.Length == 0)
        {
            Debug.LogFormat("Character {0} unlocked due to NONE", id);
            return true;
        }

        // A missing key reads as 0, and any stored value other than 1 counts as locked.
        return PlayerPrefs.GetInt(id, 0) == 1;
    }

    public void TryUnlockByCount(UnlockType unlockType, int count)
    {
        // Any one matching definition is enough, and the loop stops after it.
        foreach (UnlockDefinition i in unlockDefinitions)
        {
            if (i.UnlockByCount(unlockType, count))
            {
                Unlock();
                return;
            }
        }

        return;
    }

    public void TryUnlockByIdentifier(UnlockType unlockType, string identifier)
    {
        foreach (UnlockDefinition i in unlockDefinitions)
        {
            if (i.UnlockByIdentifier(unlockType, identifier))
            {
                Unlock();
                return;
            }
        }

        return;
    }

    public override void Unlock()
    {
        PlayerPrefs.SetInt(id, 1);
    }

    protected override void Start()
    {
        base.Start();

        // Set skipNormalStart before Start runs to keep a model chosen earlier instead of
        // resetting to the normal head.
        if (!skipNormalStart)
        {
            ShowNormalHead();
        }
    }

    public Transform NormalTransform()
    {
        if (headModel_normal == null)
        {
            return null;
        }

        return headModel_normal.transform;
    }

    public Transform ShootingTransform()
    {
        if (headModel_shooting == null)
        {
            return null;
        }

        return headModel_shooting.transform;
    }

    /// <summary>
    /// headModel_normal and headModel_shooting must be assigned. The blink models are optional, but
    /// headModel_blink2 must be set whenever headModel_blink1 is.
    /// </summary>
    public void ShowNormalHead()
    {
        headModel_normal.SetActive(true);
        headModel_shooting.SetActive(false);
        if (headModel_blink1 != null)
        {
            headModel_blink1.SetActive(false);
            headModel_blink2.SetActive(false);
        }
    }

    public void ShowShootingHead()
    {
        headModel_normal.SetActive(false);
        headModel_shooting.SetActive(true);
        if (headModel_blink1 != null)
        {
            headModel_blink1.SetActive(false);
            headModel_blink2.SetActive(false);
        }
    }

    public void ShowBlink1Head()
    {
        headModel_normal.SetActive(false);
        headModel_shooting.SetActive(false);
        if (headModel_blink1 != null)
        {
            headModel_blink1.SetActive(true);
            headModel_blink2.SetActive(false);
        }
    }

    public void ShowBlink2Head()
    {
        headModel_normal.SetActive(false);
        headModel_shooting.SetActive(false);
        if (headModel_blink1 != null)
        {
            headModel_blink1.SetActive(false);
            headModel_blink2.SetActive(true);
        }
    }

    public override bool Select()
    {
        // When the inherited unlocked flag is false, nothing is saved and the call reports
        // failure.
        if (!unlocked)
        {
            return false;
        }

        PlayerPrefs.SetString("selectedHead", id);
        return true;
    }

    public static string SelectedHeadId()
    {
        // Without a saved choice, the head falls back to GameController.defaultHeadId. The swatch
        // below falls back to 0.
        if (PlayerPrefs.HasKey("selectedHead"))
        {
            return PlayerPrefs.GetString("selectedHead");
        }

        return GameController.defaultHeadId;
    }

    public static int SelectedHeadSwatchId()
    {
        if (PlayerPrefs.HasKey("headSwatch"))
        {
            return PlayerPrefs.GetInt("headSwatch");
        }

        return 0;
    }

    public static Head Create(string id)
    {
        Head head = null;
        GameObject prefabInstance = PrefabFactory.Instance.CreateHeadPrefab(id);
        // Returns null when the factory gives nothing or the instance has no Head component.
        if (prefabInstance != null)
        {
            head = prefabInstance.GetComponent<Head>();
            if (head != null)
            {
                return head;
            }
        }

        return head;
    }

    public static void SetSelectedHeadSwatch(int i)
    {
        PlayerPrefs.SetInt("headSwatch", i);
    }
}
