/*
 * Checks the game layer on the stub engine. It covers GameHandler's state, clock, focus and offer
 * answers through a derived Game, the ad manager as one kept component, and a GameWindow run by
 * the player loop. It also covers purchases through the stub store. Native dialogs are checked
 * through the lines that Capture collects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using library.game;
using library.io;
using library.util.PDTime;
using MiniJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Tests.Host;

namespace Tests {
	/// <summary>
	/// The game's own handler, as the game derives it.
	/// </summary>
	class Game : GameHandler {
		public int[] states {
			get { return new[] { oldState, appState, stateTick }; }
		}
	}

	public class GameTests {
		[Fact]
		public void GameHandlerKeepsStateTimeAndOfferAnswers() {
			Game game = new GameObject().AddComponent<Game>();
			game.setState(3);
			game.setState(5);
			// After setting 3 and then 5, the old state is 3, the current state is 5 and the tick
			// is 0.
			Assert.Equal(new[] { 3, 5, 0 }, game.states);

			// The wall time follows the load time plus PDTime's count. The default true means
			// milliseconds, so 1500 adds one second, or 1000 to 2000 ms. With false the value is
			// in seconds, so 20 adds 20.
			GameHandler.setLoadTime(1500);
			long seconds = PDTime.getTime(PDTime.TIME_SECONDS);
			Assert.InRange(GameHandler.getWallTime(false), 1 + seconds, 2 + seconds);
			long millis = PDTime.getTime(PDTime.TIME_MILLIS);
			Assert.InRange(GameHandler.getWallTime(), 1000 + millis, 2000 + millis);
			GameHandler.setLoadTime(20, false);
			Assert.InRange(GameHandler.getWallTime(false), 20 + seconds, 21 + seconds);
			GameHandler.setLoadTime(1700000000, false);
			millis = PDTime.getTime(PDTime.TIME_MILLIS);
			Assert.InRange(GameHandler.getWallTime(), 1700000000000 + millis, 1700000000000 + PDTime.getTime(PDTime.TIME_MILLIS) + 1000);
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			Assert.InRange(GameHandler.getNormalTime(), now, now + 1);

			game.gainedFocus(new Event());
			Assert.True(GameHandler.inFocus);
			game.lostFocus(new Event());
			Assert.False(GameHandler.inFocus);

			// A positive brand engage answer makes it available, yet no currency can be collected,
			// and collecting gives -1.
			game.OnSPBrandEngageResponseReceived(true);
			Assert.True(game.isBrandEngageAvailable());
			Assert.False(game.canCollectCurrency());
			Assert.Equal(-1, game.collectOfferCurrency());

			// Both answers open a SimpleAlert with an Ok button: a native exception under the
			// title Oops!, and an MBE result with an empty title.
			string output = Capture(() => {
				game.OnNativeExceptionReceivedFromSDK("boom");
				game.OnMBEResultReceived("done");
			});
			Assert.Contains("SimpleAlert(com.unity3d.player.UnityPlayer.currentActivity, Oops!, boom, Ok, null)", output);
			Assert.Contains("SimpleAlert(com.unity3d.player.UnityPlayer.currentActivity, , done, Ok, null)", output);
			Assert.False(game.inOffer());
		}

		[Fact]
		public void AdProviderManagerIsOneKeptComponent() {
			AdProviderManager ads = AdProviderManager.getInstance();
			ads.init("publisher", (success, message, payload) => { });
			// Repeated getInstance calls give the same component, on a game object named
			// AdManager. No reward video is ready after init.
			Assert.Same(ads, AdProviderManager.getInstance());
			Assert.Equal("AdManager", ads.gameObject.name);
			Assert.False(ads.isAdAvailable(AdProviderManager.AdType.RewardVideo));
		}

		[Fact]
		public void GameWindowIsStartedByTheHost() {
			new GameObject("window").AddComponent<GameWindow>();
			// Two frames run Start and two Updates, and the captured log must hold no error.
			Assert.DoesNotContain("Error", Capture(() => Frames(2)));
		}

		[Fact]
		public void PurchasesGoToTheStoreWhichAnswersUnpaid() {
			library.data.SystemParameters.setProperty("androidPublicKey", "key");
			library.data.SystemParameters.setPropertyArray("androidSkus", new[] { "coins_10", "coins_50" });
			library.data.SystemParameters.setPropertyArray("non_con_sku", new[] { "no_ads" });
			library.data.SystemParameters.setPropertyArray("prices", new[] { "0.99", "3.99", "1.99" });
			// The currency code is USD even before init. After init the products are the Android
			// SKUs and then the non-consumable ones, in that order.
			PurchaseManager store = PurchaseManager.getInstance();
			Assert.Equal("USD", store.getCurrencyCode());
			store.init();
			Assert.Equal(new[] { "coins_10", "coins_50", "no_ads" }, store.getAllProducts().Select(p => p.definition.id));
			Assert.Equal(store.getAllProducts()[0].metadata.isoCurrencyCode, store.getCurrencyCode());
			Assert.Equal(new[] { "0.99", "3.99", "1.99" }, store.defaultPrices);

			List<string> answers = new List<string>();
			store.setCallback((sku, complete, message, product, payload) => answers.Add(sku + " " + complete + " " + message + " " + (payload != null)));
			Application.internetReachability = NetworkReachability.NotReachable;
			// Offline, the callback says offline; online, this store answers
			// PurchasingUnavailable. An unknown SKU gets no answer and leaves coins_50 as the last
			// SKU.
			store.Purchase("coins_10");
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			store.Purchase("coins_50");
			store.Purchase("unknown");
			Assert.Equal(new[] { "coins_10 False offline False", "coins_50 False PurchasingUnavailable False" }, answers);
			Assert.Equal("coins_50", store.getLastPurchasedSKU());
			store.Purchase(store.getAllProducts()[2]);
			Assert.Equal("no_ads", store.getLastPurchasedSKU());
			// Nothing is owned until a payment completes.
			Assert.Empty(store.ListOfOwnedNonConsumables());

			// PayForTest completes the pending purchase. The fourth answer is a success whose
			// message is the transaction id, and it carries a payload. The receipt is JSON naming
			// the product, with a signature that is not empty.
			UnityPurchasing.PayForTest("no_ads");
			Product bought = store.getAllProducts()[2];
			Assert.Equal("no_ads True " + bought.transactionID + " True", answers[3]);
			string[] receipt = store.returnPurchaseReceiptAndSignature(bought);
			Assert.Equal("no_ads", ((Dictionary<string, object>)Json.Deserialize(receipt[0]))["productId"]);
			Assert.NotEmpty(receipt[1]);
			Assert.Equal(new[] { "no_ads" }, store.ListOfOwnedNonConsumables());
		}
	}
}
