/*
 * Serializable named list of card ID strings. The constructor ensures cards is not null on a newly
 * created deck.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Deck
{
    public List<string> cards;
    public string name;

    public Deck()
    {
        cards = new List<string>();
    }
}
