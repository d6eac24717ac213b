/// <summary>
/// Enumerations shared by the enemies and the generator.
/// </summary>
public class Constants {

	// After kEnemyNone, the kinds follow the generator's prefab order (0 SeaGull through 8 Eagle).
	public enum EnemyType {
		kEnemyNone, kEnemySeaGull, kEnemyDeer, kEnemyBirdDog, kEnemyDuck, kEnemyStork, kEnemyCroc, kEnemyOwl, kEnemyWarthog, kEnemyEagle
	}

	public enum ExtraType {
		kExtraNone, kExtraMate
	}

	public enum EnemyState {
		kEnemyFree, kEnemyIdle, kEnemyRunning, kEnemyChangingDirection, kEnemyAttacking, kEnemyDead
	}

	public enum GameType {
		kGameTypeRegular, kGameTypeBattles
	}
}
