// Does the engine's part for the game's scripts, as a Unity scene and player would: builds what the
// scene file holds and runs the frames. Without arguments it starts the relay server stand-in and the
// first client, then runs the second client as a child process whose lines it marks "client 2 |".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using TDSTK;
using RFNEet;

/// <summary>
/// Runs the scene for a fixed stretch of simulated time, while a second client, if there is one,
/// runs as its own process against the same relay.
/// </summary>
class Program {
	/// <summary>
	/// Each step moves the clock 0.05 s and the loop runs to 60 simulated seconds, so a report
	/// every 200 frames comes every 10 s.
	/// </summary>
	const float frame = 0.05f, span = 60f;

	static int Main(string[] args){
		// A child gets the port as its only argument. The parent opens the relay on port 0 so the
		// system picks a free port, then reads that port back from the relay.
		int port = args.Length > 0 ? int.Parse(args[0]) : new Relay("127.0.0.1", 0).port;
		Process child = null;
		Text text;
		UnitPlayer tank;
		GameManager gm = scene(port, out text, out tank);
		for(int f = 1; f * frame <= span; f++){
			// At frame 40 (2 s) the loading text is printed as it stands. Activating the
			// GameManager object then runs its Awake, and on the next step its Start, which
			// connects.
			if(f == 40){
				Console.WriteLine("loading text: " + text.text);
				gm.gameObject.SetActive(true);
			}
			// Only the parent starts the second client, five frames after its own connect, so that
			// client joins a room that already has objects and gets their init messages from the
			// relay.
			if(f == 45 && args.Length == 0){
				child = Process.Start(new ProcessStartInfo(Environment.ProcessPath, port.ToString()) { RedirectStandardOutput = true });
				child.OutputDataReceived += (s, e) => { if(e.Data != null) Console.WriteLine("client 2 | " + e.Data); };
				child.BeginOutputReadLine();
			}
			aim(tank);
			Engine.step(frame);
			if(f % 200 == 0){
				report(f * frame, tank);
			}
			// Pauses in real time so the network threads can deliver messages between steps;
			// simulated time still moves 0.05 s per step.
			Thread.Sleep(20);
		}
		// The child has no child of its own and returns 0. The parent waits for it and passes on
		// its exit code.
		if(child == null){
			return 0;
		}
		child.WaitForExit();
		return child.ExitCode;
	}

	// The player's part: turns the tank toward the nearest fake player or AI and fires when it can.
	static void aim(UnitPlayer tank){
		// Candidates are colliders within weapon range that carry a CommRemoteAi whose ua is set.
		// The nearest wins, or null if there is none.
		Unit target = Physics.OverlapSphere(tank.transform.position, tank.getCurrentWeapon().range)
			.Select(c => c.GetComponent<CommRemoteAi>()).Where(a => a != null && a.ua != null).Select(a => a.ua)
			.OrderBy(u => Vector3.Distance(u.transform.position, tank.transform.position)).FirstOrDefault();
		if(target != null && tank.CanFire() == 0){
			// The tank turns first because FireWeapon shoots along the tank's current facing.
			tank.transform.rotation = Quaternion.LookRotation(target.transform.position - tank.transform.position, Vector3.up);
			tank.FireWeapon();
		}
	}

	/// <summary>
	/// Lists each fake player and AI within 1000 units of the origin, which covers the whole border
	/// square, then the local tank's totals.
	/// </summary>
	static void report(float time, UnitPlayer tank){
		Console.WriteLine("at " + time + " s:");
		foreach(Collider c in Physics.OverlapSphere(Vector3.zero, 1000)){
			AiFakePlayer fp = c.GetComponent<AiFakePlayer>();
			CommRemoteAi ai = c.GetComponent<CommRemoteAi>();
			if(fp != null){
				Console.WriteLine("  fake player " + fp.nickname + (fp.isOwner() ? " (owner)" : " (copy)") + " at " + fp.transform.position
					+ " moveV " + fp.getMoveV() + " score " + fp.score + " hp " + fp.ua.hitPoint);
			} else if(ai != null){
				Console.WriteLine("  AI " + ai.pid + "/" + ai.oid + " at " + ai.transform.position
					+ " target " + (ai.ua.target != null ? ai.ua.target.name : "none") + " hp " + ai.ua.hitPoint);
			}
		}
		Console.WriteLine("  local tank: kills " + tank.GetComponent<LocalTank>().kills + ", exp " + tank.exp + ", score " + GameControl.score);
	}

	/// <summary>
	/// Templates stay inactive so their scripts don't wake. The Collider lets clones be found by
	/// OverlapSphere.
	/// </summary>
	static GameObject prefab(string name){
		GameObject g = new GameObject(name);
		g.SetActive(false);
		g.AddComponent<MeshRenderer>();
		g.AddComponent<Collider>();
		return g;
	}

	internal static GameManager scene(int port, out Text text, out UnitPlayer tank){
		List<Transform> points = new List<Transform>();
		// The four corners of a square from -15 to 15 on x and z, used as spawn points and as the
		// map's bounds.
		foreach(Vector3 p in new[] { new Vector3(-15, 0, -15), new Vector3(15, 0, -15), new Vector3(15, 0, 15), new Vector3(-15, 0, 15) }){
			GameObject g = new GameObject("Point");
			g.transform.position = p;
			points.Add(g.transform);
		}
		new GameObject("Border").AddComponent<RandomPlaceBorner>().points = points;

		UnitAI ai = prefab("AiTank").AddComponent<UnitAI>();
		UnitPlayer fake = prefab("FakeTank").AddComponent<UnitPlayer>();
		fake.gameObject.AddComponent<FakePlayerDecider>();
		UnitPlayer heavy = prefab("HeavyFakeTank").AddComponent<UnitPlayer>();
		heavy.gameObject.AddComponent<FakePlayerDecider>();
		heavy.hitPoint = 150;

		// The spawners are added while their object is inactive, so their Awake waits until the
		// object is activated below, after the lists are set.
		GameObject sg = new GameObject("Spawners");
		sg.SetActive(false);
		AiSpawer aiSpawer = sg.AddComponent<AiSpawer>();
		aiSpawer.luckyDrawStick = new List<LuckyDrawStick> { new LuckyDrawStick { name = "AiTank", count = 1, aiPrefab = ai } };
		AiSpawer fakeSpawer = sg.AddComponent<AiSpawer>();
		fakeSpawer.luckyDrawStick = new List<LuckyDrawStick> {
			new LuckyDrawStick { name = "FakeTank", count = 3, aiPrefab = fake },
			new LuckyDrawStick { name = "HeavyFakeTank", count = 1, aiPrefab = heavy }
		};
		sg.SetActive(true);

		GameObject tg = new GameObject("LocalTank");
		tg.layer = TDS.GetLayerPlayer();
		tg.AddComponent<Collider>();
		tank = tg.AddComponent<UnitPlayer>();
		// A huge hit point total keeps the local tank alive for the whole run.
		tank.hitPoint = 1e6f;
		tank.weaponList = new List<Weapon> { new Weapon { range = 30 } };
		tg.AddComponent<LocalTank>();

		GameObject cg = new GameObject("Canvas");
		cg.AddComponent<Canvas>();
		PlayerUiOverlayManager overlays = cg.AddComponent<PlayerUiOverlayManager>();
		overlays.overlayPrefab = new GameObject("Overlay");
		overlays.overlayPrefab.SetActive(false);

		GameObject lg = new GameObject("LoadingText");
		text = lg.AddComponent<Text>();
		LoadingText loading = lg.AddComponent<LoadingText>();

		GameObject gg = new GameObject("GameManager");
		// Stays inactive until frame 40. SyncCenter is added before GameManager so GameManager's
		// Awake finds it, and the fields below are set before either wakes.
		gg.SetActive(false);
		gg.AddComponent<SyncCenter>();
		GameManager gm = gg.AddComponent<GameManager>();
		gm.port = port;
		gm.aiSpawer = aiSpawer;
		gm.fakePlayerSpawer = fakeSpawer;
		gm.overlayManager = overlays;
		gm.loadingText = loading;
		return gm;
	}
}
