using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UniRx;
using UnityToolbag.TextSource;

namespace Brinonor.OilHunt2.Store
{

	public class UIStoreNoAdsItem : MonoBehaviour
	{
		[SerializeField] protected string productId;
		[SerializeField] protected TextMeshProUGUI labelPrice;
		[SerializeField] protected Button buttonPurchase;

		protected Product product;


		private void Start()
		{
			SetProduct();
		}

		/// <summary>
		/// Takes the product at index 3 of the store list, so at least four products are needed.
		/// Otherwise product stays null and HandlePurchase does nothing. Called from Start, so an
		/// uninitialized store leaves it unset until this is called again.
		/// </summary>
		public void SetProduct()
		{
			AppManager app = AppManager.Instance;
			if (app != null)
			{
				StoreManager store = app.Store;
				Product[] products = store.Products;
				if (products.Length <= 3)
				{
					return;
				}
				product = products[3];

				ProductMetadata meta = product.metadata;

				// Try to use the apple/google as first choice
				string price = meta.localizedPriceString;
				// If the font does not have a value for the price, used the locale as fallback
				if (!labelPrice.font.HasCharacters(price))
				{
					price = TextSource.Instance.GetCultureFormattedPrice(meta.localizedPrice, meta.isoCurrencyCode);
				}
				labelPrice.text = price;

			}
		}

		/// <summary>
		/// Does nothing while product is null.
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
