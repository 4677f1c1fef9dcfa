/*
 * Plain record of a fake player's identity, spawn position, loadout, score and restart state.
 */
using UnityEngine;

public class FakePlayerInfo {
	public string name;
	public UnityEngine.Vector3 position;
	public ModelBundle mb;
	public string nickname;
	public int weaponId;
	public int score;
	internal AiFakePlayer _afp;
	internal bool restarted;
	internal float restartAt;
}
