/*
 * Fills a scroll list with one entry per head from PrefabFactory when enabled, building two
 * entries per frame behind a loading cover and bar. It then scrolls to the selected head and
 * re-enables dismissal. populated and populateJob record whether a build has finished or is
 * running; Depopulate, run on every disable, destroys the entries.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanel : MonoBehaviour {
    [SerializeField]
    private Transform entryParent;
    
    [SerializeField]
    private CharacterPanelEntry entryProto;
    
    [SerializeField]
    private Button dismissButton;
    
    [SerializeField]
    private ScrollRect scrollRect;
    
    [SerializeField]
    private Image loadingBar;
    
    [SerializeField]
    private GameObject loadingCover;

    private bool populated;

    private int totalIndices;

    private Job populateJob;
    
    private void Awake() {
        // The prototype stays hidden; each clone is activated after Instantiate.
        entryProto.gameObject.SetActive(false);
    }

    /// <summary>
    /// OnDisable also stops a build that is still running and removes its partial entries, so the
    /// next enable builds the list anew.
    /// </summary>
    private void OnEnable() {
        if (!populated) {
            if (populateJob != null) {
                populateJob.Kill();
            }

            populateJob = new Job(Populate());
        }
    }

    private void OnDisable() {
        Depopulate();
    }

    private IEnumerator Populate() {
        loadingCover.SetActive(true);
        loadingBar.fillAmount = 0;
        dismissButton.enabled = false;
        PrefabFactory.PrefabEntry[] headEntries = PrefabFactory.Instance.headEntries;

        int selectedIndex = 0;

        // Set before any entry is built, so ScrollToIndex calls made during the build use the full
        // count.
        totalIndices = headEntries.Length;

        for (int i = 0; i < headEntries.Length; i++) {
            CharacterPanelEntry entry = Instantiate(entryProto, entryParent);
            entry.gameObject.SetActive(true);
            entry.Populate(headEntries[i].id, i);
            if (string.Equals(Head.SelectedHeadId(), headEntries[i].id)) {
                selectedIndex = i;
            }
            // A single head fills the bar at once rather than dividing by zero.
            loadingBar.fillAmount = headEntries.Length > 1 ? (float) i / (headEntries.Length-1) : 1;
            // Yields after even indices, so entries are built two per frame: ten heads take five
            // frames.
            if (i % 2 == 0) {
                yield return new WaitForEndOfFrame();
            }
        }
        
        yield return new WaitForEndOfFrame();
        ScrollToIndex(selectedIndex);
        
        yield return new WaitForEndOfFrame();
        loadingCover.SetActive(false);
        dismissButton.enabled = true;
        populated = true;
    }

    public void ScrollToIndex(int index) {
        // The first two and last two entries pin the scroll to its ends. Between them the index
        // maps linearly, e.g. with 10 entries, index 5 gives InverseLerp(2, 7, 5) = 0.6.
        if (index <= 1) {
            scrollRect.horizontalNormalizedPosition = 0;
        } else if (index >= totalIndices - 2) {
            scrollRect.horizontalNormalizedPosition = 1;
        } else {
            scrollRect.horizontalNormalizedPosition = 
                Mathf.Lerp(0, 1, Mathf.InverseLerp(2, totalIndices - 3, index));
        }
        // Clears leftover scroll momentum so the position just set is kept.
        scrollRect.velocity = Vector2.zero;
    }

    public void Depopulate() {
        if (populated || populateJob != null) {
            if (populateJob != null) {
                populateJob.Kill();
            }
            populateJob = null;

            foreach (Transform child in entryParent) {
                // Skips the hidden prototype, which sits under the same parent; Destroy takes
                // effect at the end of the frame.
                if (child != entryProto.transform && child != entryParent) {
                    Destroy(child.gameObject);
                }
            }
            populated = false;
        }
    }

    public float HorizontalNormalizedPosition() {
        return scrollRect.horizontalNormalizedPosition;
    }
}
