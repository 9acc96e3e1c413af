/*
 * Lets the player tap a map panel to choose a spawn point, and shows other players' markers on it.
 * Map coordinates are fractions: x runs from the origin anchor toward the right anchor, and y runs
 * toward the top anchor. A tap is normalised and snapped by the arena to a walkable spot, which is
 * sent as the spawn. The main marker then glides to that spot in Update. A random spawn is chosen
 * once the local player exists.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SpawnSelector : MonoBehaviour, IPointerClickHandler {
    [SerializeField]
    private SpawnMarker[] markers;

    [SerializeField]
    private RectTransform origin;
    [SerializeField]
    private RectTransform top;
    [SerializeField]
    private RectTransform right;
    [SerializeField]
    private RectTransform marker;
    [SerializeField]
    private Text myName;

    private static SpawnSelector _instance;
    public static SpawnSelector Instance {
        get {
            return _instance;
        }
    }

    private Vector3 markerTarget = Vector3.zero;
    /// <summary>
    /// Holds the last world position of each other-player marker, so the tap animation plays only
    /// when a marker moves. Each entry is seeded far above the map so that the first SetMarker for
    /// each index animates.
    /// </summary>
    private Vector3[] markerPositions;
    void Awake() {
        _instance = this;
    }
    void Start() {
        if (!MatchManager.isInTutorial)
        {
            markerPositions = new Vector3[markers.Length];
            for (int i = 0; i < markerPositions.Length; ++i)
            {
                markerPositions[i] = Vector3.up * 1000;
            }
        }

        StartCoroutine(SetSpawnWhenMyPlayerExists());

        AdController.Instance().ShowBannerAd();
        myName.text = PlayerPrefs.GetString("playerName", string.Empty);


    }

    private IEnumerator SetSpawnWhenMyPlayerExists() {
        // Polls once per frame until the local player exists, then picks a random point anywhere
        // on the map.
        while (NetworkedPlayer.myPlayer == null)
        {
            yield return null;
        }

        SetSpawn(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)));
    }

    private void OnDisable()
    {
        AdController.Instance().HideBannerAd();
    }
    public void SetMainMarkerColor(Color color, string myName) {
        marker.GetComponent<SpawnMarker>().Colorize(color, myName);
    }
    public void HideMarker(int index) {
        // Indices beyond the marker pool are ignored, so extra players get no marker.
        if (index >= markers.Length) {
            return;
        }
        if (markers[index].gameObject.activeSelf) {
            markers[index].gameObject.SetActive(false);
        }
    }

    public void SetMarker(int index, Vector3 worldPosition, Color color, string playerName) {
        if (index >= markers.Length) {
            return;
        }

        Vector3 normalizedPosition = Arena.Current().WorldPositionToNormalizedPosition(worldPosition);

        markers[index].Colorize(color, playerName);
        // Each axis offsets from the origin by that fraction of the origin-to-anchor vector. For
        // example, x 0.5 and y 0.25 land halfway toward the right anchor and a quarter of the way
        // toward the top.
        markers[index].GetComponent<RectTransform>().localPosition = origin.localPosition
            + Vector3.Lerp(Vector3.zero, right.localPosition - origin.localPosition, normalizedPosition.x)
            + Vector3.Lerp(Vector3.zero, top.localPosition - origin.localPosition, normalizedPosition.y);
        if (markerPositions[index] != worldPosition) {
            markers[index].GetComponent<Animator>().SetTrigger("Tap");
        }
        markerPositions[index] = worldPosition;
        if (!markers[index].gameObject.activeSelf) {
            markers[index].gameObject.SetActive(true);
        }
    }

    public void OnPointerClick(PointerEventData eventData) {

        Vector2 normalizedPosition = NormalizedPosition(eventData.pressPosition);
        
        // Finally set the spawn position
       SetSpawn(normalizedPosition);
        marker.GetComponent<Animator>().SetTrigger("Tap");
        SoundManager.PlaySound2D(GameSound.Gameplay_Player_Spawn);
        
        
    }

    private void SetSpawn(Vector2 normalizedPosition) {
        Vector2 spawnPosition;
        // The arena's return value is sent as the spawn. The out value, in normalised map units,
        // becomes the marker's glide target, while the marker first jumps to the tapped point.
        NetworkedPlayer.SetMySpawnPosition(Arena.Current().NormalizedPositionToWalkablePosition(normalizedPosition, out spawnPosition, E_NAV_GROUP.SMALL));

        // start lerping the marker to the position selected.
        markerTarget = origin.localPosition
            + Vector3.Lerp(Vector3.zero, right.localPosition - origin.localPosition, spawnPosition.x)
            + Vector3.Lerp(Vector3.zero, top.localPosition - origin.localPosition, spawnPosition.y);

        // set the position selected
        marker.localPosition = origin.localPosition
                + Vector3.Lerp(Vector3.zero, right.localPosition - origin.localPosition, normalizedPosition.x)
                + Vector3.Lerp(Vector3.zero, top.localPosition - origin.localPosition, normalizedPosition.y);
        if (!marker.gameObject.activeSelf) {
            marker.gameObject.SetActive(true);
        }
    }

    private Vector2 NormalizedPosition(Vector2 screenPoint) {
        Vector2 orig = new Vector2(origin.position.x, origin.position.y);
        Vector2 upVec = new Vector2(top.position.x, top.position.y);
        Vector2 rightVec = new Vector2(right.position.x, right.position.y);

        Vector3 tapOffset = screenPoint - orig;

        // Project our mouse location onto the right and up (or whatever x, y space we're in).
        Vector3 projRight = Vector3.Project(tapOffset, rightVec - orig);
        Vector3 projTop = Vector3.Project(tapOffset, upVec - orig);

        // Each coordinate is the length of the tap offset projected onto an axis, divided by that
        // axis's length. For example, a tap 50 pixels along a 200-pixel right axis gives x 0.25.
        return new Vector2(projRight.magnitude / Vector3.Distance(orig, rightVec), projTop.magnitude / Vector3.Distance(orig, upVec));

    }

    void Update() {
        if (marker.localPosition != markerTarget) {
            // Covers 10 times deltaTime of the remaining distance each frame, about one sixth at
            // 60 fps, so the marker eases in smoothly.
            marker.localPosition = Vector3.Lerp(marker.localPosition, markerTarget, 10 * Time.deltaTime);
        }
    }
}
