/*
 * Bobs the object vertically, with local y = sin(time × speed) / 2, between −0.5 and 0.5.
 */
using UnityEngine;

public class HealEffect : MonoBehaviour
{
    [SerializeField]
    float speed;

    private void Update()
    {
        transform.localPosition = new Vector3(transform.localPosition.x, Mathf.Sin(Time.time * speed) / 2f, transform.localPosition.z);
    }
}
