using UnityEngine;

/// <summary>
/// Marks the local player's tank.
/// </summary>
public class LocalTank : MonoBehaviour {
	public int kills;

	public void killOne(){
		kills++;
	}
}
/// <summary>
/// Which tank model a fake player shows.
/// </summary>
public class ModelBundle {
	public int id;
}
