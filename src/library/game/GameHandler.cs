/*
 * Provides a MonoBehaviour base for a game. It tracks an integer app state with tick counters,
 * input bit flags and focus flags, and it keeps a wall clock built from a stored load time plus
 * PDTime. It also holds offer state: an earned currency amount, where -1 means nothing to collect,
 * and an engagement availability flag that the native response callback sets. Native result
 * messages either clear the offer flag and show an Alert, or request the earned currency.
 * nativeCallback passes raw messages on to EventHandler.
 */
using UnityEngine;
using library.sys;
using library.data;
using library.util;
using library.util.PDTime;
using library.render;

namespace library.game {
	public class GameHandler: MonoBehaviour {

		/// <summary>
		/// Each key owns one bit so keys combine with OR in keyCode; for example, K_LEFT | K_FIRE_A
		/// is 0x11.
		/// </summary>
		public const uint K_LEFT = 1 << 0;//          0x1
		public const uint K_RIGHT = 1 << 1;//          0x2
		public const uint K_UP = 1 << 2;//          0x4
		public const uint K_DOWN = 1 << 3;//          0x8
		public const uint K_FIRE_A = 1 << 4;//          0x10
		public const uint K_FIRE_B = 1 << 5;//          0x20
		public const uint K_WHEEL_UP = 1 << 6;//          0x40
		public const uint K_WHEEL_DOWN = 1 << 7;//          0x80
		
		/// <summary>
		/// setState moves appState into oldState, so oldState always holds the state that was
		/// active before the latest change.
		/// </summary>
		protected int appState;
		protected int oldState;
		protected int tickCount;
		/// <summary>
		/// Reset to 0 on every setState call.
		/// </summary>
		protected int stateTick;
		
		protected int qual;

		public uint keyCode;

		private static bool isDebugFlag = false;
		private static bool debugChecked = false;

		public bool over;
		public bool mouseClicked;

		public Assets assets;

		public static bool inFocus;
		public static bool mouseInWindow;

		public static string errorLocation;

		public static GameHandler instance;

		private static uint loadTime;

		/*
	 * ########### Java variables
	 */
		protected bool FRAMESKIP;
		
		protected int FRAMERATE = 60;
		protected int TICKRATE = 10;

		protected int focusRate = 30;
		protected int lostFocusRate = 5;

		protected float tickRounding;
		
		//debug input/output
		private int tickUnits = 1;
		private int totalTicks = 1;
		
		private int counter;
		
		private bool inError;

		//Sponsopay details
		private bool brandEngageAvailable = false;
		private bool offerWallStarted = false;
		private string appId = "YOUR_APP_ID";
		private string securityToken = "YOUR_SECURITY_TOKEN";
		private string customCurrencyName = "Coins";
		/// <summary>
		/// -1 means no currency is waiting; canCollectCurrency and collectOfferCurrency both rely
		/// on this value.
		/// </summary>
		private int offerCurrencyEarned = -1;
		

		/// <summary>
		/// transitionState runs before the fields change, so it still sees the outgoing state.
		/// stateTick then restarts at 0. Setting the current state again still records it as
		/// oldState.
		/// </summary>
		public void setState(int state) {
			transitionState(this.appState, state);
			
			this.stateTick = 0;
			
			this.oldState = this.appState;
			this.appState = state;
		}
		
		protected void transitionState(int stateFrom, int stateTo) {
			
		}
		
		protected uint decodeKey(uint keyCode, uint charCode) {
			return 0;
		}

		public static bool mouseDown = false;

		public static bool isDebugBuild() {
			isDebugFlag = true;

		   	return isDebugFlag; 
		}

		public static bool isDebug() {
			return UnityEngine.Debug.isDebugBuild;
		}

		protected void setSponsorpayDetails(string appid, string appToken, string currencyName, string userId) {

        }
		
		
		public void launchOfferWall() {
			
        }
		
		public void launchBrandEngage() {
        }
		
		public bool inOffer() {
			return offerWallStarted;
		}
		
		public bool canCollectCurrency() {
			// Zero counts as collectable; only -1 does not.
			return this.offerCurrencyEarned > -1;
		}
		
		/// <summary>
		/// Returns the pending amount and resets it to -1, so a second call returns -1 until more
		/// is earned.
		/// </summary>
		public int collectOfferCurrency() {
			int val = this.offerCurrencyEarned;
			this.offerCurrencyEarned = -1;
			
			return val;
		}
		
		public void OnNativeExceptionReceivedFromSDK(string message) {
			Alert alert = new Alert ("Oops!", message, "Ok", null);
						alert.show ();
		}
		
		public void OnOFWResultReceived(string message) {
			this.requestCurrencyEarned();
		}
		
		public void OnMBEResultReceived(string message) {
			// Clears the offer flag before the message is shown, so inOffer reports false while
			// the alert is up.
			this.offerWallStarted = false;

						Alert alert = new Alert (string.Empty, message, "Ok", null);
						alert.show ();
		}
		
		private void requestCurrencyEarned() {
        }

		private void showVCSNotification(bool shownNotification) {
        }
		
		private void reportActionCompletion(string actionId) {
        }

		public void OnSPDeltaOfCoinsReceived(double deltaOfCoins, string lastTransactionId) {
        }
		
		private void requestMBEOffers(bool query) {
			
        }
		
		private void showMBERewardNotification(bool showRewardNotification) {
			
        }
		
		
		
		public void startBrandEngage() {
        }
		
		public bool isBrandEngageAvailable() {
			return brandEngageAvailable;
		}
		
		public void OnSPBrandEngageResponseReceived(bool offersAvailable) {
			this.brandEngageAvailable = offersAvailable;
		}

		public void OnSPBrandEngageErrorReceived(string message) {
		}
		#region Standard functions

		/// <summary>
		/// Stores whole seconds. With asMillis set, 1500 becomes 1 and the fraction is lost.
		/// </summary>
		public static void setLoadTime(int val, bool asMillis = true) {
			if (asMillis) {
				loadTime = (uint)(val / 1000);
			} else {
				loadTime = (uint)val;
			}
		}

		public static long getWallTime(bool asMillis = true) {
			if (asMillis) {
				// Scales the load time to the same unit as PDTime's reading before adding; for
				// example, loadTime 100 becomes 100000 ms before the milliseconds from PDTime are
				// added.
				return ((long)loadTime*1000) + PDTime.getTime(PDTime.TIME_MILLIS);
			}

			return loadTime + PDTime.getTime(PDTime.TIME_SECONDS);
		}

		public static uint getNormalTime() {
			return (uint) PDTime.getTimeStamp();
		}

		public static bool isReleaseBuild() {
			return !isDebugBuild();
		}

		public void gainedFocus(Event e) {
			print("gained focus");
			// inFocus is static, so every GameHandler shares the latest focus change.
			GameHandler.inFocus = true;
		}
		
		public void lostFocus(Event e) {
			print ("lost focus");
			GameHandler.inFocus = false;
		}

		public void init() {
        }

		public void tick() {
        }
		
		public void paint() {
        }
		
		public void pause() {
			
        }
		
		public void resume() {
        }
		
		public void resizeGame(Event e) {
			
        }

		public void nativeCallback(string message) {
			EventHandler.getInstance().callback (message);
		}

		#endregion
	}
}
