/*
 * Builds the match level's world objects in code. BuildWorld takes the level root and first makes
 * sure the shared prefabs exist. It then places one networked raptor per DinoSpots entry, each
 * with a body collider and a child pickup trigger of radius 2.5, and adds a loot area and a roof
 * trigger per HutSpots entry. Last, it puts the emote button on the gameplay UI.
 * RegisterWorldPrefabs builds the raptor, its ragdoll and the emote effects only while raptor is
 * still null, and keeps them in static fields for later builds.
 */
using UnityEngine;
using UnityEngine.UI;

// The match world's own parts: rideable dinosaurs, cover that hides the player (visibility volumes),
// the emotes and their HUD button.
public static partial class Scenes
{
	// World dinosaurs (x z), huts with a roof that hides who stands below (x z).
	public static readonly Vector3[] DinoSpots = { new Vector3(10, 0, 10), new Vector3(-30, 0, 30), new Vector3(30, 0, -40) };
	public static readonly Vector3[] HutSpots = { new Vector3(-10, 0, -10), new Vector3(40, 0, 40), new Vector3(-50, 0, -30) };
	// Emotes: name, seconds.
	static readonly string[] emotes = { "Wave 1", "Dance 2", "Roar 1.5" };
	static BaseDinosaur raptor;
	static EmoteEffect[] emoteEffects;

	static partial void BuildWorld(GameObject level)
	{
		// Must come first: the loop copies the static raptor into each dinosaur's basePrefab, and
		// on the first build that field would otherwise still be null.
		RegisterWorldPrefabs();
		Transform t = level.transform;
		for (int i = 0; i < DinoSpots.Length; i++)
		{
			WorldDinosaur dino = Networked<WorldDinosaur>("Raptor" + i, t);
			dino.basePrefab = raptor;
			dino.transform.position = DinoSpots[i];
			dino.gameObject.layer = 9;
			dino.gameObject.AddComponent<MeshRenderer>();
			BoxCollider body = dino.gameObject.AddComponent<BoxCollider>();
			body.size = new Vector3(1, 1.5f, 2);
			body.center = Vector3.up * 0.75f;
			GameObject trigger = Obj("Trigger", dino.transform);
			trigger.layer = 9;
			SphereCollider s = trigger.AddComponent<SphereCollider>();
			s.isTrigger = true;
			s.radius = 2.5f;
			trigger.AddComponent<WorldPickupTrigger>();
		}
		// The level must carry an Arena. Its current loot areas are copied so the huts' areas are
		// appended rather than replacing them, and the combined array is written back once after
		// the loop.
		var loot = new System.Collections.Generic.List<LootArea>(level.GetComponent<Arena>().lootAreas);
		for (int i = 0; i < HutSpots.Length; i++)
		{
			LootArea a = Obj("HutLoot" + i, t).AddComponent<LootArea>();
			a.transform.position = HutSpots[i];
			loot.Add(a);
			GameObject roof = Obj("HutRoof" + i, t);
			roof.layer = 14;
			// The roof trigger is centred 3 above the hut spot with size 6,1,6. For the hut at
			// (-10, 0, -10) it spans x and z from -13 to -7 and heights from 2.5 to 3.5.
			roof.transform.position = HutSpots[i] + Vector3.up * 3;
			BoxCollider b = roof.AddComponent<BoxCollider>();
			b.isTrigger = true;
			b.size = new Vector3(6, 1, 6);
		}
		level.GetComponent<Arena>().lootAreas = loot.ToArray();
		UIManager ui = Object.FindObjectOfType<UIManager>();
		Btn("EmoteButton", ui.transform.Find("GameplayUI"), "EMOTE", ui.EmoteButtonPressed);
	}

	// The ridden dinosaur and the emote effects, made once a boot; the players' prefabs get the emotes.
	static void RegisterWorldPrefabs()
	{
		if (raptor == null)
		{
			GameObject r = EngineLoop.NewPrefab("Raptor");
			Obj("Model", r.transform).AddComponent<Animator>();
			r.AddComponent<BoxCollider>().size = new Vector3(1, 1.5f, 2);
			Transform saddle = Obj("Saddle", r.transform).transform;
			saddle.localPosition = Vector3.up * 1.2f;
			GameObject ragdoll = EngineLoop.NewPrefab("RaptorRagdoll");
			ragdoll.AddComponent<Rigidbody>();
			raptor = r.AddComponent<BaseDinosaur>().Set("ragdollPrefab", ragdoll);
			raptor.saddleTransform = saddle;
			raptor.attackDamage = 0.25f;
			raptor.attackReach = 3f;
			emoteEffects = new EmoteEffect[emotes.Length];
			for (int i = 0; i < emotes.Length; i++)
			{
				// For "Roar 1.5" the split gives "Roar" and "1.5", so the prefab is named
				// EmoteRoar and the effect lasts 1.5.
				string[] fields = emotes[i].Split(' ');
				GameObject e = EngineLoop.NewPrefab("Emote" + fields[0]);
				Obj("Particles", e.transform).AddComponent<ParticleSystem>();
				emoteEffects[i] = e.AddComponent<EmoteEffect>();
				emoteEffects[i].duration = ParseFloat(fields[1]);
			}
		}
		// Runs on every call, not only the first, so every player prefab loaded from Resources
		// gets the same shared array; a path that loads nothing is skipped.
		foreach (string p in new[] { "Prefabs/NetworkedPlayer", "Prefabs/AIPlayer" })
		{
			GameObject player = Resources.Load(p) as GameObject;
			if (player != null)
				player.GetComponent<NetworkedPlayer>().Set("emoteEffects", emoteEffects);
		}
	}
}
