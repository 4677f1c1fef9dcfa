using System;
using UnityEngine;
using TDSTK;

/// <summary>
/// Follows its unit; once the unit is gone it hands itself to the callback.
/// </summary>
public class PlayerOverlay : MonoBehaviour {
	internal Unit unit;
	Action<PlayerOverlay> onGone;

	public void init(Canvas canvas, Unit unit, Action<PlayerOverlay> onGone){
		this.unit = unit;
		this.onGone = onGone;
	}
	private void Update(){
		if(unit == null){
			onGone(this);
		} else {
			transform.position = unit.transform.position;
		}
	}
}
