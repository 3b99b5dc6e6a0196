/*
 * Drives the local player's turns through Table.Run commands, simulated mouse input and button
 * presses, then checks hand sizes, the discard pile, whose turn it is and private table fields
 * read through Private. Each test starts from a seed, advances with PlayUntil or RunUntil until
 * the wanted situation arises, acts once, then advances time before asserting.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The local player's own moves, given through Input and the scene's buttons.</summary>
public class PlayerMoveTests : TableFixture
{
    /// <summary>
    /// Size of the hand list kept for that player id.
    /// </summary>
    int Cards(int playerId) => table.unoPlayersCard[playerId].Count;

    /// <summary>
    /// The card on top of the discard pile, read from the table's private current-card object.
    /// </summary>
    Card Top => Private<UnityEngine.GameObject>("currentUnoCard").GetComponent<Card>();

    [Fact]
    public void DraggingAPlayableCardPlaysItAndAnUnplayableOneOnlySwitchesTheLayout()
    {
        Start(seed: 3);
        // Waits for a turn holding both a playable non-wild card and a blocked one; HandCard's
        // results are compared with 0, a negative one meaning no such card.
        PlayUntil(() => MyTurn && HandCard(true, c => !IsWild(c)) >= 0 && HandCard(false) >= 0);
        int blocked = HandCard(false), playable = HandCard(true, c => !IsWild(c));
        bool circular = Private<bool>("isCircular");

        // Playing a blocked card keeps it in hand as a view, flips the isCircular layout and
        // leaves the turn with the player.
        Table.Run("play " + blocked);
        Assert.Contains(blocked, table.instantiatedUnoCards.Keys);
        Assert.NotEqual(circular, Private<bool>("isCircular"));
        Assert.Equal(Me, Turn);

        Table.Run("tap " + playable);
        // The drag starts on a point with no collider, checked just below.
        Vector3 empty = new Vector3(2.5f, -1.5f, 0f);
        Assert.Null(Physics2D.OverlapPoint(empty));
        // Eleven steps 0.15 apart move the pointer 1.5 units up before release, yet the tapped
        // card must stay in hand and the turn unchanged.
        for (int i = 0; i <= 10; i++)
        {
            Input.SetMouse(true, empty + new Vector3(0f, i * 0.15f, 0f));
            Engine.Step();
        }
        Input.SetMouse(false, empty);
        Engine.Step();
        Assert.Contains(playable, table.instantiatedUnoCards.Keys);
        Assert.Equal(Me, Turn);

        Table.Run("play " + playable);
        RunUntil(() => Turn != Me);
        Assert.Equal(playable, table.unoDiscardPile.Last());
        Assert.DoesNotContain(playable, table.unoPlayersCard[Me]);
        Assert.DoesNotContain(playable, table.instantiatedUnoCards.Keys);
    }

    [Fact]
    public void TheDeckDrawsOnlyOnYourTurnAndPlaysAMatchingCardAtOnce()
    {
        Start(seed: 6);
        // Waits until the first card is down and another player has the turn, so the deck press
        // below must not draw.
        RunUntil(() => table.unoDiscardPile.Count > 0 && Turn != Me);
        int hand = Cards(Me);
        Table.Run("deck");
        Assert.Equal(hand, Cards(Me));

        PlayUntil(() => MyTurn && HandCard(true) < 0);
        // The next card the deck gives is taken from the front of unoCards.
        int drawn = table.unoCards[0];
        Card face = table.unoCardsViews[drawn].GetComponent<Card>();
        // A drawn non-wild card matching the top's colour or value should be played at once.
        bool matches = !IsWild(face) && (face.cardColor == Top.cardColor || face.cardValue == Top.cardValue);
        hand = Cards(Me);
        Table.Run("deck");
        // A drawn wild opens the confirm panel instead of ending the turn, so either stops the
        // wait.
        RunUntil(() => Turn != Me || table.wildCardConfirmPanel.activeSelf);
        // A matching card goes straight to the pile and leaves the hand size unchanged; otherwise
        // the hand grows by one.
        Assert.Equal(matches ? hand : hand + 1, Cards(Me));
        Assert.Equal(matches, table.unoDiscardPile.Last() == drawn);
    }

    [Fact]
    public void APlayedWildTakesThePickedColourForTheNextPlayer()
    {
        Start(seed: 8);
        PlayUntil(() => MyTurn && HandCard(true, IsWild) >= 0);
        int wild = HandCard(true, IsWild);
        Table.Run("play " + wild);
        Assert.True(table.colorPickerPanel.activeSelf);

        Table.Run("press OnBlueColorSelected");
        RunUntil(() => Turn != Me);
        Engine.RunFor(1f);
        Assert.Equal(wild, table.unoDiscardPile.Last());
        Assert.Equal(Card.UnoCardColor.BLUE, Top.cardColor);
        Assert.Equal((int)Card.UnoCardColor.BLUE, Private<int[]>("highlights")[1]);
    }

    [Theory]
    [InlineData(2, "MoveWildCard")]
    [InlineData(10, "KeepWildCard")]
    [InlineData(10, null)]
    public void ADrawnWildIsPlayedOrKeptOrKeptWhenTheTurnTimesOut(int seed, string button)
    {
        Start(seed: seed);
        PlayUntil(() => table.wildCardConfirmPanel.activeSelf);
        // The last wild in hand is taken as the drawn one.
        int wild = table.unoPlayersCard[Me].Last(id => IsWild(table.unoCardsViews[id].GetComponent<Card>()));
        if (button != null) Table.Run("press " + button);
        if (button == "MoveWildCard") Table.Run("press OnGreenColorSelected");
        // The 61-second limit leaves room for the turn to time out when no button is pressed.
        RunUntil(() => Turn != Me, 61f);
        Engine.RunFor(1f);

        // Only MoveWildCard takes the wild out of the hand and its view off the table.
        Assert.Equal(button != "MoveWildCard", table.instantiatedUnoCards.ContainsKey(wild));
        Assert.Equal(button != "MoveWildCard", table.unoPlayersCard[Me].Contains(wild));
        if (button == "MoveWildCard") Assert.Equal(Card.UnoCardColor.GREEN, Top.cardColor);
    }

    [Theory]
    [InlineData(8, "ChallengeYesClicked")]
    [InlineData(21, "ChallengeNoClicked")]
    public void ADrawFourPlayedOnYouCanBeChallenged(int seed, string answer)
    {
        Start(seed: seed);
        PlayUntil(() => table.challengePanel.activeSelf);
        int sender = Private<int>("draw4SentPlayerId");
        // The private flag holds 1 when the sender had a card of the needed colour.
        bool senderHeldTheColour = Private<int>("hasSameColorCards") == 1;
        int mine = Cards(Me), theirs = Cards(sender);

        Table.Run("press " + answer);
        Engine.RunFor(2f);

        // Declining takes 4; a justified challenge gives the sender 4; a failed one costs the
        // challenger 4 plus 2, so 6.
        if (answer == "ChallengeNoClicked") Assert.Equal((mine + 4, theirs), (Cards(Me), Cards(sender)));
        else if (senderHeldTheColour) Assert.Equal((mine, theirs + 4), (Cards(Me), Cards(sender)));
        else Assert.Equal((mine + 6, theirs), (Cards(Me), Cards(sender)));
        Assert.Empty(Engine.exceptions);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UnoSaidAtTwoCardsSparesTheFineThatAnUndeclaredLastCardGets(bool sayUno)
    {
        Start(seed: 7);
        PlayUntil(() => MyTurn && Cards(Me) == 2 && HandCard(true, c => !IsWild(c)) >= 0);
        Assert.True(table.unoButton.activeSelf);
        if (sayUno) Table.Run("press SayUNOClicked");
        Table.Run("play " + HandCard(true, c => !IsWild(c)));
        Engine.RunFor(3f);

        // Saying UNO leaves the one remaining card; without it the last card draws a fine of 2,
        // giving 3.
        Assert.Equal(sayUno ? 1 : 3, Cards(Me));
        if (sayUno) Assert.Equal("UNO", table.chatMessageBottom.GetComponentInChildren<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void ATurnLeftAloneIsSkippedAndAnOpenColourPickerGetsAColour()
    {
        Start(seed: 8);
        PlayUntil(() => MyTurn && HandCard(true, IsWild) >= 0);
        Table.Run("play " + HandCard(true, IsWild));
        Assert.True(table.colorPickerPanel.activeSelf);
        // The colour picker is left open until the turn ends, and the top card's colour must then
        // be something other than BLACK.
        RunUntil(() => Turn != Me, 61f);
        Engine.RunFor(1f);
        Assert.NotEqual(Card.UnoCardColor.BLACK, Top.cardColor);

        // The next turn is also left alone, and its timeout must show the skip message.
        RunUntil(() => MyTurn);
        RunUntil(() => Turn != Me, 61f);
        Assert.Equal("TIME OUT! SKIPPED", table.unoTextMessage.text);
        Assert.Empty(Engine.exceptions);
    }

    [Theory]
    [InlineData(Card.UnoCardValue.SKIP)]
    [InlineData(Card.UnoCardValue.REVERSE)]
    [InlineData(Card.UnoCardValue.DRAW_TWO)]
    public void TheNextPlayerFollowsThePlayedCardsRule(Card.UnoCardValue value)
    {
        Start(seed: 8);
        PlayUntil(() => MyTurn && HandCard(true, c => c.cardValue == value) >= 0);
        // step is +1 when isDirectionLeft is set, -1 otherwise.
        int me = table.unoGamePlayerIndex, step = Private<bool>("isDirectionLeft") ? 1 : -1;
        // Adding 4 keeps the index non-negative: seat 0 with step -1 gives (0 - 1 + 4) % 4 = 3.
        int next = table.unoPlayers[(me + step + 4) % 4], cards = Cards(next);

        Table.Run("play " + HandCard(true, c => c.cardValue == value));
        RunUntil(() => Turn != Me);
        Engine.RunFor(0.3f);

        // Reverse hands the turn back the other way; skip and draw-two pass over the next seat,
        // e.g. me 1, step 1 gives 0 for reverse and 3 for the others.
        int expected = value == Card.UnoCardValue.REVERSE ? me - step : me + 2 * step;
        Assert.Equal(table.unoPlayers[(expected + 4) % 4], Turn);
        // Only draw-two adds 2 cards to the next player's hand.
        Assert.Equal(value == Card.UnoCardValue.DRAW_TWO ? cards + 2 : cards, Cards(next));
    }
}
