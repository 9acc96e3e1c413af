/*
 * Scatters a burst of body pieces. SetColors tints the renderers of the top, middle and bottom
 * groups. Start throws every child rigidbody outward, detaches it and gives it its own lifetime,
 * then destroys the root object.
 */
using UnityEngine;

public class PlayerGibs : MonoBehaviour
{
	[SerializeField]
	GameObject[] topGibs;
	[SerializeField]
	GameObject[] middleGibs;
	[SerializeField]
	GameObject[] bottomGibs;
	[SerializeField]
	float seconds = 3.0f;

	public void SetColors( Color top, Color middle, Color bottom )
	{
		foreach( GameObject o in topGibs )
			foreach( Renderer renderer in o.GetComponentsInChildren<Renderer>() )
				renderer.material.color = top;

		foreach( GameObject o in middleGibs )
			foreach( Renderer renderer in o.GetComponentsInChildren<Renderer>() )
				renderer.material.color = middle;

		foreach( GameObject o in bottomGibs )
			foreach( Renderer renderer in o.GetComponentsInChildren<Renderer>() )
				renderer.material.color = bottom;
	}

	void Start()
	{
		foreach( Rigidbody rb in GetComponentsInChildren<Rigidbody>() )
		{
			rb.AddExplosionForce( 250, transform.position, 2 );
			rb.AddTorque( Random.rotation * Vector3.up * 150 );
			// Each piece is detached so it outlives the Destroy of the root. Lifetimes range over
			// seconds times 0.1 to 1.1, so 3 seconds gives 0.3 to 3.3 s.
			rb.transform.parent = null;
			Destroy( rb.gameObject, seconds * Random.Range( 0.1f, 1.1f ) );

		}

		Destroy ( gameObject );
	}
}
