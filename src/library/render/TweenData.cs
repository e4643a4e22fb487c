/*
 * Holds the settings for one tween of a GameObject: a target position, an optional start position,
 * a speed, a delay and a no-argument callback. It only stores values, and its properties read and
 * write them.
 */
namespace library.render
{
	using UnityEngine;

	public class TweenData
	{

		public delegate void tweenCompleteCallback ();
		private tweenCompleteCallback callback;
		/// <summary>
		/// Not set by the constructor, so it stays Vector3.zero until From is assigned.
		/// </summary>
		private Vector3 from;
		private Vector3 to;
		private float speed;
		private GameObject gameObjectHandle;
		/// <summary>
		/// Exposed as TweenSpeed and kept apart from Speed; it starts at zero.
		/// </summary>
		private float tweenUpdateSpeed;
		private float delay;

		public TweenData (GameObject objHandle, Vector3 to, float speed = 1, float delay = 0f, tweenCompleteCallback completeCallback = null)
		{
			this.gameObjectHandle = objHandle;
			this.to = to;
			this.speed = speed;
			this.tweenUpdateSpeed = 0f;
			this.delay = delay;
			if (completeCallback != null) {
				this.callback = completeCallback;
			}
		}
	
	
		public tweenCompleteCallback Callback {
		
			get {
				return callback;
			}
		
			set {
				callback = value;
			}
		}
	
	

		public Vector3 From {
		
			get {
				return from;
			}
		
			set {
				from = value;
			}
		}
	
		public Vector3 To {
		
			get {
				return to;
			}
		
			set {
				to = value;
			}
		}
	
		public float Speed {
		
			get {
				return speed;
			}
		
			set {
				speed = value;
			}
		}
	
		public float Delay {
		
			get {
				return delay;
			}
		
			set {
				delay = value;
			}
		}
	
	
		/// <summary>
		/// Read-only, so the tweened object is fixed for the life of this instance.
		/// </summary>
		public GameObject Handle {
		
			get {
				return gameObjectHandle;
			}

		}
	
		public float TweenSpeed {
		
			get {
				return tweenUpdateSpeed;
			}
		
			set {
				tweenUpdateSpeed = value;
			}
		}
	}
}
