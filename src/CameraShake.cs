/*
 * Shakes the camera in a coroutine, offsetting its local position and rotation from the values
 * captured in Awake. The offsets come from Perlin noise, scaled by strength and faded by
 * settleCurve over the duration. Both Shake and the coroutine do nothing in AR mode. When the time
 * is up, the camera is put back at its captured pose; overlapping shakes each write the transform
 * every frame.
 */
using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour {
    [SerializeField]
    private Transform cameraTransform;

    [SerializeField]
    private float maxLocalTranslation;
    
    [SerializeField]
    private float maxLocalRotation;
    
    [SerializeField]
    private AnimationCurve settleCurve;

    private Vector3 defaultPosition;
    private Quaternion defaultRotation;
    
    private void Awake() {
        defaultPosition = cameraTransform.localPosition;
        defaultRotation = cameraTransform.localRotation;
    }
    
    public void Shake(float strength, float duration) {
        if (GameController.arMode) {
            return;
        }
        StartCoroutine(ShakeOverTime(strength, duration));
    }
    
    private IEnumerator ShakeOverTime(float strength, float duration) {
        if (GameController.arMode) {
            yield break;
        }
        // Strength is clamped to 0..1 first, e.g. strength 0.5 with maxLocalTranslation 0.2 gives
        // offsets of up to 0.1.
        var maxPosition = Mathf.Lerp(0, maxLocalTranslation, Mathf.Clamp01(strength));
        var maxAngle = Mathf.Lerp(0, maxLocalRotation, Mathf.Clamp01(strength));

        var startTime = Time.time;
        var endTime = Time.time + duration;

        // Random offsets into the noise give each axis, and each shake, its own pattern.
        var perlinPositionOffsets = new Vector3(UnityEngine.Random.Range(0f, 100f), 
            UnityEngine.Random.Range(0f, 100f), UnityEngine.Random.Range(0f, 100f));
        
        var perlinRotationOffsets = new Vector3(UnityEngine.Random.Range(0f, 100f), 
            UnityEngine.Random.Range(0f, 100f), UnityEngine.Random.Range(0f, 100f));
        
        while (Time.time < endTime) {
            // The curve is sampled at the elapsed fraction 0..1 of the duration, so its shape sets
            // how the shake dies down.
            var settleMultiplier = settleCurve.Evaluate(Mathf.InverseLerp(startTime, endTime, Time.time));
            
            // PerlinNoise returns roughly 0..1, which is mapped here to -max..max; the factor 20
            // on time sets how fast the camera wobbles.
            cameraTransform.localPosition = defaultPosition + new Vector3(
                settleMultiplier * Mathf.Lerp(-maxPosition, maxPosition, Mathf.PerlinNoise(perlinPositionOffsets.x + Time.time * 20f, 0)),
                settleMultiplier * Mathf.Lerp(-maxPosition, maxPosition, Mathf.PerlinNoise(perlinPositionOffsets.y + Time.time * 20f, 0)),
                settleMultiplier * Mathf.Lerp(-maxPosition, maxPosition, Mathf.PerlinNoise(perlinPositionOffsets.z + Time.time * 20f, 0)));
            
            cameraTransform.localRotation = 
                Quaternion.Euler(settleMultiplier * Mathf.Lerp(-maxAngle, maxAngle, Mathf.PerlinNoise(perlinRotationOffsets.x + Time.time * 20f, 0)),
                settleMultiplier * Mathf.Lerp(-maxAngle, maxAngle, Mathf.PerlinNoise(perlinRotationOffsets.y + Time.time * 20f, 0)),
                    settleMultiplier * Mathf.Lerp(-maxAngle, maxAngle, Mathf.PerlinNoise(perlinRotationOffsets.z + Time.time * 20f, 0))) * 
                defaultRotation;
            
            yield return new WaitForEndOfFrame();
        }

        cameraTransform.localPosition = defaultPosition;
        cameraTransform.localRotation = defaultRotation;
    }
}
