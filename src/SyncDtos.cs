/*
 * Message payloads for syncing units. Positions travel as x and z only, and the caller supplies
 * the height when converting back to Vector3.
 */
using RFNEet;
using UnityEngine;

/// <summary>
/// A position on the ground plane: x and z.
/// </summary>
public class Pos {
	public float x, z;
	public Pos(){}
	public Pos(Vector3 v){
		x = v.x;
		z = v.z;
	}
	/// <summary>
	/// The Vector2's y is stored as z.
	/// </summary>
	public Pos(Vector2 v){
		x = v.x;
		z = v.y;
	}
	public Vector3 toVector3(float y){
		return new Vector3(x, y, z);
	}
	public Vector2 toVector2(){
		return new Vector2(x, z);
	}
}
public class QuaternionDto {
	public float x, y, z, w;
	public QuaternionDto(){}
	public QuaternionDto(Quaternion q){
		x = q.x; y = q.y; z = q.z; w = q.w;
	}
	public Quaternion toQuaternion(){
		return new Quaternion { x = x, y = y, z = z, w = w };
	}
}
public class PosTargetDto : RemoteData {
	public Pos pos;
	public string tpid, toid;
	public PosTargetDto(){}
	public PosTargetDto(Vector3 v){
		pos = new Pos(v);
	}
	public Vector3 toVector3(float y){
		return pos.toVector3(y);
	}
}
public class AiDamgeDto : RemoteData {
	public float hp;
	public Pos pos;
	public AiDamgeDto(){
		// The tag is set on construction so the receiver can tell damage messages apart.
		tag = TagF.toString(Tag.AiDamge);
	}
}
