/*
 * Builds every runtime prefab in code rather than loading it from assets. RegisterPrefabs creates
 * the bullet tracers, the player and bot prefabs, the two body rigs, a ragdoll, the heads, weapons
 * and clothing parsed from the space-separated tables, the pickups and the effects. Each one goes
 * through NewPrefab, so it is stored in the shared prefabs dictionary under its path and, under
 * "Prefabs/", also registered with Resources. Wire fills empty serialized references with named
 * children, so components built here keep no empty slots. The factory lists and effect array stay
 * in static fields until AddPrefabFactory hands them to a PrefabFactory, so that call must come
 * after RegisterPrefabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

// The prefabs: players and bots (Photon), the factory's heads, bodies, weapons and clothing, pickups, effects.
public static partial class Scenes
{
	// Heads: id, male, unlock (type:count or type:identifier; none = free).
	static readonly string[] heads = { "head0 m", "head1 f", "cowgirl f IAP_SINGLE:torrinex_dinosroyale_cowgirl", "cyborg m GEMS:200", "kitten f VIDEOS_WATCHED:3" };
	// Weapons: baseId, type, damage, seconds between shots, capacity, spread shots, bursts, spread angle, reach, projectile.
	static readonly string[] weapons = { "smg LIGHT 0.06 0.1 60 1 1 4 1.5 PROJECTILE_LASERSHORT", "shotgun MEDIUM 0.08 0.9 10 5 1 12 1.5 BULLET_SHORT", "rifle HEAVY 0.25 0.6 40 1 1 1 1.5 BULLET_LONG" };
	// Clothing: id, type.
	static readonly string[] clothing = { "cap HAT", "helmet HEAD_ARMOR", "mask MASK", "vest BODY_ARMOR", "pants LEG_ARMOR", "boots SHOES", "backpack BACKPACK" };
	/// <summary>
	/// Keyed by the full path including its folder, e.g. "Bodies/Male". Registering the same path
	/// twice keeps only the later prefab.
	/// </summary>
	static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

	/// <summary>
	/// Parses with the invariant culture, so "0.06" reads as six hundredths even on a device whose
	/// locale uses a comma as the decimal mark.
	/// </summary>
	static float ParseFloat(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

	/// <summary>Fills each empty serialized slot of an engine type (GameObject, Transform, Text, Image, Animator...) with a child named like the field, as a prefab's own parts.</summary>
	static T Wire<T>(this T c) where T : Component
	{
		// Walks up the class chain only while the type is in the same assembly as Arena, so engine
		// base classes are never touched. DeclaredOnly makes each level list only its own fields,
		// so no field is visited twice.
		for (Type t = c.GetType(); t != null && t.Assembly == typeof(Arena).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Skips fields that are neither public nor marked SerializeField, fields with
				// HideInInspector, and fields that already hold a value. A destroyed engine object
				// tests false through the engine's bool operator, so it counts as empty and is
				// filled again.
				if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetCustomAttribute<HideInInspector>() != null || f.GetValue(c) != null && !(f.GetValue(c) is UnityEngine.Object && !(UnityEngine.Object)f.GetValue(c)))
					continue;
				Type ft = f.FieldType;
				// A direct child already named like the field is reused instead of creating a
				// second one with that name.
				Transform kid = c.transform.Find(f.Name);
				GameObject go = kid != null ? kid.gameObject : null;
				if (ft == typeof(GameObject))
					f.SetValue(c, go ?? Obj(f.Name, c.transform));
				else if (typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(Transform).Assembly && ft != typeof(Camera) && !ft.IsAbstract)
				{
					go = go ?? Obj(f.Name, c.transform);
					// A Transform field gets the child's own transform. Other components are only
					// created for types from Transform's assembly that are neither Camera nor
					// abstract; an existing component on the child is preferred over adding one.
					f.SetValue(c, ft == typeof(Transform) ? go.transform : go.GetComponent(ft) ?? go.AddComponent(ft));
				}
				else if (ft == typeof(AnimationCurve))
					f.SetValue(c, AnimationCurve.Linear(0, 0, 1, 1));
				else if (ft == typeof(Gradient))
					f.SetValue(c, new Gradient());
				else if (ft == typeof(Material))
					f.SetValue(c, new Material((Shader)null));
			}
		return c;
	}

	static GameObject NewPrefab(string path, int layer = 0)
	{
		// The object's name is the last path segment, e.g. "Prefabs/AIPlayer" gives "AIPlayer". A
		// path without a slash gives index -1 + 1 = 0, so the whole path is used.
		GameObject p = EngineLoop.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
		p.layer = layer;
		prefabs[path] = p;
		// Only players and pickups use the "Prefabs/" folder, so only they can be looked up
		// through Resources by path.
		if (path.StartsWith("Prefabs/"))
			Resources.Register(path, p);
		return p;
	}

	/// <summary>
	/// Needs a pickup already carrying a WorldPickup-derived component, as Pickup creates.
	/// Otherwise the link below dereferences null.
	/// </summary>
	static T Trigger<T>(GameObject pickup, float radius) where T : WorldPickupTrigger
	{
		GameObject t = Obj("Trigger", pickup.transform);
		// The trigger child shares the pickup's layer, so layer-based queries see the trigger and
		// the body alike.
		t.layer = pickup.layer;
		SphereCollider s = t.AddComponent<SphereCollider>();
		s.isTrigger = true;
		s.radius = radius;
		T trigger = t.AddComponent<T>();
		pickup.GetComponent<WorldPickup>().pickupTrigger = trigger;
		return trigger;
	}

	static T Pickup<T>(string name) where T : WorldPickup
	{
		// Every pickup lives on layer 9, the layer that the AI controller's pickupsMask (1 << 9)
		// selects.
		GameObject p = NewPrefab("Prefabs/" + name, 9);
		p.AddComponent<PhotonView>();
		p.AddComponent<Rigidbody>();
		p.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
		return p.AddComponent<T>();
	}

	static GameObject Effect(E_EFFECTTYPE type)
	{
		GameObject e = NewPrefab("Effects/" + type);
		// Impacts and explosions become one-second effects; every other effect type is built as a
		// moving projectile.
		if (type == E_EFFECTTYPE.IMPACT || type == E_EFFECTTYPE.EXPLOSION)
			e.AddComponent<ImpactEffect>().Wire().Set("lifetime", 1f);
		else
		{
			Projectile p = e.AddComponent<Projectile>().Wire();
			e.AddComponent<SphereCollider>().radius = 0.2f;
			e.AddComponent<Rigidbody>().useGravity = false;
			// Each projectile flies at 20 units per second for 20 units and shows the IMPACT
			// effect on hitting either the world or a player.
			p.Set("speed", 20f).Set("range", 20f).Set("worldImpactEffect", E_EFFECTTYPE.IMPACT).Set("playerImpactEffect", E_EFFECTTYPE.IMPACT);
		}
		return e;
	}

	static BulletTracer Tracer(string name, float speed, float range)
	{
		GameObject t = NewPrefab("Tracers/" + name);
		BulletTracer b = t.AddComponent<BulletTracer>();
		Obj("basicEffect", t.transform).AddComponent<TrailRenderer>();
		Obj("rangeEndEffect", t.transform).AddComponent<TrailRenderer>();
		// Mask 1 << 8 | 1 << 10 is 256 + 1024 = 1280, so layers 8 and 10; player prefabs are
		// placed on layer 8.
		b.Wire().Set("layerMask", (LayerMask)(1 << 8 | 1 << 10)).Set("speed", speed).Set("defaultLocalScale", Vector3.one);
		b.range = range;
		return b;
	}

	static T Player<T>(string path, BulletTracer[] tracers) where T : NetworkedPlayer
	{
		// Both player kinds share this setup; only AIPlayer also gets a NavMeshAgent.
		GameObject p = NewPrefab(path, 8);
		p.AddComponent<PhotonView>();
		p.AddComponent<Rigidbody>().isKinematic = true;
		CapsuleCollider cap = p.AddComponent<CapsuleCollider>();
		cap.radius = 0.63f;
		cap.height = 2f;
		// Height 2 with its centre one unit up spans from the root at 0 to 2.
		cap.center = Vector3.up;
		p.AddComponent<NavMeshObstacle>();
		if (typeof(T) == typeof(AIPlayer))
			p.AddComponent<NavMeshAgent>();
		T player = p.AddComponent<T>();
		FireEffect fire = Obj("FireEffect", p.transform).AddComponent<FireEffect>();
		// The tracers array must hold at least three entries, read as standard, short and long in
		// that order, which is the order RegisterPrefabs builds them in.
		fire.Set("tracer_standard", tracers[0]).Set("tracer_short", tracers[1]).Set("tracer_long", tracers[2]).Set("shooter", player)
			.Set("meleeMask", (LayerMask)(1 << 8 | 1 << 10)).Wire();
		HealthBar bar = Obj("HealthBar", p.transform).AddComponent<HealthBar>().Wire();
		player.Set("fireEffect", fire).Set("healthBar", bar).Set("sphereCollider", p.AddComponent<SphereCollider>()).Set("emoteEffects", new EmoteEffect[0])
			.Set("grenadeTargetMask", (LayerMask)(1 << 8)).Set("aimAssistBlockMask", (LayerMask)(1 << 10)).Wire();
		// The SphereCollider added in the call above is the only sphere on the root, so
		// GetComponent finds it and turns it into a trigger.
		p.GetComponent<SphereCollider>().isTrigger = true;
		return player;
	}

	/// <summary>The body's animation clips' events: a pick-up or heal clip (PickingUp) ends after its length with ResetPickup;
	/// an emote clip (the Emote trigger) plays the emote's effect.</summary>
	class ClipEvents : MonoBehaviour
	{
		/// <summary>
		/// Holds -1 while PickingUp is off, and otherwise the time it turned on.
		/// </summary>
		float since = -1;

		void Update()
		{
			Animator animator = GetComponent<Animator>();
			if (animator.GetBool("Emote"))
			{
				// Resetting the trigger makes each Emote fire PlayEmoteEffect once. SendMessage
				// reaches every component on this object.
				animator.ResetTrigger("Emote");
				SendMessage("PlayEmoteEffect");
			}
			bool on = animator.GetBool("PickingUp");
			// Example: PickingUp turns on at t = 10, so since = 10. From t = 10.5 ResetPickup is
			// sent every frame until the flag clears, and clearing it sets since back to -1.
			since = !on ? -1 : since < 0 ? Time.time : since;
			if (on && Time.time >= since + 0.5f)
				SendMessage("ResetPickup");
		}
	}

	static void Body(bool male)
	{
		GameObject b = NewPrefab("Bodies/" + (male ? "Male" : "Female"));
		b.AddComponent<Animator>();
		b.AddComponent<ClipEvents>();
		Transform body = Obj("body_pivot", b.transform).transform, legs = Obj("legs_pivot", b.transform).transform;
		Transform head = Obj("head_pivot_anim", body).transform, armR = Obj("arm_right_pivot", body).transform;
		Transform weapon = Obj("weapon_pivot", armR).transform;
		// Head sits 1.6 above the body pivot, which is itself one unit up, so 2.6 above the root.
		head.localPosition = Vector3.up * 1.6f;
		body.localPosition = Vector3.up;
		armR.localPosition = new Vector3(0.4f, 0.3f, 0.2f);
		GameObject attack = Obj("attack", weapon);
		attack.AddComponent<AttackTransform>();
		attack.transform.localPosition = Vector3.forward * 0.5f;
		// bodyPivot and bodyPivotAnim are the same transform, and the right arm has no parts.
		b.AddComponent<Body>().Set("id", male ? "male" : "female").Set("male", male).Set("bodyPivot", body).Set("bodyPivotAnim", body).Set("legsPivot", legs).Set("headPivot", head)
			.Set("rightArmPivot", armR).Set("leftArmPivot", Obj("arm_left_pivot", body).transform).Set("weaponPivot", weapon).Set("attackTransform", attack.transform)
			.Set("rightLegPivot", Obj("leg_right_pivot", legs).transform).Set("leftLegPivot", Obj("leg_left_pivot", legs).transform).Set("rightArmParts", new GameObject[0]);
	}

	static partial void RegisterPrefabs()
	{
		// Clearing first lets a second call rebuild every prefab from scratch.
		prefabs.Clear();
		// Each tracer takes a speed and a range: standard 60/20, short 40/12, long 90/35.
		BulletTracer[] tracers = { Tracer("Standard", 60f, 20f), Tracer("Short", 40f, 12f), Tracer("Long", 90f, 35f) };
		Player<NetworkedPlayer>("Prefabs/NetworkedPlayer", tracers);
		AIPlayer ai = Player<AIPlayer>("Prefabs/AIPlayer", tracers);
		AIController brain = ai.gameObject.AddComponent<AIController>();
		// The bot's controller is created disabled.
		brain.enabled = false;
		brain.Set("aiPlayer", ai).Set("targetMask", (LayerMask)(1 << 8)).Set("pickupsMask", (LayerMask)(1 << 9)).Wire();
		ai.Set("aiController", brain).Set("playerMask", (LayerMask)(1 << 8)).Set("maxAimOffset", 1f).Set("aimOffsetChangeSpeed", 0.5f).Set("behaviour", 0.5f);

		Body(true);
		Body(false);
		// The ragdoll's parts share the body pivots' names but sit flat under its root, each with
		// its own Rigidbody.
		GameObject ragdoll = NewPrefab("Ragdoll");
		foreach (string part in new[] { "body_pivot", "head_pivot_anim", "arm_left_pivot", "arm_right_pivot", "leg_left_pivot", "leg_right_pivot" })
			Obj(part, ragdoll.transform).AddComponent<Rigidbody>();

		var headEntries = new List<PrefabFactory.PrefabEntry>();
		foreach (string line in heads)
		{
			// Fields are id, sex letter and then zero or more unlocks. Every unlock must contain a
			// colon, or unlock[1] throws. "cyborg m GEMS:200" gives count 200 with identifier
			// "200"; a non-numeric identifier gives count 0.
			string[] fields = line.Split(' ');
			GameObject h = NewPrefab("Heads/" + fields[0]);
			var unlocks = new List<Head.UnlockDefinition>();
			for (int i = 2; i < fields.Length; i++)
			{
				string[] unlock = fields[i].Split(':');
				int count;
				unlocks.Add(new Head.UnlockDefinition { unlockType = (Head.UnlockType)Enum.Parse(typeof(Head.UnlockType), unlock[0]), count = int.TryParse(unlock[1], out count) ? count : 0, identifier = unlock[1] });
			}
			// sortOrder follows table order: head0 gets 0, head1 gets 1, and so on.
			h.AddComponent<Head>().Set("id", fields[0]).Set("male", fields[1] == "m").Set("unlockDefinitions", unlocks.ToArray()).Set("sortOrder", (float)headEntries.Count).Wire();
			headEntries.Add(new PrefabFactory.PrefabEntry { id = fields[0], prefab = h });
		}

		var weaponEntries = new List<PrefabFactory.PrefabEntry>();
		// The melee line comes first and makes one prefab. Each table weapon makes three, one per
		// rarity value 0 to 2, with identical stats.
		foreach (string line in new[] { "1911 MELEE 0.1 0.5 0 1 1 5 3" }.Concat(weapons))
			for (int r = 0; r < (line.StartsWith("1911") ? 1 : 3); r++)
			{
				string[] fields = line.Split(' ');
				// The melee line takes the cloned default descriptor, so its missing tenth field
				// is never read. Table weapons get baseId name plus rarity name.
				Weapon.WeaponDescriptor d = line.StartsWith("1911") ? Weapon.defaultDescriptor.Clone() : new Weapon.WeaponDescriptor
				{
					baseId = fields[0] + (Rarity)r, type = (Weapon.Type)Enum.Parse(typeof(Weapon.Type), fields[1]), rarity = (Rarity)r, _actualDamage = ParseFloat(fields[2]), _actualPeriod = ParseFloat(fields[3]),
					capacity = int.Parse(fields[4]), spreadShots = int.Parse(fields[5]), bursts = int.Parse(fields[6]), _actualAngle = ParseFloat(fields[7]), _actualMeleeReach = ParseFloat(fields[8]),
					shotSound = GameSound.Gameplay_Fire_1911, projectileType = (E_EFFECTTYPE)Enum.Parse(typeof(E_EFFECTTYPE), fields[9]),
				};
				GameObject g = NewPrefab("Weapons/" + d.baseId, 11);
				Obj("muzzle", g.transform).AddComponent<ParticleSystem>();
				g.AddComponent<Weapon>().descriptor = d;
				weaponEntries.Add(new PrefabFactory.PrefabEntry { id = d.baseId, prefab = g });
			}

		var clothingEntries = new List<PrefabFactory.PrefabEntry>();
		foreach (string line in clothing)
		{
			string[] fields = line.Split(' ');
			GameObject c = NewPrefab("Clothing/" + fields[0], 11);
			Clothing cl = c.AddComponent<Clothing>();
			cl.type = (Clothing.Type)Enum.Parse(typeof(Clothing.Type), fields[1]);
			cl.worldModel = Obj("Model", c.transform);
			// Clothing types at or before MASK in the enum get bone 0, SHOES and LEG_ARMOR get 6,
			// and every other type gets 3.
			Obj("Part", c.transform).AddComponent<ClothingPart>().bone = cl.type <= Clothing.Type.MASK ? 0 : cl.type == Clothing.Type.SHOES || cl.type == Clothing.Type.LEG_ARMOR ? 6 : 3;
			clothingEntries.Add(new PrefabFactory.PrefabEntry { id = fields[0], prefab = c });
		}

		GameObject ui = NewPrefab("PickupUI");
		ui.AddComponent<Animator>();
		foreach (string kind in new[] { "health", "grenade", "smg", "shotgun", "rifle" })
			Label("Amount", Obj(kind, ui.transform, false).transform, "");
		ui.AddComponent<AmmoPickupUI>().Wire();
		// AddPrefabFactory reads these slots by position, so the order heads, weapons, clothing,
		// ragdoll, UI must hold.
		factoryEntries = new object[] { headEntries.ToArray(), weaponEntries.ToArray(), clothingEntries.ToArray(), ragdoll, ui };

		WeaponPickup gun = Pickup<WeaponPickup>("WeaponPickup");
		gun.Set("gunParent", Obj("Gun", gun.transform).transform);
		Trigger<WorldPickupTrigger>(gun.gameObject, 1.2f);
		AmmoPickup ammo = Pickup<AmmoPickup>("AmmoPickup").Wire();
		// The ammo trigger is linked back to its pickup.
		Trigger<AmmoPickupTrigger>(ammo.gameObject, 1f).Set("ammoPickup", ammo);
		ClothingPickup cloth = Pickup<ClothingPickup>("ClothingPickup");
		cloth.Set("modelParent", Obj("Model", cloth.transform).transform);
		Trigger<WorldPickupTrigger>(cloth.gameObject, 1.2f);
		Trigger<WorldPickupTrigger>(Pickup<HealthPickup>("HealthPickup").gameObject, 1.2f);
		Trigger<WorldPickupTrigger>(Pickup<CratePickup>("CratePickup").gameObject, 1.5f);
		// The grenade pickup gets no trigger child.
		Pickup<GrenadePickup>("GrenadePickup");

		var effects = new List<GameObject>();
		// One slot per enum value in GetValues order, with NONE left null, so effectPrefabs lines
		// up with the enum.
		foreach (E_EFFECTTYPE e in Enum.GetValues(typeof(E_EFFECTTYPE)))
			effects.Add(e == E_EFFECTTYPE.NONE ? null : Effect(e));
		effectPrefabs = effects.ToArray();
		foreach (string holo in new[] { "HologramSpawn", "HologramDie" })
			NewPrefab("Effects/" + holo).AddComponent<DestroyAfter>();
	}

	static object[] factoryEntries;
	static GameObject[] effectPrefabs;

	/// <summary>Adds the prefab factory, wired with the registered prefabs, to an object (the boot scene's managers).</summary>
	public static PrefabFactory AddPrefabFactory(GameObject host)
	{
		PrefabFactory f = host.AddComponent<PrefabFactory>();
		// Throws if RegisterPrefabs has not run yet, since factoryEntries is still null; the body
		// lookups then also need those keys to exist.
		f.headEntries = (PrefabFactory.PrefabEntry[])factoryEntries[0];
		f.weaponEntries = (PrefabFactory.PrefabEntry[])factoryEntries[1];
		f.clothingEntries = (PrefabFactory.PrefabEntry[])factoryEntries[2];
		return f.Set("maleBody", prefabs["Bodies/Male"]).Set("femaleBody", prefabs["Bodies/Female"]).Set("ragdoll", factoryEntries[3]).Set("pickupUI", factoryEntries[4]);
	}
}
