/*
 * Runs a bot player as a state machine built on SimpleFSM. Each time `state` is assigned,
 * EnterState attaches coroutine jobs to the new state. These jobs scan for enemies and pickups
 * with overlap spheres, steer through aiPlayer.SetDestination, and move to other states by
 * assigning `state` again. Outside calls (Hit, TeammateHit, TeammateAttacking, Die, Berzerk) also
 * switch state. The jobs coordinate through shared fields: the current target, targetPickup,
 * returnState (where loot and heal states go back to) and the timers lastHit, lastShootTime,
 * nextFlee and noDinosUntil. Per-bot traits are rolled at random in OnEnable, so bots on the same
 * team behave differently.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using Photon;
using ExitGames.Client.Photon;

public class AIController : SimpleFSM {

	/// <summary>
	/// The controlled player: every read of health, every movement order and every network RPC goes
	/// through it, and most jobs stop or skip their work while it is null.
	/// </summary>
	[SerializeField] private AIPlayer aiPlayer;

	[HideInInspector] public Vector2 fireDirection = Vector2.zero;

	/// <summary>
	/// Physics layers queried by the overlap-sphere scans: players for targeting, fleeing and
	/// anti-posse checks, pickups for looting.
	/// </summary>
	[SerializeField] private LayerMask targetMask;
	[SerializeField] private LayerMask pickupsMask;

	[SerializeField] private Text debugText;

	/// <summary>
	/// Current enemy, changed only through SetTarget so the switch cooldown, reporting and
	/// smoothing reset are applied.
	/// </summary>
	[HideInInspector] public NetworkedPlayer target;
	/// <summary>
	/// Pickup chosen by LookForPickups and consumed by Loot; reset to null when the bot aborts the
	/// pickup.
	/// </summary>
	[HideInInspector] public IWorldPickup targetPickup;
	/// <summary>
	/// lastHit and lastShootTime are times; when both are more than 5 s old, the distance-keeping
	/// jobs circle the target instead of holding a range.
	/// </summary>
	private float lastHit;
	private float lastTargetChange;
	/// <summary>
	/// Range rolled between 3 and 8 units each time a new target is accepted; used on foot when no
	/// melee distance applies.
	/// </summary>
	private float preferredDistance;
	/// <summary>
	/// Ring buffer of the last 10 hit times, written at hitTimeIndex and counted against
	/// definitionOfRecent in Hit.
	/// </summary>
	private float[] recentHitTimes = new float[10];
	private int hitTimeIndex;
	private bool doesFlee;
	private bool doesRetreat;
	/// <summary>
	/// Per-bot traits rolled in OnEnable: the window that counts as recent hits, and the health
	/// fraction below which the bot may flee.
	/// </summary>
	private float definitionOfRecent;
	private float fleeThreshold;
	private float lastShootTime;
	/// <summary>
	/// State that Heal, Loot and postLootState go back to, saved by HealIfNecessary and
	/// LookForPickups before they switch away.
	/// </summary>
	private State returnState;
	/// <summary>
	/// Coin flip passed to the wander loop's node lookups.
	/// </summary>
	private bool conservativeZonePlayer;
	/// <summary>
	/// Random value from 0 to 1 that IsPickupWorthwhile uses to decide which non-gun pickups are
	/// worth a detour.
	/// </summary>
	private float lootiness;

	/// <summary>
	/// Earliest time a new flee may start; before it, the flee paths retreat instead.
	/// </summary>
	private float nextFlee;

	/// <summary>
	/// Last target sent to the master client, so the same target is not reported twice in a row.
	/// </summary>
	private NetworkedPlayer lastReportedTarget = null;

	/// <summary>
	/// True only during the pickup animation in Loot; the loot-state target callback skips its
	/// state change while it is set.
	/// </summary>
	private bool pickingUp = false;

	/// <summary>
	/// noDinosUntil is set 10 s ahead after a forced dismount to block dinosaur pickups. wantsDino
	/// is re-rolled by DinoDesire.
	/// </summary>
	private float noDinosUntil;
	private bool wantsDino;

	/// <summary>
	/// Preallocated 10-slot buffers so the non-alloc overlap queries create no garbage; at most 10
	/// colliders per query are examined.
	/// </summary>
	Collider[] colliderArray_antiPosse = new Collider[10];
    Collider[] colliderArray_lookForPickups = new Collider[10];
	Collider[] colliderArray_flee = new Collider[10];
	Collider[] colliderArray_watchForTargets = new Collider[10];

	protected State idleState = new State("idle");
	protected State wanderState = new State("wander");

	protected State attackState = new State("attacking");
	protected State retreatState = new State("retreating");
	protected State fleeState = new State("fleeing");
	protected State lootState = new State("looting");

	protected State deadState = new State("dead");
	
	protected State healState = new State("healing");
	protected State lootGunState = new State("looting gun");

	protected State centerState = new State("centering");

	protected State postLootState = new State("post looting");

	protected State pushState = new State("pushing");

	protected State berzerkState = new State("berzerking");

	protected State warpathState = new State("warpath");

	protected State lockedState = new State("locked");

	/// <summary>
	/// Clears the jobs attached to the current state, which stops all of its coroutines.
	/// </summary>
	public void KillAllJobs() {
		if (state != null) {
			state.ClearJobs();
		}
	}
	
	/// <summary>
	/// Switching to a different non-null target happens only when forced or after the 3-second
	/// cooldown; for example, with lastTargetChange at 10, a call at 12 is ignored unless force is
	/// set. A null target always clears at once.
	/// </summary>
	private void SetTarget(NetworkedPlayer target, bool force = false, bool report = true) {
		// Same target: returns before the smoothed aim is reset, so repeated calls don't disturb
		// aiming.
		if (this.target == target)
			return;
		if (target == null) {
			this.target = null;
			lastReportedTarget = null;
		} else if (force || Time.time > lastTargetChange + 3) {
			this.target = target;
			lastTargetChange = Time.time;
			preferredDistance = UnityEngine.Random.Range(3f, 8f);
			// Sends the master client the bot's and the target's view IDs, once for each newly
			// accepted target, and only when report is set.
			if (report && target != lastReportedTarget && aiPlayer != null && aiPlayer.photonView != null && target != null && target.photonView != null) {
				MatchManager.Instance().photonView.RPC("ReportTarget", PhotonNetwork.masterClient, aiPlayer.photonView.viewID, target.photonView.viewID);
				lastReportedTarget = target;
			}
		}
		// Runs even when the cooldown refused the change, so any call with a different target
		// resets the smoothed aim.
		if (aiPlayer != null) {
			aiPlayer.ZeroSmoothedTarget();
		}
	}

	private void ClearTarget() {
		SetTarget(null);
	}

	/// <summary>
	/// Starts idle and rolls this bot's traits each time it is enabled; for example, fleeThreshold
	/// 0.45 means fleeing is considered below 45% of max health.
	/// </summary>
	void OnEnable() {
		state = idleState;
		doesRetreat = true;
		doesFlee = true;
		definitionOfRecent = UnityEngine.Random.Range(1.5f, 3f);
		fleeThreshold = UnityEngine.Random.Range(0.3f, 0.6f);
		conservativeZonePlayer = UnityEngine.Random.Range(0, 2) != 0;
		lootiness = UnityEngine.Random.value;
	}

	/// <summary>
	/// Reacts to damage: records the hit time, targets the hitter, and picks retreat, flee or
	/// attack from health and the hit rate. Teammate hits are ignored entirely.
	/// </summary>
	public void Hit(NetworkedPlayer hitter) {
		if (aiPlayer == null) {
			return;
		}
		if (hitter != null && aiPlayer.IsTeammate(hitter)) {
			return;
		}

		recentHitTimes[hitTimeIndex] = Time.time;
		// Wraps after 10 entries, so the buffer always holds the ten most recent hits.
		hitTimeIndex = (hitTimeIndex + 1) % recentHitTimes.Length;
		
		// Fleeing, healing, pushing and gun-looting are committed states; hits don't change the
		// state or target while in them.
		if (state != fleeState && state != healState && state != pushState && state != lootGunState) {

			// Not forced: the cooldown in SetTarget can keep the old target even though the state
			// changes below.
			SetTarget(hitter, false, false);

			if (aiPlayer.health < aiPlayer.maxHealth && aiPlayer.NeedsGun()) {
				state = retreatState;
			}
			
			// Flee applies only when the hitter has at least twice this bot's health. Flee is
			// chosen only if the bot needs a gun and the nextFlee cooldown has passed; otherwise
			// the bot retreats.
			if (doesFlee && aiPlayer.health < fleeThreshold * aiPlayer.maxHealth && hitter != null && hitter.health >= aiPlayer.health * 2)
			{
				if (Time.time < nextFlee || !aiPlayer.NeedsGun()) {
					state = retreatState;
				} else {
					state = fleeState;
				}
			} else if (doesRetreat && state != retreatState)
			{
				// Counts hits within definitionOfRecent. For example, with a window of 2 s at time
				// 10, hits at 8.5, 9, 9.4 and 9.9 make four, which triggers the branch below.
				int hits = 0;
				for (int i = 0; i < recentHitTimes.Length; i++) {
					if (Time.time - recentHitTimes[i] <= definitionOfRecent) {
						hits++;
					}
				}
				if (hits >= 4) {
					if (aiPlayer.NeedsGun()) {
						state = fleeState;
					} else if (aiPlayer.health > 0.4f) {
						if (state != attackState) {
							state = attackState;
						}
					} else {
						state = retreatState;
					}
				}
			}
		}

		lastHit = Time.time;
	}

	/// <summary>
	/// When a teammate is hit by an enemy within 20 units that is closer than the current target,
	/// the bot takes that enemy as a push target.
	/// </summary>
	public void TeammateHit(NetworkedPlayer hitter) {
		if (aiPlayer == null) {
			return;
		}
		if (hitter == null || aiPlayer.IsTeammate(hitter)) {
			return;
		}
		
		if (state != fleeState && state != healState && state != pushState && state != lootGunState) {

			if (Vector3.Distance(transform.position, hitter.transform.position) > 20f) {
				return;
			}
			// Compares squared distances, which orders the two the same as real distances without
			// square roots.
			if (target == null || Vector3.SqrMagnitude(transform.position - target.transform.position) > Vector3.SqrMagnitude(transform.position - hitter.transform.position)) {
				SetTarget(hitter, false, false);
				state = pushState;
			}
		}
	}
	
	/// <summary>
	/// Same rule as TeammateHit, keyed on the enemy a teammate is attacking rather than on who hit
	/// it.
	/// </summary>
	public void TeammateAttacking(NetworkedPlayer attackTarget) {
		if (aiPlayer == null) {
			return;
		}
		if (attackTarget == null || aiPlayer.IsTeammate(attackTarget)) {
			return;
		}

		if (state != fleeState && state != healState && state != pushState && state != lootGunState) {

			if (Vector3.Distance(transform.position, attackTarget.transform.position) > 20f) {
				return;
			}
			if (target == null || Vector3.SqrMagnitude(transform.position - target.transform.position) > Vector3.SqrMagnitude(transform.position - attackTarget.transform.position)) {
				Debug.LogFormat("{0} HELPING TEAMMATE AGAINST TARGET {1}!", aiPlayer.name, attackTarget.name);
				SetTarget(attackTarget, false, false);
				state = pushState;
			}
		}
	}

	public void Die() {
		state = deadState;
	}

	/// <summary>
	/// Warpath is used only while this bot is being spectated; most states check this on entry and
	/// redirect there.
	/// </summary>
	public bool ShouldWarpath() {
		if (aiPlayer != null && aiPlayer.spectated) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Four watchdog jobs are added first in every entered state: stuck movement, dinosaur
	/// dismount, dinosaur desire and movement lock. Each block after that adds the jobs for one
	/// state. The returns after a redirect keep later blocks from adding their jobs to whichever
	/// state `state` now refers to.
	/// </summary>
	protected override void EnterState(State stateEntered)
    {
		if (aiPlayer == null) {
			return;
		}

		// Runs before the dead check, so the label shows the requested state even when the bot is
		// redirected to dead.
		aiPlayer.SetStateString(stateEntered.name);
		
		if (stateEntered != deadState && aiPlayer.isDead) {
			state = deadState;
			return;
		}
		
		state.AddJob(new Job(MovementFailsafe(), true));
		state.AddJob(new Job(DinoDismount(), true));
		state.AddJob(new Job(DinoDesire(), true));
		state.AddJob(new Job(WaitForLock(), true));

		// Checks each second and leaves the locked state for wander once movement is unlocked and
		// the bot is alive.
		if (stateEntered == lockedState) {
			ClearTarget();
			state.AddJob(new Job(DoPeriodically(1f, 1f, () => {
				if (aiPlayer != null && aiPlayer.IsAlive() && !aiPlayer.MovementLocked()) {
					state = wanderState;
				}
			}), true));
		}

		if (stateEntered == idleState) {
			ClearTarget();
			state.AddJob(new Job(DoPeriodically(1f, 1f, () => {
				if (aiPlayer != null && aiPlayer.IsAlive()) {
					state = wanderState;
				}
			}), true));
			return;
		}
		
		if (stateEntered == wanderState) {
			ClearTarget();
			if (ShouldWarpath()) {
				state = warpathState;
				return;
			}
			state.AddJob(new Job(Wander(), true));
			// On each enemy sighting: flee or retreat when weak against a much healthier target,
			// attack at 40% of max health or more (or always if the bot never retreats), otherwise
			// retreat.
			state.AddJob(new Job(WatchForTargets(() => {
				if (aiPlayer != null && aiPlayer.health < fleeThreshold * aiPlayer.maxHealth && target.health >= aiPlayer.health * 2 && doesFlee && aiPlayer.NeedsGun()) {
					if (Time.time < nextFlee) {
						if (aiPlayer != null && aiPlayer.health < 0.4f) {
							state = retreatState;
						}
					} else {
						state = fleeState;
					}
				} else if ((aiPlayer != null && aiPlayer.health >= 0.4f * aiPlayer.maxHealth) || !doesRetreat) {
					state = attackState;
				} else {
					state = retreatState;
				}
			}), true));
			// The gun-only filter is fixed by NeedsGun at the moment wander is entered.
			state.AddJob(new Job(LookForPickups((aiPlayer != null && aiPlayer.NeedsGun())), true));
			state.AddJob(new Job(KeepInPlayZone(), true));
			state.AddJob(new Job(HealIfNecessary(), true));
			state.AddJob(new Job(TeamSeparation(), true));
		}
		
		if (stateEntered == attackState) {
			if (ShouldWarpath()) {
				state = warpathState;
				return;
			}
			// In EXPERIENCED games a bot away from real players retreats instead of attacking.
			if (MatchManager.Instance().gameType == GameType.EXPERIENCED && aiPlayer != null && !aiPlayer.nearRealPeople) {
				state = retreatState;
			} else {
				// Resetting these timers keeps KeepPreferredDistance from starting to circle as
				// soon as the attack begins.
				lastHit = Time.time;
				lastShootTime = Time.time;
				state.AddJob(new Job(AntiPosse(), true));
				state.AddJob(new Job(TeamSeparation(), true));
				state.AddJob(new Job(KeepPreferredDistance(), true));
				// Drops to wander once the target is gone, dead or over 13 units away, and
				// refreshes lastShootTime while the bot is firing.
				state.AddJob(new Job(DoPeriodically(1f, 1f, () => {
					if (this != null && aiPlayer != null) {
						if (target == null || target.isDead || Vector3.Distance(transform.position, target.transform.position) > 13) {
							state = wanderState;
						} else if (aiPlayer.IsFiring()) {
							lastShootTime = Time.time;
						}
					}
				}), true));
				// A bot without a gun doesn't stay in attack: it flees, or retreats while the flee
				// cooldown runs.
				if (aiPlayer != null && aiPlayer.NeedsGun()) {
					if (Time.time < nextFlee) {
						state = retreatState;
					} else {
						state = fleeState;
					}
				}
				// Only HARD and higher difficulties chase a weakened target with PushIfNecessary.
				if (GameController.difficulty >= Difficulty.HARD) {
					state.AddJob(new Job(PushIfNecessary(), true));
				}
			}
		}

		if (stateEntered == pushState) {
			if (ShouldWarpath()) {
				state = warpathState;
				return;
			}
			lastHit = Time.time;
			lastShootTime = Time.time;
			state.AddJob(new Job(AntiPosse(), true));
			state.AddJob(new Job(TeamSeparation(), true));
			state.AddJob(new Job(CloseDistance(), true));
			// Unlike attack, push has no range limit; it ends only when the target is gone or
			// dead.
			state.AddJob(new Job(DoPeriodically(1f, 1f, () => {
				if (this != null && aiPlayer != null) {
					if (target == null || target.isDead) {
						state = wanderState;
					} else if (aiPlayer.IsFiring()) {
						lastShootTime = Time.time;
					}
				}
			}), true));
		}

		if (stateEntered == retreatState) {
			if (ShouldWarpath()) {
				state = warpathState;
				return;
			}
			state.AddJob(new Job(KeepAwayFromTarget(), true));
			// Every 2 to 5 s, a coin flip chooses wander or, if a target exists, attack.
			state.AddJob(new Job(DoPeriodically(2f, 5f, () => {
				if (UnityEngine.Random.Range(0, 2) == 0) {
					state = wanderState;
				} else {
					if (target != null) {
						state = attackState;
					} else {
						state = wanderState;
					}
				}
			}), true));
			state.AddJob(new Job(HealIfNecessary(), true));
			if (aiPlayer != null && aiPlayer.NeedsGun()) {
				state.AddJob(new Job(LookForPickups(true), true));
			}
			// After a random 2 to 5 s, a bot that still needs a gun moves from retreat to flee.
			state.AddJob(new Job(WaitThenDo(UnityEngine.Random.Range(2f, 5f), () => {
				if (aiPlayer != null && aiPlayer.NeedsGun()) {
					state = fleeState;
				}
			}), true));

			// A gun-less bot whose flee cooldown has passed flees right away.
			if (Time.time >= nextFlee && aiPlayer != null && aiPlayer.NeedsGun()) {
				state = fleeState;
			}

			if (GameController.difficulty >= Difficulty.HARD) {
				state.AddJob(new Job(PushIfNecessary(), true));
			}
			state.AddJob(new Job(TeamSeparation(), true));
		}

		if (stateEntered == fleeState) {
			if (ShouldWarpath()) {
				state = warpathState;
				return;
			}

			// Fleeing keeps no target, so hits and teammate calls can't retarget while the flee
			// runs.
			ClearTarget();

			state.AddJob(new Job(Flee(), true));
			if (aiPlayer != null && aiPlayer.NeedsGun()) {
				state.AddJob(new Job(LookForPickups(true), true));
			}
			state.AddJob(new Job(TeamSeparation(), true));
		}

		if (stateEntered == lootState) {
			// A mounted bot can't loot, so it returns to wandering.
			if (aiPlayer != null && aiPlayer.IsOnDino()) {
				state = wanderState;
				return;
			}
			state.AddJob(new Job(Loot(), true));
			state.AddJob(new Job(WatchForTargets(() => {
				if (!pickingUp) {
					// Same choice as in wander, but with a 75% health bar for attacking, and it is
					// skipped while the pickup animation runs.
					if (aiPlayer != null && aiPlayer.health < fleeThreshold * aiPlayer.maxHealth && target.health >= aiPlayer.health * 2 && doesFlee && aiPlayer.NeedsGun()) {
						if (Time.time < nextFlee) {
							state = retreatState;
						} else {
							state = fleeState;
						}
					} else if ((aiPlayer != null && aiPlayer.health >= 0.75f * aiPlayer.maxHealth) || !doesRetreat) {
						state = attackState;
					} else {
						state = retreatState;
					}
				}
			}), true));
			state.AddJob(new Job(TeamSeparation(), true));
		}

		if (stateEntered == healState) {
			state.AddJob(new Job(Heal(), true));
		}
		
		if (stateEntered == lootGunState) {
			if (aiPlayer != null && aiPlayer.IsOnDino()) {
				state = wanderState;
				return;
			}
			state.AddJob(new Job(Loot(), true));
			state.AddJob(new Job(TeamSeparation(), true));
		}
		
		// Short pause after a pickup before returnState resumes; harder difficulty pauses less,
		// for example 0.2 s on PRO. An enemy seen during the pause triggers attack or retreat at
		// even odds.
		if (stateEntered == postLootState) {
			if (ShouldWarpath()) {
				state = warpathState;
				return;
			}
			float waitTime = 2f;
			switch (GameController.difficulty) {
				case Difficulty.EASY:
				waitTime = 2.5f;
				break;
				case Difficulty.MEDIUM:
				waitTime = 2f;
				break;
				case Difficulty.HARD:
				waitTime = 1f;
				break;
				case Difficulty.PRO:
				waitTime = 0.2f;
				break;
			}
			state.AddJob(new Job(WaitThenDo(waitTime, () => {
				state = returnState;
			}), true));
			state.AddJob(new Job(WatchForTargets(() => {
				if (aiPlayer != null) {
					if (UnityEngine.Random.Range(0, 2) == 0) {
						state = attackState;
					} else {
						state = retreatState;
					}
				}
			}), true));
		}

		if (stateEntered == centerState) {
			if (ShouldWarpath()) {
				state = warpathState;
				return;
			}
			state.AddJob(new Job(Center(), true));
			state.AddJob(new Job(WatchForTargets(() => {
				if (aiPlayer != null && aiPlayer.health < fleeThreshold * aiPlayer.maxHealth && target.health >= aiPlayer.health * 2 && doesFlee && aiPlayer.NeedsGun()) {
					if (Time.time < nextFlee) {
						state = retreatState;
					} else {
						state = fleeState;
					}
				} else if ((aiPlayer != null && aiPlayer.health >= 0.4f * aiPlayer.maxHealth) || !doesRetreat) {
					state = attackState;
				} else {
					state = retreatState;
				}
			}), true));
			state.AddJob(new Job(HealIfNecessary(), true));
		}

		if (stateEntered == berzerkState) {
			if (ShouldWarpath()) {
				state = warpathState;
				return;
			}
			state.AddJob(new Job(GoBerzerk(), true));
			state.AddJob(new Job(TeamSeparation(), true));
		}

		if (stateEntered == warpathState) {
			if (aiPlayer != null) {
				// Forced, so the nearest enemy is taken at once despite the cooldown.
				SetTarget(aiPlayer.GetNearestEnemy(), true, false);
			}
			state.AddJob(new Job(WarpathTargets(), true));
			state.AddJob(new Job(AntiPosse(), true));
			state.AddJob(new Job(TeamSeparation(), true));
			state.AddJob(new Job(KeepPreferredDistance(), true));
			state.AddJob(new Job(HealIfNecessary(), true));
			if (aiPlayer != null && aiPlayer.NeedsGun()) {
				state.AddJob(new Job(LookForPickups(true), true));
			}
			state.AddJob(new Job(LootAfterKill(), true));
		}

		if (stateEntered == deadState) {
			ClearTarget();
			// We don't place any jobs associated with the dead state!
		}
    }
	
	protected override void ExitState(State stateExited)
    {
        base.ExitState(stateExited);
    }

	/// <summary>
	/// Only fighting states can go berserk, and never on EASY.
	/// </summary>
	public void Berzerk() {
		if (state == attackState || state == retreatState || state == pushState) {
			if (GameController.difficulty > Difficulty.EASY) {
				state = berzerkState;
			}
		}
	}

	/// <summary>
	/// Watches for the target changing from alive to dead. About 1 s after a kill it runs one
	/// pickup search. oldAlive starts false, so a target that is already dead or missing doesn't
	/// trigger it.
	/// </summary>
	private IEnumerator LootAfterKill() {
		bool oldAlive = false;
		while (true) {
			bool newAlive = target != null ? target.IsAlive() : false;
			if (!newAlive && newAlive != oldAlive) {
				yield return new WaitForSeconds(1f);
				state.AddJob(new Job(LookForPickups(false, true), true));
				yield return new WaitForSeconds(1f);
			}
			oldAlive = newAlive;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Every 2 to 5 s, takes the nearest enemy in the world if there is no target. Otherwise it
	/// takes the closest live non-teammate within 10 units, forced past the cooldown.
	/// </summary>
	private IEnumerator WarpathTargets() {
		ColliderDictionaryManager dm = ColliderDictionaryManager.Instance;
		while (true) {
			if (target == null && aiPlayer != null) {
				SetTarget(aiPlayer.GetNearestEnemy(), true, false);
			} else {
				NetworkedPlayer closestPlayer = null;
				float closestDistance = Mathf.Infinity;
				int numResults = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_watchForTargets, targetMask);
				if (numResults > colliderArray_watchForTargets.Length) {
					numResults = colliderArray_watchForTargets.Length;
				}
				for (int i = 0; i < numResults; i++) {
					NetworkedPlayer player;
					if (dm.TryGet<NetworkedPlayer>(colliderArray_watchForTargets[i], out player)) {
						if (player == null || player == aiPlayer || !player.IsAlive() || player.isDead || player.IsTeammate(aiPlayer)) {
							continue;
						}
						float dist = Vector3.SqrMagnitude(player.transform.position - transform.position);
						if (dist < closestDistance) {
							closestPlayer = player;
							closestDistance = dist;
						}
					}
				}
				if (closestPlayer != null) {
					SetTarget(closestPlayer, true, false);
				}
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
		}
	}

	/// <summary>
	/// Holds the target seen at entry and polls each frame. It returns to wander once that target
	/// dies or is replaced, or is null from the start.
	/// </summary>
	private IEnumerator GoBerzerk() {
		NetworkedPlayer berzerkTarget = target;
		state.AddJob(new Job(BerzerkDistance(), true));
		while (berzerkTarget != null && berzerkTarget == target && berzerkTarget.IsAlive()) {
			yield return new WaitForEndOfFrame();
		}
		state = wanderState;
	}
	
	/// <summary>
	/// Every 1 to 2 s, pushes when the target's health is at most 0.3 while the bot has at least
	/// 0.5 and a gun, then stops.
	/// </summary>
	private IEnumerator PushIfNecessary() {
		while (true) {
			yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
			if (target != null && target.health <= 0.3f && aiPlayer != null && aiPlayer.health >= 0.5f && !aiPlayer.NeedsGun()) {
				state = pushState;
				yield break;
			}
		}
	}

	/// <summary>
	/// Checks whether to heal at a pace set by difficulty, from 2 to 6 s on EASY and MEDIUM down to
	/// 1 s on PRO. Before healing it saves the current state so Heal can return to it.
	/// </summary>
	private IEnumerator HealIfNecessary() {
		while (true) {
			switch (GameController.difficulty) {
				case Difficulty.EASY:
				case Difficulty.MEDIUM:
				yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 6f));
				break;
				case Difficulty.HARD:
				yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
				break;
				case Difficulty.PRO:
				yield return new WaitForSeconds(1f);
				break;
			}
			if (aiPlayer != null && aiPlayer.ShouldHeal()) {
				returnState = state;
				state = healState;
				yield break;
			}
		}
	}

	private IEnumerator Center() {
		while (true) {
			if (aiPlayer != null) {
				aiPlayer.SetDestination(PlayAreaWall.playZoneCenter);
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
		}
	}

	/// <summary>
	/// Stops by setting the destination to its own position, uses a health item after 0.5 s, then
	/// returns to the saved state 1 s later.
	/// </summary>
	private IEnumerator Heal() {
		if (aiPlayer != null) {
			aiPlayer.SetDestination(transform.position);
		}
		yield return new WaitForSeconds(0.5f);
		if (aiPlayer != null) {
			aiPlayer.UseHealth();
		}
		yield return new WaitForSeconds(1f);
		state = returnState;
	}

	/// <summary>
	/// Every 0.1 s, checks live AI teammates within 3 units. If a teammate has a higher view ID,
	/// this bot's stutterStepMultiplier is set to 0, so in each close pair only the lower-ID bot is
	/// changed. The teammate list is read once, when the job starts.
	/// </summary>
	private IEnumerator TeamSeparation() {
		List<AIPlayer> aiTeammates = MatchManager.Instance().AITeammates(aiPlayer);
		
		if (aiTeammates == null) {
			yield break;
		}
			
		while (true) {
			if (aiPlayer != null && aiPlayer.photonView != null) {
				foreach(AIPlayer mate in aiTeammates) {

					if (mate == null || mate.photonView == null || !mate.IsAlive()) {
						continue;
					}

					if (Vector3.Distance(aiPlayer.transform.position, mate.transform.position) > 3f)
					{
						continue;
					}
					if (mate.photonView.viewID > aiPlayer.photonView.viewID)
					{
						//fix a stutter series
						aiPlayer.stutterStepMultiplier = 0f;
					}
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Every 3 to 5 s, switches to a non-teammate within 2 units that is closer than half the
	/// distance to the current target. For example, with the target 6 units away, an enemy at 1.5
	/// units qualifies (1.5 &lt; 3). The switch is subject to the cooldown.
	/// </summary>
	private IEnumerator AntiPosse() {
		ColliderDictionaryManager dm = ColliderDictionaryManager.Instance;
		while (true) {
			yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 5f));
			if (this == null || aiPlayer == null) {
				yield break;
			}
			if (target != null && target.IsAlive()) {
				int numResults = Physics.OverlapSphereNonAlloc(transform.position, 2f, colliderArray_antiPosse, targetMask, QueryTriggerInteraction.Ignore);
				if (numResults > colliderArray_antiPosse.Length) {
					numResults = colliderArray_antiPosse.Length;
				}
				for (int i = 0; i < numResults; i++) {
					NetworkedPlayer player;
					if (dm.TryGet<NetworkedPlayer>(colliderArray_antiPosse[i], out player)) {
						if (player != null && player != aiPlayer && player.IsAlive()) {
							if (Vector3.Distance(transform.position, player.transform.position) < 0.5f * Vector3.Distance(transform.position, target.transform.position)) {
								if (aiPlayer != null && aiPlayer.IsTeammate(player)) {
									continue;
								}
								SetTarget(player, false, true);
								// Only the first qualifying player from the scan is considered.
								break;
							}
						}
					}
				}
			}
		}
	}
	
	public bool TargetingDino() {
		if (targetPickup == null) {
			return false;
		}
		return targetPickup.GetWorldDinosaur() != null;
	}

	/// <summary>
	/// Walks to targetPickup, checking every 0.1 s until within 1 unit (the squared distance is
	/// compared to 1). It aborts if the bot mounts a dinosaur or the pickup disappears or leaves
	/// the play area. At the pickup it plays an animation for everyone, asks the master client to
	/// grant the item, then enters postLootState.
	/// </summary>
	private IEnumerator Loot() {
		
		if (targetPickup == null || targetPickup.IsHidden() || !PlayAreaWall.IsInArea(targetPickup.GetPosition())) {
			targetPickup = null;
			state = returnState;
			yield break;
		}
		
		if (aiPlayer != null) {
			aiPlayer.SetDestination(targetPickup.GetPosition());
		} else {
			yield break;
		}
		//While far, move towards
		while (this != null && Vector3.SqrMagnitude(transform.position - targetPickup.GetPosition()) > 1f) {
			if (aiPlayer != null && aiPlayer.IsOnDino()) {
				targetPickup = null;
				state = wanderState;
				yield break;
			}
			if (targetPickup == null || targetPickup.IsHidden() || !PlayAreaWall.IsInArea(targetPickup.GetPosition())) {
				if (returnState != null) {
					state = returnState;
				} else {
					state = wanderState;
				}
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		//And then pickup!
		if (this != null && targetPickup != null && !targetPickup.IsHidden() && Vector3.SqrMagnitude(transform.position - targetPickup.GetPosition()) <= 1f) {
			// Set before the stop and the waits so the loot-state sighting callback doesn't pull
			// the bot away in the middle of a pickup.
			pickingUp = true;
			aiPlayer.SetDestination(transform.position);
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
			
			WorldPickup worldPickup = targetPickup.GetWorldPickup();
			
			if (worldPickup != null) {
				aiPlayer.photonView.RPC(worldPickup is WeaponPickup ? "PickupGunAnim" : "PickupOtherAnim", PhotonTargets.All);
			}
			yield return new WaitForSeconds(0.5f);
			

			if (worldPickup != null && worldPickup.photonView != null) {
				if (worldPickup is CratePickup) {
					bool pickedUpGun = false;
					// From a crate, a bot that needs a gun takes the first non-melee weapon
					// inside. Otherwise, or if there is none, it takes the first item.
					if (aiPlayer.NeedsGun()) {
						foreach(WorldPickup contentPickup in ((CratePickup)worldPickup).contents) {
							if (contentPickup is WeaponPickup && (((WeaponPickup)contentPickup).gunDescriptor != null && ((WeaponPickup)contentPickup).gunDescriptor.type != Weapon.Type.MELEE)) {
								contentPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[] { aiPlayer.photonView.viewID });
								pickedUpGun = true;
								break;
							}
						}
					}
					if (!pickedUpGun && ((CratePickup)worldPickup).contents.Count > 0) {
						((CratePickup)worldPickup).contents[0].photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[] { aiPlayer.photonView.viewID });
					}
				} else {
					worldPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[] { aiPlayer.photonView.viewID });
				}
			}
			
			yield return new WaitForSeconds(0.5f);

			state = postLootState;
			pickingUp = false;

		} else {
			state = wanderState;
		}

		yield break;
	}

	/// <summary>
	/// Scans 10 units for pickups and makes the nearest valid one targetPickup. In gun mode it
	/// accepts only needed weapons, crates holding a needed gun, or a wanted dinosaur when the
	/// dismount cooldown is over, and returns to wander afterwards. Otherwise it accepts worthwhile
	/// pickups inside the play area and returns to the current state. A mounted bot never searches.
	/// </summary>
	private IEnumerator LookForPickups(bool findGun = false, bool singleIteration = false) {

		if (aiPlayer != null && aiPlayer.IsOnDino()) {
			yield break;
		}

		bool loop = true;

		// loop starts true and is cleared at once, so in single-iteration mode the body runs once,
		// waits, and then exits.
		while (!singleIteration || loop) {
			loop = false;
			
			if (aiPlayer == null) {
				yield break;
			}
			if (aiPlayer.IsOnDino()) {
				yield break;
			}

			IWorldPickup closestPickup = null;
			float closestDistance = Mathf.Infinity;
			int numResults = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_lookForPickups, pickupsMask);

			if (numResults > colliderArray_lookForPickups.Length) {
				numResults = colliderArray_lookForPickups.Length;
			}

			for (int i = 0; i < numResults; i++) {
				IWorldPickup iwp;
				if (Arena.TryGetIWorldPickupFromCollider(colliderArray_lookForPickups[i], out iwp)) {
					if (iwp != null) {
						if (findGun) {
							WeaponPickup wp = iwp as WeaponPickup;
							CratePickup cp = iwp as CratePickup;
							WorldDinosaur wd = iwp as WorldDinosaur;
							
							if (wd != null && Time.time <= noDinosUntil) {
								Debug.LogFormat("NO DINOS UNTIL");
								continue;
							}
							
							bool foundSomething = false;
							if (wp != null) {
								if (wp.IsHidden() || (!aiPlayer.NeedsGunType(wp.GetGunType()))) {
									continue;
								}
								iwp = wp;
								foundSomething = true;
							}
							if (cp != null) {
								if (cp.IsHidden() || !aiPlayer.NeedsGunFromCrate(cp)) {
									continue;
								}
								iwp = cp;
								foundSomething = true;
							}
							if (wd != null) {
								if (wd.IsHidden() || aiPlayer.IsOnDino() || !wantsDino) {
									continue;
								}
								iwp = wd;
								foundSomething = true;
							}
							if (!foundSomething) {
								continue;
							}
						} else {
							if (iwp == null || iwp.IsHidden() || !aiPlayer.IsPickupWorthwhile(iwp, lootiness) || !PlayAreaWall.IsInArea(iwp.GetPosition())) {
								continue;
							}
						}

						if (iwp != null) {
							float dist = Vector3.SqrMagnitude(iwp.GetPosition() - transform.position);
							if (dist < closestDistance) {
								closestPickup = iwp;
								closestDistance = dist;
							}
						}
					}
				}
			}

			// Entering a loot state replaces the current state, so this job's own state ends when
			// a pickup is found.
			if (closestPickup != null) {
				targetPickup = closestPickup;
				if (findGun) {
					returnState = wanderState;
					state = lootGunState;
				} else {
					returnState = state;
					state = lootState;
				}
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 3f));
		}
	}

	/// <summary>
	/// Every 1 to 2 s, sends a bot that has left the play area back to wander, which leads it back
	/// onto the wander loop.
	/// </summary>
	private IEnumerator KeepInPlayZone() {
		while (true) {
			yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
			if (aiPlayer == null) {
				yield break;
			}
			if (!PlayAreaWall.IsInArea(aiPlayer.transform.position)) {
				state = wanderState;
				yield break;
			}
		}
	}

	/// <summary>
	/// Flees for a random 6 to 10 s at most while health stays at or below fleeThreshold. The bot
	/// runs 20 units opposite the summed direction to enemies within 10 units. It leaves early
	/// after 5 s without enemies nearby, and always sets the nextFlee cooldown on the way out.
	/// </summary>
	private IEnumerator Flee() {
		float endTime = Time.time + UnityEngine.Random.Range(6f, 10f);
		float lastDangerousTime = Time.time;
		ColliderDictionaryManager dm = ColliderDictionaryManager.Instance;
		while (aiPlayer != null && (aiPlayer.health / aiPlayer.maxHealth <= fleeThreshold && Time.time < endTime)) {
			if (aiPlayer == null) {
				yield break;
			}
			Vector3 vecToPlayers = Vector3.zero;
			int numPlayers = 0;
			int numResults = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_flee, targetMask);
			if (numResults > colliderArray_flee.Length) {
				numResults = colliderArray_flee.Length;
			}
			for (int i = 0; i < numResults; i++) {
				NetworkedPlayer player;
				if (dm.TryGet<NetworkedPlayer>(colliderArray_flee[i], out player)) {
					if (player == null || player == aiPlayer || !player.IsAlive() || player.isDead) {
						continue;
					}
					// Summing the offsets weights the escape direction toward the bulk of enemies.
					// For example, enemies at (5,0,0) and (0,0,5) give an escape point about
					// (-14.1,0,-14.1) away.
					vecToPlayers += (player.transform.position - transform.position);
					numPlayers++;
				}
			}
			if (numPlayers > 0) {
				NavMeshHit hit;
				if (NavMeshHandler.SamplePosition(FilteredPosition(transform.position - vecToPlayers.normalized * 20f, false), out hit, 20f, aiPlayer.navGroup)) {
					// If the nearest navmesh point is more than 15 units from the ideal escape
					// point, a random direction is used instead.
					if (Vector3.Distance(transform.position - vecToPlayers.normalized * 20f, hit.position) > 15f)
						aiPlayer.SetDestination(FilteredPosition(transform.position + Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * vecToPlayers.normalized * 20f, false));
					else
						aiPlayer.SetDestination(FilteredPosition(transform.position - vecToPlayers.normalized * 20f, false));
				} else {
					aiPlayer.SetDestination(FilteredPosition(transform.position - vecToPlayers.normalized * 20f, false));
				}
				lastDangerousTime = Time.time;
			} else {
				if (Time.time - lastDangerousTime > 5f) {
					nextFlee = Time.time + UnityEngine.Random.Range(1f, 3f);
					state = wanderState;
				}
			}

			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.5f));
		}
		nextFlee = Time.time + UnityEngine.Random.Range(3f, 5f);
		state = wanderState;
	}

	/// <summary>
	/// Clamps a point into the play area through PlayAreaWall.ClosestInside.
	/// </summary>
	private Vector3 FilteredPosition(Vector3 position, bool safeZoneOnly) {
		return PlayAreaWall.ClosestInside(position, safeZoneOnly);
	}

	/// <summary>
	/// Keeps setting the destination 15 units from the target on the target-to-bot line, every 0.5
	/// to 1 s, until the target dies or is gone.
	/// </summary>
	private IEnumerator KeepAwayFromTarget() {
		while (true) {
			if (this == null || aiPlayer == null) {
				yield break;
			}
			if (target == null || !target.IsAlive()) {
				state = wanderState;
				yield break;
			}
			Vector3 difference = transform.position - target.transform.position;
			// When the bot stands exactly on the target there is no direction to use, so a random
			// horizontal one is picked.
			if (difference.magnitude == 0) {
				difference = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
			}
			aiPlayer.SetDestination(FilteredPosition(target.transform.position + difference.normalized * 15f, false));
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f,1f));
		}
	}

	/// <summary>
	/// Uses a fixed period when both bounds match, otherwise a new random period each cycle. It
	/// runs until its job is cleared.
	/// </summary>
	private IEnumerator DoPeriodically(float minPeriod, float maxPeriod, Action onPeriod) {
		while (true) {
			yield return new WaitForSeconds(minPeriod == maxPeriod ? minPeriod : UnityEngine.Random.Range(minPeriod, maxPeriod));
			if (onPeriod != null) {
				onPeriod();
			}
		}
	}

	/// <summary>
	/// Keeps the bot within a distance band around the target, re-checked every 0.5 to 1 s. After 5
	/// s without being hit or shooting, it instead moves to a random point near the target
	/// (pDistMax on a dinosaur, 2.5 units on foot).
	/// </summary>
	private IEnumerator KeepPreferredDistance() {
		while (true) {
			if (this == null || aiPlayer == null || target == null) {
				yield break;
			}

			if (aiPlayer.IsOnDino()) {
				// On a dinosaur the band is 0.7 to 1.2 times the preferred distance; for example,
				// 10 gives 7 to 12. A bot 13 units away is moved back to 10 along its bearing,
				// turned by up to 15 degrees.
				float pDist = aiPlayer.PreferredDinoDistance();
				float pDistMin = pDist * 0.7f;
				float pDistMax = pDist * 1.2f;
				if (Time.time - lastHit > 5 && Time.time > lastShootTime + 5) {
					aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward * pDistMax, false));
				} else {
					
					Vector3 difference = transform.position - target.transform.position;
					float distance = difference.magnitude;
					if (distance < pDistMin || distance > pDistMax) {
						aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0f, UnityEngine.Random.Range(-15f, 15f), 0f) * difference.normalized * pDist, false));
					}
				}
			} else {
				float pDist;
				float pDistMin;
				float pDistMax;
				// With a melee distance d, the band is d/2 to d and the aim is 0.7d; for example,
				// d = 2 gives a band of 1 to 2 with the aim at 1.4. Without one, preferredDistance
				// gives a band of 0.7 to 1.2 times it.
				if (!aiPlayer.MeleeDistance(out pDist)) {
					pDist = preferredDistance;
					pDistMax = pDist * 1.2f;
					pDistMin = pDist  * 0.7f;
				} else {
					pDistMax = pDist;
					pDistMin = pDist * 0.5f;
					pDist *= 0.7f;
				}
				if (Time.time - lastHit > 5 && Time.time > lastShootTime + 5) {
					aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward * 2.5f, false));
				} else {

					Vector3 difference = transform.position - target.transform.position;
					float distance = difference.magnitude;
					if (distance < pDistMin || distance > pDistMax) {
						// At 0.8 units or less the offset is replaced by a random direction.
						if (distance <= 0.8f) {
							difference = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
						}
						aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0f, UnityEngine.Random.Range(-15f, 15f), 0f) * difference.normalized * pDist, false));
					}
				}
			}

			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
		}
	}

	/// <summary>
	/// Closes to melee range, or 2 units when MeleeDistance gives none. It repositions when outside
	/// 0.7 to 1.2 times that range; for example, 2 gives 1.4 to 2.4.
	/// </summary>
	private IEnumerator CloseDistance() {
		while (aiPlayer != null && target != null) {
			if (this == null || aiPlayer == null || target == null) {
				yield break;
			}

			float closedDistance;
			if (!aiPlayer.MeleeDistance(out closedDistance)) {
				closedDistance = 2f;
			}
			if (Time.time - lastHit > 5 && Time.time > lastShootTime + 5) {
				aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward * 2.5f, false));
			} else {
				Vector3 difference = transform.position - target.transform.position;
				float distance = difference.magnitude;
				if (distance < closedDistance * 0.7f || distance > closedDistance * 1.2f) {
					if (distance <= 0.8f) {
						difference = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
					}
					aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0f, UnityEngine.Random.Range(-15f, 15f), 0f) * difference.normalized * closedDistance, false));
				}
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
		}
	}

	/// <summary>
	/// Every 1 to 2 s, moves to a random point on a circle of melee range (or 2 units) around the
	/// target, so the bot keeps shifting around the target.
	/// </summary>
	private IEnumerator BerzerkDistance() {
		while (aiPlayer != null && target != null) {
			if (this == null || aiPlayer == null || target == null) {
				yield break;
			}

			float berzerkDistance;

			if (!aiPlayer.MeleeDistance(out berzerkDistance)) {
				berzerkDistance = 2f;
			}

			aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward * berzerkDistance, false));
			
			yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
		}
	}

	/// <summary>
	/// Follows the arena's wander loop, in a direction chosen by coin flip, starting at the nearest
	/// node. It advances once within 10 units of the current node. It switches to centering if no
	/// node is available along the way.
	/// </summary>
	private IEnumerator Wander() {

		if (aiPlayer == null) {
			yield break;
		}

		bool direction = UnityEngine.Random.Range(0, 2) == 0;
		AIWanderLoop wanderLoop = Arena.Current().AiWanderLoop();
		if (wanderLoop == null) {
			yield break;
		}
		Transform wanderTarget = wanderLoop.NearestNode(transform.position, conservativeZonePlayer);
		if (wanderTarget == null) {
			yield break;
		}
		aiPlayer.SetDestination(wanderTarget.position);
		while (true) {
			if (aiPlayer == null) {
				yield break;
			}
			// Not advancing while on an off-mesh link avoids changing the destination mid-link.
			if (wanderTarget != null && Vector3.SqrMagnitude(wanderTarget.position - transform.position) <= 10 * 10 && aiPlayer.navAgent != null && !aiPlayer.navAgent.isOnOffMeshLink) {
				if (direction) {
					wanderTarget = wanderLoop.NextNode(wanderTarget, conservativeZonePlayer);
				} else {
					wanderTarget = wanderLoop.PreviousNode(wanderTarget, conservativeZonePlayer);
				}
				if (wanderTarget != null) {
					aiPlayer.SetDestination(wanderTarget.position);
				}
			}
			if (wanderTarget == null) {
				state = centerState;
				yield break;
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 2.25f));
		}
	}

	/// <summary>
	/// Every 0.5 to 1.5 s, finds the closest live non-teammate within 10 units, takes it as a
	/// forced, reported target, and runs onComplete for every sighting.
	/// </summary>
	private IEnumerator WatchForTargets(Action onComplete) {
		ColliderDictionaryManager dm = ColliderDictionaryManager.Instance;
		while (true) {
			if (aiPlayer == null) {
				yield break;
			}
			NetworkedPlayer closestPlayer = null;
			float closestDistance = Mathf.Infinity;
			int numResults = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_watchForTargets, targetMask);
			if (numResults > colliderArray_watchForTargets.Length) {
				numResults = colliderArray_watchForTargets.Length;
			}
			for (int i = 0; i < numResults; i++) {
				NetworkedPlayer player;
				if (dm.TryGet<NetworkedPlayer>(colliderArray_watchForTargets[i], out player)) {
					if (player == null || player == aiPlayer || !player.IsAlive() || player.isDead || player.IsTeammate(aiPlayer)) {
						continue;
					}
					float dist = Vector3.SqrMagnitude(player.transform.position - transform.position);
					if (dist < closestDistance) {
						closestPlayer = player;
						closestDistance = dist;
					}
				}
			}
			if (closestPlayer != null) {
				SetTarget(closestPlayer, true, true);
				
				if (onComplete != null) {
					onComplete();
				}
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.5f));
		}
	}

	private IEnumerator WaitThenDo(float waitTime, Action action) {
		yield return new WaitForSeconds(waitTime);
		if (action != null) {
			action();
		}
	}

	/// <summary>
	/// Every 3 s, compares the position with the one from 3 s earlier. If a live bot hasn't moved
	/// at all, it retreats when it has a target and wanders otherwise, which restarts that state's
	/// movement jobs.
	/// </summary>
	private IEnumerator MovementFailsafe() {

		if (this == null || transform == null) {
			yield break;
		}

		Vector3 lastCheckedPos = transform.position;
		
		while (true) {
			yield return new WaitForSeconds(3f);


			if (this == null || aiPlayer == null) {
				yield break;
			}
			
			if (lastCheckedPos == transform.position && aiPlayer != null && aiPlayer.IsAlive()) {
				if (target != null) {
					state = retreatState;
				} else {
					state = wanderState;
				}
			}
			
			lastCheckedPos = transform.position;
		}
	}

	/// <summary>
	/// Every 3 to 8 s, dismounts a bot that is having trouble pathing and blocks dinosaur pickups
	/// for 10 s.
	/// </summary>
	private IEnumerator DinoDismount() {
		while (true) {
			yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 8f));
			if (aiPlayer != null && aiPlayer.IsOnDino() && aiPlayer.HavingTroublePathing()) {
				aiPlayer.DoDinoDismount();
				noDinosUntil = Time.time + 10f;
			}
		}
	}
	
	/// <summary>
	/// Re-rolls whether gun searches accept dinosaurs, at even odds, every 3 to 15 s.
	/// </summary>
	private IEnumerator DinoDesire() {
		while (true) {
			wantsDino = UnityEngine.Random.Range(0, 2) == 0;
			yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 15f));
		}
	}
	
	/// <summary>
	/// Checks every frame so a movement lock is picked up at once and locked state takes over.
	/// </summary>
	private IEnumerator WaitForLock() {
		while(true) {
			if (state != lockedState && aiPlayer != null && aiPlayer.MovementLocked()) {
				state = lockedState;
			}
			yield return null;
		}
	}
}
