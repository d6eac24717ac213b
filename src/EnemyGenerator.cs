/*
 * Pools enemies and places them around the player. Outside battles, Init sums the per-type caps
 * into maxEnemies, builds the pool with GenerateEnemies, places a first wave and then calls
 * PlaceRegularEnemies every 10 s. Battles pool a single type, battleEnemyCount times. AddEnemy
 * takes a free pooled enemy of a weighted random type, positions it relative to the player,
 * activates and Inits it, and counts it. ReduceEnemies, reached when a dead enemy leaves view,
 * uncounts it and pools or destroys it. Init must run first, since it creates enemyList.
 */
using System.Collections.Generic;

using UnityEngine;

public class EnemyGenerator : MonoBehaviour {

	public Transform enemyPool;
	/// <summary>
	/// Prefabs in the order GenerateAllEnemies uses: 0 SeaGull to 8 Eagle; Init may put mate at 2.
	/// </summary>
	public Enemy[] enemies;
	public Enemy mate;
	
	public Transform waterPoints, landPoints;
	
	/// <summary>
	/// Base distance from the player for placement; battles lower it by 20.
	/// </summary>
	public float placementDifference;

	public int maxSeaGull;
	public int maxDeer;
	public int maxBirdDog;
	public int maxDuck;
	public int maxStork;
	public int maxCroc;
	public int maxOwl;
	public int maxWarthog;
	public int maxEagle;

	/// <summary>
	/// Sum of all per-type caps: the limit on counted enemies and the range of the random type
	/// draw.
	/// </summary>
	private int maxEnemies;
	private int totalEnemies;
	
	List<Enemy> enemyList;
	/// <summary>
	/// Frame time summed over type draws in one GetEnemyToAdd search, which GetEnemyTypeToAdd caps.
	/// </summary>
	float invalidCheckTimer;
	
	void Start() {
	}
	
	void OnDestroy() {
		StopGeneration();
	}

	void GenerateAllEnemies() {
		GenerateEnemies(0, maxSeaGull);
		GenerateEnemies(1, maxDeer);
		GenerateEnemies(2, maxBirdDog);
		GenerateEnemies(3, maxDuck);
		GenerateEnemies(4, maxStork);
		GenerateEnemies(5, maxCroc);
		GenerateEnemies(6, maxOwl);
		GenerateEnemies(7, maxWarthog);
		GenerateEnemies(8, maxEagle);
	}
	
	void GenerateEnemies(int index, int maxCount) {
		for(int i = 0; i < maxCount; i++) {			
			Enemy enemy = Instantiate(enemies[index]) as Enemy;
			enemy.Reset();
			enemy.gameObject.SetActive(false);
			enemyList.Add(enemy);
			enemy.transform.parent = enemyPool;
		}
	}
	
	/// <summary>
	/// Draws a type and takes the first free pooled enemy of it. If none is free, it draws a
	/// different type and retries. Returns null once GetEnemyTypeToAdd gives kEnemyNone.
	/// </summary>
	Enemy GetEnemyToAdd() {
		Enemy enemyToReturn = null;
		// GetEnemyTypeToAdd's cap counts every draw of this search, so the search ends.
		invalidCheckTimer = 0.0f;
		Constants.EnemyType newEnemyType = GetEnemyTypeToAdd(Constants.EnemyType.kEnemyNone);
		
		bool canContinue = true;
		
		do {
			for(int i = 0; i < enemyList.Count; i++) {
				if(enemyList[i].IsFree() && enemyList[i].Type == newEnemyType) {
					enemyToReturn = enemyList[i];
					break;
				}
			}
			
			if(enemyToReturn != null) {
				canContinue = false;
			}
			else {
				newEnemyType = GetEnemyTypeToAdd(newEnemyType);
				if(newEnemyType == Constants.EnemyType.kEnemyNone) { //i.e. infinite loop
					enemyToReturn = null;
					canContinue = false;
				}
			}
		} while(canContinue);
		
		return enemyToReturn;
	}
	
	Constants.EnemyType GetEnemyTypeToAdd(Constants.EnemyType oldType) {
		Constants.EnemyType newType = Constants.EnemyType.kEnemyNone;
		
		do {
			// Random.Range excludes the upper bound, so idx is 1 to maxEnemies. Shared boundaries
			// go to the earlier branch: 1-6 SeaGull, 7-8 Deer, 9-12 BirdDog, 13-16 Duck, 17-20
			// Stork, 21-22 Croc, 23-28 Owl, 29-30 Warthog, 31-34 Eagle, and anything above 34
			// SeaGull.
			int idx = Random.Range(0, maxEnemies) + 1;
			
			newType = Constants.EnemyType.kEnemySeaGull;
			if(idx <= 6) {
				newType = Constants.EnemyType.kEnemySeaGull;
			}
			else if(idx <= 8 && idx >= 6) {
				newType = Constants.EnemyType.kEnemyDeer;
			}
			else if(idx <= 12 && idx >= 8){
				newType = Constants.EnemyType.kEnemyBirdDog;
			}
			else if(idx <= 16 && idx >= 12) {
				newType = Constants.EnemyType.kEnemyDuck;
			}
			else if(idx <= 20 && idx >= 16) {
				newType = Constants.EnemyType.kEnemyStork;
			}
			else if(idx <= 22 && idx >= 20) {
				newType = Constants.EnemyType.kEnemyCroc;
			}
			else if(idx <= 28 && idx >= 22) {
				newType = Constants.EnemyType.kEnemyOwl;
			}
			else if(idx <= 30 && idx >= 28) {
				newType = Constants.EnemyType.kEnemyWarthog;
			}
			else if(idx <= 34 && idx >= 30) {
				newType = Constants.EnemyType.kEnemyEagle;
			}
			
			// Each draw adds the current frame's deltaTime, so at 0.016 s per frame about 15 draws
			// fit under 0.24 before kEnemyNone is returned.
			invalidCheckTimer += Time.deltaTime;
			
			float invalidTimerMaxValue = 0.12f * 2.0f;
			if(invalidCheckTimer > invalidTimerMaxValue) { //prevent infinite loop
				newType = Constants.EnemyType.kEnemyNone;
				break;
			}
		} while(newType == oldType);
		
		return newType;
	}
		
	void PlaceRegularEnemies() {
		PlaceEnemies(false);
	}
	
	/// <summary>
	/// Places a wave only while the counted total is under maxEnemies. The default count is
	/// Random.Range(2, 5) + 1, so 3 to 5. Directions are in the player's space: back, left and
	/// right with no offset, then a fourth to the right and a fifth to the left with random x/z
	/// offsets.
	/// </summary>
	void PlaceEnemies(bool areInitialOnes, int maxEnemiesToPlace = -1) {
		if(totalEnemies < maxEnemies) {
			
			int placeCount = 0;
			if(maxEnemiesToPlace == -1) {
				placeCount = UnityEngine.Random.Range(2, 5) + 1;
			}
			else {
				placeCount = maxEnemiesToPlace;
			}
			Vector3[] dirArray = new Vector3[placeCount];
			Vector2[] extraAddArray = new Vector2[placeCount];
			
			int idx = 0;
			dirArray[0] = Vector3.back;
			dirArray[1] = Vector3.left;
			dirArray[2] = Vector3.right;
			extraAddArray[0] = Vector2.zero;
			extraAddArray[1] = Vector2.zero;
			extraAddArray[2] = Vector2.zero;
			
			if(placeCount > 3) {
				dirArray[3] = Vector3.right;
				Vector2 tempRandomValue = GetXAndZRandomAddValues(areInitialOnes);
				extraAddArray[3] = new Vector2(tempRandomValue.x, -tempRandomValue.y);
			}

			if(placeCount > 4) {
				dirArray[4] = Vector3.left;
				Vector2 tempRandomValue = GetXAndZRandomAddValues(areInitialOnes);
				extraAddArray[4] = new Vector2(-tempRandomValue.x, -tempRandomValue.y);
			}
			
			idx = 0;
			foreach(Vector3 vector in dirArray) {
				// Battles use the pooled enemy at the same index directly instead of drawing a
				// free one.
				if(Controller.GetGameType() == Constants.GameType.kGameTypeBattles) {
					AddEnemy(vector, areInitialOnes, extraAddArray[idx], enemyList[idx]);
				}
				else {
					AddEnemy(vector, areInitialOnes, extraAddArray[idx], null);
				}
				
				idx++;
			}
		}
	}
	
	/// <summary>
	/// placementDifference plus 10 to 29. Initial waves then subtract another 10 to 29: with 50
	/// that gives 31 to 69, and 60 to 79 for regular waves.
	/// </summary>
	float GetAddValue(bool areInitialOnes) {
		float addValue = placementDifference;
		addValue += UnityEngine.Random.Range(10, 30);
		if(areInitialOnes) {
			addValue -= UnityEngine.Random.Range(10, 30);
		}
		return addValue;
	}
	
	/// <summary>
	/// x and z are each 30 to 69; initial waves subtract 30 to 49, giving -19 to 39.
	/// </summary>
	Vector2 GetXAndZRandomAddValues(bool areInitialOnes) {
		int xRand = UnityEngine.Random.Range(30, 70);
		int zRand = UnityEngine.Random.Range(30, 70);
		if(areInitialOnes) {
			xRand -= UnityEngine.Random.Range(30, 50);
			zRand -= UnityEngine.Random.Range(30, 50);
		}
		return new Vector2(xRand, zRand);
	}
	
	void AddEnemy(Vector3 dir, bool areInitialOnes, Vector2 addVector, Enemy enemy) {
		if(enemy == null) {
			enemy = GetEnemyToAdd();
		}
		
		if(enemy != null) {
		
			Vector3 pos = Vector3.zero;

			// The distance is applied in the player's local space; the x/z offsets below are then
			// added in world space.
			pos = GameController.SharedController().player.transform.TransformPoint(dir * GetAddValue(areInitialOnes));
			
			pos.x += addVector.x;
			pos.z += addVector.y;
			pos.y = GameController.SharedController().player.transform.position.y;
			
			// The height follows the player's y but never goes below 19.31.
			if(pos.y < 19.31f) {
				pos.y = 19.31f;
			}
			
			enemy.transform.position = pos;
			// Activated before Init, which reactivates the energy bar and starts CheckForRemoval.
			enemy.gameObject.SetActive(true);
			enemy.Init();
			// Counts only the slots that got an enemy, as ReduceEnemies takes back only those.
			totalEnemies += 1;
		}
	}

	/////////// Extra stuff
	void AddSpecialEnemy(Constants.ExtraType extra, int extraCount, Constants.EnemyType parentType) {
		int idx = 0;

		Enemy prefab = null;
		bool extraExists = false;
		// 0-4 forms a line behind the player, 5-9 to the left, 10-14 to the right. Each line has
		// four nearly parallel directions, spaced by 0.04 in the other axis.
		int lastTypeInt = Random.Range(0, 15);
		
		Vector3 oneDir = Vector3.zero;
		Vector3 twoDir = Vector3.zero;
		Vector3 threeDir = Vector3.zero;
		Vector3 fourDir = Vector3.zero;
		
		float shortDistanceLimit = 0.04f;
		
		// front 4
		if(lastTypeInt < 5) {
			oneDir = new Vector3(-shortDistanceLimit, 0.0f, -1.0f);
			twoDir = new Vector3(0.0f, 0.0f, -1.0f);
			threeDir = new Vector3(shortDistanceLimit, 0.0f, -1.0f);
			fourDir = new Vector3(shortDistanceLimit * 1.5f, 0.0f, -1.0f);
		}
		// left 4
		else if(lastTypeInt < 10) {
			oneDir = new Vector3(-1.0f, 0.0f, -shortDistanceLimit);
			twoDir = new Vector3(-1.0f, 0.0f, 0.0f);
			threeDir = new Vector3(-1.0f, 0.0f, shortDistanceLimit);
			fourDir = new Vector3(-1.0f, 0.0f, shortDistanceLimit * 1.5f);
		}
		// right 4
		else if(lastTypeInt < 15) {
			oneDir = new Vector3(1.0f, 0.0f, -shortDistanceLimit);
			twoDir = new Vector3(1.0f, 0.0f, 0.0f);
			threeDir = new Vector3(1.0f, 0.0f, shortDistanceLimit);
			fourDir = new Vector3(1.0f, 0.0f, shortDistanceLimit * 1.5f);
		}

		// All four spots share the same distance, GetAddValue(false) + 30, and one random x/z
		// offset.
		float valueToAdd = GetAddValue(false);
		valueToAdd += 30;
		Vector2 randomValue = GetXAndZRandomAddValues(false);

		Vector3 firstPos = GameController.SharedController().player.transform.TransformPoint(oneDir * valueToAdd);
		Vector3 secondPos = GameController.SharedController().player.transform.TransformPoint(twoDir * valueToAdd);
		Vector3 thirdPos = GameController.SharedController().player.transform.TransformPoint(threeDir * valueToAdd);
		Vector3 fourthPos = GameController.SharedController().player.transform.TransformPoint(fourDir * valueToAdd);
			
		firstPos.x += randomValue.x;
		firstPos.z += randomValue.y;
			
		secondPos.x += randomValue.x;
		secondPos.z += randomValue.y;
			
		thirdPos.x += randomValue.x;
		thirdPos.z += randomValue.y;

		fourthPos.x += randomValue.x;
		fourthPos.z += randomValue.y;

		AddSpecialEnemy(enemies[idx], firstPos);
		AddSpecialEnemy(prefab, secondPos);
		AddSpecialEnemy(enemies[idx], thirdPos);

		if(extraExists) {
			AddSpecialEnemy(enemies[idx], fourthPos);
		}
	}
	
	void AddSpecialEnemy(Enemy prefab, Vector3 pos) {
		// Unlike pooled enemies, these are created, added to enemyList, activated and Inited at
		// once.
		Enemy enemy = Instantiate(prefab) as Enemy;
		enemy.Reset();
		enemy.transform.position = pos;
		enemy.gameObject.SetActive(true);
		enemyList.Add(enemy);
		enemy.transform.parent = enemyPool;
		enemy.Init();
	}
	
	public void Init (Constants.ExtraType extra, int extraCount, Constants.EnemyType parentType) {
		// Reparents the pool under the parent of this object's root.
		enemyPool.transform.parent = this.transform.root.parent;
		
		maxEnemies = maxSeaGull + maxDeer + maxBirdDog + maxDuck + maxStork + maxCroc + maxOwl + maxWarthog + maxEagle;
		totalEnemies = 0;
		enemyList = new List<Enemy>();
		
		if(Controller.GetGameType() != Constants.GameType.kGameTypeBattles) {
			
			// mate takes the BirdDog slot before the pool is built.
			if(extra == Constants.ExtraType.kExtraMate) {
				enemies[2] = mate;
			}
			
			GenerateAllEnemies();
			
			PlaceEnemies(true);
			
			InvokeRepeating("PlaceRegularEnemies", 10.0f, 10.0f);
		}
		else {
			placementDifference -= 20;
			
			Constants.EnemyType battleType = Controller.GetBattleType();
			
			int index = 0;
			
			// Battle types not listed keep index 0, the SeaGull prefab.
			switch(battleType) {
				case Constants.EnemyType.kEnemyEagle:
					index = 8;
				break;
				case Constants.EnemyType.kEnemyOwl:
					index = 6;
				break;
				case Constants.EnemyType.kEnemyCroc:
					index = 5;
				break;
				case Constants.EnemyType.kEnemyWarthog:
					index = 7;
				break;
				case Constants.EnemyType.kEnemyDeer:
					index = 1;
				break;
				case Constants.EnemyType.kEnemyBirdDog:
					index = 2;
				break;
			}
			
			GenerateEnemies(index, Controller.battleEnemyCount);
			
			PlaceEnemies(true, Controller.battleEnemyCount);
		}
	}
	
	/// <summary>
	/// Enemies with no extra are Reset back into the pool as Free and inactive. Others are removed
	/// from enemyList and destroyed, if listed.
	/// </summary>
	public void ReduceEnemies(Enemy enemy) {
		totalEnemies -= 1;
		if(enemy.extra == Constants.ExtraType.kExtraNone) {
			enemy.Reset();
		}
		else if(enemyList.Contains(enemy)) {
			enemyList.Remove(enemy);
			Destroy(enemy.gameObject);
		}
	}
	
	public void StopGeneration() {
		CancelInvoke();
	}
}
