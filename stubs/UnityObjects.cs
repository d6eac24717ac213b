// Stand-in for the Unity engine's scene objects (Object, GameObject, Component, Transform,
// MonoBehaviour): the Unity engine cannot run here and is not rebuilt; this holds only what the
// project, the example and the tests call. Positions and rotations only, no scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

		// Copies original's GameObject with its children and components; fields of the copies that
		// pointed into the original point into the copy.
		public static Object Instantiate(Object original) {
			var map = new Dictionary<Object, Object>();
			Copy(original as GameObject ?? ((Component)original).gameObject, null, map);
			// MemberwiseClone copies every field shallowly, so lists and arrays stay shared with
			// the original, where Unity copies only serialized fields into the clone.
			foreach(Component copy in map.Values.OfType<Component>().ToList())
				for(Type t = copy.GetType(); t != typeof(Component); t = t.BaseType)
					foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if(f.GetValue(copy) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(copy, mapped);
			return map[original];
		}

		static void Copy(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			var copy = new GameObject(source.name) { tag = source.tag, active = source.active };
			copy.transform.Attach(parent);
			copy.transform.localPosition = parent == null ? source.transform.position : source.transform.localPosition;
			copy.transform.localRotation = parent == null ? source.transform.rotation : source.transform.localRotation;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach(Component c in source.components.Where(c => c is not Transform)) {
				Component k = c.Clone();
				k.gameObject = copy;
				copy.components.Add(k);
				map[c] = k;
			}
			foreach(Transform child in source.transform.children) Copy(child.gameObject, copy.transform, map);
		}

		// A destroyed component leaves its GameObject but keeps pointing at it.
		public static void Destroy(Object o) {
			// Takes effect at once, where Unity defers destruction until after the current frame's
			// update.
			if(o is GameObject go) {
				foreach(Transform child in go.transform.children.ToList()) Destroy(child.gameObject);
				foreach(Component c in go.components.ToList()) Destroy(c);
				Engine.objects.Remove(go);
			}
			else if(o is Component c) {
				c.gameObject.components.Remove(c);
				if(c is MonoBehaviour b) {
					Engine.Send(b, "OnDestroy");
					Engine.timers.RemoveAll(t => t.owner == b);
				}
			}
			o.destroyed = true;
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject(string name = "GameObject") {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Only sets the flag: no OnEnable or OnDisable is sent, and coroutines and invokes keep
		/// running, where Unity stops a deactivated object's coroutines.
		/// </summary>
		public void SetActive(bool value) { active = value; }
		public bool CompareTag(string value) => tag == value;
		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
		/// <summary>
		/// Searches inactive children too, where Unity's form without includeInactive skips
		/// inactive objects.
		/// </summary>
		public T GetComponentInChildren<T>() where T : Component =>
			GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			components.Add(c);
			return c;
		}
		/// <summary>
		/// Nothing reports a message that no behaviour answers, where Unity's default logs an
		/// error.
		/// </summary>
		public void SendMessage(string method, object value = null) {
			foreach(MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) Engine.Send(b, method, value);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public Animation animation => GetComponent<Animation>();
		public Collider collider => GetComponent<Collider>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		public bool CompareTag(string value) => gameObject.CompareTag(value);
		internal virtual Component Clone() => (Component)MemberwiseClone();
	}

	public class Transform : Component, IEnumerable {
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		// Setting the parent keeps the world position and rotation.
		public Transform parent {
			get => parentTransform;
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				Attach(value);
				position = p;
				rotation = r;
			}
		}
		internal void Attach(Transform value) {
			parentTransform?.children.Remove(this);
			parentTransform = value;
			value?.children.Add(this);
		}
		public Transform root => parentTransform == null ? this : parentTransform.root;
		public Vector3 position {
			get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
			set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
		}
		public Quaternion rotation {
			get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 up => rotation * Vector3.up;
		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
		public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
		public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class MonoBehaviour : Component {
		public void Invoke(string method, float delay) { Engine.Schedule(this, method, delay, 0); }
		public void InvokeRepeating(string method, float delay, float rate) { Engine.Schedule(this, method, delay, rate); }
		public void CancelInvoke() { Engine.timers.RemoveAll(t => t.owner == this && t.method != null); }
		public void CancelInvoke(string method) { Engine.timers.RemoveAll(t => t.owner == this && t.method == method); }
		public void StartCoroutine(IEnumerator routine) { Engine.Resume(new Engine.Timer { owner = this, routine = routine }); }
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
