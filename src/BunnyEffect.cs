/*
 * Plays a lobbed projectile from a shooter to a target. DoEffect starts a coroutine only when both
 * players exist and are alive. The coroutine moves a pooled projectile along an arc and follows
 * the target while it lives, then swaps the projectile for a pooled explosion and plays the sound.
 */
using System.Collections;
using UnityEngine;

public class BunnyEffect : MonoBehaviour {
    [SerializeField] private GameObject projectile;
    [SerializeField] private GameObject explosion;
    [SerializeField] private AnimationCurve arc;
    [SerializeField] private AudioSource explosionSound;

    public void DoEffect(NetworkedPlayer target, NetworkedPlayer shooter) {
        if (target != null && shooter != null && target.IsAlive() && shooter.IsAlive()) {
            StartCoroutine(EffectCoroutine(target, shooter));
        }
    }

    private IEnumerator EffectCoroutine(NetworkedPlayer target, NetworkedPlayer shooter) {
        if (target == null || shooter == null || !target.IsAlive() || !shooter.IsAlive()) {
            yield break;
        }

        Vector3 endPos = target.transform.position;
        Vector3 startPos = shooter.transform.position;
        Vector3 heightOffset = Vector3.up * 0.5f;

        Vector3 curPos = startPos;

        float t = 0;

        GameObject proj = ObjectPoolManager.CreatePooled(projectile, startPos + heightOffset,
            Quaternion.LookRotation(endPos - startPos));

        while (t < 1) {
            yield return new WaitForEndOfFrame();
            
            if (target != null && target.IsAlive()) {
                endPos = target.transform.position;
            }
            
            // t rises by 1.2 per second, so a flight takes about 0.83 seconds whatever the
            // distance.
            t += Time.deltaTime * 1.2f;
            curPos = Vector3.Lerp(startPos, endPos, t);

            float totalDist = Vector3.Distance(startPos, endPos);
            float curDist = Vector3.Distance(startPos, curPos);

            // Height is the arc curve at the fraction of distance covered, times 6, plus the 0.5
            // base; a curve value of 0.5 halfway gives 3.5 units.
            heightOffset = (arc.Evaluate(curDist / totalDist) * 6 + 0.5f) * Vector3.up;

            proj.transform.position = curPos + heightOffset;
        }

        ObjectPoolManager.DestroyPooled(proj);
        ObjectPoolManager.CreatePooled(explosion, curPos + heightOffset, Quaternion.identity);

        if (explosionSound != null) {
            explosionSound.Play();
        }
    }
}
