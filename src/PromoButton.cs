/*
 * This shows a cross-promotion button. Present, run from Start, counts sessions in PlayerPrefs. It
 * removes the object on the first session, when noAds is set or when there is no texture target.
 * Otherwise the object is kept across scenes with its renderers hidden, and two coroutines start.
 * FetchInfo downloads the icon and then the platform link, and shows the button only if both
 * arrive and that link has not already been pressed. DestroyIfIncomplete removes the object if the
 * icon has not arrived within 2 seconds. OnClick opens the link, records the press and removes the
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

public class PromoButton : MonoBehaviour
{
    public GameObject objectToTexture;

    public GameObject widget;

    /// <summary>
    /// True until the icon texture is applied. It is cleared before the link is downloaded, so the
    /// timeout covers only the icon.
    /// </summary>
    bool incomplete;

    /// <summary>
    /// Serializable data shapes: a promo holds specifications, each with app and platform ids and
    /// items with page and thumbnail addresses.
    /// </summary>
    [Serializable]
    public class Promo
    {
        public PromoSpecification[] promoSpecifications;
    }

    [Serializable]
    public class PromoSpecification
    {
        public int appId;
        public int platformId;

        [Serializable]
        public class PromoItem
        {
            public string productPageUrl;
            public string productThumbnailUrl;
        }
        public PromoItem[] promoItems;
    }
    /// <summary>
    /// Download addresses: one image used as the icon and one text file per platform whose contents
    /// are the link to open.
    /// </summary>
    public string textureQueryUrl = "https://www.garsarel.example/crossPromo/icon_GAMENAME.png";
    public string destinationQueryUrl_and = "https://www.garsarel.example/crossPromo/url_GAMENAME_and.txt";
    public string destinationQueryUrl_ios = "https://www.garsarel.example/crossPromo/url_GAMENAME_ios.txt";
    /// <summary>
    /// Stays empty until the link downloads, and OnClick does nothing while it is empty.
    /// </summary>
    string destinationUrl = string.Empty;

    public void Present()
    {
        // Incremented on every Present. On the first run it stores 1, so the button is removed
        // below.
        if (PlayerPrefs.HasKey("numSessions") == false)
        {
            PlayerPrefs.SetInt("numSessions", 1);
        }
        else
        {
            PlayerPrefs.SetInt("numSessions", PlayerPrefs.GetInt("numSessions") + 1);
        }

        if (PlayerPrefs.HasKey("promoLink") == false)
        {
            PlayerPrefs.SetString("promoLink", string.Empty);
        }

        if (PlayerPrefs.HasKey("promoPressed") == false)
        {
            PlayerPrefs.SetInt("promoPressed", 0);
        }

        if (objectToTexture == null || PlayerPrefs.GetInt("numSessions") <= 1 || PlayerPrefs.GetInt("noAds",0) == 1)
        {
            Destroy(gameObject);
            return;
        }
        // Kept across scene loads so the download coroutines can finish.
        DontDestroyOnLoad(gameObject);

        // The button stays invisible until both downloads succeed.
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = false;
        }

        incomplete = true;
        StartCoroutine(FetchInfo());
        StartCoroutine(DestroyIfIncomplete(2.0f));
    }

    IEnumerator DestroyIfIncomplete(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        if (incomplete)
        {
            Destroy(gameObject);
        }
    }

    IEnumerator FetchInfo()
    {
        // The iOS link address on iOS, the Android one elsewhere.
        string destUrl = Application.platform == RuntimePlatform.IPhonePlayer ? destinationQueryUrl_ios : destinationQueryUrl_and;

        WWW wwwTexture = new WWW(textureQueryUrl);
        yield return wwwTexture;
        // An error that is null or empty counts as success.
        if (wwwTexture.error == null || wwwTexture.error == string.Empty)
        {
            if (wwwTexture.texture != null)
            {
                objectToTexture.GetComponent<Renderer>().material.mainTexture = wwwTexture.texture;
                incomplete = false;

                WWW wwwDestination = new WWW(destUrl);
                yield return wwwDestination;
                if (wwwDestination.error == null || wwwDestination.error == string.Empty)
                {
                    if (wwwDestination.text != string.Empty)
                    {
                        destinationUrl = wwwDestination.text;

                        // A new link resets the pressed flag, so a changed promotion is shown even
                        // after the old one was clicked.
                        if (PlayerPrefs.GetString("promoLink") != destinationUrl)
                        {
                            PlayerPrefs.SetString("promoLink", destinationUrl);
                            PlayerPrefs.SetInt("promoPressed", 0);
                        }
                        else if (PlayerPrefs.GetInt("promoPressed") == 1)
                        {
                            Destroy(gameObject);
                            yield break;
                        }

                        Renderer[] renderers = GetComponentsInChildren<Renderer>();
                        for (int i = 0; i < renderers.Length; i++)
                        {
                            renderers[i].enabled = true;
                        }
                        widget.SetActive(true);
                        GetComponent<Animation>().Play();
                        yield break;
                    }
                }
                // Every failure path removes the object.
                Destroy(gameObject);
                yield break;
            }
        }
        Destroy(gameObject);
    }

    public void OnClick()
    {
        if (destinationUrl == string.Empty) { return; }
        Application.OpenURL(destinationUrl);
        // Once pressed, the same link is hidden in later sessions.
        PlayerPrefs.SetInt("promoPressed", 1);
        Destroy(gameObject);
    }

    public void OnKill()
    {
        Destroy(gameObject);
    }

    private void Start()
    {
        Present();
    }

    private void OnEnable()
    {
        // The widget is off whenever the object is enabled or disabled. Only FetchInfo turns it
        // on.
        widget.SetActive(false);
    }

    private void OnDisable()
    {
        widget.SetActive(false);
    }
}
