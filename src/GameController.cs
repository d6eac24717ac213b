using UnityEngine;

/// <summary>
/// The class the engine starts: it holds the player, the player's health and this hunt's tally, and
/// starts the generator with the extra set on it in the scene.
/// </summary>
public class GameController : MonoBehaviour {

	public KTPlayer player;
	public EnemyGenerator enemyGenerator;

	public Constants.ExtraType extra;
	public int extraCount;
	public Constants.EnemyType parentType;

	public int playerHealth = 100;
	public int score;
	public int[] kills = new int[9];
	public int extraKills;

	private static GameController sharedController;

	public static GameController SharedController() {
		return sharedController;
	}

	void Start() {
		sharedController = this;
		enemyGenerator.Init(extra, extraCount, parentType);
	}

	public bool CanInteract {
		get {
			return playerHealth > 0;
		}
	}

	public void ApplyPlayerDamage(int damage) {
		playerHealth -= damage;
	}

	public void UpdateData(int reward, Constants.EnemyType type, Constants.ExtraType extra) {
		score += reward;
		if(extra == Constants.ExtraType.kExtraNone) {
			kills[GetEnemyTypeNumber(type)]++;
		}
		else {
			extraKills++;
		}
	}

	// The prefab index in EnemyGenerator.enemies: 0 SeaGull through 8 Eagle.
	public int GetEnemyTypeNumber(Constants.EnemyType type) {
		return (int)type - 1;
	}

	// "SeaGull", "Deer", ...: the kind's name without its prefix.
	public string GetEnemyTag(Constants.EnemyType type) {
		return type.ToString().Substring("kEnemy".Length);
	}

	public void ReduceEnemies(Enemy enemy) {
		enemyGenerator.ReduceEnemies(enemy);
	}
}
