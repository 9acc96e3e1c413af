/*
 * Turns touches into two virtual thumbsticks: a touch starting on the left half of the screen
 * claims the move stick, and one on the right half claims the attack stick. Each stick stays tied
 * to its finger index until that finger lifts. EasyTouch events, subscribed in OnEnable, update
 * the start and current positions and move the on-screen origin and thumb markers. Gameplay reads
 * the sticks through the static MoveInput and AttackInput, which project both screen points onto a
 * horizontal plane and return the ground offset between them. Tapping the attack side without
 * dragging fires a one-off attack.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{

	[SerializeField] private GameObject leftThumb;
	[SerializeField] private GameObject leftOrigin;
	[SerializeField] private GameObject rightThumb;
	[SerializeField] private GameObject rightOrigin;

	[SerializeField] private Transform canvasOrigin;
	[SerializeField] private Transform canvasRight;
	[SerializeField] private Transform canvasTop;

	/// <summary>
	/// Set in Awake; a later instance replaces it.
	/// </summary>
	static InputManager inputManager = null;

	/// <summary>
	/// -1 means no finger owns the stick; otherwise it holds the EasyTouch finger index that
	/// claimed it.
	/// </summary>
	int moveIndex = -1;
	/// <summary>
	/// Normalized positions from 0 to 1 on each axis, used only to place the UI markers.
	/// </summary>
	static Vector2 moveStart;
	static Vector2 curMove;
	int attackIndex = -1;
	static Vector2 attackStart;
	static Vector2 curAttack;

	/// <summary>
	/// Limits how far a thumb marker may sit from its origin marker; SetScreenPos compares it in
	/// world units.
	/// </summary>
	private const float thumbUiRadius = 50f;
	Vector3 leftDefaultPos;
	Vector3 rightDefaultPos;


	const float buttonThresh = 0.1f;

	private float rightThumbAngle;
	private Vector3 rightThumbVector;

	private float leftThumbAngle;
	private Vector3 leftThumbVector;

	//my way of performing multiple touches at same time
	private static Vector3 moveStart_screen;
	/// <summary>
	/// Raw pixel positions; these, not the normalized ones, feed MoveInput and AttackInput.
	/// </summary>
	private static Vector3 attackStart_screen;
	private static Vector3 curMove_screen;
	private static Vector3 curAttack_screen;

	private Vector2 screenPos;
	private bool moveDragged;
	/// <summary>
	/// Static so the static query methods can read them, which means every instance shares them.
	/// </summary>
	private static bool attackDragged;
	private static bool holdingAttack;
	/// <summary>
	/// Time.time of the last attack release, which extends HoldingAttack by one second.
	/// </summary>
	private static float lastHoldTime;
	/// <summary>
	/// While set, MoveInput and AttackInput return zero, but touches are still tracked.
	/// </summary>
	private static bool freeze;


	public static InputManager Instance()
	{
		return inputManager;
	}


	void OnEnable()
	{
		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_Swipe += OnTouchMove;
		EasyTouch.On_TouchUp += OnTouchEnd;
	}


	/// <summary>
	/// Besides unsubscribing, clears the shared static stick state so a disabled manager leaves no
	/// stale input for the static queries.
	/// </summary>
	void OnDisable()
	{
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;

		curAttack = attackStart = moveStart = curMove = Vector2.zero;
		moveStart_screen = curMove_screen = attackStart_screen = curAttack_screen = Vector3.zero;
		moveIndex = attackIndex = -1;
		holdingAttack = attackDragged = false;
	}

	/// <summary>
	/// Removing a handler that is no longer attached does nothing, so repeating the OnDisable
	/// removals here is harmless.
	/// </summary>
	void OnDestroy()
	{
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;
	}

	void Awake()
	{
		inputManager = this;

		// Remembered so OnTouchEnd can snap the markers back to their resting spots.
		leftDefaultPos = leftThumb.transform.localPosition;
		rightDefaultPos = rightThumb.transform.localPosition;
	}

	void Start()
	{

		Reset();
	}

	public void Reset()
	{
		attackStart = moveStart = curMove = Vector2.zero;
		moveIndex = -1;
		attackIndex = -1;
	}

	/// <summary>
	/// Each side accepts one finger at a time, and further touches on that side are ignored until
	/// it lifts.
	/// </summary>
	void OnTouchStart(Gesture gesture)
	{
		var touchPos = gesture.NormalizedPosition();
		if (touchPos.x < 0.5f)
		{
			//left stick
			if (moveIndex == -1)
			{
				moveStart_screen = curMove_screen = gesture.position;
				moveStart = curMove = touchPos;
				moveIndex = gesture.fingerIndex;

				//set the little interface that appears
				leftOrigin.SetActive(true);
				leftThumb.SetActive(true);
				SetScreenPos(leftOrigin.transform, moveStart);
				SetScreenPos(leftThumb.transform, curMove, leftOrigin.transform, thumbUiRadius);
				moveDragged = false;
			}
		}
		else
		{
			//right stick
			if (attackIndex == -1)
			{
				attackStart_screen = curAttack_screen = gesture.position;
				attackStart = curAttack = touchPos;
				attackIndex = gesture.fingerIndex;

				//set the little interface that appears
				rightOrigin.SetActive(true);
				rightThumb.SetActive(true);
				SetScreenPos(rightOrigin.transform, attackStart);
				SetScreenPos(rightThumb.transform, curAttack, rightOrigin.transform, thumbUiRadius);
				moveDragged = false;

				holdingAttack = true;
			}
		}
	}

	void OnTouchMove(Gesture gesture)
	{
		var touchPos = gesture.NormalizedPosition();
		if (gesture.fingerIndex == moveIndex)
		{
			curMove_screen = gesture.position;
			curMove = touchPos;
			SetScreenPos(leftThumb.transform, curMove, leftOrigin.transform, thumbUiRadius);
			moveDragged = true;
		}
		else if (gesture.fingerIndex == attackIndex)
		{
			curAttack_screen = gesture.position;
			curAttack = touchPos;
			SetScreenPos(rightThumb.transform, curAttack, rightOrigin.transform, thumbUiRadius);
			attackDragged = true;

			// While the local player is on a dino, the right markers are hidden once dragging
			// starts; OnTouchEnd shows them again.
			if (rightThumb.activeSelf || rightOrigin.activeSelf)
			{
				//make it so that they stop looking at the cursors when they start shooting
				if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.IsOnDino())
				{
					rightThumb.SetActive(false);
					rightOrigin.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Releasing the move finger sends its markers back to rest. Releasing the attack finger also
	/// fires a single attack if it never dragged, and starts the one-second HoldingAttack window.
	/// </summary>
	public void OnTouchEnd(Gesture gesture)
	{
		if (gesture.fingerIndex == moveIndex)
		{
			moveIndex = -1;
			moveStart = curMove = Vector2.zero;
			moveStart_screen = curMove_screen = Vector3.zero;

			leftOrigin.transform.localPosition = leftThumb.transform.localPosition = leftDefaultPos;

		}
		else if (gesture.fingerIndex == attackIndex)
		{
			attackIndex = -1;
			attackStart = curAttack = Vector2.zero;
			attackStart_screen = curAttack_screen = Vector3.zero;

			rightOrigin.transform.localPosition = rightThumb.transform.localPosition = rightDefaultPos;

			if (NetworkedPlayer.myPlayer != null && !attackDragged)
			{
				NetworkedPlayer.myPlayer.FireOneOffAttack();
			}
			holdingAttack = false;
			attackDragged = false;
			lastHoldTime = Time.time;

			//reset the little contextual arrows
			rightOrigin.SetActive(true);
			rightThumb.SetActive(true);
		}
	}

	/// <summary>
	/// Example: the start ray hits (1, -10, 2) and the current ray hits (3, -10, 5), giving (2, 3).
	/// With no finger down, both screen points are zero, so the rays match and the result is (0,
	/// 0).
	/// </summary>
	public static Vector2 MoveInput()
	{
		var ret = Vector2.zero;

		if (freeze)
		{
			return ret;
		}

		// The normal points up and the plane passes through (0, -10, 0), so it is the plane y =
		// -10.
		Plane plane = new Plane(Vector3.up, Vector3.down * 10);

		// The camera's local position is scaled through ArCoreCameraScaler for the raycasts and
		// restored with the inverse afterwards. The restore must follow both raycasts, or the
		// scaled position would carry into later frames.
		if (GameController.arMode)
		{
			Camera.main.transform.localPosition = ArCoreCameraScaler.TransformPoint(Camera.main.transform.localPosition);
		}

		Vector3 start = Vector3.zero;
		float distance;
		Ray ray = Camera.main.ScreenPointToRay(moveStart_screen);
		// A ray parallel to the plane gives distance = 0, so that point collapses to the camera position.
		plane.Raycast(ray, out distance);
		start = ray.GetPoint(distance);

		Vector3 cur = Vector3.zero;
		ray = Camera.main.ScreenPointToRay(curMove_screen);
		plane.Raycast(ray, out distance);
		cur = ray.GetPoint(distance);

		if (GameController.arMode)
		{
			Camera.main.transform.localPosition = ArCoreCameraScaler.InverseTransformPoint(Camera.main.transform.localPosition);
		}

		// In AR play the hit points are moved into the play surface's local space, so the offset
		// is measured relative to that surface.
		if (ArMatchManager.inArMode)
		{
			start = ArPlaySurface.matrix.inverse.MultiplyPoint3x4(start);
			cur = ArPlaySurface.matrix.inverse.MultiplyPoint3x4(cur);
		}

		ret = new Vector2(cur.x - start.x, cur.z - start.z);

		return ret;
	}

	/// <summary>
	/// Example: an attack released at Time.time 10 keeps this true through 11.
	/// </summary>
	public static bool HoldingAttack()
	{
		return holdingAttack || Time.time <= lastHoldTime + 1f;
	}

	public static bool HoldingAttackStrict()
	{
		return holdingAttack;
	}

	public static bool AttackDragging()
	{
		return attackDragged;
	}

	/// <summary>
	/// Uses the same projection as MoveInput, applied to the attack stick's screen points.
	/// </summary>
	public static Vector2 AttackInput()
	{
		var ret = Vector2.zero;

		if (freeze)
		{
			return ret;
		}

		Plane plane = new Plane(Vector3.up, Vector3.down * 10);

		if (GameController.arMode)
		{
			Camera.main.transform.localPosition = ArCoreCameraScaler.TransformPoint(Camera.main.transform.localPosition);
		}

		Vector3 start, cur;
		float distance;
		Ray ray = Camera.main.ScreenPointToRay(attackStart_screen);
		plane.Raycast(ray, out distance);
		start = ray.GetPoint(distance);

		ray = Camera.main.ScreenPointToRay(curAttack_screen);
		plane.Raycast(ray, out distance);
		cur = ray.GetPoint(distance);

		if (GameController.arMode)
		{
			Camera.main.transform.localPosition = ArCoreCameraScaler.InverseTransformPoint(Camera.main.transform.localPosition);
		}

		if (ArMatchManager.inArMode)
		{
			start = ArPlaySurface.matrix.inverse.MultiplyPoint3x4(start);
			cur = ArPlaySurface.matrix.inverse.MultiplyPoint3x4(cur);
		}

		ret = new Vector2(cur.x - start.x, cur.z - start.z);

		return ret;
	}

	public static void Freeze()
	{
		freeze = true;
	}

	public static void Unfreeze()
	{
		freeze = false;
	}

	/// <summary>
	/// Places t at origin + (right − origin)·x + (top − origin)·y on the canvas, so (0.5, 0.5)
	/// lands halfway along both axes. With a constraint, the world-space offset from
	/// constraintTransform is shortened to constraintRadius while keeping its direction.
	/// </summary>
	private void SetScreenPos(Transform t, Vector2 pos, Transform constraintTransform = null, float constraintRadius = 0)
	{
		t.localPosition = canvasOrigin.localPosition + (canvasRight.localPosition - canvasOrigin.localPosition) * pos.x + (canvasTop.localPosition - canvasOrigin.localPosition) * pos.y;

		if (constraintTransform != null)
		{
			constraintVector = t.position - constraintTransform.position;
			if (constraintVector.magnitude > constraintRadius)
			{
				t.position = constraintTransform.position + constraintVector.normalized * constraintRadius;
			}
		}
	}

	/// <summary>
	/// Working value for SetScreenPos, kept as a field.
	/// </summary>
	private Vector3 constraintVector;

	/// <summary>
	/// Reverses SetScreenPos's mapping axis by axis, and InverseLerp clamps each result to the 0 to
	/// 1 range.
	/// </summary>
	private Vector2 GetScreenPos(Transform t)
	{
		return new Vector2(Mathf.InverseLerp(canvasOrigin.localPosition.x, canvasRight.localPosition.x, t.localPosition.x),
		Mathf.InverseLerp(canvasOrigin.localPosition.y, canvasTop.localPosition.y, t.localPosition.y));
	}
}
