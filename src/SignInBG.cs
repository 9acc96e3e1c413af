/*
 * Dismiss deactivates the GameObject that carries this component.
 */
using UnityEngine;

public class SignInBG : MonoBehaviour
{
    public void Dismiss()
    {
        gameObject.SetActive(false);
    }
}
