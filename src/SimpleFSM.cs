using UnityEngine;

/// <summary>
/// A state machine on a behaviour. Assigning state, even the same one again, exits the current
/// state (killing its jobs) and enters the new one. An assignment made while a state is being
/// entered or exited runs once that finishes, so jobs added after it still go to the state being
/// entered and are killed by the change.
/// </summary>
public abstract class SimpleFSM : MonoBehaviour {
	State current, next;
	bool changing, pending;

	protected State state {
		get { return current; }
		set {
			next = value;
			pending = true;
			if (changing) return;
			changing = true;
			try {
				while (pending) {
					pending = false;
					if (current != null) ExitState(current);
					current = next;
					if (current != null) EnterState(current);
				}
			} finally {
				changing = false;
			}
		}
	}

	protected abstract void EnterState(State stateEntered);

	protected virtual void ExitState(State stateExited) {
		stateExited.ClearJobs();
	}
}
