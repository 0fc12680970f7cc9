/*
 * Builds card abilities from one row of parsed card data. Column 18 names the ability kind, which
 * picks the Ability component added to the card's GameObject, and columns 19 to 23 give its
 * trigger, condition, target, value and sequence settings. CreateAbility calls Init on the new
 * component, fills those settings through the private parsers below, then calls PostInit, so every
 * parsed setting is in place before PostInit runs. The value, target and sequence parsers each
 * walk a token list and set one field or flag per recognised token; unknown target and sequence
 * tokens are skipped, while any other value token falls through to a one-letter stat parse. A
 * sequence repeat count makes CreateAbility call itself to add extra copies built from the same
 * row.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AbilityFactory : MonoBehaviour {

	private static Dictionary <string, int> preInstantiatedAbilitiesPerCardCount;
	private static Dictionary <string, int> preInstantiatedAbilityCount;

	private static Dictionary <string, int> preCardInstantiatedAbilityCount;
	private static Dictionary <string, int> cardInstantiatedAbilityCount;

	private static Dictionary <string, int> preCardBuyAbilityCount;
	private static Dictionary <string, int> preCardBuyAbilityCount2;
	private static Dictionary <string, int> preCardBuyAbilityCount3;
	
	private static Dictionary <string, int> cardBuyAbilityCount;
	private static Dictionary <string, int> cardBuyAbilityCount2;
    private static Dictionary<string, int> cardBuyAbilityCount3;

    /// <summary>
    /// Column 18 must match a kind name exactly, case included; any other text leaves newAbility
    /// null, so nothing is added and the rest of the row is not read. lineData needs at least 19
    /// entries, and at least 24 when the kind is recognised, since columns up to 23 are then read.
    /// </summary>
    public static void CreateAbility(Card card, List<string> lineData)
    {
        Ability newAbility = null;
        // GiveBuff
        if (lineData[18] == "GiveBuff")
        {
            newAbility = card.gameObject.AddComponent<GiveBuff>();
        }
        // HasBuff
        else if (lineData[18] == "HasBuff")
        {
            newAbility = card.gameObject.AddComponent<HasBuff>();
        }
        // Discard
        else if (lineData[18] == "Discard")
        {
            newAbility = card.gameObject.AddComponent<DiscardCard>();
        }
        // Undiscard
        else if (lineData[18] == "Undiscard")
        {
            newAbility = card.gameObject.AddComponent<UndiscardCard>();
        }
        // Destroy (Sacrifice)
        else if (lineData[18] == "Destroy")
        {
            newAbility = card.gameObject.AddComponent<DestroyCard>();
        }
        // MoveGold
        else if (lineData[18] == "MoveGold")
        {
            newAbility = card.gameObject.AddComponent<MoveGold>();
        }
        // Generator
        else if (lineData[18] == "Generator")
        {
            newAbility = card.gameObject.AddComponent<Generator>();
        }
        // BlockAbility
        else if (lineData[18] == "BlockAbility")
        {
            newAbility = card.gameObject.AddComponent<BlockAbility>();
        }
        // RemoveAbility
        else if (lineData[18] == "RemoveAbility")
        {
            // Uses the same component as BlockAbility; only the permanent flag set below tells the
            // two kinds apart.
            newAbility = card.gameObject.AddComponent<BlockAbility>();
            // permanently blocks ability
            ((BlockAbility)newAbility).permanent = true;
        }
        // Replace (Copy)
        else if (lineData[18] == "Replace")
        {
            newAbility = card.gameObject.AddComponent<ReplaceCard>();
        }
        // SwapStat
        else if (lineData[18] == "SwapStat")
        {
            newAbility = card.gameObject.AddComponent<SwapStat>();   
        }
        // SwapCard
        else if (lineData[18] == "SwapCard")
        {
            newAbility = card.gameObject.AddComponent<SwapCard>();   
        }
        // GiveShield
        else if (lineData[18] == "GiveShield")
        {
            // GiveShield, GiveAbilityBonus and GiveDamageMagnet all add a GiveShield component,
            // and the single flag set right after AddComponent is what separates the three kinds.
            newAbility = card.gameObject.AddComponent<GiveShield>();  
            ((GiveShield)newAbility).giveShield = true;
        }
        // GiveAbilityBonus
        else if (lineData[18] == "GiveAbilityBonus")
        {
            newAbility = card.gameObject.AddComponent<GiveShield>(); 
            ((GiveShield)newAbility).giveAbilityBonus = true;
        }
        // GiveDamageMagnet
        else if (lineData[18] == "GiveDamageMagnet")
        {
            newAbility = card.gameObject.AddComponent<GiveShield>(); 
            ((GiveShield)newAbility).giveDamageMagnet = true;
        }
        // ModifyDamage
        else if (lineData[18] == "ModifyDamage")
        {
            newAbility = card.gameObject.AddComponent<ModifyDamage>();
        }
        // DoNothing
        else if (lineData[18] == "DoNothing")
        {
            newAbility = card.gameObject.AddComponent<DoNothing>();
        }
        // SetPlayerProperty
        else if (lineData[18] == "SetPlayerProperty")
        {
            newAbility = card.gameObject.AddComponent<SetPlayerProperty>();
        }

        // Initialize ability
        if (newAbility)
        {
            // Init runs before any parsed setting is written, so the parsers write over whatever
            // Init leaves in these fields. Column 21 holds target tokens, 20 condition tokens in
            // the same grammar as the target, 22 value tokens and 23 sequence tokens, each split
            // by GameEngine.ParseLine, while column 19 is the trigger name passed as-is. PostInit
            // comes last, after all five are filled.
            newAbility.Init();

            // Target
            InitAbilityTarget(ref newAbility.target, GameEngine.ParseLine(lineData[21], false));

            // Value
            InitAbilityValue(ref newAbility.value, GameEngine.ParseLine(lineData[22], false));

            // Trigger
            InitAbilityTrigger(ref newAbility.trigger, lineData[19]);

            // Condition
            InitAbilityTarget(ref newAbility.condition, GameEngine.ParseLine(lineData[20], false));

            // Sequence
            InitAbilitySequence(ref newAbility.sequence, GameEngine.ParseLine(lineData[23], false));

            // Post Initialize
            newAbility.PostInit();

            // handle repeating abilities
            if (newAbility.sequence.repeat > 0 && card.abilities.Count == 1)
            {
                // Reached only while card.abilities holds exactly one entry. The nested
                // CreateAbility calls reuse this same lineData, so this Count check is what keeps
                // each copy from starting its own round of repeats. Column 20 is saved here and
                // written back after the loop, leaving the caller's list with its original
                // condition text.
                string savedCondition = lineData[20];
                // Runs repeat times: i goes from 2 up to 1 + repeat, so repeat=2 gives i=2 and
                // i=3, two extra copies and three abilities from this row in all. The value of i
                // is not used inside the loop.
                for (int i = 2; i < 2 + newAbility.sequence.repeat; i++) 
                {
                    // Each copy re-parses the whole row and adds a new component with the same
                    // kind, trigger, condition, target, value and sequence settings.
                    CreateAbility(card, lineData);
                }
                lineData[20] = savedCondition;
            }
        }
    }

    /// <summary>
    /// Walks the value tokens in order and writes each recognised one into value; a later token of
    /// the same kind overwrites an earlier one. Keyed tokens are matched by prefix with
    /// IndexOf(...) == 0, and their argument is the text after the first '=' up to any second '=',
    /// so "custom=a=b" stores "a".
    /// </summary>
    private static void InitAbilityValue(ref AbilityValue value, List<string> parseValues)
    {
        foreach (string parseValue in parseValues)
        {
            // init
            if (parseValue == "init")
            {
                // The three changeType keywords replace each other, so "multiply" followed by
                // "divide" leaves DIVIDE.
                value.changeType = StatChangeType.INIT;
            }
            // multiply
            else if (parseValue == "multiply")
            {
                value.changeType = StatChangeType.MULTIPLY;
            }
            // divide
            else if (parseValue == "divide")
            {
                value.changeType = StatChangeType.DIVIDE;
            }
            // custom
            else if (parseValue.IndexOf("custom=") == 0)
            {
                value.custom = parseValue.Split('=')[1];
            }
            // duration
            else if (parseValue.IndexOf("duration=") == 0) 
            {
                // duration, divideValueBy, multiplyValueBy and randomAdd are read with
                // GameEngine.Parse, while randomAddChance is read with ParseDouble.
                value.duration = GameEngine.Parse(parseValue.Split('=')[1]);
            }
            // divideValueBy
            else if (parseValue.IndexOf("divideValueBy=") == 0)
            {
                value.divideValueBy = GameEngine.Parse(parseValue.Split('=')[1]);
            }
            // multiplyValueBy
            else if (parseValue.IndexOf("multiplyValueBy=") == 0)
            {
                value.multiplyValueBy = GameEngine.Parse(parseValue.Split('=')[1]);
            }
            // randomAddChance
            else if (parseValue.IndexOf("randomAddChance=") == 0)
            {
                value.randomAddChance = GameEngine.ParseDouble(parseValue.Split('=')[1]);
            }
            // randomAdd
            else if (parseValue.IndexOf("randomAdd=") == 0)
            {
                value.randomAdd = GameEngine.Parse(parseValue.Split('=')[1]);
            }
            // negateValue
            else if (parseValue == "negateValue")
            {
                value.negateValue = true;
            }
            // animateZero
            else if (parseValue == "animateZero")
            {
                value.animateZero = true;
            }
            // isSteal
            else if (parseValue == "isSteal")
            {
                value.isSteal = true;
            }
            else
            {
                // Any other token is read as a one-letter stat code followed by its text: "a3"
                // gives type "a" and valueText "3". The token must be non-empty here, since
                // Substring(0,1) throws on an empty string.
                string type = parseValue.Substring(0,1);
                string valueText = parseValue.Substring(1);

                // numTargets
                if (valueText == "=numTargets")
                {
                    // The copy keywords in this chain only set flags, and each inner switch
                    // ignores letters it has no case for, so "x=copyFromCondition" sets nothing in
                    // this chain.
                    switch (type)
                    {
                        case "a":
                            value.copyAttackFromNumTargets = true;
                            value.useAttack = true;
                            break;
                    }
                }
                // copyFromCondition
                else if (valueText == "=copyFromCondition")
                {
                    switch (type)
                    {
                        // attack
                        case "a":
                            value.copyAttackFromCondition = true;
                            value.useAttack = true;
                            break;
                        // culture
                        case "c":
                            value.copyCultureFromCondition = true;
                            value.useCulture = true;
                            break;
                        // durability
                        case "d":
                            value.copyDurabilityFromCondition = true;
                            value.useDurability = true;
                            break;
                    }
                }
                // copyFromConditionAttack
                else if (valueText == "=copyFromConditionAttack")
                {
                    switch (type)
                    {
                        // damage
                        case "x":
                            value.copyDamageFromConditionAttack = true;
                            value.useDamage = true;
                            break;
                    }
                }
                // copyFromConditionCount
                else if (valueText == "=copyFromConditionCount")
                {
                    switch (type)
                    {
                        // gold
                        case "g":
                            value.copyGoldFromConditionCount = true;
                            break;
                    }
                }
                // copyFromTarget
                else if (valueText == "=copyFromTarget")
                {
                    switch (type)
                    {
                        // attack
                        case "a":
                            value.copyAttackFromTarget = true;
                            value.useAttack = true;
                            break;
                        // culture
                        case "c":
                            value.copyCultureFromTarget = true;
                            value.useCulture = true;
                            break;
                        // durability
                        case "d":
                            value.copyDurabilityFromTarget = true;
                            value.useDurability = true;
                            break;
                    }
                }
                // copyFromTargetCulture
                else if (valueText == "=copyFromTargetCulture")
                {
                    switch (type)
                    {
                        // attack
                        case "a":
                            value.copyAttackFromTargetCulture = true;
                            value.useAttack = true;
                            break;
                    }
                }
                // savedValue
                else if (valueText == "=savedValue")
                {
                    switch (type)
                    {
                        // gold
                        case "g":
                            value.copyGoldFromSavedValue = true;
                            break;
                    }
                }

                // This switch runs for every token in the else branch, copy keywords included.
                // int.TryParse writes 0 when the text is not a number, so "a=copyFromCondition"
                // ends with value.attack set to 0 and useAttack true, and "g=savedValue" sets
                // value.gold to 0. For "a3" attack becomes 3.
                switch (type)
                {
                    // gold
                    case "g":
                        // Gold and income set no use flag, unlike attack, culture, durability and
                        // damage below.
                        int.TryParse(valueText, out value.gold);
                        break;
                    // income
                    case "i":
                        int.TryParse(valueText, out value.income);
                        break;
                    // attack
                    case "a":
                        int.TryParse(valueText, out value.attack);
                        value.useAttack = true;
                        break;
                    // culture
                    case "c":
                        int.TryParse(valueText, out value.culture);
                        value.useCulture = true;
                        break;
                    // durability
                    case "d":
                        int.TryParse(valueText, out value.durability);
                        value.useDurability = true;
                        break;
                    // damage
                    case "x":
                        int.TryParse(valueText, out value.damage);
                        value.useDamage = true;
                        break;
                    // resource
                    default:
                        // Any other first letter keeps the whole token, letter included: "w5" is
                        // added to value.resources as "w5". A copy keyword whose letter has no
                        // case here lands in resources too.
                        value.resources.Add(parseValue);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Parses target or condition tokens of the form key or key=argument; the argument is the text
    /// after the first '=' and is empty when there is none. Unknown keys are skipped. Keys that
    /// carry a value, such as type, side and the counts, take the last occurrence, and flags are
    /// only ever set to true, except mostRecent and leastRecent, which clear each other so the
    /// later one wins.
    /// </summary>
    private static void InitAbilityTarget(ref AbilityTarget target, List<string> targetValues)
    {
        foreach (string targetValue in targetValues)
        {
            string[] targetSplit = targetValue.Split('=');
            string first = targetSplit[0];
            string second = targetSplit.Length > 1 ? targetSplit[1] : string.Empty;

            // Type
            if (first == "type")
            {
                // self
                if (second == "Self")
                {
                    target.type = AbilityTargetType.SELF;
                }
                // any
                else if (second == "Any")
                {
                    target.type = AbilityTargetType.ANY;
                }
                // attack
                else if (second == "Attack")
                {
                    target.type = AbilityTargetType.ATTACK;
                }
                // culture
                else if (second == "Culture")
                {
                    target.type = AbilityTargetType.CULTURE;
                }
                // durability
                else if (second == "Durability")
                {
                    target.type = AbilityTargetType.DURABILITY;  
                }
                // gold
                else if (second == "Gold")
                {
                    target.type = AbilityTargetType.GOLD;  
                }
                // order
                else if (second == "Order")
                {
                    target.type = AbilityTargetType.ORDER;  
                }
                // card of_type: attribute
                else if (second == "Winning")
                {
                    target.type = AbilityTargetType.WINNING;
                }
                else if (second == "Losing")
                {
                    target.type = AbilityTargetType.LOSING;
                }
                else if (second == "Richer")
                {
                    target.type = AbilityTargetType.RICHER;
                }
                // card of_type: type
                else
                {
                    // Any type name not matched above is taken as a card type: "type=Market" gives
                    // CARD_TYPE with cardType "Market". The comparisons are case-sensitive, so
                    // "type=self" also ends up here.
                    target.type = AbilityTargetType.CARD_TYPE;
                    target.cardType = second;
                }
            }
            // Min
            else if (first == "min")
            {
                target.minCount = GameEngine.Parse(second);
            }
            // Max
            else if (first == "max")
            {
                // condition
                if (second == "conditionCount")
                {
                    // Setting maxEachTrigger to -1 keeps the -2 fallback at the end of this method
                    // from replacing it, unless a later maxEachTrigger token overwrites it.
                    target.maxCountEqualsConditionCount = true;
                    target.maxEachTrigger = -1;
                }
                else
                {
                    target.maxCount = GameEngine.Parse(second);
                }
            }
            // Max each trigger
            else if (first == "maxEachTrigger")
            {
                target.maxEachTrigger = GameEngine.Parse(second);
            }
            // Min Value
            else if (first == "minValue")
            {
                target.minValue = GameEngine.Parse(second);
            }
            // Max Value
            else if (first == "maxValue")
            {
                target.maxValue = GameEngine.Parse(second);
            }
            // Highest
            else if (first == "highest")
            {
                target.highest = true;
            }
            // Lowest
            else if (first == "lowest")
            {
                target.lowest = true;
            }
            // Same as self
            else if (first == "sameAsSelf")
            {
                target.sameAsSelf = true;
            }
            // Offset
            else if (first == "offset")
            {
                target.offset = GameEngine.Parse(second);
            }
            // Enemies only
            else if (first == "enemy")
            {
                // enemy and bothSides both write side, so whichever comes later in the list wins.
                target.side = AbilityTargetSide.ENEMIES;
            }
            // Both players' cards
            else if (first == "bothSides")
            {
                target.side = AbilityTargetSide.BOTH;
            }
            // Include discarded cards
            else if (first == "includeDiscarded")
            {
                target.includeDiscarded = true;
            }
            else if (first == "onlyDiscarded")
            {
                target.onlyDiscarded = true;
            }
            // Damaged
            else if (first == "damaged")
            {
                target.damaged = true;
            }
            // Attacker
            else if (first == "attacker")
            {
                target.attacker = true;
            }
            // Cultured
            else if (first == "cultured")
            {
                target.cultured = true;
            }
            // Most recent
            else if (first == "mostRecent")
            {
                target.mostRecent = true;
                target.leastRecent = false;
            }
            else if (first == "leastRecent")
            {
                target.leastRecent = true;
                target.mostRecent = false;
            }
            // Absence
            else if (first == "absence")
            {
                target.absence = true;
            }
            else if (first == "enemyPlayer")
            {
                target.enemyPlayer = true;
            }
            else if (first == "fromTriggeringCard")
            {
                target.fromTriggeringCard = true;
            }
            else if (first == "fromDrafted")
            {
                target.fromDrafted = true;
            }
            else if (first == "excludeSelf")
            {
                target.excludeSelf = true;
            }
            else if (first == "whenBought")
            {
                target.whenBought = true;
            }
            else if (first == "abilityTrigger")
            {
                // Reuses the trigger-name parser, so the argument takes the same names as column
                // 19 and an unknown name gives NONE.
                target.abilityTrigger = ParseAbilityTrigger(second);
            }
            // cannot target shielded
            else if (first == "unshielded")
            {
                target.unshielded = true;
            }
            // isn't one of the condition cards. 
            else if (first == "excludeConditionCards")
            {
                target.excludeConditionCards = true;
            }
        }
        // A count still at -2 after parsing is filled in: maxCount takes minCount, then
        // maxEachTrigger takes the resolved maxCount. With only "min=2" and both at -2 beforehand,
        // both end as 2. The maxCount step must come first so maxEachTrigger copies the resolved
        // value rather than -2.
        if (target.maxCount == -2)
        {
            target.maxCount = target.minCount;
        }
        if (target.maxEachTrigger == -2)
        {
            target.maxEachTrigger = target.maxCount;
        }
    }

    /// <summary>
    /// Maps a trigger name to AbilityTrigger by exact, case-sensitive match; any other text, empty
    /// included, returns NONE. Fifteen names are recognised, so other enum members such as
    /// STAT_CHANGE cannot be chosen from data through this method.
    /// </summary>
    public static AbilityTrigger ParseAbilityTrigger(string data)
    {
        AbilityTrigger trigger = AbilityTrigger.NONE;

        switch (data)
        {
            // on Place
            case "Place":
                trigger = AbilityTrigger.PLACE;
                break;
            // on Each Place
            case "EachPlace":
                trigger = AbilityTrigger.EACH_PLACE;
                break;
            // pre-combat
            case "PreCombat":
                trigger = AbilityTrigger.PRE_COMBAT;
                break;
            // post-combat
            case "PostCombat":
                trigger = AbilityTrigger.POST_COMBAT;
                break;
            // always
            case "Always":
                trigger = AbilityTrigger.ALWAYS;                
                break;
            // end of turn
            case "EndOfTurn":
                trigger = AbilityTrigger.END_OF_TURN;                
                break;
            // on discard
            case "Discarded":
                // The data name "Discarded" selects the pre-resolution discard trigger, not a
                // member of the same name.
                trigger = AbilityTrigger.DISCARD_PRE_RESOLUTION;
                break;
            // on destroy (pre-resolution)
            case "PreDestroyed":
                trigger = AbilityTrigger.PRE_DESTROYED;
                break;
            // damaged
            case "Damaged":
                trigger = AbilityTrigger.DAMAGED;
                break;
            // pre-draft
            case "PreDraft":
                trigger = AbilityTrigger.PRE_DRAFT;
                break;
            // post-draft
            case "PostDraft":
                trigger = AbilityTrigger.POST_DRAFT;
                break;
            // select draft card
            case "SelectDraft":
                trigger = AbilityTrigger.SELECT_DRAFT_CARD;
                break;
            // move card
            case "PostMove":
                trigger = AbilityTrigger.POST_MOVE;
                break;
            // pre-sacrifice
            case "PreSacrifice":
                trigger = AbilityTrigger.PRE_SACRIFICE;
                break;
            // on conquer
            case "Conquer":
                trigger = AbilityTrigger.CONQUER;
                break;
        }

        return trigger;
    }

    /// <summary>
    /// Writes the parsed trigger straight into the ability's field through ref; an unknown name in
    /// column 19 sets it to NONE.
    /// </summary>
    private static void InitAbilityTrigger(ref AbilityTrigger trigger, string data)
    {
        trigger = ParseAbilityTrigger(data);
    }

    /// <summary>
    /// Parses sequence tokens of the form key or key=argument, setting one field per recognised key
    /// and skipping unknown ones. exclusive keeps its argument as exclusiveKey, which is empty when
    /// the token has no '='.
    /// </summary>
    private static void InitAbilitySequence (ref AbilitySequence sequence, List<string> sequenceValues)
    {
        foreach (string sequenceValue in sequenceValues)
        {
            string[] sequenceSplit = sequenceValue.Split ('=');
            string first = sequenceSplit [0];
            string second = sequenceSplit.Length > 1 ? sequenceSplit [1] : string.Empty;
            
            if (first == "repeat")
            {
                // CreateAbility reads repeat right after PostInit; zero or a negative count adds
                // no copies.
                sequence.repeat = GameEngine.Parse (second);
            }
            else if (first == "exclusive")
            {
                sequence.exclusive = true;
                sequence.exclusiveKey = second;
            }
            else if (first == "randomOrder")
            {
                sequence.randomOrder = true;
            }
            else if (first == "after")
            {
                sequence.after = GameEngine.Parse (second);
            }
            // only run when there is saved value
            else if (first == "hasSavedValue")
            {
                sequence.hasSavedValue = true;
            }
            else if (first == "randomChance")
            {
                sequence.randomChance = GameEngine.ParseDouble (second);
            }
            // can happen even when card is discarded
            else if (first == "evenWhenDiscarded")
            {
                sequence.evenWhenDiscarded = true;
            }
            // switch target/self before resolution
            else if (first == "switchTargetAndSelf")
            {
                // switchTargetAndSelf also turns on clearInvalidTargets, and no key here sets it
                // back to false.
                sequence.switchTargetAndSelf = true;
                sequence.clearInvalidTargets = true;
            }
            else if (first == "animateFromCondition")
            {
                sequence.animateFromCondition = true;
            }
            else if (first == "animateFromTarget")
            {
                sequence.animateFromTarget = true;
            }
            else if (first == "skipAnimation")
            {
                sequence.skipAnimation = true;
            }
            else if (first == "oncePerRound")
            {
                sequence.oncePerRound = true;
            }
            else if (first == "whenBought")
            {
                sequence.whenBought = true;
            }
            else if (first == "animateFromStat")
            {
                // Only the letters a, c, d and x are mapped, the same stat letters the value
                // tokens use; any other argument leaves animateFromStat unchanged.
                switch (second)
                {
                    // attack
                    case "a":
                        sequence.animateFromStat = StatType.ATTACK;
                        break;
                    // culture
                    case "c":
                        sequence.animateFromStat = StatType.CULTURE;
                        break;
                    // durability
                    case "d":
                        sequence.animateFromStat = StatType.DURABILITY;
                        break;
                    // damage
                    case "x":
                        sequence.animateFromStat = StatType.DAMAGE;
                        break;
                }
            }
            else if (first == "animateFromType")
            {
                sequence.animateFromType = true;
            }
            else if (first == "oncePerBuy")
            {
                sequence.oncePerBuy = true;
            }
            else if (first == "onceEver")
            {
                sequence.onceEver = true;
            }
            else if (first == "isToggle")
            {
                sequence.isToggle = true;
            }
            else if (first == "doNotTrackTargets")
            {
                sequence.doNotTrackTargets = true;
            }
            else if (first == "clearInvalidTargets")
            {
                sequence.clearInvalidTargets = true;
            }
            else if (first == "onlyDraftingTurns")
            {
                sequence.onlyDraftingTurns = true;
            }
            else if (first == "onlyNonDraftingTurns")
            {
                sequence.onlyNonDraftingTurns = true;
            }
            else if (first == "notWhenCityFull")
            {
                sequence.notWhenCityFull = true;
            }
            else if (first == "onlyWhenCityFull")
            {
                sequence.onlyWhenCityFull = true;
            }
            else if (first == "skipTargetUndoCheck")
            {
                sequence.skipTargetUndoCheck = true;
            }
            else if (first == "canTriggerFromDraft")
            {
                sequence.canTriggerFromDraft = true;
            }
            else if (first == "pauseBetween")
            {
                sequence.pauseBetween = true;
            }
            else if (first == "conditionIsTarget")
            {
                sequence.conditionIsTarget = true;
            }
            else if (first == "unblockable")
            {
                sequence.unblockable = true;
            }
        }
    }
}
