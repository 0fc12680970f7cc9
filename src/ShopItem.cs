// Missing from the first commit: one offer of the shop, its price and what it grants (ShopItemPayload.cs).
public class ShopItem {
	public ShopItemCost cost;
	public ShopItemPayload payload;
}
