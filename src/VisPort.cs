/*
 * Positions, turns and scales a porthole shape to follow an observer on the horizontal plane.
 * Update measures the flat distance and direction from NetworkedPlayer.observerTransform to the
 * shape. It hides the shape beyond 12 units or when the observer is behind the straight direction.
 * Otherwise it eases scale, rotation and position toward targets derived from that angle. While
 * hidden and far away, the full check runs only once per screenCheckCadence. Start destroys the
 * shape's object and this component when the object starts.
 */
using UnityEngine;

public class VisPort : MonoBehaviour
{
    private const float minDist = 0f;
    private const float maxDist = 5f;
    [SerializeField] private Transform visShape; // The gameobject or mesh that becomes the visibility porthole.
    [SerializeField] private bool large = true; // Whether ports pair with Large or Small beams.
    private int prevLeftIndex = -1;
    private int prevRightIndex = -1;
    private Vector3 noSize;
    private Vector3 fullSize;
    private Vector3 straight;
    private Quaternion straightRot;
    private float sizeParam;
    private float angle;
    private Vector3 leftPosition;
    private Vector3 rightPosition;
    private const float largeShift = 1.2f;
    private const float smallShift = 1.0f;
    private float leftAngle;
    private float rightAngle;
    private Quaternion angleTarget;
    private Vector3 scaleTarget;
    private bool prevHidden;
    private bool hidden;
    private float sqrDist;
    private float observerAngle;
    private const float maxSqrDist = 12f * 12f; // When distance between the port and observer exceeds this value, the port is hidden
    private float nextScreenCheck;
    private bool offScreen;
    private float screenCheckCadence;

    void Start()
    {
        Destroy(visShape.gameObject);
        Destroy(this);
    }

    void Update()
    {
        if (NetworkedPlayer.observerTransform == null)
        {
            return;
        }

        // A far-away port skips the full check until nextScreenCheck, forcing its scale to zero in
        // the meantime.
        if (hidden && offScreen)
        {
            if (Time.time < nextScreenCheck)
            {
                if (visShape.localScale != Vector3.zero)
                {
                    visShape.localScale = Vector3.zero;
                }
                return;
            }
            nextScreenCheck = Time.time + screenCheckCadence;
        }

        prevHidden = hidden;
        hidden = false;

        // Only x and z count, so height differences are ignored. The distance is compared squared
        // to avoid a square root.
        sqrDist = Vector2.SqrMagnitude(new Vector2(NetworkedPlayer.observerTransform.position.x - visShape.transform.position.x, NetworkedPlayer.observerTransform.position.z - visShape.transform.position.z));
        if (sqrDist > maxSqrDist)
        {
            hidden = true;
            offScreen = true;
            nextScreenCheck = Time.time + screenCheckCadence;
        }
        else
        {
            offScreen = false;
            // The dot product is 1 when the flat direction from observer to port lies along
            // straight, 0 side-on, and negative from behind. A negative value hides the port.
            sizeParam = Vector3.Dot(new Vector3(visShape.transform.position.x - NetworkedPlayer.observerTransform.position.x, 0, visShape.transform.position.z - NetworkedPlayer.observerTransform.position.z).normalized, straight);
            if (sizeParam < 0)
            {
                sizeParam = 0;
                hidden = true;
            }
            else
            {
                // Size falls with distance: a dot of 1 at 5 units gives 0.5. From 10 to 12 units
                // the factor turns negative, and Vector3.Lerp clamps it to noSize.
                sizeParam *= 1 - Mathf.Sqrt(sqrDist) / 10f;
            }
        }

        if (!hidden)
        {
            // The negated signed angle around world up aims the shape. Through InverseLerp(90,
            // -90) it also slides the shape from leftPosition at 90 degrees to rightPosition at
            // -90, halfway at 0.
            observerAngle = -Util.AngleSigned(new Vector3(visShape.transform.position.x - NetworkedPlayer.observerTransform.position.x, 0, visShape.transform.position.z - NetworkedPlayer.observerTransform.position.z), straight, Vector3.up);
            angleTarget = Quaternion.Euler(0, observerAngle, 0) * straightRot;
            scaleTarget = Vector3.Lerp(noSize, fullSize, sizeParam);
            visShape.localScale = Vector3.Lerp(visShape.localScale, scaleTarget, 5 * Time.deltaTime);
            // On the first visible frame after being hidden, the rotation snaps instead of
            // slerping from a stale angle.
            if (prevHidden)
            {
                visShape.localRotation = angleTarget;

                visShape.position = Vector3.Lerp(visShape.position, Vector3.Lerp(leftPosition, rightPosition, Mathf.InverseLerp(90, -90, observerAngle)), 5 * Time.deltaTime);
            }
            else
            {
                visShape.localRotation = Quaternion.Slerp(visShape.localRotation, angleTarget, 5 * Time.deltaTime);
                visShape.position = Vector3.Lerp(visShape.position, Vector3.Lerp(leftPosition, rightPosition, Mathf.InverseLerp(90, -90, observerAngle)), 5 * Time.deltaTime);
            }
        }
        else if (visShape.localScale != Vector3.zero)
        {
            // Hidden ports shrink at twice the rate that visible ones grow.
            visShape.localScale = Vector3.Lerp(visShape.localScale, Vector3.zero, 10 * Time.deltaTime);
        }
    }

    public void Clear()
    {
    }

    public void Precompute()
    {
        Clear();
    }
}
