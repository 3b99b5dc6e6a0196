/*
 * Runs the networked card game's round flow by handling room events on each client and turning
 * them into hand changes, animations, turn prompts, rankings, rewards and draw checks. OnEvent
 * dispatches on the event code, and the master client's handleWhoShouldMoveNextCard and
 * doMoveAfterHit raise the PUSH_CARD, HIT_PLAYER, ROUND_COMPLETE and IS_DRAW events that every
 * client then handles. gamePlayers holds the seating order, and gamePlayerIndex points into it at
 * whoever moves next. PUSHED_CARD advances gamePlayerIndex, ROUND_COMPLETE resets it to the
 * round's taker, and PLAYER_FINISHED_FIRST shrinks the array. In offline mode the hands in player2
 * and player3 stand in for offlinePlayers[0] and offlinePlayers[1], and some events are dispatched
 * by calling OnEvent directly.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class PhotonManager : PunBehaviour, IPunTurnManagerCallbacks
{
    /// <summary>
    /// Dispatches one received event by code; any code not matched here is passed on to
    /// handleUnoEvent with the same arguments. The offline branches of ROUND_COMPLETE call back
    /// into this method directly with GAME_OVER or PLAYER_FINISHED_FIRST.
    /// </summary>
    private void OnEvent(byte eventcode, object content, int senderid)
    {


        if (eventcode == GAME_STARTED)
        {
            handleGameStarted(content);
        }


        else if (eventcode == SYCH_GAME_PLAYERS_ARRAY)
        {
            logTextView.text += "SYCH_GAME_PLAYERS ";
            // Replaces the whole seating array with the received one, so a later GAME_STARTED maps
            // seats from this order.
            gamePlayers = (GamePlayer[])content;
            foreach (GamePlayer gamePlayer in gamePlayers)
            {
                logTextView.text += gamePlayer.ID + ", ";
                Debug.LogError(gamePlayer.ID + ", ");
            }
        }


        else if (eventcode == SEND_PLAYER_CARDS)
        {
            logData("SEND_PLAYER_CARDS");
            int[] cards = (int[])content;
            foreach (int card in cards)
            {
                // Indexes outside gameCards are dropped, so a bad index cannot reach
                // gameCards[...] in distributeCards or getSuitsArray.
                if (!isGameCardIndex(card))
                {
                    continue;
                }

                playerCards.Add(card);
            }
            // Sorting by card index before distribution makes distributeCards add cards in
            // ascending index order.
            playerCards.Sort();
            if (isOfflineMode)
            {
                player2.Sort();
                Debug.LogError("P2:" + player2);
                player3.Sort();
                Debug.LogError("P3:" + player3);
            }
            // The coroutine spreads the hand over several frames, so the containers fill gradually
            // after this handler returns.
            StartCoroutine(distributeCards());
        }
        else if (eventcode == PUSH_CARD)
        {

            // After the game ends, turn prompts are ignored, so no player is asked to move again.
            if (IsGameOver)
            {
                return;
            }

            logData("PUSH_CARD");
            int playerId = (int)content;
            if (!hasPlayerInfo(playerId))
            {
                return;
            }
            // The taker's loader is remembered so that the next PUSHED_CARD can fill it and clear
            // it.
            currentLoader = gamePlayerInfos[playerId].playerLoader;
            if (playerId == PhotonNetwork.player.ID)
            {
                turnManager.BeginTurn();


                AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLAYER_TURN);
                // Vibration is on unless the "vibrate" preference has been set to something other
                // than 1.
                bool vibrate = PlayerPrefs.GetInt("vibrate", 1) == 1;
                if (vibrate)
                {
                    Handheld.Vibrate();
                }
                isPlayerTurn = true;

                // The push button is shown only on the local player's turn, and the GAME_OVER and
                // finish paths hide it again.
                pushCardButton.gameObject.SetActive(true);

            }
            else if (isOfflineMode)
            {
                turnManager.BeginTurn();
                // An empty table means a bot leads the round and may throw any card; otherwise it
                // answers the cards already thrown. offlinePlayers[0] always plays from player2
                // and offlinePlayers[1] from player3.
                if (thrownCards.Count == 0)
                {

                    if (playerId == offlinePlayers[0].ID)
                    {
                        StartCoroutine(moveRandomCard(player2, offlinePlayers[0].ID));
                    }
                    else
                    {
                        StartCoroutine(moveRandomCard(player3, offlinePlayers[1].ID));
                    }
                }
                else
                {
                    if (playerId == offlinePlayers[0].ID)
                    {
                        StartCoroutine(moveCardbasedOnThrownCard(player2, offlinePlayers[0].ID));
                    }
                    else
                    {
                        StartCoroutine(moveCardbasedOnThrownCard(player3, offlinePlayers[1].ID));
                    }
                }
            }
        }
        else if (eventcode == PUSHED_CARD)
        {
            int[] pushedCardDetails = (int[])content;
            // Payload is [card index, player id]; anything shorter, or an index or player that
            // fails the checks below, is ignored.
            if (pushedCardDetails == null || pushedCardDetails.Length < 2)
            {
                return;
            }
            int gameCardIndex = pushedCardDetails[0];
            int playerIndex = pushedCardDetails[1];
            if (!isGameCardIndex(gameCardIndex) || !hasPlayerInfo(playerIndex))
            {
                return;
            }
            // Stops the end-of-round "move" animation and completes the mover's loader, because
            // their turn is over.
            animator.SetBool("move", false);
            currentLoader.fillAmount = 1;
            currentLoader = null;
            AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);

            // This must run before the CardInfo below is built, since it assigns thrownCard to the
            // new instance.
            createAndAnimatePushedCard(gameCardIndex, playerIndex);
            CardInfo cardInfo = new CardInfo(thrownCard, playerIndex);
            // Appends the card to the round and moves gamePlayerIndex on to the next seat.
            handlePushedCard(cardInfo);
        }
        else if (eventcode == HIT_PLAYER)
        {

            logData("HIT_PLAYER");
            int[] results = (int[])content;
            if (results == null || results.Length == 0)
            {
                return;
            }
            // Payload is [hit player id, thrown card indexes...], as built by
            // handleWhoShouldMoveNextCard.
            hitPlayerId = results[0];
            AudioManager.getInstance().PlaySound(AudioManager.PLAY_HIT_CARD);

            // Suppresses the "move" animation in the coming ROUND_COMPLETE, because the thrown
            // cards go to a hand instead of off the table.
            shouldAnimateRemoveCard = false;


            if (hitPlayerId == PhotonNetwork.player.ID)
            {
                // The local player picks up every thrown card, and reorderCards records each
                // card's target position in this fresh map.
                hitCardLocations = new Dictionary<GameObject, Vector3>();
                foreach (CardInfo cardInfo in thrownCards)
                {
                    int suitIndex = getCardIndexFromPlayingCards(cardInfo.card.GetComponent<Card>());
                    // Rank within the suit is index modulo 13; for example, index 27 gives 27 -
                    // 2*13 = 1.
                    int rank = suitIndex - (suitIndex / 13) * 13;
                    GameObject container = getCardContainer(cardInfo.card.GetComponent<Card>());
                    cardInfo.card.transform.parent = container.transform;
                    playerCards.Add(suitIndex);
                    instantiatedCards.Add(cardInfo.card);
                    reorderCards(cardInfo.card, container, rank);
                    // Tells ROUND_COMPLETE not to destroy these objects, since they now belong to
                    // the local hand.
                    shouldDestroyCard = false;
                }
                startLocalHitCardAnimation();
            }
            else
            {
                startHitCardAnimation();
            }

            if (isOfflineMode)
            {
                List<int> cards = null;
                if (hitPlayerId == offlinePlayers[0].ID)
                {
                    cards = player2;
                }
                else if (hitPlayerId == offlinePlayers[1].ID)
                {
                    cards = player3;
                }
                if (cards != null)
                {
                    // Index 0 is the hit player's id, so the card indexes start at 1 and go into
                    // the hit bot's hand.
                    for (int index = 1; index < results.Length; index++)
                    {

                        cards.Add(results[index]);
                    }
                    cards.Sort();
                }
            }
            playerCards.Sort();

        }
        else if (eventcode == ROUND_COMPLETE)
        {
            // Lets the next setPlayerRank call advance winPlayerIndex again; ranks assigned within
            // one round share a number.
            isAnybodyAlreadyFinished = false;
            int playerid = (int)content;
            logTextView.text += "\nROUND_COMPLETE " + playerid;
            userTouchedCard = null;


            // The player named in the payload leads the next round, so the turn pointer jumps to
            // their seat. If the id is not seated, the pointer is left unchanged.
            for (int i = 0; i < gamePlayers.Length; i++)
            {
                if (gamePlayers[i].ID == playerid)
                {
                    gamePlayerIndex = i;
                    break;
                }

            }
            // Cards left on the table are moved to moveContainer and destroyed after one second,
            // unless HIT_PLAYER gave them to the local player.
            if (shouldDestroyCard)
            {
                foreach (CardInfo cardInfo in thrownCards)
                {
                    cardInfo.card.transform.parent = moveContainer.transform;
                    Destroy(cardInfo.card, 1f);
                }


                if (shouldAnimateRemoveCard)
                {
                    animator.SetBool("move", true);
                }
            }

            // Both flags go back to their defaults so the next round discards its cards unless
            // another hit occurs.
            shouldAnimateRemoveCard = true;
            shouldDestroyCard = true;

            thrownCards.Clear();
            isRoundComplete = true;
            thrownCardTemp = null;

            // Bots have no client of their own, so this client detects an empty bot hand and
            // dispatches the result locally.
            if (isOfflineMode)
            {
                if (player2.Count == 0 && !player2Finished)
                {
                    player2Finished = true;
                    if (gamePlayers.Length == 2)
                    {
                        // With two players left, the bot that emptied its hand wins and the other
                        // seated player is reported second. For example, with seats [bot, 7] the
                        // payload is [bot id, 7].
                        int lastPlayerId = gamePlayers[0].ID == offlinePlayers[0].ID ? gamePlayers[1].ID : gamePlayers[0].ID;
                        int winnerId = offlinePlayers[0].ID;
                        int[] results = new int[] { winnerId, lastPlayerId };
                        OnEvent(GAME_OVER, results, winnerId);

                    }
                    else
                    {

                        // With more players seated, the bot is only reported as finished, and play
                        // continues for the rest.
                        OnEvent(PLAYER_FINISHED_FIRST, offlinePlayers[0].ID, offlinePlayers[0].ID);
                    }
                }
                if (player3.Count == 0 && !player3Finished)
                {
                    player3Finished = true;
                    if (gamePlayers.Length == 2)
                    {
                        int lastPlayerId = gamePlayers[0].ID == offlinePlayers[1].ID ? gamePlayers[1].ID : gamePlayers[0].ID;
                        int winnerId = offlinePlayers[1].ID;
                        int[] results = new int[] { winnerId, lastPlayerId };
                        OnEvent(GAME_OVER, results, winnerId);
                    }
                    else
                    {


                        OnEvent(PLAYER_FINISHED_FIRST, offlinePlayers[1].ID, offlinePlayers[1].ID);
                    }
                }
            }

            // IsUserFinished makes this block run once, even though every later ROUND_COMPLETE
            // also sees an empty hand.
            if (playerCards.Count == 0 && !IsUserFinished)
            {
                IsUserFinished = true;

                winView.SetActive(true);
                winParticle.SetActive(true);

                // gamePlayers still includes the local player here, so a length of 2 means only
                // one opponent is left and the game ends.
                if (gamePlayers.Length == 2)
                {
                    IsGameOver = true;
                    RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
                    raiseEventOptions.Receivers = ReceiverGroup.All;

                    // The win pays the bet once in a three-seat game and twice otherwise; for a
                    // bet of 100 that is 100 or 200 coins.
                    if (maxPlayers == 3)
                    {
                        rewardPlayer((int)LevelManager.getInstance().gameBet);
                    }
                    else
                    {

                        rewardPlayer((int)LevelManager.getInstance().gameBet * 2);
                    }
                    int lastPlayerId = gamePlayers[0].ID == PhotonNetwork.player.ID ? gamePlayers[1].ID : gamePlayers[0].ID;
                    int winnerId = PhotonNetwork.player.ID;
                    int[] results = new int[] { winnerId, lastPlayerId };

                    pushCardButton.gameObject.SetActive(false);
                    // Raised to all receivers including this client, so the local GAME_OVER
                    // handler also runs and sets ranks.
                    PhotonNetwork.RaiseEvent(GAME_OVER, results, true, raiseEventOptions);

                }
                else
                {
                    RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
                    raiseEventOptions.Receivers = ReceiverGroup.All;
                    // Every client, including this one, then removes this player from its seating
                    // array through PLAYER_FINISHED_FIRST.
                    PhotonNetwork.RaiseEvent(PLAYER_FINISHED_FIRST, PhotonNetwork.player.ID, true, raiseEventOptions);
                    rewardPlayer((int)LevelManager.getInstance().gameBet * 2);

                    // The continue panel opens two seconds later, after the win view has had time
                    // to show.
                    Invoke("ShowContinueDialog", 2);

                    LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();
                    if (leaderBoardManager != null)
                    {
                        leaderBoardManager.UpdatePlayerXp(leaderBoardManager.WIN_MATCH_XP);
                    }

                }

            }

        }
        else if (eventcode == GAME_OVER)
        {

            int[] results = (int[])content;
            // Payload is [winner id, other remaining player id]; shorter payloads are ignored.
            if (results == null || results.Length < 2)
            {
                return;
            }
            IsGameOver = true;
            int firstGamePlayerId = results[1];
            int winPlayerId = results[0];

            // In a two-seat game the fixed XP tiers apply. With more seats, firstFinishedPlayer is
            // still 0 if nobody has finished earlier, and then this winner takes the top tier.
            // Otherwise both players drop one tier.
            if (maxPlayers == 2)
            {

                LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();

                if (winPlayerId == PhotonNetwork.player.ID)
                {
                    if (leaderBoardManager != null)
                    {
                        leaderBoardManager.UpdatePlayerXp(leaderBoardManager.WIN_MATCH_XP);
                    }
                }
                else if (firstGamePlayerId == PhotonNetwork.player.ID)
                {
                    if (leaderBoardManager != null)
                    {
                        leaderBoardManager.UpdatePlayerXp(leaderBoardManager.WIN_MATCH_XP_2);
                    }

                }
            }
            else
            {

                LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();

                if (winPlayerId == PhotonNetwork.player.ID)
                {
                    if (leaderBoardManager != null)
                    {
                        leaderBoardManager.UpdatePlayerXp(firstFinishedPlayer == 0 ? leaderBoardManager.WIN_MATCH_XP : leaderBoardManager.WIN_MATCH_XP_2);

                    }
                }
                else if (firstGamePlayerId == PhotonNetwork.player.ID)
                {
                    if (leaderBoardManager != null)
                    {
                        leaderBoardManager.UpdatePlayerXp(firstFinishedPlayer == 0 ? leaderBoardManager.WIN_MATCH_XP_2 : leaderBoardManager.WIN_MATCH_XP_3);
                    }
                }


            }

            // If nobody has been ranked this round, the winner gets the current winPlayerIndex and
            // the index advances. The other player then gets the advanced value without a second
            // increment.
            setPlayerRank(winPlayerId);
            setPlayerRank(firstGamePlayerId);

            // Only the other remaining player hides the push button here. Every other client,
            // including the winner, advances winPlayerIndex once more.
            if (firstGamePlayerId == PhotonNetwork.player.ID)
            {

                pushCardButton.gameObject.SetActive(false);
            }
            else
            {
                winPlayerIndex++;

            }



            showGameOver();

        }
        else if (eventcode == PLAYER_FINISHED_FIRST)
        {

            logTextView.text += "\nPLAYER_FINISHED_FIRST ";
            // Stays 0 if the id is not seated, so the removal below would then drop seat 0.
            int finishedIndex = 0;
            int finishedPlayerId = (int)content;
            // A nonzero value tells the later GAME_OVER handler that someone has already finished,
            // which lowers the XP tiers given there.
            firstFinishedPlayer = finishedPlayerId;
            setPlayerRank(finishedPlayerId);
            for (int i = 0; i < gamePlayers.Length; i++)
            {
                if (gamePlayers[i].ID == finishedPlayerId)
                {
                    finishedIndex = i;
                }
            }

            if (hasPlayerInfo(finishedPlayerId) && gamePlayerInfos[finishedPlayerId] != null)
            {
                Instantiate(cracker, gamePlayerInfos[finishedPlayerId].playerLocation, Quaternion.identity);

                gamePlayerInfos[finishedPlayerId].medalUI.SetActive(true);
                // The medal sprite is chosen by winPlayerIndex after setPlayerRank may have
                // advanced it, offset by 2.
                gamePlayerInfos[finishedPlayerId].medalUI.GetComponent<Image>().sprite = medals[winPlayerIndex - 2];


                AudioManager.getInstance().PlaySound(AudioManager.PLAY_WIN);
            }



            // Shifts every later seat one slot left and nulls the last one. For example, [A,B,C]
            // with B finished becomes [A,C,null].
            for (int i = finishedIndex; i < gamePlayers.Length; i++)
            {
                if (i + 1 < gamePlayers.Length)
                {
                    gamePlayers[i] = gamePlayers[i + 1];
                }
                else
                {
                    gamePlayers[i] = null;
                }
            }

            // Counts seats that are neither null nor id 0; only that many leading entries are
            // copied, so the emptied slots must come last.
            int gamePlayerCount = 0;

            for (int i = 0; i < gamePlayers.Length; i++)
            {
                if (gamePlayers[i] != null && gamePlayers[i].ID != 0)
                {
                    gamePlayerCount++;
                }

            }
            GamePlayer[] temp = new GamePlayer[gamePlayerCount];
            for (int j = 0; j < gamePlayerCount; j++)
            {
                temp[j] = gamePlayers[j];
            }
            gamePlayers = temp;
            logTextView.text += "Player Turn: " + isPlayerTurn;
            // If the finished player was the one due to move, the pointer now lands on the seat
            // that slid into their place, wrapping to 0 if they were last.
            if (finishedIndex == gamePlayerIndex)
            {
                gamePlayerIndex = gamePlayerIndex % gamePlayers.Length;
                // Only the client whose turn flag is set re-raises the turn prompt, so the next
                // player is prompted once rather than by every client.
                if (isPlayerTurn)
                {


                    RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
                    raiseEventOptions.Receivers = ReceiverGroup.All;

                    PhotonNetwork.RaiseEvent(PUSH_CARD, gamePlayers[gamePlayerIndex].ID, true, raiseEventOptions);

                }
            }
            else
            {
                // A removed seat before the pointer shifts the current player down one slot, so
                // the pointer follows them. For example, pointer 2 becomes 1 when seat 0 finishes.
                if (gamePlayerIndex > finishedIndex)
                    gamePlayerIndex--;
            }

        }
        else if (eventcode == IS_DRAW)
        {
            logTextView.text += "\n IS_DRAW";
            int[] suitsNotAvailableCount = (int[])content;
            // The draw check only runs for a local player who is still in and holds at most three
            // cards.
            if (playerCards.Count <= 3 && !IsUserFinished)
            {
                handleIsDraw(suitsNotAvailableCount);
            }
        }

        else if (eventcode == GAME_DRAW)
        {
            handleDraw();

        }
        else if (eventcode == SEND_MESSAGE)
        {
            ChatMessage((string)content, senderid);

        }

        else if (eventcode == OFFLINE_EVENT)
        {
            Debug.LogError("Offline event");
        }

        else
        {
            handleUnoEvent(eventcode, content, senderid);
        }
    }

    /// <summary>
    /// Gives a player the current winPlayerIndex as rank, then advances the index only for the
    /// first call since the last ROUND_COMPLETE. Players ranked in the same round therefore share a
    /// rank, and unseated ids still count toward that advance.
    /// </summary>
    private void setPlayerRank(int playerId)
    {
        GamePlayerInfo gamePlayerInfo = hasPlayerInfo(playerId) ? gamePlayerInfos[playerId] : null;

        if (gamePlayerInfo != null)
        {


            gamePlayerInfo.rank = winPlayerIndex;


        }

        if (!isAnybodyAlreadyFinished)
        {
            winPlayerIndex++;
        }

        isAnybodyAlreadyFinished = true;
    }

    /// <summary>
    /// Assigns ranks to leaving players counting down from lostPlayerIndex, which handleGameStarted
    /// sets to maxPlayers. The first leaver gets the last place and the next one the place above
    /// it.
    /// </summary>
    private void setLeftPlayerRank(int playerId)
    {
        if (gamePlayerInfos == null)
        {
            return;
        }
        GamePlayerInfo gamePlayerInfo = hasPlayerInfo(playerId) ? gamePlayerInfos[playerId] : null;

        if (gamePlayerInfo != null)
        {


            gamePlayerInfo.rank = lostPlayerIndex;

            // The decrement happens only for a seated player, so an unknown id does not use up a
            // place.
            lostPlayerIndex--;
        }
    }

    /// <summary>
    /// Records the win in wonCoins and adds it to the stored "coins" balance. That balance starts
    /// at 10000 when no value is saved, so a first win of 200 stores 10200.
    /// </summary>
    private void rewardPlayer(int coins)
    {
        wonCoins = coins;
        int totalCoins = PlayerPrefs.GetInt("coins", 10000);
        totalCoins += coins;
        PlayerPrefs.SetInt("coins", totalCoins);


        LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();
        if (leaderBoardManager != null)
        {
            leaderBoardManager.UpdatePlayerCoins(totalCoins);
        }
    }
    /// <summary>
    /// Takes the table bet off the stored "coins" balance at game start; nothing here checks that
    /// the balance covers the bet.
    /// </summary>
    private void deductBetCoins()
    {
        int totalCoins = PlayerPrefs.GetInt("coins", 10000);
        totalCoins -= (int)LevelManager.getInstance().gameBet;
        PlayerPrefs.SetInt("coins", totalCoins);

        LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();
        if (leaderBoardManager != null)
        {
            leaderBoardManager.UpdatePlayerCoins(totalCoins);
        }
    }

    void ShowContinueDialog()
    {

        continuePanel.SetActive(true);

    }

    /// <summary>
    /// Compares the received suit counts with the local hand's suit counts. The game is declared
    /// drawn only when no suit has cards on both sides.
    /// </summary>
    private void handleIsDraw(int[] suitsNotAvailableCount)
    {
        int[] suitsArray = getSuitsArray();
        // Both arrays must be in the clubs, diamonds, hearts, spades order that getSuitsArray
        // produces, or the products below pair the wrong suits.
        if (suitsNotAvailableCount == null || suitsNotAvailableCount.Length < suitsArray.Length)
        {
            return;
        }
        int sharedSuitCards = 0;
        for (int i = 0; i < suitsArray.Length; i++)
        {
            // Each term is nonzero only for a suit both sides hold. For example, [0,1,0,1] against
            // [2,0,1,0] sums to 0, which means a draw.
            sharedSuitCards += suitsArray[i] * suitsNotAvailableCount[i];
        }
        // The master also receives its own IS_DRAW, but its own counts squared add to more than
        // zero while it holds cards, so it does not declare a draw from them.
        if (sharedSuitCards == 0)
        {

            handleDraw();
            // Raised with default options, so this client shows the draw view through the direct
            // call above and other clients show it through GAME_DRAW.
            PhotonNetwork.RaiseEvent(GAME_DRAW, null, true, null);
        }
    }

    private void handleDraw()
    {
        IsGameOver = true;
        drawView.gameObject.SetActive(true);

    }

    /// <summary>
    /// Master only: after a hit, the hit player closes the round and leads the next one.
    /// ROUND_COMPLETE is raised first so that the table is cleared and the turn pointer reset
    /// before the new turn prompt.
    /// </summary>
    private void doMoveAfterHit()
    {
        if (PhotonNetwork.isMasterClient)
        {
            RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
            raiseEventOptions.Receivers = ReceiverGroup.All;
            PhotonNetwork.RaiseEvent(ROUND_COMPLETE, hitPlayerId, true, raiseEventOptions);
            raiseEventOptions = new RaiseEventOptions();
            raiseEventOptions.Receivers = ReceiverGroup.All;
            PhotonNetwork.RaiseEvent(PUSH_CARD, hitPlayerId, true, raiseEventOptions);
        }
    }


    private void givePlayerXp(int xp)
    {
        LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();
        if (leaderBoardManager != null)
        {
            leaderBoardManager.UpdatePlayerXp(xp);
        }
    }


    /// <summary>
    /// Sets up the table when the game starts. It charges the bet, takes the first mover from the
    /// payload, and maps each seated player to an on-screen view relative to the local player's
    /// seat.
    /// </summary>
    private void handleGameStarted(object content)
    {
        // Rank numbering for players who leave starts from the last place.
        lostPlayerIndex = maxPlayers;
        searchingPanel.SetActive(false);
        shareRoomIdPanel.SetActive(false);
        AudioManager.getInstance().StopSound(AudioManager.PLAY_TICK);
        deductBetCoins();
        stopPlayerTickers();

        IsGameStarted = true;
        // The payload is the seat index of the first mover within gamePlayers.
        gamePlayerIndex = (int)content;
        logTextView.text += "\nGAME_STARTED " + gamePlayerIndex;
        chatButton.SetActive(true);

        if (maxPlayers == 2)
        {

            this.dealMessage.text = "All cards are not distributed \nin a 2-player game";
            this.dealAnimator.SetTrigger("move");
        }

        thrownCards = new List<CardInfo>();
        // Only the local player's seat matters; views are laid out around it, and the loop stops
        // after it is found. If the local id is not seated, gamePlayerInfos is left as it was.
        for (int originalIndex = 0; originalIndex < gamePlayers.Length; originalIndex++)
        {
            if (gamePlayers[originalIndex].ID == PhotonNetwork.player.ID)
            {
                // The map is keyed by player id; the local player always uses the bottom loader,
                // picture, chat bubble and medal.
                gamePlayerInfos = new Dictionary<int, GamePlayerInfo>();

                chatMessageBottom.GetComponent<Animator>().enabled = true;
                GamePlayerInfo gamePlayerInfo = new GamePlayerInfo(getPlayerName(PhotonNetwork.player.ID), this.bottomCenterLoader, this.profilePic, chatMessageBottom, bottomMedal);
                gamePlayerInfos.Add(PhotonNetwork.player.ID, gamePlayerInfo);
                locationLeft.SetActive(true);


                for (int i = 0; i < this.maxPlayers; i++)
                {
                    // This is the seat offset from the local player modulo maxPlayers. For
                    // example, with 4 seats and the local player at seat 1, seats 0, 2 and 3 map
                    // to views 3, 1 and 2, so view 0 is never given to an opponent.
                    int nextGamePlayerIndex = (i + (this.maxPlayers - 1) * originalIndex) % this.maxPlayers;

                    // Seats within maxPlayers that have no player get their view hidden.
                    if (i < gamePlayers.Length && gamePlayers[i] != null)
                    {

                        if (i != originalIndex)
                        {
                            GamePlayerView playerView = playerViews[nextGamePlayerIndex] as GamePlayerView;
                            playerView.playerCardLocation.gameObject.SetActive(true);
                            gamePlayerInfo = new GamePlayerInfo(getPlayerName(gamePlayers[i].ID), playerView.loader, playerView.pic, playerView.playerLocation, playerView.playerCardLocation, playerView.disconnectUI, playerView.chatMessageUI, playerView.medalUI);
                            gamePlayerInfos.Add(gamePlayers[i].ID, gamePlayerInfo);

                            playerView.name.text = gamePlayerInfo.playerName;
                            playerView.profileAnim.enabled = false;
                            playerView.pic.gameObject.SetActive(true);
                            setProfilePicture(getPhotonPlayer(gamePlayers[i].ID), playerView.pic);

                        }
                    }
                    else
                    {
                        GamePlayerView playerView = playerViews[nextGamePlayerIndex] as GamePlayerView;
                        playerView.view.SetActive(false);
                    }
                }
                // Views beyond the table size are hidden and reset, so leftovers from larger
                // tables do not show.
                for (int index = this.maxPlayers; index < playerViews.Length; index++)
                {
                    GamePlayerView playerView = playerViews[index] as GamePlayerView;

                    playerView.view.SetActive(false);
                    playerView.disconnectUI.SetActive(true);
                    playerView.pic.gameObject.SetActive(true);
                    playerView.name.text = string.Empty;
                    playerView.profileAnim.enabled = false;
                    playerView.disconnectUI.transform.GetChild(0).gameObject.SetActive(false);
                }
                break;
            }
        }
    }

    private void setOfflinePlayerPicture(Image profile, OfflinePlayer player)
    {

        // Offline avatars are looked up at avatarId shifted by one.
        profile.sprite = avatars[player.avatarId + 1];
    }

    /// <summary>
    /// Sets a profile picture from the player's "pic" custom property. A value containing "Empty"
    /// selects a built-in avatar, any other non-empty value is passed to loadFacebookProfile, and
    /// offline bots without the property use their avatar ids.
    /// </summary>
    private void setProfilePicture(PhotonPlayer player, Image profile)
    {

        if (player != null)
        {

            Hashtable customProperties = player.CustomProperties;
            string url = (string)customProperties["pic"];
            if (!string.IsNullOrEmpty(url))
            {
                if (url.Contains("Empty"))
                {
                    // The text after the first ':' is parsed as an avatar index; for example,
                    // "Empty:3" selects avatars[3], and out-of-range indexes leave the picture
                    // unchanged.
                    string[] parts = url.Split(':');
                    int id = int.Parse(parts[1]);
                    if (id >= 0 && id < avatars.Length)
                    {
                        profile.sprite = avatars[id];
                    }
                }
                else
                {

                    loadFacebookProfile(url, profile);
                }
            }
            else if (isOfflineMode)
            {
                if (player.ID == offlinePlayers[0].ID)
                {
                    profile.sprite = avatars[firstOfflinePlayer.avatarId + 1];
                }
                else if (player.ID == offlinePlayers[1].ID)
                {
                    profile.sprite = avatars[secondOfflinePlayer.avatarId + 1];
                }


            }
        }

    }
    private void stopPlayerTickers()
    {
        profilePicTopLeft.gameObject.SetActive(true);
        profileTopLeftAnim.enabled = false;
        topLeftName.text = string.Empty;
        profilePicTopRight.gameObject.SetActive(true);
        profileTopRightAnim.enabled = false;
        topRightName.text = string.Empty;
    }
    /// <summary>
    /// Looks the id up among unoOfflinePlayers first, then among room players, and returns an empty
    /// string if neither has it.
    /// </summary>
    private string getPlayerName(int playerId)
    {
        if (unoOfflinePlayers.ContainsKey(playerId))
        {
            return unoOfflinePlayers[playerId].name;
        }
        foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
        {
            if (photonPlayer.ID == playerId)
            {
                return photonPlayer.NickName;
            }
        }
        return string.Empty;
    }


    /// <summary>
    /// Searches the room's players first and, only in offline mode, the offline players; it returns
    /// null when neither list has the id.
    /// </summary>
    private PhotonPlayer getPhotonPlayer(int playerId)
    {
        foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
        {
            if (photonPlayer.ID == playerId)
            {
                return photonPlayer;
            }
        }
        if (isOfflineMode)
        {
            foreach (PhotonPlayer photonPlayer in offlinePlayers)
            {
                if (photonPlayer.ID == playerId)
                {
                    return photonPlayer;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Maps a card's suit to its hand container, defaulting to the spade container for any suit not
    /// listed.
    /// </summary>
    private GameObject getCardContainer(Card card)
    {
        GameObject container = spadeContainer;
        switch (card.suit)
        {
            case Card.Suit.SPADE:
                container = spadeContainer;
                break;
            case Card.Suit.CLUB:
                container = clubesContainer;
                break;
            case Card.Suit.DIAMOND:
                container = diamondContainer;
                break;
            case Card.Suit.HEART:
                container = heartContainer;
                break;
        }
        return container;
    }

    /// <summary>
    /// Inserts a collected card into its suit container by value and recomputes the stacked
    /// position of every card there. Cards being collected get their targets stored in
    /// hitCardLocations instead of being moved. The depth argument is not read by this method.
    /// </summary>
    private void reorderCards(GameObject cardThrown, GameObject parentContainer, int depth)
    {
        Card card = cardThrown.GetComponent<Card>();
        int childCount = parentContainer.transform.childCount;
        int siblingIndex = 0;
        int lowerCardIndex = 0;
        bool isLowestCard = true;
        // Children are kept in descending value order, so the card goes in front of the first
        // child with a lower value, or last if there is none.
        for (int index = 0; index < childCount; ++index)
        {
            Card childCard = parentContainer.transform.GetChild(index).GetComponent<Card>();
            if (card.value > childCard.value)
            {
                isLowestCard = false;
                lowerCardIndex = index;
                break;
            }
            ++siblingIndex;
        }
        cardThrown.transform.SetSiblingIndex(siblingIndex);
        if (!isLowestCard)
        {
            for (int index = lowerCardIndex + 1; index < childCount; ++index)
            {
                ++siblingIndex;
                parentContainer.transform.GetChild(index).transform.SetSiblingIndex(siblingIndex);
            }
        }
        // Each child's slot is (0, index * CARD_VERTICAL_OFFSET, index); for example, the third
        // child sits at y = 2 * CARD_VERTICAL_OFFSET with z = 2.
        for (int index = 0; index < childCount; ++index)
        {
            var newChild = parentContainer.transform.GetChild(index).gameObject;
            Card childCard = newChild.GetComponent<Card>();
            if (childCard.suit == card.suit && childCard.value == card.value)
            {
                // The inserted card's own slot is recorded so that its move can be animated rather
                // than applied at once.
                hitCardLocations.Add(cardThrown, new Vector3(0.0f, index * CARD_VERTICAL_OFFSET, index));
            }
            else
            {

                GameObject hitCard = null;
                // Cards picked up earlier in this same hit are matched by suit and value, and
                // their recorded targets are updated to the new slots.
                foreach (var item in hitCardLocations)
                {
                    Card keyCard = item.Key.GetComponent<Card>();
                    if (keyCard.suit == childCard.suit && keyCard.value == childCard.value)
                    {
                        hitCard = item.Key;
                        break;
                    }
                }
                if (hitCard != null)
                {
                    hitCardLocations[hitCard] = new Vector3(0.0f, index * CARD_VERTICAL_OFFSET, index);
                }
                else
                {
                    // Cards already in the hand are moved directly to their new slot.
                    newChild.transform.localPosition = new Vector3(0.0f, index * CARD_VERTICAL_OFFSET, index);

                }

            }
        }
    }

    /// <summary>
    /// Appends the card to the round and advances the turn pointer with wrap-around; for example,
    /// with 3 seats, index 2 becomes 0.
    /// </summary>
    private void handlePushedCard(CardInfo card)
    {
        thrownCards.Add(card);
        gamePlayerIndex++;
        gamePlayerIndex = gamePlayerIndex % gamePlayers.Length;
    }

    /// <summary>
    /// Master only: decides what follows the latest thrown card. If it breaks suit, the highest
    /// card played before it marks the hit player. If every seat has followed suit, the highest
    /// card takes the round. Otherwise the next seat is prompted.
    /// </summary>
    private void handleWhoShouldMoveNextCard()
    {

        if (PhotonNetwork.isMasterClient)
        {
            Debug.LogError("handleWhoShouldMoveNextCard:" + thrownCards.Count + "  gamePlayers.Length:" + gamePlayers.Length);
            if (thrownCards.Count > 1)
            {
                // The latest card is compared with the card just before it; a different suit ends
                // the round with a hit.
                if (thrownCards[thrownCards.Count - 2].card.GetComponent<Card>().suit != thrownCard.GetComponent<Card>().suit)
                {

                    CardInfo cardInfo = null;

                    // The loop stops before the last card, so the off-suit card never counts. Ties
                    // keep the earlier card, because only a strictly higher value replaces it.
                    for (int i = 0; i < thrownCards.Count - 1; i++)
                    {
                        if (cardInfo == null)
                        {
                            cardInfo = thrownCards[i];
                        }
                        else
                        {
                            if (cardInfo.card.GetComponent<Card>().value < thrownCards[i].card.GetComponent<Card>().value)
                            {
                                cardInfo = thrownCards[i];
                            }

                        }
                    }

                    // Offline bots track suits by player: the one who broke suit is marked as
                    // lacking the led suit, and the hit player is marked as now holding the
                    // breaking card's suit.
                    if (isOfflineMode)
                    {
                        CardInfo lastThrownCard = thrownCards[thrownCards.Count - 1];
                        CardInfo secondLastThrownCard = thrownCards[thrownCards.Count - 2];
                        Card card = secondLastThrownCard.card.GetComponent<Card>();
                        if (lastThrownCard.playerId == PhotonNetwork.player.ID)
                        {
                            player1Memory[card.suit] = false;
                            Debug.LogError("P1:" + card.suit + ":" + player1Memory[card.suit]);
                        }
                        else if (lastThrownCard.playerId == offlinePlayers[0].ID)
                        {
                            player2Memory[card.suit] = false;
                            Debug.LogError("P2:" + card.suit + ":" + player2Memory[card.suit]);
                        }
                        else
                        {
                            player3Memory[card.suit] = false;
                            Debug.LogError("P3:" + card.suit + ":" + player3Memory[card.suit]);
                        }
                        card = lastThrownCard.card.GetComponent<Card>();
                        if (cardInfo.playerId == PhotonNetwork.player.ID)
                        {
                            player1Memory[card.suit] = true;
                            Debug.LogError("P1:" + card.suit + ":" + player1Memory[card.suit]);
                        }
                        else if (cardInfo.playerId == offlinePlayers[0].ID)
                        {
                            player2Memory[card.suit] = true;
                            Debug.LogError("P2:" + card.suit + ":" + player2Memory[card.suit]);
                        }
                        else
                        {
                            player3Memory[card.suit] = true;
                            Debug.LogError("P3:" + card.suit + ":" + player3Memory[card.suit]);
                        }
                    }


                    RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
                    raiseEventOptions.Receivers = ReceiverGroup.All;
                    // Payload is [hit player id, every thrown card index in throw order], matching
                    // the layout the HIT_PLAYER handler reads.
                    int[] results = new int[thrownCards.Count + 1];
                    results[0] = cardInfo.playerId;
                    for (int i = 0; i < thrownCards.Count; i++)
                    {
                        results[i + 1] = getCardIndexFromPlayingCards(thrownCards[i].card.GetComponent<Card>());
                    }
                    PhotonNetwork.RaiseEvent(HIT_PLAYER, results, true, raiseEventOptions);

                    // With one or two cards left and at most two seats, the master also sends its
                    // own suit counts so that the other client can check for a draw.
                    if (playerCards.Count <= 2 && playerCards.Count > 0 && gamePlayers.Length <= 2)
                    {
                        int[] suitsArray = getSuitsArray();
                        PhotonNetwork.RaiseEvent(IS_DRAW, suitsArray, true, raiseEventOptions);

                    }
                    return;
                }
                // A full round in one suit: the highest value takes the round and leads the next
                // one, and ROUND_COMPLETE is raised before the turn prompt.
                if (thrownCards.Count == gamePlayers.Length)
                {
                    CardInfo cardInfo = null;

                    for (int i = 0; i < thrownCards.Count; i++)
                    {
                        if (cardInfo == null)
                        {
                            cardInfo = thrownCards[i];
                        }
                        else
                        {
                            if (cardInfo.card.GetComponent<Card>().value < thrownCards[i].card.GetComponent<Card>().value)
                            {
                                cardInfo = thrownCards[i];
                            }

                        }
                    }
                    RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
                    raiseEventOptions.Receivers = ReceiverGroup.All;
                    PhotonNetwork.RaiseEvent(ROUND_COMPLETE, cardInfo.playerId, true, raiseEventOptions);
                    raiseEventOptions = new RaiseEventOptions();
                    raiseEventOptions.Receivers = ReceiverGroup.All;
                    PhotonNetwork.RaiseEvent(PUSH_CARD, cardInfo.playerId, true, raiseEventOptions);
                    return;
                }

                RaiseEventOptions raiseEventOptions1 = new RaiseEventOptions();
                raiseEventOptions1.Receivers = ReceiverGroup.All;
                // gamePlayerIndex was already advanced by handlePushedCard, so this prompts the
                // seat after the card's thrower.
                PhotonNetwork.RaiseEvent(PUSH_CARD, gamePlayers[gamePlayerIndex].ID, true, raiseEventOptions1);
                return;
            }

            // With no more than one card thrown, play just moves to the next seat, unless the game
            // has ended.
            if (IsGameOver)
            {
                return;
            }

            RaiseEventOptions raiseEventOptions2 = new RaiseEventOptions();
            raiseEventOptions2.Receivers = ReceiverGroup.All;
            PhotonNetwork.RaiseEvent(PUSH_CARD, gamePlayers[gamePlayerIndex].ID, true, raiseEventOptions2);


        }


    }

    /// <summary>
    /// Counts the local hand by suit and returns the counts in the order clubs, diamonds, hearts,
    /// spades; for example, two clubs and one spade give [2,0,0,1].
    /// </summary>
    private int[] getSuitsArray()
    {
        int[] suitCount = new int[4];
        int spades = 0;
        int clubs = 0;
        int hearts = 0;
        int diamonds = 0;
        foreach (int gameCard in playerCards)
        {
            Card card = gameCards[gameCard].GetComponent<Card>();
            switch (card.suit)
            {
                case Card.Suit.SPADE:
                    ++spades;
                    break;
                case Card.Suit.CLUB:
                    ++clubs;
                    break;
                case Card.Suit.HEART:
                    ++hearts;
                    break;
                case Card.Suit.DIAMOND:
                    ++diamonds;
                    break;
            }
        }
        suitCount[0] = clubs;
        suitCount[1] = diamonds;
        suitCount[2] = hearts;
        suitCount[3] = spades;
        return suitCount;
    }

    /// <summary>
    /// Spawns a copy of the played card at the player's location and aims it at their card slot. It
    /// also stores the instance in both thrownCard and thrownCardTemp, which PUSHED_CARD and
    /// IsInteractable read.
    /// </summary>
    private void createAndAnimatePushedCard(int gamecard, int playerId)
    {

        this.thrownCardTemp = this.thrownCard = Instantiate(gameCards[gamecard], gamePlayerInfos[playerId].playerLocation, Quaternion.identity);
        this.cardDestinationLocation = gamePlayerInfos[playerId].playerCardLocation.position;
        startNetworkedPlayerPushCardAnimation();
    }

    /// <summary>
    /// Coroutine that lays the hand into the suit containers one card at a time, 0.05 seconds
    /// apart; the rank passed along is the index modulo 13.
    /// </summary>
    public System.Collections.IEnumerator distributeCards()
    {

        foreach (int cardIndex in playerCards)
        {
            GameObject gamecard = gameCards[cardIndex];
            Card card = gamecard.GetComponent<Card>();
            switch (card.suit)
            {
                case Card.Suit.SPADE:
                    addSpadeSuits(gamecard, spadeContainer, cardIndex - (cardIndex / 13) * 13, cardIndex);
                    break;
                case Card.Suit.DIAMOND:
                    addSpadeSuits(gamecard, diamondContainer, cardIndex - (cardIndex / 13) * 13, cardIndex);
                    break;
                case Card.Suit.CLUB:
                    addSpadeSuits(gamecard, clubesContainer, cardIndex - (cardIndex / 13) * 13, cardIndex);
                    break;
                case Card.Suit.HEART:
                    addSpadeSuits(gamecard, heartContainer, cardIndex - (cardIndex / 13) * 13, cardIndex);
                    break;
            }
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Used for every suit. It instantiates a copy of the card in the container and stacks it above
    /// the cards already there.
    /// </summary>
    private void addSpadeSuits(GameObject gamecard, GameObject parentContainer, int rank, int cardIndex)
    {
        var childCount = parentContainer.transform.childCount;
        var newCard = GameObject.Instantiate(gamecard, parentContainer.transform.position, Quaternion.identity);
        newCard.transform.parent = parentContainer.transform;
        // The height comes from the number of cards already present, and the depth is rank + 1;
        // for example, the fourth card with rank 5 sits at y = 3 * CARD_VERTICAL_OFFSET, z = 6.
        newCard.transform.localPosition = new Vector3(0, childCount * CARD_VERTICAL_OFFSET, rank + 1);

        instantiatedCards.Add(newCard);
    }

    private void logData(string log)
    {
    }

    /// <summary>
    /// Valid indexes run from 0 to gameCards.Length - 1.
    /// </summary>
    private bool isGameCardIndex(int index)
    {
        return index >= 0 && index < gameCards.Length;
    }

    /// <summary>
    /// Also false before handleGameStarted has created the map.
    /// </summary>
    private bool hasPlayerInfo(int playerId)
    {
        return gamePlayerInfos != null && gamePlayerInfos.ContainsKey(playerId);
    }

    /// <summary>
    /// Compares object references, so a copy of the same card does not match.
    /// </summary>
    private bool isThrownCard(GameObject card)
    {
        if (thrownCards.Count > 0)
        {
            foreach (CardInfo cardInfo in thrownCards)
            {
                if (cardInfo.card == card)
                {
                    return true;
                }
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// A card can be played only on the local turn, and it must match the suit of the round's
    /// latest card whenever the hand holds that suit. With no card on the table, any card is
    /// allowed.
    /// </summary>
    private bool IsInteractable(GameObject touchedCard)
    {
        if (!isPlayerTurn)
        {
            return false;
        }
        if (thrownCardTemp != null)
        {
            Card card = touchedCard.GetComponent<Card>();
            Card thrown = thrownCardTemp.GetComponent<Card>();
            if (userHasThisSuit(thrown) && card.suit != thrown.suit)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks the hand by suit alone; the card's value is ignored.
    /// </summary>
    private bool userHasThisSuit(Card card)
    {
        foreach (int playerCard in playerCards)
        {
            Card userCard = gameCards[playerCard].GetComponent<Card>();
            if (userCard.suit == card.suit)

            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only the master acts: it closes the room to new players and fills the seats with offline
    /// players.
    /// </summary>
    private void onlinePlayersNotFound()
    {
        Debug.LogError("onlinePlayersNotFound");
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }
        PhotonNetwork.room.IsVisible = false;
        PhotonNetwork.room.IsOpen = false;
        Debug.LogError("adding offline players");
        AddOfflinePlayer();
    }
}
