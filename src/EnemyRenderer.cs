/*
 * Hands its enemy to Enemy.Remove whenever this renderer leaves view.
 */
using UnityEngine;

public class EnemyRenderer : MonoBehaviour {

	public Enemy parent;

	void OnBecameInvisible() {
		parent.Remove();
	}
}
