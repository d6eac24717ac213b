/*
 * Checks, one scenario per test, how pooled enemies and the generator behave in the example's
 * scene once it is started. Start rebuilds the world each time, but Controller's static tallies
 * carry over, so the paying test compares values before and after. Spawn and Attacking put chosen
 * enemies beside the moved player. Each test then sends provocations, damage or host messages, and
 * Engine.Run or Step advances 0.02 s frames before the assertions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using EnemyType = Constants.EnemyType;

// The engine stand-in keeps its world in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the enemies and the generator do, run through the example's scene, GameController's start
// and the stand-in loop; the host's messages are sent with SendMessage, as the host would send them.
public class HuntTests {

	/// <summary>
	/// xUnit builds one instance per test, so this undoes the game type that a battle test left in
	/// Controller's static field.
	/// </summary>
	public HuntTests() {
		Controller.gameType = Constants.GameType.kGameTypeRegular;
	}

	static GameController Start(Constants.ExtraType extra = Constants.ExtraType.kExtraNone) {
		GameController game = Hunt.BuildScene(extra);
		Engine.Step();
		return game;
	}

	/// <summary>
	/// Drops children without a live Enemy, such as a destroyed extra.
	/// </summary>
	static List<Enemy> Pool(GameController game) {
		return game.enemyGenerator.enemyPool.Cast<Transform>().Select(t => t.GetComponent<Enemy>()).Where(e => e).ToList();
	}

	static List<Enemy> InPlay(GameController game) {
		return Hunt.InPlay(game.enemyGenerator.enemyPool).ToList();
	}

	// Where the player is moved, out of the first wave's way.
	static readonly Vector3 away = new Vector3(150, 20, 0);

	// Places a pooled enemy (the first wave may hold them all) as EnemyGenerator.AddEnemy does, at
	// an offset from the player.
	static Enemy Spawn(GameController game, EnemyType type, Vector3 offset, Constants.ExtraType extra = Constants.ExtraType.kExtraNone) {
		Enemy enemy = Pool(game).First(e => e.Type == type && e.extra == extra);
		game.player.transform.position = away;
		enemy.transform.position = away + offset;
		enemy.gameObject.SetActive(true);
		enemy.Init();
		Engine.Step();
		return enemy;
	}

	static float Distance(Enemy enemy, GameController game) {
		return Vector3.Distance(enemy.transform.position, game.player.transform.position);
	}

	[Fact]
	public void RegularHuntPoolsEveryKindAndPlacesAFirstWaveAroundThePlayer() {
		GameController game = Start();
		// These are BuildScene's max values in kind order, SeaGull 6 through Eagle 4: 34 in all.
		Assert.Equal(new[] { 6, 2, 4, 4, 4, 2, 6, 2, 4 }, Enumerable.Range(1, 9).Select(k => Pool(game).Count(e => (int)e.Type == k)));
		Assert.InRange(InPlay(game).Count, 3, 5);
		Assert.All(InPlay(game), e => Assert.True(e.CanProvoke() && Distance(e, game) > 1 && Distance(e, game) < 150));
	}

	[Fact]
	public void MateHuntPoolsTheMateInSlotTwo() {
		GameController game = Start(Constants.ExtraType.kExtraMate);
		// Slot two belongs to the BirdDog: GetEnemyTypeNumber gives 3 minus 1 for kEnemyBirdDog.
		// The mate replaces that prefab, and its four copies match maxBirdDog.
		Assert.Same(game.enemyGenerator.mate, game.enemyGenerator.enemies[2]);
		Assert.Equal(4, Pool(game).Count(e => e.extra == Constants.ExtraType.kExtraMate));
	}

	[Fact]
	public void WavesComeEveryTenSecondsUntilGenerationStops() {
		GameController game = Start();
		int firstWave = InPlay(game).Count;
		// Run(10) is 500 frames, in which one wave of 3 to 5 must arrive; after StopGeneration,
		// none may arrive.
		Engine.Run(10);
		Assert.InRange(InPlay(game).Count - firstWave, 3, 5);
		game.enemyGenerator.StopGeneration();
		int count = InPlay(game).Count;
		Engine.Run(20);
		Assert.Equal(count, InPlay(game).Count);
	}

	[Fact]
	public void AWaveWithNoFreeEnemyLeftEnds() {
		GameController game = Start();
		foreach(Enemy enemy in Pool(game).Where(e => e.IsFree())) {
			enemy.Init();
		}
		// With every free enemy already placed, a wave that kept searching would never return; the
		// 30 s wait on a task turns such a hang into a failure.
		Assert.True(Task.Run(() => Engine.Run(10)).Wait(30000), "the wave never ended");
	}

	[Theory]
	[InlineData(EnemyType.kEnemyCroc, EnemyType.kEnemyCroc)]
	[InlineData(EnemyType.kEnemyDuck, EnemyType.kEnemySeaGull)]
	public void BattlePlacesItsKindCloserAndSendsNoWaves(EnemyType battleType, EnemyType pooled) {
		// The second row expects a Duck battle to pool only SeaGulls; every pooled enemy must be
		// active and within 40 units.
		Controller.gameType = Constants.GameType.kGameTypeBattles;
		Controller.battleType = battleType;
		GameController game = Start();
		Engine.Run(10);
		Assert.Equal(Controller.battleEnemyCount, InPlay(game).Count);
		Assert.All(Pool(game), e => Assert.True(e.Type == pooled && e.gameObject.activeSelf && Distance(e, game) < 40));
	}

	[Fact]
	public void IdleAlternatesTwoClipsByTheirLengths() {
		GameController game = Start();
		Enemy gull = Pool(game).First(e => e.Type == EnemyType.kEnemySeaGull && e.IsFree());
		Assert.True(gull.animation.IsPlaying("idle"));
		// Prefab gives idle 2.0 s and preen 1.5 s, so 100 frames switch the gull to preen and 75
		// more switch it back.
		Engine.Run(2.0f);
		Assert.True(gull.animation.IsPlaying("preen"));
		Engine.Run(1.5f);
		Assert.True(gull.animation.IsPlaying("idle"));
	}

	[Fact]
	public void ProvokedAttackersChaseAndOthersFlee() {
		GameController game = Start();
		Enemy croc = Spawn(game, EnemyType.kEnemyCroc, new Vector3(30, 0, -30));
		Enemy gull = Spawn(game, EnemyType.kEnemySeaGull, new Vector3(20, 0, 0));
		croc.Provoked();
		gull.Provoked();
		Engine.Run(1);
		Assert.True(croc.animation.IsPlaying("run") && gull.animation.IsPlaying("run"));
		// A dot above 0.98 keeps the croc within about 11.5 degrees of the line to the player. The
		// gull, placed 20 units off, must flee 1 to 10 units within 50 frames.
		Assert.True(Vector3.Dot(croc.transform.forward, Vector3.Normalize(game.player.transform.position - croc.transform.position)) > 0.98f);
		Assert.InRange(Distance(gull, game), 21, 30);
		// Only the SeaGull's collider centre follows its state.
		Assert.Equal(0.08f, gull.GetComponent<BoxCollider>().center.y);
	}

	Enemy Attacking(GameController game) {
		Enemy croc = Spawn(game, EnemyType.kEnemyCroc, new Vector3(0, 0, -9));
		croc.Provoked();
		Engine.Step();
		return croc;
	}

	[Fact]
	public void AttackHitsEveryHalfClipWithHalfTheDamageFacingThePlayer() {
		GameController game = Start();
		Enemy croc = Attacking(game);
		Assert.True(croc.animation.IsPlaying("attack") && croc.attackSource.isPlaying);
		Assert.True(Vector3.Dot(game.player.transform.forward, Vector3.back) > 0.99f);
		Engine.Run(0.6f);
		// The attack clip is 1.2 s, so a hit lands every 0.6 s (30 frames) and takes half of
		// damageValue 15, truncated to 7.
		Assert.Equal(100 - 7, game.playerHealth);
		Assert.True(game.player.hitSource.isPlaying);
		Engine.Run(0.6f);
		Assert.Equal(100 - 14, game.playerHealth);
	}

	[Fact]
	public void AttackEndsOnlyBeyondTwiceItsRange() {
		GameController game = Start();
		Enemy croc = Attacking(game);
		game.player.transform.position = croc.transform.position + new Vector3(0, 0, 15);
		Engine.Step();
		Assert.True(croc.animation.IsPlaying("attack"));
		game.player.transform.position = croc.transform.position + new Vector3(0, 0, 21);
		Engine.Step();
		Assert.True(croc.CanProvoke() && croc.IsSafe);
	}

	[Fact]
	public void AttackCalmsDownWhenThePlayerCannotTakeDamage() {
		GameController game = Start();
		Enemy croc = Attacking(game);
		// Health 0 makes CanInteract, and so CanTakeDamage, false; one hit interval must then
		// leave health at 0.
		game.playerHealth = 0;
		Engine.Run(0.6f);
		Assert.Equal(0, game.playerHealth);
		Assert.True(croc.CanProvoke());
		// No leftover damage tick calms it when it is provoked again.
		game.playerHealth = 100;
		game.player.transform.position = croc.transform.position + new Vector3(0, 0, 25);
		croc.Provoked();
		Engine.Run(0.6f);
		Assert.False(croc.CanProvoke());
	}

	[Theory]
	[InlineData("Terrain", true)]
	[InlineData("Untagged", false)]
	public void RunningEnemiesTurnAwayFromObstacles(string tag, bool turns) {
		GameController game = Start();
		Enemy deer = Spawn(game, EnemyType.kEnemyDeer, new Vector3(20, 0, 0));
		GameObject obstacle = new GameObject("Obstacle") { tag = tag };
		// The box spans z 2.0 to 3.0 beside the deer, within the 3 units that LineCastEnd lies
		// ahead of an unrotated deer. Linecast skips the deer's own box, which the line starts in,
		// so only the tag decides.
		obstacle.transform.position = away + new Vector3(20, 0, 2.5f);
		obstacle.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
		deer.Provoked();
		Engine.Step();
		Assert.Equal(turns, Vector3.Dot(deer.transform.forward, Vector3.forward) < 0.95f);
	}

	[Fact]
	public void DamageLowersTheBarTurnsItRedAndDeathPaysOnce() {
		GameController game = Start();
		Enemy deer = Spawn(game, EnemyType.kEnemyDeer, new Vector3(20, 0, 0));
		var bar = deer.energyBar.GetComponent<EnergyBarToolkit.FilledRenderer3D>();
		int kills = Controller.kills[1], currency = Controller.currency;
		// 44 damage leaves 36, so the deer starts at 80. The bar is green at 36 and red at 35, and
		// two more hits of 35 take it to 0 and then below.
		deer.ApplyDamage(44);
		Assert.Equal(36, deer.energyBar.valueCurrent);
		Assert.Equal(Color.green, bar.textureBarColor);
		deer.ApplyDamage(1);
		Assert.Equal(Color.red, bar.textureBarColor);
		deer.ApplyDamage(35);
		deer.ApplyDamage(35);
		Assert.True(deer.animation.IsPlaying("death") && deer.deathSource.isPlaying && !deer.energyBar.gameObject.activeSelf);
		// kills[1] is the Deer's slot; a score of 60 and one kill show that death paid once.
		Assert.Equal((kills + 1, currency + 60, 60, 1), (Controller.kills[1], Controller.currency, game.score, game.kills[1]));
	}

	[Fact]
	public void EnemiesWithoutADeathClipBurstAndHide() {
		GameController game = Start();
		Enemy gull = Spawn(game, EnemyType.kEnemySeaGull, new Vector3(20, 0, 0));
		gull.ApplyDamage(80);
		Assert.True(gull.dieEffect.activeSelf && gull.collider.isTrigger);
		Engine.Run(0.3f);
		Assert.False(gull.gameObject.GetComponentInChildren<Renderer>().enabled);
	}

	[Fact]
	public void FarEnemiesCalmDownAndThoseBeyondTheLimitsVanishUnpaid() {
		GameController game = Start();
		Enemy croc = Spawn(game, EnemyType.kEnemyCroc, new Vector3(0, 0, -100));
		// away.x 150 plus 65 puts the deer at x 215, past xUpLimit 200, and within 250 frames it
		// dies without sound or pay. The provoked croc, 100 units off but inside the limits, calms
		// down.
		Enemy deer = Spawn(game, EnemyType.kEnemyDeer, new Vector3(65, 0, 0));
		croc.Provoked();
		croc.IsSafe = false;
		int currency = Controller.currency;
		Engine.Run(5);
		Assert.True(croc.CanProvoke() && croc.IsSafe);
		Assert.True(deer.animation.IsPlaying("death") && !deer.deathSource.isPlaying);
		Assert.Equal((currency, 0), (Controller.currency, game.score));
	}

	[Fact]
	public void CorpsesOffScreenGoBackToThePoolExtrasLeaveItAndTheLivingStay() {
		GameController game = Start(Constants.ExtraType.kExtraMate);
		Enemy deer = Spawn(game, EnemyType.kEnemyDeer, new Vector3(20, 0, 0));
		Enemy mate = Spawn(game, EnemyType.kEnemyBirdDog, new Vector3(-20, 0, 0), Constants.ExtraType.kExtraMate);
		Enemy living = Spawn(game, EnemyType.kEnemyOwl, new Vector3(0, 0, 20));
		deer.ApplyDamage(80);
		mate.ApplyDamage(80);
		foreach(Enemy enemy in new[] { deer, mate, living }) {
			// The message goes to the Body child, which holds the EnemyRenderer. The dead mate is
			// destroyed, leaving 3 of the 4, while the dead deer returns to the pool.
			enemy.gameObject.GetComponentInChildren<EnemyRenderer>().gameObject.SendMessage("OnBecameInvisible");
		}
		Assert.True(deer.IsFree() && !deer.gameObject.activeSelf);
		Assert.False(mate.gameObject);
		Assert.Equal(3, Pool(game).Count(e => e.extra == Constants.ExtraType.kExtraMate));
		Assert.True(living.gameObject.activeSelf && living.CanProvoke());
	}

	[Fact]
	public void EnemiesOffTerrainFallButNeverBelowFifteen() {
		GameController game = Start();
		Enemy deer = Spawn(game, EnemyType.kEnemyDeer, new Vector3(20, 0, 0));
		deer.gameObject.SendMessage("OnCollisionExit", new Collision { gameObject = new GameObject("Ground") { tag = "Terrain" } });
		// The deer is placed at y 20. Off the terrain it holds there for 20 frames and has reached
		// 15 by 70.
		Engine.Run(0.4f);
		Assert.Equal(20, deer.transform.position.y);
		Engine.Run(1);
		Assert.Equal(15, deer.transform.position.y);
	}
}
