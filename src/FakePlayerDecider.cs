/*
 * Decides a fake player's movement and shooting, but only on the client that owns it. Each Update
 * refreshes the state from the target and collisions, then runs three countdowns that choose a
 * move goal, a move vector and a shoot command. These are pushed through AiFakePlayer setters,
 * which post them to peers. While the client is owner, repeating invokes pick targets, steer away
 * from the boundary and add score; losing ownership cancels them.
 */
using UnityEngine;
using TDSTK;

public class FakePlayerDecider:MonoBehaviour{
    public enum State
    {
        Idle,
        FindTarget,
        Collision
    }
    private State state;

    private UnitPlayer player;
    private AiFakePlayer afp;
    private float startAt;
    private bool owned;
    public float alertCollisionSensitive = 10;
    Vector3 moveGoal = Vector3.zero;

    /// <summary>
    /// Start very large so the first owned Update decides immediately; alertBoundary resets the
    /// move countdown to this value to force a fresh move vector.
    /// </summary>
    float _goalCountDown  = 9999999f;
    float _moveCountDown = 9999999f;
    float _shootCountDown= 9999999f;

    private void Awake(){
		this.startAt = Time.time;
        this.player = GetComponent<TDSTK.UnitPlayer>();
    }
    /// <summary>
    /// Until this runs, afp is null and Update treats the object as not owned.
    /// </summary>
    public void init(AiFakePlayer afp){
        this.afp = afp;
        this.player.addAttckFunc(this.onAttckFunc);
    }
    private float onAttckFunc(AttackInstance a, float damage, float hitPoint)
    {
        // Retaliation: the attacker becomes the target, and damage passes through unchanged.
        this.player.target = a.srcUnit;
        return damage;
    }


    private void Update(){

		if(this.afp != null && this.afp.isOwner()){
            this.setupOwner(true);
            this.updateState();
            this.countDownDecideGoal();
            this.countDownDecideMoveV();
            this.countDownDecideShoot();
        } else {
            this.setupOwner(false);
        }
    }
    /// <summary>
    /// Invokes start or stop only when ownership changes; CancelInvoke stops all invokes on this
    /// component.
    /// </summary>
    private void setupOwner(bool v)
    {
        if (v != this.owned)
        {
            if (v)
            {
                InvokeRepeating("routineFindTarget", 0.7f, 2.5f);
                InvokeRepeating("alertBoundary", 2f, 3f);
				InvokeRepeating("routineScorePlus", 5,3);
            }
            else
            {
                CancelInvoke();
            }
            this.owned = v;
        }
    }

	private void routineScorePlus(){
		// The int range gives -12 to 89 and negatives become 0, so 13 of the 102 outcomes add
		// nothing.
		int s = UnityEngine.Random.Range(-12,90);
		s = s > 0 ? s : 0;
		this.afp.score += s;
	}

    private void alertBoundary()
    {
        // Projects the position ahead by the move vector times alertCollisionSensitive; with moveV
        // (1,0) and 10 that is 10 units. If that point leaves the boundary, the goal is set the
        // same distance in the opposite direction.
        Vector2 pos = GlobalMethod.convert2D(transform.position) + afp.getMoveV() * alertCollisionSensitive;
        if (!GlobalMethod.containsBoundary(pos)){
            this.moveGoal = transform.position - GlobalMethod.convert3D(afp.getMoveV() * alertCollisionSensitive, transform.position.y);
            this._moveCountDown = 9999999f;
        }
    }


    private void countDownDecideShoot()
    {
        if (this.player.target != null)
        {
            // Re-decides at most about every 0.35 seconds; without a target, a stop command is
            // posted every frame.
            if (_shootCountDown > 0.35f)
            {
                _shootCountDown = 0f;
                this.decideShoot();
            }
            this._shootCountDown += Time.deltaTime;
        }
        else
        {
            this.afp.setFireCmd(false, Quaternion.identity);
        }
    }

    private void decideShoot()
    {
		// Holds fire for the first five seconds after Awake while the game is playing.
		if(Time.time - startAt < 5 
		   && GameManager.getInstance().status == GameStatus.Playing){
			this.afp.setFireCmd(false, Quaternion.identity);
			return;
		}
        Quaternion q = Quaternion.LookRotation(this.player.target.transform.position - transform.position, Vector3.up);
        float dist = Vector3.Distance(this.player.target.transform.position, transform.position);
        // Fires within 110% of weapon range; the rotation is sent either way, so the turret aim
        // still syncs.
        if (dist < this.player.getCurrentWeapon().range * 1.1f)
        {
            this.afp.setFireCmd(true, q);
        }
        else
        {
            this.afp.setFireCmd(false, q);
        }
    }

    private void countDownDecideGoal() {
        // Goal intervals are 16, 5 or 2 seconds for Idle, FindTarget or Collision.
        if(this._goalCountDown > getGoalRateByState()){
            this._goalCountDown = 0f;
            this.decideMoveGoal();
        }
        this._goalCountDown += Time.deltaTime;
    }

    private void decideMoveGoal(){
		// A random border point is the fallback; a real-player target is chased only when isChase
		// succeeds, and any other target has a 50% chance.
		moveGoal = RandomPlaceBorner.getInstance().getRandomTransform().position;
        bool isRp = GlobalMethod.isRealPlayer(player.target);

		if(isRp){
			this.moveGoal = this.isChase() ? player.target.transform.position : moveGoal;
		} else {
			this.moveGoal = player.target != null && Random.value > 0.5 ? player.target.transform.position : moveGoal;

		}
    }

    private void countDownDecideMoveV()
    {
        if (this._moveCountDown > getMoveVRate())
        {
            this._moveCountDown = 0f;
            this.decideMoveV();
        }
        this._moveCountDown += Time.deltaTime;
    }

    private void decideMoveV()
    {
        // Works in the x–z plane with each component clamped to [-1,1]. About 25% of the time it
        // moves diagonally; otherwise it picks one axis, weighted by magnitude. For v=(3,1), x is
        // chosen with chance 3/4, giving (1,0).
        Vector3 moveTo = this.moveGoal - transform.position;
        Vector2 v = new Vector2(moveTo.x, moveTo.z);
        if (v == Vector2.zero)
        {
            this.afp.setMoveV(Vector2.zero);
        }
        else if (v.x == 0f)
        {
            this.afp.setMoveV(new Vector2(0f, Mathf.Clamp(v.y, -1f, 1f)));
        }
        else if (v.y == 0f)
        {
            this.afp.setMoveV(new Vector2(Mathf.Clamp(v.x, -1f, 1f), 0f));
        }
        else if (Random.value > 0.75f)
        {
            this.afp.setMoveV(new Vector2(Mathf.Clamp(v.x, -1f, 1f), Mathf.Clamp(v.y, -1f, 1f)));
        }
        else
        {
            float all = Mathf.Abs(v.x) + Mathf.Abs(v.y);
            if (Random.value <= Mathf.Abs(v.x) / all)
            {
                this.afp.setMoveV(new Vector2(Mathf.Clamp(v.x, -1f, 1f), 0f));
            }
            else
            {
                this.afp.setMoveV(new Vector2(0f, Mathf.Clamp(v.y, -1f, 1f)));
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Any collider not named "Environment" sets Collision, which updateState keeps until the
        // exit.
        if (!"Environment".Equals(collision.collider.name))
        {
            this.state = State.Collision;
        }
    }
    private void OnCollisionExit(Collision collision)
    {
        if (!"Environment".Equals(collision.collider.name))
        {
            this.state = State.Idle;
        }
    }


    private void routineFindTarget()
    {
        player.target = this.findTarget(player.target);
    }
    /// <summary>
    /// The current target scores an extra 200, and candidates come from a sphere of 1.7 times
    /// weapon range. Only a strictly higher score replaces the current choice, and since the start
    /// is 0, null is returned when nothing scores above zero.
    /// </summary>
    private Unit findTarget(Unit u)
    {
        int priority = 0;
        Unit retUnit = null;
        if (u != null)
        {
            priority = this.getPriority(u, true);
            retUnit = u;
        }
        Collider[] colliders = Physics.OverlapSphere(transform.position, this.player.getCurrentWeapon().range * 1.7f);
        for (int i = 0; i < colliders.Length; i++)
        {
            Unit foundUnit = colliders[i].GetComponent<Unit>();
            UnitType utype = TDSUtility.getUnitType(foundUnit);
            if (foundUnit != this.player && utype != UnitType.NotUnit)
            {
                int foundPri = this.getPriority(foundUnit, false);
                if (foundPri > priority)
                {
                    priority = foundPri;
                    retUnit = foundUnit;
                }
            }
        }
        return retUnit;
    }



    private int getPriority(Unit u, bool original = false)
    {
        int priority = 0;
        priority += original ? 200 : 0;
        float dist = Vector3.Distance(u.transform.position, transform.position);
        // Distance term: 20 units gives 300-120=180, and beyond 50 units it turns negative. The
        // isChase bonus is rolled against the current target, not u. Invincible players always
        // score -1000.
        priority += 300 - (int)(dist * 6f);
        priority += this.isChase() ? 200 : 0;
        priority += GlobalMethod.isRealPlayer(u) ? ModeConfigs.i().config.fakePlayerHitRealPlayerPoint : 0;
        

        if (u is UnitPlayer up)
        {
            if (up.IsInvincible())
            {
                priority = -1000;
            }
        }
        return priority;
    }
    private bool keepOrgTarget(Unit u)
    {
        return GlobalMethod.isRealPlayer(u) && this.isChase();
    }


    private bool isChase()
    {
        if(player.target == null || player.target.hitPoint <= 0){
            return false;
        }
        // Chase chance is 1-0.5^(own hp / target hp): equal hp gives 50%, and hp 100 against 50
        // gives proportion 2, limit 0.25 and 75%.
        float proportion = player.hitPoint / player.target.hitPoint;
        float limit = UnityEngine.Mathf.Pow(0.5f, proportion);
        return Random.value > limit;
    }

    private void updateState(){
        // Collision state stays until OnCollisionExit clears it.
        if(this.state == State.Collision){
            return;
        }
        if(this.player.target == null){
            this.state = State.Idle;
        } else{
            this.state = State.FindTarget;
        }
    }


    /// <summary>
    /// Seconds between move-vector decisions for each state.
    /// </summary>
    private float getMoveVRate(){
        switch(this.state){
            case State.Idle:{
                return UnityEngine.Random.Range(2, 3.5f);
            }
            case State.FindTarget:{
                return UnityEngine.Random.Range(0.35f, 1f);
            }
            case State.Collision:{
                return UnityEngine.Random.Range(0.35f, 0.5f);
            }
            default:{
                return 7.0f;
            }
        }        
    }
    private float getGoalRateByState(){
        switch(this.state){
            case State.Idle:{
                return 16f;
            }
            case State.FindTarget:{
                return 5f;
            }
            case State.Collision:{
                return 2f;
            }
            default:{
                return 7.0f;
            }
        }
    }
}
