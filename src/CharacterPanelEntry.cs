/*
 * One card in the character panel. Populate builds a still preview of the head on its body, shows
 * the lock, and marks the card selected when its head is the stored choice. A head or body that
 * cannot be created removes the card. Pressing an unlocked card stores the head, refreshes the
 * menu character, closes the panel and moves the highlight; a locked card plays an error sound and
 * shows a hint.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanelEntry : MonoBehaviour {
    [SerializeField]
    private Transform bodyModelParent;

    [SerializeField]
    private GameObject lockObject;

    [SerializeField]
    private Text lockText;

    [SerializeField]
    private CharacterPanel characterPanel;

    [SerializeField]
    private GameObject selectedImage;

    [SerializeField]
    private RectTransform scrollRect;

    [SerializeField]
    private GameObject contents;
    
    [SerializeField]
    private Image mainImage;

    private bool locked;

    private int index;

    private string id = string.Empty;

    public void Populate(string headId, int index) {
        // Position in the panel, passed to ScrollToIndex when the card is selected.
        this.index = index;
        Head previewHead = Head.Create(headId);

        // The card deletes itself, but the panel has already counted it in totalIndices.
        if (previewHead == null) {
            Destroy(gameObject);
            return;
        }

        Body previewBody = previewHead.CreateBody();

        if (previewBody == null) {
            Destroy(previewHead.gameObject);
            Destroy(gameObject);
            return;
        }

        previewBody.RigHead(previewHead);
        previewBody.transform.SetParent(bodyModelParent);
        previewBody.transform.localPosition = Vector3.zero;
        // Turns the preview 15 degrees about the vertical axis inside its slot.
        previewBody.transform.localRotation = Quaternion.Euler(0, -15, 0);
        previewBody.transform.localScale = Vector3.one;

        // Covers every mesh in the card, not only the preview.
        foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>()) {
            r.receiveShadows = false;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        Util.SetLayerRecursively(previewBody.gameObject, LayerMask.NameToLayer("UI"));

        // Animators are switched off so the preview keeps a still pose.
        foreach (var an in previewBody.GetComponentsInChildren<Animator>()) {
            an.enabled = false;
        }

        if (previewHead.IsUnlocked()) {
            lockObject.SetActive(false);
            locked = false;
        } else {
            lockObject.SetActive(true);
            locked = true;
        }

        id = headId;

        if (string.Equals(Head.SelectedHeadId(), headId)) {
            // Select also scrolls the panel to this card; the shooting head is applied again once
            // the frame has ended.
            Select();
            StartCoroutine(SwitchHeadNextFrame(true));
        } else {
            Deselect();
        }
    }

    public void OnButtonPressed() {
        if (!locked && !string.IsNullOrEmpty(id)) {
            // The selection is stored in PlayerPrefs under "selectedHead"; Head.SelectedHeadId
            // reads it back.
            PlayerPrefs.SetString("selectedHead", id);
            SoldierStand.Instance().Repopulate();
            SoundManager.PlaySound2D(GameSound.Menu_Switch);
            characterPanel.gameObject.SetActive(false);
            CurrencyUI.Instance().transform.GetChild(0).gameObject.SetActive(true);
            MenuCharacter.Instance().CheckDoTutorial();
            // This card is selected only after the others are cleared; in the reverse order it
            // would end up deselected.
            foreach (CharacterPanelEntry entry in characterPanel.GetComponentsInChildren<CharacterPanelEntry>()) {
                entry.Deselect();
            }
            Select();
        } else {
            SoundManager.PlaySound2D(GameSound.Menu_Error);
            InfoAnimController.Instance().ShowInfo("Open Costume Boxes to unlock");
        }
    }

    public void Select() {
        selectedImage.SetActive(true);
        SwitchHead(true);
        characterPanel.ScrollToIndex(index);
    }

    public void Deselect() {
        selectedImage.SetActive(false);
        SwitchHead(false);
    }

    private void SwitchHead(bool shooting) {
        // Uses the first Head found under the card; nothing happens if there is none.
        Head head = GetComponentInChildren<Head>();
        if (head != null) {
            if (shooting) {
                head.ShowShootingHead();
            } else {
                head.ShowNormalHead();
            }
        }
    }

    private IEnumerator SwitchHeadNextFrame(bool shooting) {
        yield return new WaitForEndOfFrame();
        Head head = GetComponentInChildren<Head>();

        if (head != null) {
            if (shooting) {
                head.ShowShootingHead();
            } else {
                head.ShowNormalHead();
            }
        }
    }
}
