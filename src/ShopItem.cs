/// <summary>
/// One offer of the shop, its price and what it grants.
/// </summary>
public class ShopItem {
	public ShopItemCost cost;
	public ShopItemPayload payload;
}
