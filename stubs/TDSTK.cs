// Small replacement for the TDSTK top-down shooter toolkit: only the members the game's scripts call,
// with units that take hits, move, fire and die.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TDSTK {
	public class AttackInstance {
		public Unit srcUnit;
		public float damage;
	}
	public class Weapon {
		public float range = 20, cooldown = 0.5f, damage = 10;
	}

	public class Unit : MonoBehaviour {
		public float hitPoint = 100, moveSpeed = 5;
		public Unit target;
		public delegate float AttckFunc(AttackInstance a, float damage, float hitPoint);
		List<AttckFunc> attckFuncs;
		bool dead;
		internal Unit killer;

		void Awake() {
			attckFuncs = new List<AttckFunc>();
		}
		public void addAttckFunc(AttckFunc f) {
			attckFuncs.Add(f);
		}
		// Each func gets the damage the previous one returned, and the hit point before the hit.
		internal void applyAttack(AttackInstance a) {
			if (dead) return;
			float damage = a.damage;
			foreach (AttckFunc f in attckFuncs) damage = f(a, damage, hitPoint);
			hitPoint -= damage;
			if (hitPoint <= 0) {
				killer = a.srcUnit;
				Destroyed();
			}
		}
		public bool IsDestroyed() {
			return dead;
		}
		public void Destroyed() {
			if (dead) return;
			dead = true;
			onDestroyed();
			Destroy(gameObject);
		}
		internal virtual void onDestroyed() {}
	}

	public class UnitAI : Unit {
		public float aggroRange = 15;
		public Action<UnitAI> idleAction;
		public Func<GameObject, bool> triggerFiliter;
		Vector3? goal;

		public void MoveToPoint(Vector3 p) {
			goal = p;
		}
		// Hunts the nearest player that the filter allows, else goes to its point and then idles.
		void Update() {
			if (target == null) {
				target = Physics.OverlapSphere(transform.position, aggroRange).Select(c => c.GetComponent<UnitPlayer>())
					.Where(p => p != null && triggerFiliter(p.gameObject))
					.OrderBy(p => Vector3.Distance(p.transform.position, transform.position)).FirstOrDefault();
			}
			Vector3 to = (target != null ? target.transform.position : goal ?? transform.position) - transform.position;
			float step = moveSpeed * Time.deltaTime;
			if (to.magnitude > step) {
				transform.position = transform.position + to * (step / to.magnitude);
			} else {
				transform.position = transform.position + to;
				if (target == null && idleAction != null) idleAction(this);
			}
		}
	}

	public class UnitPlayer : Unit {
		public bool aiControllered, invincible;
		public int weaponID, exp;
		public List<Weapon> weaponList = new List<Weapon> { new Weapon() };
		float firedAt = -999;
		Action<UnitPlayer> destroyCallback;

		public Transform turretObj { get { return transform; } }
		public void SwitchWeapon(int id) {
			weaponID = id;
		}
		public Weapon getCurrentWeapon() {
			return weaponList[weaponID];
		}
		// 0 when ready, 1 while the weapon cools down.
		public int CanFire() {
			return Time.time - firedAt >= getCurrentWeapon().cooldown ? 0 : 1;
		}
		// Hits the first other unit along the turret's facing within range.
		public void FireWeapon() {
			firedAt = Time.time;
			Vector3 dir = turretObj.rotation * Vector3.forward;
			Unit hit = null;
			float best = float.MaxValue;
			foreach (Collider c in Physics.OverlapSphere(transform.position, getCurrentWeapon().range)) {
				Unit u = c.GetComponent<Unit>();
				Vector3 d = c.transform.position - transform.position;
				float along = Vector3.Dot(d, dir);
				if (u != null && u != this && along > 0 && along < best && (d - dir * along).magnitude <= c.radius) {
					best = along;
					hit = u;
				}
			}
			if (hit != null) hit.applyAttack(new AttackInstance { srcUnit = this, damage = getCurrentWeapon().damage });
		}
		public void Move(Vector2 v) {
			transform.position = transform.position + new Vector3(v.x, 0, v.y) * (moveSpeed * Time.deltaTime);
		}
		public void GainExp(int e) {
			exp += e;
		}
		public bool IsInvincible() {
			return invincible;
		}
		// The callback gets the player that dealt the lethal hit, or null.
		public void SetDestroyCallback(Action<UnitPlayer> cb) {
			destroyCallback = cb;
		}
		internal override void onDestroyed() {
			if (destroyCallback != null) destroyCallback(killer as UnitPlayer);
		}
	}

	public static class TDS {
		public static int GetLayerPlayer() { return 8; }
		public static int GetLayerAIUnit() { return 9; }
	}
	public static class GameControl {
		public static int score;
		public static void GainScore(int s) {
			score += s;
		}
	}
}
