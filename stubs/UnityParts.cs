// Stand-in for the Unity engine's parts (rigidbody, colliders, physics queries, animation, sound,
// renderer, gizmos): the engine cannot run here and is not rebuilt; this holds only what the
// project, the example and the tests call. Rigidbodies move by their velocity; nothing collides.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	[Flags]
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotation = 112, FreezeAll = 126 }

	public class Rigidbody : Component {
		public Vector3 velocity;
		public RigidbodyConstraints constraints;
	}

	public abstract class Collider : Component {
		public bool isTrigger;
		public abstract Bounds bounds { get; }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);
		/// <summary>
		/// The box keeps its size whatever the rotation, where Unity's bounds enclose the rotated
		/// box.
		/// </summary>
		public override Bounds bounds => new Bounds(transform.TransformPoint(center), size);
	}

	public record struct Bounds(Vector3 center, Vector3 size) {
		public Vector3 extents => size * 0.5f;
	}

	public class Collision {
		public GameObject gameObject;
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = Vector3.Normalize(direction); }
	}

	public struct RaycastHit {
		public Transform transform;
		public Vector3 normal;
	}

	public static class Physics {
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) {
			return Linecast(ray.origin, ray.origin + ray.direction * distance, out hit);
		}

		// The nearest box of an active object that the line crosses; a box it starts in is left out.
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit) {
			hit = default;
			Vector3 d = end - start;
			float nearest = float.MaxValue;
			foreach(BoxCollider box in Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<BoxCollider>())) {
				Vector3 min = box.bounds.center - box.bounds.extents, max = box.bounds.center + box.bounds.extents;
				float enter = 0, exit = 1;
				int axis = -1;
				for(int i = 0; i < 3; i++) {
					if(Math.Abs(d[i]) < 1e-6f) {
						if(start[i] < min[i] || start[i] > max[i]) exit = -1;
						continue;
					}
					float t1 = (min[i] - start[i]) / d[i], t2 = (max[i] - start[i]) / d[i];
					if(Math.Min(t1, t2) > enter) {
						enter = Math.Min(t1, t2);
						axis = i;
					}
					exit = Math.Min(exit, Math.Max(t1, t2));
				}
				if(axis < 0 || enter > exit || enter >= nearest) continue;
				nearest = enter;
				Vector3 normal = new Vector3(axis == 0 ? -Math.Sign(d.x) : 0, axis == 1 ? -Math.Sign(d.y) : 0, axis == 2 ? -Math.Sign(d.z) : 0);
				hit = new RaycastHit { transform = box.transform, normal = normal };
			}
			return hit.transform != null;
		}
	}

	public class AnimationClip : Object {
		public float length;
	}

	public class AnimationState {
		public AnimationClip clip;
		public float speed = 1;
		public float length => clip.length;
	}

	public class Animation : Component {
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		string playing;

		public AnimationState this[string name] => states.GetValueOrDefault(name ?? "");
		public void AddClip(AnimationClip clip, string name) { states[name] = new AnimationState { clip = clip }; }
		public AnimationClip GetClip(string name) => this[name]?.clip;
		/// <summary>
		/// Switches at once with no fade, and a clip never ends, so IsPlaying stays true, where
		/// Unity's turns false when a non-looping clip finishes.
		/// </summary>
		public void CrossFade(string name) { if(states.ContainsKey(name)) playing = name; }
		public bool IsPlaying(string name) => playing == name;
		internal override Component Clone() {
			var copy = (Animation)base.Clone();
			copy.states = states.ToDictionary(s => s.Key, s => new AnimationState { clip = s.Value.clip, speed = s.Value.speed });
			return copy;
		}
	}

	public class AudioSource : Component {
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying never turns false here, where Unity's does once the clip ends or when no clip
		/// is set.
		/// </summary>
		public void Play() { isPlaying = true; }
	}

	public class Renderer : Component {
		public bool enabled = true;
	}

	public struct LayerMask {
	}

	// Nothing is drawn: there is no renderer here.
	public static class Gizmos {
		public static Color color;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
