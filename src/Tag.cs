/*
 * Message tags travel as the enum's names, and parse turns a name back into its value.
 */
using System;

public enum Tag {
	NewAi, NewFakeAi, AiSyncPos, AiFire, AiDamge, FakeAiMove, FakeAiFire
}
public static class TagF {
	public static string toString(Tag t){
		return t.ToString();
	}
	public static Tag parse(string s){
		return (Tag)Enum.Parse(typeof(Tag), s);
	}
}
