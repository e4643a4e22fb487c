// Stand-in for Unity's bridge to Android's Java (UnityEngine): there is no device here, so each Java
// call it stands for is written out through Debug.Log: class, method and arguments.
using System;

namespace UnityEngine {
	public class AndroidJavaObject {
		protected readonly string className;

		internal AndroidJavaObject(string className, bool existing) {
			this.className = className;
		}

		public AndroidJavaObject(string className, params object[] args) : this(className, false) {
			write("new " + className, args);
		}

		public void Call(string methodName, params object[] args) {
			write(className + "." + methodName, args);
		}

		protected static void write(string call, object[] args) {
			Debug.Log("Java: " + call + "(" + string.Join(", ", Array.ConvertAll(args, arg => arg == null ? "null" : arg.ToString())) + ")");
		}

		public override string ToString() {
			return className;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className, true) {
		}

		public void CallStatic(string methodName, params object[] args) {
			write(className + "." + methodName, args);
		}

		/// <summary>
		/// A static field that holds an object (such as UnityPlayer's currentActivity) gives an object
		/// standing for it.
		/// </summary>
		public T GetStatic<T>(string fieldName) {
			Debug.Log("Java: " + className + "." + fieldName);
			if (typeof(T) == typeof(AndroidJavaObject)) {
				return (T)(object)new AndroidJavaObject(className + "." + fieldName, true);
			}
			return default(T);
		}
	}
}
