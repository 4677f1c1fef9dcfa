/*
 * Drives a networked AI tank that poses as a player. On the owning client, FakePlayerDecider
 * issues commands through setMoveV and setFireCmd, which store them and post them as DTOs; on
 * other clients, onRemoteUpdate writes the same fields from the received DTOs. FixedUpdate applies
 * the stored move vector and fire state on every client, so all copies act on the same inputs.
 * init must run before Start, because player() reads the unit that init stores. The file also
 * holds the AI fire message and AiIdleNav, which sends idle AI units toward their last attacker or
 * a nearby border point.
 */
using UnityEngine;
using System;
using RFNEet;
using TDSTK;

public class AiFakePlayer : CommRemoteAi
{
	public float playerGotScoreProportion ;
	public int minGainExp = 10;
	public int gainExpRange = 50;
	public string nickname = "AiFakePlayer";
	bool shooting;
	UnityEngine.Vector2 moveV = UnityEngine.Vector2.zero;
	Quaternion turretRotation = Quaternion.identity;
	internal FakePlayerInfo info;
	FakePlayerDecider decider;
	/// <summary>
	/// Defaults to a no-op so OnDestroy can call it without a null check; setOnFakePlayerDestroy
	/// replaces it.
	/// </summary>
	Action<AiFakePlayer> onFakePlayerDestroy = a => {};
	internal int score;
	internal ModelBundle modelBundle;
	public UnityEngine.Vector3 p = UnityEngine.Vector3.zero;
	/// <summary>
	/// Uses the UnitPlayer instead of the base version, so no AiIdleNav or trigger filter is set up
	/// for a fake player.
	/// </summary>
	internal override Unit getUnitComponent ()
	{
		return GetComponent<UnitPlayer>();
	}
	internal UnityEngine.Vector2 getMoveV(){
		return moveV;
	}
	public override void init ()
	{
		base.init ();
		player().aiControllered = true;
		decider = GetComponent<FakePlayerDecider>();
		decider.init(this);
		this.gameObject.layer = TDS.GetLayerAIUnit();
	}

	public UnitPlayer player(){
		return (UnitPlayer) this.ua;
	}
	private void Start(){
		player().SwitchWeapon(player().weaponID);
		player().SetDestroyCallback(onDestroyed);
	}

	internal bool restarted = false;
	/// <summary>
	/// Rewards the unit passed to the destroy callback. A local player gets minGainExp to
	/// minGainExp+gainExpRange-1 experience (10 to 59 with the defaults, since the int Range
	/// excludes its max), plus a kill and score scaled by playerGotScoreProportion. Another fake
	/// player instead gets the same kind of random amount added to its score.
	/// </summary>
	private void  onDestroyed(UnitPlayer up) {
		UnitType type = TDSUtility.getUnitType(up);
		if(type == UnitType.SelfPlayer){
			var gainedExp = UnityEngine.Random.Range(minGainExp, minGainExp + gainExpRange);
			up.GainExp(gainedExp);
			up.GetComponent<LocalTank>().killOne();
			GameControl.GainScore((int)(gainedExp * playerGotScoreProportion));
		} else if (type == UnitType.FakePlayer){
			AiFakePlayer fp = up.GetComponent<AiFakePlayer>();
			if(fp != null){
				fp.score += UnityEngine.Random.Range(minGainExp, minGainExp + gainExpRange);
			}
		}
	}
	/// <summary>
	/// Scales incoming damage by the mode config, using one rate when the attacker is a real player
	/// and another for any other source.
	/// </summary>
	internal override float attackDamageToOtherFunc (AttackInstance a, float f, float hp)
	{
		UnitType type = TDSUtility.getUnitType(a.srcUnit);
		if(type == UnitType.SelfPlayer || type == UnitType.OpponentPlayer){
			return f * ModeConfigs.i().config.fakePlayerInjuryRateByRealPlayer;
		}
		return f * ModeConfigs.i().config.fakePlayerInjuryRate;
	}
	/// <summary>
	/// Runs on every client: the owner's values come from the decider, and a remote copy's values
	/// come from the last synced DTO.
	/// </summary>
	void FixedUpdate(){
		player().Move(moveV);
		fire();
	}
	internal void setFireCmd(bool shooting, Quaternion q){
		this.turretRotation = q;
		this.shooting = shooting;
		postFireCmd();
	}
	/// <summary>
	/// Position and score travel with each fire command, so peers correct both whenever firing
	/// changes.
	/// </summary>
	private void postFireCmd(){
		FakePlayerFireDto dto = new FakePlayerFireDto();
		dto.q = new QuaternionDto(turretRotation);
		dto.shooting = shooting;
		dto.score = score;
		dto.pos = new Pos(transform.position);
		post(dto);
	}
	internal void setOnFakePlayerDestroy(Action<AiFakePlayer> onFakePlayerDestroy){
		this.onFakePlayerDestroy = onFakePlayerDestroy;
	}
	private void fire(){
		// Fires only when CanFire returns 0; the turret is turned first so the shot follows the
		// decided rotation.
		if(shooting && player().CanFire() == 0){
			player().turretObj.rotation = turretRotation;
			player().FireWeapon();
		}
	}
	internal void setMoveV(UnityEngine.Vector2 v){
		moveV = v;
		postMoveVDto();
	}
	void postMoveVDto(){
		FakPlayerMoveDto dto = new FakPlayerMoveDto();
		dto.pos = new Pos (transform.position);
		dto.moveTo = new Pos (moveV);
		post(dto);
	}
	internal override void onRemoteUpdate (RemoteData s)
	{
		// Only these two tags are handled here and the base handler is not called, so any other
		// tag is ignored.
		Tag tag = TagF.parse(s.tag);
		switch(tag){
		case Tag.FakeAiMove:
			syncMove(s);
			break;
		case Tag.FakeAiFire:
			syncFire(s);
			break;
		}
	}
	private void syncFire(RemoteData s){
		FakePlayerFireDto dto = s.to<FakePlayerFireDto>();
		transform.position = dto.pos.toVector3(transform.position.y);
		shooting = dto.shooting;
		this.turretRotation = dto.q.toQuaternion();
		this.score = dto.score;
	}
	private void syncMove(RemoteData s){
		FakPlayerMoveDto dto = s.to<FakPlayerMoveDto>();
		transform.position = dto.pos.toVector3(transform.position.y);
		moveV = dto.moveTo.toVector2();
	}

	/// <summary>
	/// Extends the base creation message with model, weapon, nickname and score, so peers can build
	/// a matching fake player.
	/// </summary>
	internal override CreateAiDto setupInitDto (CreateAiDto cad)
	{
		return new FakeAiInitDto (cad){
			mb        = modelBundle,
			wid       = player().weaponID,
			nickname  = nickname,
			score     = score
		};

	}
	internal bool isOwner(){
		// True when connected and this client created the object; the decider acts only while this
		// holds.
		return api != null && api.meId.Equals(creator);
	}
	/// <summary>
	/// Announces removal to peers before notifying the registered listener.
	/// </summary>
	private void OnDestroy(){
		this.postRemoveSelf(null);
		onFakePlayerDestroy(this);
	}
}
public class AiFireDto : RemoteData{
	public float targetDist;
	public Pos pos;
	public AiFireDto(){
		tag = TagF.toString(Tag.AiFire);
	}
}
public class AiIdleNav{
	private UnitAI ai;
	private bool attacked;
	private Unit attacker;
	/// <summary>
	/// Hooks into the unit's idle action and damage chain; the cast means the unit must be a
	/// UnitAI.
	/// </summary>
	internal AiIdleNav(Unit ai){
		this.ai = ((UnitAI)ai);
		this.ai.idleAction = onAiIdle;
		this.ai.addAttckFunc(onAttacked);
	}

	private float onAttacked (AttackInstance attInstance, float damage, float hitPoint)
	{
		attacked = true;
		attacker = attInstance.srcUnit;
		return damage;
	}

	private void onAiIdle(UnitAI uai){
		UnityEngine.Vector3 goal = UnityEngine.Vector3.zero;
		// Chases the attacker while it exists and is not destroyed; otherwise clears the flag and
		// heads to the border point nearest the unit.
		if(attacked && attacker != null && !attacker.IsDestroyed()){
			goal = attacker.transform.position;
		} else {
			attacked = false;
			var towards = RandomPlaceBorner.getInstance().getNearPoint(uai.transform.position);
			goal = towards.position;
		}
		uai.MoveToPoint(goal);
	}
}
