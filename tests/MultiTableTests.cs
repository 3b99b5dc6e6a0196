/*
 * Runs several tables as separate processes against one RelayServer, driving each with text
 * commands through Send and reading its state back as lines through Show. Static helpers cut those
 * lines down to what must match across tables, such as sorted seats without the local marker, or
 * pick out one labelled line. Waiting is done by sending "wait N" commands to every table; Dispose
 * ends each process a test started and then stops the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>Several tables, each its own process of the start, against one Photon server stand-in.</summary>
public class MultiTableTests : IDisposable
{
    /// <summary>
    /// Port 0 is passed, and each table process is given the port read back from server.Port.
    /// </summary>
    readonly RelayServer server = new RelayServer(0);
    /// <summary>
    /// Every started process is kept here so Dispose can end it even when a test fails partway.
    /// </summary>
    readonly List<TableProcess> tables = new List<TableProcess>();

    TableProcess Table(string name, params string[] args)
    {
        TableProcess table = new TableProcess(server.Port, name, args);
        tables.Add(table);
        return table;
    }

    static void WaitAll(string command, params TableProcess[] tables)
    {
        foreach (TableProcess table in tables) table.Send(command);
    }

    static void WaitForDeal(params TableProcess[] tables)
    {
        // Checks that every table shows a non-empty discard line and otherwise sends "wait 2" to
        // all, for at most 30 rounds; it returns quietly on timeout and leaves the later
        // assertions to fail.
        for (int i = 0; i < 30 && !tables.All(t => TableProcess.Line(t.Show(), "discard").Length > 0); i++) WaitAll("wait 2", tables);
    }

    /// <summary>
    /// Keeps the seat lines, drops the " (you)" marker each table puts on its own seat and sorts
    /// them, so two tables' views compare equal, e.g. "seat: Ann [1] 7 cards (you)" becomes "seat:
    /// Ann [1] 7 cards".
    /// </summary>
    static List<string> Seats(List<string> show) => show.Where(l => l.StartsWith("seat")).Select(l => l.Replace(" (you)", "")).OrderBy(l => l).ToList();

    /// <summary>
    /// Cuts each seat after its first ']', e.g. "seat: Ann [1] 7 cards" to "seat: Ann [1]", so card
    /// counts read at different moments do not matter.
    /// </summary>
    static List<string> Seated(List<string> show) => Seats(show).Select(seat => seat.Substring(0, seat.IndexOf(']') + 1)).ToList();

    /// <summary>
    /// Seats without the turn marker plus the discard line, joined into one string that must be
    /// identical on every table.
    /// </summary>
    static string Game(List<string> show) => string.Join("\n", Seats(show).Select(s => s.Replace(" <- turn", "")).Append(TableProcess.Line(show, "discard")));

    /// <summary>
    /// After one second the creator must show shareRoomIdPanel open; the code is whatever follows
    /// "matchcode: " on its line.
    /// </summary>
    string FriendRoomCode(TableProcess creator)
    {
        creator.Send("wait 1");
        List<string> show = creator.Show();
        Assert.Contains("shareRoomIdPanel", TableProcess.Line(show, "open"));
        return TableProcess.Line(show, "matchcode: ").Substring("matchcode: ".Length);
    }

    [Fact]
    public void FriendsJoiningByTheCodeFillTheRoomAndAllSeeOneGame()
    {
        TableProcess ann = Table("Ann", "--mode", "create");
        string code = FriendRoomCode(ann);
        // Four digits with no leading zero.
        Assert.Matches("^[1-9][0-9]{3}$", code);
        TableProcess[] friends = { Table("Bob", "--mode", "join", "--room", code), Table("Cy", "--mode", "join", "--room", code), Table("Di", "--mode", "join", "--room", code) };
        WaitAll("wait 4", friends.Prepend(ann).ToArray());
        WaitForDeal(friends.Prepend(ann).ToArray());

        List<string>[] shows = friends.Prepend(ann).Select(t => t.Show()).ToArray();
        Assert.Equal(4, Seats(shows[0]).Count);
        // Each seat line carries a name, one digit in brackets and a seven-card hand.
        Assert.All(Seats(shows[0]), seat => Assert.Matches(@"^seat: (Ann|Bob|Cy|Di) \[\d\] 7 cards", seat));
        Assert.All(shows, show => Assert.Equal(Game(shows[0]), Game(show)));
    }

    [Fact]
    public void ACodeWithNoRoomOpensTheJoinFailedPanel()
    {
        // No room was created on this server, so the code "1234" matches nothing.
        TableProcess bob = Table("Bob", "--mode", "join", "--room", "1234");
        bob.Send("wait 2");
        Assert.Contains("roomJoinFailedPanel", TableProcess.Line(bob.Show(), "open"));
    }

    [Fact]
    public void TwoQuickPlayersMeetAndBotsFillTheOtherSeats()
    {
        (TableProcess ann, TableProcess bob) = TwoQuickPlayersDealt();
        List<string> annShow = ann.Show(), bobShow = bob.Show();
        Assert.Equal(Seated(annShow), Seated(bobShow));
        // Two seats carry [1] or [2] and the other two [50] or [60], which the test's name ties to
        // the bots.
        Assert.Equal(2, Seats(annShow).Count(s => s.Contains("[1]") || s.Contains("[2]")));
        Assert.Equal(2, Seats(annShow).Count(s => s.Contains("[50]") || s.Contains("[60]")));
    }

    (TableProcess, TableProcess) TwoQuickPlayersDealt()
    {
        // Ann gets a one-second head start before Bob's process starts, and the two fixed seeds
        // keep each process's draws repeatable.
        TableProcess ann = Table("Ann", "--mode", "quick", "--seed", "1");
        ann.Send("wait 1");
        ann.Show();
        TableProcess bob = Table("Bob", "--mode", "quick", "--seed", "2");
        WaitAll("wait 15", ann, bob);
        WaitForDeal(ann, bob);
        return (ann, bob);
    }

    [Fact]
    public void TypedChatShowsInTheSendersBubbleOnEveryTable()
    {
        (TableProcess ann, TableProcess bob) = TwoQuickPlayersDealt();
        bob.Send("chat hello all");
        bob.Send("press OnSendMessageClicked");
        WaitAll("wait 1", ann, bob);

        // The sender sees the text in its own bottom bubble, any other table in a "chat" line
        // followed by a digit.
        Assert.Equal("chatMessageBottom: hello all", TableProcess.Line(bob.Show(), "chatMessageBottom"));
        Assert.Contains(ann.Show(), line => System.Text.RegularExpressions.Regex.IsMatch(line, @"^chat\d: hello all$"));
    }

    [Fact]
    public void APlayerWhoQuitsBeforeTheDealFreesTheSeatAndDoesNotLookForAnotherRoom()
    {
        TableProcess ann = Table("Ann", "--mode", "create");
        string code = FriendRoomCode(ann);
        TableProcess bob = Table("Bob", "--mode", "join", "--room", code);
        WaitAll("wait 3", ann, bob);
        // Before the deal a seat line is just the name, so the exact line "seat: Bob" is matched.
        Assert.Contains("seat: Bob", ann.Show());
        bob.Send("press LeaveRoom");
        WaitAll("wait 2", ann, bob);

        List<string> annShow = ann.Show();
        Assert.Equal(new[] { "seat: Ann" }, Seats(annShow));
        Assert.Equal("searchingMessage: Searching For Players...", TableProcess.Line(annShow, "searchingMessage"));
        // The leaver's first line must end in "no room": it went back without joining another
        // room.
        Assert.EndsWith("no room", bob.Show()[0]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void APlayerWhoQuitsAfterTheDealIsReplacedByABotAndTheGameGoesOn(bool masterQuits)
    {
        (TableProcess ann, TableProcess bob) = TwoQuickPlayersDealt();
        (TableProcess leaving, TableProcess staying, string name, string bot) = masterQuits ? (ann, bob, "Ann", "[30]") : (bob, ann, "Bob", "[40]");
        // The number after "pile" in the discard line is the pile size.
        int before = int.Parse(System.Text.RegularExpressions.Regex.Match(TableProcess.Line(staying.Show(), "discard"), @"pile (\d+)").Groups[1].Value);
        leaving.Send("press LeaveRoom");
        staying.Send("wait 70");

        List<string> show = staying.Show();
        // The leaver's seat must now carry a bot tag, [30] when Ann leaves and [40] when Bob does.
        Assert.Contains(Seats(show), seat => seat.StartsWith("seat: " + name + " " + bot));
        int after = int.Parse(System.Text.RegularExpressions.Regex.Match(TableProcess.Line(show, "discard"), @"pile (\d+)").Groups[1].Value);
        // A larger pile after the 70-second wait shows play went on without the leaver.
        Assert.True(after > before, show[0] + ": the discard pile went from " + before + " to " + after);
    }

    [Theory]
    [InlineData("press KeepWildCard")]
    [InlineData("press MoveWildCard\npress OnGreenColorSelected")]
    public void AWildDrawnByAPlayerWhoIsNotTheMasterIsAnsweredOnEveryTable(string answer)
    {
        (TableProcess ann, TableProcess bob) = TwoQuickPlayersDealt();
        List<string> bobShow = bob.Show();
        // Up to 120 rounds: any table showing the wild prompt keeps its card and any table whose
        // own seat has the turn draws from the deck, until Bob's table shows the prompt.
        for (int i = 0; i < 120 && !Open(bobShow).Contains("wildCardConfirmPanel"); i++)
        {
            // Ann's view is read fresh each round, while Bob's comes from the end of the previous
            // round.
            foreach ((TableProcess table, List<string> show) in new[] { (ann, ann.Show()), (bob, bobShow) })
            {
                if (Open(show).Contains("wildCardConfirmPanel")) table.Send("press KeepWildCard");
                else if (show.Any(line => line.Contains("(you)") && line.EndsWith("<- turn"))) table.Send("deck");
            }
            WaitAll("wait 1", ann, bob);
            bobShow = bob.Show();
        }
        Assert.Contains("wildCardConfirmPanel", Open(bobShow));
        // Ann's table must agree that the turn is still Bob's while he decides.
        Assert.Contains(Seats(ann.Show()), seat => seat.StartsWith("seat: Bob ") && seat.EndsWith("<- turn"));

        bob.Send(answer);
        WaitAll("wait 1", ann, bob);
        List<string> annShow = ann.Show();
        bobShow = bob.Show();
        // After Bob's answer both tables must show the same seats and discard line.
        Assert.Equal(Seats(annShow).Append(TableProcess.Line(annShow, "discard")), Seats(bobShow).Append(TableProcess.Line(bobShow, "discard")));
        Assert.Contains(Seats(annShow), seat => !seat.StartsWith("seat: Bob ") && seat.EndsWith("<- turn"));
    }

    static string Open(List<string> show) => TableProcess.Line(show, "open: ");

    /// <summary>
    /// Splits "trick hand: " into card texts; the part before each colon is what "tap" is given.
    /// </summary>
    static string[] TrickHand(List<string> show) =>
        TableProcess.Line(show, "trick hand: ").Replace("trick hand: ", "").Split(", ", StringSplitOptions.RemoveEmptyEntries);

    [Fact]
    public void TwoFriendsPlayTheTrickGameFromTheStartButtonToItsEnd()
    {
        TableProcess ann = Table("Ann", "--mode", "create", "--speed", "4");
        string code = FriendRoomCode(ann);
        TableProcess bob = Table("Bob", "--mode", "join", "--room", code, "--speed", "4");
        // The start button must open only on the room's creator.
        WaitAll("wait 17", ann, bob);
        Assert.Contains("startGameButton", Open(ann.Show()));
        Assert.DoesNotContain("startGameButton", Open(bob.Show()));

        ann.Send("press startGame");
        WaitAll("wait 4", ann, bob);
        TableProcess[] tables = { ann, bob };
        List<string>[] shows = tables.Select(t => t.Show()).ToArray();
        // The two dealt hands share no card.
        Assert.Empty(TrickHand(shows[0]).Intersect(TrickHand(shows[1])));
        // The leader is the first table holding a card whose text starts with "0:".
        int leader = Array.FindIndex(shows, show => TrickHand(show).Any(card => card.StartsWith("0:")));
        Assert.Contains("pushCardButton", Open(shows[leader]));
        tables[leader].Send("press PushCard");
        Assert.Contains("Choose a card", TableProcess.Line(tables[leader].Show(), "dealMessage"));

        // Up to 200 rounds until any table shows gameOverView or drawView; each round every table
        // with the push button open plays one card.
        for (int round = 0; round < 200 && !shows.Any(show => Open(show).Contains("gameOverView") || Open(show).Contains("drawView")); round++)
        {
            for (int i = 0; i < tables.Length; i++)
            {
                if (!Open(shows[i]).Contains("pushCardButton")) continue;
                // The led card's first word, or an empty string when the trick is empty, which the
                // check below skips.
                string led = TableProcess.Line(shows[i], "trick: ").Replace("trick: ", "").Split(' ')[0];
                string[] hand = TrickHand(shows[i]);
                // Follows the led word when the hand has a card containing it, otherwise plays the
                // first card.
                string card = hand.FirstOrDefault(c => led.Length > 0 && c.Contains(":" + led + " ")) ?? hand[0];
                tables[i].Send("tap " + card.Split(':')[0]);
                tables[i].Send("press PushCard");
            }
            WaitAll("wait 2", tables);
            shows = tables.Select(t => t.Show()).ToArray();
        }

        Assert.All(shows, show => Assert.Matches("gameOverView|drawView", Open(show)));
        // The game ends either drawn or with exactly one seat at rank 1.
        Assert.True(Open(shows[0]).Contains("drawView") || Seats(shows[0]).Count(seat => seat.EndsWith("rank 1")) == 1, string.Join("\n", shows[0]));
    }

    public void Dispose()
    {
        // Processes are ended before the server stops.
        foreach (TableProcess table in tables) table.Dispose();
        server.Stop();
    }
}
