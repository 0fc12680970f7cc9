/// <summary>
/// One item bought on Kongregate and not yet used.
/// </summary>
public class KongregateItemData {
	public string kongregateItemId;
	public string itemIdentifier;
	public int remainingUses;
}
