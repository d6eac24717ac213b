// Stand-in for the Unity engine's player loop: the engine cannot run here and is not rebuilt. One
// Step is one frame; Clear empties the world between runs. Physics and renderer messages
// (OnCollisionEnter, OnBecameInvisible, ...) are sent with GameObject.SendMessage by whoever plays
// the host: there is no collision solver, gravity or renderer.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal class Timer {
			internal MonoBehaviour owner;
			internal string method;
			internal IEnumerator routine;
			internal float due, rate;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Timer> timers = new List<Timer>();
		static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

		public static void Clear() {
			objects.Clear();
			timers.Clear();
			started.Clear();
			Time.time = 0;
		}

		// Start once, FixedUpdate, rigidbodies move, Update, then due invokes and coroutines.
		public static void Step() {
			Time.time += Time.deltaTime;
			List<GameObject> active = objects.Where(o => o.activeInHierarchy).ToList();
			List<MonoBehaviour> behaviours = active.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
			foreach(MonoBehaviour b in behaviours.Where(started.Add).ToList()) Send(b, "Start");
			foreach(MonoBehaviour b in behaviours) Send(b, "FixedUpdate");
			foreach(Rigidbody body in active.SelectMany(o => o.components.OfType<Rigidbody>())) {
				Vector3 p = body.transform.position, v = body.velocity * Time.deltaTime;
				RigidbodyConstraints c = body.constraints;
				body.transform.position = new Vector3(c.HasFlag(RigidbodyConstraints.FreezePositionX) ? p.x : p.x + v.x,
					c.HasFlag(RigidbodyConstraints.FreezePositionY) ? p.y : p.y + v.y, c.HasFlag(RigidbodyConstraints.FreezePositionZ) ? p.z : p.z + v.z);
			}
			foreach(MonoBehaviour b in behaviours) Send(b, "Update");
			foreach(Timer t in timers.Where(t => t.due <= Time.time + 1e-4f).ToList()) {
				if(!timers.Remove(t)) continue;
				if(t.routine != null) {
					Resume(t);
					continue;
				}
				if(t.rate > 0) {
					t.due += t.rate;
					timers.Add(t);
				}
				Send(t.owner, t.method);
			}
		}

		public static void Run(float seconds) {
			for(float end = Time.time + seconds - 1e-4f; Time.time < end;) Step();
		}

		internal static void Schedule(MonoBehaviour owner, string method, float delay, float rate) {
			timers.Add(new Timer { owner = owner, method = method, due = Time.time + delay, rate = rate });
		}

		internal static void Resume(Timer t) {
			if(!t.owner || !t.routine.MoveNext()) return;
			t.due = Time.time + (t.routine.Current is WaitForSeconds w ? w.seconds : 0);
			timers.Add(t);
		}

		// Calls a message by name on a private or public method, as the engine does.
		internal static void Send(MonoBehaviour b, string name, object value = null) {
			MethodInfo m = b.destroyed ? null : b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
		}
	}
}
