/*
 * Applies incoming Photon custom events for an Uno match, each picked out by its event code, to
 * state that every client holds: the draw pile unoCards, the discard pile unoDiscardPile, each
 * player's hand in unoPlayersCard, and the turn order unoPlayers with the current mover at
 * unoGamePlayerIndex. Every client runs the same branch for the same event, so these copies stay
 * in step. The local player's cards are spawned face up, and other players get backView cards.
 * Follow-up PLAYER_TURN and HIGHLIGHT_CARD events and all bot decisions are raised only on the
 * master client, so each happens once. The rest of the code holds the bot challenge and colour
 * helpers and the end-of-game ranking that pays coins and XP to the second and third places.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public partial class PhotonManager : Photon.PunBehaviour, IPunTurnManagerCallbacks {

    /// <summary>
    /// The type of content depends on the event code, and most int[] payloads carry the acting
    /// player's ID at index 0; a code that matches no branch has no effect.
    /// </summary>
    private void handleUnoEvent(byte eventcode, System.Object content, int senderid) {
        // The four deal codes share this branch; saveOtherPlayersCards stores the dealt array, and
        // only the client whose ID equals the array's first element builds card views from the
        // returned list.
        if (eventcode == SEND_PLAYER_1_UNO_CARDS || eventcode == SEND_PLAYER_2_UNO_CARDS || eventcode == SEND_PLAYER_3_UNO_CARDS || eventcode == SEND_PLAYER_4_UNO_CARDS) {
            int[] tempCards = (int[])content;
            List<int> myPlayerCards = saveOtherPlayersCards(eventcode, tempCards);
            if (tempCards[0] == PhotonNetwork.player.ID) {
                assignPlayerViews();

                for (int i = 0; i < myPlayerCards.Count; i++) {
                    int cardId = myPlayerCards[i];
                    // Each card id indexes the unoCardsViews prefab table, so ids must lie inside
                    // that table; the spawned view is recorded in instantiatedUnoCards under the
                    // same id so later moves can find it.
                    GameObject tempCard = Instantiate(unoCardsViews[cardId], deckPosition.transform.position, Quaternion.identity);
                    tempCard.transform.parent = unoCardContainer.transform;
                    instantiatedUnoCards.Add(cardId, tempCard);
                }

                // horizontalCards is read only after MoveUserCardsDownAndCircular has laid out the
                // hand, and its entries are copied into drawnCards before the deck-to-hand
                // animation starts.
                MoveUserCardsDownAndCircular();

                foreach(var list in horizontalCards) {
                    drawnCards.Add(list.Key, list.Value);
                }

                startAnimateCardFromDeckToPlayer();
            }
        }
        else if (eventcode == DRAWN_BEGIN_CARD) {
            Debug.LogError("DRAWN_BEGIN_CARD");
            // The payload goes into the content field, which beginGame reads 0.5 s later; Invoke
            // finds beginGame by its string name, so renaming that method would stop the call
            // without a compile error.
            this.content = (int[])content;
            Invoke("beginGame", 0.5f);
        }
        else if (eventcode == SEND_DRAW_PILE) {
            int[] tempCardsList = (int[])content;
            // The master's draw-pile order replaces the local list, and the discard pile is
            // emptied so the two piles stay in step.
            convertArrayToList(unoCards, tempCardsList);
            unoDiscardPile.Clear();
        }
        else if (eventcode == BEGIN_GAME) {
           Debug.LogError("BEGIN_GAME");
            // The turn duration is set here, before the first PLAYER_TURN calls BeginTurn, so
            // every turn uses TURN_DELAY.
            turnManager.TurnDuration = TURN_DELAY;
            AudioManager.getInstance().StopSound(AudioManager.PLAY_TICK);
            searchingPanel.SetActive(false);
            shareRoomIdPanel.SetActive(false);
            IsGameStarted = true;
            AssignOtherPlayerCards();
            drawCardFromDrawPile();
            deductBetCoins();
        }
        else if (eventcode == SEND_UNO_PLAYERS_LIST) {
            int[] tempList = (int[])content;
            // unoPlayers gives the seating and turn order, and unoGamePlayerIndex (set by
            // SEND_GAME_PLAYER_INDEX below) points into it.
            convertArrayToList(unoPlayers, tempList);
        }
        else if (eventcode == SEND_GAME_PLAYER_INDEX) {
            int tempIndex = (int)content;
            unoGamePlayerIndex = tempIndex;
        }
        else if (eventcode == DRAW_TWO_CARD) {
            // Payload is [playerId, card1, card2, found1, found2]; a found flag of 0 takes that
            // card out of unoCards. For example, {7, 12, 40, 0, 1} removes only card 12 from the
            // draw pile but adds both cards to player 7's hand.
            int[] tempCards = (int[])content;
            int playerId = tempCards[0];
            int cardId1 = tempCards[1];
            int cardId2 = tempCards[2];
            int isCardFound1 = tempCards[3];
            int isCardFound2 = tempCards[4];
            List<int> playerCards = unoPlayersCard[playerId];
            ShowUnoMessage("DRAW 2 CARDS");
            showDraw2Animation();

            AudioManager.getInstance().PlaySound(AudioManager.DRAW_TWO);
            if (isCardFound1 == 0) {
                unoCards.Remove(tempCards[1]);
            }

            if (isCardFound2 == 0) {
                unoCards.Remove(tempCards[2]);
            }

            playerCards.Add(tempCards[1]);
            playerCards.Add(tempCards[2]);

            // The local player gets face-up copies, each placed by RePositionUnoCards, and then
            // one animation for both; other players get two backView cards in their own container.
            if (playerId == PhotonNetwork.player.ID) {
                GameObject cardView1;
                GameObject cardView2;

                cardView1 = unoCardsViews[tempCards[1]];
                cardView2 = unoCardsViews[tempCards[2]];

                GameObject tempCard = Instantiate(cardView1, deckPosition.transform.position, Quaternion.identity);
                tempCard.transform.parent = unoCardContainer.transform;
                Debug.LogError("Draw 2:" + tempCard.name);
                instantiatedUnoCards.Add(tempCards[1], tempCard);
                RePositionUnoCards(tempCard);

                tempCard = Instantiate(cardView2, deckPosition.transform.position, Quaternion.identity);
                tempCard.transform.parent = unoCardContainer.transform;
                Debug.LogError("Draw 2:" + tempCard.name);
                instantiatedUnoCards.Add(tempCards[2], tempCard);
                RePositionUnoCards(tempCard);

                startAnimateCardFromDeckToPlayer();
            }
            else {
                AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
                // botsId is set to the drawing player for every non-local drawer, bot or not.
                botsId = playerId;
                GameObject tempCard = Instantiate(backView, deckPosition.transform.position, Quaternion.identity);
                tempCard.transform.parent = gamePlayerInfos[playerId].unoCardContainer.transform;
                RePositionOtherPlayerCards(playerId, tempCard);

                tempCard = Instantiate(backView, deckPosition.transform.position, Quaternion.identity);
                tempCard.transform.parent = gamePlayerInfos[playerId].unoCardContainer.transform;
                RePositionOtherPlayerCards(playerId, tempCard);
                startAnimateCardFromDeckToOtherPlayer();
            }
        }
        else if (eventcode == PLAYER_TURN) {
            // The player ID is kept in turnPlayerId. currentLoader is pointed at that player's
            // timer image, and card-play events later fill it to 1 and clear it, so they expect
            // this event to have come first.
            int pId = turnPlayerId = (int)content;
            gamePlayerInfos[pId].highlighter.SetActive(true);
            currentLoader = gamePlayerInfos[pId].playerLoader;
            turnManager.BeginTurn();
            Debug.LogError("PLAYER_TURN " + pId);
            if (pId == PhotonNetwork.player.ID) {
                AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLAYER_TURN);
                isUnoPlayerTurn = true;
                // The key defaults to 1 when it is missing, so vibration stays on unless the
                // preference was stored as something other than 1.
                bool vibrate = PlayerPrefs.GetInt("vibrate", 1) == 1;
                if (vibrate) {
                    Handheld.Vibrate();
                }
            }
        }
        else if (eventcode == HIGHLIGHT_CARD) {
            // Payload is [playerId, colour, considerFlag, action] and is kept in the highlights
            // field; the raisers in this file put Card.CONSIDER_COLOR at index 2.
            highlights = (int[])content;
            int colorToConsider = highlights[1];
            int action = highlights[3];
            int highlightedPlayerId = highlights[0];

            if (highlights[0] == PhotonNetwork.player.ID) {
                isUnoPlayerTurn = true;
                cardHighlights.SetActive(true);
                // A hand with more than 10 cards uses the horizontal variant: 11 cards goes to
                // movePlayableCardsUpAndHorizontal, while 10 goes to movePlayableCardsUp.
                if (unoPlayersCard[highlightedPlayerId].Count > 10) {
                    movePlayableCardsUpAndHorizontal(action, colorToConsider);
                }
                else {
                    movePlayableCardsUp(action, colorToConsider);
                }
            }
            else if (IsPlayerBot(highlightedPlayerId)) {
                // Bot moves are driven only on the master client, so the bot plays once and every
                // client sees the resulting events.
                if (!PhotonNetwork.isMasterClient) {
                    return;
                }
                // Random.Range with int arguments leaves out the maximum, so the delay is from
                // BOT_DELAY_MIN to BOT_DELAY_MAX-1 seconds; it drops to 1 second when
                // isLastMoveableCards is true, and OnBotsTurn is invoked by name.
                int delayTime = Random.Range(BOT_DELAY_MIN, BOT_DELAY_MAX);
                Debug.LogError("Delay: " + delayTime);
                if (isLastMoveableCards(highlightedPlayerId)) {
                    delayTime = 1;
                }
                Invoke("OnBotsTurn", delayTime);
            }
        }
        else if (eventcode == CHOOSE_COLOR) {
            // Every client marks the opening card as a wild whose colour is pending; only the
            // chooser's client shows the selector, and a bot's colour is picked only on the
            // master.
            int pId = colorChooserPlayerId = (int)content;
            isBeginWildCard = true;
            if (pId == PhotonNetwork.player.ID) {
                showColorSelector(beginCard);
            }
            else if(IsPlayerBot(pId) && PhotonNetwork.isMasterClient){
                makeBotChooseColor(pId);
            }
        }
        else if (eventcode == PUSHED_UNO_CARD) {
            // Resetting lastChallengedPlayerId to -999 lets the next CHALLENGE_UNO_PLAYER for any
            // player pass the repeat check; currentLoader must be non-null here, which PLAYER_TURN
            // or PUSHED_WILD_FOUR_CARD guarantees.
            lastChallengedPlayerId = -999;
            currentLoader.fillAmount = 1;
            currentLoader = null;
            int[] tempCards = (int[])content;
            int pId = tempCards[0];
            int cardId = tempCards[1];
            gamePlayerInfos[pId].highlighter.SetActive(false);
            unoDiscardPile.Add(cardId);
            List<int> playerCards = unoPlayersCard[pId];
            playerCards.Remove(cardId);
            // currentUnoCard becomes the played card's prefab, and WhoShouldMoveNext below reads
            // it to pick the next mover.
            currentUnoCard = unoCardsViews[cardId];

            if (pId == PhotonNetwork.player.ID) {
            }
            else {
                AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
                // For a remote player, the last back card in their container is swapped for a
                // face-up copy at the same position and rotation; an empty container gives -1, and
                // then no view changes.
                int cIndex = gamePlayerInfos[pId].unoCardContainer.transform.childCount - 1;
                if (cIndex >= 0) {
                    GameObject card = gamePlayerInfos[pId].unoCardContainer.transform.GetChild(cIndex).gameObject;
                    GameObject tempCard = playerToDiscardPileCard = Instantiate(currentUnoCard, card.transform.position, card.transform.rotation);
                    tempCard.transform.SetParent(discardContainer.transform);
                    // The tilt is a random whole number of degrees from -60 to 59. sortingOrder is
                    // read after SetParent, so a card that makes 5 children gets order 5 and draws
                    // above earlier discards.
                    tempCard.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-60, 60));

                    tempCard.GetComponent<SpriteRenderer>().sortingOrder = discardContainer.transform.childCount;
                    // Destroy only takes effect at the end of the frame, so the card is detached
                    // first so that RePositionOtherPlayerCards already counts the smaller hand.
                    card.transform.parent = null;
                    Destroy(card);
                    RePositionOtherPlayerCards(pId, null);
                    startAnimateCardFromOtherPlayerToDiscardPile();
                }
            }

            // An empty hand ends the game: the winner's ID is kept in gameFinishedPlayerId for
            // ShowGameOver one second later, and the return skips the next-turn and UNO-challenge
            // steps.
            if (playerCards.Count == 0) {
                gameFinishedPlayerId = pId;
                Invoke("ShowGameOver", 1f);
                return;
            }
            WhoShouldMoveNext(currentUnoCard);
            // The UNO-challenge check runs after the next mover has been chosen, using the hand as
            // it is after the play.
            CanChallengeUnoPlayer(pId, playerCards);
        }
        else if (eventcode == FROM_DECK_TO_DISCARD_PILE) {
            // Payload is [playerId, cardId]; the drawn card goes straight from the draw pile to
            // the discard pile, and remote clients show a face-up copy flying from the deck.
            int[] tempList = (int[])content;
            int pId = tempList[0];
            int cardId = tempList[1];
            gamePlayerInfos[pId].highlighter.SetActive(false);
            unoDiscardPile.Add(cardId);
            unoCards.Remove(cardId);
            currentUnoCard = unoCardsViews[cardId];
            currentLoader.fillAmount = 1;
            currentLoader = null;
            if (pId == PhotonNetwork.player.ID) {
            }
            else {
                AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
                GameObject tempCard = deckToPlayerCard = Instantiate(currentUnoCard, deckPosition.transform.position, deckPosition.transform.rotation);
                tempCard.transform.SetParent(discardContainer.transform);
                tempCard.GetComponent<SpriteRenderer>().sortingOrder = discardContainer.transform.childCount;
                tempCard.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-60, 60));
                startAnimateCardFromDeckToDiscardPile(false);
            }

            WhoShouldMoveNext(currentUnoCard);
        }
        else if (eventcode == FROM_DECK_TO_PLAYER) {
            int[] tempList = (int[])content;
            // lastPlayerId records who drew; the card leaves the draw pile and joins that player's
            // hand before any view is made.
            int pId = lastPlayerId = tempList[0];
            int cardId = tempList[1];
            unoCards.Remove(cardId);
            List<int> playerCards = unoPlayersCard[pId];
            playerCards.Add(cardId);

            if (pId == PhotonNetwork.player.ID) {
                Card cardView = unoCardsViews[cardId].GetComponent<Card>();
                // A drawn wild waits for KeepWildCard or MoveWildCard, which end the turn.
                if (isWildCard(cardView)) {
                    wildCardConfirmPanel.SetActive(true);
                    return;
                }
                // For a non-wild draw, the top card is unchanged, so handleExistingCard is handed
                // the same currentUnoCard to carry the turn on.
                resetPlayerHighlighter(pId);
                handleExistingCard(currentUnoCard);
            }
            else {
                AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
                GameObject tempCard = deckToPlayerCard = Instantiate(backView, deckPosition.transform.position, Quaternion.identity);
                // The back card goes into the container of the player at unoGamePlayerIndex rather
                // than pId, so this event is expected while that index still points at the drawer.
                tempCard.transform.parent = gamePlayerInfos[unoPlayers[unoGamePlayerIndex]].unoCardContainer.transform;
                RePositionOtherPlayerCards(unoPlayers[unoGamePlayerIndex], tempCard);
                startAnimateCardFromDeckToOtherPlayer();
                // A player's drawn wild waits here too, for KEEP_WILD_CARD or the played wild.
                if (!IsPlayerBot(pId) && isWildCard(unoCardsViews[cardId].GetComponent<Card>())) {
                    return;
                }
                // Bots never stop for a drawn wild, because the earlier check applies only to
                // non-bot players.
                resetPlayerHighlighter(pId);
                handleExistingCard(currentUnoCard);
            }
        }
        else if (eventcode == KEEP_WILD_CARD) {
            // Content is the player ID; this finishes a kept wild the same way as a normal draw.
            resetPlayerHighlighter((int)content);
            handleExistingCard(currentUnoCard);
        }
        else if (eventcode == COLOR_CHOOSEN) {
            // Payload is [playerId, colorId]. pushedCard takes the current top card, the coloured
            // wild view is made, and the turn index moves forward on every client.
            int[] tempList = (int[])content;
            int pId = tempList[0];
            int colorId = tempList[1];
            gamePlayerInfos[pId].highlighter.SetActive(false);
            pushedCard = currentUnoCard;
            unoPlayerSelectedColor = colorId;
            isDrawFourWildCard = false;
            InstantiateColoredWildDrawFourCard(unoPlayerSelectedColor);
            updateGamePlayerIndex();
            // The master raises PLAYER_TURN before HIGHLIGHT_CARD, both reliable and sent to All,
            // so the master also runs its own events through this handler. Action -1 is sent with
            // the chosen colour under CONSIDER_COLOR.
            if (PhotonNetwork.isMasterClient) {
                RaiseEventOptions opt = new RaiseEventOptions();
                opt.Receivers = ReceiverGroup.All;
                PhotonNetwork.RaiseEvent(PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, opt);
                int[] data = { unoPlayers[unoGamePlayerIndex], colorId, Card.CONSIDER_COLOR, -1 };
                PhotonNetwork.RaiseEvent(HIGHLIGHT_CARD, data, true, opt);
            }
        }
        else if (eventcode == PUSHED_WILD_FOUR_CARD) {
            // Payload is [playerId, cardId, colorId, hasSameColorCards]; the sender's ID also goes
            // into draw4SentPlayerId.
            currentLoader.fillAmount = 1;
            currentLoader = null;

            int[] tempCards = (int[])content;
            int pId = draw4SentPlayerId = tempCards[0];
            int cardId = tempCards[1];
            int colorId = tempCards[2];
            unoPlayerSelectedColor = colorId;
            hasSameColorCards = tempCards[3];
  

            gamePlayerInfos[pId].highlighter.SetActive(false);
            unoDiscardPile.Add(cardId);

            List<int> playerCards = unoPlayersCard[pId];
            playerCards.Remove(cardId);

            Card card;
            // The top card becomes the first draw-four prefab whose colour equals colorId; if none
            // matches, currentUnoCard keeps its earlier value.
            foreach (GameObject cardView in unoWildFourCardsViews) {
                card = cardView.GetComponent<Card>();
                if (card.cardColor == (Card.UnoCardColor)colorId) {
                    currentUnoCard = cardView;
                    break;
                }
            }

            if (pId == PhotonNetwork.player.ID) {

            }
            else {
                // The place-card sound is left out for bots, but the WILD_CARD sound below plays
                // for any remote sender whose container still holds a card.
                if (!IsPlayerBot(pId)) {
                    AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
                }
                int cIndex = gamePlayerInfos[pId].unoCardContainer.transform.childCount - 1;
            
                if (cIndex >= 0) {
                    GameObject backCard = gamePlayerInfos[pId].unoCardContainer.transform.GetChild(cIndex).gameObject;
                    // The face-up copy is kept as pushedCard and playerToDiscardPileCard for the
                    // wild-card animation.
                    GameObject tempCard = pushedCard = playerToDiscardPileCard = Instantiate(unoCardsViews[cardId], backCard.transform.position, backCard.transform.rotation);

                    tempCard.transform.SetParent(discardContainer.transform);
                    tempCard.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-60, 60));

                    tempCard.GetComponent<SpriteRenderer>().sortingOrder = discardContainer.transform.childCount;

                    backCard.transform.parent = null;
                    Destroy(backCard);
                    RePositionOtherPlayerCards(pId, null);
                    isDrawFourWildCard = true;
                    Invoke("shakeCamera", CAMERA_SHAKE_DELAY);
                    startAnimateWildCardToDiscardPile();
                    AudioManager.getInstance().PlaySound(AudioManager.WILD_CARD);
                }

            }

            // Unlike PUSHED_UNO_CARD, GameOver is called at once here, with no one-second delay.
            if (playerCards.Count == 0) {
                GameOver(pId);
                return;
            }

            // No PLAYER_TURN event is raised for a draw four: every client moves the index forward
            // itself and lights up the next player's highlighter and timer.
            updateGamePlayerIndex();
            CanChallengeUnoPlayer(pId, playerCards);
            gamePlayerInfos[unoPlayers[unoGamePlayerIndex]].highlighter.SetActive(true);
            currentLoader = gamePlayerInfos[unoPlayers[unoGamePlayerIndex]].playerLoader;
            turnManager.BeginTurn();
            
            // The next player decides whether to challenge: the local player gets challengePanel,
            // and a bot decides only on the master, given the sender's ID.
            if (unoPlayers[unoGamePlayerIndex] == PhotonNetwork.player.ID) {
                challengePanel.SetActive(true);
            }
            else if(IsPlayerBot(unoPlayers[unoGamePlayerIndex]) && PhotonNetwork.isMasterClient){
                letBotChallengePlayer(pId);
            }

        }
        else if (eventcode == PUSHED_WILD_CARD) {
            // Payload is [playerId, cardId, colorId], the same layout as a draw four without the
            // flag; the top card is chosen from unoWildCardsViews by colour.
            int[] tempCards = (int[])content;
            int pId = draw4SentPlayerId = tempCards[0];
            int cardId = tempCards[1];
            int colorId = tempCards[2];
            unoPlayerSelectedColor = colorId;
            gamePlayerInfos[pId].highlighter.SetActive(false);
            unoDiscardPile.Add(cardId);
            List<int> playerCards = unoPlayersCard[pId];
            playerCards.Remove(cardId);

            Card card;
            foreach (GameObject cardView in unoWildCardsViews) {
                card = cardView.GetComponent<Card>();
                if (card.cardColor == (Card.UnoCardColor)colorId) {
                    currentUnoCard = cardView;
                    break;
                }
            }

            if (pId == PhotonNetwork.player.ID) {

            }
            else {

                if (!IsPlayerBot(pId)) {
                    AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
                }
                int cIndex = gamePlayerInfos[pId].unoCardContainer.transform.childCount - 1;

                if (cIndex >= 0) {
                    GameObject backCard = pushedCard=gamePlayerInfos[pId].unoCardContainer.transform.GetChild(cIndex).gameObject;
                    GameObject tempCard = pushedCard = playerToDiscardPileCard = Instantiate(unoCardsViews[cardId], backCard.transform.position, backCard.transform.rotation);

                    tempCard.transform.SetParent(discardContainer.transform);
                    tempCard.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-60, 60));

                    tempCard.GetComponent<SpriteRenderer>().sortingOrder = discardContainer.transform.childCount;

                    backCard.transform.parent = null;
                    Destroy(backCard);
                    RePositionOtherPlayerCards(pId, null);
                    // isDrawFourWildCard is cleared so the shared wild animation treats this as a
                    // plain wild.
                    isDrawFourWildCard = false;
                    Invoke("shakeCamera", CAMERA_SHAKE_DELAY);
                    startAnimateWildCardToDiscardPile();
                }
            }

            if (playerCards.Count == 0) {
                GameOver(pId);
                return;
            }

            // The WILD_CARD sound plays on every client, the sender's too, once the game-over
            // check has passed.
            AudioManager.getInstance().PlaySound(AudioManager.WILD_CARD);
            updateGamePlayerIndex();
            CanChallengeUnoPlayer(pId, playerCards);
            // As with COLOR_CHOOSEN, the master hands the turn on and asks for cards of the chosen
            // colour.
            if (PhotonNetwork.isMasterClient) {
                RaiseEventOptions opt = new RaiseEventOptions();
                opt.Receivers = ReceiverGroup.All;
                PhotonNetwork.RaiseEvent(PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, opt);
                int[] data = { unoPlayers[unoGamePlayerIndex], colorId, Card.CONSIDER_COLOR, -1 };
                PhotonNetwork.RaiseEvent(HIGHLIGHT_CARD, data, true, opt);
            }

        }
        else if (eventcode == DRAW_FOUR_CARDS || eventcode == FINE_PLAYER) {
            // Payload is [playerId, card ids...] of any length, and the loop starts at 1. For
            // example, {5, 3, 17} gives player 5 cards 3 and 17. FINE_PLAYER shows "DRAW 2 CARDS"
            // whatever the count.
            int[] tempList = (int[])content;
            int pId = tempList[0];
            if (eventcode == FINE_PLAYER) {
                ShowUnoMessage("DRAW 2 CARDS");
            }
            else {
                challengeMessage.text = "CHALLENGE SUCCESSFUL";
                challengeAnimator.SetTrigger("show_challenge");
                ShowUnoMessage("DRAW 4 CARDS");
            }
            for (int i = 1; i < tempList.Length; i++) {
                unoPlayersCard[pId].Add(tempList[i]);
                unoCards.Remove(tempList[i]);
                // Each card leaves the draw pile and gets a view at once, and only one animation
                // starts after the loop.
                if (pId == PhotonNetwork.player.ID) {
                    GameObject cardView = unoCardsViews[tempList[i]];
                    GameObject tempCard = Instantiate(cardView, deckPosition.transform.position, Quaternion.identity);
                    tempCard.transform.parent = unoCardContainer.transform;
                    instantiatedUnoCards.Add(tempList[i], tempCard);
                    RePositionUnoCards(tempCard);
                }
                else {
                    GameObject tempCard = Instantiate(backView, deckPosition.transform.position, Quaternion.identity);
                    tempCard.transform.parent = gamePlayerInfos[pId].unoCardContainer.transform;
                    RePositionOtherPlayerCards(pId, tempCard);
                }
            }
            if (pId == PhotonNetwork.player.ID) {
                startAnimateCardFromDeckToPlayer();
            }
            else {
                startAnimateCardFromDeckToOtherPlayer();
            }

        }
        else if (eventcode == DRAW_SIX_CARDS) {
            challengeMessage.text = "CHALLENGE FAILED";
            challengeAnimator.SetTrigger("show_challenge");
            ShowUnoMessage("DRAW 6 CARDS");
            // handleDrawnCards receives the raw payload; DRAW_SIX_CARDS and NO_CHALLENGE differ
            // only in the message and challenge banner shown.
            handleDrawnCards(content);
        }
        else if (eventcode == NO_CHALLENGE) {
            ShowUnoMessage("DRAW 4 CARDS");
            handleDrawnCards(content);
        }
        else if (eventcode == OFFLINE_PLAYER_JOINED) {
            Debug.LogError("OFFLINE_PLAYER_JOINED:");
            // Payload is [pId, offlinePlayerId, avatarIndex]; the offline player is stored under
            // tempList[1] and named from avatar.getOfflinePlayer.
            OfflinePlayerAdded = true;
            int[] tempList = (int[])content;
            int pId = tempList[0];
            unoOfflinePlayers.Add(tempList[1], avatar.getOfflinePlayer(tempList[2]));
            AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLAYER_JOINED);

            // The client whose ID equals tempList[0] does not append the new ID to unoPlayers
            // here; every other client does.
            if (pId == PhotonNetwork.player.ID) {
            }
            else {
                unoPlayers.Add(tempList[1]);
            }

            // myIndex is the local player's position in unoPlayers, and it equals unoPlayers.Count
            // if the local ID is missing.
            int myIndex = 0;
            for (int i = 0; i < unoPlayers.Count; i++) {
                if (unoPlayers[i] == PhotonNetwork.player.ID) {
                    break;
                }
                myIndex++;
            }

            // Adding (maxPlayers-1)*myIndex is the same as subtracting myIndex modulo maxPlayers,
            // so this is the newest player's seat counted from the local seat. With maxPlayers 4,
            // myIndex 1 and Count 3, (2+3)%4 gives 1, the next seat.
            int playerIndex = (unoPlayers.Count - 1 + (maxPlayers - 1) * myIndex) % maxPlayers;

        
            playerViews[playerIndex].pic.gameObject.SetActive(true);
            playerViews[playerIndex].profileAnim.enabled = false;
            playerViews[playerIndex].name.text = unoOfflinePlayers[tempList[1]].name;
            setOfflinePlayerPicture(playerViews[playerIndex].pic, unoOfflinePlayers[tempList[1]]);
        }
        else if (eventcode == SAY_UNO) {
            // challengeUnoPlayerId holds the player who called UNO, and the challenge button is
            // hidden on every client.
            challengeUnoPlayerId = (int)content;
            challengeButton.SetActive(false);
            cameraAnim.SetTrigger("zoom");
            ShowUnoMessage("UNO");
            AudioManager.getInstance().PlaySound(AudioManager.UNO);
        }
        else if (eventcode == CHALLENGE_UNO_PLAYER) {
            // Clearing challengeUnoPlayerId and checking lastChallengedPlayerId means repeated
            // challenges of the same player fine them only once, until PUSHED_UNO_CARD resets the
            // check.
            int pId = (int)content;
            challengeButton.SetActive(false);
            challengeUnoPlayerId = -999;
            if (lastChallengedPlayerId != pId) {
                lastChallengedPlayerId = pId;
                FinePlayer(pId);
            }
        }
        else if (eventcode == PLAYER_SKIPPED) {
            int pId = (int)content;
            AudioManager.getInstance().PlaySound(AudioManager.SKIP);
            gamePlayerInfos[pId].skipAnim.SetTrigger("skipped");
        }
        else if (eventcode == PLAYER_TURN_ENDS) {
            // A turn timeout: the top card is read before the turn moves on. The master announces
            // the skip, and then every client moves the index forward in step.
            int playerId = (int)content;
            resetPlayerHighlighter(playerId);

            Card card = currentUnoCard.GetComponent<Card>();
            ShowUnoMessage("TIME OUT! SKIPPED");
            RaiseEventOptions opt = new RaiseEventOptions();
            if (PhotonNetwork.isMasterClient) {
                opt.Receivers = ReceiverGroup.All;
                PhotonNetwork.RaiseEvent(PLAYER_SKIPPED, playerId, true, opt);
            }
            updateGamePlayerIndex();
            if (PhotonNetwork.isMasterClient) {
                Debug.LogError("Game Player Index:" + unoGamePlayerIndex);
                Debug.LogError("Game Player ID: " + unoPlayers[unoGamePlayerIndex]);
                opt = new RaiseEventOptions();
                opt.Receivers = ReceiverGroup.All;
                PhotonNetwork.RaiseEvent(PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, opt);
                // The next player is asked to match the top card's colour, with SKIP_FIRST_CARD as
                // the action.
                int[] data = { unoPlayers[unoGamePlayerIndex], (int)card.cardColor, Card.CONSIDER_COLOR, (int)HighlightAction.SKIP_FIRST_CARD };
                PhotonNetwork.RaiseEvent(HIGHLIGHT_CARD, data, true, opt);
            }
        }
        else if (eventcode == SEND_UNO_MESSAGE) {
            // The text is "text:number" split on ':'; only the first two parts are used, and
            // int.Parse throws if the second part is not a whole number.
            string message = (string)content;
            string[] data = message.Split(':');
            
            ChatUnoMessage(data[0], int.Parse(data[1]));
        }
    }

    #region controller
    /// <summary>
    /// Runs on the master with the ID of the player who played the draw four. If that player holds
    /// 10 or more cards, the bot challenges; otherwise Random.Range(0, 2) gives 0 or 1, an even
    /// split.
    /// </summary>
    private void letBotChallengePlayer(int playerId) {
        bool willChallenge;
        if (unoPlayersCard[playerId].Count >= 10) {
            Debug.LogError("Bot Challenging sender has more cards");
            willChallenge = true;
        }
        else {
            willChallenge = (Random.Range(0, 2) == 1);
        }
        if (willChallenge) {
            Debug.LogError("Bot Challenging");
            // ChallengeYesClicked and ChallengeNoClicked are called by name after a random delay,
            // the same ones the local challenge panel's choices lead to.
            Invoke("ChallengeYesClicked", Random.Range(BOT_DELAY_MIN, BOT_DELAY_MAX));
        }
        else {
            Debug.LogError("Bot not Challenging");
            Invoke("ChallengeNoClicked", Random.Range(BOT_DELAY_MIN, BOT_DELAY_MAX));
        }
    }

    /// <summary>
    /// Invoked by name from PUSHED_UNO_CARD one second after a hand empties, using the ID stored in
    /// gameFinishedPlayerId.
    /// </summary>
    private void ShowGameOver() {
        GameOver(gameFinishedPlayerId);
    }

    #endregion

    #region animations
    /// <summary>
    /// Counts the bot's cards per colour and picks the colour that first reaches the highest count,
    /// with RED when the hand is empty. With colours BLUE, GREEN, BLUE, GREEN, BLUE reaches 2
    /// first, and GREEN's later 2 does not beat it.
    /// </summary>
    private void makeBotChooseColor(int playerId) {
        Dictionary<Card.UnoCardColor, int> colorCards = new Dictionary<Card.UnoCardColor, int>();

        Card.UnoCardColor chosenColor = Card.UnoCardColor.RED;
        int maxCount = 0;
        Card cardView;
        foreach (int cardId in unoPlayersCard[playerId]) {
            cardView = unoCardsViews[cardId].GetComponent<Card>();
            if (colorCards.ContainsKey(cardView.cardColor)) {
                colorCards[cardView.cardColor]++;
                if (colorCards[cardView.cardColor] > maxCount) {
                    maxCount = colorCards[cardView.cardColor];
                    chosenColor = cardView.cardColor;
                }
            }
            else {
                colorCards[cardView.cardColor] = 1;
                if (colorCards[cardView.cardColor] > maxCount) {
                    maxCount = colorCards[cardView.cardColor];
                    chosenColor = cardView.cardColor;
                }
            }
        }
        // onSelectedColor receives the colour's enum value as an int.
        onSelectedColor((int)chosenColor);
    }
    #endregion

    #region ending_game

    /// <summary>
    /// The winner is taken out of unoPlayers so that showSecondWinner and showThirdWinner rank only
    /// the players still left.
    /// </summary>
    private void showFirstWinner(int playerId) {
        GamePlayerInfo gamePlayerInfo = gamePlayerInfos[playerId];
        GameObject view = gamePlayerInfo.view;
        firstWinnerRect = view.GetComponent<RectTransform>();
        startAnimateFirstWinner();
        unoPlayers.Remove(playerId);

        if (playerId == PhotonNetwork.player.ID) {
            // The cast applies to gameBet before doubling, so a bet of 25.7 pays 50 coins.
            int bet = (int)LevelManager.getInstance().gameBet * 2;
            unoCoins.text = bet.ToString();
            rewardPlayer(bet);
            LevelManager.getInstance().showRateUs();
        }

        // XP is awarded only when a LeaderBoardManager instance exists and the winner is the local
        // player.
        LeaderBoardManager lManager = LeaderBoardManager.getInstance();
        if (lManager != null) {
            if (playerId == PhotonNetwork.player.ID) {
                int winXp = lManager.WIN_MATCH_XP;
                unoXps.text = winXp.ToString();
                lManager.UpdatePlayerXp(winXp);
            }
        }
    }

    /// <summary>
    /// Among the remaining players other than playerId, those with the fewest cards are scored:
    /// draw four and wild are worth 50, skip, reverse and draw two 20, and other cards their enum
    /// value. The highest score wins. For example, {WILD_CARD, SKIP} = 70 beats {REVERSE, DRAW_TWO}
    /// = 40.
    /// </summary>
    private void showSecondWinner(int playerId) {
        int minCards = 999;
        foreach (int pId in unoPlayers) {
            if (pId != playerId && unoPlayersCard[pId].Count < minCards) {
                minCards = unoPlayersCard[pId].Count;
            }
        }

        Dictionary<int, int> possibleWinners = new Dictionary<int, int>();

        Card cardView;
        foreach (int pId in unoPlayers) {
            if (pId != playerId && unoPlayersCard[pId].Count <= minCards) {
                int score = 0;
                foreach (int cardId in unoPlayersCard[pId]) {
                    cardView = unoCardsViews[cardId].GetComponent<Card>();
                    if (cardView.cardValue == Card.UnoCardValue.DRAW_FOUR || cardView.cardValue == Card.UnoCardValue.WILD_CARD) {
                        score += 50;
                    }
                    else if (cardView.cardValue == Card.UnoCardValue.SKIP || cardView.cardValue == Card.UnoCardValue.REVERSE || cardView.cardValue == Card.UnoCardValue.DRAW_TWO) {
                        score += 20;
                    }
                    else {
                        score += (int)cardView.cardValue;
                    }
                }
                possibleWinners.Add(pId, score);
            }
        }

        // winnerId stays 0 if no candidate exists, so the ContainsKey guard below skips the
        // animation in that case.
        int maxScore = -1;
        int winnerId = 0;
        foreach (var item in possibleWinners) {
            if (item.Value > maxScore) {
                maxScore = item.Value;
                winnerId = item.Key;
            }
        }
        if (gamePlayerInfos.ContainsKey(winnerId)) {
            GamePlayerInfo gamePlayerInfo = gamePlayerInfos[winnerId];
            GameObject view = gamePlayerInfo.view;
            secondWinnerRect = view.GetComponent<RectTransform>();
            startAnimateSecondWinner();
        }
        unoPlayers.Remove(winnerId);

        if (winnerId == PhotonNetwork.player.ID) {
            // Second place is paid the bet itself, cast to int.
            int bet = (int)LevelManager.getInstance().gameBet;
            unoCoins.text = bet.ToString();
            rewardPlayer(bet);
        }

        LeaderBoardManager lManager = LeaderBoardManager.getInstance();
        if (lManager != null) {
            if (winnerId == PhotonNetwork.player.ID) {
                int winXp = lManager.WIN_MATCH_XP_2;
                unoXps.text = winXp.ToString();
                lManager.UpdatePlayerXp(winXp);
            }
        }
    }

    /// <summary>
    /// Ranks the players still in unoPlayers, expecting the first and second places already
    /// removed, with the same fewest-cards-then-highest-score rule as showSecondWinner.
    /// </summary>
    private void showThirdWinner() {
        int minCards = 999;
        foreach (int pId in unoPlayers) {
            if (unoPlayersCard[pId].Count < minCards) {
                minCards = unoPlayersCard[pId].Count;
            }
        }

        Dictionary<int, int> possibleWinners = new Dictionary<int, int>();

        Card cardView;
        foreach (int pId in unoPlayers) {
            if (unoPlayersCard[pId].Count == minCards) {
                int score = 0;
                foreach (int cardId in unoPlayersCard[pId]) {
                    cardView = unoCardsViews[cardId].GetComponent<Card>();
                    if (cardView.cardValue == Card.UnoCardValue.DRAW_FOUR || cardView.cardValue == Card.UnoCardValue.WILD_CARD) {
                        score += 50;
                    }
                    else if (cardView.cardValue == Card.UnoCardValue.SKIP || cardView.cardValue == Card.UnoCardValue.REVERSE || cardView.cardValue == Card.UnoCardValue.DRAW_TWO) {
                        score += 20;
                    }
                    else {
                        score += (int)cardView.cardValue;
                    }
                }
                possibleWinners.Add(pId, score);
            }
        }

        int maxScore = -1;
        int winnerId = 0;
        foreach (var item in possibleWinners) {
            if (item.Value > maxScore) {
                maxScore = item.Value;
                winnerId = item.Key;
            }
        }

        if (winnerId == PhotonNetwork.player.ID) {
            // The cast comes before the division, so it is integer division: a bet of 25 pays 12
            // coins.
            int bet = (int)LevelManager.getInstance().gameBet / 2;
            unoCoins.text = bet.ToString();
            rewardPlayer(bet);
        }

        LeaderBoardManager lManager = LeaderBoardManager.getInstance();
        if (lManager != null) {
            if (winnerId == PhotonNetwork.player.ID) {
                int winXp = lManager.WIN_MATCH_XP_3;
                lManager.UpdatePlayerXp(winXp);
                unoXps.text = winXp.ToString();
            }
        }

        // The view is animated only if winnerId has an entry in gamePlayerInfos; the winner is
        // then taken out of unoPlayers like the earlier places.
        if (gamePlayerInfos.ContainsKey(winnerId)) {
            GamePlayerInfo gamePlayerInfo = gamePlayerInfos[winnerId];
            GameObject view = gamePlayerInfo.view;
            thirdWinnerRect = view.GetComponent<RectTransform>();
            startAnimateThirdWinner();
        }
        unoPlayers.Remove(winnerId);
    }
    #endregion

}
