using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Draws an item with odds weighted by its count.
/// </summary>
public class LuckyDrawer<T> {
	List<KeyValuePair<T, int>> items = new List<KeyValuePair<T, int>>();

	public void add(T item, int count){
		items.Add(new KeyValuePair<T, int>(item, count));
	}
	public T draw(){
		int r = UnityEngine.Random.Range(0, items.Sum(i => i.Value));
		foreach(var i in items){
			if(r < i.Value){
				return i.Key;
			}
			r -= i.Value;
		}
		return default(T);
	}
}
