using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// The extras: AR and the developer test scenes (built by name: --scene NAME).
public static partial class Scenes
{
	static GameObject arTable;

	// AR: the device session (off until the AR button starts it), whose controller puts a table on each tracked plane
	// and quits AR back to the menus on a session error.
	static partial void BuildExtras(Boot boot)
	{
		GameObject session = Obj("ARCoreSession", boot.managers.transform, false);
		session.AddComponent<ARCoreController>().Set("TrackedPlanePrefab", arTable).Set("quitButton", session.AddComponent<MenuSwitchButton>().Set("menuType", MenuType.START));
		ArSupportWrapper ar = boot.managers.AddComponent<ArSupportWrapper>().Set("session", session);
		Btn("ArButton", boot.menus.Find(m => m.menuType == MenuType.START).transform, "AR", ar.PlayAr);
	}

	// A level's AR parts (ArMatchManager keeps them in AR mode only): a board (the arena's corners) mapped onto the table,
	// where the players get ready.
	static void ArLevel(Scene scene, LoadSceneMode mode)
	{
		Arena arena = Arena.Current();
		if (arena == null)
			return;
		GameObject board = Obj("ArMatchManager", null, false);
		board.AddComponent<StaticPlaySurface>().Set("origin", arena.origin).Set("forward", arena.forward).Set("right", arena.right);
		board.AddComponent<Canvas>();
		Btn("ReadyButton", board.transform, "READY", board.AddComponent<ArMatchManager>().ToggleReady);
		board.SetActive(true);
	}

	static partial void RegisterExtras()
	{
		arTable = EngineLoop.NewPrefab("ArTable");
		arTable.AddComponent<GoogleARCore.HelloAR.TrackedPlaneVisualizer>();
		Transform forward = Obj("Forward", arTable.transform).transform, right = Obj("Right", arTable.transform).transform;
		forward.localPosition = Vector3.forward; // a table of 1 x 1
		right.localPosition = Vector3.right;
		arTable.AddComponent<ArPlaySurface>().Set("forward", forward).Set("right", right);
		GameObject client = EngineLoop.NewPrefab("ArClient");
		client.AddComponent<PhotonView>();
		client.AddComponent<ArClient>();
		Resources.Register("Prefabs/ArClient", client);
		SceneManager.sceneLoaded += ArLevel;

		SceneManager.Register(20, "ClothingTester", BuildClothingTester);
		SceneManager.Register(21, "ClothingTester2", () =>
		{
			AddPrefabFactory(Obj("PrefabFactory"));
			MainCamera();
			Obj("ClothingTester2").AddComponent<ClothingTester2>().Set("clothingType", Clothing.Type.HAT);
		});
		SceneManager.Register(22, "VisiblityTest", () =>
		{
			MainCamera();
			NetworkedPlayer player = Obj("Player", null, false).AddComponent<NetworkedPlayer>();
			Obj("VisibilityController").AddComponent<VisibilityController>().Set("mainPlayer", player);
			Obj("VisiblityTest").AddComponent<VisiblityTest>();
		});
		SceneManager.Register(23, "Runner", () =>
		{
			Rigidbody body = Obj("Runner").AddComponent<Rigidbody>();
			body.useGravity = false;
			body.drag = 1f;
			body.gameObject.AddComponent<Runner>();
		});
	}

	static void MainCamera()
	{
		GameObject cam = Obj("MainCamera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
	}

	// Every head of the factory on a body of its own, and every piece of clothing to cycle on them.
	static void BuildClothingTester()
	{
		PrefabFactory f = AddPrefabFactory(Obj("PrefabFactory"));
		var heads = new List<Head>();
		var bodies = new List<Body>();
		foreach (PrefabFactory.PrefabEntry e in f.headEntries)
		{
			Head h = f.CreateHeadPrefab(e.id).GetComponent<Head>();
			Body b = f.CreateBodyPrefab(h.male).GetComponent<Body>();
			b.transform.position = Vector3.right * 2 * bodies.Count;
			heads.Add(h);
			bodies.Add(b);
		}
		Obj("ClothingTester").AddComponent<ClothingTester>().Set("heads", heads.ToArray()).Set("bodies", bodies.ToArray())
			.Set("clothing", Array.ConvertAll(f.clothingEntries, e => e.prefab.GetComponent<Clothing>()));
	}
}
