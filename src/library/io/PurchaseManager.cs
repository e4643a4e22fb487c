/*
 * Wraps Unity IAP in a single component that is created on first use and kept across scene loads.
 * Awake creates the standard purchasing module and its configuration builder. init reads the
 * Google Play public key and the SKU lists from SystemParameters, registers them with the builder
 * and starts UnityPurchasing, which later calls OnInitialized with the store controller;
 * purchasable products are then gathered into _products. Results of Purchase are sent to one
 * static callback from ProcessPurchase, OnPurchaseFailed or the offline check. Receipts can also
 * be split into payload and signature for the current platform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/**
 * All In App Purchases go through this class. It hooks into unity's built in 
 * IAP and follows its set-up. 
 * 
 * SKU's and payloads go through here, attached to the UnityEngine.Purchasing.Product product.
 **/
namespace library.io
{
    public class PurchaseManager : MonoBehaviour, IStoreListener
    {
		/// <summary>
		/// Created by the first getInstance call and returned by every later one.
		/// </summary>
		private static PurchaseManager instance;

		/// <summary>
		/// Every purchase outcome uses this signature. On success the message is the transaction id
		/// and the payload is the receipt string. On failure the message is the failure reason's
		/// name or "offline", and product and payload stay null.
		/// </summary>
		public delegate void PurchaseCompleteCallbackFctn(string sku, bool complete, string message, Product product=null, object payload=null);
		protected IStoreController m_StoreController;          
		protected IExtensionProvider m_StoreExtensionProvider; 
        
		protected StandardPurchasingModule _module;
		protected ConfigurationBuilder _builder;
		/// <summary>
		/// Filled by OnInitialized with the configured products the store reports as purchasable,
		/// consumables first and non-consumables after them.
		/// </summary>
		protected List<Product> _products = new List<Product>();
		public string[] _productIdentifiers;
		protected bool productsReceived;
		public string[] defaultPrices;
		protected string androidPublicKey;
		protected string[] non_con_sku;
		protected string lastPurchasedSku = string.Empty;
		public RuntimePlatform platform = Application.platform;

		/// <summary>
		/// Static, so one callback serves every caller; setCallback replaces any earlier one.
		/// </summary>
		protected static PurchaseCompleteCallbackFctn purchaseCompleteCallback;

		public static PurchaseManager getInstance()
		{
			if(instance == null)
			{
				// The new GameObject carries this component and survives scene loads, so later
				// calls return this same component.
				instance = new GameObject("PurchaseManger").AddComponent<PurchaseManager>();
				DontDestroyOnLoad(instance.gameObject);
			} 
			return instance;
		}

		/// <summary>
		/// Unity runs Awake as soon as the component is added, so the module and builder exist
		/// before init, which uses _builder.
		/// </summary>
		public void Awake()
		{
			Debug.Log("STARTUP OF IAP - UNITY - Platform: " + platform);
			if(_module == null)
			{
				_module = StandardPurchasingModule.Instance();
			}
			if(_builder == null)
			{
				_builder = ConfigurationBuilder.Instance(_module);
			}
		}

        /// <summary>
        /// Registers each id in androidSkus as consumable and each id in non_con_sku as
        /// non-consumable. It then hands the builder to UnityPurchasing, which answers later with
        /// OnInitialized or OnInitializeFailed.
        /// </summary>
        public void init()
		{
			androidPublicKey = library.data.SystemParameters.getProperty("androidPublicKey");
			_builder.Configure<IGooglePlayConfiguration>().SetPublicKey(androidPublicKey);

			_productIdentifiers = library.data.SystemParameters.getPropertyArray("androidSkus");
			non_con_sku = library.data.SystemParameters.getPropertyArray("non_con_sku");
			defaultPrices = library.data.SystemParameters.getPropertyArray("prices");
			//define products
			//for each ID add standard consumable product
			if (_productIdentifiers != null && _builder != null) {
				for (int i = 0; i < _productIdentifiers.Length; i++) {
					_builder.AddProduct (_productIdentifiers [i], ProductType.Consumable);
				}
			}

			if (non_con_sku != null && _builder != null) {
				for (int i = 0; i < non_con_sku.Length; i++) {
					_builder.AddProduct (non_con_sku [i], ProductType.NonConsumable);
				}
			}
			//setup, specify unity IAP and the IDs
			
			UnityPurchasing.Initialize(this, _builder);
		}

		//MARK: Store Overrides
		//called when the Store is initialized
		//this will gather our available products
		public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		
			Debug.Log("Purchase System Active!");
			m_StoreController = controller;
			m_StoreExtensionProvider = extensions;
		
			if(m_StoreController != null)
			{
				if(_productIdentifiers != null)
				{
					for(int i=0; i<_productIdentifiers.Length; i++)
					{
						// Ids the store doesn't know, or lists as unavailable, are left out, so
						// _products can be shorter than the configured lists; productsReceived
						// stays false when none qualify.
						Product product = m_StoreController.products.WithID( _productIdentifiers[i] );
						if(product != null)
						{
							if (product.availableToPurchase) {
								_products.Add( product );
								productsReceived = true;
							}
						}
						
					}
				}
				if(non_con_sku != null)
				{
					for(int i=0; i<non_con_sku.Length; i++)
					{
						Product product = m_StoreController.products.WithID( non_con_sku[i] );
						if(product != null)
						{
							if (product.availableToPurchase) {
								_products.Add( product );
								productsReceived = true;
							}
						}
						
					}
				}
				
			}
		}
		
		private bool IsInitialized() {
			return m_StoreController != null && m_StoreExtensionProvider != null;
		}
		
		public void OnInitializeFailed(InitializationFailureReason error){
			Debug.Log("Purchase System - Broken: " + error.ToString());
		}
		
		/// <summary>
		/// Reports every delivered purchase to the callback as successful and returns Complete,
		/// which tells Unity IAP the transaction needs no more processing.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e){
			if(purchaseCompleteCallback != null)
			{
				Product product = e.purchasedProduct;
				purchaseCompleteCallback(product.definition.id, true, product.transactionID, product, product.receipt);

			}
			return PurchaseProcessingResult.Complete;
			
			
		}
		
		public void OnPurchaseFailed(Product i, PurchaseFailureReason p){
			if(purchaseCompleteCallback != null)
			{
				Product product = i;
				purchaseCompleteCallback(product.definition.id, false,  p.ToString());
			}
		}

		public void setCallback(PurchaseCompleteCallbackFctn callback)
		{
			purchaseCompleteCallback = callback;
		}
		
		//External calls of Purchase class
		public void Purchase(string sku)
		{
			// The offline check runs first, so the callback gets a failure with the message
			// "offline" and the store is never contacted.
			if (!library.data.SystemParameters.isOnline()) {
				Debug.Log("Not Online, don't use purchase");
				if(purchaseCompleteCallback != null)
				{
					purchaseCompleteCallback(sku, false, "offline");
				}
				return;
			}
			if(m_StoreController != null)
			{
				Product product = m_StoreController.products.WithID(sku);
		
				// When the store isn't initialized or the SKU isn't purchasable, the method
				// returns without calling the callback and without changing lastPurchasedSku.
				if (product != null && product.availableToPurchase) {
					m_StoreController.InitiatePurchase(product);
					lastPurchasedSku = sku;
				}
			}
		}

		public void Purchase(Product product)
		{
			if(m_StoreController != null && product != null && product.availableToPurchase)
			{						
				m_StoreController.InitiatePurchase(product);
				lastPurchasedSku = product.definition.id;
				}
		}
		
		public List<Product> getAllProducts()
		{
			return _products;
		}

		public string getCurrencyCode()
		{
			string currency = "USD";
			// Uses the currency of the first product; falls back to "USD" while the list is empty,
			// for example before OnInitialized.
			if (_products != null && _products.Count > 0) {
				currency = _products[0].metadata.isoCurrencyCode;
			}
			return currency;
		}
		
		//IMPORTANT check for purchase (if not caught in puchase complete
		public void RestorePurchases() {

			if (!IsInitialized()) {
				Debug.Log("RestorePurchases FAIL. Not initialized.");
				return;
			}
		}
		
		
		/// <summary>
		/// Returns true for any argument.
		/// </summary>
		public bool ValidatePurchase( PurchaseEventArgs e )
		{
			bool valid = true;
			
			return valid;
		}

		/// <summary>
		/// On Android, [0] and [1] are the "json" and "signature" values from the JSON nested in
		/// the receipt's "Payload" field. On iPhone, [0] is that Payload and [1] stays null. On
		/// other platforms, or when the receipt doesn't parse, both entries stay null.
		/// </summary>
		public string[] returnPurchaseReceiptAndSignature(Product product)
		{
			Dictionary<string, object> receipt_wrapper = (Dictionary<string, object>)MiniJSON.Json.Deserialize(product.receipt);
			string[] returnVal = new string[2];
			if(receipt_wrapper == null) return returnVal;

			string Payload = (string)receipt_wrapper["Payload"];

			if(Application.platform == RuntimePlatform.Android)
			{
				Dictionary<string, object> receipt_payload = (Dictionary<string, object>)MiniJSON.Json.Deserialize(Payload);
				string json = (string)receipt_payload["json"];
				string signature = (string)receipt_payload["signature"];
				returnVal[0] = json;
				returnVal[1] = signature;
			}
			else if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				returnVal[0] = Payload;
			}
			return returnVal;
		}

		//Check for owned nonconsumables
		public List<string> ListOfOwnedNonConsumables()
		{
			// Collects the non-consumable SKUs whose product carries a receipt. It reads the
			// controller set in OnInitialized, so call it after initialization whenever
			// non_con_sku has entries.
			List<string> owned = new List<string>();
			
			if(non_con_sku != null)
			{
				for(int i=0; i<non_con_sku.Length; i++)
				{
					string product_sku = non_con_sku[i];
					Product product = m_StoreController.products.WithID(product_sku);
					//has the product been purchased?
					if (product != null && product.hasReceipt)
					{
						owned.Add(product_sku);
					}
				}
			}
			return owned;
		}
		
		private void OnTransactionsRestored(bool success)
		{
			Debug.Log("Transactions restored." + success);
		}
		
		public float getDefaultPriceUsingSKU(string sku)
		{
			// Returns 1 for any SKU.
			return 1f;
		}
		
		public string[] getAmazonPrices()
		{
			return null;
		}
		
		public string[] getWebPrices()
		{
			return null;
		}

		public string getLastPurchasedSKU()
		{
			return lastPurchasedSku;
		}
				
		//Concat username and sku and some numbers (NOTE: can still modify payload from client)
		private string createRequestId(String sku) {
			
			// Builds "sku_number", with "_uid" appended when the user id isn't null. The number is
			// NextDouble scaled by 10^13 and truncated, so it runs from 0 to just under 10^13; for
			// example, sku "gems" with 0.5 gives "gems_5000000000000".
			Debug.Log("CHECK OBJ ID: " + sku + " ~~~");
			System.Random generator = new System.Random();
			Int64 timestamp = (Int64)(generator.NextDouble() * 10000000000000);
			String requestId = sku + "_" + timestamp;
			string uid = library.social.FacebookConnect.getInstance().getUserId();
			Debug.Log("WHATS UID? : " + uid + "  ***");
			if(uid != null)
			{
				requestId += "_" + uid;
			}
			return requestId;
		}
		
	}

}
