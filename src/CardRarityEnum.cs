/// <summary>
/// Cards of the default rarity can be drawn by every player, unlocked or not.
/// </summary>
public static class CardRarityEnum
{
	public const RarityEnum RARITY_DEFAULT = RarityEnum.RARITY_STARTER_CARD;
}
