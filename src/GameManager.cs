/*
 * Connects to the relay on Start. Only on the client reported as first does it create the AIs and
 * fake players, registering each with SyncCenter so their init messages reach the others. Other
 * clients build their copies in onNewObject, which SyncCenter calls for each init message. Each
 * fake player keeps one FakePlayerInfo: a death marks it with a restart time, and Update spawns it
 * again from that info, keeping its score and weapon.
 */
using System.Collections.Generic;
using UnityEngine;
using TDSTK;
using RFNEet;

public enum GameStatus {
	Loading, Playing
}
/// <summary>
/// The scene's manager: connects, spawns the AIs and fake players on the first client in the room,
/// builds the copies of those another client made, and brings each dead fake player back once.
/// </summary>
public class GameManager : MonoBehaviour {
	static GameManager instance;
	public string host = "127.0.0.1";
	public int port;
	public int aiCount = 3;
	public int fakePlayerCount = 2;
	public float restartDelay = 3f;
	public AiSpawer aiSpawer;
	public AiSpawer fakePlayerSpawer;
	public PlayerUiOverlayManager overlayManager;
	public LoadingText loadingText;
	internal GameStatus status = GameStatus.Loading;
	internal SyncCenter sc;
	List<FakePlayerInfo> infos = new List<FakePlayerInfo>();

	public static GameManager getInstance(){
		return instance;
	}
	private void Awake(){
		instance = this;
		sc = GetComponent<SyncCenter>();
		sc.onNewObject = onNewObject;
	}
	private void Start(){
		// Blocks until the relay's hello arrives; status and the loading text change only after
		// that.
		bool first = sc.connect(host, port);
		status = GameStatus.Playing;
		loadingText.stop();
		LocalTank tank = FindObjectOfType<LocalTank>();
		if(tank != null){
			overlayManager.create<PlayerOverlay>(tank.GetComponent<Unit>());
		}
		if(!first){
			return;
		}
		for(int i = 0; i < aiCount; i++){
			// init runs before inject because inject sends the object's init message at once.
			CommRemoteAi ai = aiSpawer.create<CommRemoteAi>(randomPos());
			ai.init();
			sc.inject(ai);
			Debug.Log("spawned AI " + ai.oid + " " + ai.name);
		}
		for(int i = 0; i < fakePlayerCount; i++){
			FakePlayerInfo info = new FakePlayerInfo();
			info.name = fakePlayerSpawer.randomKey();
			info.position = randomPos();
			info.mb = new ModelBundle { id = i };
			info.nickname = "Bot" + i;
			infos.Add(info);
			spawnFakePlayer(info);
		}
	}
	private void Update(){
		foreach(FakePlayerInfo info in infos){
			// restarted stays true while the fake player lives. After a death at 20 s with the 3 s
			// delay, the first Update at 23 s or later spawns it again.
			if(!info.restarted && Time.time >= info.restartAt){
				spawnFakePlayer(info);
				Debug.Log("respawned " + info.nickname + " with score " + info.score);
			}
		}
	}
	private Vector3 randomPos(){
		return RandomPlaceBorner.getInstance().getRandomTransform().position;
	}
	private void spawnFakePlayer(FakePlayerInfo info){
		AiFakePlayer afp = fakePlayerSpawer.create<AiFakePlayer>(info.name, info.position);
		// The first spawn keeps the prefab's weapon.
		if(info._afp is null){
			info.weaponId = afp.GetComponent<UnitPlayer>().weaponID;
		}
		setupFakePlayer(afp, info.mb, info.weaponId, info.nickname, info.score);
		info._afp = afp;
		info.restarted = true;
		afp.info = info;
		afp.setOnFakePlayerDestroy(onFakePlayerDestroy);
		sc.inject(afp);
		Debug.Log("spawned fake player " + afp.oid + " " + info.nickname);
	}
	private void onFakePlayerDestroy(AiFakePlayer afp){
		afp.info.score = afp.score;
		afp.info.restarted = false;
		afp.info.restartAt = Time.time + restartDelay;
	}
	private AiFakePlayer setupFakePlayer(AiFakePlayer afp, ModelBundle mb, int weaponId, string nickname, int score){
		afp.modelBundle = mb;
		afp.GetComponent<UnitPlayer>().weaponID = weaponId;
		afp.nickname = nickname;
		afp.score = score;
		afp.init();
		overlayManager.create<PlayerOverlay>(afp.player());
		return afp;
	}
	/// <summary>
	/// Builds the copy of an object that another client created; its ids and creator come from the message.
	/// </summary>
	private CommRemoteObject onNewObject(RemoteData rd){
		CreateAiDto dto = rd.to<CreateAiDto>();
		Debug.Log("copy of " + rd.pid + "/" + rd.oid + " " + dto.name);
		// Enum.Parse throws for an unknown tag. Any known tag other than NewAi is built as a fake
		// player.
		if(TagF.parse(rd.tag) == Tag.NewAi){
			CommRemoteAi ai = aiSpawer.create<CommRemoteAi>(dto.name, dto.pos.toVector3(0));
			ai.init();
			return ai;
		}
		// The same message is read a second time, now as the fake player's init data.
		FakeAiInitDto f = rd.to<FakeAiInitDto>();
		return setupFakePlayer(fakePlayerSpawer.create<AiFakePlayer>(f.name, f.pos.toVector3(0)), f.mb, f.wid, f.nickname, f.score);
	}
}
