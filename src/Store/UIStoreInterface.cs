/*
 * Store panel that fills three pack slots from the purchasing system and handles its own focus and
 * closing. Setup fills the slots only when StoreManager reports that it is initialized.
 * SetupStoreEntries looks each product up in StoreConfig, skips non-consumables and sends each
 * consumable to the large, medium or small slot by its catalogue id. Focus hides the listed
 * objects and shows the token counter while the panel has focus, and closing the panel runs a
 * one-time close callback and then drops it.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using TMPro;
using UnityToolbag.TextSource;
using System;

namespace Brinonor.OilHunt2.Store
{
	public class UIStoreInterface : UIPanel
	{

		[SerializeField] protected UIStoreItem itemSmall;
		[SerializeField] protected UIStoreItem itemMedium;
		[SerializeField] protected UIStoreItem itemLarge;
		[SerializeField] protected GameObject[] hideObjects;

		private Action closeCalback;


		public override void Focus(bool isFocused)
		{
			foreach (GameObject go in hideObjects)
			{
				if (go != null)
				{
					go.SetActive(!isFocused);
				}
			}

			if (UITokenCounter.Instance != null)
			{
				UITokenCounter.Instance.Show(isFocused);
			}
		}

		/// <summary>
		/// If the store is not initialized, the slots are left unchanged.
		/// </summary>
		protected override void Setup()
		{
			// Check to see if the store is up and running, need to populated 
			StoreManager store = AppManager.Instance.Store;
			if (store.IsInitialized)
			{
				SetupStoreEntries(store);
			}
			// Otherwise we don't need to do anything at this stage, the show item will handle this if required
		}

		public void ShowPanel(bool show, Action onClose)
		{
			// The callback is stored before the panel is shown, so that a later hide runs it.
			closeCalback = onClose;
			ShowPanel(show);
		}

		public override void ShowPanel(bool show)
		{
			base.ShowPanel(show);

			if (!show)
			{
				if (closeCalback != null)
				{
					closeCalback();
				}
				// Cleared after it runs, so the callback fires at most once for each
				// ShowPanel(bool, Action) call; a plain ShowPanel(false) afterwards runs nothing.
				closeCalback = null;
			}
		}

		private void SetupStoreEntries(StoreManager store) {
			StoreConfig config = StoreConfig.Instance;

			foreach (Product product in store.Products) {
				StoreConfig.StoreItem storeItem = config.GetStoreItem(product.definition.id);
				if (storeItem.productType != ProductType.Consumable) {
					continue;
				}

				UIStoreItem storeItmUI = null;
				// Any consumable id other than "PackLarge" or "PackMedium" goes to the small slot.
				// If there are several such products, each overwrites the last, and the final one
				// in Products order is shown.
				switch (storeItem.id) {
					case "PackLarge": {
						storeItmUI = itemLarge;
						break;
					}
					case "PackMedium": {
						storeItmUI = itemMedium;
						break;
					}
					default: {
						storeItmUI = itemSmall;
						break;
					}
				}

				storeItmUI.SetProduct(product, storeItem);
			}
		}
	}
}
