/*
 * Builds a posed character from a saved best-result record and renders it with a dedicated camera,
 * so the picture can be shared with a store link. On Start, MakeHighestSnapshot loads or creates
 * the record and calls MakeSnapshot. MakeSnapshot rebuilds the body under bodyParent, sets the
 * rank plaques and text, and renders the camera after a short coroutine delay. ProcessSnapshot
 * copies snapshotRenderTexture into a readable Texture2D; Share needs that texture and does
 * nothing without it. A prize entry passed to Share is unlocked when the native share view
 * finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using VoxelBusters.NativePlugins;

public class ShareSnapshot : MonoBehaviour
{
    [SerializeField] private Camera camera;
    [SerializeField] private Image snapshotImage;
    [SerializeField] private Transform bodyParent;

    [SerializeField] private RenderTexture snapshotRenderTexture;
    private Texture2D snapshotTexture;

    [SerializeField] private Text rankText;
    [SerializeField] private GameObject[] rankPlaqueImages;
    [SerializeField] private GameObject defaultPlaqueImage;
    [SerializeField] private Image frame;

    private static ShareSnapshot _instance;

    [Serializable]
    public class ShareInfo
    {
        public int rank;
        public string headId;
        public Clothing.ClothingComboDescriptor[] armor;
        public Weapon.WeaponDescriptor[] guns;
    }

    /// <summary>
    /// Rank 1000 marks no recorded rank; MakeHighestSnapshot sets this from the saved record.
    /// </summary>
    public static int highestRank = 1000;

    private int lastRank;

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static ShareSnapshot Instance()
    {
        return _instance;
    }

    private void Start()
    {
        MakeHighestSnapshot();
    }

    public void MakeHighestSnapshot()
    {
        ShareInfo info;
        string json;

        // Loads the record saved under highScoreInfo; an empty value or a null parse falls through
        // to the default record below.
        if (PlayerPrefs.HasKey("highScoreInfo"))
        {
            json = PlayerPrefs.GetString("highScoreInfo");
            if (!string.IsNullOrEmpty(json))
            {
                info = JsonUtility.FromJson<ShareInfo>(json);
                if (info != null)
                {
                    highestRank = info.rank;
                    makeSnapshot(info.headId, info.armor, info.guns, info.rank);
                    return;
                }
            }
        }

        // if we got here without returning, saved item is bad or doesn't exist, so create default
        info = new ShareInfo();
        // Default record: rank 1000, the selected head, no armor and the default weapon. It is
        // saved so later runs load it.
        info.rank = 1000;
        info.headId = Head.SelectedHeadId();
        info.armor = new Clothing.ClothingComboDescriptor[] { };
        info.guns = new Weapon.WeaponDescriptor[] { Weapon.defaultDescriptor };
        json = JsonUtility.ToJson(info);
        if (!string.IsNullOrEmpty(json))
        {
            PlayerPrefs.SetString("highScoreInfo", json);
        }

        MakeSnapshot(info.headId, info.armor, info.guns, info.rank);
    }

    private void Update()
    {
    }

    void makeSnapshot(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
    {
        MakeSnapshot(headId, armor, guns, rank);
    }

    public void MakeSnapshot(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
    {
        // Iterating a Transform yields its direct children, and each is destroyed so only the new
        // body remains; Destroy takes effect at the end of the frame.
        foreach (Transform t in bodyParent)
        {
            if (t != bodyParent) Destroy(t.gameObject);
        }

        lastRank = rank;

        Head head = Head.Create(headId);
        Body body = head.CreateBody();
        body.GetComponentInChildren<Animator>().SetTrigger("Snapshot");
        int poseIndex = 6;
        body.GetComponentInChildren<Animator>().SetInteger("Pose", poseIndex);
        body.transform.SetParent(bodyParent);
        body.transform.localScale = bodyParent.localScale;
        body.transform.localPosition = Vector3.zero;
        body.transform.localRotation = bodyParent.rotation;
        body.RigHead(head);
        body.RigAimUpPivot();

        if (armor != null)
        {
            foreach (Clothing.ClothingComboDescriptor combo in armor)
            {
                if (combo != null)
                {
                    if (combo.clothingParts != null)
                    {
                        // Only the first part rigged in each combo gets startsBold as true.
                        bool startsBold = true;
                        foreach (Clothing.ClothingDescriptor part in combo.clothingParts)
                        {
                            Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(part.id).GetComponent<Clothing>();
                            if (clothing != null)
                            {
                                clothing.type = combo.type;
                                body.RigClothing(clothing, startsBold, true);
                                startsBold = false;
                            }
                        }
                    }
                }
            }
        }

        if (guns != null)
        {
            List<Weapon.WeaponDescriptor> gunList = new List<Weapon.WeaponDescriptor>(guns);
            // Orders non-null guns first, then higher rarity, then higher type, and only the first
            // entry is rigged; given a rarity-2 and a rarity-3 gun, the rarity-3 one is shown.
            gunList.Sort(delegate (Weapon.WeaponDescriptor g1, Weapon.WeaponDescriptor g2)
            {
                if (g1 != null && g2 == null) return -1;
                if (g1 == null && g2 != null) return 1;
                if (g1 == null && g2 == null) return 0;

                if (g1.rarity > g2.rarity) return -1;
                if (g1.rarity < g2.rarity) return 1;

                if (g1.type > g2.type) return -1;
                if (g1.type < g2.type) return 1;

                return 0;
            });

            if (gunList.Count > 0 && gunList[0] != null)
            {
                Weapon weapon = Weapon.CreateFromDescriptor(gunList[0]);
                if (weapon != null)
                {
                    body.RigWeapon(weapon);
                }
            }
        }

        // The default plaque shows for any rank other than 1000. Plaque i shows when i equals rank
        // - 1, so rank 1 lights index 0 and a rank beyond the array lights none.
        defaultPlaqueImage.SetActive(rank != 1000);
        for (int i = 0; i < rankPlaqueImages.Length; i++)
        {
            rankPlaqueImages[i].SetActive(i == rank - 1);
        }

        // Ranks below 1 and the 1000 marker get no rank text.
        if (rank < 1 || rank == 1000)
        {
            rankText.text = string.Empty;
        }
        else
        {
            rankText.text = Util.OrdinalSuffix(rank);
        }

        body.GetComponentInChildren<Head>().skipNormalStart = true;
        body.ShowShootingHead();

        StartCoroutine(WaitThenTakeSnapshot(body));
    }

    /// <summary>
    /// Waits for the end of the frame, moves the body onto the HighScoreSnapshot layer, then waits
    /// 0.15 s before rendering.
    /// </summary>
    IEnumerator WaitThenTakeSnapshot(Body body)
    {
        yield return new WaitForEndOfFrame();
        Util.SetLayerRecursively(body.gameObject, LayerMask.NameToLayer("HighScoreSnapshot"));
        yield return new WaitForSeconds(.15f);
        TakeSnapshot();
    }

    /// <summary>
    /// Renders the camera once; ProcessSnapshot reads snapshotRenderTexture, so that texture must
    /// be the camera's target for this render to reach it.
    /// </summary>
    private void TakeSnapshot()
    {
        camera.Render();
    }

    /// <summary>
    /// Frees the previous Texture2D first. ReadPixels reads from RenderTexture.active, so that is
    /// set before the read and cleared after; Apply commits the read pixels to the texture.
    /// </summary>
    public void ProcessSnapshot()
    {
        if (snapshotRenderTexture == null) return;

        if (snapshotTexture != null)
        {
            Destroy(snapshotTexture);
        }

        snapshotTexture = new Texture2D(snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.ARGB32, false);

        RenderTexture.active = snapshotRenderTexture;
        snapshotTexture.ReadPixels(new Rect(0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height), 0, 0, false);
        snapshotTexture.Apply();
        RenderTexture.active = null;
    }

    /// <summary>
    /// The message uses lastRank on the match-over menu and a localized string otherwise. e is
    /// stored for FinishedSharing, and a null e clears any earlier entry.
    /// </summary>
    public void Share(ClothingPanelEntry e = null)
    {
        if (snapshotTexture == null) return;

        string url = "https://play.google.com/store/apps/details?id=com.example.dinosbattleroyale";

        ShareSheet share = new ShareSheet();
        if (MenusManager.Instance().GetCurMenuType() == MenuType.MP_MATCH_OVER)
        {
            share.Text = "I just got " + Util.OrdinalSuffix(lastRank) + " in #DinosRoyale ! Come fight with me! " + url;
        }
        else
        {
            share.Text = Localizer.String("gr_65") + " " + url;
        }
        share.AttachImage(snapshotTexture);

        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.Sharing.ShowView(share, FinishedSharing);

        prizeEntry = e;
    }

    private ClothingPanelEntry prizeEntry;
    /// <summary>
    /// Unlocks the stored entry and opens a confirmation whatever the share result was; nothing
    /// happens when no entry was passed.
    /// </summary>
    private void FinishedSharing(eShareResult _result)
    {
        Debug.Log("Finished sharing\n");
        Debug.Log("Share Result = " + _result);

        if (prizeEntry != null)
        {
            prizeEntry.Unlock();
            ConfirmationWindow.Instance().Open(Localizer.String("gr_1"));
        }
    }
}
