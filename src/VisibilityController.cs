/*
 * Feeds shader globals that reveal areas of the screen: one circle around the main player
 * (_PlayerVis) and up to ten decaying flash circles (_Flashes with _FlashesLength). Each circle is
 * packed as viewport x and y, with a squared radius in w. The static AddFlash forwards flashes to
 * the single instance registered in Awake. Update shrinks and prunes the flashes, then uploads
 * them every 0.1 seconds or at once when their count changes. The player circle refreshes every
 * 0.03 seconds. Outside play mode the component still runs and zeroes both globals.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class VisibilityController : MonoBehaviour {
    /// <summary>
    /// A flash whose radius shrinks linearly to zero and which follows its source player while that
    /// player is alive.
    /// </summary>
    public class VisFlash
    {
        public NetworkedPlayer sourcePlayer;
        public Vector3 position;
        public float radius;
        public float rateOfDecay;

		public VisFlash()
		{
		}

        public bool Update()
        {
            // MoveTowards never overshoots, so the radius stops at exactly 0. Radius 4 with decay
            // 2 lasts two seconds.
            radius = Mathf.MoveTowards(radius, 0, rateOfDecay * Time.deltaTime);
            if (sourcePlayer != null && sourcePlayer.IsAlive())
            {
                // The flash is centred one unit above the player's pivot, the same offset the
                // player circle uses.
                position = sourcePlayer.transform.position + Vector3.up;
            }
            // Returns true once the flash has expired; the caller then removes it.
            return radius <= 0;
        }
    }

    public static VisibilityController Instance
    {
        get { return _instance; }
    }

    private Camera _camera;

    /// <summary>
    /// Looks up Camera.main lazily and looks it up again if the cached camera has been destroyed.
    /// </summary>
    private Camera camera
    {
        get
        {
            if (_camera == null)
            {
                _camera = Camera.main;
            }

            return _camera;
        }
    }

    private const float flashRange = 10.0f;
    private NetworkedPlayer mainPlayer;
    private static VisibilityController _instance;
    private List<VisFlash> activeFlashes = new List<VisFlash>();
    private List<Vector4> vectors = new List<Vector4>();
    private Vector2 viewportPos;
    private Vector4[] vectorsArray = new Vector4[10];
    private float lastPlayerVisRadius = -1;
    private float playerSqrRadius = -1;
    private bool flashEnded;
    private int lastFlashesCount = 0;
    private float nextFlashesSetTime = 0;
    private const float flashesSetPeriod = .1f;
    private float nextPlayerVisTime = 0;
    private const float playerVisSetPeriod = .03f;

    void Awake()
    {
        _instance = this;
    }

    public static void SetMainPlayer(NetworkedPlayer player)
    {
        if (Instance != null)
        {
            Instance.mainPlayer = player;
        }
    }

    public static void AddFlash(NetworkedPlayer sourcePlayer, Vector3 position, float radius, float rateOfDecay)
    {
        if (Instance != null)
        {
            Instance.addFlash(sourcePlayer, position, radius, rateOfDecay);
        }
    }

    public void addFlash(NetworkedPlayer sourcePlayer, Vector3 position, float radius, float rateOfDecay)
    {
        // Drops flashes farther than 10 units from the main player, or any that arrive before a
        // main player is set.
        if (mainPlayer == null || Vector3.Distance(mainPlayer.transform.position, position) > flashRange)
        {
            return;
        }
        VisFlash weakest = null;
        for (int i = 0; i < activeFlashes.Count; i++)
        {
            // A source that already owns a flash is ignored rather than refreshed. Null-sourced
            // flashes skip this check and can stack.
            if (activeFlashes[i].sourcePlayer == sourcePlayer && sourcePlayer != null)
            {
                return;
            }
            if (weakest == null || activeFlashes[i].radius < weakest.radius)
            {
                weakest = activeFlashes[i];
            }
        }
        // Ten matches vectorsArray's length. When full, the new flash overwrites the one with the
        // smallest radius, even if that radius is larger than the new one.
        if (activeFlashes.Count < 10)
        {
            activeFlashes.Add(new VisFlash { sourcePlayer = sourcePlayer, position = position, radius = radius, rateOfDecay = rateOfDecay });
        }
        else if (weakest != null)
        {
            weakest.sourcePlayer = sourcePlayer;
            weakest.position = position;
            weakest.radius = radius;
            weakest.rateOfDecay = rateOfDecay;
        }
    }

    void Update()
    {
        if (!Application.isPlaying)
        {
            Shader.SetGlobalInt("_FlashesLength", 0);
            Shader.SetGlobalVector("_PlayerVis", Vector4.zero);
            return;
        }

        if (Time.time >= nextPlayerVisTime)
        {
            if (mainPlayer != null)
            {
                playerSqrRadius = mainPlayer.SqrVisRadius();
                // Skips the upload while both the current and last radius are zero.
                // lastPlayerVisRadius starting at -1 forces the first upload.
                if (playerSqrRadius != 0 || lastPlayerVisRadius != 0)
                {
                    // viewportPos is a Vector2, so the depth from WorldToViewportPoint is dropped.
                    viewportPos = camera.WorldToViewportPoint(mainPlayer.transform.position + Vector3.up);
                    Shader.SetGlobalVector("_PlayerVis", new Vector4(viewportPos.x, viewportPos.y, 0, playerSqrRadius));
                    lastPlayerVisRadius = playerSqrRadius;
                }
            }
            else if (lastPlayerVisRadius != 0)
            {
                Shader.SetGlobalVector("_PlayerVis", Vector4.zero);
                lastPlayerVisRadius = 0;
            }
            nextPlayerVisTime = Time.time + playerVisSetPeriod;
        }

        flashEnded = false;
        for (int i = 0; i < activeFlashes.Count; i++)
        {
            flashEnded |= activeFlashes[i].Update();
        }
        if (flashEnded)
        {
            // Removal waits until every flash has updated, so the loop's indices stay valid.
            activeFlashes.RemoveAll((vf) => vf.radius <= 0);
        }

        // Skips the upload unless 0.1 s have passed or the flash count has changed, so added or
        // expired flashes show at once.
        if (Time.time < nextFlashesSetTime && activeFlashes.Count == lastFlashesCount)
        {
            return;
        }

        vectors.Clear();
        for (int i = 0; i < activeFlashes.Count; i++)
        {
            viewportPos = camera.WorldToViewportPoint(activeFlashes[i].position);
            vectors.Add(new Vector4(viewportPos.x, viewportPos.y, 0, activeFlashes[i].radius*activeFlashes[i].radius));
        }

        // The length global is set only when the count changes. When the count falls to 0, the
        // array is not re-sent and length 0 hides the stale entries.
        if (vectors.Count != lastFlashesCount)
        {
            Shader.SetGlobalInt("_FlashesLength", vectors.Count);
            lastFlashesCount = vectors.Count;
        }

        if (vectors.Count > 0)
        {
            // Unused slots are zeroed so the fixed ten-element array never carries old flashes.
            for (int i = 0; i < vectorsArray.Length; i++)
            {
                if (i < vectors.Count)
                {
					vectorsArray[i] = vectors[i];
                }
                else
                {
					vectorsArray[i] = Vector4.zero;
                }
            }
            Shader.SetGlobalVectorArray("_Flashes", vectorsArray);
        }

		nextFlashesSetTime = Time.time + flashesSetPeriod;
    }

    /// <summary>
    /// Draws editor wireframes of each flash at its current position and radius.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        foreach (VisFlash flash in activeFlashes)
        {
            Gizmos.DrawWireSphere(flash.position, flash.radius);
        }
    }
}
