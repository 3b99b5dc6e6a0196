/*
 * Handles the local player's side of an UNO-style round: resolving a draw-four challenge, dragging
 * a card from the hand onto the discard pile, drawing from the deck, dealing hands, choosing a
 * wild card's color, and showing rewarded-ad coin panels. Each move is applied to the local scene
 * first and then broadcast with PhotonNetwork.RaiseEvent to ReceiverGroup.All. Most payloads are
 * int arrays whose element 0 is the acting player's ID. Animations are driven by flag-and-timer
 * pairs: a start method sets a flag and resets its timer, Update advances the timer each frame,
 * and Update calls the matching stop method once the timer passes its end value. Several
 * animations share the single duration/endDuration pair.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using Photon;

public partial class PhotonManager : Photon.PunBehaviour, IPunTurnManagerCallbacks
{

	#region Challenge

	/// <summary>
	/// Resolves a challenge from the hasSameColorCards field. When it is 1, the draw-four sender
	/// held a card of the discard's color (see checkPlayerHasSameColorCards), so the sender draws
	/// four. When it is 0, the current player draws six. Any other value only closes the panel and
	/// resets the fields.
	/// </summary>
	public void ChallengeYesClicked()
	{
		challengePanel.SetActive(false);
        if (hasSameColorCards == 1)
		{
			// The penalty is applied only when a sender ID was recorded; the value -1111 skips
			// this branch.
			if (draw4SentPlayerId != -1111)
			{
				Debug.LogError("Challenge success..Sender receive 4 cards");
				// Receivers read element 0 as the owner of the cards. For example, sender 2
				// drawing four cards yields {2, c1, c2, c3, c4}.
				List<int> listUnoCards = drawFourCards();
				listUnoCards.Insert(0, draw4SentPlayerId);
				RaiseEventOptions options = new RaiseEventOptions();
				options.Receivers = ReceiverGroup.All;
				PhotonNetwork.RaiseEvent(DRAW_FOUR_CARDS, listUnoCards.ToArray(), true, options);
				// The turn stays with the current player. If that is the local player, playing
				// resumes and the cards matching the discard are lifted; the else branch schedules
				// OnBotsTurn instead.
				if (unoPlayers[unoGamePlayerIndex] == PhotonNetwork.player.ID)
				{
					isUnoPlayerTurn = true;
					turnPlayerId = unoPlayers[unoGamePlayerIndex];
					Card unoCard = currentUnoCard.GetComponent<Card>();
					movePlayableCardsUp((int)unoCard.cardValue, (int)unoCard.cardColor);
				}
				else
				{
					int delay = UnityEngine.Random.Range(BOT_DELAY_MIN, BOT_DELAY_MAX);
					Card unoCard = currentUnoCard.GetComponent<Card>();
					// The highlights layout is player ID, color, the Card.CONSIDER_COLOR flag,
					// then value.
					highlights = new int[] { unoPlayers[unoGamePlayerIndex], (int)unoCard.cardColor, Card.CONSIDER_COLOR, (int)unoCard.cardValue };
					if (isLastMoveableCards(unoPlayers[unoGamePlayerIndex]))
					{
						// When isLastMoveableCards holds for that player, the random bot delay is
						// replaced by a fixed 2 seconds.
						delay = 2;
					}
					Invoke("OnBotsTurn", delay);
				}
			}
		}
        else if (hasSameColorCards == 0)
		{
			Debug.LogError("Challenge failed..Player receive 6 cards");
			List<int> listUnoCards = drawSixCards();
			// Card views are created only on the local player's device, keyed by card number.
			// Dictionary.Add throws if a drawn number is already in instantiatedUnoCards.
			for (int i = 0; i < listUnoCards.Count; i++)
			{
				if (unoPlayers[unoGamePlayerIndex] == PhotonNetwork.player.ID)
				{
					GameObject card = unoCardsViews[listUnoCards[i]];
					GameObject go = Instantiate(card, deckPosition.transform.position, Quaternion.identity);
					go.transform.parent = unoCardContainer.transform;
					instantiatedUnoCards.Add(listUnoCards[i], go);
					RePositionUnoCards(go);
				}
			}

			if (unoPlayers[unoGamePlayerIndex] == PhotonNetwork.player.ID)
			{
				startAnimateCardFromDeckToPlayer();
			}
			// The player ID is prepended only after the loop, so the loop above walks card numbers
			// alone.
			listUnoCards.Insert(0, unoPlayers[unoGamePlayerIndex]);
			RaiseEventOptions options = new RaiseEventOptions();
			options.Receivers = ReceiverGroup.All;
			PhotonNetwork.RaiseEvent(DRAW_SIX_CARDS, listUnoCards.ToArray(), true, options);
		}
		// Both fields are reset so that a repeated click cannot apply the penalty a second time.
		draw4SentPlayerId = -1111;
        hasSameColorCards = -1;

	}

    /// <summary>
    /// The current player declines to challenge and takes four cards. These are built into the
    /// local hand the same way as a failed challenge and broadcast as NO_CHALLENGE.
    /// </summary>
    public void ChallengeNoClicked()
	{
        challengePanel.SetActive(false);
        List<int> listUnoCards = drawFourCards();
		for (int i = 0; i < listUnoCards.Count; i++)
		{
			if (unoPlayers[unoGamePlayerIndex] == PhotonNetwork.player.ID)
			{
				GameObject card = unoCardsViews[listUnoCards[i]];
				GameObject go = Instantiate(card, deckPosition.transform.position, Quaternion.identity);
				go.transform.parent = unoCardContainer.transform;
				instantiatedUnoCards.Add(listUnoCards[i], go);
				RePositionUnoCards(go);
			}
		}

		if (!IsPlayerBot(unoPlayers[unoGamePlayerIndex]))
		{
			startAnimateCardFromDeckToPlayer();
		}
		listUnoCards.Insert(0, unoPlayers[unoGamePlayerIndex]);
		RaiseEventOptions options = new RaiseEventOptions();
		options.Receivers = ReceiverGroup.All;
		PhotonNetwork.RaiseEvent(NO_CHALLENGE, listUnoCards.ToArray(), true, options);

        hasSameColorCards = -1;
    }

    #endregion

    /// <summary>
    /// Wild means WILD_CARD or DRAW_FOUR. DrawCardFromDeck uses this so that a drawn wild is never
    /// auto-played onto the discard pile.
    /// </summary>
    private bool isWildCard(Card card)
	{
		return card.cardValue == Card.UnoCardValue.WILD_CARD || card.cardValue == Card.UnoCardValue.DRAW_FOUR;
	}

	/// <summary>
	/// Picks p1, p2 or p3 by event code; any other code falls through to p4. That list is then
	/// overwritten with the received hand and registered in unoPlayersCard.
	/// </summary>
	private List<int> saveOtherPlayersCards(byte eventcode, int[] unoCards)
	{
		List<int> playerCards;
		if (eventcode == SEND_PLAYER_1_UNO_CARDS)
		{
			playerCards = p1;
			convertPlayerCardstoList(p1, unoCards);
		}
		else if (eventcode == SEND_PLAYER_2_UNO_CARDS)
		{
			playerCards = p2;
			convertPlayerCardstoList(p2, unoCards);
		}
		else if (eventcode == SEND_PLAYER_3_UNO_CARDS)
		{
			playerCards = p3;
			convertPlayerCardstoList(p3, unoCards);
		}
		else
		{
			playerCards = p4;
			convertPlayerCardstoList(p4, unoCards);
		}
		return playerCards;
	}

	/// <summary>
	/// Replaces the list's contents with a copy of the array, keeping element 0.
	/// </summary>
	void convertArrayToList(List<int> list, int[] content)
	{
		list.Clear();
		for (int i = 0; i < content.Length; i++)
		{
			list.Add(content[i]);
		}
	}

	/// <summary>
	/// Element 0 is a header, so building starts at index 1, with one GamePlayer per remaining ID.
	/// </summary>
	void convertUnoPlayerstoList(List<GamePlayer> list, int[] content)
	{
		list.Clear();
		for (int i = 1; i < content.Length; i++)
		{
			list.Add(new GamePlayer(content[i]));
		}
	}

	/// <summary>
	/// Element 0 is the owning player's ID, as inserted in distributeUnoCards. The remaining card
	/// numbers are sorted ascending. Dictionary.Add throws if that player ID is already registered
	/// in unoPlayersCard.
	/// </summary>
	void convertPlayerCardstoList(List<int> list, int[] content)
	{
		list.Clear();
		for (int i = 1; i < content.Length; i++)
		{
			list.Add(content[i]);
		}
		list.Sort();
		unoPlayersCard.Add(content[0], list);
	}

	/// <summary>
	/// Each frame runs in this order: pointer input, stop checks, per-frame UNO animation steps,
	/// timer UI, then the trick-game animations. Because stop checks come before the steps, an
	/// animation that finishes in one frame is switched off before it would take another step.
	/// </summary>
	void Update()
	{

		// A press starts a selection only while no panel is open.
		if (Input.GetMouseButtonDown(0) && !IsAnyPanelOpen())
		{
			highlightSelectedCard();
		}

		// While the button is held, the card follows the pointer but keeps its own z value.
		if (Input.GetMouseButton(0) && userTouchedCard != null)
		{
            Vector3 currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            currentMousePosition.z = userTouchedCard.transform.position.z;
            userTouchedCard.transform.position = currentMousePosition;
            if (userTouchedCard.transform.localPosition.y > 2.5f)
            {
            }
            if (Mathf.Abs(touchedCardInitialLocation.y - userTouchedCard.transform.localPosition.y) > 2.0f)
            {
            }
			// The card becomes pushable once it is dragged more than 0.5 world units vertically.
			// For example, a press at y = -3.0 dragged to y = -2.4 gives 0.6, which sets
			// canPushCard.
			if (Mathf.Abs(initialTouchPosition.y - currentMousePosition.y) > 0.5f)
			{
                canPushCard = true;
			}
			
		}
		else if (Input.GetMouseButtonUp(0) && userTouchedCard != null)
		{
			if(canPushCard)
			{
				// After reparenting, childCount includes this card, so its sortingOrder draws it
				// above every earlier discard.
				userTouchedCard.transform.parent = discardContainer.transform;
				userTouchedCard.GetComponent<SpriteRenderer>().sortingOrder = discardContainer.transform.childCount;

				int number = 0;
				GameObject dataValue = null;
				Vector3 cardCurrentLocation;
				bool isWildCard = false;
				// Finds the dictionary key for the touched object by scanning. If the object is
				// not in instantiatedUnoCards, number stays 0 and dataValue stays null.
				if (instantiatedUnoCards.ContainsValue(userTouchedCard))
				{
					foreach (KeyValuePair<int, GameObject> unoCard in instantiatedUnoCards)
					{
                        Card collectedCard = unoCard.Value.GetComponent<Card>();
                        if (unoCard.Value == userTouchedCard)
                        {
                            if(collectedCard.cardValue == Card.UnoCardValue.WILD_CARD ||
                                   collectedCard.cardValue == Card.UnoCardValue.DRAW_FOUR)
							{
								isWildCard = true;
								number = unoCard.Key;
								dataValue = unoCard.Value;
								if(collectedCard.cardValue == Card.UnoCardValue.DRAW_FOUR)
								{
									// Remembered so that sendWildCards later raises
									// PUSHED_WILD_FOUR_CARD instead of PUSHED_WILD_CARD.
									isDrawFourWildCard = true;
								}else
								{
									isDrawFourWildCard = false;
								}
								
							}
							else 
							{
								number = unoCard.Key;
								dataValue = unoCard.Value;
							}

						}
						else
						{
							cardCurrentLocation = unoCard.Value.transform.localPosition;
							unoCard.Value.transform.localPosition = cardCurrentLocation;
						}
					}
				}
				Debug.LogError("dataValue " + dataValue);
				// A wild card is held back until a color is picked; any other card is played at
				// once.
				if (isWildCard)
				{
					showColorSelector(number, dataValue);
				}
				else
				{
					pushUnoCard(number, dataValue);
				}
				// Clears the selection and the playable list, then folds the hand back into its
				// circular layout.
				cardHighlights.SetActive(false);
				userTouchedCard = null;
				playableUnoCards.Clear();
				MoveUserCardsDownAndCircular();
				startCircularToHorizontalAnimation();
				canPushCard = false;
			}
			else
			{
				// A release below the drag threshold returns the card to the local position
				// recorded on press.
				userTouchedCard.transform.localPosition = unoCardOriginalPosition;
				// An UNO card snapped back is let go; a card of the trick game stays selected.
				if (!instantiatedCards.Contains(userTouchedCard))
					userTouchedCard = null;
			}
		}
		// Each stop check ends its animation once the timer exceeds that animation's end time.
		if (deckToPlayerduration > deckToPlayerdurationEndDuration && animateUnoFromDeckToPlayer)
		{
			Debug.Log("Drag end");
			stopAnimateCardFromDeckToPlayer();
		}
		if (duration > endDuration && animateUnoFromDeckToDiscardPile)
		{
			Debug.Log("Drag end");
			stopAnimateCardFromDeckToDiscardPile();
		}
		if (duration > endDuration && animatePushedUnoCard)
		{
			Debug.Log("Drag end");
			stopAnimateCardToDiscardPile();
		}

		if (firstWinnerduration > firstWinnerendDuration && animateFirstWinner)
		{
			stopAnimateFirstWinner();
		}
		if (secondWinnerduration > secondWinnerendDuration && animateSecondWinner)
		{
			stopAnimateSecondWinner();
		}
		if (thirdWinnerduration > thirdWinnerendDuration && animateThirdWinner)
		{
			stopAnimateThirdWinner();
		}
		if (fourthWinnerduration > fourthWinnerendDuration && animateFourthWinner)
		{
			stopAnimateFourthWinner();
		}
		if (duration > endDuration && animatePushedUnoWildCard)
		{
			Debug.Log("Drag end");
			stopAnimateWildCardToDiscardPile();
		}
		if (deckToOtherPlayerduration > deckToOtherPlayerendDuration && animateUnoFromDeckToOtherPlayer)
		{
			stopAnimateCardFromDeckToOtherPlayer();
		}
		if (duration > endDuration && animateUnoFromPlayerToDiscardPile)
		{
			stopAnimateCardFromOtherPlayerToDiscardPile();
		}
		if (circularToHorizontalduration > circularToHorizontalEndDuration && animateCircularToHorizontal)
		{
			stopCircularToHorizontalAnimation();
		}
		if (playableUnoCardduration > playableUnoCardEndduration && animatePlayableUnoCards)
		{
			stopAnimatePlayableUnoCards();
		}

		// Per-frame steps run for every animation flag that is still set after the stop checks.
		if (animateFirstWinner)
		{
			AnimateFirstWinner();
		}
		if (animateSecondWinner)
		{
			AnimateSecondWinner();
		}
		if (animateThirdWinner)
		{
			AnimateThirdWinner();
		}
		if (animateFourthWinner)
		{
			AnimateFourthWinner();
		}
		if (animatePushedUnoCard)
		{
			animatePushedCard();
		}
		if (animatePushedUnoWildCard)
		{
			animatePushedWildCard();
		}

		if (animateUnoFromDeckToPlayer)
		{
			animateCardFromDeckToPlayer();
		}
		if (animateUnoFromDeckToOtherPlayer)
		{
			animateCardFromDeckToOtherPlayer();
		}
		if (animateUnoFromDeckToDiscardPile)
		{
			animateCardFromDeckToDiscardPile();
		}
		if (animateCircularToHorizontal)
		{
			animateCircularToHorizontalAnimation();
		}
		if (animateUnoFromPlayerToDiscardPile)
		{
			animateCardFromOtherPlayerToDiscardPile();
		}
		if (animatePlayableUnoCards)
		{
			AnimatePlayableUnoCards();
		}


		if (Input.GetMouseButtonUp(0) && quitMenuPanel.GetActive())
		{
		}
		if (turnManager != null)
		{
			// The turn timer is shown with one decimal place.
			TimerView.text = turnManager.RemainingSecondsInTurn.ToString("F1") + " SECONDS"  + "\nIs Timer:" + isPlayerTurn;
		}
		if (IsGameStarted && currentLoader != null && !IsGameOver)
		{
			// The loader shows the remaining fraction of the turn. For example, 12 s left of a 30
			// s turn gives a fill of 0.4.
			currentLoader.fillAmount = turnManager.RemainingSecondsInTurn / turnManager.TurnDuration;
		}
		// Because this is an else-if chain, at most one of these four animations is ended per
		// frame. The pushed-card animations hand on play via handleWhoShouldMoveNextCard, and the
		// hit animations via doMoveAfterHit.
		if (duration > endDuration && animateUserPushedCard)
		{
			Debug.Log("Drag end");
			stopPushCardAnimation();
			handleWhoShouldMoveNextCard();
		}
		else if (duration > endDuration && animateNetworkUserPushedCard)
		{
			stopNetworkedPlayerPushCardAnimation();
			handleWhoShouldMoveNextCard();
		}
		else if (duration > endDuration && animateHitCard)
		{
			stopHitCardAnimation();
			doMoveAfterHit();
		}
		else if (duration > endDuration && animateLocalHitCard)
		{
			stopLocalHitCardAnimation();
			doMoveAfterHit();
		}




		// Lerp runs from the current position with a growing t, so the card slows as it nears the
		// target and lands on it once t reaches 1. With endDuration 0.5, at 0.25 s it covers half
		// the remaining gap.
		if (animateUserPushedCard)
		{
			duration += Time.deltaTime;
			float t = duration / endDuration;
			userTouchedCard.transform.position = Vector3.Lerp(userTouchedCard.transform.position, locationLeft.transform.position, t);
			userTouchedCard.transform.localScale = Vector3.Lerp(userTouchedCard.transform.localScale, new Vector3(cardScale, cardScale, 1f), t);

		}
		if (animateNetworkUserPushedCard)
		{
			duration += Time.deltaTime;
			float t = duration / endDuration;
			thrownCard.transform.position = Vector3.Lerp(thrownCard.transform.position, cardDestinationLocation, t);
			thrownCard.transform.localScale = Vector3.Lerp(thrownCard.transform.localScale, new Vector3(cardScale, cardScale, 1f), t);

		}
		if (animateLocalHitCard)
		{
			duration += Time.deltaTime;
			float t = duration / endDuration;
			// Each collected card moves toward its stored local position and grows back to full
			// scale.
			foreach (KeyValuePair<GameObject, Vector3> cards in hitCardLocations)
			{
				Vector3 location = hitCardLocations[cards.Key];
                cards.Key.transform.localPosition = Vector3.Lerp(cards.Key.transform.localPosition, location, t);
				cards.Key.transform.localScale = Vector3.Lerp(cards.Key.transform.localScale, new Vector3(1f, 1f, 1f), t);
            }
		}
		if (animateHitCard)
		{
			duration += Time.deltaTime;
			float t = duration / endDuration;
			// Every thrown card flies toward the hit player's location while shrinking to 0.4
			// scale.
			for (int i = 0; i < thrownCards.Count; i++)
			{
				thrownCards[i].card.transform.position = Vector3.Lerp(thrownCards[i].card.transform.position, gamePlayerInfos[hitPlayerId].playerLocation, t);
				thrownCards[i].card.transform.localScale = Vector3.Lerp(thrownCards[i].card.transform.localScale, new Vector3(0.4f, 0.4f, 1f), t);
			}


		}
	}

	/// <summary>
	/// Hit-tests 2D colliders at the pointer's world position. A "card" tag starts a selection, and
	/// a "deck" tag draws a card when it is the local player's turn.
	/// </summary>
	void highlightSelectedCard()
	{
		Vector2 touchPoints = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Collider2D cardCollider = Physics2D.OverlapPoint(touchPoints);
		if (cardCollider != null)
		{
			if (cardCollider.gameObject != null)
			{
				if (cardCollider.gameObject.tag.Equals("card"))
				{
					userTouchedCard = cardCollider.gameObject;
					// Recorded so that Update can snap the card back when it is released short of
					// the threshold.
					unoCardOriginalPosition = userTouchedCard.transform.localPosition;
					Debug.LogError(userTouchedCard.name);
					// A card of the trick game stays selected for the DEAL button while it may be
					// played.
					if (instantiatedCards.Contains(userTouchedCard))
					{
						// The press point is recorded, and the selection is dropped again if
						// IsInteractable rejects the card.
						initialTouchPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
						if (!IsInteractable(userTouchedCard))
							userTouchedCard = null;
						return;
					}
					// An UNO card can be dragged only if it is in playableUnoCards; picking one up
					// plays the pick sound.
					foreach (GameObject playableUnoCard in playableUnoCards)
					{
						if (playableUnoCard == userTouchedCard)
						{
                            touchedCardInitialLocation = userTouchedCard.transform.position;
                            initialTouchPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
							audioSource.Play();
							return;
						}
					}
                    // Tapping a card that cannot be played drops the selection and toggles the
                    // hand between its circular and horizontal layouts.
                    userTouchedCard = null;
					
					isCircular = !isCircular;
					
					if(isCircular)
					{
						MoveUserCardsDownAndCircular();
						startCircularToHorizontalAnimation();
					}
					else
					{
						MoveUserCardsUpAndHorizontal();
					}
                    
                }
				else if (cardCollider.gameObject.tag.Equals("deck"))
				{
					if (isUnoPlayerTurn)
					{
						cardHighlights.SetActive(false);
						// Hides the card highlights before drawing, since the hand's playable set
						// is cleared next.
						DrawCardFromDeck();
					}
				}
			}
		}
	}

	/// <summary>
	/// Takes the top card, unoCards[0]. When the draw pile is empty, it first rebuilds the pile
	/// from the discard pile.
	/// </summary>
	void DrawCardFromDeck()
	{
		playableUnoCards.Clear();
		userTouchedCard = null;
		Debug.LogError("Clicked Deck");
		int number = -1;
		if (unoCards.Count > 0)
		{
			number = unoCards[0];
		}
		else
		{
			shuffleDiscardPileAndCreateDrawPileWithoutMaster();
			number = unoCards[0];
		}

		Card unoCard = currentUnoCard.GetComponent<Card>();
		Card collectedCardView = unoCardsViews[number].GetComponent<Card>();

		Debug.LogError("Bot sent:" + collectedCardView.cardValue + " " + collectedCardView.cardColor);

		// Because && binds tighter than ||, the drawn card is auto-played if it matches the
		// discard's color or value and is not wild. Against a red 7, a red 2 or a blue 7 is
		// played; a wild goes to the hand.
		if (unoCard.cardColor == collectedCardView.cardColor && !isWildCard(collectedCardView) || unoCard.cardValue == collectedCardView.cardValue && !isWildCard(collectedCardView))
		{
			isUnoPlayerTurn = false;
			if (unoPlayers[unoGamePlayerIndex] == PhotonNetwork.player.ID)
			{
				AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
				GameObject go = Instantiate(unoCardsViews[number], deckPosition.transform.position, Quaternion.identity);
				deckToPlayerCard = go;
				go.transform.SetParent(discardContainer.transform);
				// The integer Random.Range excludes its maximum, so the tilt is between -60 and 59
				// degrees.
				go.transform.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-60, 60));
				go.GetComponent<SpriteRenderer>().sortingOrder = discardContainer.transform.childCount;
				startAnimateCardFromDeckToDiscardPile(false);
				MoveUserCardsDownAndCircular();
				startCircularToHorizontalAnimation();
			}

			// UNO is declared automatically when the current player's hand list holds exactly one
			// card.
			if (unoPlayersCard[unoPlayers[unoGamePlayerIndex]].Count == 1)
			{
				SayUNOClicked();
			}

			RaiseEventOptions options = new RaiseEventOptions();
			options.Receivers = ReceiverGroup.All;
			// The payload is {player ID, card number}; FROM_DECK_TO_DISCARD_PILE tells receivers
			// that the card went straight to the pile.
			int[] content = new int[2] { unoPlayers[unoGamePlayerIndex], number };
			PhotonNetwork.RaiseEvent(FROM_DECK_TO_DISCARD_PILE, content, true, options);
		}
		else
		{
			isUnoPlayerTurn = false;
			userTouchedCard = null;
			playableUnoCards.Clear();
			if(isWildCard(collectedCardView))
            {
            }
            if (unoPlayers[unoGamePlayerIndex] == PhotonNetwork.player.ID)
			{
				AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
				// The new card is kept in wilcardCard and deckToPlayerCard for the deck-to-player
				// animation, and is parented to the current player's hand container.
				GameObject go = (wilcardCard = Instantiate(unoCardsViews[number], deckPosition.transform.position, Quaternion.identity));
				deckToPlayerCard = go;
				go.transform.parent = gamePlayerInfos[unoPlayers[unoGamePlayerIndex]].unoCardContainer.transform;
				instantiatedUnoCards.Add(number, go);
				RePositionUnoCards(go);
				startAnimateCardFromDeckToPlayer();
			}

			RaiseEventOptions options = new RaiseEventOptions();
			options.Receivers = ReceiverGroup.All;
			int[] content = new int[2] { unoPlayers[unoGamePlayerIndex], number };
			PhotonNetwork.RaiseEvent(FROM_DECK_TO_PLAYER, content, true, options);
		}
	}

	void moveUnoCardsDown()
	{
		foreach (KeyValuePair<int, GameObject> unoCard in instantiatedUnoCards)
		{
			unoCard.Value.transform.localPosition = new Vector3(unoCard.Value.transform.localPosition.x, unoCard.Value.transform.localPosition.y, unoCard.Value.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Closes the room to new players, builds the card numbers 0 to TOTAL_UNO_CARDS - 1, and deals
	/// one random card per player per round. Hands p3 and p4 are dealt only with three or four
	/// players. The setup events are then raised reliably in this order: max players, player list,
	/// each hand, and finally BEGIN_GAME.
	/// </summary>
	void distributeUnoCards()
	{
		searchingPanel.SetActive(false);
		shareRoomIdPanel.SetActive(false);
		PhotonNetwork.room.IsVisible = false;
		PhotonNetwork.room.IsOpen = false;
		AudioManager.getInstance().StopSound(AudioManager.PLAY_TICK);
		for (int i = 0; i < TOTAL_UNO_CARDS; i++)
		{
			unoCards.Add(i);
		}
		for (int i = 0; i < TOTAL_UNO_CARDS_TO_EACH_PLAYER; i++)
		{

			// The integer Random.Range excludes Count, so the index is always valid, and RemoveAt
			// prevents the same card from being dealt twice.
			int index = UnityEngine.Random.Range(0, unoCards.Count);
			p1.Add(unoCards[index]);
			unoCards.RemoveAt(index);

			index = UnityEngine.Random.Range(0, unoCards.Count);
			p2.Add(unoCards[index]);
			unoCards.RemoveAt(index);


			if (unoPlayers.Count > 2)
			{
				index = UnityEngine.Random.Range(0, unoCards.Count);
				p3.Add(unoCards[index]);
				unoCards.RemoveAt(index);
			}
			if (unoPlayers.Count > 3)
			{
				index = UnityEngine.Random.Range(0, unoCards.Count);
				p4.Add(unoCards[index]);
				unoCards.RemoveAt(index);
			}

		}


		RaiseEventOptions options = new RaiseEventOptions();
		options.Receivers = ReceiverGroup.All;


		PhotonNetwork.RaiseEvent(SYNCH_MAX_PLAYERS, maxPlayers, true, options);

		PhotonNetwork.RaiseEvent(SEND_UNO_PLAYERS_LIST, unoPlayers.ToArray(), true, options);

		// Each hand is prefixed with its owner's ID, matching the index-0 header that
		// convertPlayerCardstoList reads.
		p1.Insert(0, unoPlayers[0]);
		PhotonNetwork.RaiseEvent(SEND_PLAYER_1_UNO_CARDS, p1.ToArray(), true, options);

		p2.Insert(0, unoPlayers[1]);
		PhotonNetwork.RaiseEvent(SEND_PLAYER_2_UNO_CARDS, p2.ToArray(), true, options);


		if (unoPlayers.Count > 2)
		{
			p3.Insert(0, unoPlayers[2]);
			PhotonNetwork.RaiseEvent(SEND_PLAYER_3_UNO_CARDS, p3.ToArray(), true, options);
		}
		if (unoPlayers.Count > 3)
		{
			p4.Insert(0, unoPlayers[3]);
			PhotonNetwork.RaiseEvent(SEND_PLAYER_4_UNO_CARDS, p4.ToArray(), true, options);
		}
        // The undealt cards are shuffled before BEGIN_GAME is raised.
        shuffleUnoCards(unoCards);
		PhotonNetwork.RaiseEvent(BEGIN_GAME, null, true, options);
	}

    #region Ads

    /// <summary>
    /// If the ad manager reports that no video could be shown, the retry panel opens instead.
    /// </summary>
    public void DoubleRewardCoins()
	{
		AudioManager.getInstance().PlaySound(AudioManager.PLAY_CLICK);
		bool isShow = AdManager.getInstance().showRewardedVideoToDoubleCoins();
		if (!isShow)
		{
			showRewardedReTryPanel();
		}
	}

	public void ShowRewardedVideo()
	{
        AudioManager.getInstance().PlaySound(AudioManager.PLAY_CLICK);
		bool isShow = AdManager.getInstance().showRewardedVideo();
		if (!isShow)
		{
			showRewardedReTryPanel();
		}
	}
	/// <summary>
	/// Swaps the double-coins UI for the rewarded-video UI. Its texts are filled only when the
	/// corresponding manager instance exists.
	/// </summary>
	private void ShowRewardVideoUI()
	{
		doubleCoinsUI.SetActive(false);
		rewardedVideoUI.SetActive(true);
		if (AdManager.getInstance() != null)
		{
			watchAddMessage.text = "Watch a video to get " + AdManager.getInstance().WATCH_AD_COINS + " coins.";
		}
		LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();
		if (leaderBoardManager != null)
		{
			watchApXp.text = leaderBoardManager.REWARDED_AD_XP + " XP";
		}
	}

	public void rewardedDialogOkClicked()
	{
		// Marks the reward as granted once the player confirms the reward dialog.
		isRewarded = true;
		adRewardedPanel.SetActive(false);
	}

	public void showRewardedReTryPanel()
	{
		adRewardedRetryPanel.SetActive(true);
		
	}

	public void rewardedDialogRetryClicked()
	{
		adRewardedRetryPanel.SetActive(false);
		AdManager.getInstance().RetryRewardedVideo();
	}

	public void showDoubledCoins(int xp)
	{
		// Doubles the coin amount shown on screen and adds it to the saved total, which defaults
		// to 10000. For example, a display of 150 with 10000 saved stores 10300. int.Parse throws
		// if the text is not a number.
		int doubleCoins = int.Parse(unoCoins.text) * 2;
		int savedCoins = PlayerPrefs.GetInt("coins", 10000);
		savedCoins += doubleCoins;
		PlayerPrefs.SetInt("coins", savedCoins);
		LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();
		if (leaderBoardManager != null)
		{
			leaderBoardManager.UpdatePlayerCoins(savedCoins);
		}
		showCoinRewardPanel(doubleCoins, xp);
	}

	public void showCoinRewardPanel(int coins, int xp)
	{
		// The panel's children named "message" and "xp" receive the coin and XP texts.
		adRewardedPanel.SetActive(true);
		GameObject messageObject = adRewardedPanel.transform.Find("message").gameObject;
		GameObject xpObject = adRewardedPanel.transform.Find("xp").gameObject;
		if (messageObject != null)
		{
			messageObject.GetComponent<Text>().text = "You have received " + coins + " coins.";
		}
		if (xpObject != null)
		{
			xpObject.GetComponent<Text>().text = xp + " XP";
		}
		AudioManager.getInstance().PlaySound(AudioManager.PLAY_COIN_COLLECT);
	}
	#endregion
	#region Color Picker

	/// <summary>
	/// Hides the picker, schedules the camera shake and animates the wild card onto the pile.
	/// isBeginWildCard, set only by the one-argument showColorSelector, sends just the chosen color
	/// as COLOR_CHOOSEN. Otherwise the played wild card is broadcast through sendWildCards.
	/// </summary>
	private void OnColorSelected()
	{
		colorPickerPanel.SetActive(false);
		Invoke("shakeCamera", CAMERA_SHAKE_DELAY);
		startAnimateWildCardToDiscardPile();
		AudioManager.getInstance().PlaySound(AudioManager.WILD_CARD);
		if (isBeginWildCard)
		{
			isBeginWildCard = false;
			onSelectedColor(unoPlayerSelectedColor);
		}
		else
		{
			sendWildCards(lastWildCard);
		}
	}

	private void shakeCamera()
	{
		cameraAnim.SetTrigger("shake");
	}

	public void OnRedColorSelected()
	{
		Debug.LogError("RED");
		unoPlayerSelectedColor = (int)Card.CardColor.RED;// 0
		OnColorSelected();
	}

	public void OnGreenColorSelected()
	{
		Debug.LogError("GREEN");
		unoPlayerSelectedColor = (int)Card.CardColor.GREEN;//2
		OnColorSelected();
	}

	public void OnBlueColorSelected()
	{
		Debug.LogError("BLUE");
		unoPlayerSelectedColor = (int)Card.CardColor.BLUE;// 3
		OnColorSelected();
	}
	
	public void OnYellowColorSelected()
	{
		Debug.LogError("YELLOW");
        unoPlayerSelectedColor = (int)Card.CardColor.YELLOW;//1
		OnColorSelected();
	}

	/// <summary>
	/// This overload is used for a color choice that involves no card from the hand, so it only
	/// sets isBeginWildCard and opens the picker.
	/// </summary>
	private void showColorSelector(int unoCard)
	{
		isBeginWildCard = true;
		colorPickerPanel.SetActive(true);
		lastWildCard = unoCard;
	}

	/// <summary>
	/// Ends the local turn and removes the wild card from the hand before the color is chosen;
	/// pushedCard is what the wild-card animation moves.
	/// </summary>
	private void showColorSelector(int unoCard, GameObject pushedUnoCard)
	{
		isUnoPlayerTurn = false;
		instantiatedUnoCards.Remove(unoCard);
		pushedCard = pushedUnoCard;
        colorPickerPanel.SetActive(true);
        lastWildCard = unoCard;
    }

    private void sendWildCards(int unoCard)
	{
		RaiseEventOptions options = new RaiseEventOptions();
		options.Receivers = ReceiverGroup.All;

		// The draw-four payload adds a fourth element: 1 if the player held a card of the
		// discard's color, else 0. This is computed against currentUnoCard before the wild
		// replaces it, and uses the same 1/0 convention that ChallengeYesClicked reads.
		if (isDrawFourWildCard)
		{
			
			unoButton.SetActive(false);
			int hasSameColorCards = checkPlayerHasSameColorCards(unoPlayers[unoGamePlayerIndex], currentUnoCard);
			int[] content = new int[4] { unoPlayers[unoGamePlayerIndex], unoCard, unoPlayerSelectedColor,hasSameColorCards };
			PhotonNetwork.RaiseEvent(PUSHED_WILD_FOUR_CARD, content, true, options);
		}
		else
		{
			unoButton.SetActive(false);
			int[] content = new int[3] { unoPlayers[unoGamePlayerIndex], unoCard, unoPlayerSelectedColor };
			PhotonNetwork.RaiseEvent(PUSHED_WILD_CARD, content, true, options);
		}
		
    }

	/// <summary>
	/// Picks the colored wild or draw-four view matching the chosen color and makes it
	/// currentUnoCard, so later matches compare against that color. If no view matches,
	/// currentUnoCard keeps its previous value. The copy placed on the pile takes the pushed card's
	/// rotation and plays the particle effect of its color.
	/// </summary>
	private void InstantiateColoredWildDrawFourCard(int color)
	{
        Card card = null;
		if (isDrawFourWildCard)
		{
			foreach (GameObject unoCard in unoWildFourCardsViews)
			{
				card = unoCard.GetComponent<Card>();

				if ((int) card.cardColor == color)
				{
					currentUnoCard = unoCard;
					break;
				}
			}
		}else
        {
			foreach (GameObject unoCard in unoWildCardsViews)
			{
				card = unoCard.GetComponent<Card>();

				if ((int)card.cardColor == color)
				{
					currentUnoCard = unoCard;
					break;
				}
			}
		}
		GameObject go = Instantiate(currentUnoCard, discardContainer.transform.position, Quaternion.identity);
        go.transform.SetParent(discardContainer.transform);
		go.transform.localRotation = pushedCard.transform.localRotation;
		go.GetComponent<SpriteRenderer>().sortingOrder = discardContainer.transform.childCount;
		if (color == (int)Card.CardColor.YELLOW)
		{
			yellowParticle.Play();
		}
		else if (color == (int)Card.CardColor.GREEN)
		{
			greenParticle.Play();
		}
		else if (color == (int)Card.CardColor.BLUE)
		{
			blueParticle.Play();
		}
		else if (color == (int)Card.CardColor.RED)
		{
			redParticle.Play();
		}
	}

	/// <summary>
	/// Returns 1 at the first card in the player's hand sharing the discard's color, and 0
	/// otherwise, including for an empty hand.
	/// </summary>
	private int checkPlayerHasSameColorCards(int playerId,GameObject unoCard)
    {
		Card discardUnoCard = unoCard.GetComponent<Card>();
        List<int> playerCards = unoPlayersCard[playerId];
		Card collectedCardView;
		foreach (int card in playerCards)
		{
			collectedCardView = unoCardsViews[card].GetComponent<Card>();
			if (collectedCardView.cardColor == discardUnoCard.cardColor)
			{
				return 1;
			}
		}
		return 0;
    }

	private void onSelectedColor(int color)
	{
		RaiseEventOptions options = new RaiseEventOptions();
		options.Receivers = ReceiverGroup.All;
		int[] content = new int[2] { unoPlayers[unoGamePlayerIndex], color };
		PhotonNetwork.RaiseEvent(COLOR_CHOOSEN, content, true, options);
	}

    #endregion

    /// <summary>
    /// Ends the turn, removes the card from the local hand, starts its flight to the pile, and
    /// broadcasts it.
    /// </summary>
    private void pushUnoCard(int unoCard, GameObject pushedUnoCard)
	{

		isUnoPlayerTurn = false;
		pushedCard = pushedUnoCard;
		instantiatedUnoCards.Remove(unoCard);
		AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
		startAnimateCardToDiscardPile();
		sendUnoCard(unoCard, pushedUnoCard);
	}

	private void sendUnoCard(int unoCard, GameObject pushedUnoCard)
	{
		RaiseEventOptions options = new RaiseEventOptions();
		options.Receivers = ReceiverGroup.All;
		// The payload is {player ID, card number}. The UNO button is hidden because the play has
		// already been sent.
		int[] content = new int[2] { unoPlayers[unoGamePlayerIndex], unoCard};
        unoButton.SetActive(false);
		PhotonNetwork.RaiseEvent(PUSHED_UNO_CARD, content, true, options);

	}

	/// <summary>
	/// Moves the pushed card toward its container's origin, which is the discard pile it was
	/// reparented to. It eases in the same way as the other Lerp steps.
	/// </summary>
	private void animatePushedCard()
	{
		duration += Time.deltaTime;
		float t = duration / endDuration;
		pushedCard.transform.localPosition = Vector3.Lerp(pushedCard.transform.localPosition, Vector3.zero, t);
	}

	private void animatePushedWildCard()
	{
		duration += Time.deltaTime;
		float t = duration / endDuration;
		pushedCard.transform.localPosition = Vector3.Lerp(pushedCard.transform.localPosition, Vector3.zero, t);
	}

	private void startAnimateCardToDiscardPile()
	{
		animatePushedUnoCard = true;
		duration = 0f;
		// Both the pushed-card and the pushed-wild-card stop checks compare against this shared
		// 0.5 s end time.
		endDuration = 0.50f;
	}

	private void startAnimateFirstWinner()
	{
		animateFirstWinner = true;
		firstWinnerduration = 0f;
		// The first-winner animation runs for 5 s before Update stops it.
		firstWinnerendDuration = 5f;
	}

	private void stopAnimateFirstWinner()
	{
		animateFirstWinner = false;
	}
}
