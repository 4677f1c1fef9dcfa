/*
 * Spawns AI units and keeps them in step across the network. AiSpawer draws a prefab name from a
 * LuckyDrawer, instantiates that prefab, names the object after the key and adds a SyncObject
 * component. CommRemoteAi is the base for such components: only the creating client posts position
 * every three seconds, any client whose copy is hit by its local player posts the resulting hit
 * points, and every client applies those messages. genInitDto builds the CreateAiDto announcing a
 * new unit, and subclasses extend it through setupInitDto.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TDSTK;
using RFNEet;

[System.Serializable]
public class LuckyDrawStick{
	public int count;
	public string name;
	public Unit aiPrefab;
}
public class AiSpawer : MonoBehaviour {
	public List<LuckyDrawStick> luckyDrawStick;
	internal RandomPlaceBorner points;
	LuckyDrawer<string> luckyDrawer = new LuckyDrawer<string>();
	Dictionary<string, Unit> nameMap = new Dictionary<string, Unit>();

	public void Awake(){
		points = FindObjectOfType<RandomPlaceBorner>();
		foreach(var s in luckyDrawStick){
			luckyDrawer.add(s.name, s.count);
			// Dictionary.Add throws if two sticks share a name.
			nameMap.Add(s.name, s.aiPrefab);
		}
	}
	public T create<T>(Vector3 pos) where T : SyncObject {
		string nextKey = luckyDrawer.draw();
		return this.create<T>(nextKey, pos);
	}
	public string randomKey(){
		return luckyDrawer.draw();
	}
	public T create<T>(string uaName, Vector3 pos) where T : SyncObject {
		// Throws KeyNotFoundException for a name not registered in Awake.
		Unit prefab = nameMap[uaName];
		T r = create<T>(prefab, pos);
		// This object name is what genInitDto later sends as the unit name.
		r.gameObject.name = uaName;
		return r;
	}

	private T create<T>(Unit ua, Vector3 pos) where T : SyncObject{
		Unit newA = Instantiate(ua, pos, Quaternion.identity);
		// Subclass hook, called before the sync component is added.
		setupPostAi(newA);
		return newA.gameObject.AddComponent<T>();
	}

	internal virtual void setupPostAi (Unit newA)
	{}

	private void onAiIdle(UnitAI uai){
		Transform towards = points.getNearPoint(uai.transform.position);
		uai.MoveToPoint (towards.position);
	}
}
public class CommRemoteAi : CommRemoteObject
{
	internal Unit ua;
	AiIdleNav nav;
	float syncTime = 3f;
	public virtual void init(){
		ua = getUnitComponent();

		MeshRenderer mr = GetComponentInChildren<MeshRenderer>();
		// Expects a MeshRenderer among the children.
		mr.material.color = Color.green;

		// syncPos first runs after three seconds, then every three seconds.
		InvokeRepeating("syncPos", syncTime, syncTime);

		ua.addAttckFunc(attackDamageFunc);
	}

	internal virtual Unit getUnitComponent ()
	{
		UnitAI ai = GetComponent<UnitAI>();
		nav = new AiIdleNav(ai);

		ai.triggerFiliter = onTriggerFilter;
		return ai;
	}
	
	/// <summary>
	/// Keeps objects on the player layer and fake players out of the unit's trigger handling.
	/// </summary>
	private bool onTriggerFilter (GameObject go)
	{
		var fp = go.GetComponent<AiFakePlayer>();
		return go.layer != TDS.GetLayerPlayer() && fp == null;
	}

	/// <summary>
	/// Hits from the local player are applied in full and the remaining hit points are posted; for
	/// example, hp 100 and damage 30 posts 70. Other sources go to attackDamageToOtherFunc.
	/// </summary>
	private float attackDamageFunc (AttackInstance a, float f, float hp)
	{
		UnitType type = TDSUtility.getUnitType(a.srcUnit);
		if(type == UnitType.SelfPlayer){
			postDamageDto(hp-f);
			return f;
		}
		return attackDamageToOtherFunc(a, f, hp);
	}

	/// <summary>
	/// Base rule: fake players deal half damage and everything else deals none, so 40 from a fake
	/// player becomes 20.
	/// </summary>
	internal virtual float attackDamageToOtherFunc (AttackInstance a, float f, float hp)
	{
		if(a.srcUnit != null && a.srcUnit.GetComponent<AiFakePlayer>() != null){
			return f * 0.5f;
		}
		return 0;
	}

	private void postDamageDto(float finalHP){
		// Nothing is posted when the hit leaves zero or fewer hit points.
		if(finalHP > 0){
			AiDamgeDto dto = new AiDamgeDto();
			dto.hp = finalHP;
			dto.pos = new Pos(transform.position);
			post(dto);
		}
	}
	void syncPos(){
		try{
			// Only the creating client broadcasts; any exception is logged.
			if(this.creator.Equals(api.meId)){
				PosTargetDto dto = new PosTargetDto(transform.position);
				dto.tag = TagF.toString(Tag.AiSyncPos);
				setupTargetId(dto);
				post(dto);
			}
		}catch(Exception ex){
			Debug.LogException(ex);
		}
	}
	void setupTargetId(PosTargetDto d){
		// Target ids let peers resolve the same target; they stay unset when the target has no
		// SyncObject.
		if(this.ua.target != null){
			var so = ua.target.GetComponent<SyncObject>();
			if(so != null){
				d.tpid = so.pid;
				d.toid = so.oid;
			}
		}
	}
	internal override void onRemoteUpdate(RemoteData s){
		Tag tag = TagF.parse(s.tag);
		switch(tag){
		// AiSyncPos and AiFire messages are both read as PosTargetDto.
		case Tag.AiSyncPos:
			syncPos(s);
			break;
		case Tag.AiFire:
			syncPos(s);
			break;
		case Tag.AiDamge:
			syncAttackDamage(s);
			break;
		}
	}
	private void syncAttackDamage(RemoteData s){
		AiDamgeDto dto = s.to<AiDamgeDto>();
		ua.hitPoint = dto.hp;
		this.transform.position = dto.pos.toVector3(transform.position.y);
	}
	private void syncPos(RemoteData s){
		PosTargetDto dto = s.to<PosTargetDto>();
		transform.position = dto.toVector3(transform.position.y);
		// An empty or unresolved target id clears the target.
		if(dto.tpid != null && dto.tpid.Length > 0){
			QueryUtils qu = GameManager.getInstance().sc.queryUitls;
			var target = qu.findObject(dto.tpid, dto.toid);
			if(target != null){
				ua.target = target.GetComponent<Unit>();
			} else {
				ua.target = null;
			}
		} else {
			ua.target = null;
		}
	}
	internal override void onRemoved (RemoteData rd)
	{
		if(gameObject != null){
			this.ua.Destroyed();
		}
	}

	/// <summary>
	/// setup receives the final DTO, after any subclass has replaced or extended it.
	/// </summary>
	public override RemoteData genInitDto ()
	{
		var dto = new CreateAiDto();
		dto.name = gameObject.name;
		dto.pos  = new Pos(transform.position);
		dto = setupInitDto(dto);
		this.setup(dto);
		return dto;
	}

	internal virtual CreateAiDto setupInitDto (CreateAiDto cad)
	{
		return cad;
	}
	
}
public class CreateAiDto : RemoteData{
	public string name;
	public Pos pos;
	public CreateAiDto(){
		tag = TagF.toString(Tag.NewAi);
	}
}
