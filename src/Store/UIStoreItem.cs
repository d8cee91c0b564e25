using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UniRx;
using UnityToolbag.TextSource;
using GameAnalyticsSDK;

namespace Brinonor.OilHunt2.Store
{

	public class UIStoreItem : MonoBehaviour
	{
		[SerializeField] protected string productId;
		[SerializeField] protected TextMeshProUGUI labelPrice;
		[SerializeField] protected TextMeshProUGUI labelContentCount;
		[SerializeField] protected TextMeshProUGUI labelName;
		[SerializeField] protected Button buttonPurchase;

		protected Product product;


		/// <summary>
		/// Keeps the product for HandlePurchase. Shows the store's localized price string unless
		/// the label font lacks any of its characters; in that case it formats the price from the
		/// currency code.
		/// </summary>
		public void SetProduct(Product productData, StoreConfig.StoreItem storeItem) {
			product = productData;
			ProductMetadata meta = product.metadata;
			
			// Try to use the apple/google as first choice
			string price = meta.localizedPriceString;
			// If the font does not have a value for the price, used the locale as fallback
			if (!labelPrice.font.HasCharacters(price))
			{
				price = TextSource.Instance.GetCultureFormattedPrice(meta.localizedPrice, meta.isoCurrencyCode);
			}
			labelPrice.text = price;
			labelContentCount.text = storeItem.consumableCount.ToString();
		}

		/// <summary>
		/// Does nothing until SetProduct has been called.
		/// </summary>
		public void HandlePurchase()
		{
			if (product == null)
			{
				return;
			}
			AppManager.Instance.Store.InitiatePurchase(product);
		}
	}
}
