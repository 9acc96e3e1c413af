using UnityEngine;

/// <summary>
/// Has no behaviour of its own; it exists only as an attachable component.
/// </summary>
public class ClearFilterButton : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
