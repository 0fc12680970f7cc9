// Missing from the first commit: one item bought on Kongregate and not yet used (Kongregate.cs).
public class KongregateItemData {
	public string kongregateItemId;
	public string itemIdentifier;
	public int remainingUses;
}
