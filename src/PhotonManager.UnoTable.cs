/*
 * Runs an UNO table over Photon PUN: the game-over ranking screens, wild-card confirmation, UNO
 * declarations and challenges, cards drawn from the deck, the bot's choice of move, and where
 * every hand sits on screen. Game actions go out as Photon events raised to ReceiverGroup.All, so
 * the sending client receives its own event too, and some steps run only on the master client:
 * fines, announcing the next turn and highlight after a draw, and an immediate challenge when a
 * bot's turn is current. Turn state is shared through fields such as unoPlayers,
 * unoGamePlayerIndex, unoPlayersCard and the highlights array, whose slot 0 holds a player, slot 1
 * a colour and slot 3 a value. Layout methods either set a card's local transform at once or store
 * a target in drawnCards or horizontalCards for the animation code to apply. Hands are drawn as
 * flattened arcs whose height is sqrt(distance² − offset²)/1.8, and each card turns 5 degrees from
 * the one before.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using System;

public partial class PhotonManager : Photon.PunBehaviour, IPunTurnManagerCallbacks
{
    #region UNO

    /// <summary>
    /// Treats whoever is at index 0 of unoPlayers when it runs as fourth place, and removes that id
    /// from the list at the end; an empty list makes the index read throw. Which player that is
    /// depends on what the calls before it in GameOver have left in the list. When fourth place is
    /// the local player, it shows zero coins, offers the reward-video UI and adds WIN_MATCH_XP_4
    /// through the leaderboard if that manager exists.
    /// </summary>
    void showFourthWinner()
    {
        int playerId = unoPlayers[0];

        if (playerId == PhotonNetwork.player.ID)
        {
            int coins = 0;
            unoCoins.text = coins.ToString();
            ShowRewardVideoUI();
        }
        if (LeaderBoardManager.getInstance() != null)
        {
            if (playerId == PhotonNetwork.player.ID)
            {
                int xp = LeaderBoardManager.getInstance().WIN_MATCH_XP_4;
                LeaderBoardManager.getInstance().UpdatePlayerXp(xp);
                unoXps.text = xp.ToString();
            }
        }
        if (gamePlayerInfos.ContainsKey(playerId))
        {
            GamePlayerInfo gamePlayerInfo = gamePlayerInfos[playerId];
            GameObject winnersView = gamePlayerInfo.view;
            // fourthWinnerRect is assigned before the animation starts; a player with no entry in
            // gamePlayerInfos gets no animation but is still removed below.
            fourthWinnerRect = winnersView.GetComponent<RectTransform>();

            startAnimateFourthWinner();
        }
        unoPlayers.Remove(playerId);
    }

    /// <summary>
    /// Marks the match over, hides the quit menu and chat, and shows the shared game-over UI and
    /// rank slots; the UNO result panel follows after SHOW_GAME_OVER_SCREEN seconds, while the rank
    /// displays are filled at once. playerId goes only to the first and second winner methods.
    /// </summary>
    private void GameOver(int playerId)
    {
        IsGameOver = true;
        AudioManager.getInstance().PlaySound(AudioManager.GAME_OVER);
        quitMenu.gameObject.SetActive(false);
        chatButton.SetActive(false);
        foreach (GameObject winnerObject in UnogameOverRanks)
        {
            winnerObject.SetActive(true);
        }
        gameOverPanel.SetActive(true);
        gameOverParticle.SetActive(true);
        // Invoke finds the method by its string name, so renaming showUnoGameOver without changing
        // this string stops the panel from appearing, with no compile error.
        Invoke("showUnoGameOver", SHOW_GAME_OVER_SCREEN);
        // The four rank calls run in this order; showFourthWinner reads and removes unoPlayers[0],
        // so its result depends on what the earlier calls leave in the list.
        showFirstWinner(playerId);
        showSecondWinner(playerId);
        showThirdWinner();
        showFourthWinner();
    }

    private void showUnoGameOver()
    {
        UnogameOverParticle.SetActive(true);
        unoGameOverPanel.SetActive(true);
    }

    /// <summary>
    /// Turns off the player's turn highlight and, when a turn loader is running, refills it to 1
    /// and drops the reference. The null check lets this run after the loader has already been
    /// cleared; playerId must be a key of gamePlayerInfos.
    /// </summary>
    private void resetPlayerHighlighter(int playerId)
    {
        gamePlayerInfos[playerId].highlighter.SetActive(false);
        if (currentLoader != null)
        {
            currentLoader.fillAmount = 1;
            currentLoader = null;
        }
    }

    /// <summary>
    /// Confirms the pending wild card: it closes the confirmation panel, moves the matching local
    /// card view into the discard pile and opens the colour selector for it. wilcardCard must be
    /// set before this is called; it is read once, then cleared, and isDrawFourWildCard records
    /// whether it is a DRAW_FOUR.
    /// </summary>
    public void MoveWildCard()
    {
        wildCardConfirmPanel.SetActive(false);
        Card cardComponent, currentCard = wilcardCard.GetComponent<Card>();
        // The Card component was already read into currentCard, so clearing the field here does
        // not affect the search below.
        wilcardCard = null;
        isDrawFourWildCard = currentCard.cardValue == Card.UnoCardValue.DRAW_FOUR;
        // Takes the first entry whose value and colour match the drawn wild. Identical
        // duplicates resolve to whichever comes first in enumeration.
        foreach (KeyValuePair<int, GameObject> single in instantiatedUnoCards)
        {
            cardComponent = single.Value.GetComponent<Card>();
            // If no entry matches, the panel is still closed and the field cleared, but no card
            // moves and no colour selector opens.
            if (cardComponent.cardValue == currentCard.cardValue &&
                cardComponent.cardColor == currentCard.cardColor)
            {
                // Assigning transform.parent keeps the card's world position, so it changes
                // container without jumping on screen.
                single.Value.transform.parent = discardContainer.transform;
                showColorSelector(single.Key, single.Value);
                break;
            }
        }
    }

    /// <summary>
    /// Declines to play the pending wild card: a KEEP_WILD_CARD event carrying lastPlayerId goes to
    /// every client, and the card returns to the local position saved in wildcardLastTransform.
    /// </summary>
    public void KeepWildCard()
    {
        RaiseEventOptions options = new RaiseEventOptions();
        // ReceiverGroup.All includes the sender, and the true argument makes the event reliable.
        options.Receivers = ReceiverGroup.All;
        PhotonNetwork.RaiseEvent(KEEP_WILD_CARD, lastPlayerId, true, options);

        wildCardConfirmPanel.SetActive(false);
        // wilcardCard is used before it is set to null, so these two lines keep this order; with
        // no pending card this line has nothing to move.
        wilcardCard.transform.localPosition = wildcardLastTransform;
        wilcardCard = null;
    }

    /// <summary>
    /// True only when the player holds exactly one card and that card can go on the highlighted
    /// card: same colour, same value, or wild. Any other hand size, zero included, returns false.
    /// Slots 1 and 3 match the colour and value slots of the cardInfo array raised as
    /// HIGHLIGHT_CARD in handleDrawnCards.
    /// </summary>
    private bool isLastMoveableCards(int playerId)
    {
        int colorId = highlights[1];
        int valueId = highlights[3];
        Card card;
        List<int> cards = unoPlayersCard[playerId];
        if (cards.Count == 1)
        {
            foreach (int cardId in cards)
            {
                card = unoCardsViews[cardId].GetComponent<Card>();
                if ((int)card.cardColor == colorId || (int)card.cardValue == valueId || isWildCard(card))
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Reacts only when a player is down to one card. If challengeUnoPlayerId already equals
    /// playerId, that player declared UNO through SayUNOClicked, so the id goes back to -999 and no
    /// challenge opens. Otherwise the player becomes challengeable: when the seat at the current
    /// turn index is a bot and this is the master client, the challenge is raised at once; in every
    /// other case, on any client but the player's own, the challenge button shows for five seconds.
    /// </summary>
    void CanChallengeUnoPlayer(int playerId, List<int> cards)
    {
        if (cards.Count == 1)
        {
            if (challengeUnoPlayerId != playerId)
            {
                challengeUnoPlayerId = playerId;
                // The bot check looks at the seat at unoGamePlayerIndex, not at playerId.
                if (IsPlayerBot(unoPlayers[unoGamePlayerIndex]) && PhotonNetwork.isMasterClient)
                {
                    ChallengeUnoPlayer();
                }
                else if (playerId != PhotonNetwork.player.ID)
                {
                    challengeButton.SetActive(true);
                    // Invoke calls HideChallengeButton by name after 5 seconds, so the window
                    // closes by itself; the string must match the method name.
                    Invoke("HideChallengeButton", 5);
                }
            }
            else
            {
                challengeUnoPlayerId = -999;
            }
        }
    }

    /// <summary>
    /// Only the master client draws the two penalty cards, so they are taken from the deck once,
    /// and every client, the master included, receives FINE_PLAYER. The payload puts the fined
    /// player's id at index 0 followed by the drawn card ids, the layout handleDrawnCards reads.
    /// </summary>
    void FinePlayer(int playerId)
    {
        if (PhotonNetwork.isMasterClient)
        {
            List<int> drawnCardIds = drawTwoCards();
            drawnCardIds.Insert(0, playerId);
            RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
            raiseEventOptions.Receivers = ReceiverGroup.All;
            PhotonNetwork.RaiseEvent(FINE_PLAYER, drawnCardIds.ToArray(), true, raiseEventOptions);
        }
    }

    /// <summary>
    /// Declares UNO for the player at the current turn index, not necessarily the local player,
    /// which lets setBotCard call it for a bot. Setting challengeUnoPlayerId first means
    /// CanChallengeUnoPlayer finds the ids equal and clears the pending id instead of opening a
    /// challenge.
    /// </summary>
    public void SayUNOClicked()
    {
        challengeUnoPlayerId = unoPlayers[unoGamePlayerIndex];
        Debug.LogError("Say UNO");
        unoButton.SetActive(false);
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
        raiseEventOptions.Receivers = ReceiverGroup.All;
        PhotonNetwork.RaiseEvent(SAY_UNO, unoPlayers[unoGamePlayerIndex], true, raiseEventOptions);
        sendUnoMessage("UNO", unoPlayers[unoGamePlayerIndex]);
    }

    public void HideChallengeButton()
    {
        challengeButton.SetActive(false);
    }

    /// <summary>
    /// Hides the button first so this client cannot press it again; the event carries whatever
    /// challengeUnoPlayerId holds at the moment it is sent.
    /// </summary>
    public void ChallengeUnoPlayer()
    {
        HideChallengeButton();
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
        raiseEventOptions.Receivers = ReceiverGroup.All;
        PhotonNetwork.RaiseEvent(CHALLENGE_UNO_PLAYER, challengeUnoPlayerId, true, raiseEventOptions);
    }

    /// <summary>
    /// Builds the face-down hand of every other seat. For each opponent it moves the card container
    /// to that seat's playerLocation and creates one back-view per card id in unoPlayersCard,
    /// starting at the deck position. Each new card is parented before RePositionOtherPlayerCards
    /// runs, so each call fans out the current child count and the last call leaves the full hand
    /// arranged.
    /// </summary>
    void AssignOtherPlayerCards()
    {
        int selfIndex = 0;
        for (selfIndex = 0; selfIndex < unoPlayers.Count; selfIndex++)
        {
            if (unoPlayers[selfIndex] == PhotonNetwork.player.ID)
                break;
        }
        for (int i = 0; i < unoPlayers.Count; i++)
        {
            int playerId = unoPlayers[i];
            if (playerId != PhotonNetwork.player.ID)
            {
                Debug.LogError("playerId: " + playerId);
                List<int> cards = unoPlayersCard[playerId];
                gamePlayerInfos[playerId].unoCardContainer.transform.position = gamePlayerInfos[playerId].playerLocation;
                for (int j = 0; j < cards.Count; j++)
                {
                    GameObject newCard = Instantiate(backView, deckPosition.transform.position, Quaternion.Euler(0, 0, -54.596f));
                    // Parenting comes before the reposition call, which counts the container's
                    // children including this card.
                    newCard.transform.parent = gamePlayerInfos[playerId].unoCardContainer.transform;
                    RePositionOtherPlayerCards(playerId, newCard);
                }
            }
        }
    }

    /// <summary>
    /// Applies a draw sent as an int array: the drawing player's id, then the card ids. Every
    /// client moves the ids from unoCards into that player's hand; only other players' hands get
    /// new back-view objects, which RePositionOtherPlayerCards queues in drawnCards before the
    /// deck-to-player animation starts.
    /// </summary>
    void handleDrawnCards(object content)
    {
        int[] drawnCardIds = (int[])content;
        int playerId = drawnCardIds[0];
        gamePlayerInfos[playerId].highlighter.SetActive(false);
        // Unlike resetPlayerHighlighter there is no null check here, so currentLoader has to be
        // set when this runs.
        currentLoader.fillAmount = 1;
        currentLoader = null;
        for (int i = 1; i < drawnCardIds.Length; i++)
        {
            unoPlayersCard[playerId].Add(drawnCardIds[i]);
            unoCards.Remove(drawnCardIds[i]);
            // The local hand's views are not built here, so for the local player only the id lists
            // change.
            if (playerId == PhotonNetwork.player.ID)
            {
                continue;
            }
            GameObject newCard = Instantiate(backView, deckPosition.transform.position, Quaternion.identity);
            newCard.transform.parent = gamePlayerInfos[playerId].unoCardContainer.transform;
            RePositionOtherPlayerCards(playerId, newCard);
        }
        if (playerId == PhotonNetwork.player.ID)
        {

        }
        else
        {
            startAnimateCardFromDeckToOtherPlayer();
        }
        // updateGamePlayerIndex runs before the master reads unoPlayers[unoGamePlayerIndex], so
        // both events name the seat at the index it leaves.
        updateGamePlayerIndex();
        if (PhotonNetwork.isMasterClient)
        {
            RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
            raiseEventOptions.Receivers = ReceiverGroup.All;
            PhotonNetwork.RaiseEvent(PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, raiseEventOptions);
            Card cardComponent = currentUnoCard.GetComponent<Card>();
            int cardColor = (int)cardComponent.cardColor;
            // Payload order is player id, colour of currentUnoCard, Card.CONSIDER_COLOR, value;
            // isLastMoveableCards and OnBotsTurn read slots 1 and 3 of highlights as colour and
            // value.
            int[] cardInfo = { unoPlayers[unoGamePlayerIndex], cardColor, Card.CONSIDER_COLOR, (int)cardComponent.cardValue };
            PhotonNetwork.RaiseEvent(HIGHLIGHT_CARD, cardInfo, true, raiseEventOptions);
        }
    }

    /// <summary>
    /// Lays out one opponent's face-down hand as a fan at that seat and records newCard's target.
    /// The seat is chosen relative to the local player's index, which sets one of rotateZPositive,
    /// rotateZSubstract or affectX. Each card then sits on an arc: one coordinate steps by 0.2 per
    /// card, the other is sqrt(distance² − step²)/1.8, the signs flip by seat, and the angle moves
    /// 5 degrees per card.
    /// </summary>
    private void RePositionOtherPlayerCards(int playerId, GameObject newCard)
    {
        // The count already includes newCard, which both callers parent before calling.
        int unoCardCount = gamePlayerInfos[playerId].unoCardContainer.transform.childCount;
        bool rotateZSubstract = false, rotateZPositive = false, affectX = false;
        int selfIndex = 0;
        // If the local id is not in the list, selfIndex ends at unoPlayers.Count.
        for (selfIndex = 0; selfIndex < unoPlayers.Count; selfIndex++)
        {
            if (unoPlayers[selfIndex] == PhotonNetwork.player.ID)
                break;
        }
        // unoCardCount / 2 is integer division, so RoundToInt receives a whole number; 7 cards
        // give 3 * 5 = 15 and a start angle of 75.
        int startAngle = 90 - Mathf.RoundToInt(unoCardCount / 2) * 5;
        // With fewer than four players the seats are taken modulo 4 and checked against the list
        // size. Traced for three: from index 0, players 1 and 2 get rotateZPositive and
        // rotateZSubstract; from index 1, player 2 gets rotateZPositive and player 0 affectX; from
        // index 2, player 1 gets affectX and player 0 rotateZSubstract.
        if (unoPlayers.Count < 4)
        {
            int nextAfterSelfIndex = (selfIndex + 1) % 4;
            if (nextAfterSelfIndex < unoPlayers.Count)
            {
                if (unoPlayers[(selfIndex + 1) % 4] == playerId)
                {
                    startAngle = 270 + Mathf.RoundToInt(unoCardCount / 2) * 5;
                    rotateZPositive = true;
                }
                else
                {
                    nextAfterSelfIndex = (selfIndex + 2) % 4;
                    if (nextAfterSelfIndex < unoPlayers.Count)
                    {
                        if (unoPlayers[(selfIndex + 2) % 4] == playerId)
                        {
                            startAngle = -(Mathf.RoundToInt(unoCardCount / 2) * 5);
                            rotateZSubstract = true;
                        }
                        else
                        {
                            startAngle = 270 + Mathf.RoundToInt(unoCardCount / 2) * 5;
                            rotateZPositive = true;
                        }
                    }
                    else
                    {
                        affectX = true;
                    }
                }
            }
            else if (unoPlayers.Count == 2)
            {
                // With two players, the opponent of index 0 gets rotateZPositive above, and the
                // opponent of index 1 gets affectX here.
                affectX = true;
            }
            else if (unoPlayers[nextAfterSelfIndex - 2] == playerId)
            {
                affectX = true;
            }
            else
            {
                startAngle = -(Mathf.RoundToInt(unoCardCount / 2) * 5);
                rotateZSubstract = true;
            }
        }
        else
        {
            // With four or more players the seats wrap modulo the list size: the next seat gets
            // rotateZPositive, the one after rotateZSubstract, any other affectX.
            if (unoPlayers[(selfIndex + 1) % unoPlayers.Count] == playerId)
            {
                startAngle = 270 + Mathf.RoundToInt(unoCardCount / 2) * 5;
                rotateZPositive = true;
            }
            else if (unoPlayers[(selfIndex + 2) % unoPlayers.Count] == playerId)
            {
                startAngle = -(Mathf.RoundToInt(unoCardCount / 2) * 5);
                rotateZSubstract = true;
            }
            else
            {
                affectX = true;
            }
        }
        // Mathf.RoundToInt sends .5 to the even integer, so 5 cards give distance 0.2 * 2 = 0.4
        // and 7 cards 0.2 * 4 = 0.8, while FloorToInt below gives 2 and 3. The stepped coordinate
        // therefore starts no farther out than distance, and the square root below stays real.
        float distance = 0.2f * Mathf.RoundToInt((float)unoCardCount / 2);
        float xOffset = 0.2f * Mathf.RoundToInt((float)unoCardCount / 2);
        float yOffset = 0;
        // For rotateZSubstract the y variable is stepped, starting at −0.2 * floor(count/2) and
        // rising by 0.2; otherwise the x variable starts at +0.2 * floor(count/2) and falls by
        // 0.2.
        if (rotateZSubstract)
        {
            yOffset = -0.2f * Mathf.FloorToInt((float)unoCardCount / 2);
            // Rounding to two decimals after each step stops float error from building up over
            // many cards near the ends of the arc, where distance² − offset² is close to zero.
            yOffset = (float)Math.Round(yOffset, 2);
        }
        else
        {
            xOffset = 0.2f * Mathf.FloorToInt((float)unoCardCount / 2);
            xOffset = (float)Math.Round(xOffset, 2);
        }
        for (int i = 0; i < gamePlayerInfos[playerId].unoCardContainer.transform.childCount; i++)
        {
            GameObject card = gamePlayerInfos[playerId].unoCardContainer.transform.GetChild(i).gameObject;
            if (rotateZSubstract)
            {
                // Worked for 5 cards on the default path: distance 0.4 and x values 0.4, 0.2, 0,
                // −0.2, −0.4 give y values 0, 0.19, 0.22, 0.19, 0, an arc flattened by the
                // division by 1.8.
                xOffset = Mathf.Sqrt(distance * distance - yOffset * yOffset) / 1.8f;
                xOffset = (float)Math.Round(xOffset, 2);
            }
            else
            {
                yOffset = Mathf.Sqrt(distance * distance - xOffset * xOffset) / 1.8f;
                yOffset = (float)Math.Round(yOffset, 2);
            }
            // affectX mirrors the arc's height and rotateZSubstract mirrors the other coordinate,
            // which sets the side of the container the fan bulges towards.
            if (affectX)
            {
                yOffset *= -1;
            }
            else if (rotateZSubstract)
            {
                xOffset *= -1;
            }
            // A card still animating keeps its target in drawnCards instead of moving now: newCard
            // is added, a card already in drawnCards has its target replaced, and any other card
            // is placed at once.
            if (card == newCard)
            {
                UnoCardTransform unoCardTransform = new UnoCardTransform();
                // The vector takes yOffset as x and xOffset as y, and z = i + 1 stacks later
                // children further along z.
                unoCardTransform.position = new Vector3(yOffset, xOffset, i + 1);
                unoCardTransform.rotation = Quaternion.Euler(0, 0, startAngle);
                drawnCards.Add(newCard, unoCardTransform);//indirect transform in animation
            }
            else if (drawnCards.ContainsKey(card))
            {
                UnoCardTransform unoCardTransform = new UnoCardTransform();
                unoCardTransform.position = new Vector3(yOffset, xOffset, i + 1);
                unoCardTransform.rotation = Quaternion.Euler(0, 0, startAngle);
                drawnCards[card] = unoCardTransform;
            }
            else
            {
                card.transform.localPosition = new Vector3(yOffset, xOffset, i + 1);
                card.transform.localRotation = Quaternion.Euler(0, 0, startAngle);
            }
            // rotateZPositive seats count down by 5 degrees from 270 + half * 5; the other seats
            // count up by 5 from their start angle.
            if (rotateZPositive)
            {
                startAngle -= 5;
            }
            else
            {
                startAngle += 5;
            }

            if (rotateZSubstract)
            {
                yOffset += 0.2f;
                yOffset = (float)Math.Round(yOffset, 2);
            }
            else
            {
                xOffset -= 0.2f;
                xOffset = (float)Math.Round(xOffset, 2);
            }
        }
    }

    /// <summary>
    /// Queues every card in the local hand, not only playable ones, to a flat row at height 0.6,
    /// spaced 0.6 apart and keeping each card's z, then starts the animation. The row starts at
    /// −0.6 * floor(count/2): 5 cards go to −1.2, −0.6, 0, 0.6, 1.2, and 4 cards to −1.2 through
    /// 0.6, one step left of centre. Clearing horizontalCards first drops targets from an earlier
    /// layout.
    /// </summary>
    void MoveUserCardsUpAndHorizontal()
    {
        horizontalCards.Clear();
        float xOffset = 0.6f;
        float startX = -xOffset * Mathf.FloorToInt(unoCardContainer.transform.childCount / 2.0f);
        for (int i = 0; i < unoCardContainer.transform.childCount; i++)
        {
            GameObject card = unoCardContainer.transform.GetChild(i).gameObject;
            UnoCardTransform unoCardTransform = new UnoCardTransform();
            unoCardTransform.position = new Vector3(startX, xOffset, card.transform.localPosition.z);
            unoCardTransform.rotation = Quaternion.Euler(0, 0, 0);
            horizontalCards.Add(card, unoCardTransform);//indirect transform in animation
            startX += xOffset;
        }
        startCircularToHorizontalAnimation();
    }

    /// <summary>
    /// Computes the arc layout of the whole local hand into horizontalCards without starting an
    /// animation itself. Spacing shrinks with hand size: 0.4 up to 10 cards, 0.3 for 11 to 14, 0.2
    /// for 15 or more. Worked for 11 cards: step 0.3, start angle 25, x from −1.5 to 1.5, distance
    /// 0.3 * RoundToInt(5.5) = 1.8, so the ends sit at y ≈ 0.55 and the middle card at y = 1.
    /// </summary>
    void MoveUserCardsDownAndCircular()
    {
        Debug.LogError("MoveUserCardsDownAndCircular");
        int cardCount = unoCardContainer.transform.childCount;
        horizontalCards.Clear();
        float xOffset = 0.4f;
        if (cardCount > 10 && cardCount < 15)
        {
            xOffset = 0.3f;
        }
        if (cardCount >= 15)
        {
            xOffset = 0.2f;
        }
        int startAngle = Mathf.RoundToInt(unoCardContainer.transform.childCount / 2) * 5;
        Debug.LogError("START ANGLE:" + startAngle);
        float startX = -xOffset * Mathf.FloorToInt(cardCount / 2.0f);
        float startY;
        float distance = xOffset * Mathf.RoundToInt(cardCount / 2.0f);
        float magnitude = 1.8f;
        // z counts down from the hand size to 1, so the left-most card has the largest z.
        int zOffset = cardCount;
        for (int i = 0; i < unoCardContainer.transform.childCount; i++)
        {
            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
            GameObject card = unoCardContainer.transform.GetChild(i).gameObject;
            UnoCardTransform unoCardTransform = new UnoCardTransform();
            unoCardTransform.position = new Vector3(startX, startY, zOffset);
            unoCardTransform.rotation = Quaternion.Euler(0, 0, startAngle);
            horizontalCards.Add(card, unoCardTransform);//indirect transform in animation
            startX += xOffset;
            startX = (float)Math.Round(startX, 2);
            // The angle falls 5 degrees per card, so 11 cards run from +25 to −25.
            startAngle -= 5;
            zOffset--;
        }
    }

    /// <summary>
    /// Puts a card that has just joined the local hand into colour-then-value order and lays the
    /// whole hand out on the arc used by MoveUserCardsDownAndCircular. One walk over the children
    /// uses i as the next free slot: the drawn card goes in front of the first card of its colour
    /// with an equal or higher value, or the first card of a higher colour, comparing the enums by
    /// their underlying values. The drawn card's target goes into drawnCards and
    /// drawnCardDestination; other cards move at once unless they are already animating.
    /// </summary>
    void RePositionUnoCards(GameObject drawnCardObject)
    {
        int cardCount = unoCardContainer.transform.childCount;
        horizontalCards.Clear();
        float magnitude = 1.8f;
        float xOffset = 0.4f;
        if (cardCount > 10 && cardCount < 15)
        {
            xOffset = 0.3f;
        }
        if (cardCount >= 15)
        {
            xOffset = 0.2f;
        }
        Card drawnCardComponent = drawnCardObject.GetComponent<Card>();
        float startX = -xOffset * Mathf.FloorToInt(unoCardContainer.transform.childCount / 2.0f);
        float startY;
        float distance = xOffset * Mathf.RoundToInt(unoCardContainer.transform.childCount / 2.0f);

        int startAngle = Mathf.RoundToInt(unoCardContainer.transform.childCount / 2) * 5;
        int zOffset = unoCardContainer.transform.childCount;
        bool isSameCardAdded = false;
        int i = 0;
        for (int count = 0; count < unoCardContainer.transform.childCount; count++)
        {
            GameObject card = unoCardContainer.transform.GetChild(count).gameObject;
            // If the walk reaches the drawn card itself before any insert point, it takes the
            // current slot.
            if (card == drawnCardObject)
            {
                Debug.LogError("Same Card");
                if (!isSameCardAdded)
                {
                    drawnCardObject.transform.SetSiblingIndex(i);
                    isSameCardAdded = true;
                    startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                    drawnCardDestination = new Vector3(startX, startY, zOffset);
                    UnoCardTransform transform = new UnoCardTransform();
                    transform.position = drawnCardDestination;
                    transform.rotation = Quaternion.Euler(0, 0, startAngle);
                    startX += xOffset;
                    startX = (float)Math.Round(startX, 2);
                    startAngle -= 5;
                    drawnCards.Add(drawnCardObject, transform);//indirect transform in animation
                    zOffset--;
                    i++;
                }
            }
            else
            {
                Card cardComponent = card.GetComponent<Card>();
                // Worked with colour A below B, hand [A5, B2] and the drawn A7 last: A5 stays at
                // slot 0 because 7 > 5; at B2 the lower colour triggers the insert, so A7 takes
                // slot 1 with z 2, B2 slot 2 with z 1, and the loop ends.
                if (drawnCardComponent.cardColor == cardComponent.cardColor)
                {
                    if (drawnCardComponent.cardValue <= cardComponent.cardValue && !isSameCardAdded)
                    {
                        // Moving the drawn card to slot i shifts the current card to i + 1; it is
                        // placed there, and count is bumped so the loop does not visit it twice.
                        drawnCardObject.transform.SetSiblingIndex(i);
                        isSameCardAdded = true;
                        startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                        drawnCardDestination = new Vector3(startX, startY, zOffset);
                        UnoCardTransform transform = new UnoCardTransform();
                        transform.position = drawnCardDestination;
                        transform.rotation = Quaternion.Euler(0, 0, startAngle);
                        drawnCards.Add(drawnCardObject, transform);//indirect transform in animation
                        startX += xOffset;
                        startX = (float)Math.Round(startX, 2);
                        startAngle -= 5;
                        zOffset--;
                        i++;
                        card.transform.SetSiblingIndex(i);
                        if (drawnCards.ContainsKey(card))
                        {
                            UnoCardTransform unoCardTransform = new UnoCardTransform();
                            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                            unoCardTransform.position = new Vector3(startX, startY, zOffset);
                            unoCardTransform.rotation = Quaternion.Euler(0, 0, startAngle);
                            drawnCards[card] = unoCardTransform;//indirect transform in animation
                        }
                        else
                        {
                            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                            card.transform.localPosition = new Vector3(startX, startY, zOffset);
                            card.transform.localRotation = Quaternion.Euler(0, 0, startAngle);
                        }

                        startX += xOffset;
                        startX = (float)Math.Round(startX, 2);
                        startAngle -= 5;
                        count++;
                    }
                    else
                    {
                        if (drawnCards.ContainsKey(card))
                        {
                            card.transform.SetSiblingIndex(i);
                            UnoCardTransform unoCardTransform = new UnoCardTransform();
                            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                            unoCardTransform.position = new Vector3(startX, startY, zOffset);
                            unoCardTransform.rotation = Quaternion.Euler(0, 0, startAngle);
                            drawnCards[card] = unoCardTransform;//indirect transform in animation
                        }
                        else
                        {
                            card.transform.SetSiblingIndex(i);
                            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                            card.transform.localPosition = new Vector3(startX, startY, zOffset);
                            card.transform.localRotation = Quaternion.Euler(0, 0, startAngle);
                        }

                        startX += xOffset;
                        startX = (float)Math.Round(startX, 2);
                        startAngle -= 5;
                    }
                }
                else if (drawnCardComponent.cardColor < cardComponent.cardColor)
                {
                    if (!isSameCardAdded)
                    {
                        drawnCardObject.transform.SetSiblingIndex(i);
                        isSameCardAdded = true;
                        startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                        drawnCardDestination = new Vector3(startX, startY, zOffset);
                        startX += xOffset;
                        startX = (float)Math.Round(startX, 2);
                        UnoCardTransform transform = new UnoCardTransform();
                        transform.position = drawnCardDestination;
                        transform.rotation = Quaternion.Euler(0, 0, startAngle);
                        startAngle -= 5;
                        drawnCards.Add(drawnCardObject, transform);//indirect transform in animation
                        zOffset--;
                        i++;
                        card.transform.SetSiblingIndex(i);
                        if (drawnCards.ContainsKey(card))
                        {
                            UnoCardTransform unoCardTransform = new UnoCardTransform();
                            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                            unoCardTransform.position = new Vector3(startX, startY, zOffset);
                            unoCardTransform.rotation = Quaternion.Euler(0, 0, startAngle);
                            drawnCards[card] = unoCardTransform;//indirect transform in animation
                        }
                        else
                        {
                            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                            card.transform.localPosition = new Vector3(startX, startY, zOffset);
                            card.transform.localRotation = Quaternion.Euler(0, 0, startAngle);
                        }

                        startX += xOffset;
                        startX = (float)Math.Round(startX, 2);
                        startAngle -= 5;
                        count++;
                        Debug.LogError("XOffset<:"+drawnCardDestination);
                    }
                    else
                    {
                        card.transform.SetSiblingIndex(i);
                        if (drawnCards.ContainsKey(card))
                        {
                            UnoCardTransform unoCardTransform = new UnoCardTransform();
                            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                            unoCardTransform.position = new Vector3(startX, startY, zOffset);
                            unoCardTransform.rotation = Quaternion.Euler(0, 0, startAngle);
                            drawnCards[card] = unoCardTransform;//indirect transform in animation
                        }
                        else
                        {
                            startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                            card.transform.localPosition = new Vector3(startX, startY, zOffset);
                            card.transform.localRotation = Quaternion.Euler(0, 0, startAngle);
                        }

                        startX += xOffset;
                        startX = (float)Math.Round(startX, 2);
                        startAngle -= 5;
                    }
                }
                else
                {
                    card.transform.SetSiblingIndex(i);
                    if (drawnCards.ContainsKey(card))
                    {
                        UnoCardTransform unoCardTransform = new UnoCardTransform();
                        startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                        unoCardTransform.position = new Vector3(startX, startY, zOffset);
                        unoCardTransform.rotation = Quaternion.Euler(0, 0, startAngle);
                        drawnCards[card] = unoCardTransform;//indirect transform in animation
                    }
                    else
                    {
                        startY = Mathf.Sqrt(distance * distance - startX * startX) / magnitude;
                        card.transform.localPosition = new Vector3(startX, startY, zOffset);
                        card.transform.localRotation = Quaternion.Euler(0, 0, startAngle);
                    }

                    startX += xOffset;
                    startX = (float)Math.Round(startX, 2);
                    startAngle -= 5;
                }
                // Every non-drawn branch ends here, taking the next slot and lowering z; an insert
                // lowers z once more inside its branch.
                i++;
                zOffset--;
            }

        }

    }

    /// <summary>
    /// Only the four bot id constants return true; any other id returns false.
    /// </summary>
    bool IsPlayerBot(int playerId)
    {
        return playerId == BOT_PLAYER_1_ID || playerId == BOT_PLAYER_2_ID || playerId == BOT_PLAYER_3_ID || playerId == BOT_PLAYER_4_ID;
    }

    /// <summary>
    /// Chooses a bot's move from the current highlight: slot 0 names the bot, 1 the colour and 3
    /// the value. It first collects cards matching the colour or value and plays from the colour
    /// that appears most among them; with none it offers the wild cards, and with no wild card
    /// either it draws from the deck. The bot's hand is read from unoPlayersCard and is not changed
    /// here.
    /// </summary>
    void OnBotsTurn()
    {
        int colorId = highlights[1];
        int valueId = highlights[3];
        int botPlayerId = highlights[0];
        List<int> cards = unoPlayersCard[botPlayerId];
        Dictionary<int, GameObject> playableCardViews = new Dictionary<int, GameObject>();
        Dictionary<Card.UnoCardColor, int> colorCount = new Dictionary<Card.UnoCardColor, int>();
        Card cardComponent;
        Card.UnoCardColor maximumColor = Card.UnoCardColor.RED;
        int maxOfColors = 0;
        foreach (int cardId in cards)
        {
            cardComponent = unoCardsViews[cardId].GetComponent<Card>();
            if ((int)cardComponent.cardColor == colorId || (int)cardComponent.cardValue == valueId)
            {
                playableCardViews.Add(cardId, unoCardsViews[cardId]);
                if (colorCount.ContainsKey(cardComponent.cardColor))
                {
                    colorCount[cardComponent.cardColor]++;
                    // Strictly greater means a tie keeps whichever colour reached that count first
                    // in hand order.
                    if (colorCount[cardComponent.cardColor] > maxOfColors)
                    {
                        maxOfColors = colorCount[cardComponent.cardColor];
                        maximumColor = cardComponent.cardColor;

                    }
                }
                else
                {
                    colorCount[cardComponent.cardColor] = 1;
                    if (colorCount[cardComponent.cardColor] > maxOfColors)
                    {
                        maxOfColors = colorCount[cardComponent.cardColor];
                        maximumColor = cardComponent.cardColor;
                    }
                }
            }
        }
        if (playableCardViews.Count > 0)
        {
            Debug.LogError("Bot has same color,number or symbol");
            setBotCard(cards, maximumColor, maxOfColors, playableCardViews, colorCount);
        }
        else
        {
            // maxOfColors needs no reset: the first pass found no playable card, so it never left
            // 0.
            colorCount.Clear();
            foreach (int cardId in cards)
            {
                cardComponent = unoCardsViews[cardId].GetComponent<Card>();
                if (isWildCard(cardComponent))
                {
                    playableCardViews.Add(cardId, unoCardsViews[cardId]);
                }
                // This count covers the whole hand, wilds included, and setBotCard uses it to
                // choose the colour a wild names.
                if (colorCount.ContainsKey(cardComponent.cardColor))
                {
                    colorCount[cardComponent.cardColor]++;
                    if (colorCount[cardComponent.cardColor] > maxOfColors)
                    {
                        maxOfColors = colorCount[cardComponent.cardColor];
                        maximumColor = cardComponent.cardColor;

                    }
                }
                else
                {
                    colorCount[cardComponent.cardColor] = 1;
                    if (colorCount[cardComponent.cardColor] > maxOfColors)
                    {
                        maxOfColors = colorCount[cardComponent.cardColor];
                        maximumColor = cardComponent.cardColor;
                    }
                }
            }
            if (playableCardViews.Count > 0)
            {
                Debug.LogError("Bot sending wild card");
                // Passing BLACK with the BLACK count makes setBotCard choose among the playable
                // cards whose colour is BLACK.
                setBotCard(cards, Card.UnoCardColor.BLACK, colorCount[Card.UnoCardColor.BLACK], playableCardViews, colorCount);
            }
            else
            {
                Debug.LogError("Bot should draw from deck");
                DrawCardFromDeck();
            }
        }


    }

    /// <summary>
    /// Plays one card for the bot: it declares UNO first when the bot holds two cards, picks a
    /// random card of cardColor from playableCards, and sends it either as a wild with a chosen
    /// colour or as a normal card.
    /// </summary>
    void setBotCard(List<int> cards, Card.UnoCardColor cardColor, int maxColor, Dictionary<int, GameObject> playableCards, Dictionary<Card.UnoCardColor, int> colorCount)
    {
        if (cards.Count == 2)
        {
            SayUNOClicked();
        }
        int cardId = 0;
        GameObject card = null;
        // Integer Random.Range excludes the maximum, so pickSameColor is 0 to maxColor − 1 and the
        // loop stops on that match; with maxColor 3 and a roll of 2 it takes the third card of
        // that colour in enumeration order. If the roll is never reached, the last match seen is
        // kept.
        int pickSameColor = UnityEngine.Random.Range(0, maxColor);
        int randomCount = 0;
        foreach (KeyValuePair<int, GameObject> pair in playableCards)
        {
            if (pair.Value.GetComponent<Card>().cardColor == cardColor)
            {
                cardId = pair.Key;
                card = pair.Value;
                if (randomCount == pickSameColor)
                {
                    break;
                }
                randomCount++;
            }
        }

        Card cardComponent = card.GetComponent<Card>();
        Debug.LogError("Bot sent:" + cardComponent.cardValue + " " + cardComponent.cardColor);
        if (isWildCard(cardComponent))
        {
            if (cardComponent.cardValue == Card.UnoCardValue.DRAW_FOUR)
            {
                isDrawFourWildCard = true;
            }
            else
            {
                isDrawFourWildCard = false;
            }
            // Picks the most common non-BLACK colour in colorCount for the wild; ties keep the
            // first in enumeration order, and RED is used when no other colour is counted.
            int maximum = 0;
            Card.UnoCardColor maximumColor = Card.UnoCardColor.RED;
            string colorsLog = string.Empty;
            foreach (KeyValuePair<Card.UnoCardColor, int> pair in colorCount)
            {
                if (pair.Key != Card.UnoCardColor.BLACK)
                {
                    colorsLog += pair.Key + ":" + pair.Value + ",";
                    if (pair.Value > maximum)
                    {
                        maximum = pair.Value;
                        maximumColor = pair.Key;
                    }
                }

            }
            Debug.LogError("Colors:" + colorsLog);
            Debug.LogError("Bot has more color:" + maximumColor);
            // unoPlayerSelectedColor is set before sendWildCards runs, so the bot's colour choice
            // is already in place when the card is sent.
            unoPlayerSelectedColor = (int)maximumColor;
            sendWildCards(cardId);
        }
        else
        {
            sendUnoCard(cardId, card);
        }
    }

    /// <summary>
    /// Collects the local cards playable on the given value and colour, wilds included; with none
    /// it returns and leaves the hand as it is. With exactly two cards in hand it clears the
    /// pending challenge id and shows the UNO button, then moves the whole hand into the horizontal
    /// row.
    /// </summary>
    void movePlayableCardsUpAndHorizontal(int cardValue, int cardColor)
    {
        playableUnoCards.Clear();
        for (int i = 0; i < unoCardContainer.transform.childCount; i++)
        {
            GameObject card = unoCardContainer.transform.GetChild(i).gameObject;
            Card cardComponent = card.GetComponent<Card>();
            if ((int)cardComponent.cardValue == cardValue || (int)cardComponent.cardColor == cardColor || isWildCard(cardComponent))
            {
                playableUnoCards.Add(card);
            }
        }
        if (playableUnoCards.Count == 0)
        {
            return;
        }
        if (unoCardContainer.transform.childCount == 2)
        {
            challengeUnoPlayerId = -999;
            unoButton.SetActive(true);
        }
        MoveUserCardsUpAndHorizontal();
    }

    /// <summary>
    /// Same selection and UNO-button rule as movePlayableCardsUpAndHorizontal, but afterwards it
    /// starts startAnimatePlayableUnoCards instead of laying the hand out again.
    /// </summary>
    void movePlayableCardsUp(int cardValue, int cardColor)
    {
        playableUnoCards.Clear();
        for (int i = 0; i < unoCardContainer.transform.childCount; i++)
        {
            GameObject card = unoCardContainer.transform.GetChild(i).gameObject;
            Card cardComponent = card.GetComponent<Card>();
            if ((int)cardComponent.cardValue == cardValue || (int)cardComponent.cardColor == cardColor || isWildCard(cardComponent))
            {
                playableUnoCards.Add(card);
            }
        }
        if (playableUnoCards.Count == 0)
        {
            return;
        }
        if (unoCardContainer.transform.childCount == 2)
        {
            challengeUnoPlayerId = -999;
            unoButton.SetActive(true);
        }
        startAnimatePlayableUnoCards();
    }

    /// <summary>
    /// Lifts each card in playableUnoCards to y = 1.2 at once, with no animation, using the list
    /// left by the last selection call.
    /// </summary>
    void movePlayableCardsUp()
    {
        foreach (GameObject card in playableUnoCards)
        {
            Vector3 cardPosition = card.transform.localPosition;
            cardPosition.y = 1.2f;
            card.transform.localPosition = cardPosition;
        }
    }

    #endregion
}
