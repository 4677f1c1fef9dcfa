/*
 * Network message with a fake player's fire flag, turret rotation, position and score.
 */
using RFNEet;
using UnityEngine;

public class FakePlayerFireDto : RemoteData
{
	public bool shooting;
	public QuaternionDto q;
	public Pos pos;
	public int score;

	public FakePlayerFireDto() {
		tag = TagF.toString(Tag.FakeAiFire);
	}
}
