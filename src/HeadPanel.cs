/*
 * Fills a horizontally scrolling panel with one HeadPanelEntry per head listed in PrefabFactory.
 * This runs as a coroutine spread over frames, behind a loading cover with the dismiss button
 * disabled. When the panel is enabled and not yet populated, a Job starts Populate. Disabling the
 * panel kills the job and destroys the entries, so each opening rebuilds the list. When filling
 * ends, the panel scrolls to the saved head.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeadPanel : MonoBehaviour
{
    [SerializeField]
    Transform entryParent;
    [SerializeField]
    HeadPanelEntry entryProto;
    [SerializeField]
    Button dismissButton;
    [SerializeField]
    ScrollRect scrollRect;
    [SerializeField]
    Image loadingBar;
    [SerializeField]
    GameObject loadingCover;

    /// <summary>
    /// Becomes true only when Populate finishes, so a panel closed mid-load rebuilds on its next
    /// enable.
    /// </summary>
    bool populated;
    int totalIndices;

    Job populateJob;

    private void Awake()
    {
        // The prototype stays hidden as a template, and Depopulate leaves it in place.
        entryProto.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        if (!populated)
        {
            if (populateJob != null)
            {
                // The old job is killed so two coroutines never add entries at the same time.
                populateJob.Kill();
            }

            populateJob = new Job(Populate(), true);
        }
    }

    private void OnDisable()
    {
        Depopulate();
    }

    IEnumerator Populate()
    {
        loadingCover.SetActive(true);
        loadingBar.fillAmount = 0f;
        dismissButton.enabled = false;

        PrefabFactory.PrefabEntry[] headEntries = PrefabFactory.Instance.headEntries;

        int selectedIndex = 0;
        totalIndices = headEntries.Length;
        for (int i = 0; i < headEntries.Length; i++)
        {
            HeadPanelEntry entry = Instantiate(entryProto, entryParent);
            entry.gameObject.SetActive(true);
            entry.Populate(headEntries[i].id, i);

            if (string.Equals(Head.SelectedHeadId(), headEntries[i].id))
            {
                selectedIndex = i;
            }

            // Progress from 0 to 1 over the entries, e.g. 5 heads give 0, .25, .5, .75, 1; a single
            // head gives 1.
            loadingBar.fillAmount = headEntries.Length > 1 ? (float)i / (headEntries.Length - 1) : 1f;

            // Yields after each even index (0, 2, 4…), so about two entries are built per frame.
            if (i % 2 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        // Frames are waited around the scroll so the layout has sized the new entries before the
        // position is set.
        yield return new WaitForEndOfFrame();
        ScrollToIndex(selectedIndex);
        yield return new WaitForEndOfFrame();

        loadingCover.SetActive(false);
        dismissButton.enabled = true;
        populated = true;
    }

    public void ScrollToIndex(int index)
    {
        // The first two and last two indices pin the view to either end, and the rest map
        // linearly. For example, with 10 entries, index 5 gives InverseLerp(2, 7, 5) = 0.6.
        if (index <= 1)
        {
            scrollRect.horizontalNormalizedPosition = 0f;
        }
        else if (index >= totalIndices - 2)
        {
            scrollRect.horizontalNormalizedPosition = 1f;
        }
        else
        {
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(0f, 1f, Mathf.InverseLerp(2f, totalIndices - 3f, index));
        }
        // Clearing the velocity stops any leftover inertia from moving the view away from the
        // target.
        scrollRect.velocity = Vector2.zero;
    }

    public void Depopulate()
    {
        if (populated || populateJob != null)
        {
            if (populateJob != null)
            {
                populateJob.Kill();
            }
            populateJob = null;

            foreach (Transform child in entryParent)
            {
                if (child != entryProto.transform && child != entryParent)
                {
                    Destroy(child.gameObject);
                }
            }

            populated = false;
        }
    }

    public float HorizontalNormalizedPosition()
    {
        return scrollRect.horizontalNormalizedPosition;
    }
}
