/*
 * Sets up one round's scoring rules. Setup first copies the per-win and per-point victory values
 * from the shared GameEngine instance, then fills the conquest reward lists based on
 * GameEngine.instance.currentRound, then lets the RoundType change those values and write the
 * round's text. The fields are public and are read after Setup returns. A Round can be set up
 * again, since each call resets every modifier before applying the new type.
 */
using System.Collections.Generic;

public class Round
{
    // modified by round type
    public int culVPPerWin;
    public int milVPPerWin;
    public float vpPerCul;
    public float vpPerMil;
    public float vpPerGold;
    public List<int> vpPerConquest;
    public List<int> goldPerConquest;
    public bool noCardsDestroyed;
    public bool useOnlyOnce;

    public string description = string.Empty;
    public string shortDescription = string.Empty;
    public string cardTypeExcluded = string.Empty;
    public string cardTypeWithDiscount = string.Empty;

    public Round()
    {
    }

    public void Setup(RoundType type)
    {
        culVPPerWin = GameEngine.instance.culVPPerWin;
        milVPPerWin = GameEngine.instance.milVPPerWin;
        vpPerCul = GameEngine.instance.vpPerCul;
        vpPerMil = GameEngine.instance.vpPerMil;
        // vpPerGold stays zero unless the type is LAST_ROUND. The flags and type strings are
        // cleared here so a reused Round keeps nothing from an earlier Setup.
        vpPerGold = 0;
        noCardsDestroyed = useOnlyOnce = false;
        cardTypeExcluded = cardTypeWithDiscount = string.Empty;
        // New lists are made on each call, so entries never pile up across calls. A currentRound
        // outside 0 to 3 matches no case below and leaves both lists empty.
        vpPerConquest = new List<int>();
        goldPerConquest = new List<int>();
        // Rounds 0 to 2 give 3, 2 and 1 VP, and round 3 raises the first two to 5 and 3; gold is
        // 1, 0, 0 in every listed round.
        switch (GameEngine.instance.currentRound)
        {
            case 0:
                vpPerConquest.Add(3);
                vpPerConquest.Add(2);
                vpPerConquest.Add(1);
                goldPerConquest.Add(1);
                goldPerConquest.Add(0);
                goldPerConquest.Add(0);
                break;
            case 1:
                vpPerConquest.Add(3);
                vpPerConquest.Add(2);
                vpPerConquest.Add(1);
                goldPerConquest.Add(1);
                goldPerConquest.Add(0);
                goldPerConquest.Add(0);
                break;
            case 2:
                vpPerConquest.Add(3);
                vpPerConquest.Add(2);
                vpPerConquest.Add(1);
                goldPerConquest.Add(1);
                goldPerConquest.Add(0);
                goldPerConquest.Add(0);
                break;
            case 3:
                vpPerConquest.Add(5);
                vpPerConquest.Add(3);
                vpPerConquest.Add(1);
                goldPerConquest.Add(1);
                goldPerConquest.Add(0);
                goldPerConquest.Add(0);
                break;
        }

        switch (type)
        {
            case RoundType.NONE:
                description = string.Empty;
                shortDescription = "Normal Round";
                break;
            case RoundType.MILITARY_VP_HIGHER:
                description = "Special Round: .a . worth more than .c .!";
                shortDescription = ".a . worth more than .c .!";
                // Swaps the two categories: with engine values culVPPerWin 3 and milVPPerWin 2,
                // this round gets culVPPerWin 2 and milVPPerWin 3, and the per-point values swap
                // the same way.
                culVPPerWin = GameEngine.instance.milVPPerWin;
                milVPPerWin = GameEngine.instance.culVPPerWin;
                vpPerCul = GameEngine.instance.vpPerMil;
                vpPerMil = GameEngine.instance.vpPerCul;
                useOnlyOnce = true;
                break;
            case RoundType.EXCLUDE_TYPE:
                // A random standard card type is picked, and only its first character goes into
                // both description strings.
                cardTypeExcluded = Card.STANDARD_TYPES[GameRandom.Range(0, Card.STANDARD_TYPES.Length, true)];
                description = "Special Round: .w" + cardTypeExcluded[0] + ".not allowed!";
                shortDescription = ".w" + cardTypeExcluded[0] + ".not allowed!";
                break;
            case RoundType.DISCOUNT_TYPE:
                cardTypeWithDiscount = Card.STANDARD_TYPES[GameRandom.Range(0, Card.STANDARD_TYPES.Length, true)];
                description = "Special Round: .w" + cardTypeWithDiscount[0] + ".half cost!";
                shortDescription = ".w" + cardTypeWithDiscount[0] + ".half cost!";
                break;
            case RoundType.NO_DESTROY:
                noCardsDestroyed = true;
                description = "Special Round: Nothing gets destroyed!";
                shortDescription = "Nothing gets destroyed!";
                useOnlyOnce = true;
                break;
            case RoundType.LAST_ROUND:
                description = "Final Round!  Repurchase 8 cards from previous rounds.";
                shortDescription = "Final Round!";
                vpPerGold = GameEngine.instance.vpPerGold;
                break;
        }
    }
}
