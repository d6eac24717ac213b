/// <summary>
/// The player's lasting tally (kills per kind and currency) and the chosen game.
/// </summary>
public static class Controller {

	public static Constants.GameType gameType;
	public static Constants.EnemyType battleType;
	// PlaceEnemies fills three slots unconditionally and at most five, so this stays 3 to 5.
	public static int battleEnemyCount = 3;

	public static int[] kills = new int[9];
	public static int currency;

	public static void UpdateKills(int typeNumber, int count) {
		kills[typeNumber] += count;
	}

	public static void UpdateCurrency(int value) {
		currency += value;
	}

	public static Constants.GameType GetGameType() {
		return gameType;
	}

	public static Constants.EnemyType GetBattleType() {
		return battleType;
	}
}
