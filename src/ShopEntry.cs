using UnityEngine;

/// <summary>
/// One product of the shop. Buying asks the MenuShop above it to buy the store's product id.
/// </summary>
public class ShopEntry : MonoBehaviour
{
	/// <summary>
	/// Premium entries have no coins label.
	/// </summary>
	public UILabel coinsLabel;
	public UILabel prizesLabel;
	public UILabel priceLabel;

	private int visibleId;

	public void Init(int prepId, int coins, int prizes, int visibleId, string price)
	{
		this.visibleId = visibleId;
		if (coinsLabel != null)
		{
			coinsLabel.text = "" + coins;
		}
		prizesLabel.text = "" + prizes;
		priceLabel.text = price;
	}

	public void OnBuy()
	{
		NGUITools.FindInParents<MenuShop>(gameObject).bought(visibleId);
	}
}
