/*
 * Runs the bot, chat and end-of-game side of the Photon game manager. launchOfflineGame hides and
 * closes the room, sets up the per-suit memory tables and brings in two simulated opponents, while
 * AddOfflinePlayer adds bots one by one until four IDs are seated and then deals.
 * shuffleAndSendPlayerCards deals distinct card indices 0..51 into the player1..player5 lists and
 * sends each hand privately to its owner. The card-choosing methods read the gameCards references,
 * the hands and the memory tables, and work on 0/1 suit arrays that share a fixed order: spade,
 * diamond, heart, club. A turn timeout either ends the turn, closes an open panel with a default
 * answer or auto-plays a card. Chat text and room exits are also handled here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class PhotonManager : Photon.PunBehaviour, IPunTurnManagerCallbacks
{


    /// <summary>
    /// Adds one simulated player per call and re-invokes itself until unoPlayers holds four IDs,
    /// then deals. The ID added follows the current count: with 1 entry BOT_PLAYER_2_ID is added,
    /// with 2 BOT_PLAYER_3_ID, and with 3 BOT_PLAYER_4_ID.
    /// </summary>
    private void AddOfflinePlayer()
    {
        Debug.LogError("AddOfflinePlayer:" + unoPlayers.Count);
        // A full table ends the chain before anything is added or announced.
        if (unoPlayers.Count == 4)
            return;

        int botId = 0;

        if (unoPlayers.Count == 1)
        {
            unoPlayers.Add(botId = BOT_PLAYER_2_ID);
        }
        else if (unoPlayers.Count == 2)
        {
            unoPlayers.Add(botId = BOT_PLAYER_3_ID);
        }
        else if (unoPlayers.Count == 3)
        {
            unoPlayers.Add(botId = BOT_PLAYER_4_ID);
        }
        OfflinePlayerAdded = true;
        // The payload is the local actor ID, the new bot's ID and the avatar index picked for it.
        var content = new int[] { PhotonNetwork.player.ID, botId, avatar.getBotIndex() };
        // ReceiverGroup.All also delivers the event back to this client.
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };
        PhotonNetwork.RaiseEvent(OFFLINE_PLAYER_JOINED, content, true, raiseEventOptions);

        // Dealing starts only once the fourth ID is in; the return keeps the chain from scheduling
        // another call.
        if (unoPlayers.Count == 4)
        {
            Debug.LogError("distributeUnoCards:");
            distributeUnoCards();
            Debug.LogError("distributeUnoCards End");
            return;
        }
        // Random.Range with integers excludes the upper bound, so the next bot arrives after 4, 5
        // or 6 seconds.
        this.Invoke("AddOfflinePlayer", Random.Range(4, 7));

    }

    /// <summary>
    /// Starts a game against two simulated opponents. The room is hidden and closed, every suit
    /// flag in the three memory tables starts true, and the first simulated player joins at once.
    /// addLastPlayer follows 2 to 5 seconds later.
    /// </summary>
    private void launchOfflineGame()
    {

        PhotonNetwork.room.IsVisible = false;
        PhotonNetwork.room.IsOpen = false;
        Debug.LogError("onlinePlayersNotFound");
        // getSpecificCard and getRandomCard read these tables. Each must hold all four suits,
        // because the lookups there index every suit directly.
        player1Memory = new Dictionary<Card.Suit, bool>();
        player2Memory = new Dictionary<Card.Suit, bool>();
        player3Memory = new Dictionary<Card.Suit, bool>();

        player1Memory.Add(Card.Suit.SPADE, true);
        player1Memory.Add(Card.Suit.CLUB, true);
        player1Memory.Add(Card.Suit.DIAMOND, true);
        player1Memory.Add(Card.Suit.HEART, true);

        player2Memory.Add(Card.Suit.SPADE, true);
        player2Memory.Add(Card.Suit.CLUB, true);
        player2Memory.Add(Card.Suit.DIAMOND, true);
        player2Memory.Add(Card.Suit.HEART, true);

        player3Memory.Add(Card.Suit.SPADE, true);
        player3Memory.Add(Card.Suit.CLUB, true);
        player3Memory.Add(Card.Suit.DIAMOND, true);
        player3Memory.Add(Card.Suit.HEART, true);

        isOfflineMode = true;
        // offlinePlayers[0] is the ID the card-choosing methods compare against to decide which
        // memory tables apply to a player.
        offlinePlayers = new PhotonPlayer[2];
        firstOfflinePlayer = avatar.getFirstOfflinePlayer();
        // The first simulated player goes through the same OnPhotonPlayerConnected path as a real
        // join, using a locally built PhotonPlayer.
        OnPhotonPlayerConnected(offlinePlayers[0] = new PhotonPlayer(true, OFFLINE_PLAYER1_ID, firstOfflinePlayer.name));
        Invoke("addLastPlayer", Random.Range(2, 6));
    }

    /// <summary>
    /// Brings in the second simulated player. maxPlayers is set to 3 before startGame, so dealing
    /// and the suit checks cover three hands.
    /// </summary>
    private void addLastPlayer()
    {
        secondOfflinePlayer = avatar.getSecondOfflinePlayer();
        OnPhotonPlayerConnected(offlinePlayers[1] = new PhotonPlayer(true, OFFLINE_PLAYER2_ID, secondOfflinePlayer.name));
        maxPlayers = 3;
        startGame();

    }

    private void displayLog(string msg) {
        logTextView.text = logTextView.text + msg + "\n";
    }

    public override void OnDisconnectedFromPhoton()
    {
        Debug.LogError("OnDisconnectedFromPhoton");
        // Before the game starts in a created room, the client only resets playerIndex and
        // reconnects. In every other case the tick sound and both top profile animations stop and
        // the no-internet panel opens.
        if (!IsGameStarted && LevelManager.getInstance().gameMode == LevelManager.GameMode.CREATE_ROOM)
        {
            playerIndex = 0;
            Connect();

        }
        else
        {
            AudioManager.getInstance().StopSound(AudioManager.PLAY_TICK);
            profileTopLeftAnim.enabled = false;
            profileTopRightAnim.enabled = false;
            noInternetPanel.SetActive(true);
        }

    }

    /// <summary>
    /// The rate-us prompt appears only when the game is over and this user finished. The
    /// interstitial is requested every time here, unlike in GoBackToMenu.
    /// </summary>
    public void NoInternetOkClicked()
    {
        if (IsGameOver &&IsUserFinished)
        {
            LevelManager.getInstance().showRateUs();
        }
        SceneManager.LoadScene("menu");
        AdManager.getInstance().showAd();
        AdManager.getInstance().ShowInterstitial();
    }

    public void NoInternetOfflineClicked()
    {
        SceneManager.LoadScene("offline");
    }

    /// <summary>
    /// Same exit as NoInternetOkClicked, except that the tick sound is stopped first and the
    /// interstitial is skipped when isRewarded is true.
    /// </summary>
    public void GoBackToMenu()
    {
        if (IsGameOver &&IsUserFinished)
        {
            LevelManager.getInstance().showRateUs();
        }
        AudioManager.getInstance().StopSound(AudioManager.PLAY_TICK);
        SceneManager.LoadScene("menu");
        AdManager.getInstance().showAd();
       
        

        if (isRewarded == false)
        {
            AdManager.getInstance().ShowInterstitial();
        }

    }

    /// <summary>
    /// Leaves the room before the menu scene is loaded.
    /// </summary>
    public void OnRoomError()
    {
        PhotonNetwork.LeaveRoom();
        AudioManager.getInstance().StopSound(AudioManager.PLAY_TICK);
        SceneManager.LoadScene("menu");
        AdManager.getInstance().showAd();
    }

    public override void OnLeftRoom()
    {
        Debug.LogError("OnLeftRoom " + PhotonNetwork.player.ID);
        LevelManager lvlMgr = LevelManager.getInstance();

        // Only created rooms reset their seats. This player's ID is removed from unoPlayers, and
        // each view with a name label has its picture hidden, its name cleared and its profile
        // animation switched back on.
        if (lvlMgr.gameMode == LevelManager.GameMode.CREATE_ROOM)
        {
            unoPlayers.Remove(thisPlayerId);
            foreach (GamePlayerView playersView in playerViews)
            {
                // Views without a name label are skipped, since the lines below write to that
                // label.
                if (playersView.name == null)
                    continue;

                playersView.pic.gameObject.SetActive(false);
                playersView.name.text = string.Empty;
                playersView.profileAnim.enabled = true;
            }
        }
    }

    public void LeaveRoom()
    {
        // The flag keeps OnConnectedToMaster from looking for another room once this one is left.
        leaveRoom = true;
        PhotonNetwork.LeaveRoom();
    }

    public void showStartButton()
    {
        // The button appears only for the master client once at least one other player is in the
        // room. The text changes only on whether maxPlayers is 3.
        if (PhotonNetwork.playerList.Length >= 2 && PhotonNetwork.isMasterClient)
        {
            if(maxPlayers == 3)
            {
                searchingMessage.text = "You can start the game\n or wait for 3rd player to join";
            }
            else
            {
                searchingMessage.text = "You can start the game\n or wait for other players to join";
            }
            startGameButton.SetActive(true);
        }
    }

    /// <summary>
    /// The master compacts gamePlayers and broadcasts it. It counts the entries that are non-null
    /// with a non-zero ID, then keeps that many slots from the front, so filled slots must come
    /// first: [A, B, null, null] gives [A, B].
    /// </summary>
    private void sychGamePlayers()
    {
        if (PhotonNetwork.isMasterClient)
        {
            RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };
            int playerCount = 0;
            for (int i = 0; i < gamePlayers.Length; i++)
            {
                if (gamePlayers[i] != null && gamePlayers[i].ID != 0)
                    playerCount++;
            }
            GamePlayer[] tempPlayers = new GamePlayer[playerCount];
            for (int i = 0; i < playerCount; i++)
            {
                tempPlayers[i] = gamePlayers[i];
            }
            // The master's own array is replaced as well, and ReceiverGroup.All sends the event
            // back to it too.
            gamePlayers = tempPlayers;
            PhotonNetwork.RaiseEvent(SYCH_GAME_PLAYERS_ARRAY, tempPlayers, true, raiseEventOptions);
        }
    }

    private void loadFacebookProfile()
    {
        // The local player's own name and picture, chosen the same way as the "pic" property that
        // createRoom sends to the others.
        playerViews[0].name.text = PlayerPrefs.GetString("name");
        // This local int hides the avatar field inside the method. -1 selects the Facebook
        // picture, 0 is the default when the key is missing, and any other value outside the array
        // leaves the picture as it is.
        int avatar = PlayerPrefs.GetInt("avatar", 0);
        if (FB.IsLoggedIn && avatar == -1)
        {
            loadFacebookProfile(AccessToken.CurrentAccessToken.UserId, profilePic);
        }
        else if (avatar >= 0 && avatar < avatars.Length)
        {
            profilePic.sprite = avatars[avatar];
        }
    }

    /// <summary>
    /// Downloads an image and, only when no error is reported, puts it on the given Image as a
    /// sprite that covers the whole texture with a centred pivot. On error the old sprite stays.
    /// </summary>
    private IEnumerator fetchProfilePic(string url, Image pic)
    {
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D texture = www.texture;
            pic.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }

    private void loadFacebookProfile(string userId, Image pic)
    {
        logTextView.text += "loadFacebookProfile\n";
        // With redirect=false the Graph API returns JSON whose data.url holds the picture address
        // instead of the image bytes. fetchProfilePic then downloads that URL; errors and
        // cancellations only log.
        FB.API("/" + userId + "/picture?type=square&width=100&height=100&redirect=false", HttpMethod.GET, delegate (IGraphResult result) {
            if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
            {
                IDictionary data = result.ResultDictionary["data"] as IDictionary;
                string url = data["url"] as string;
                logTextView.text += url;
                StartCoroutine(fetchProfilePic(url, pic));
            }
            else
            {
                Debug.Log("ProfiilePicCallBack Error");
            }
        });
    }

    /// <summary>
    /// Fills the podium from gamePlayerInfos. Ranks 1, 2 and 3 go to playerNames slots 0, 1 and 2,
    /// and the third slot's panel is switched on only when a rank 3 exists. Any other rank is not
    /// shown.
    /// </summary>
    private void showGameOver()
    {
        AudioManager.getInstance().PlaySound(AudioManager.GAME_OVER);
        gameOverView.SetActive(true);
        foreach (KeyValuePair<int, GamePlayerInfo> entry in gamePlayerInfos)
        {
            GamePlayerInfo info = entry.Value;
            Debug.LogError(info.playerName + " is" + info.rank);
            if (info.rank == 1)
            {
                playerNames[0].playerName.text = info.playerName;
                playerNames[0].playerPhoto.sprite = info.playerPic.sprite;
            }
            else if (info.rank == 2)
            {
                playerNames[1].playerName.text = info.playerName;
                playerNames[1].playerPhoto.sprite = info.playerPic.sprite;
            }
            else if (info.rank == 3)
            {
                thirdRankPlayer.SetActive(true);
                playerNames[2].playerName.text = info.playerName;
                playerNames[2].playerPhoto.sprite = info.playerPic.sprite;
            }
        }


    }

    /// <summary>
    /// RPC target that overwrites the log text with the message followed directly by the sender's
    /// nickname, with no separator, and counts received calls.
    /// </summary>
    [PunRPC]
    public void sendMessage(string message, PhotonMessageInfo info)
    {
        logTextView.text = message + info.sender.NickName;
        count++;
    }

    /// <summary>
    /// Deals TOTAL_CARDS distinct cards round-robin to the first maxPlayers hands, then sends each
    /// hand to its gamePlayers entry. The counter is checked after every card, so the deal can stop
    /// mid-round and leave earlier hands one card larger: 52 cards among 3 players would give 18,
    /// 17 and 17.
    /// </summary>
    public void shuffleAndSendPlayerCards()
    {
        int cardCounter = 0;
        while (cardCounter < TOTAL_CARDS)
        {
            int card = getRandomCard(player1, player2, player3, player4, player5);
            player1.Add(card);
            cardCounter++;
            if (cardCounter >= TOTAL_CARDS) break;

            card = getRandomCard(player1, player2, player3, player4, player5);
            player2.Add(card);
            cardCounter++;
            if (cardCounter >= TOTAL_CARDS) break;

            if (maxPlayers > 2)
            {
                card = getRandomCard(player1, player2, player3, player4, player5);
                player3.Add(card);
                cardCounter++;
                if (cardCounter >= TOTAL_CARDS) break;
            }

            if (maxPlayers > 3)
            {
                card = getRandomCard(player1, player2, player3, player4, player5);
                player4.Add(card);
                cardCounter++;
                if (cardCounter >= TOTAL_CARDS) break;
            }

            if (maxPlayers > 4)
            {
                card = getRandomCard(player1, player2, player3, player4, player5);
                player5.Add(card);
                cardCounter++;
                if (cardCounter >= TOTAL_CARDS) break;
            }
        }

        // With two players card 0 may be in neither hand, so it is added to one of the two at
        // random. That hand then holds one extra card.
        if (maxPlayers == 2 && !player1.Contains(0) && !player2.Contains(0))
        {
            int randomPlayer = Random.Range(0, 2);
            if (randomPlayer == 0)
            {
                player1.Add(0);
            }
            else
            {
                player2.Add(0);
            }
        }

        // Each event targets only one actor ID, so a client receives only its own hand.
        // gamePlayers needs at least maxPlayers entries here.
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions { TargetActors = new int[] { gamePlayers[0].ID } };
        PhotonNetwork.RaiseEvent(SEND_PLAYER_CARDS, player1.ToArray(), true, raiseEventOptions);
        // gamePlayerIndex ends as the seat whose hand holds card 0. If no hand holds it, the field
        // keeps its previous value.
        if (player1.Contains(0))
            gamePlayerIndex = 0;
        raiseEventOptions = new RaiseEventOptions { TargetActors = new int[] { gamePlayers[1].ID } };
        PhotonNetwork.RaiseEvent(SEND_PLAYER_CARDS, player2.ToArray(), true, raiseEventOptions);
        if (player2.Contains(0))
            gamePlayerIndex = 1;

        if (maxPlayers > 2)
        {
            raiseEventOptions = new RaiseEventOptions { TargetActors = new int[] { gamePlayers[2].ID } };
            PhotonNetwork.RaiseEvent(SEND_PLAYER_CARDS, player3.ToArray(), true, raiseEventOptions);

            if (player3.Contains(0))
                gamePlayerIndex = 2;

        }

        if (maxPlayers > 3)
        {
            raiseEventOptions = new RaiseEventOptions { TargetActors = new int[] { gamePlayers[3].ID } };
            PhotonNetwork.RaiseEvent(SEND_PLAYER_CARDS, player4.ToArray(), true, raiseEventOptions);
            if (player4.Contains(0))
                gamePlayerIndex = 3;
        }

        if (maxPlayers > 4)
        {
            raiseEventOptions = new RaiseEventOptions { TargetActors = new int[] { gamePlayers[4].ID } };
            PhotonNetwork.RaiseEvent(SEND_PLAYER_CARDS, player5.ToArray(), true, raiseEventOptions);
            if (player5.Contains(0))
                gamePlayerIndex = 4;
        }
    }

    /// <summary>
    /// Draws from 0..51 until the number is in none of the active hands; hands beyond maxPlayers
    /// are not checked. Once all 52 numbers are taken the loop cannot end, so the total dealt has
    /// to stay at or below 52.
    /// </summary>
    private int getRandomCard(List<int> player1, List<int> player2, List<int> player3, List<int> player4, List<int> player5)
    {
        int number = Random.Range(0, 52);
        while (player1.Contains(number) || player2.Contains(number)
            || (maxPlayers > 2 && player3.Contains(number))
            || (maxPlayers > 3 && player4.Contains(number))
            || (maxPlayers > 4 && player5.Contains(number)))
        {
            number = Random.Range(0, 52);
        }
        return number;
    }

    /// <summary>
    /// IPunTurnManagerCallbacks requires this callback and the three that follow; each of them only
    /// logs.
    /// </summary>
    public void OnTurnBegins(int turn)
    {
        Debug.LogWarning("OnTurnBegins");
    }

    public void OnTurnCompleted(int turn)
    {
        Debug.LogWarning("OnTurnCompleted");
        if (PhotonNetwork.isMasterClient)
        {
        }
    }

    public void OnPlayerMove(PhotonPlayer player, int turn, object move)
    {

        Debug.LogWarning("OnPlayerMove");

    }

    public void OnPlayerFinished(PhotonPlayer player, int turn, object move)
    {
        Debug.LogWarning("OnPlayerFinished");
    }

    /// <summary>
    /// On timeout the local turn is cleared and the hand collapsed before everyone is told whose
    /// turn ended. An open challenge is answered yes, an open colour picker gets a random colour
    /// 0..3, and a drawn wild left open is kept.
    /// </summary>
    public void OnTurnTimeEnds(int turn)
    {
        Debug.LogError("OnTurnTimeEnds");
        // Only the first matching branch runs, and every branch is skipped once the game is over.
        // If it is the local Uno player's turn, the hand is collapsed and all clients are told,
        // through that player's ID, that the turn ended.
        if (isUnoPlayerTurn && !IsGameOver)
        {
            isUnoPlayerTurn = false;
            userTouchedCard = null;
            playableUnoCards.Clear();
            MoveUserCardsDownAndCircular();
            startCircularToHorizontalAnimation();
            RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };
            // unoPlayers[unoGamePlayerIndex] is the ID whose turn ended, and ReceiverGroup.All
            // includes this client.
            PhotonNetwork.RaiseEvent(PLAYER_TURN_ENDS, unoPlayers[unoGamePlayerIndex], true, raiseEventOptions);
        }
        else if (challengePanel.activeSelf && !IsGameOver)
        {
            ChallengeYesClicked();
        }
        else if (colorPickerPanel.activeSelf && !IsGameOver)
        {
            // The integer Range excludes 4, so the colour index is 0, 1, 2 or 3.
            unoPlayerSelectedColor = Random.Range(0, 4);
            OnColorSelected();
        }
        else if (wildCardConfirmPanel.activeSelf && !IsGameOver)
        {
            KeepWildCard();
        }
        else if (isPlayerTurn && !IsGameOver)
        {
            // The other turn flag, isPlayerTurn, hands the move over to doAutoMove.
            doAutoMove();
        }
    }

    public void Move()
    {
        // Sends move 1 through the turn manager and marks the turn as finished.
        turnManager.SendMove(1, true);
    }

    /// <summary>
    /// True when the chat, quit or game-over panel is active.
    /// </summary>
    private bool IsAnyPanelOpen()
    {
        return chatMessagePanel.GetActive() || quitPanel.GetActive() || gameOverView.GetActive();
    }

    /// <summary>
    /// Lays the hand out on an arc. Each card's x grows by 0.4, its y is half the circle height
    /// sqrt(r² - x²), and its z rotation drops by 5 degrees per card, while each card keeps its own
    /// local z position.
    /// </summary>
    void rearrangePlayerUnoCards()
    {
        // Mathf.RoundToInt rounds .5 to the even integer, so 5 cards give round(2.5) = 2: x starts
        // at -0.8 and the radius is 0.8. zPos uses integer division, so 5 / 2 = 2 and the first
        // card is rotated 10 degrees.
        float xPos = -0.4f * Mathf.RoundToInt(unoCardContainer.transform.childCount / 2f);
        float radius = 0.4f * Mathf.RoundToInt(unoCardContainer.transform.childCount / 2f);
        float zPos = Mathf.RoundToInt(unoCardContainer.transform.childCount / 2) * 5;

        for (int i = 0; i < unoCardContainer.transform.childCount; i++)
        {
            // With 5 cards, x = -0.8, -0.4, 0, 0.4, 0.8 gives y ≈ 0, 0.35, 0.4, 0.35, 0 and
            // rotations 10, 5, 0, -5, -10.
            float xPower = (radius * radius) - (xPos * xPos);
            float resultant = Mathf.Sqrt(xPower) / 2;
            unoCardContainer.transform.GetChild(i).transform.localPosition = new Vector3(xPos, resultant, unoCardContainer.transform.GetChild(i).transform.localPosition.z);
            unoCardContainer.transform.GetChild(i).transform.localRotation = Quaternion.Euler(0, 0, zPos);
            xPos = xPos + 0.4f;
            zPos = zPos - 5;
        }

    }

    /// <summary>
    /// Plays one card for a simulated player after 2, 3 or 4 seconds. getSpecificCard picks the
    /// card, and OnEvent is called directly with a PUSHED_CARD payload [card, playerId] as if that
    /// player had sent it. Only after that is the card removed from the hand and the hand re-sorted
    /// into ascending order.
    /// </summary>
    IEnumerator moveCardbasedOnThrownCard(List<int> playerCards, int playerId)
    {
        yield return new WaitForSeconds(Random.Range(2, 5));
        int card = getSpecificCard(playerCards, playerId);
        var content = new int[] { card, playerId };
        OnEvent(PUSHED_CARD, content, playerId);
        playerCards.Remove(card);
        playerCards.Sort();
    }

    /// <summary>
    /// Chooses a card against thrownCards[0]. For offlinePlayers[0] it reads player3Memory and then
    /// player1Memory; for any other ID it reads player1Memory and then player2Memory. The order of
    /// preference is a same-suit pick first, then the highest card of an unflagged suit, then the
    /// highest card in the hand.
    /// </summary>
    private int getSpecificCard(List<int> playerCards, int playerId)
    {
        Card thrownCard = thrownCards[0].card.GetComponent<Card>();

        Dictionary<Card.Suit, bool> playerMemory;
        if (playerId == offlinePlayers[0].ID)
        {
            playerMemory = player3Memory;
        }
        else
        {
            playerMemory = player1Memory;
        }

        bool foundBigSize = false;
        int smallCard = 0;
        int bigCard = 0;
        int diffCard = -1;

        // Every same-suit card has the thrown card's suit, so the same memory flag is checked each
        // time. When that flag is true, the first same-suit card in hand order is returned at
        // once.
        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (playCard.suit == thrownCard.suit)
            {
                if (playerMemory[playCard.suit])
                {
                    return card;
                }

                // smallCard marks the start of the latest run of consecutive indices. Same-suit
                // indices 3, 4, 7, 8 leave smallCard at 7 and bigCard at 8.
                if (foundBigSize)
                {
                    if ((card - bigCard) > 1)
                    {
                        smallCard = card;
                    }
                    bigCard = card;
                }
                else
                {
                    smallCard = card;
                    bigCard = card;
                }

                // diffCard keeps the first same-suit card whose index is below the thrown card's
                // value and is set only once. -1 means unset, so a card at index 0 can still be
                // kept.
                if (bigCard < thrownCard.value && diffCard == -1)
                {
                    diffCard = bigCard;
                }
                foundBigSize = true;

            }
        }

        if (diffCard != -1)
        {
            return diffCard;
        }

        if (foundBigSize)
        {
            return smallCard;
        }

        // No card of the thrown suit is held, so the second table applies. The highest-valued card
        // from a suit whose flag is false wins, and the earlier card wins a tie.
        Card maxCard = null;
        int maxCardIndex = 0;

        if (playerId == offlinePlayers[0].ID)
        {
            playerMemory = player1Memory;
        }
        else
        {
            playerMemory = player2Memory;
        }

        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (!playerMemory[playCard.suit])
            {
                if (maxCard == null)
                {
                    maxCardIndex = card;
                    maxCard = playCard;
                }
                else if (maxCard.value < playCard.value)
                {
                    maxCardIndex = card;
                    maxCard = playCard;
                }
            }
        }

        if (maxCard != null)
        {
            return maxCardIndex;
        }

        // When every held suit is flagged true, the highest-valued card of the whole hand is
        // returned. An empty hand returns 0.
        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (maxCard == null)
            {
                maxCardIndex = card;
                maxCard = playCard;
            }
            else if (maxCard.value < playCard.value)
            {
                maxCardIndex = card;
                maxCard = playCard;
            }
        }
        return maxCardIndex;
    }

    /// <summary>
    /// Same timing and local OnEvent call as moveCardbasedOnThrownCard, but the card comes from the
    /// suit-memory choice in getRandomCard.
    /// </summary>
    IEnumerator moveRandomCard(List<int> playerCards, int playerId)
    {
        yield return new WaitForSeconds(Random.Range(2, 5));
        int card = getRandomCard(playerCards, playerId);
        var content = new int[] { card, playerId };
        OnEvent(PUSHED_CARD, content, playerId);
        playerCards.Remove(card);
        playerCards.Sort();
    }

    /// <summary>
    /// Chooses a card by comparing three 0/1 suit arrays: the suits in this hand and two memory
    /// tables. The tables are picked by the player's ID and by whether player1, player2 or player3
    /// still holds cards. The number of suits common to all three arrays decides which selection
    /// method runs.
    /// </summary>
    private int getRandomCard(List<int> playerCards, int playerId)
    {
        int[] playerCardMemory = getCardsMemory(playerCards);
        int[] player1CardsMemory;

        if (playerId == offlinePlayers[0].ID)
        {
            // For offlinePlayers[0] the first table is player3Memory if player3 has cards,
            // otherwise player1Memory. For any other ID it is player1Memory if player1 has cards,
            // otherwise player2Memory.
            player1CardsMemory = player3.Count > 0 ? getCardsMemory(player3Memory) : getCardsMemory(player1Memory);
        }
        else
        {
            player1CardsMemory = player1.Count > 0 ? getCardsMemory(player1Memory) : getCardsMemory(player2Memory);
        }



        int[] player2CardsMemory;

        if (playerId == offlinePlayers[0].ID)
        {
            // The second table works the same way: player1Memory or player3Memory for
            // offlinePlayers[0], and player2Memory or player1Memory for others.
            player2CardsMemory = player1.Count > 0 ? getCardsMemory(player1Memory) : getCardsMemory(player3Memory);
        }
        else
        {
            player2CardsMemory = player2.Count > 0 ? getCardsMemory(player2Memory) : getCardsMemory(player1Memory);
        }

        // Example: a hand of spades and hearts gives [1,0,1,0], and with both tables all true the
        // result is [1,0,1,0] with count 2, so getMinimumCard runs. Three or four common suits go
        // to getMaximumCard.
        FinalMemory finalMemory = getFinalMemory(playerCardMemory, player1CardsMemory, player2CardsMemory);
        if (finalMemory.count == 4 || finalMemory.count == 3)
        {
            return getMaximumCard(playerCards, finalMemory);
        }
        else if (finalMemory.count == 1 || finalMemory.count == 2)
        {
            return getMinimumCard(playerCards, finalMemory);
        }
        else if (finalMemory.count == 0)
        {
            Debug.LogError("finalMemory.count == 0");

            // When no suit is common to all three, the second table is dropped and the hand is
            // matched against the first alone. If that is empty as well, any card is drawn.
            finalMemory = getFinalMemory(playerCardMemory, player1CardsMemory);
            if (finalMemory.count == 0)
            {
                return getAnyCards(playerCards);
            }
            return getMinimumCard(playerCards, finalMemory);
        }
        // count is a sum of four 0/1 flags, so it always lies in 0..4 and one of the branches
        // above returns before this point.
        Debug.LogError("Final return");

        return 0;
    }

    /// <summary>
    /// Sums card values per candidate suit and returns the first card in the hand of the suit with
    /// the largest total. The search starts from the spade total and only a strictly larger total
    /// replaces it, so ties go to the earlier suit and all-zero totals pick spade. Example: spade
    /// 10 and heart 21 pick heart. If the hand has no card of that suit, 0 is returned.
    /// </summary>
    private int getMaximumCard(List<int> playerCards, FinalMemory memory)
    {
        Debug.LogError("getMaximumCard");
        int[] memoryCount = new int[4];

        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (playCard.suit == Card.Suit.SPADE && memory.memory[0] == 1)
            {
                memoryCount[0] += playCard.value;
            }
            else if (playCard.suit == Card.Suit.DIAMOND && memory.memory[1] == 1)
            {
                memoryCount[1] += playCard.value;
            }
            else if (playCard.suit == Card.Suit.HEART && memory.memory[2] == 1)
            {
                memoryCount[2] += playCard.value;
            }
            else if (playCard.suit == Card.Suit.CLUB && memory.memory[3] == 1)
            {
                memoryCount[3] += playCard.value;
            }
        }

        int max = memoryCount[0];
        Card.Suit suitType = Card.Suit.SPADE;
        for (int i = 0; i < 4; i++)
        {
            if (memoryCount[i] > max)
            {
                max = memoryCount[i];
                if (i == 0)
                {
                    suitType = Card.Suit.SPADE;
                }
                else if (i == 1)
                {
                    suitType = Card.Suit.DIAMOND;
                }
                else if (i == 2)
                {
                    suitType = Card.Suit.HEART;
                }
                else if (i == 3)
                {
                    suitType = Card.Suit.CLUB;
                }
            }

        }

        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (playCard.suit == suitType)
            {
                return card;
            }
        }

        return 0;
    }

    private int getAnyCards(List<int> playerCards)
    {
        // Random.Range(0, n) never returns n, so any index in the hand can be drawn. An empty hand
        // makes the list index throw ArgumentOutOfRangeException.
        return playerCards[Random.Range(0, playerCards.Count)];
    }

    private int getMinimumCard(List<int> playerCards, FinalMemory memory)
    {
        Debug.LogError("getMinimumCard");
        int[] memoryCount = new int[4];
        // 999 marks a suit as unavailable. A candidate suit resets it to 0 on its first card and
        // then sums values, while the other suits stay at 999.
        memoryCount[0] = memoryCount[1] = memoryCount[2] = memoryCount[3] = 999;
        string text = string.Empty;
        for (int i = 0; i < memory.memory.Length; i++)
        {
            text += memory.memory[i] + ":";
        }
        Debug.LogError("Mem:" + text);
        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (playCard.suit == Card.Suit.SPADE)
            {
                if (memory.memory[0] == 1)
                {
                    if (memoryCount[0] == 999)
                        memoryCount[0] = 0;
                    memoryCount[0] += playCard.value;
                }
                else
                {
                    memoryCount[0] = 999;
                }
            }
            else if (playCard.suit == Card.Suit.DIAMOND)
            {
                if (memory.memory[1] == 1)
                {
                    if (memoryCount[1] == 999)
                        memoryCount[1] = 0;
                    memoryCount[1] += playCard.value;
                }
                else
                {
                    memoryCount[1] = 999;
                }

            }
            else if (playCard.suit == Card.Suit.HEART)
            {
                if (memory.memory[2] == 1)
                {
                    if (memoryCount[2] == 999)
                        memoryCount[2] = 0;
                    memoryCount[2] += playCard.value;
                }
                else
                {
                    memoryCount[2] = 999;
                }
            }
            else if (playCard.suit == Card.Suit.CLUB)
            {
                if (memory.memory[3] == 1)
                {
                    if (memoryCount[3] == 999)
                        memoryCount[3] = 0;
                    memoryCount[3] += playCard.value;
                }
                else
                {
                    memoryCount[3] = 999;
                }
            }
        }

        text = string.Empty;
        for (int i = 0; i < memoryCount.Length; i++)
        {
            text += memoryCount[i] + ":";
        }
        Debug.LogError("Max:" + text);
        int min = 999;
        Card.Suit suitType = Card.Suit.SPADE;
        // The smallest total wins and ties go to the earlier suit. If every total is 999, spade is
        // kept. Example: candidate spades 2 + 5 = 7 and hearts 9 pick spades.
        for (int i = 0; i < 4; i++)
        {
            if (memoryCount[i] < min)
            {
                min = memoryCount[i];
                if (i == 0)
                {
                    suitType = Card.Suit.SPADE;
                }
                else if (i == 1)
                {
                    suitType = Card.Suit.DIAMOND;
                }
                else if (i == 2)
                {
                    suitType = Card.Suit.HEART;
                }
                else if (i == 3)
                {
                    suitType = Card.Suit.CLUB;
                }
            }

        }

        int returnCard = 0;
        // The loop keeps overwriting, so the last card of that suit in hand order is returned, or
        // 0 if there is none.
        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (playCard.suit == suitType)
            {
                returnCard = card;
            }
        }

        return returnCard;
    }

    /// <summary>
    /// Multiplies the arrays element by element, so a suit is 1 only when every input has it, and
    /// count is the number of such suits. Each input needs four entries in spade, diamond, heart,
    /// club order.
    /// </summary>
    private FinalMemory getFinalMemory(int[] m1, int[] m2, int[] m3)
    {
        int[] memory = new int[4];
        FinalMemory finalMemory = new FinalMemory();
        finalMemory.count = 0;
        for (int i = 0; i < 4; i++)
        {
            int flag = m1[i] * m2[i] * m3[i];
            memory[i] = flag;
            finalMemory.count += flag;
        }

        finalMemory.memory = memory;

        return finalMemory;
    }

    /// <summary>
    /// Two-array form of the same product, used when the three-way match finds no suit.
    /// </summary>
    private FinalMemory getFinalMemory(int[] m1, int[] m2)
    {
        int[] memory = new int[4];
        FinalMemory finalMemory = new FinalMemory();
        finalMemory.count = 0;
        for (int i = 0; i < 4; i++)
        {
            int flag = m1[i] * m2[i];
            memory[i] = flag;
            finalMemory.count += flag;
        }

        finalMemory.memory = memory;

        return finalMemory;
    }

    /// <summary>
    /// Sets 1 for each suit present at least once; a suit outside these four stays unmarked.
    /// </summary>
    private int[] getCardsMemory(List<int> playerCards)
    {
        int[] memory = new int[4];
        memory[0] = memory[1] = memory[2] = memory[3] = 0;
        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (playCard.suit == Card.Suit.SPADE)
            {
                memory[0] = 1;
            }
            else if (playCard.suit == Card.Suit.DIAMOND)
            {
                memory[1] = 1;
            }
            else if (playCard.suit == Card.Suit.HEART)
            {
                memory[2] = 1;
            }
            else if (playCard.suit == Card.Suit.CLUB)
            {
                memory[3] = 1;
            }

        }

        return memory;
    }

    /// <summary>
    /// Converts a memory table to the 0/1 array. All four suits must be keys, or the lookup throws
    /// KeyNotFoundException.
    /// </summary>
    private int[] getCardsMemory(Dictionary<Card.Suit, bool> cardMemory)
    {
        int[] memory = new int[4];
        memory[0] = cardMemory[Card.Suit.SPADE] ? 1 : 0;
        memory[1] = cardMemory[Card.Suit.DIAMOND] ? 1 : 0;
        memory[2] = cardMemory[Card.Suit.HEART] ? 1 : 0;
        memory[3] = cardMemory[Card.Suit.CLUB] ? 1 : 0;

        return memory;
    }

    /// <summary>
    /// Returns a generic prompt when no card has been thrown. It names a suit only when the user
    /// holds the suit of the first thrown card; otherwise it falls back to the generic prompt.
    /// </summary>
    private string LogHelpMessage()
    {
        if (thrownCards.Count == 0)
            return "Choose a card before pressing ‘DEAL’";
        CardInfo cardInfo = thrownCards[0];
        Card card = cardInfo.card.GetComponent<Card>();
        if (card != null && userHasThisSuit(card))
        {
            switch (card.suit)
            {
                case Card.Suit.SPADE:
                    return "Choose a Spade card and press 'deal'";
                case Card.Suit.CLUB:
                    return "Choose a Club card and press 'deal'";
                case Card.Suit.DIAMOND:
                    return "Choose a Diamond card and press 'deal'";
                case Card.Suit.HEART:
                    return "Choose a Heart card and press 'deal'";
            }
        }

        return "Choose a card before pressing ‘DEAL’";
    }

    /// <summary>
    /// Returns the position inside playerCards, not the gameCards index, of the card with the same
    /// suit and value, or -1 if there is none.
    /// </summary>
    private int getCardIndexFromUserCards(Card usercard)
    {
        for (int i = 0; i < playerCards.Count; i++)
        {
            Card playCard = gameCards[playerCards[i]].GetComponent<Card>();
            if (playCard.suit == usercard.suit && playCard.value == usercard.value)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the gameCards index of the card with the same suit and value. 0 comes back both for
    /// a match in the first slot and for no match.
    /// </summary>
    private int getCardIndexFromPlayingCards(Card thrownCard)
    {
        for (int i = 0; i < gameCards.Length; i++)
        {
            Card playerCard = gameCards[i].GetComponent<Card>();
            if (playerCard.suit == thrownCard.suit && playerCard.value == thrownCard.value)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Adjusts the suit container of the played card; userTouchedCard must be set before this is
    /// called.
    /// </summary>
    private void moveUserCard()
    {
        Card card = userTouchedCard.GetComponent<Card>();
        switch (card.suit)
        {
            case Card.Suit.SPADE:
                moveCardsDown(spadeContainer, card);
                break;
            case Card.Suit.DIAMOND:
                moveCardsDown(diamondContainer, card);
                break;
            case Card.Suit.CLUB:
                moveCardsDown(clubesContainer, card);
                break;
            case Card.Suit.HEART:
                moveCardsDown(heartContainer, card);
                break;
        }
    }
    public void startPushCardAnimation()
    {
        // Setting the parent to null moves the card to the scene root, so its container no longer
        // carries it. Each start method sets its own flag and resets the shared duration to 0 and
        // endDuration to 0.5, while stop methods clear only their own flag.
        userTouchedCard.transform.parent = null;
        animateUserPushedCard = true;
        duration = 0.0f;
        endDuration = 0.5f;
    }

    public void stopPushCardAnimation()
    {
        animateUserPushedCard = false;
    }



    public void startNetworkedPlayerPushCardAnimation()
    {
        animateNetworkUserPushedCard = true;
        duration = 0.0f;
        endDuration = 0.5f;
    }

    public void stopNetworkedPlayerPushCardAnimation()
    {
        animateNetworkUserPushedCard = false;
    }

    public void startHitCardAnimation()
    {
        animateHitCard = true;
        duration = 0.0f;
        endDuration = 0.5f;
    }

    public void stopHitCardAnimation()
    {
        animateHitCard = false;
    }

    public void startLocalHitCardAnimation()
    {
        animateLocalHitCard = true;
        duration = 0.0f;
        endDuration = 0.5f;
    }

    public void stopLocalHitCardAnimation()
    {
        animateLocalHitCard = false;
    }


    /// <summary>
    /// Only cards of lower value than the pushed card move down, by CARD_VERTICAL_OFFSET. y is
    /// clamped at 0, so repeated plays never take a card below its base.
    /// </summary>
    void moveCardsDown(GameObject parentContainer, Card pushedCard)
    {
        int childCount = parentContainer.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            GameObject gameObject = parentContainer.transform.GetChild(i).gameObject;
            Card card = gameObject.GetComponent<Card>();
            if (card.value < pushedCard.value)
            {
                Vector3 position = gameObject.transform.localPosition;
                position.y = position.y - CARD_VERTICAL_OFFSET;
                if (position.y < 0)
                    position.y = 0;
                gameObject.transform.localPosition = position;
            }
        }
    }




    /// <summary>
    /// Auto-plays on timeout. With no thrown card yet, hitWithBiggestCard plays; otherwise the
    /// thrown card's suit is followed when possible.
    /// </summary>
    private void doAutoMove()
    {
        logTextView.text += "\nDoing Auto move";
        if (thrownCardTemp == null)
        {
            doRandomCardMove();
        }
        else
        {
            doCardMoveBasedOnThrownCard();
        }
    }

    /// <summary>
    /// Plays through hitWithBiggestCard in every case.
    /// </summary>
    private void doRandomCardMove()
    {
        int randomMove = Random.Range(0, 4);
        hitWithBiggestCard();
    }

    private void doCardMoveBasedOnThrownCard()
    {
        Card card = thrownCardTemp.GetComponent<Card>();
        if (userHasThisSuit(card))
        {
            sendSameSuitCard(card);
        }
        else
        {
            hitWithBiggestCard();
        }
    }

    /// <summary>
    /// Plays the held card of the same suit with the lowest gameCards index. 99 is above every
    /// index in 0..51, so the first match replaces it. doCardMoveBasedOnThrownCard calls this only
    /// after userHasThisSuit.
    /// </summary>
    private void sendSameSuitCard(Card card)
    {
        int index = 99;
        foreach (int playerCard in playerCards)
        {
            Card playCard = gameCards[playerCard].GetComponent<Card>();
            if (playCard.suit == card.suit)
            {
                if (index > playerCard)
                {
                    index = playerCard;
                }
            }
        }

        // The object that is pushed is the instantiated copy, found by suit and value, not the
        // reference card in gameCards.
        userTouchedCard = getCardFromInstantiatedCards(gameCards[index].GetComponent<Card>());
        PushCard();
    }

    /// <summary>
    /// Returns the first instantiated card with the same suit and value, or null.
    /// </summary>
    private GameObject getCardFromInstantiatedCards(Card card)
    {
        foreach (GameObject instantiatedCard in instantiatedCards)
        {
            Card playCard = instantiatedCard.GetComponent<Card>();
            if (playCard.suit == card.suit && playCard.value == card.value)
            {
                return instantiatedCard;
            }
        }
        return null;
    }

    /// <summary>
    /// Plays the lowest-index card of the suit held most often. Ties favour spade, then club, then
    /// diamond, then heart, and any suit not matched above is counted as heart. Example: 3 spades,
    /// 3 hearts and 2 clubs pick spade. With an empty hand spade is chosen with index 99, so the
    /// hand must hold a card.
    /// </summary>
    private void hitWithBiggestCard()
    {
        int spadeCount = 0;
        int clubCount = 0;
        int diamondCount = 0;
        int heartCount = 0;

        int smallSpadeCard = 99;
        int smallClubCard = 99;
        int smallDiamondCard = 99;
        int smallHeartCard = 99;

        foreach (int card in playerCards)
        {
            Card playCard = gameCards[card].GetComponent<Card>();
            if (playCard.suit == Card.Suit.SPADE)
            {
                spadeCount++;
                if (smallSpadeCard > card)
                {
                    smallSpadeCard = card;
                }
            }
            else if (playCard.suit == Card.Suit.CLUB)
            {
                clubCount++;
                if (smallClubCard > card)
                {
                    smallClubCard = card;
                }
            }
            else if (playCard.suit == Card.Suit.DIAMOND)
            {
                diamondCount++;
                if (smallDiamondCard > card)
                {
                    smallDiamondCard = card;
                }
            }
            else
            {
                heartCount++;
                if (smallHeartCard > card)
                {
                    smallHeartCard = card;
                }
            }
        }

        int spadeClubCount = Mathf.Max(spadeCount, clubCount);
        int diamondHeartCount = Mathf.Max(diamondCount, heartCount);
        int finalMax = Mathf.Max(spadeClubCount, diamondHeartCount);

        if (finalMax == spadeCount)
        {
            userTouchedCard = getCardFromInstantiatedCards(gameCards[smallSpadeCard].GetComponent<Card>());
            PushCard();
        }
        else if (finalMax == clubCount)
        {
            userTouchedCard = getCardFromInstantiatedCards(gameCards[smallClubCard].GetComponent<Card>());
            PushCard();
        }
        else if (finalMax == diamondCount)
        {
            userTouchedCard = getCardFromInstantiatedCards(gameCards[smallDiamondCard].GetComponent<Card>());
            PushCard();
        }
        else
        {
            userTouchedCard = getCardFromInstantiatedCards(gameCards[smallHeartCard].GetComponent<Card>());
            PushCard();
        }
    }

    /// <summary>
    /// The chat panel's send button: the typed text goes to every table.
    /// </summary>
    public void OnSendMessageClicked()
    {
        sendMessage(messageBox.text);
        messageBox.text = string.Empty;
    }

    private void sendMessage(string message)
    {
        // ReceiverGroup.All includes the sending client, so it receives its own message event too.
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };
        PhotonNetwork.RaiseEvent(SEND_MESSAGE, message, true, raiseEventOptions);
    }

    /// <summary>
    /// Shows the text in the chat bubble of the player who sent it.
    /// </summary>
    private void ChatMessage(string message, int sender)
    {
        // Messages from IDs with no entry in gamePlayerInfos are dropped.
        if (!hasPlayerInfo(sender))
        {
            return;
        }
        GameObject chatMessageUI = gamePlayerInfos[sender].chatMessageUI;
        chatMessageUI.SetActive(true);
        chatMessageUI.GetComponentInChildren<Text>().text = message;
    }

    private void ChatUnoMessage(string message, int playerId)
    {
        // Uno messages use the same chat bubble as ordinary text.
        ChatMessage(message, playerId);
    }

    private void sendUnoMessage(string message, int playerId)
    {
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };
        // Text and player ID travel as one string joined by a colon, so "hello" from player 3
        // becomes "hello:3".
        PhotonNetwork.RaiseEvent(SEND_UNO_MESSAGE, message + ":" + playerId, true, raiseEventOptions);
    }
}
