/*
 * Turns a 3D wheel of characters about its vertical axis to follow a horizontal ScrollRect, then
 * snaps it to the middle of one character's angle range once scrolling slows. A normalized scroll
 * position p maps linearly to p * angleRange degrees. Scroll retargets the wheel as the content
 * moves, and Update eases the axis toward that target, detecting starts and stops from changes in
 * scroll speed. On a stop, OnStopped focuses the entry under the snapped angle. During a drag,
 * only the menu is updated, every 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CharacterWheel : MonoBehaviour
{
    [SerializeField] Transform axis = default;
    [SerializeField] ScrollRect scroll = default;
    [SerializeField] float radius = default;
    /// <summary>
    /// Degrees spanned by the whole scroll. With 180, a normalized position of 0.5 stands for 90
    /// degrees.
    /// </summary>
    [SerializeField] float angleRange = default;
    /// <summary>
    /// Absolute horizontal scroll speed at or below which a moving scroll counts as stopped and
    /// snaps.
    /// </summary>
    [SerializeField] float velocityCutoff = default;

    /// <summary>
    /// Margin in degrees added on both sides of each entry's range before its renderers are hidden.
    /// </summary>
    [SerializeField] float visAngle = default;

    /// <summary>
    /// Expected in angle order: the first and last entries bound the wheel, and the ranges are
    /// searched from first to last.
    /// </summary>
    [SerializeField] CharacterEntry[] characters = default;
    
    [SerializeField] CharacterSelectButtons characterSelectButtons = default;

    /// <summary>
    /// Centres of the first and last entries' ranges. No snap target lies beyond them.
    /// </summary>
    float minAxisAngle;
    float maxAxisAngle;

    /// <summary>
    /// The same limits as normalized scroll positions, used to clamp the scroll when a drag ends.
    /// </summary>
    float minPosition;
    float maxPosition;

    /// <summary>
    /// Previous absolute horizontal scroll speed, compared each frame to catch the moment scrolling
    /// starts or drops to the cutoff.
    /// </summary>
    float lastVelocity;

    float nextUpdateUI;

    float nextVisUpdate;

    float curAngle;

    /// <summary>
    /// True between OnStarted and OnStopped. While it is set, Update does not ease toward the snap
    /// target.
    /// </summary>
    bool scrolling;

    /// <summary>
    /// The target is where the wheel should rest; the smooth rotation is what it follows while
    /// moving. Scroll sets both, and OnStopped replaces only the target with the snapped angle.
    /// </summary>
    Quaternion targetAxisRotation;
    Quaternion smoothAxisRotation;

    /// <summary>
    /// Scratch value shared by SnappedAngle and Scroll.
    /// </summary>
    float snappedAngle;

    bool dragging;

    /// <summary>
    /// The entry most recently passed to Focus; UpdateUI leaves it unchanged.
    /// </summary>
    CharacterEntry curCharacter;

    bool _firstEnable = true;

    void Start()
    {
        // Each scroll position change reported by the ScrollRect retargets the wheel through
        // Scroll.
        scroll.onValueChanged.AddListener(Scroll);

        minAxisAngle = (characters[0].minAngle + characters[0].maxAngle) / 2f;
        maxAxisAngle = (characters[characters.Length - 1].minAngle +
                        characters[characters.Length - 1].maxAngle) / 2f;

        minPosition = Mathf.InverseLerp(0, angleRange, minAxisAngle);
        maxPosition = Mathf.InverseLerp(0, angleRange, maxAxisAngle);

        // Moves to the stored head first, so OnStopped snaps to and focuses that entry.
        ScrollToSelected();
        
        OnStopped();
    }

    // A panel may have chosen another head while the wheel was hidden: the wheel turns to it.
    void ScrollToSelected()
    {
        // If no entry has the selected id, the scroll position is left as it is.
        string head = Head.SelectedHeadId();
        for (int i = 0; i < characters.Length; i++)
        {
            if (string.Equals(characters[i].id, head))
            {
                // Example: an entry spanning 80 to 100 with angleRange 180 gives 90 / 180 = 0.5.
                scroll.horizontalNormalizedPosition = Mathf.InverseLerp(0, angleRange,
                    (characters[i].minAngle + characters[i].maxAngle) / 2f);
                break;
            }
        }
    }

    void OnEnable()
    {
        // Unity calls OnEnable before Start on the first activation, before the axis limits are
        // computed, so that call is skipped and Start does the work.
        if (!_firstEnable)
        {
            ScrollToSelected();
            OnStopped();
        }
        else
            _firstEnable = false;
    }

    void Update()
    {
        curAngle = axis.localEulerAngles.y;

        // Visibility is refreshed about every 0.09 seconds rather than every frame.
        if (Time.time >= nextVisUpdate)
        {
            foreach (CharacterEntry character in characters)
                character.ShowHide(curAngle, visAngle);
            
            nextVisUpdate = Time.time + 0.09f;
        }

        if (dragging)
        {
            // Keeping lastVelocity high means that after release the first speed at or below the
            // cutoff reads as a stop, so OnStopped snaps the wheel.
            lastVelocity = 1000f;

            axis.localRotation = Quaternion.Slerp(axis.localRotation, smoothAxisRotation, 20f * Time.deltaTime);

            if (Time.time >= nextUpdateUI)
            {
                // Angles below the first entry's maxAngle pick the first entry and angles at or
                // above the last entry's minAngle pick the last, so the ends always resolve.
                for (int i = 0; i < characters.Length; i++)
                {
                    if (i == 0 && curAngle < characters[0].maxAngle)
                    {
                        UpdateUI(characters[0]);
                        break;
                    }
                    if (i == characters.Length - 1 && curAngle >= characters[characters.Length - 1].minAngle)
                    {
                        UpdateUI(characters[characters.Length - 1]);
                        break;
                    }
                    if (curAngle >= characters[i].minAngle && curAngle < characters[i].maxAngle)
                    {
                        UpdateUI(characters[i]);
                        break;
                    }
                }
                
                nextUpdateUI = Time.time + 0.1f;
            }

            return;
        }

        // Only a change in speed is examined. With a cutoff of 5, a fall from 12 to 4 stops the
        // wheel and a rise from 0 to 3 starts it.
        if (Mathf.Abs(scroll.velocity.x) != lastVelocity)
        {
            if (Mathf.Abs(scroll.velocity.x) <= velocityCutoff && lastVelocity > velocityCutoff)
            {
                OnStopped();
            }
            else if (Mathf.Abs(scroll.velocity.x) > 0f && lastVelocity <= 0f)
            {
                OnStarted();
            }

            lastVelocity = Mathf.Abs(scroll.velocity.x);
        }

        // After a stop, the axis eases toward the snapped angle. Once within 0.1 degrees, the
        // scroll is set to that angle so the next scroll begins where the wheel rests.
        if (!scrolling && Mathf.Abs(axis.localEulerAngles.y - targetAxisRotation.eulerAngles.y) > 0.1f)
        {
            axis.localRotation = Quaternion.Slerp(axis.localRotation, targetAxisRotation, 8f * Time.deltaTime);

            if (Mathf.Abs(axis.localEulerAngles.y - targetAxisRotation.eulerAngles.y) <= 0.1f)
                scroll.horizontalNormalizedPosition = Mathf.InverseLerp(0, angleRange, targetAxisRotation.eulerAngles.y);
        }
        else
            axis.localRotation = Quaternion.Slerp(axis.localRotation, smoothAxisRotation, 20f * Time.deltaTime);
    }

    void OnStarted()
    {
        scrolling = true;
    }

    void OnStopped()
    {
        scrolling = false;

        // Ends the ScrollRect's inertia so continued motion does not override the snap.
        scroll.StopMovement();

        float angle = SnappedAngle(scroll.horizontalNormalizedPosition);

        targetAxisRotation = Quaternion.Euler(0, angle, 0);

        // The same choice rule as during a drag, but applied to the snapped angle and with full
        // Focus, including animation.
        for (int i = 0; i < characters.Length; i++)
        {
            if (i == 0 && angle < characters[0].maxAngle)
            {
                Focus(characters[0]);
                break;
            }
            if (i == characters.Length - 1 && angle >= characters[characters.Length - 1].minAngle)
            {
                Focus(characters[characters.Length - 1]);
                break;
            }
            if (angle >= characters[i].minAngle && angle < characters[i].maxAngle)
            {
                Focus(characters[i]);
                break;
            }
        }
        
        // If the wheel itself lies beyond the first or last centre, the scroll is pulled back to
        // that limit.
        if (axis.localRotation.eulerAngles.y < minAxisAngle)
            scroll.horizontalNormalizedPosition = Mathf.InverseLerp(0, angleRange, minAxisAngle);
        else if (axis.localRotation.eulerAngles.y > maxAxisAngle)
            scroll.horizontalNormalizedPosition = Mathf.InverseLerp(0, angleRange, maxAxisAngle);

        Debug.LogFormat("Target rotation is {0}", targetAxisRotation.eulerAngles.y);
    }

    float SnappedAngle(float normalizedPosition)
    {
        // Example: with angleRange 180 and position 0.5, the angle is 90, and inside an entry
        // spanning 80 to 100 it snaps to 90. In a gap between ranges, the raw angle is kept.
        snappedAngle = Mathf.Lerp(0, angleRange, normalizedPosition);

        if (snappedAngle <= minAxisAngle)
            return minAxisAngle;
        if (snappedAngle >= maxAxisAngle)
            return maxAxisAngle;

        foreach (CharacterEntry character in characters)
        {
            if (snappedAngle >= character.minAngle && snappedAngle < character.maxAngle)
            {
                return (character.minAngle + character.maxAngle) / 2f;
            }
        }

        return snappedAngle;
    }

    void Scroll(Vector2 value)
    {
        // The value argument is ignored; the normalized position is read directly.
        snappedAngle = Mathf.Lerp(0, angleRange, scroll.horizontalNormalizedPosition);

        if (snappedAngle < minAxisAngle)
            snappedAngle = minAxisAngle;
        else if (snappedAngle > maxAxisAngle)
            snappedAngle = maxAxisAngle;

        // Setting both rotations lets the wheel follow the scroll directly until OnStopped
        // replaces the target.
        targetAxisRotation = smoothAxisRotation = Quaternion.Euler(0, snappedAngle, 0);
    }

    public void OnBeginDrag()
    {
        dragging = true;
    }

    public void OnEndDrag()
    {
        dragging = false;

        // Keeps the scroll between the first and last centres so a release cannot leave it past
        // either end.
        if (scroll.horizontalNormalizedPosition < minPosition)
            scroll.horizontalNormalizedPosition = minPosition;
        else if (scroll.horizontalNormalizedPosition > maxPosition)
            scroll.horizontalNormalizedPosition = maxPosition;
    }

    void Focus(CharacterEntry character)
    {
        // The matching entry plays its select animation and becomes curCharacter; every other
        // entry is reset.
        for (int i = 0; i < characters.Length; i++)
        {
            if (character == characters[i])
            {
                characters[i].Focus();
                curCharacter = characters[i];
            }
            else
                characters[i].UnFocus();
        }
    }

    void UpdateUI(CharacterEntry character)
    {
        // The lighter variant used while dragging: the matching entry only notifies the menu,
        // without animation, while the others are still reset.
        for (int i = 0; i < characters.Length; i++)
        {
            if (character == characters[i])
                characters[i].Focus(true);
            else
                characters[i].UnFocus();
        }
    }
    
    /// <summary>
    /// Callback for when an IAP has been completed
    /// </summary>
    public void ProcessIAP(string iapID)
    {
        // Every entry receives the identifier; whether it unlocks is left to its head.
        foreach (var chr in characters)
        {
            chr.TryUnlockByIdentifier(Head.UnlockType.IAP_SINGLE, iapID);
        }
        
        // The current character is the character showed in Base Mode, so it's the character
        // that was present during the IAP event. When the character is unlocked, we want the 
        // "Unlock" button to show correctly, so we focus on the character again.
        curCharacter.Focus();
    }

    /// <summary>
    /// One wheel slot: its id, head and body, the transform whose child renderers are shown or
    /// hidden, and the angle range in degrees that selects it.
    /// </summary>
    [Serializable]
    public class CharacterEntry
    {
        public string id;
        public Head head;
        public Body body;
        public Transform transform;
        public float minAngle;
        public float maxAngle;

        bool focused;

        string _watchedVideosKey = String.Empty;

        int selectAnimType;

        Animator _animator;
        /// <summary>
        /// Fetched from the body on first use and cached.
        /// </summary>
        Animator animator
        {
            get
            {
                if (_animator == null)
                {
                    _animator = body.GetComponent<Animator>();
                }
                return _animator;
            }
        }

        Renderer[] _renderers;
        /// <summary>
        /// Collected once, so renderers added under the transform later are never toggled.
        /// </summary>
        Renderer[] renderers
        {
            get
            {
                if (_renderers == null)
                {
                    _renderers = transform.GetComponentsInChildren<Renderer>();
                }
                return _renderers;
            }
        }

        /// <summary>
        /// Built once from the id as watchedVideos_ followed by the id.
        /// </summary>
        string watchedVideosKey
        {
            get
            {
                if (String.IsNullOrEmpty(_watchedVideosKey))
                {
                    _watchedVideosKey = String.Format("watchedVideos_{0}", id);
                }
                return _watchedVideosKey;
            }
        }

        /// <summary>
        /// With onlyUI set, only the menu is told. Otherwise the body's select animation type is
        /// sent to the animator and Select is triggered first.
        /// </summary>
        public void Focus(bool onlyUI = false)
        {
            Debug.LogFormat("FOCUS {0}", id);
            
            selectAnimType = body.selectAnimType;

            if (!onlyUI)
            {
                animator.SetInteger("SelectType", selectAnimType);
                animator.SetTrigger("Select");
                focused = true;
            }

            MenuStart.Instance.OnFocusCharacter(this, onlyUI);
        }

        public void UnFocus()
        {
            // Returns the body to pose 0 through the Snapshot trigger.
            animator.SetInteger("Pose", 0);
            animator.SetTrigger("Snapshot");
            focused = false;
        }

        /// <summary>
        /// An entry without a head counts as locked.
        /// </summary>
        public bool IsUnlocked()
        {
            if (head == null)
            {
                return false;
            }
            
            return head.IsUnlocked();
        }

        public void TryUnlockByCount(Head.UnlockType unlockType, int count)
        {
            if (head != null)
            {
                head.TryUnlockByCount(unlockType, count);
            }
        }

        public void TryUnlockByIdentifier(Head.UnlockType unlockType, string identifier)
        {
            if (head != null)
            {
                head.TryUnlockByIdentifier(unlockType, identifier);
            }
        }

        public Head.UnlockDefinition[] GetUnlockDefinitions()
        {
            if (head == null)
            {
                // Returns an empty array rather than null when there is no head.
                return new Head.UnlockDefinition[] {};
            }

            return head.unlockDefinitions;
        }

        public int GetWatchedVideos()
        {
            // Defaults to 0 when nothing was stored for this id.
            return PlayerPrefs.GetInt(watchedVideosKey, 0);
        }

        public void SetWatchedVideos(int count)
        {
            PlayerPrefs.SetInt(watchedVideosKey, count);
        }

        /// <summary>
        /// Starts false, so an entry's renderers are only touched once it must hide.
        /// </summary>
        bool isHidden;

        public void ShowHide(float angle, float margin)
        {
            // Shown only strictly inside the range widened by margin on each side; the edges
            // themselves hide.
            bool hide = !(angle > minAngle - margin && angle < maxAngle + margin);

            // Renderers change only when the state flips. With a range of 80 to 100 and a margin
            // of 30, the entry shows for angles strictly between 50 and 130.
            if (isHidden != hide)
            {
                foreach (Renderer rend in renderers)
                    rend.enabled = !hide;

                isHidden = hide;
            }
        }
    }
}
