using System.Linq;
using Xunit;

/// <summary>The local player's own moves, given through Input and the scene's buttons.</summary>
public class PlayerMoveTests : TableFixture
{
    int Cards(int playerId) => table.unoPlayersCard[playerId].Count;

    Card Top => Private<UnityEngine.GameObject>("currentUnoCard").GetComponent<Card>();

    [Fact]
    public void DraggingAPlayableCardPlaysItAndAnUnplayableOneOnlySwitchesTheLayout()
    {
        Start(seed: 3);
        PlayUntil(() => MyTurn && Card(true, c => !IsWild(c)) >= 0 && Card(false) >= 0);
        int blocked = Card(false), playable = Card(true, c => !IsWild(c));
        bool circular = Private<bool>("isCircular");

        Table.Run("play " + blocked);
        Assert.Contains(blocked, table.instantiatedUnoCards.Keys);
        Assert.NotEqual(circular, Private<bool>("isCircular"));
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
        Start(seed: 3);
        RunUntil(() => table.unoDiscardPile.Count > 0 && Turn != Me);
        int hand = Cards(Me);
        Table.Run("deck");
        Assert.Equal(hand, Cards(Me));

        PlayUntil(() => MyTurn && Card(true) < 0);
        int drawn = table.unoCards[0];
        Card face = table.unoCardsViews[drawn].GetComponent<Card>();
        bool matches = !IsWild(face) && (face.cardColor == Top.cardColor || face.cardValue == Top.cardValue);
        hand = Cards(Me);
        Table.Run("deck");
        RunUntil(() => Turn != Me || table.wildCardConfirmPanel.activeSelf);
        Assert.Equal(matches ? hand : hand + 1, Cards(Me));
        Assert.Equal(matches, table.unoDiscardPile.Last() == drawn);
    }
}
