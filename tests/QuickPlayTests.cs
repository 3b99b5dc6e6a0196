/*
 * Runs a seeded quick-play table with a bet of 100 until its game-over panel shows. After each
 * event with code 30, it checks that the hands, draw pile and discard pile still hold all 108
 * cards. It then works out the finishing order from where each seat's view ended up and checks the
 * coin balance against that order. A second test checks that a seeded shuffle leaves few cards in
 * place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class QuickPlayTests : TableFixture
{
    [Fact]
    public void QuickPlayWithBotsRunsToGameOverWithPlacingsAndCoins()
    {
        Start(seed: 3, bet: 100);
        int turns = 0;
        PhotonNetwork.OnEventCall += (code, content, sender) =>
        {
            if (code != 30) return;
            turns++;
            int cards = table.unoPlayersCard.Values.Sum(hand => hand.Count) + table.unoCards.Count + table.unoDiscardPile.Count;
            Assert.Equal(108, cards);
        };

        RunUntil(() => table.unoGameOverPanel.activeSelf, 3600f);

        Assert.True(turns > 20);
        Assert.Equal(new[] { Me, 40, 50, 60 }, table.unoPlayersCard.Keys.OrderBy(id => id));
        RectTransform[] places = { table.firstPlayerPosition, table.secondPlayerPosition, table.thirdPlayerPosition, table.fourthPlayerPosition };
        Dictionary<int, GamePlayerInfo> seats = Private<Dictionary<int, GamePlayerInfo>>("gamePlayerInfos");
        // Maps each seat id to the index of the place whose printed position equals the printed
        // position of the seat's view, or -1 when none does.
        Dictionary<int, int> place = seats.Keys.ToDictionary(id => id, id => System.Array.FindIndex(places, p => p.position.ToString() == seats[id].view.transform.position.ToString()));
        // Every seat must be on its own place, 0 through 3.
        Assert.Equal(new[] { 0, 1, 2, 3 }, place.Values.OrderBy(p => p));
        int[] placing = place.Keys.OrderBy(id => place[id]).ToArray();
        Assert.Empty(table.unoPlayersCard[placing[0]]);
        Assert.True(table.gameOverPanel.activeSelf);
        int myPlace = System.Array.IndexOf(placing, Me);
        int[] rewards = { 200, 100, 50, 0 };
        // For example, finishing third gives 10000 - 100 + 50 = 9950.
        Assert.Equal(10000 - 100 + rewards[myPlace], PlayerPrefs.GetInt("coins", 10000));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AShuffledDeckKeepsHardlyAnyCardInItsPlace()
    {
        Start(seed: 3);
        List<int> deck = Enumerable.Range(0, 108).ToList();
        table.shuffleUnoCards(deck);
        // On failure, the message lists the whole shuffled deck.
        Assert.True(deck.Where((card, i) => card == i).Count() < 8, string.Join(", ", deck));
    }
}
