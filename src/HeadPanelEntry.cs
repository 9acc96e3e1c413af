/*
 * Shows one head choice in the head panel. Populate creates the head model under the entry, strips
 * its shadows, moves it to the UI layer, shows a lock when needed and marks the saved head. Update
 * hides the entry's contents while it lies outside the visible scroll area. A press on an unlocked
 * entry saves the head, refreshes SoldierStand, closes the panel and selects this entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeadPanelEntry : MonoBehaviour
{
    [SerializeField]
    Transform headModelParent;
    [SerializeField]
    GameObject lockObject;
    [SerializeField]
    Text lockText;
    [SerializeField]
    HeadPanel headPanel;

    [SerializeField]
    GameObject selectedImage;
    [SerializeField]
    RectTransform scrollRect;
    [SerializeField]
    GameObject contents;
    [SerializeField]
    Image mainImage;

    string id = string.Empty;
    bool locked;
    int index;
    float lastX;
    bool shouldShow;

    private void Update()
    {
        // Visibility is recalculated only when the entry's world x has moved since the last frame.
        if (lastX != transform.position.x)
        {
            // The entry is shown while its x in scrollRect space is within 60% of the rect's
            // width, for example within ±600 for a width of 1000.
            shouldShow = Mathf.Abs(scrollRect.InverseTransformPoint(transform.position).x) <= (scrollRect.rect.width * 0.6f);
            if (shouldShow != contents.activeSelf)
            {
                contents.SetActive(shouldShow);
                mainImage.enabled = shouldShow;
            }
            lastX = transform.position.x;
        }
    }

    public void Populate(string headId, int index)
    {
        this.index = index;

        Head head = Head.Create(headId);
        if (head == null)
        {
            // When a head cannot be created, its entry is removed, but the other entries keep
            // their original indices.
            Destroy(gameObject);
            return;
        }

        head.transform.SetParent(headModelParent);
        head.transform.localPosition = Vector3.zero;
        head.transform.localRotation = Quaternion.Euler(0f, 15f, 0f);
        head.transform.localScale = Vector3.one;

        // This covers every MeshRenderer under the entry, the new head included.
        foreach (MeshRenderer meshRenderer in GetComponentsInChildren<MeshRenderer>())
        {
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        Util.SetLayerRecursively(head.gameObject, LayerMask.NameToLayer("UI"));

        if (head.IsUnlocked())
        {
            lockObject.SetActive(false);
            locked = false;
        }
        else
        {
            lockObject.SetActive(true);
            locked = true;
        }

        id = headId;
        if (string.Equals(Head.SelectedHeadId(), headId))
        {
            Select();
            // Head.Start calls ShowNormalHead after this method returns, so the shooting pose is
            // applied again at the end of the frame.
            StartCoroutine(SwitchHeadNextFrame(true));
        }
        else
        {
            Deselect();
        }
    }

    public void OnButtonPressed()
    {
        // Locked entries and entries with no head id only play the error feedback.
        if (!locked && !string.IsNullOrEmpty(id))
        {
            // This writes the same key that Head.Select uses, but skips that method's unlocked
            // check.
            PlayerPrefs.SetString("selectedHead", id);
            SoldierStand.Instance().Repopulate();
            SoundManager.PlaySound2D(GameSound.PerkSelect_Other, 1f);
            headPanel.gameObject.SetActive(false);

            foreach (HeadPanelEntry entry in headPanel.GetComponentsInChildren<HeadPanelEntry>())
            {
                entry.Deselect();
            }
            Select();
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
            InfoAnimController.Instance().ShowInfo("Open Costume Boxes to unlock");
        }
    }

    public void Select()
    {
        selectedImage.SetActive(true);
        SwitchHead(true);

        // Selecting also scrolls the panel so this entry's index comes into view.
        headPanel.ScrollToIndex(index);
    }

    public void Deselect()
    {
        selectedImage.SetActive(false);
        SwitchHead(false);
    }

    void SwitchHead(bool shooting)
    {
        Head head = GetComponentInChildren<Head>();
        if (head != null)
        {
            if (shooting)
            {
                head.ShowShootingHead();
            }
            else
            {
                head.ShowNormalHead();
            }
        }
    }

    IEnumerator SwitchHeadNextFrame(bool shooting)
    {
        yield return new WaitForEndOfFrame();
        Head head = GetComponentInChildren<Head>();

        if (head != null)
        {
            if (shooting)
            {
                head.ShowShootingHead();
            }
            else
            {
                head.ShowNormalHead();
            }
        }
    }
}
