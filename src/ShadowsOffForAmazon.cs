/*
 * An empty component; it declares no members and adds no behavior.
 */
using UnityEngine;

public class ShadowsOffForAmazon : MonoBehaviour
{
}
