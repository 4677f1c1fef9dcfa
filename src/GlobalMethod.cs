/*
 * Sorts units into kinds and converts positions between the ground plane and 3D, where the 2D y
 * stands for the 3D z.
 */
using System.Linq;
using UnityEngine;
using TDSTK;

public enum UnitType {
	SelfPlayer, OpponentPlayer, FakePlayer, AiUnit, NotUnit
}
public static class TDSUtility {
	public static UnitType getUnitType(Unit u){
		if(u == null){
			return UnitType.NotUnit;
		}
		// This is checked before the UnitPlayer test because fake players carry a UnitPlayer too.
		if(u.GetComponent<AiFakePlayer>() != null){
			return UnitType.FakePlayer;
		}
		if(u is UnitPlayer){
			return u.GetComponent<LocalTank>() != null ? UnitType.SelfPlayer : UnitType.OpponentPlayer;
		}
		return UnitType.AiUnit;
	}
}
public static class GlobalMethod {
	public static Vector2 convert2D(Vector3 v){
		return new Vector2(v.x, v.z);
	}
	public static Vector3 convert3D(Vector2 v, float y){
		return new Vector3(v.x, y, v.y);
	}
	/// <summary>
	/// Inside the rectangle that the border points span.
	/// </summary>
	public static bool containsBoundary(Vector2 p){
		// Uses the bounding box of the border points. With corners at ±15, (15, 0) is inside
		// because edges count, and (20, 0) is outside.
		var ps = RandomPlaceBorner.getInstance().points.Select(t => convert2D(t.position)).ToList();
		return p.x >= ps.Min(v => v.x) && p.x <= ps.Max(v => v.x) && p.y >= ps.Min(v => v.y) && p.y <= ps.Max(v => v.y);
	}
	public static bool isRealPlayer(Unit u){
		UnitType type = TDSUtility.getUnitType(u);
		return type == UnitType.SelfPlayer || type == UnitType.OpponentPlayer;
	}
}
