using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One table in this process as the start builds it, against its own Photon server stand-in, with
/// its own player prefs.
/// </summary>
public abstract class TableFixture : IDisposable
{
    protected readonly RelayServer server = new RelayServer(0);
    protected PhotonManager table;

    protected PhotonManager Start(string mode = "quick", int seed = 3, int bet = 100, string room = null)
    {
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "localhost:" + server.Port);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "uno-prefs-" + Guid.NewGuid() + ".json"));
        PlayerPrefs.Reload();
        Debug.unityLogger.logEnabled = false;
        UnityEngine.Random.InitState(seed);
        table = Table.Build(mode, room, bet, "You");
        Engine.Step();
        return table;
    }

    protected T Private<T>(string name) =>
        (T)typeof(PhotonManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(table);

    protected int Me => PhotonNetwork.player.ID;

    /// <summary>Runs the engine until the condition holds, at most the given simulated seconds.</summary>
    protected void RunUntil(Func<bool> condition, float seconds = 600f)
    {
        for (float end = Time.time + seconds; !condition(); Engine.Step())
            Assert.True(Time.time < end, "timed out at " + Time.time + "\n" + Table.Show());
    }

    protected int Turn => table.unoPlayers[table.unoGamePlayerIndex];

    protected bool MyTurn => Private<bool>("isUnoPlayerTurn") && Turn == Me && table.cardHighlights.activeSelf;

    /// <summary>The id of a card in my hand that is (or is not) raised as playable and matches; -1 when none.</summary>
    protected int HandCard(bool playable, Func<Card, bool> match = null) => table.instantiatedUnoCards
        .Where(c => table.playableUnoCards.Contains(c.Value) == playable && (match == null || match(c.Value.GetComponent<Card>())))
        .Select(c => c.Key).DefaultIfEmpty(-1).First();

    protected static bool IsWild(Card card) => card.cardValue >= global::Card.UnoCardValue.WILD_CARD;

    /// <summary>
    /// Plays my turns as a player would (UNO when it is offered, a playable plain card, else a wild
    /// for red, else the deck, keeping a drawn wild)
    /// until the condition holds; it is looked at every frame.
    /// </summary>
    protected void PlayUntil(Func<bool> condition, float seconds = 1200f)
    {
        for (float end = Time.time + seconds; ;)
        {
            RunUntil(() => condition() || MyTurn || table.unoGameOverPanel.activeSelf, end - Time.time);
            if (condition()) return;
            Assert.False(table.unoGameOverPanel.activeSelf, "game over before the situation came");
            Engine.RunFor(1f);
            if (condition()) return;
            if (table.unoButton.activeSelf) Table.Run("press SayUNOClicked");
            int card = HandCard(true, c => !IsWild(c)), wild = HandCard(true, IsWild);
            Table.Run(card >= 0 ? "play " + card : wild >= 0 ? "play " + wild : "deck");
            if (table.colorPickerPanel.activeSelf) Table.Run("press OnRedColorSelected");
            Engine.RunFor(1f);
            if (condition()) return;
            if (table.wildCardConfirmPanel.activeSelf) Table.Run("press KeepWildCard");
            RunUntil(() => !MyTurn, 120f);
        }
    }

    public void Dispose()
    {
        server.Stop();
        Engine.Step();
        Engine.Step();
        Engine.Reset();
        File.Delete(Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS"));
    }
}
