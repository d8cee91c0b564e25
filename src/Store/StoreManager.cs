/*
 * Wraps Unity IAP for the game. Initialize starts purchasing setup from StoreConfig and waits, up
 * to the configured timeout, for one of the IStoreListener callbacks. OnInitialized keeps the
 * controller and extensions, which Products, BuyProduct and InitiatePurchase then use.
 * InitiatePurchase lets only one purchase run at a time through isPurchasing and currentPurchase,
 * and both ProcessPurchase and OnPurchaseFailed clear that state. A processed purchase persists
 * HasPurchased, turns ads off, credits continue tokens for consumables and raises
 * OnPurchaseSuccess; a failure raises OnPurchaseError and sends an analytics error event.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Purchasing;
using Brinonor.OilHunt2.Ads;
using System;
using UniRx;
using UnityToolbag.TextSource;
using UnityEngine.SceneManagement;
using GameAnalyticsSDK;

namespace Brinonor.OilHunt2.Store
{
	public class StoreManager : ISubSystem, IStoreListener
	{
		/// <summary>
		/// Save key under which HasPurchased is stored; ProcessPurchase writes it and Setup reads
		/// it.
		/// </summary>
		private const string HAS_PURCHASED_FLAG = "HasPurchased";

		public bool HasPurchased { get; protected set; }
		public bool IsInitialized { get; protected set; }
		public StoreConfig Config { get; protected set; }

		public event Action<string> OnPurchaseSuccess;
		public event Action<string, string> OnPurchaseError;

		private bool isPurchasing;
		private string currentPurchase;

		/// <summary>
		/// Set by either initialization callback, or at once when no config loads, so that the wait
		/// loop in Init can end.
		/// </summary>
		private bool initializeRecieved;

		private IStoreController controller;
		private IExtensionProvider extensions;


		public IObservable<Unit> Initialize() {
			return Observable.FromCoroutine(Init);
		}

		private IEnumerator Init(CancellationToken cancel) {


			HasPurchased = false;
			IsInitialized = false;
			initializeRecieved = false;

			Config = StoreConfig.Instance;

			// Fallback wait of 20 seconds, replaced by Config.timeout whenever the config loads.
			float timeout = 20f;
			if (Config != null) {
				UnityPurchasing.Initialize(this, StoreConfig.Instance.ToConfigurationBuilder());
				timeout = Config.timeout;
			} else {
				Debug.LogError("Could not load store config");
				initializeRecieved = true;
			}

			// Counts down frame time. For example, with a timeout of 10 the loop stops after about
			// 10 seconds of frames and leaves IsInitialized false. The observable completes in
			// both cases, so subscribers must check IsInitialized.
			while (!initializeRecieved) {
				yield return null;
				timeout -= Time.deltaTime;
				if (timeout <= 0f) {
					yield break;
				}
			}
		}

		// ISubSystem, post init
		public void Setup(AppManager app) {
			// Reads the saved flag with a default of false, which replaces the false that Init
			// set.
			HasPurchased = app.SaveManager.GetValue(HAS_PURCHASED_FLAG, false, true);
		}

		/// <summary>
		/// Returns false only when initialization has not succeeded. Unlike InitiatePurchase, this
		/// neither checks nor sets the pending-purchase state.
		/// </summary>
		public bool BuyProduct(Product product) {
			if (controller == null) {
				return false;
			}
			controller.InitiatePurchase(product);
			return true;
		}

		public bool RestorePurchase() {
			if (controller == null || extensions == null) {
				return false;
			}
			return false;
		}

		public IStoreController Controller { get { return controller; } }

		/// <summary>
		/// Returns an empty array before a successful initialization, so callers can loop without
		/// checking for null.
		/// </summary>
		public Product[] Products { get { 
				if (controller == null) {
					return new Product[0];
				}
				return controller.products.all; 
			} }

		#region IStoreListener implementation

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
			IsInitialized = true;
			initializeRecieved = true;
			this.controller = controller;
			this.extensions = extensions;
		}
	
		public void OnInitializeFailed(InitializationFailureReason error) {
			IsInitialized = false;
			initializeRecieved = true;
			Debug.LogErrorFormat("Store initialize error: {0}", error.ToString());
		}
	
		/// <summary>
		/// If the store is not initialized, this shows a modal with the localized "store
		/// unavailable" text, falling back to the English literal, instead of buying. A second
		/// request while one purchase is pending is dropped with a warning.
		/// </summary>
		public void InitiatePurchase(Product product) {
			if (!IsInitialized) {
				string text = "Store unavailable";
				if (Config != null) {
					text = TextSource.Instance.GetText(Config.textStoreUnavailable, text);
				}
				AppManager.Instance.Modal.ShowModal(text, null, true);
				return;
			}
			if (isPurchasing) {
				Debug.LogWarningFormat("Trying to initiate a purchase for {0} while a purchase of {1} has not yet resolved", product.definition.id, currentPurchase);
				return;
			}
			isPurchasing = true;
			// Stores the store-specific id for the warning above; it is cleared to empty when the
			// purchase resolves.
			currentPurchase = product.definition.storeSpecificId;
			controller.InitiatePurchase(product);
		}
	
		/// <summary>
		/// Every processed purchase, consumable or not, sets the NoAds tier and the saved
		/// HasPurchased flag. Only consumables that have a catalogue entry add consumableCount
		/// continue tokens and send a business event. Returning Complete tells Unity IAP that the
		/// purchase is finished.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
			Debug.LogFormat("Processed purchase: {0}", e.purchasedProduct.definition.id);
			ClearPurchase();
			AppManager app = AppManager.Instance;
			app.Ads.AdTierSet(AdTier.NoAds);
			HasPurchased = true;

			app.SaveManager.SetValue(HAS_PURCHASED_FLAG, HasPurchased, true);

			StoreConfig config = StoreConfig.Instance;
			// Check for consumable
			if (e.purchasedProduct.definition.type == ProductType.Consumable) {
				if (config != null) {
					StoreConfig.StoreItem item = config.GetStoreItem(e.purchasedProduct.definition.id);
					if (item != null) {
						app.PlayerData.continueTokenCount.Value += item.consumableCount;
						string context = "Store";
						// The analytics context is "GameEnd" when the purchase comes from the
						// scene named "Game", and "Store" otherwise.
						if (SceneManager.GetActiveScene().name.Equals("Game")) {
							context = "GameEnd";
						}

						string receipt = e.purchasedProduct.hasReceipt ? e.purchasedProduct.receipt : string.Empty;

						GameAnalytics.NewBusinessEventGooglePlay(e.purchasedProduct.metadata.isoCurrencyCode, item.consumableCount,
							item.id, item.idGoogle, context, receipt, e.purchasedProduct.transactionID);
					}
				}
			}
			// Save any data that needs to
			app.DataSave();

			// Listeners receive the generic catalogue id, not the store-specific one.
			if (OnPurchaseSuccess != null) {
				OnPurchaseSuccess.Invoke(e.purchasedProduct.definition.id);
			}
			return PurchaseProcessingResult.Complete;
		}
	
		public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
			Debug.LogFormat("Failed purchase: {0}, reason: {1}", i.definition.id, p);
			if (OnPurchaseError != null) {
				OnPurchaseError.Invoke(i.definition.id, p.ToString());
			}
			ClearPurchase();
			// Analytics use the store-specific id, while error listeners above receive the generic
			// id.
			PurchaseFailAnalytics(i.definition.storeSpecificId, p.ToString());
		}
	
		#endregion

		private void ClearPurchase() {
			isPurchasing = false;
			currentPurchase = string.Empty;
		}

		private void PurchaseFailAnalytics(string storeId, string reason) {
			// Packs both values into one pipe-separated event name, for example
			// "PurchaseFail|<store id>|UserCancelled".
			string eventName = string.Format("PurchaseFail|{0}|{1}", storeId, reason);
			GameAnalytics.NewErrorEvent(GAErrorSeverity.Info, eventName);
		}

	}
}
