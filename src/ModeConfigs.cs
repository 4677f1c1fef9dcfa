/// <summary>
/// Holds one shared set of fake player tuning values, reached through ModeConfigs.i().
/// </summary>
public class ModeConfig {
	public float fakePlayerInjuryRateByRealPlayer = 0.8f;
	public float fakePlayerInjuryRate = 0.5f;
	public int fakePlayerHitRealPlayerPoint = 100;
}
public class ModeConfigs {
	static ModeConfigs instance = new ModeConfigs();
	public ModeConfig config = new ModeConfig();

	public static ModeConfigs i(){
		return instance;
	}
}
