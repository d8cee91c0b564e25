/*
 * Holds the in-app purchase catalogue and the text ids for store messages in a ScriptableObject
 * asset, which is loaded lazily from Resources. Each catalogue entry maps a product id to its
 * product type, a consumable count and its Google and Apple store ids. GetStoreItem looks entries
 * up by id, and ToConfigurationBuilder registers them with Unity IAP's standard purchasing module.
 */
using UnityEngine;
using Brinonor.OilHunt2.Ads;
using UnityEngine.Purchasing;
using UnityToolbag;
using UnityToolbag.TextSource;
using System;

namespace Brinonor.OilHunt2.Store
{
	public class StoreConfig : ScriptableObject
	{
		private static StoreConfig _instance;

		/// <summary>
		/// Loads the asset named "StoreConfig" from a Resources folder on first access and caches
		/// it. If the asset is missing, this returns null and tries the load again on every later
		/// access.
		/// </summary>
		public static StoreConfig Instance {
			get {
				if (_instance == null) {
					_instance = Resources.Load<StoreConfig>("StoreConfig");
				}
				return _instance;
			}
		}

		// Texts
		[TextSourceId]
		public string textPreloadTitle;
		[TextSourceId]
		public string textPreloadMessage;
		[TextSourceId]
		public string textOfflineTitle;
		[TextSourceId]
		public string textOfflineMsg;
		[TextSourceId]
		public string textOfflineConfirm;
		[TextSourceId]
		public string textStoreUnavailable;

		/// <summary>
		/// Number of seconds StoreManager.Init waits for the purchasing system to report back
		/// before it gives up.
		/// </summary>
		public float timeout;
		[Reorderable]
		public StoreItem[] catalogue;

		[Serializable]
		public class StoreItem
		{
			public string id;
			public ProductType productType;
			public int consumableCount;
			public string idGoogle;
			public string idApple;
		}


		/// <summary>
		/// Linear search by exact, case-sensitive id. It returns the first matching entry, or null
		/// when no entry matches.
		/// </summary>
		public StoreItem GetStoreItem(string id) {
			foreach (StoreItem item in catalogue) {
				if (item.id.Equals(id)) {
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Entries with an empty id are skipped. A store id is added only when its field is set, so
		/// an item with neither store id is registered with an empty IDs set under its generic id.
		/// </summary>
		public ConfigurationBuilder ToConfigurationBuilder() {
			ConfigurationBuilder confBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

			foreach (StoreItem item in catalogue) {
				if (string.IsNullOrEmpty(item.id)) {
					continue;
				}
				var ids = new IDs();
				if (!string.IsNullOrEmpty(item.idGoogle)) {
					ids.Add(item.idGoogle, GooglePlay.Name);
				}
				if (!string.IsNullOrEmpty(item.idApple)) {
					ids.Add(item.idApple, AppleAppStore.Name);
				}
				confBuilder.AddProduct(item.id, item.productType, ids);
			}

			return confBuilder;
		}
	}
}
