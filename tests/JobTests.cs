/*
 * Runs xUnit tests that build one or two game client scenes and advance them through fixed
 * 0.05-second engine steps, checking AI spawning, cross-client syncing, damage rules, decider
 * behaviour, loading text, overlays and fake-player restarts. xUnit makes a new instance per test,
 * so each test gets a fresh relay and a reset engine. The text and tank fields are set by every
 * scene build, so after two client calls they hold the second scene's objects. Assertions mostly
 * poll with run until a condition holds or simulated time runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RFNEet;
using TDSTK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds its scenes as the example does and runs the frames through Engine.step; two clients
// share one engine world and talk through a relay on a free loopback port.
public class JobTests {
	Relay relay = new Relay("127.0.0.1", 0);
	Text text;
	UnitPlayer tank;

	public JobTests() {
		Engine.reset();
	}
	/// <summary>
	/// Counts and overlay scale are set while the manager is inactive, before activation; one step
	/// then lets startup run.
	/// </summary>
	GameManager client(int ais, int fakes) {
		GameManager gm = Program.scene(relay.port, out text, out tank);
		gm.aiCount = ais;
		gm.fakePlayerCount = fakes;
		gm.overlayManager.overlayPrefab.transform.localScale = new Vector3(2, 2, 2);
		gm.gameObject.SetActive(true);
		run(0.05f);
		return gm;
	}
	/// <summary>
	/// Steps in 0.05 s slices until the time is used up or until is true, sleeping 2 ms of real
	/// time between steps. For example, run(2, ...) gives about 40 steps at most. With no predicate
	/// it returns true; otherwise it returns the predicate's final value.
	/// </summary>
	static bool run(float seconds, Func<bool> until = null) {
		for (float t = 0; t < seconds && !(until != null && until()); t += 0.05f) {
			Engine.step(0.05f);
			Thread.Sleep(2);
		}
		return until == null || until();
	}
	/// <summary>
	/// OfType also matches AiFakePlayer, so fakes are filtered out here; the null test drops
	/// destroyed Unity objects.
	/// </summary>
	static List<CommRemoteAi> ais(GameManager gm) {
		return gm.sc.queryUitls.objects.Values.OfType<CommRemoteAi>().Where(o => o != null && !(o is AiFakePlayer)).ToList();
	}
	static List<AiFakePlayer> fakes(GameManager gm) {
		return gm.sc.queryUitls.objects.Values.OfType<AiFakePlayer>().Where(o => o != null).ToList();
	}
	/// <summary>
	/// Finds another client's object with the same pid and oid, or returns null until it has
	/// arrived there.
	/// </summary>
	static T copy<T>(GameManager gm, T o) where T : SyncObject {
		return gm.sc.queryUitls.findObject(o.pid, o.oid) as T;
	}
	/// <summary>
	/// Reads a private instance field by reflection; a wrong field name fails on the null
	/// FieldInfo.
	/// </summary>
	static object get(object o, string field) {
		return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}
	static T unit<T>(string name, float x) where T : Unit {
		GameObject g = new GameObject(name);
		g.AddComponent<Collider>();
		g.transform.position = new Vector3(x, 0, 0);
		return g.AddComponent<T>();
	}
	static void hit(Unit u, Unit src, float damage) {
		u.applyAttack(new AttackInstance { srcUnit = src, damage = damage });
	}
	/// <summary>
	/// Sticks are name and count pairs. The object stays inactive while the list is filled, so the
	/// list is complete before activation.
	/// </summary>
	static AiSpawer spawer(Unit prefab, params object[] sticks) {
		GameObject g = new GameObject("Spawer");
		g.SetActive(false);
		AiSpawer s = g.AddComponent<AiSpawer>();
		s.luckyDrawStick = new List<LuckyDrawStick>();
		for (int i = 0; i < sticks.Length; i += 2) {
			s.luckyDrawStick.Add(new LuckyDrawStick { name = (string)sticks[i], count = (int)sticks[i + 1], aiPrefab = prefab });
		}
		g.SetActive(true);
		return s;
	}

	[Fact]
	public void spawnerDrawsByWeightAndCreatesByName() {
		GameObject prefab = new GameObject("Prefab");
		prefab.SetActive(false);
		UnitAI unit = prefab.AddComponent<UnitAI>();
		// Weights 0, 1 and 3 make heavy about three times as likely as light; the test only
		// requires more than twice as many.
		AiSpawer s = spawer(unit, "never", 0, "light", 1, "heavy", 3);
		List<string> draws = Enumerable.Range(0, 400).Select(i => s.randomKey()).ToList();
		Assert.DoesNotContain("never", draws);
		Assert.True(draws.Count(d => d == "heavy") > draws.Count(d => d == "light") * 2);
		CommRemoteAi ai = s.create<CommRemoteAi>("light", new Vector3(1, 0, 2));
		Assert.Equal("light", ai.name);
		Assert.Equal(2f, ai.transform.position.z);
		Assert.NotNull(ai.GetComponent<UnitAI>());
		// create adds the CommRemoteAi to the new instance, leaving the prefab untouched.
		Assert.Null(prefab.GetComponent<CommRemoteAi>());
		Assert.Throws<KeyNotFoundException>(() => s.create<CommRemoteAi>("none", Vector3.zero));
		// A duplicate name shows up as an ArgumentException written to Console.Error, not thrown,
		// so the error stream is captured.
		TextWriter err = Console.Error, log = new StringWriter();
		Console.SetError(log);
		spawer(unit, "twice", 1, "twice", 1);
		Console.SetError(err);
		Assert.Contains("ArgumentException", log.ToString());
	}

	[Fact]
	public void aiSyncsPositionTargetDamageAndRemoval() {
		GameManager a = client(2, 0), b = client(0, 0);
		List<CommRemoteAi> owners = ais(a);
		Assert.True(run(2, () => ais(b).Count == 2));
		CommRemoteAi o = owners[0], c = copy(b, o), t = copy(b, owners[1]);
		// Zero speed keeps each AI where the test puts it.
		o.ua.moveSpeed = c.ua.moveSpeed = 0;
		o.transform.position = new Vector3(3, 0, 4);
		o.ua.target = owners[1].ua;
		Assert.True(run(4, () => c.ua.target == t.ua));
		Assert.Equal(4f, c.transform.position.z);

		// A raw client sends a position with an empty and then an unknown target id; both must
		// clear the target on owner and copy.
		RemoteApier spy = new RemoteApier("127.0.0.1", relay.port);
		foreach (string id in new[] { "", "gone" }) {
			o.ua.target = owners[1].ua;
			Assert.True(run(4, () => c.ua.target == t.ua));
			spy.send("u", new PosTargetDto(o.transform.position) { tag = "AiSyncPos", pid = o.pid, oid = o.oid, tpid = id, toid = id });
			Assert.True(run(1, () => c.ua.target == null && o.ua.target == null));
		}

		// A hit from the player tank takes 100 to 70, and the copy follows.
		hit(o.ua, tank, 30);
		Assert.True(run(1, () => c.ua.hitPoint == 70));
		// Damage from another AI is ignored.
		hit(o.ua, owners[1].ua, 30);
		Assert.Equal(70, o.ua.hitPoint);
		AiFakePlayer fake = a.fakePlayerSpawer.create<AiFakePlayer>("FakeTank", new Vector3(50, 0, 50));
		// A fake player's 30-point hit counts as 15 here: 70 becomes 55.
		hit(o.ua, fake.GetComponent<UnitPlayer>(), 30);
		UnityEngine.Object.Destroy(fake.gameObject);
		Assert.Equal(55, o.ua.hitPoint);
		// 60 more points kills the AI, and the copy is removed. Of these hits, the relay must
		// carry exactly one AiDamge message.
		hit(o.ua, tank, 60);
		Assert.True(run(1, () => c == null));
		List<string> tags = spy.inbox.Select(j => (string)j["tag"]).ToList();
		Assert.Equal(1, tags.Count(g => g == "AiDamge"));
	}

	[Fact]
	public void attackedAiGoesAtAttackerWhileItLivesElseToNearestBorderPoint() {
		CommRemoteAi ai = ais(client(1, 0))[0];
		UnitPlayer attacker = new GameObject("Attacker").AddComponent<UnitPlayer>();
		attacker.transform.position = new Vector3(2, 0, 3);
		hit(ai.ua, attacker, 1);
		// The AI must reach the attacker while it lives; after it is destroyed, the AI must go to
		// (15, 0, 15).
		Assert.True(run(10, () => Vector3.Distance(ai.transform.position, attacker.transform.position) < 0.1f));
		attacker.Destroyed();
		Assert.True(run(10, () => Vector3.Distance(ai.transform.position, new Vector3(15, 0, 15)) < 0.1f));
	}

	[Fact]
	public void fakePlayerCommandsAndInitReachTheCopy() {
		GameManager a = client(0, 1), b = client(0, 0);
		AiFakePlayer o = fakes(a)[0];
		Assert.True(run(2, () => copy(b, o) != null));
		AiFakePlayer c = copy(b, o);
		// With the decider gone, the commands below are not overwritten.
		UnityEngine.Object.Destroy(o.GetComponent<FakePlayerDecider>());
		run(0.05f);
		o.score = 77;
		Vector3 at = o.transform.position;
		Quaternion q = Quaternion.LookRotation(new Vector3(1, 0, 0), Vector3.up);
		o.setFireCmd(true, q);
		o.setMoveV(new Vector2(0, 1));
		Assert.True(run(2, () => c.getMoveV() == new Vector2(0, 1) && c.score == 77));
		Assert.True(Vector3.Distance(at, c.transform.position) < 0.01f);
		run(0.1f);
		// The copy's turret must match the commanded rotation to four decimals.
		Assert.Equal(q.y, c.player().turretObj.rotation.y, 4);

		// A fake created by hand is initialised and then injected; its copy must carry name,
		// nickname, score, model id and weapon id 0.
		AiFakePlayer n = a.fakePlayerSpawer.create<AiFakePlayer>("HeavyFakeTank", new Vector3(5, 0, 5));
		n.nickname = "Ace";
		n.score = 42;
		n.modelBundle = new ModelBundle { id = 7 };
		n.init();
		a.sc.inject(n);
		Assert.True(run(2, () => copy(b, n) != null));
		AiFakePlayer m = copy(b, n);
		Assert.Equal(new object[] { "HeavyFakeTank", "Ace", 42, 7, 0 }, new object[] { m.name, m.nickname, m.score, m.modelBundle.id, m.player().weaponID });
	}

	[Fact]
	public void fakePlayerKillRewardsAndDamageScaling() {
		List<AiFakePlayer> f = fakes(client(0, 2));
		run(0.1f);
		ModeConfig cfg = ModeConfigs.i().config;
		float hp = f[0].ua.hitPoint;
		hit(f[0].ua, new GameObject("Opponent").AddComponent<UnitPlayer>(), 10);
		hit(f[0].ua, f[1].ua, 10);
		// Each source is scaled by its own config rate: hp minus 10 times the real-player rate
		// minus 10 times the fake-player rate.
		Assert.Equal(hp - 10 * cfg.fakePlayerInjuryRateByRealPlayer - 10 * cfg.fakePlayerInjuryRate, f[0].ua.hitPoint, 3);

		int score = f[1].score;
		// One hit point left makes the next hit a kill, worth 10 to 59 score to the killer.
		f[0].ua.hitPoint = 1;
		hit(f[0].ua, f[1].ua, 10);
		Assert.InRange(f[1].score - score, 10, 59);

		// With proportion 0.5, the game score gain is half the exp gain, truncated; for example,
		// 25 exp gives 12.
		f[1].playerGotScoreProportion = 0.5f;
		int exp = tank.exp, gained = GameControl.score;
		f[1].ua.hitPoint = 1;
		hit(f[1].ua, tank, 10);
		Assert.Equal(1, tank.GetComponent<LocalTank>().kills);
		Assert.InRange(tank.exp - exp, 10, 59);
		Assert.Equal((int)((tank.exp - exp) * 0.5f), GameControl.score - gained);
	}

	[Fact]
	public void deciderTurnsAtBoundaryPicksTargetsFiresAndFeelsCollisions() {
		AiFakePlayer f = fakes(client(0, 1))[0];
		FakePlayerDecider d = f.GetComponent<FakePlayerDecider>();
		// The tank is moved far away so it does not compete as a target.
		tank.transform.position = new Vector3(500, 0, 500);
		f.ua.moveSpeed = 0;
		f.transform.position = new Vector3(40, 0, 0);
		Assert.True(run(3, () => ((Vector3)get(d, "moveGoal")).x >= 40));

		f.transform.position = Vector3.zero;
		// The invincible unit at x=3 is skipped, and the near unit at x=10 wins over the far one
		// at x=21.
		unit<UnitPlayer>("Shield", 3).invincible = true;
		UnitPlayer near = unit<UnitPlayer>("Near", 10), far = unit<UnitPlayer>("Far", 21);
		near.hitPoint = 1e6f;
		Assert.True(run(3, () => f.ua.target == near));
		far.transform.position = new Vector3(-100, 0, 0);
		run(0.1f);
		// Shooting is not on at once after targeting; it must start within 3 s.
		Assert.False((bool)get(f, "shooting"));
		Assert.True(run(3, () => (bool)get(f, "shooting")));
		// At x=23 the target is far enough that shooting stops. A y of 0.7071 is sin(45°), a 90°
		// yaw towards +x.
		near.transform.position = new Vector3(23, 0, 0);
		Assert.True(run(1, () => !(bool)get(f, "shooting")));
		Assert.Equal(0.7071f, ((Quaternion)get(f, "turretRotation")).y, 3);

		// A collider named Environment must not trigger the Collision state, but one named Rock
		// must; moving it to z=50 must clear the state.
		foreach (string name in new[] { "Environment", "Rock" }) {
			GameObject g = new GameObject(name);
			g.AddComponent<Collider>();
			run(0.1f);
			Assert.Equal(name == "Rock", FakePlayerDecider.State.Collision.Equals(get(d, "state")));
			g.transform.position = new Vector3(0, 0, 50);
			run(0.1f);
			Assert.NotEqual(FakePlayerDecider.State.Collision, get(d, "state"));
		}
	}

	[Fact]
	public void loadingTextDotsRiseAndFallThenStopAndStartOnce() {
		LoadingText loading = Program.scene(relay.port, out text, out tank).loadingText;
		List<int> dots = new List<int>();
		run(5, () => {
			// -1 marks null text; otherwise this is the number of characters after "Loading". Only
			// changes are recorded.
			int n = text.text == null ? -1 : text.text.Length - "Loading".Length;
			if (dots.Count == 0 || dots.Last() != n) dots.Add(n);
			return dots.Count == 19;
		});
		// The count rises from -1 through 15, then falls to 14 and 13.
		Assert.Equal(Enumerable.Range(-1, 17).Concat(new[] { 14, 13 }), dots);
		loading.stop();
		string shown = text.text;
		run(1);
		Assert.Equal(shown, text.text);
		// After two start calls the count still rises only 9 to 12 in 2.6 s, a range that excludes
		// a doubled rate.
		loading.start();
		loading.start();
		float count = (float)get(loading, "count");
		run(2.6f);
		Assert.InRange((float)get(loading, "count") - count, 9, 12);
	}

	[Fact]
	public void overlaysFollowPlayersAndLeaveWithThem() {
		GameManager a = client(0, 1);
		AiFakePlayer f = fakes(a)[0];
		run(0.1f);
		List<PlayerOverlay> list = (List<PlayerOverlay>)get(a.overlayManager, "unitOverlayList");
		// One overlay is for the local tank and one for the fake player; both are reset to scale 1
		// despite the prefab's scale of 2.
		Assert.Equal(2, list.Count);
		Assert.All(list, o => Assert.True(o.gameObject.active && o.transform.parent == a.overlayManager.transform && o.transform.localScale.x == 1));
		PlayerOverlay po = list.First(o => o.unit == f.ua);
		Assert.Equal(f.transform.position, po.transform.position);
		f.ua.Destroyed();
		run(0.15f);
		Assert.Single(list);
		Assert.True(po == null);
	}

	[Fact]
	public void startSpawnsOnFirstClientCopiesOnSecondAndRestartsDeadFakePlayerOnce() {
		GameManager a = client(2, 1), b = client(0, 0);
		Assert.Equal(new[] { 2, 1 }, new[] { ais(a).Count, fakes(a).Count });
		Assert.True(run(2, () => ais(b).Count == 2 && fakes(b).Count == 1));
		Assert.True(fakes(a)[0].isOwner());
		Assert.False(fakes(b)[0].isOwner());
		Assert.All(ais(b), c => Assert.Equal(a.sc.api.meId, c.creator));
		AiFakePlayer f = fakes(a)[0];
		f.score = 33;
		f.ua.Destroyed();
		// The replacement must appear within restartDelay plus one second, keeping nickname and
		// score 33, and no second replacement may follow.
		Assert.True(run(a.restartDelay + 1, () => fakes(a).Count == 1 && fakes(a)[0] != f && copy(b, fakes(a)[0]) != null));
		AiFakePlayer back = fakes(a)[0];
		Assert.Equal(new object[] { f.nickname, 33, 33 }, new object[] { back.nickname, back.score, copy(b, back).score });
		Assert.False(run(1, () => fakes(a).Count > 1));
	}
}
