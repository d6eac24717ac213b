/*
 * Runs one pooled enemy through a state machine. Reset readies it as Free and inactive. Init makes
 * it Idle and schedules CheckForRemoval. Provoked sets Running, CheckForAttack sets Attacking, and
 * Die or BecomeSafe end those states. Update runs the attack and obstacle checks and clamps the
 * height each frame, while FixedUpdate steers and sets the rigidbody velocity. Damage runs both
 * ways: ApplyDamage lowers health and kills at zero, while a repeating DecreasePlayerHealth hurts
 * the player. Reset must run before Init, because Init uses the cached transform and the health
 * that Reset sets.
 */
using UnityEngine;
using System.Collections;

public class Enemy : MonoBehaviour {

	public int maxHealth = 80;
	public int rewardValue = 60;
	public int damageValue;

	public Transform lineCastEnd;
	public int speed;
	public Constants.EnemyType type;
	public Constants.ExtraType extra;
	public float runAnimSpeed;
	public int smallColliderMultiplier = 1;
	public float attackAnimSpeed = 1.0f;
	public float distanceCheckValue = 10.0f;
	
	public EnergyBar energyBar;
	
	public GameObject bloodEffect;
	public GameObject dieEffect;
	public LayerMask linecastTargetLayer;
	
	public bool canAttack;
	public bool isSmall;
	
	/// <summary>
	/// Lowest local y that Update lets the enemy keep; any lower value is raised back to it every
	/// frame.
	/// </summary>
	private float minYPos = 15.0f;

	private bool shouldStopLooking;
	private bool isOnWater;
	
	public string[] idleAnimName;
	public string deathAnimName;
	public string runningAnimName;
	public string attackAnimName;
	
	public AudioSource deathSource;
	public AudioSource attackSource;
	
	private Constants.EnemyState state;
	
	/// <summary>
	/// Index from GameController.GetEnemyTypeNumber, set in Reset and passed to
	/// Controller.UpdateKills when this enemy is killed.
	/// </summary>
	private int typeNumber;
	private int health;
	/// <summary>
	/// Seconds since the last Terrain collision. UpdateAirTime adds to it and OnCollisionEnter
	/// zeroes it. Above 0.5, DoPhysics overrides the velocity.
	/// </summary>
	private float inAirTime;
	private bool isGrounded;
	private bool isSafe;
	
	private Rigidbody myRigidbody;	
	private Transform myTransform;
	private Transform playerTransform;
	
	/// <summary>
	/// CalculateInitialDirection, CalculateMoveDirection, DoPhysics and CheckForAttack write this;
	/// forward is slerped towards it rather than snapped.
	/// </summary>
	private Vector3 targetDir; // next move direction

	void Start() {
		Init();
	}
	
	void OnDestroy() {
		CancelInvoke();
	}
	
	void OnTriggerEnter(Collider other) {
		if(other.gameObject.CompareTag("Water")) {
			isOnWater = true;
		}
	}
	void OnTriggerExit(Collider other) {
		if(other.gameObject.CompareTag("Water")) {
			isOnWater = false;
		}
	}
	
	void OnCollisionEnter(Collision other) {
		if(other.gameObject.CompareTag("Terrain")) {
			isGrounded = true;
			inAirTime = 0.0f;
		}
	}
	void OnCollisionExit(Collision other) {
		if(other.gameObject.CompareTag("Terrain")) {
			isGrounded = false;
		}
	}
	
	void Update() {		
		// Idle, Free and Dead enemies skip both checks; only moving or attacking ones look for the
		// player or obstacles.
		if(state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyChangingDirection || state == Constants.EnemyState.kEnemyAttacking) {			
			if(state == Constants.EnemyState.kEnemyAttacking ||
				state == Constants.EnemyState.kEnemyRunning) {
				if(canAttack) {
					CheckForAttack();
				}
			}
			
			// Obstacle avoidance is off while attacking, so the enemy keeps turning to the player,
			// and off whenever the GameController disallows interaction.
			if(state != Constants.EnemyState.kEnemyAttacking &&
				GameController.SharedController().CanInteract) {
				CheckInFront();
			}
		}
		
		UpdateAirTime();
		
		// Only the local y is corrected; x and z are kept.
		if(myTransform.localPosition.y < minYPos) {
			myTransform.localPosition = new Vector3(myTransform.localPosition.x, minYPos, myTransform.localPosition.z);
		}
	}
	
	void FixedUpdate() {		
		DoPhysics();
	}
	
	/// <summary>
	/// Uses hysteresis: attacking starts within distanceCheckValue but stops only at twice that.
	/// With 10, it starts at 10 or closer and ends at 20 or farther, so jitter near the edge
	/// doesn't toggle the state.
	/// </summary>
	void CheckForAttack() {
		float distance = Vector3.Distance(myTransform.position, playerTransform.position);
		if(distance <= distanceCheckValue) {
			// The setup runs once, on entering Attacking; later in-range frames only keep turning
			// towards the player.
			if(state != Constants.EnemyState.kEnemyAttacking) {
	      		SetColliderYCenter(0.13f);
				
				state = Constants.EnemyState.kEnemyAttacking;
								
				animation[attackAnimName].speed = attackAnimSpeed;
				
				CancelInvoke("ContinueIdleAnimation");
				animation.CrossFade(attackAnimName);
			
				// Cancelling before InvokeRepeating keeps two damage timers from stacking.
				CancelInvoke("DecreasePlayerHealth");
			
				CheckForPlayerRotation();
				
				// The first hit comes after half the attack clip, then every half clip; a 1.2 s
				// clip hits at 0.6 s, 1.2 s, 1.8 s and so on.
				float attackDamageCheckValue = animation.GetClip(attackAnimName).length;
				
				InvokeRepeating("DecreasePlayerHealth", attackDamageCheckValue/2, attackDamageCheckValue/2);
				
				if(attackSource) {
					attackSource.Play();
				}
			}
			
			// Unlike DoPhysics' running direction, y is kept here, so the enemy may tilt towards a
			// player above or below it.
			targetDir = Vector3.Normalize(playerTransform.position - myTransform.position);
			myTransform.forward = Vector3.Slerp(myTransform.forward, targetDir, Time.deltaTime * 2.0f);
			
		}
		else if(state == Constants.EnemyState.kEnemyAttacking &&
				distance >= distanceCheckValue * 2) {
			CancelInvoke("DecreasePlayerHealth");
			BecomeSafe();
		}
	}

	void StopLooking() {
		playerTransform.GetComponent<KTPlayer>().StopLookAt(gameObject.GetComponent<Enemy>());
	}
	
	void CheckForPlayerRotation() {
		KTPlayer player = playerTransform.GetComponent<KTPlayer>();
		shouldStopLooking = player.MakeLookAt(gameObject.GetComponent<Enemy>());		
	}
	
	/// <summary>
	/// Each tick applies damageValue/2 with integer division (5 gives 2), but only while still
	/// attacking, in range and the player can take damage. Otherwise the repetition is cancelled
	/// and BecomeSafe idles the enemy.
	/// </summary>
	void DecreasePlayerHealth() {
		float distance = Vector3.Distance(myTransform.position, playerTransform.position);

		KTPlayer player = playerTransform.GetComponent<KTPlayer>();
		if(state == Constants.EnemyState.kEnemyAttacking &&
			player.CanTakeDamage() &&
			distance <= distanceCheckValue) {
			GameController.SharedController().ApplyPlayerDamage(damageValue/2);
			player.TakeDamage();
			CheckForPlayerRotation();
		}
		else {
			CancelInvoke("DecreasePlayerHealth");
			BecomeSafe();
		}
	}
	
	/// <summary>
	/// A linecast from the collider centre, offset in y, to lineCastEnd. Hitting the player,
	/// another Enemy or Terrain (not itself) sets ChangingDirection and yaws it at 1000 degrees per
	/// second. A clear line restores Running.
	/// </summary>
	void CheckInFront() {				
		RaycastHit  hitInfo;
		
		float yExtend = 0.0f;
		// Small enemies start the line above the centre by half the y extent times
		// smallColliderMultiplier, others below it by half; extents.y 2 with multiplier 1 gives +1
		// or -1.
		if(isSmall) {
			yExtend = collider.bounds.extents.y/2 * smallColliderMultiplier;
		}
		else {
			yExtend = -(collider.bounds.extents.y/2);
		}
		
		bool collided = Physics.Linecast(new Vector3(collider.bounds.center.x, collider.bounds.center.y + yExtend, collider.bounds.center.z), lineCastEnd.position, out hitInfo);
	
		if(collided) {
			if(hitInfo.transform.CompareTag("Player") || hitInfo.transform.GetComponent<Enemy>() || hitInfo.transform.CompareTag("Terrain")) {
				if(hitInfo.transform.gameObject != gameObject) {
					if(state != Constants.EnemyState.kEnemyChangingDirection) {
						state = Constants.EnemyState.kEnemyChangingDirection;	
					}                        	
					myTransform.Rotate(Vector3.up * Time.deltaTime * 1000);
				}
			}
		}
		else {
			if(state == Constants.EnemyState.kEnemyChangingDirection) {
				state = Constants.EnemyState.kEnemyRunning;
			}
		}
	}
	
	/// <summary>
	/// Called repeatedly from Init. An enemy that is not yet safe becomes safe beyond 100 units, or
	/// 30 for attackers; this local distanceCheckValue hides the field.
	/// </summary>
	void CheckForRemoval() {
		if(!isSafe) {
			float distance = Vector3.Distance(myTransform.position, playerTransform.position);
			float distanceCheckValue = 100.0f;
			if(canAttack) {
				distanceCheckValue = 30.0f;
			}
			if(distance > distanceCheckValue) {
				BecomeSafe();
			}
		}

		GameController controller = GameController.SharedController();
		// Any enemy more than 10 units outside the player's x or z limits dies.
		if(myTransform.position.x > controller.player.xUpLimit + 10.0f || myTransform.position.z > controller.player.zUpLimit + 10.0f
		   || myTransform.position.x < controller.player.xDownLimit - 10.0f || myTransform.position.z < controller.player.zDownLimit - 10.0f) {
			// false skips the death sound, and UpdateStats isn't called, so no reward is given.
			Die(false);
		}
	}
	
	void UpdateAirTime() {
		if(!isGrounded) {
			inAirTime += Time.deltaTime;
		}
	}
	
	bool isPlayerOnLeft() {
		//player is on left if in enemy's space the x value of player's pos is negative
		if(myTransform.InverseTransformPoint(playerTransform.position).x < 0.0f) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Attackers start along their own facing; others take the player's forward and so run the way
	/// the player faces.
	/// </summary>
	void CalculateInitialDirection() {
		if(canAttack) {
			targetDir = myTransform.forward;
		}
		else {
			targetDir = playerTransform.forward;
		}
	}
	
	/// <summary>
	/// Used for non-attackers while running. targetDir changes only when the normalized offset from
	/// the player has |y| above 0.02. Then forward, taken in local space (about (0,0,1)), gets
	/// local x set to 0.4 away from the player's side: +0.4 (right) when the player is on the left.
	/// </summary>
	void CalculateMoveDirection() {
		Vector3 normPosTemp = myTransform.position - playerTransform.position;
		normPosTemp.Normalize();
		Vector3 transformDir = myTransform.InverseTransformDirection(myTransform.forward);
		
		if(normPosTemp.y > 0.02f || normPosTemp.y < -0.02f) {
			//target direction is calculated differently depending on whether the player is on enemy's left or right
			if(isPlayerOnLeft()) {
				targetDir = myTransform.TransformDirection(new Vector3(0.4f,transformDir.y,transformDir.z));
			}
			else {
				targetDir = myTransform.TransformDirection(new Vector3(-0.4f,transformDir.y,transformDir.z));
			}
		}
	}
		
	/// <summary>
	/// Runs in FixedUpdate, where Time.deltaTime is the fixed step, so speed 500 at 0.02 s gives a
	/// velocity of 10.
	/// </summary>
	void DoPhysics() {
		if(state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyIdle) {
			if(state == Constants.EnemyState.kEnemyRunning) {
				if(canAttack) {
					targetDir = Vector3.Normalize(playerTransform.position - myTransform.position);
					targetDir.y = 0.0f;
				}
				else {
					CalculateMoveDirection();
				}
				
				myTransform.forward = Vector3.Slerp(myTransform.forward, targetDir, Time.deltaTime * 2.0f);
				myRigidbody.velocity = myTransform.forward * speed * Time.deltaTime;
			}
			
			// After more than 0.5 s in the air, a running enemy keeps x and z but gets y = -|z
			// velocity|; an idle one drops straight at -50.
			if(inAirTime > 0.5f) {
				float zVelocity = myRigidbody.velocity.z;
				if(zVelocity > 0) {
					zVelocity = zVelocity * -1;
				}
				Vector3 newVelocity = new Vector3(myRigidbody.velocity.x, zVelocity, myRigidbody.velocity.z);
				if(state != Constants.EnemyState.kEnemyRunning) {
					newVelocity = new Vector3(0, -50.0f, 0);
				}
				myRigidbody.velocity = newVelocity;
			}
		}
	}
	
	void RotateOnSlope() {
		RaycastHit hit;
		Ray  ray = new Ray(collider.bounds.center, Vector3.down);

		if(Physics.Raycast(ray, out hit, collider.bounds.extents.y * 2.0f)) {
			Quaternion actualRotation =  Quaternion.FromToRotation(myTransform.up, hit.normal) * myTransform.rotation;
			actualRotation.eulerAngles = new Vector3(actualRotation.eulerAngles.x, actualRotation.eulerAngles.y, myTransform.rotation.z);
			myTransform.rotation = Quaternion.Lerp(myTransform.rotation, actualRotation, Time.deltaTime * 4.0f);
		}
	}
	
	/// <summary>
	/// Sets Dead first so ApplyDamage, Provoked and the Update checks stop acting. The rigidbody is
	/// frozen and the bar hidden. Without a death clip, dieEffect shows, the collider becomes a
	/// trigger and the renderer hides after 0.25 s. Clearing the tag and StopLooking detach it from
	/// tag lookups and from the player's aim.
	/// </summary>
	void Die(bool shouldPlaySound) {
		energyBar.gameObject.SetActive(false);
		state = Constants.EnemyState.kEnemyDead;

		myRigidbody.velocity = Vector3.zero;
		myRigidbody.constraints = RigidbodyConstraints.FreezeAll;
		
		if(deathSource && shouldPlaySound) {
			deathSource.Play();
		}
		
		SetColliderYCenter(0.13f);
		
		if(animation[deathAnimName] != null) {
			CancelInvoke("ContinueIdleAnimation");
			animation.CrossFade(deathAnimName);
		}
		else {
			if(dieEffect != null) {
				collider.isTrigger = true;
				// Deactivating first makes the SetActive(true) below a real activation even when
				// the effect was still active.
				if(dieEffect.activeSelf) {
					dieEffect.SetActive(false);
				}
				dieEffect.SetActive(true);
				StartCoroutine(TurnOffRenderer());
			}
		}
		
		gameObject.tag = "Untagged";
		StopLooking();
	}
	
	IEnumerator TurnOffRenderer() {
		yield return new WaitForSeconds(0.25f);
		if(gameObject.GetComponentInChildren<Renderer>()) {
			gameObject.GetComponentInChildren<Renderer>().enabled = false;
		}
	}
	
	/// <summary>
	/// Called only from ApplyDamage on a kill, once, since a dead enemy ignores further damage.
	/// </summary>
	void UpdateStats() {
		Controller.UpdateKills(typeNumber, 1);
		Controller.UpdateCurrency(rewardValue);
		GameController.SharedController().UpdateData(rewardValue, type, extra);
	}
	
	// Idle Animation Methods
	void PlayIdleAnimation() {
		// Free, the state Reset assigns, counts too, so idle animations also play on pooled enemies.
		if(state == Constants.EnemyState.kEnemyFree || state == Constants.EnemyState.kEnemyIdle) {
			animation.CrossFade(idleAnimName[0]);
			// With two or more idle names the animations chain: idle 0, then ContinueIdleAnimation
			// plays idle 1 after idle 0's length, then RepeatIdleAnimation calls back here. The
			// loop runs until the state leaves Free and Idle. With one name, only the crossfade
			// runs.
			if(idleAnimName.Length > 1) {
				SetColliderYCenter(0.13f);
				CancelInvoke("ContinueIdleAnimation");
				float length = animation[idleAnimName[0]].length;
				Invoke("ContinueIdleAnimation",length);
			}
		}
	}
	
	void ContinueIdleAnimation() {
		// The idle chain ends here once the state is neither Free nor Idle.
		if(state == Constants.EnemyState.kEnemyFree || state == Constants.EnemyState.kEnemyIdle) {
			animation.CrossFade(idleAnimName[1]);
			SetColliderYCenter(0.13f);
			float length = animation[idleAnimName[1]].length;
			Invoke("RepeatIdleAnimation",length);
		}
	}
	
	void RepeatIdleAnimation() {
		PlayIdleAnimation();
	}
	
	IEnumerator StopBlood() {
		yield return new WaitForSeconds(1.0f);
		bloodEffect.SetActive(false);
	}
	
	/// <summary>
	/// Editor-only line of the linecast path; it always uses the non-small offset, so it is exact
	/// only for enemies that aren't small.
	/// </summary>
	void OnDrawGizmos() {
		Gizmos.color = Color.red;
		Gizmos.DrawLine(new Vector3(collider.bounds.center.x, collider.bounds.center.y - collider.bounds.extents.y/2, collider.bounds.center.z), lineCastEnd.position);
	}
	
	void SetColliderYCenter(float yValue) {
		// Only objects tagged SeaGull get their box collider centre moved; other enemies ignore
		// every call.
		if(myTransform.tag.Equals("SeaGull")) {
			var boxCollider = gameObject.GetComponent<BoxCollider>();
			boxCollider.center = new Vector3(boxCollider.center.x, yValue, boxCollider.center.z);
		}
	}

	public bool IsSafe {
		get {
			return isSafe;
		}
		set {
			isSafe = value;
		}
	}
	
	public Constants.EnemyType Type {
		get {
			return type;
		}
	}
	
	/// <summary>
	/// Acts only from Idle, the same state CanProvoke reports.
	/// </summary>
	public void Provoked() {
		if(state == Constants.EnemyState.kEnemyIdle) {
			CalculateInitialDirection();
			state = Constants.EnemyState.kEnemyRunning;
			CancelInvoke("ContinueIdleAnimation");
			animation.CrossFade(runningAnimName);
			if(attackSource) {
				attackSource.Play();
			}
			SetColliderYCenter(0.08f);
		}
	}

	/// <summary>
	/// Returns the enemy to the pool as Free, at full health and inactive. The generator calls it
	/// after Instantiate and when a dead enemy is handed back. CancelInvoke stops removal checks,
	/// damage ticks and idle chains. playerTransform is only set once a player exists.
	/// </summary>
	public void Reset() {
		shouldStopLooking = false;

		CancelInvoke();
		
		if(GameController.SharedController().player != null &&
			playerTransform == null) {
			playerTransform = GameController.SharedController().player.transform;
		}
		
		//Init uses these values, so we want them available before it...
		myTransform = transform;
		myRigidbody = rigidbody;
		
		state = Constants.EnemyState.kEnemyFree;
		PlayIdleAnimation();
		health = maxHealth;
		inAirTime = 0.0f;
		isGrounded = true;

		collider.isTrigger = false;
		
		typeNumber = GameController.SharedController().GetEnemyTypeNumber(type);
		animation[runningAnimName].speed = runAnimSpeed;
		
		myRigidbody.constraints = RigidbodyConstraints.FreezeRotation;
		
		float yExtend = 0.0f;
		if(isSmall) {
			yExtend = collider.bounds.extents.y/2 * smallColliderMultiplier;
		}
		else {
			yExtend = -(collider.bounds.extents.y/2);
		}
		
		if(gameObject.GetComponentInChildren<Renderer>() && !gameObject.GetComponentInChildren<Renderer>().enabled) {
			gameObject.GetComponentInChildren<Renderer>().enabled = true;
		}
		
		// Places lineCastEnd at the same height CheckInFront starts from, so the cast runs level.
		lineCastEnd.position = new Vector3(lineCastEnd.position.x, collider.bounds.center.y + yExtend, lineCastEnd.position.z);
		
		gameObject.SetActive(false);
		SetColliderYCenter(0.13f);
	}
	
	/// <summary>
	/// Needs Reset first, for myTransform and health. Sets Idle, isSafe, the type's tag and a full
	/// green bar. It then schedules CheckForRemoval every 2 s for attackers and every 5 s for
	/// others, starting after one period.
	/// </summary>
	public void Init() {
		shouldStopLooking = false;
		isSafe = true;
		
		myTransform.eulerAngles = Vector3.zero;
		
		gameObject.tag = GameController.SharedController().GetEnemyTag(type);
		
		state = Constants.EnemyState.kEnemyIdle;
		
		energyBar.gameObject.SetActive(true);
		energyBar.SetValueMax(maxHealth);
		energyBar.SetValueCurrent(health);
		EnergyBarToolkit.FilledRenderer3D fillerRenderer = energyBar.gameObject.GetComponent<EnergyBarToolkit.FilledRenderer3D>();
		fillerRenderer.textureBarColor = Color.green;
		
		SetColliderYCenter(0.13f);
		
		int invokeValue = 5;
		if(canAttack) {
			invokeValue = 2;
		}
		InvokeRepeating("CheckForRemoval", invokeValue, invokeValue);
	}

	/// <summary>
	/// Acts only from Running or Attacking; a ChangingDirection enemy stays as it is.
	/// </summary>
	public void BecomeSafe() {
		if(state == Constants.EnemyState.kEnemyRunning || state == Constants.EnemyState.kEnemyAttacking) {
			isSafe = true;
			state = Constants.EnemyState.kEnemyIdle;
			PlayIdleAnimation();
			
			StopLooking();
			SetColliderYCenter(0.13f);
		}
	}

	/// <summary>
	/// Ignored once dead. While alive, the bar turns red at 35 or less: maxHealth 80 minus 50
	/// leaves 30, red. At zero or less, Die runs before UpdateStats.
	/// </summary>
	public void ApplyDamage(int playerDamage) {
		if(state != Constants.EnemyState.kEnemyDead) {
			health -= playerDamage;
			energyBar.SetValueCurrent(health);
			if(health <= 0) {					
				Die(true);
				UpdateStats();
			}
			else {
				if(health <= 35) {
					EnergyBarToolkit.FilledRenderer3D fillerRenderer = energyBar.gameObject.GetComponent<EnergyBarToolkit.FilledRenderer3D>();
					if(fillerRenderer.textureBarColor != Color.red) {
						fillerRenderer.textureBarColor = Color.red;
					}
				}
			}
		}
	}
		
	// Enemy removal
	public void Remove() {
		// Called from EnemyRenderer when the enemy goes off-screen. Only dead enemies are handed
		// back through GameController.ReduceEnemies; live ones stay.
		if(state == Constants.EnemyState.kEnemyDead) {
			GameController.SharedController().ReduceEnemies(gameObject.GetComponent<Enemy>());
			gameObject.SetActive(false);
		}
	}
	
	public bool CanProvoke() {
		if(state == Constants.EnemyState.kEnemyIdle) {
			return true;
		}
		return false;
	}
	
	public bool IsFree() {
		if(state == Constants.EnemyState.kEnemyFree) {
			return true;
		}
		return false;
	}
}
