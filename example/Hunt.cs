// The host's part: builds in code what the engine's scene and prefabs would hold, then runs the
// engine stand-in's loop for two minutes of game time.
//   dotnet run --project example                 a regular hunt
//   dotnet run --project example mate            a hunt with the mate
//   dotnet run --project example battle <Kind>   a battle, Kind one of Deer, BirdDog, Croc, ...
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Hunt {

	static void Main(string[] args) {
		string mode = args.Length > 0 ? args[0] : "";
		Controller.gameType = mode == "battle" ? Constants.GameType.kGameTypeBattles : Constants.GameType.kGameTypeRegular;
		if(mode == "battle") {
			Controller.battleType = Enum.Parse<Constants.EnemyType>("kEnemy" + args[1]);
		}
		GameController controller = BuildScene(mode == "mate" ? Constants.ExtraType.kExtraMate : Constants.ExtraType.kExtraNone);
		Engine.Step();
		Transform pool = controller.enemyGenerator.enemyPool;
		Console.WriteLine("pool: " + pool.Cast<Transform>().Count() + " enemies");
		foreach(Enemy enemy in InPlay(pool)) {
			Vector3 p = enemy.transform.position;
			Console.WriteLine($"placed {controller.GetEnemyTag(enemy.Type)} {enemy.extra} at ({p.x:F1}, {p.y:F1}, {p.z:F1})");
		}
		for(int second = 10; second <= 120; second += 10) {
			Engine.Run(10);
			string kinds = string.Join(", ", InPlay(pool).GroupBy(e => controller.GetEnemyTag(e.Type)).Select(g => g.Count() + " " + g.Key));
			Console.WriteLine($"{second} s: in play {kinds}; player health {controller.playerHealth}; score {controller.score}");
		}
	}

	// The pooled enemies now placed in the hunt.
	public static IEnumerable<Enemy> InPlay(Transform pool) {
		return pool.Cast<Transform>().Select(t => t.GetComponent<Enemy>()).Where(e => e && e.gameObject.activeSelf);
	}

	// The scene: the player, the game controller with the generator, and one prefab per kind.
	public static GameController BuildScene(Constants.ExtraType extra) {
		Engine.Clear();
		GameObject playerObject = new GameObject("Player") { tag = "Player" };
		playerObject.transform.position = new Vector3(0, 20, 0);
		playerObject.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
		KTPlayer player = playerObject.AddComponent<KTPlayer>();
		player.hitSource = playerObject.AddComponent<AudioSource>();
		player.xUpLimit = player.zUpLimit = 200;
		player.xDownLimit = player.zDownLimit = -200;

		GameObject game = new GameObject("GameController");
		GameController controller = game.AddComponent<GameController>();
		EnemyGenerator generator = game.AddComponent<EnemyGenerator>();
		controller.player = player;
		controller.enemyGenerator = generator;
		controller.extra = extra;
		generator.enemyPool = Child(game, "EnemyPool", Vector3.zero).transform;
		generator.placementDifference = 40;
		generator.enemies = Enumerable.Range(1, 9).Select(kind => Prefab((Constants.EnemyType)kind)).ToArray();
		generator.mate = Prefab(Constants.EnemyType.kEnemyBirdDog);
		generator.mate.extra = Constants.ExtraType.kExtraMate;
		// As the ranges in GetEnemyTypeToAdd imply: 34 in all.
		generator.maxSeaGull = 6;
		generator.maxDeer = 2;
		generator.maxBirdDog = 4;
		generator.maxDuck = 4;
		generator.maxStork = 4;
		generator.maxCroc = 2;
		generator.maxOwl = 6;
		generator.maxWarthog = 2;
		generator.maxEagle = 4;
		return controller;
	}

	// An inactive prefab. Birds are small, idle with two clips and have a die effect instead of a
	// death clip; crocs, warthogs and eagles attack.
	static Enemy Prefab(Constants.EnemyType type) {
		bool bird = type is Constants.EnemyType.kEnemySeaGull or Constants.EnemyType.kEnemyDuck or Constants.EnemyType.kEnemyStork
			or Constants.EnemyType.kEnemyOwl or Constants.EnemyType.kEnemyEagle;
		GameObject root = new GameObject(type.ToString());
		Enemy enemy = root.AddComponent<Enemy>();
		enemy.type = type;
		enemy.canAttack = type is Constants.EnemyType.kEnemyCroc or Constants.EnemyType.kEnemyWarthog or Constants.EnemyType.kEnemyEagle;
		enemy.damageValue = 15;
		enemy.speed = 400;
		enemy.runAnimSpeed = 1.5f;
		enemy.isSmall = bird;
		enemy.idleAnimName = bird ? new[] { "idle", "preen" } : new[] { "idle" };
		enemy.runningAnimName = "run";
		enemy.attackAnimName = "attack";
		enemy.deathAnimName = bird ? "" : "death";
		root.AddComponent<BoxCollider>().size = new Vector3(1, 1, 2);
		root.AddComponent<Rigidbody>();
		Animation animation = root.AddComponent<Animation>();
		animation.AddClip(new AnimationClip { length = 2.0f }, "idle");
		animation.AddClip(new AnimationClip { length = 1.5f }, "preen");
		animation.AddClip(new AnimationClip { length = 0.8f }, "run");
		animation.AddClip(new AnimationClip { length = 1.2f }, "attack");
		if(!bird) {
			animation.AddClip(new AnimationClip { length = 1.0f }, "death");
		}
		enemy.deathSource = root.AddComponent<AudioSource>();
		enemy.attackSource = root.AddComponent<AudioSource>();
		enemy.lineCastEnd = Child(root, "LineCastEnd", new Vector3(0, 0, 3)).transform;
		GameObject bar = Child(root, "EnergyBar", new Vector3(0, 2, 0));
		enemy.energyBar = bar.AddComponent<EnergyBar>();
		bar.AddComponent<EnergyBarToolkit.FilledRenderer3D>();
		GameObject body = Child(root, "Body", Vector3.zero);
		body.AddComponent<Renderer>();
		body.AddComponent<EnemyRenderer>().parent = enemy;
		if(bird) {
			enemy.dieEffect = Child(root, "DieEffect", Vector3.zero);
			enemy.dieEffect.SetActive(false);
		}
		root.SetActive(false);
		return enemy;
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPosition) {
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.localPosition = localPosition;
		return child;
	}
}
