/*
 * Sends each logged event as a JSON POST to a fixed endpoint, one request at a time. logEvent
 * builds a record from the identity fields, appends it to an in-memory queue and starts a
 * coroutine on the surrogate MonoBehaviour. Each coroutine waits for the previous request, sends
 * the oldest queued record and starts another coroutine while records remain. The Surrogate must
 * be set before logEvent runs while online, because the coroutines are started on it. Identity
 * comes from setFacebookInfo when it is given, and otherwise from hashes of the device ID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using library.data;
using System;
using System.Security.Cryptography;
using System.Text;


namespace library.data {
	public class LogActionsKinesis : IEventLogger {

		#region Fields

		protected MonoBehaviour surrogate;

		private string facebookId;

		private string sid;

		private string deviceId;

		private string deviceIdRand;

		private bool debug;

		private IEventLogger eventData;

			private static int platformID = 0;

		#endregion


		#region Members

		private string url;

		/// <summary>
		/// First-in, first-out queue of serialised event JSON: records are appended at the end and
		/// taken from index 0.
		/// </summary>
		private IList<string> messageQueue;

		/// <summary>
		/// The most recent request; the coroutine polls it so that a new send waits for the one in
		/// flight.
		/// </summary>
		private WWW lastWWW;

		#endregion

		#region MSingleton
		private static LogActionsKinesis instance;


		public static LogActionsKinesis Instance {
			get {
				return getInstance();
			}
		}

		/// <summary>
		/// Protected, so instances come through getInstance. The device ID is replaced by its
		/// lowercase hex SHA-1, which is 40 characters long. The session fallback hashes that hex
		/// plus one random digit from 1 to 9, so it can take only nine values per device.
		/// </summary>
		protected LogActionsKinesis ()
		{
			messageQueue = new List<string>();

			// Set device ID
			deviceId = SystemParameters.getDeviceId();
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(deviceId);
			SHA1 sha1 = SHA1.Create();
			byte[] hashBytes = sha1.ComputeHash(bytes);
			deviceId = BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();

			// Set temp session
			byte[] sessionBytes = System.Text.Encoding.ASCII.GetBytes(deviceId + UnityEngine.Random.Range(1, 10));
			SHA1 sessionSha1 = SHA1.Create();
			byte[] sessionHashBytes = sessionSha1.ComputeHash(sessionBytes);
			deviceIdRand = BitConverter.ToString(sessionHashBytes).Replace("-", string.Empty).ToLower();


			if (SystemParameters.isDebug()) {
				debug = true;
				url = "https://minigame-dev.eventlog.example/common/event";
			} else {
				url = "https://minigame-live.eventlog.example/common/event";
			}

			platformID = SystemParameters.getPlatformId();
		}

		protected static LogActionsKinesis getInstance() {
			if (instance == null) {
				instance = new LogActionsKinesis();
			}

			return instance;
		}
		#endregion

		public MonoBehaviour Surrogate {
			set {
				surrogate = value;
			}
		}

		public void setFacebookInfo(string fbId, string newsid) {
			this.facebookId = fbId;
			this.sid = newsid;
		}

		public void setEventData(IEventLogger input) {
			this.eventData = input;
			
			if (this.eventData != null)
			{
				Debug.Log ("data is now set");
			}
		}

		public void logEvent(string category, string action, string label = null, double value = 0) {
            // Check if we're online
            if (SystemParameters.isOnline()) {
                queueKinesisMessage(category, action, label, value);
                this.surrogate.StartCoroutine(logKinesis());
            }
        }

		private void queueKinesisMessage(string category, string action, string label, double value) {
			Dictionary<string, System.Object> map = new Dictionary<string, System.Object>();

			// A null or empty Facebook ID falls back to the hashed device ID for uid; sid falls
			// back the same way to the random session hash.
			if (facebookId == null || facebookId == string.Empty) {
				map.Add("uid", deviceId);
			} else {
				map.Add("uid", facebookId);
			}

			if (this.sid == null || sid == string.Empty) {
				map.Add("sid", deviceIdRand);
			} else {
				map.Add("sid", sid);
			}
			int gameId = SystemParameters.getGameId();

			map.Add("act", action);
			map.Add("value", value);
			map.Add("game", gameId);
			map.Add("label", label);
			map.Add("category", category);
			map.Add("debug", debug);
			map.Add("action", "event");
			map.Add("platform", platformID);

			JsonSerialiser serialiser = new JsonSerialiser();
			string jsonKinesis = serialiser.serialise(map);

			this.messageQueue.Add(jsonKinesis);
		}

		private IEnumerator logKinesis() {
            /*
             * wait until the last message has been sent before starting the next
             */
            while (lastWWW != null && !this.lastWWW.isDone)
            {
                yield return null;
            }

			// The queue can already be empty, because several coroutines may be started for one
			// backlog and an earlier one may have sent every record.
			if (this.messageQueue.Count > 0) {
				string jsonKinesis = this.messageQueue[0];
				this.messageQueue.RemoveAt(0);

				//debug
				Debug.Log("Logging event " + jsonKinesis);

				byte[] encoded = System.Text.Encoding.UTF8.GetBytes(jsonKinesis);

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Content-Type", "application/json");

                lastWWW = new WWW(this.url, encoded, headers);

				// Yielding the WWW resumes the coroutine once the request finishes; the response
				// is not inspected.
				yield return lastWWW;
			}

            // start process again if need be
            if (this.messageQueue.Count > 0)
            {
                // Starts one new coroutine for the remaining records, so the queue drains one
                // request after another.
                this.surrogate.StartCoroutine(logKinesis());
            }
        }
	}
}
