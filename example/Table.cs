// The host example: it does what the engine and the menu scene would do for the table. It sets
// LevelManager from its arguments, builds the scene (blank placeholders for the inspector's
// references, card prefabs from src/Data), runs the engine loop, and reads commands, one a line:
//   wait SECONDS | play CARD_ID | deck | tap CARD_ID | press HANDLER | chat TEXT | show
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every helper reads and writes the static table field. Build assigns it before LoadCards runs,
/// because LoadCards stores the card arrays in it. Run, Show, Private, TrickCard and Face all
/// assume Build has already run.
/// </summary>
public static class Table
{
    /// <summary>
    /// Private uses these binding flags to reach PhotonManager's private fields as well as its
    /// public ones.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Build creates the GameObject fields named here active and every other GameObject field
    /// hidden. Show leaves them out of its "open" list because they stay active.
    /// </summary>
    static readonly string[] Shown = { "unoCardContainer", "discardContainer", "deckPosition", "spadeContainer", "heartContainer",
        "diamondContainer", "clubesContainer", "moveContainer", "searchingPanel", "quitMenu", "avatarLeft", "avatarRight" };
    public static PhotonManager table;

    public static void Main(string[] args)
    {
        Dictionary<string, string> options = new Dictionary<string, string>();
        // Arguments are read in pairs, with leading dashes stripped from the key. For example,
        // "--seed 7 --mode" gives only seed=7, because the unpaired last word fails the i + 1 <
        // Length test. A key given twice keeps its last value.
        for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
        string Option(string key, string fallback) => options.TryGetValue(key, out string v) ? v : fallback;
        UnityEngine.Random.InitState(int.Parse(Option("seed", "1")));
        Engine.speed = float.Parse(Option("speed", "0"));
        // Logging is off unless the value is exactly "on".
        Debug.unityLogger.logEnabled = Option("log", "off") == "on";
        Build(Option("mode", "quick"), Option("room", null), int.Parse(Option("bet", "100")), Option("name", "You"));
        Engine.Step();
        string line;
        // Commands are read until input ends. Empty results, such as those from wait, play, deck
        // and tap, print nothing.
        while ((line = Console.ReadLine()) != null)
        {
            string output = Run(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
        // After the last command, the final table state is printed and the engine's recorded
        // exceptions go to standard error. The process then exits with code 0 in every case.
        Console.WriteLine(Show());
        foreach (Exception e in Engine.exceptions) Console.Error.WriteLine("exception: " + e.Message);
        Environment.Exit(0);
    }

    /// <summary>Sets LevelManager as the menu would and builds the table's scene.</summary>
    public static PhotonManager Build(string mode, string room, int bet, string playerName)
    {
        LevelManager level = LevelManager.getInstance();
        // "create" and "join" choose those modes. Any other value, including the default "quick",
        // gives QUICK_PLAY.
        level.gameMode = mode == "create" ? LevelManager.GameMode.CREATE_ROOM : mode == "join" ? LevelManager.GameMode.JOIN_ROOM : LevelManager.GameMode.QUICK_PLAY;
        // The room name is null when --room is not given.
        level.roomName = room;
        level.gameBet = bet;
        PlayerPrefs.SetString("name", playerName);

        GameObject root = new GameObject("PhotonManager");
        root.AddComponent<AudioSource>();
        table = root.AddComponent<PhotonManager>();
        GameObject prefabs = new GameObject("Prefabs");
        // The Prefabs root is inactive, so the card, back and cracker templates under it are not
        // active in the hierarchy.
        prefabs.SetActive(false);
        LoadCards(prefabs.transform);
        table.avatars = Enumerable.Range(0, 10).Select(i => new Sprite { name = "avatar" + i }).ToArray();
        table.medals = Enumerable.Range(0, 3).Select(i => new Sprite { name = "medal" + i }).ToArray();
        table.backView = Prefab(prefabs.transform, "back");
        table.cracker = Prefab(prefabs.transform, "cracker");
        table.avatar = new GameObject("avatar").AddComponent<OfflineAvatar>();
        // Each bots.txt line that does not start with '#' has the form "AVATAR_ID NAME". It is
        // split only at the first space, so "3 Red Fox" gives avatarId 3 and name "Red Fox".
        table.avatar.players = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Data", "bots.txt")).Where(l => !l.StartsWith("#"))
            .Select(l => l.Split(' ', 2)).Select(p => new OfflinePlayer { avatarId = int.Parse(p[0]), name = p[1] }).ToArray();
        // The reflection loop below handles only GameObject, Transform and Component fields, so
        // these array fields are filled here: four coin texts, four XP texts, four hidden ranks
        // and three rank rows.
        table.winningCoins = Enumerable.Range(0, 4).Select(i => Component<Text>("winningCoins" + i)).ToArray();
        table.winningXps = Enumerable.Range(0, 4).Select(i => Component<Text>("winningXps" + i)).ToArray();
        table.UnogameOverRanks = Enumerable.Range(0, 4).Select(i => Hidden("rank" + i)).ToArray();
        table.playerNames = Enumerable.Range(0, 3).Select(i => new PlayerRank { playerName = Component<Text>("rankName" + i), playerPhoto = Component<Image>("rankPhoto" + i) }).ToArray();
        // Fields that are already set are skipped, and fields of any other type are left
        // unchanged. A Component field gets a new GameObject named after the field, with the
        // field's type added through the generic AddComponent, closed at run time over a type
        // known only from reflection.
        foreach (FieldInfo f in typeof(PhotonManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.GetValue(table) != null) continue;
            if (f.FieldType == typeof(GameObject)) f.SetValue(table, Shown.Contains(f.Name) ? new GameObject(f.Name) : Hidden(f.Name));
            else if (typeof(Transform).IsAssignableFrom(f.FieldType)) f.SetValue(table, new GameObject(f.Name).transform);
            else if (typeof(Component).IsAssignableFrom(f.FieldType))
                f.SetValue(table, typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(f.FieldType).Invoke(new GameObject(f.Name), null));
        }
        // The deck command presses at this object's position, so it gets its tag, a 0.6 by 0.9
        // collider and its place here.
        table.deckPosition.tag = "deck";
        table.deckPosition.AddComponent<Collider2D>().size = new Vector2(0.6f, 0.9f);
        table.deckPosition.transform.position = new Vector3(-1f, 0.3f, -1f);
        table.discardContainer.transform.position = new Vector3(1f, 0.3f, 0f);
        table.bottomplayerlocation.position = new Vector3(0f, -3.5f, 0f);
        GameObject[] suits = { table.spadeContainer, table.heartContainer, table.clubesContainer, table.diamondContainer };
        // The suit containers sit in a row at y = -3. With x = i * 1.3 - 1.9, spade is at -1.9,
        // heart at -0.6, clubes at 0.7 and diamond at 2.0.
        for (int i = 0; i < suits.Length; i++) suits[i].transform.position = new Vector3(i * 1.3f - 1.9f, -3f, 0f);
        foreach (string child in new[] { "message", "xp" }) Component<Text>(child).transform.SetParent(table.adRewardedPanel.transform);
        // The bottom chat bubble and medal get the same Animator, child Text and Image that Seat
        // gives every other seat's chat and medal objects.
        table.chatMessageBottom.AddComponent<Animator>();
        table.bottomMedal.AddComponent<Image>();
        Component<Text>("chatText").transform.SetParent(table.chatMessageBottom.transform);
        // There are five seats: 0 at the bottom, 1 on the left, 2 at the top, 3 in the centre and
        // 4 on the right. Index i of this array becomes playerViews[i].
        Vector3[] seats = { new Vector3(0f, -3.5f, 0f), new Vector3(-2.2f, 0.5f, 0f), new Vector3(0f, 3.5f, 0f), new Vector3(0f, 0f, 0f), new Vector3(2.2f, 0.5f, 0f) };
        table.playerViews = seats.Select((seat, i) => Seat(i, seat)).ToArray();
        // The four place markers sit at y = 1.5, with x = i - 1.5, giving -1.5, -0.5, 0.5 and 1.5.
        // Show matches seat views against these positions to print "place N".
        for (int i = 0; i < 4; i++) new[] { table.firstPlayerPosition, table.secondPlayerPosition, table.thirdPlayerPosition, table.fourthPlayerPosition }[i].position = new Vector3(i - 1.5f, 1.5f, 0f);
        // Seat 0's container and chat bubble, built by Seat, are replaced by the table's own hand
        // container and bottom chat bubble.
        table.playerViews[0].container = table.unoCardContainer;
        table.playerViews[0].chatMessageUI = table.chatMessageBottom;
        table.searchingPanel.SetActive(true);
        table.drawView.gameObject.SetActive(false);
        table.lostView.gameObject.SetActive(false);
        // doubleCoinsUI is active itself, but after being parented under the hidden
        // unoGameOverPanel it is active in the hierarchy only while that panel is shown, which is
        // the test Show applies.
        table.doubleCoinsUI.SetActive(true);
        table.doubleCoinsUI.transform.SetParent(table.unoGameOverPanel.transform);
        table.rewardedVideoUI.transform.SetParent(table.unoGameOverPanel.transform);
        return table;
    }

    /// <summary>
    /// Each cards.txt line has the form "KIND FACE VALUE". The order of the lines fixes the indexes
    /// in each array. UNO card ids in play, tap and Face are indexes into unoCardsViews, and
    /// trick-hand numbers are indexes into gameCards.
    /// </summary>
    static void LoadCards(Transform prefabs)
    {
        List<GameObject> uno = new List<GameObject>(), wild = new List<GameObject>(), wildFour = new List<GameObject>(), playing = new List<GameObject>();
        foreach (string line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Data", "cards.txt")).Where(l => !l.StartsWith("#")))
        {
            string[] face = line.Split(' ');
            GameObject go = Prefab(prefabs, face[1] + " " + face[2]);
            go.tag = "card";
            go.AddComponent<Collider2D>();
            Card card = go.AddComponent<Card>();
            // For example, "card HEART 12" gives suit HEART and value 12 in a prefab named "HEART
            // 12". Enum.Parse is case-sensitive here, so the face must match an enum name exactly.
            if (face[0] == "card")
            {
                card.suit = Enum.Parse<Card.Suit>(face[1]);
                card.value = int.Parse(face[2]);
                playing.Add(go);
                continue;
            }
            // Any kind other than "card", "uno" or "wild" is placed in the wild-four list.
            card.cardColor = Enum.Parse<Card.UnoCardColor>(face[1]);
            card.cardValue = Enum.Parse<Card.UnoCardValue>(face[2]);
            // SKIP, REVERSE, DRAW_TWO, WILD_CARD and DRAW_FOUR are action cards, and ZERO to NINE
            // are number cards. For example, "uno RED SEVEN" gives NUMBER_CARD.
            card.type = card.cardValue >= Card.UnoCardValue.SKIP ? Card.Type.ACTION_CARD : Card.Type.NUMBER_CARD;
            (face[0] == "uno" ? uno : face[0] == "wild" ? wild : wildFour).Add(go);
        }
        table.unoCardsViews = uno.ToArray();
        table.unoWildCardsViews = wild.ToArray();
        table.unoWildFourCardsViews = wildFour.ToArray();
        table.gameCards = playing.ToArray();
    }

    /// <summary>
    /// A template object: its sprite carries only the given name, and it is parented under the
    /// inactive Prefabs root.
    /// </summary>
    static GameObject Prefab(Transform prefabs, string name)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
        go.transform.SetParent(prefabs);
        return go;
    }

    static GameObject Hidden(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Each call makes a separate GameObject, so two calls with the same name give two distinct
    /// objects.
    /// </summary>
    static T Component<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    /// <summary>
    /// The highlighter, disconnect, chat and medal objects start hidden. The chat object gets the
    /// child Text that Show later reads with GetComponentInChildren.
    /// </summary>
    static GamePlayerView Seat(int index, Vector3 location)
    {
        GamePlayerView seat = new GamePlayerView
        {
            view = new GameObject("seat" + index), playerCardLocation = new GameObject("cardLocation" + index).transform, playerLocation = location,
            loader = Component<Image>("loader" + index), pic = Component<Image>("pic" + index), name = Component<Text>("name" + index),
            profileAnim = Component<Animator>("profileAnim" + index), anim = Component<Animator>("anim" + index),
            container = new GameObject("container" + index), highlighter = Hidden("highlighter" + index), disconnectUI = Hidden("disconnect" + index),
            chatMessageUI = Hidden("chat" + index), medalUI = Hidden("medal" + index)
        };
        seat.container.transform.position = seat.view.transform.position = location;
        new GameObject("icon").transform.SetParent(seat.disconnectUI.transform);
        seat.chatMessageUI.AddComponent<Animator>();
        Component<Text>("chatText").transform.SetParent(seat.chatMessageUI.transform);
        seat.medalUI.AddComponent<Image>();
        return seat;
    }

    /// <summary>Runs one command; returns what it prints.</summary>
    public static string Run(string line)
    {
        // The line is trimmed, then split only at the first space. For example, "chat hello there"
        // gives the command "chat" with the text "hello there".
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "wait":
                Engine.RunFor(float.Parse(rest));
                return "";
            case "play":
            case "tap":
                // The id is first looked up among the UNO hand's keys. If it is not found there,
                // it is treated as a gameCards index into the trick-game hand. TryGetValue leaves
                // unoCard null when the lookup fails, which the next lines use to tell the two
                // games apart.
                GameObject card = table.instantiatedUnoCards.TryGetValue(int.Parse(rest), out GameObject unoCard) ? unoCard : TrickCard(int.Parse(rest));
                if (card == null) return "no card " + rest + " in your hand";
                // An UNO card is touched 0.2 left of its position, and a trick card 0.3 above its
                // position.
                Vector3 point = card.transform.position + (unoCard != null ? new Vector3(-0.2f, 0f, 0f) : new Vector3(0f, 0.3f, 0f));
                // play drags 1.5 units upward, while tap presses and releases in place.
                Finger(point, words[0] == "play" ? 1.5f : 0f);
                return "";
            case "deck":
                Finger(table.deckPosition.transform.position, 0f);
                return "";
            case "press":
                // Only a public instance method with no parameters is found. A name that matches
                // only a method with parameters gives "no button". One engine step follows, so the
                // handler's effects are processed before the next command.
                MethodInfo handler = typeof(PhotonManager).GetMethod(rest, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                if (handler == null) return "no button " + rest;
                handler.Invoke(table, null);
                Engine.Step();
                return "";
            case "chat":
                // Only the input field's text changes here, and no engine step is run.
                table.messageBox.text = rest;
                return "";
            case "show":
                return Show();
            case "":
                return "";
            default:
                return "commands: wait SECONDS | play CARD_ID | deck | tap CARD_ID | press HANDLER | chat TEXT | show";
        }
    }

    /// <summary>A finger: down on the point, up by the distance over ten frames, then lifted.</summary>
    static void Finger(Vector3 point, float distance)
    {
        Input.SetMouse(true, point);
        Engine.Step();
        for (int i = 1; i <= 10; i++)
        {
            Input.SetMouse(true, point + new Vector3(0f, distance * i / 10f, 0f));
            Engine.Step();
        }
        Input.SetMouse(false, point + new Vector3(0f, distance, 0f));
        Engine.Step();
    }

    /// <summary>The card of the trick game's hand with that index of gameCards.</summary>
    static GameObject TrickCard(int index) => Private<List<GameObject>>("instantiatedCards")
        .FirstOrDefault(c => index < table.gameCards.Length && c.GetComponent<Card>().suit == table.gameCards[index].GetComponent<Card>().suit && c.GetComponent<Card>().value == table.gameCards[index].GetComponent<Card>().value);

    /// <summary>
    /// If no field has this name, GetField returns null and the call throws.
    /// </summary>
    static T Private<T>(string name) => (T)typeof(PhotonManager).GetField(name, Fields).GetValue(table);

    /// <summary>
    /// The result is the template's name, in the form "COLOR VALUE", as set in LoadCards.
    /// </summary>
    public static string Face(int cardId) => table.unoCardsViews[cardId].name;

    /// <summary>The table as text: seats, turn, discard, hand, open panels and set texts.</summary>
    public static string Show()
    {
        // The first line is, for example, "time 12.0s, room ABC". It reads "no room" when
        // connected outside a room and "not connected" when there is no connection.
        List<string> lines = new List<string> { $"time {Time.time:F1}s, " + (PhotonNetwork.room != null ? "room " + PhotonNetwork.room.Name : PhotonNetwork.connected ? "no room" : "not connected") };
        Dictionary<int, GamePlayerInfo> infos = Private<Dictionary<int, GamePlayerInfo>>("gamePlayerInfos");
        // Until PhotonManager has created its gamePlayerInfos, seats come from the active views
        // that have a name. After that, they come from the infos.
        if (infos == null)
            lines.AddRange(table.playerViews.Where(v => v.view.activeSelf && v.name.text.Length > 0).Select(v => "seat: " + v.name.text));
        RectTransform[] places = { table.firstPlayerPosition, table.secondPlayerPosition, table.thirdPlayerPosition, table.fourthPlayerPosition };
        foreach (KeyValuePair<int, GamePlayerInfo> seat in infos ?? new Dictionary<int, GamePlayerInfo>())
        {
            // A seat's place is the index of the marker whose position, compared as text, equals
            // its view's position. It is -1 when nothing matches or the view is null.
            int id = seat.Key, place = Array.FindIndex(places, p => p.position.ToString() == seat.Value.view?.transform.position.ToString());
            // When there are UNO hands, the seat has the turn if the game-over panel is hidden and
            // unoPlayers[unoGamePlayerIndex] is this id. Otherwise the trick game's private
            // IsGameOver and gamePlayerIndex decide. Both indexes are bounds-checked first.
            bool turn = table.unoPlayersCard.Count > 0 ? !table.unoGameOverPanel.activeSelf && table.unoPlayers.Count > table.unoGamePlayerIndex && table.unoPlayers[table.unoGamePlayerIndex] == id
                : !Private<bool>("IsGameOver") && table.gamePlayers.Length > Private<int>("gamePlayerIndex") && table.gamePlayers[Private<int>("gamePlayerIndex")]?.ID == id;
            // A typical line is "seat: You (you) [1] 7 cards <- turn place 2 rank 1". Rank is
            // printed only when it is above 0.
            lines.Add($"seat: {seat.Value.playerName}{(id == PhotonNetwork.player.ID ? " (you)" : "")} [{id}]"
                + (table.unoPlayersCard.ContainsKey(id) ? $" {table.unoPlayersCard[id].Count} cards" : "") + (turn ? " <- turn" : "")
                + (place >= 0 ? $" place {place + 1}" : "") + (seat.Value.rank > 0 ? $" rank {seat.Value.rank}" : ""));
        }
        GameObject top = Private<GameObject>("currentUnoCard");
        // The discard line is printed only while the discard pile has cards. A null top card
        // prints an empty name.
        if (table.unoDiscardPile.Count > 0) lines.Add($"discard: {top?.name} (pile {table.unoDiscardPile.Count}, draw pile {table.unoCards.Count})");
        // The hand is sorted left to right by x, and each card is shown as "id:face". A "*" marks
        // a card in playableUnoCards.
        if (table.instantiatedUnoCards.Count > 0)
            lines.Add("hand: " + string.Join(", ", table.instantiatedUnoCards.OrderBy(c => c.Value.transform.position.x)
                .Select(c => c.Key + ":" + Face(c.Key) + (table.playableUnoCards.Contains(c.Value) ? "*" : ""))));
        if (table.playerCards.Count > 0) lines.Add("trick hand: " + string.Join(", ", table.playerCards.Select(c => c + ":" + table.gameCards[c].name)));
        List<CardInfo> trick = Private<List<CardInfo>>("thrownCards");
        if (trick != null && trick.Count > 0) lines.Add("trick: " + string.Join(", ", trick.Select(c => c.card.name + " by " + c.playerId)));
        // The "open" list holds the public GameObject fields that are not in Shown, are active in
        // the hierarchy and are not cards. drawView and lostView are added when they are active
        // themselves.
        lines.Add("open: " + string.Join(", ", typeof(PhotonManager).GetFields(BindingFlags.Instance | BindingFlags.Public)
            .Where(f => !Shown.Contains(f.Name) && f.GetValue(table) is GameObject go && go.activeInHierarchy && go.GetComponent<Card>() == null).Select(f => f.Name)
            .Concat(new[] { table.drawView, table.lostView }.Where(t => t.gameObject.activeSelf).Select(t => t.name))));
        foreach (FieldInfo f in typeof(PhotonManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Every public Text or Text[] field is printed if any of its texts is non-empty, with
            // newlines shown as " / ". For example, winningCoins holding "100" and "" prints
            // "winningCoins: 100". logTextView and TimerView are skipped.
            Text[] texts = f.GetValue(table) is Text t ? new[] { t } : f.GetValue(table) as Text[] ?? new Text[0];
            string set = string.Join(", ", texts.Where(text => text.text.Length > 0).Select(text => text.text.Replace("\n", " / ")));
            if (set.Length > 0 && f.Name != "logTextView" && f.Name != "TimerView") lines.Add($"{f.Name}: {set}");
        }
        foreach (GamePlayerView seat in table.playerViews)
        {
            // A chat bubble is printed under its object's name only while it is active and its
            // text is non-empty.
            Text chat = seat.chatMessageUI.GetComponentInChildren<Text>();
            if (seat.chatMessageUI.activeSelf && chat.text.Length > 0) lines.Add($"{seat.chatMessageUI.name}: {chat.text}");
        }
        // Coins default to 10000, the same starting value AdManager adds rewards to.
        lines.Add($"coins {PlayerPrefs.GetInt("coins", 10000)}, xp {PlayerPrefs.GetInt("xp", 0)}" + (LevelManager.getInstance().rateUsShown ? ", rate us asked" : "")
            + $", ads: {AdNetwork.bannersShown} banners, {AdNetwork.interstitialsShown} interstitials, {AdNetwork.rewardedVideosShown} videos" + (Engine.loadedScene != null ? ", scene " + Engine.loadedScene : ""));
        return string.Join("\n", lines);
    }
}
