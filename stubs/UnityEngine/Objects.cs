// Stand-in for Unity's engine (UnityEngine, UnityEngine.UI): objects, game objects and the components
// the game's scripts use. Unity itself cannot run here; this keeps only what the scripts call.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		public string name { get; set; }

		public static void DontDestroyOnLoad(Object target) {
			// nothing unloads a scene here
		}

		/// <summary>
		/// Takes a game object and its children out of the scene and out of its parent.
		/// </summary>
		public static void DestroyImmediate(Object obj) {
			GameObject gameObject = obj as GameObject;
			if (gameObject != null) {
				gameObject.transform.parent = null;
				gameObject.leaveScene();
			}
		}
	}

	public sealed class GameObject : Object {
		private readonly List<Component> components = new List<Component>();

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
		}

		public Transform transform { get; }

		/// <summary>
		/// As in Unity, a behaviour's Awake runs at once.
		/// </summary>
		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour behaviour) {
				PlayerLoop.enter(behaviour);
			}
			return component;
		}

		public T GetComponent<T>() where T : Component {
			foreach (Component component in components) {
				if (component is T found) {
					return found;
				}
			}
			return null;
		}

		internal void leaveScene() {
			foreach (Component component in components) {
				if (component is MonoBehaviour behaviour) {
					PlayerLoop.leave(behaviour);
				}
			}
			for (int i = 0; i < transform.childCount; i++) {
				transform.GetChild(i).gameObject.leaveScene();
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}

		public new string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}
	}

	public class MonoBehaviour : Component {
		internal bool started;

		/// <summary>
		/// Runs the routine to its first yield at once; the player loop resumes it.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			return PlayerLoop.start(this, routine);
		}

		public static void print(object message) {
			Debug.Log(message);
		}
	}

	public class Transform : Component {
		private Transform parentTransform;
		private readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public void SetParent(Transform newParent) {
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null) {
				newParent.children.Add(this);
			}
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int index) {
			return children[index];
		}

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}
	}

	public class SpriteRenderer : Component {
		public Sprite sprite { get; set; }
		public int sortingOrder { get; set; }
	}
}

namespace UnityEngine.UI {
	public class Image : Component {
		public Sprite sprite { get; set; }
	}
}
