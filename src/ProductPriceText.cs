/*
 * Each time it is enabled, fills its Text with a store product's localized price, optionally times
 * Mult. It shows DefaultValue when no localized data is found.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProductPriceText : MonoBehaviour {
	public string ProductName;
	public bool IsMultiplied;
	public float Mult;

	public string DefaultValue;

	Text _text;

	// Use this for initialization
	void OnEnable () {
		_text = GetComponent<Text>();

		var localData = EasyMobile.InAppPurchasing.GetProductLocalizedData(ProductName);

		if (localData != null) {
			if (IsMultiplied) {
				// With Mult 2 and a price of 4.99 this shows 9.98, formatted in the product's
				// currency.
				_text.text = ((decimal)Mult * localData.localizedPrice).FormatCurrency(localData.isoCurrencyCode);
			}
			else {
				_text.text = localData.localizedPrice.FormatCurrency(localData.isoCurrencyCode);
            }
        }
		else {
			_text.text = DefaultValue;
		}
    }
}
