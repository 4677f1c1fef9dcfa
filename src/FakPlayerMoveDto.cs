/*
 * Network message with a fake player's position and chosen move vector.
 */
using RFNEet;
using UnityEngine;

public class FakPlayerMoveDto : RemoteData
{
	public Pos moveTo , pos;

	public FakPlayerMoveDto() {
		tag = TagF.toString(Tag.FakeAiMove);
	}

}
