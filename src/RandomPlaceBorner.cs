using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The border points of the map, where units spawn and idle AIs head.
/// </summary>
public class RandomPlaceBorner : MonoBehaviour {
	static RandomPlaceBorner instance;
	public List<Transform> points;

	private void Awake(){
		instance = this;
	}
	public static RandomPlaceBorner getInstance(){
		return instance;
	}
	public Transform getNearPoint(Vector3 pos){
		return points.OrderBy(t => Vector3.Distance(t.position, pos)).First();
	}
	public Transform getRandomTransform(){
		return points[Random.Range(0, points.Count)];
	}
}
