/*
 * Instantiates overlayPrefab under this canvas for a player unit, tracks it in a list, and hands
 * it onDestroy so the overlay can be unlisted and destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using TDSTK;
using UnityEngine.UI;

public class PlayerUiOverlayManager : MonoBehaviour {
	public GameObject overlayPrefab;
	private CanvasScaler canvasScaler;
	private Canvas canvas;

	List<PlayerOverlay> unitOverlayList = new List<PlayerOverlay>();

	private void Awake() {
		this.canvas = GetComponent<Canvas>();
	}

	public void create<T>(Unit player) where T : PlayerOverlay {
		GameObject obj = GameObject.Instantiate(overlayPrefab);
		T uoverlay = obj.AddComponent<T>();
		uoverlay.gameObject.SetActive(true);
		// Assigning parent keeps the world transform, so local scale is reset to 1 after
		// reparenting under the canvas.
		uoverlay.transform.parent = this.transform;
		uoverlay.transform.localScale = new Vector3(1, 1, 1);
		this.unitOverlayList.Add(uoverlay);
		// canvas is read in Awake, so create must run after Awake.
		uoverlay.init(this.canvas, player, this.onDestroy);
	}

	void onDestroy(PlayerOverlay po) {
		this.unitOverlayList.Remove(po);
		GameObject.Destroy(po.gameObject);
	}
}
