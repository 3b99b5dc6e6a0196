using UnityEngine;

/// <summary>
/// The face of one card prefab: an UNO card (value, colour, type) or a playing card of the trick game
/// (suit, value).
/// </summary>
public class Card : MonoBehaviour
{
    public const int CONSIDER_COLOR = 1;
    public const int NOT_CONSIDER_COLOR = 0;

    public enum UnoCardValue { ZERO, ONE, TWO, THREE, FOUR, FIVE, SIX, SEVEN, EIGHT, NINE, SKIP, REVERSE, DRAW_TWO, WILD_CARD, DRAW_FOUR }
    public enum UnoCardColor { RED, YELLOW, GREEN, BLUE, BLACK }
    public enum CardColor { RED, YELLOW, GREEN, BLUE }
    public enum Type { NUMBER_CARD, ACTION_CARD }
    public enum Suit { SPADE, CLUB, DIAMOND, HEART }

    public UnoCardValue cardValue;
    public UnoCardColor cardColor;
    public Type type;
    public Suit suit;
    public int value;
}
