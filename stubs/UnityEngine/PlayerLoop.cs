// Stand-in for Unity's player loop (UnityEngine): the host program calls PlayerLoop.RunFrame once a
// frame, and it sends the behaviours their messages and resumes their coroutines as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine {
	public static class PlayerLoop {
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static List<Action> nextFrame = new List<Action>();

		/// <summary>
		/// One frame: the calls queued for it, Start once for each behaviour not yet started, then
		/// Update, then the coroutines whose yield is over resume.
		/// </summary>
		public static void RunFrame() {
			List<Action> calls = nextFrame;
			nextFrame = new List<Action>();
			foreach (Action call in calls) {
				run(call);
			}
			foreach (MonoBehaviour behaviour in behaviours.ToArray()) {
				if (!behaviour.started && behaviours.Contains(behaviour)) {
					behaviour.started = true;
					send(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in behaviours.ToArray()) {
				if (behaviours.Contains(behaviour)) {
					send(behaviour, "Update");
				}
			}
			foreach (Coroutine coroutine in coroutines.ToArray()) {
				if (!behaviours.Contains(coroutine.owner)) {
					coroutines.Remove(coroutine);
				} else if (coroutine.ready && !coroutine.step()) {
					coroutines.Remove(coroutine);
				}
			}
		}

		/// <summary>
		/// Queues a call for the next frame, as the SDKs deliver their callbacks.
		/// </summary>
		internal static void later(Action call) {
			nextFrame.Add(call);
		}

		internal static void enter(MonoBehaviour behaviour) {
			behaviours.Add(behaviour);
			send(behaviour, "Awake");
		}

		internal static void leave(MonoBehaviour behaviour) {
			behaviours.Remove(behaviour);
		}

		internal static Coroutine start(MonoBehaviour owner, IEnumerator routine) {
			Coroutine coroutine = new Coroutine(owner, routine);
			if (coroutine.step()) {
				coroutines.Add(coroutine);
			}
			return coroutine;
		}

		/// <summary>
		/// Messages are found by name, public or private, as Unity finds them.
		/// </summary>
		private static void send(MonoBehaviour behaviour, string message) {
			for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType) {
				MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null) {
					run(() => method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null));
					return;
				}
			}
		}

		/// <summary>
		/// As in Unity, an exception in a script is logged and the frame goes on.
		/// </summary>
		internal static bool run(Action call) {
			try {
				call();
				return true;
			} catch (Exception e) {
				Debug.LogError(e);
				return false;
			}
		}
	}

	public sealed class Coroutine {
		internal readonly MonoBehaviour owner;
		private readonly IEnumerator routine;
		private bool running = true;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			this.routine = routine;
		}

		/// <summary>
		/// A yielded WWW holds the routine until it is done; anything else until the next frame.
		/// </summary>
		internal bool ready {
			get { return !(routine.Current is WWW www) || www.isDone; }
		}

		internal bool step() {
			return PlayerLoop.run(() => running = routine.MoveNext()) && running;
		}
	}

	public static class Time {
		private static readonly DateTime startup = Process.GetCurrentProcess().StartTime;

		public static float timeScale { get; set; } = 1f;

		/// <summary>
		/// Frames here are a fixed 20 ms apart, Unity's fixed time step.
		/// </summary>
		public static float deltaTime {
			get { return 0.02f * timeScale; }
		}

		public static float realtimeSinceStartup {
			get { return (float)(DateTime.Now - startup).TotalSeconds; }
		}
	}
}
