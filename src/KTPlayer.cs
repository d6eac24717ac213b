using UnityEngine;

/// <summary>
/// The player as the enemies see it: the hunt's limits, the one attacker it faces, and its hit
/// reaction.
/// </summary>
public class KTPlayer : MonoBehaviour {

	public float xUpLimit;
	public float zUpLimit;
	public float xDownLimit;
	public float zDownLimit;

	public AudioSource hitSource;

	private Enemy lookTarget;

	// Turns to the enemy and keeps it as the target, unless another enemy already is.
	public bool MakeLookAt(Enemy enemy) {
		if(lookTarget && lookTarget != enemy) {
			return false;
		}
		lookTarget = enemy;
		Vector3 dir = enemy.transform.position - transform.position;
		dir.y = 0.0f;
		transform.forward = dir;
		return true;
	}

	public void StopLookAt(Enemy enemy) {
		if(lookTarget == enemy) {
			lookTarget = null;
		}
	}

	public bool CanTakeDamage() {
		return GameController.SharedController().CanInteract;
	}

	public void TakeDamage() {
		if(hitSource) {
			hitSource.Play();
		}
	}
}
