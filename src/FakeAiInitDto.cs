/*
 * Creation message for a fake player: the base AI fields plus model, weapon, nickname and score.
 */
using RFNEet;
using UnityEngine;

public class FakeAiInitDto : CreateAiDto
{
	public int score;
	public ModelBundle mb;
	public string nickname;
	public int wid;

	public FakeAiInitDto() {
		this.tag = TagF.toString(Tag.NewFakeAi);
	}
	public FakeAiInitDto (CreateAiDto cad)
	{
		tag = TagF.toString(Tag.NewFakeAi);
		name = cad.name;
		pos = cad.pos;
	}
}
