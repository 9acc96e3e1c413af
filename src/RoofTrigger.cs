/*
 * Hides a set of roof panels while the observer player is inside this trigger and shows them again
 * when it leaves. Entering and leaving colliders are mapped to a NetworkedPlayer through
 * ColliderDictionaryManager, and only NetworkedPlayer.observerPlayer changes the count.
 * RegisterRoofPanels fills the panel list from Roof-layer colliders that overlap this object's box
 * colliders. Start destroys the GameObject as soon as it starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoofTrigger : MonoBehaviour
{
    [SerializeField]
    private GameObject[] roofPanels;

    /// <summary>
    /// Counts observer colliders currently inside. The panels hide when the count reaches 1 and
    /// show when it falls to 0 or below, where it is clamped back to 0.
    /// </summary>
    private int contacts = 0; // Total contacters

    NetworkedPlayer contactPlayer;

    void Start()
    {
        Destroy(gameObject);
    }

    public void OnTriggerEnter(Collider other)
    {
        if (ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out contactPlayer) && contactPlayer != null)
        {
            if (contactPlayer == NetworkedPlayer.observerPlayer)
                ++contacts;
        }

        // This check runs for any entering collider, so the panels are hidden again whenever the
        // count is exactly 1.
        if (contacts == 1)
            Hide();
    }

    public void OnTriggerExit(Collider other)
    {
        if (ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out contactPlayer) && contactPlayer != null)
        {
            if (contactPlayer == NetworkedPlayer.observerPlayer)
                --contacts;
        }

        if (contacts <= 0)
        {
            contacts = 0;
            Show();
        }
    }

    void Show()
    {
        for (int i = 0; i < roofPanels.Length; ++i)
        {
            roofPanels[i].gameObject.SetActive(true);
        }
    }

    void Hide()
    {
        for (int i = 0; i < roofPanels.Length; ++i)
        {
            roofPanels[i].gameObject.SetActive(false);
        }
    }

    public void RegisterRoofPanels()
    {
        Debug.LogFormat("Registering roof panels");
        List<GameObject> foundRoofPanels = new List<GameObject>();
        BoxCollider[] boxColliders = GetComponentsInChildren<BoxCollider>();
        for (int i = 0; i < boxColliders.Length; ++i)
        {
            // Each child box collider is tested with Physics.OverlapBox on the Roof layer only,
            // with trigger colliders included. Each hit object is added only once.
            Collider[] colliders = Physics.OverlapBox(transform.TransformPoint(boxColliders[i].center), boxColliders[i].size / 2, transform.rotation, 1 << LayerMask.NameToLayer("Roof"), QueryTriggerInteraction.Collide);
            for(int j = 0; j < colliders.Length; ++j)
            {
                if(!foundRoofPanels.Contains(colliders[j].gameObject))
                {
                    foundRoofPanels.Add(colliders[j].gameObject);
                    Debug.LogFormat("Adding {0}", colliders[j].gameObject.name);
                }
            }
        }
        Debug.LogFormat("Found {0} roof panels", foundRoofPanels.Count);
        roofPanels = foundRoofPanels.ToArray();
    }
}
