/*
 * Shows baseText followed by a dot count that climbs from 0 to 15 and back, redrawn every 0.15
 * seconds after a one-second delay, while played guards against double scheduling.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingText : MonoBehaviour {
	private Text text;
	private float count = 0;

	public bool played {
		get;
		private set;
	}

	public string baseText = "Loading";

	private void Awake() {
		text = GetComponent<Text>();
	}

	private void Start() {
		this.start();
	}

	private void refleshText() {
		// PingPong keeps the dot count between 0 and 15: count 17 gives 13 dots.
		float length = Mathf.PingPong(count, 15f);
		string dataText = string.Empty;
		for (int i = 0; i < length; i++) {
			dataText += ".";
		}

		text.text = baseText + dataText;
		count++;
	}

	public void stop() {
		if (played) {
			played = false;
			CancelInvoke();
		}
	}

	public void start() {
		if (!played) {
			played = true;
			InvokeRepeating("refleshText", 1f, 0.15f);
		}
	}
}
