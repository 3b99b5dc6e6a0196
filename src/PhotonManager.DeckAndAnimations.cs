/*
 * Drives the per-frame tweens for cards and winner badges and the turn order and draw-pile
 * handling of a networked card game. Each tween has a start method that sets a flag and resets an
 * elapsed timer and end duration, a step method that must be called every frame while that flag is
 * set, and a stop method that clears it. The turn handlers move unoGamePlayerIndex with
 * updateGamePlayerIndex and rebuild the local highlights array on every client. Only the master
 * client raises Photon events to all receivers. unoCards holds indices into unoCardsViews, with
 * position 0 as the top of the draw pile.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Photon;
using System;

public partial class PhotonManager : PunBehaviour, IPunTurnManagerCallbacks {

	#region private methods
	/// <summary>
	/// Each call adds the frame time and lerps from the current rect values toward the target, so
	/// every frame covers a fraction of the remaining gap. For example, with an end duration of 5s,
	/// a 0.02s frame at 1s elapsed gives t = 0.2, which closes 20% of the gap. Once elapsed reaches
	/// the end duration, t is at least 1 and Lerp clamps, so the rect snaps to the target.
	/// </summary>
	private  void AnimateFirstWinner()
	{
		firstWinnerduration += Time.deltaTime;
		float time = firstWinnerduration / firstWinnerendDuration;
		firstWinnerRect.position = Vector3.Lerp (firstWinnerRect.position, firstPlayerPosition.position, time);
		firstWinnerRect.anchorMax = Vector2.Lerp (firstWinnerRect.anchorMax, firstPlayerPosition.anchorMax, time);
		firstWinnerRect.anchorMin = Vector2.Lerp (firstWinnerRect.anchorMin , firstPlayerPosition.anchorMin, time);
		firstWinnerRect.pivot = Vector2.Lerp (firstWinnerRect.pivot, firstPlayerPosition.pivot, time);
	}
	/// <summary>
	/// Resetting the elapsed time to 0 makes the next step start with a small t. The 5s end
	/// duration sets when the badge snaps exactly onto the fourth player's position.
	/// </summary>
	private void startAnimateFourthWinner()
	{
		animateFourthWinner = true;
		fourthWinnerduration = 0.0f;
		fourthWinnerendDuration = 5f;
	}
	/// <summary>
	/// This only clears the flag. The rect keeps whatever position and anchors the last step gave
	/// it.
	/// </summary>
	private void stopAnimateFourthWinner()
	{
		animateFourthWinner = false;
	}
	/// <summary>
	/// Uses the same eased lerp as the first winner. Position, both anchors and the pivot all use
	/// the same t, so they arrive together.
	/// </summary>
	private  void AnimateFourthWinner()
	{
		fourthWinnerduration += Time.deltaTime;
		float time = fourthWinnerduration / fourthWinnerendDuration;
		fourthWinnerRect.position = Vector3.Lerp (fourthWinnerRect.position, fourthPlayerPosition.position, time);
		fourthWinnerRect.anchorMax = Vector2.Lerp (fourthWinnerRect.anchorMax, fourthPlayerPosition.anchorMax, time);
		fourthWinnerRect.anchorMin = Vector2.Lerp (fourthWinnerRect.anchorMin , fourthPlayerPosition.anchorMin, time);
		fourthWinnerRect.pivot = Vector2.Lerp (fourthWinnerRect.pivot, fourthPlayerPosition.pivot, time);
	}
	/// <summary>
	/// Restarts the third-winner timer from 0 with a 5s end duration.
	/// </summary>
	private void startAnimateThirdWinner()
	{
		animateThirdWinner = true;
		thirdWinnerduration = 0.0f;
		thirdWinnerendDuration = 5f;
	}
	private void stopAnimateThirdWinner()
	{
		animateThirdWinner = false;
	}
	/// <summary>
	/// Moves the third winner's rect toward thirdPlayerPosition with the shared eased-lerp pattern.
	/// </summary>
	private  void AnimateThirdWinner()
	{
		thirdWinnerduration += Time.deltaTime;
		float time = thirdWinnerduration / thirdWinnerendDuration;
		thirdWinnerRect.position = Vector3.Lerp (thirdWinnerRect.position, thirdPlayerPosition.position, time);
		thirdWinnerRect.anchorMax = Vector2.Lerp (thirdWinnerRect.anchorMax, thirdPlayerPosition.anchorMax, time);
		thirdWinnerRect.anchorMin = Vector2.Lerp (thirdWinnerRect.anchorMin , thirdPlayerPosition.anchorMin, time);
		thirdWinnerRect.pivot = Vector2.Lerp (thirdWinnerRect.pivot, thirdPlayerPosition.pivot, time);
	}
	/// <summary>
	/// Restarts the second-winner timer from 0 with a 5s end duration.
	/// </summary>
	private void startAnimateSecondWinner()
	{
		animateSecondWinner = true;
		secondWinnerduration = 0.0f;
		secondWinnerendDuration = 5f;
	}
	private void stopAnimateSecondWinner()
	{
		animateSecondWinner = false;
	}
	/// <summary>
	/// Moves the second winner's rect toward secondPlayerPosition with the shared eased-lerp
	/// pattern.
	/// </summary>
	private  void AnimateSecondWinner()
	{
		secondWinnerduration += Time.deltaTime;
		float time = secondWinnerduration / secondWinnerendDuration;
		secondWinnerRect.position = Vector3.Lerp (secondWinnerRect.position, secondPlayerPosition.position, time);
		secondWinnerRect.anchorMax = Vector2.Lerp (secondWinnerRect.anchorMax, secondPlayerPosition.anchorMax, time);
		secondWinnerRect.anchorMin = Vector2.Lerp (secondWinnerRect.anchorMin , secondPlayerPosition.anchorMin, time);
		secondWinnerRect.pivot = Vector2.Lerp (secondWinnerRect.pivot, secondPlayerPosition.pivot, time);
	}
	/// <summary>
	/// duration and endDuration are shared with the deck-to-discard and player-to-discard tweens.
	/// Starting any of them resets the timer of whichever one is already running.
	/// </summary>
	private void startAnimateWildCardToDiscardPile()
	{
		animatePushedUnoWildCard = true;
		duration = 0f;
		endDuration = 0.5f;
	}
	/// <summary>
	/// Clears animatePushedUnoCard, not the wild-card flag, and releases pushedCard.
	/// </summary>
	private void stopAnimateCardToDiscardPile()
	{ 
		animatePushedUnoCard = false;
		pushedCard = null;
	}
	/// <summary>
	/// Plays the particle for the colour of currentUnoCard, but only when that card is a DRAW_TWO.
	/// Any colour other than the four checked plays nothing.
	/// </summary>
	private void showDraw2Animation()	
	{
		Card card = currentUnoCard.GetComponent<Card> ();
		if (card.cardValue == Card.UnoCardValue.DRAW_TWO) {
			Card.UnoCardColor color = card.cardColor;
			if (color == Card.UnoCardColor.YELLOW) {
				draw2yellowParticle.Play();
			} else if (color == Card.UnoCardColor.GREEN) {
				draw2greenParticle.Play();
			} else if (color == Card.UnoCardColor.BLUE) {
				draw2blueParticle.Play();
			} else if (color == Card.UnoCardColor.RED) {
				draw2redParticle.Play();
			}
		}
	}
	/// <summary>
	/// The coloured wild card is created from unoPlayerSelectedColor before pushedCard is released,
	/// so the player's chosen colour must already be set when this runs.
	/// </summary>
	private void stopAnimateWildCardToDiscardPile()
	{
		animatePushedUnoWildCard = false;
		InstantiateColoredWildDrawFourCard (unoPlayerSelectedColor);
		pushedCard = null;
	}
	/// <summary>
	/// IsBeginCard is saved here so that stopAnimateCardFromDeckToDiscardPile knows whether this
	/// flip opens the game.
	/// </summary>
	private void startAnimateCardFromDeckToDiscardPile(bool isBeginCard)
	{
		IsBeginCard = isBeginCard;
		animateUnoFromDeckToDiscardPile = true;
		duration = 0f;
		endDuration = 0.5f;
	}
	/// <summary>
	/// Uses a 1s end duration on the shared duration timer.
	/// </summary>
	private void startAnimateCardFromOtherPlayerToDiscardPile()
	{
		animateUnoFromPlayerToDiscardPile = true;
		duration = 0f;
		endDuration = 1f;
	}
	private void stopAnimateCardFromOtherPlayerToDiscardPile()
	{
		animateUnoFromPlayerToDiscardPile = false;
	}
	/// <summary>
	/// Eases playerToDiscardPileCard toward the discard container. Once elapsed reaches 1s, t
	/// clamps to 1.
	/// </summary>
	private void animateCardFromOtherPlayerToDiscardPile()
	{
		duration += Time.deltaTime;
		float time = duration / endDuration;
		playerToDiscardPileCard.transform.localPosition = Vector3.Lerp (playerToDiscardPileCard.transform.localPosition, discardContainer.transform.position, time);
	}
	/// <summary>
	/// The end duration comes from OFFSET_MOVEMENT rather than a fixed number of seconds.
	/// </summary>
	private void startCircularToHorizontalAnimation()
	{
		animateCircularToHorizontal = true;
		circularToHorizontalduration = 0.0f;
		circularToHorizontalEndDuration = OFFSET_MOVEMENT;
	}
	/// <summary>
	/// Once the hand has laid out horizontally, the playable cards are raised as a chained step.
	/// This happens only if there is at least one playable card.
	/// </summary>
	private void stopCircularToHorizontalAnimation()
	{
		animateCircularToHorizontal = false;
		if (playableUnoCards.Count > 0) {
			startAnimatePlayableUnoCards ();
		}
	}
	/// <summary>
	/// Restarts the lift timer with a 0.5s end duration.
	/// </summary>
	private void startAnimatePlayableUnoCards()
	{
		animatePlayableUnoCards = true;
		playableUnoCardduration = 0.0f;
		playableUnoCardEndduration = 0.5f;
	}
	private void stopAnimatePlayableUnoCards()
	{
		animatePlayableUnoCards = false;
	}
	/// <summary>
	/// Moves each playable card's local y toward 1.4 and keeps its x and z. Every card in the list
	/// shares the same t.
	/// </summary>
	private void AnimatePlayableUnoCards()
	{
		playableUnoCardduration += Time.deltaTime;
		float time = playableUnoCardduration / playableUnoCardEndduration;
		foreach (GameObject card in playableUnoCards) {
			card.transform.localPosition = Vector3.Lerp (card.transform.localPosition, new Vector3(card.transform.localPosition.x, 1.4f, card.transform.localPosition.z), time);
		}
	}
	/// <summary>
	/// horizontalCards maps each card object to its target local position and rotation. Both are
	/// eased with the same t.
	/// </summary>
	private void animateCircularToHorizontalAnimation()
	{
		circularToHorizontalduration += Time.deltaTime;
		float time = circularToHorizontalduration / circularToHorizontalEndDuration;
		foreach (KeyValuePair<GameObject,UnoCardTransform> entry in horizontalCards) {
			entry.Key.transform.localPosition = Vector3.Lerp(entry.Key.transform.localPosition,entry.Value.position,time);
			entry.Key.transform.localRotation = Quaternion.Lerp(entry.Key.transform.localRotation,entry.Value.rotation,time);
		}
	}
	/// <summary>
	/// When the flipped card was the opening card, the first turn is decided from currentUnoCard.
	/// Resetting IsBeginCard afterwards keeps later deck-to-discard flips from starting the game
	/// again.
	/// </summary>
	private void stopAnimateCardFromDeckToDiscardPile()
	{
		Debug.LogError ("stopAnimateCardFromDeckToDiscardPile");
		animateUnoFromDeckToDiscardPile = false;
		if (IsBeginCard) {
			WhoShouldBeginTheGame (currentUnoCard);
		}
		IsBeginCard = false;
	}
	/// <summary>
	/// The local player's draw tween takes 1s, which is shorter than the 1.5s used for other
	/// players.
	/// </summary>
	private void startAnimateCardFromDeckToPlayer()
	{
		animateUnoFromDeckToPlayer = true;
		deckToPlayerduration = 0f;
		deckToPlayerdurationEndDuration = 1f;
	}
	/// <summary>
	/// Uses its own timer, separate from the local draw, with a 1.5s end duration.
	/// </summary>
	private void startAnimateCardFromDeckToOtherPlayer()
	{
		animateUnoFromDeckToOtherPlayer = true;
		deckToOtherPlayerduration = 0f;
		deckToOtherPlayerendDuration = 1.5f;
	}
	/// <summary>
	/// Clearing drawnCards ends the tween, but the cards stay where they are. Both deck-to-player
	/// tweens iterate this one dictionary, so stopping either one empties it for the other as well.
	/// </summary>
	private void stopAnimateCardFromDeckToPlayer()
	{
		Debug.LogError ("******STOPPED******");
		animateUnoFromDeckToPlayer = false;
		drawnCards.Clear ();
	}
	/// <summary>
	/// Also clears the shared drawnCards dictionary.
	/// </summary>
	private void stopAnimateCardFromDeckToOtherPlayer()
	{
		animateUnoFromDeckToOtherPlayer = false;
		drawnCards.Clear ();
	}
	/// <summary>
	/// Eases every entry in drawnCards toward its target local position and rotation on the
	/// deckToPlayer timer.
	/// </summary>
	private void animateCardFromDeckToPlayer()
	{
		deckToPlayerduration += Time.deltaTime;
		float time = deckToPlayerduration / deckToPlayerdurationEndDuration;
		foreach (KeyValuePair<GameObject,UnoCardTransform> entry in drawnCards) {
			entry.Key.transform.localPosition = Vector3.Lerp(entry.Key.transform.localPosition,entry.Value.position,time);
			entry.Key.transform.localRotation = Quaternion.Lerp(entry.Key.transform.localRotation,entry.Value.rotation,time);
		}
	}
	/// <summary>
	/// Same easing as the local draw, but on the deckToOtherPlayer timer.
	/// </summary>
	private void animateCardFromDeckToOtherPlayer()
	{
		deckToOtherPlayerduration += Time.deltaTime;
		float time = deckToOtherPlayerduration / deckToOtherPlayerendDuration;
		foreach (KeyValuePair<GameObject,UnoCardTransform> entry in drawnCards) {
			entry.Key.transform.localPosition = Vector3.Lerp(entry.Key.transform.localPosition,entry.Value.position,time);
			entry.Key.transform.localRotation = Quaternion.Lerp(entry.Key.transform.localRotation,entry.Value.rotation,time);
		}
	}
	/// <summary>
	/// Eases deckToPlayerCard toward the discard container on the shared duration timer.
	/// </summary>
	private void animateCardFromDeckToDiscardPile()
	{
		duration += Time.deltaTime;
		float time = duration / endDuration;
		deckToPlayerCard.transform.localPosition = Vector3.Lerp (deckToPlayerCard.transform.localPosition, discardContainer.transform.position, time);
	}

	/// <summary>
	/// Finds the local player's seat i in unoPlayers and rebuilds gamePlayerInfos with the local
	/// player on playerViews[0]. Every other seat j uses view (j + (maxPlayers-1)*i) % maxPlayers.
	/// For j = i this is maxPlayers*i % maxPlayers = 0, which is the local view. For example, with
	/// 4 seats and i = 1, seats 0, 2 and 3 map to views 3, 1 and 2. Dictionary.Add throws if the
	/// same player ID appears twice.
	/// </summary>
	private void assignPlayerViews()
	{
		for (int i = 0; i < unoPlayers.Count; i++) {
			if (unoPlayers[i] == PhotonNetwork.player.ID) {
				// The dictionary is replaced only once the local player's seat has been found. If
				// the local ID is not in unoPlayers, the old contents stay.
				this.gamePlayerInfos =  new Dictionary<int, GamePlayerInfo>();
				chatMessageBottom.GetComponent<Animator> ().enabled = true;
				GamePlayerInfo gamePlayerInfo = new GamePlayerInfo(getPlayerName(PhotonNetwork.player.ID),bottomCenterLoader,profilePic,playerViews[0].playerLocation,chatMessageBottom,bottomMedal,playerViews[0].container,playerViews[0].highlighter,playerViews[0].view,playerViews[0].anim);
				gamePlayerInfos.Add(PhotonNetwork.player.ID,gamePlayerInfo);
				// The rotation places the remaining players around the table in seat order,
				// relative to the local player.
				for (int j = 0; j < maxPlayers; j++) {
					int playerViewIndex = (j+(maxPlayers-1)*i)%maxPlayers;
					if (j < unoPlayers.Count) {
						if (j != i) {
							GamePlayerView playerView = playerViews [playerViewIndex];
							gamePlayerInfo = new GamePlayerInfo(getPlayerName(unoPlayers[j]),playerView.loader,playerView.pic,playerView.playerLocation,playerView.playerCardLocation,playerView.disconnectUI,playerView.chatMessageUI, playerView.medalUI,playerView.container, playerView.highlighter,playerView.view,playerView.anim);
							gamePlayerInfos.Add(unoPlayers[j],gamePlayerInfo);
							// The name label is written only when a name exists, so a previous
							// label stays otherwise.
							if (!string.IsNullOrEmpty (gamePlayerInfo.playerName)) {
								playerView.name.text = gamePlayerInfo.playerName;
							} 
							playerView.profileAnim.enabled = false ;
							playerView.pic.gameObject.SetActive (true);
							setProfilePicture (getPhotonPlayer (unoPlayers [j]), playerView.pic);
						}
					} else {
						// Views for seats beyond the number of joined players are hidden.
						GamePlayerView playerView = playerViews [playerViewIndex];
						playerView.view.SetActive (false);
					}
				}

				if (maxPlayers < 4) {
					for (int k=maxPlayers;k<4;k++) {
						int  playerViewIndex = (k+3*i)%4;
						GamePlayerView playerView = playerViews [playerViewIndex];
					}
				}
				// Only one seat can match the local ID, so the search stops there.
				break;
			}
		}
	}

	/// <summary>
	/// Looks at the top of the draw pile and moves any DRAW_FOUR on top to the bottom until a
	/// different card is on top. The chosen index is not removed from unoCards. The master then
	/// tells everyone that this card is the opening card, along with the ID at unoPlayers[1], which
	/// needs at least two players.
	/// </summary>
	private void drawCardFromDrawPile()
	{
		int drawnCardIndex = unoCards [0];
		Card card =  unoCardsViews [drawnCardIndex].GetComponent<Card> ();
		while (card.cardValue == Card.UnoCardValue.DRAW_FOUR) {
			Debug.LogError ("******DRAW FOUR*****");
			unoCards.RemoveAt (0);
			unoCards.Insert (unoCards.Count, drawnCardIndex);
			drawnCardIndex = unoCards[0];
			card =  unoCardsViews [drawnCardIndex].GetComponent<Card> ();
		}
		if (PhotonNetwork.isMasterClient) {
			RaiseEventOptions re = new RaiseEventOptions ();
			re.Receivers = ReceiverGroup.All;
			int[] data = { 
				unoPlayers [1],
				drawnCardIndex
			};
			PhotonNetwork.RaiseEvent (DRAWN_BEGIN_CARD, data, true, re);
		}
	}
	/// <summary>
	/// Finds the first DRAW_FOUR in the draw pile and swaps it to position 0. It returns that
	/// card's former position and its card index. For example, with a pile of [12, 40, 7] where 40
	/// is a draw four, the pile becomes [40, 12, 7] and the result is {1, 40}.
	/// </summary>
	private int[] getTestCard()
	{
		int k = 0;
		int drawFourCard = 0;
		foreach (int drawnCardIndex in unoCards) {
			Card card =  unoCardsViews [drawnCardIndex].GetComponent<Card> ();
			if (card.cardValue == Card.UnoCardValue.DRAW_FOUR) {
				drawFourCard = drawnCardIndex;
				break;
			}
			k++;
		}
		int hold = unoCards[k];
		unoCards [k] = unoCards [0];
		unoCards [0] = hold;
		return new int[]{k,drawFourCard};
	}
	/// <summary>
	/// Advances the turn, then the master announces the new current player. It also sends the drawn
	/// card's colour and value to highlight the cards that can be played on it.
	/// </summary>
	private void handleExistingCard(GameObject drawnCard)
	{
		Card card = drawnCard.GetComponent<Card> ();
		updateGamePlayerIndex ();
		if (PhotonNetwork.isMasterClient) {
			RaiseEventOptions options = new RaiseEventOptions ();
			options.Receivers = ReceiverGroup.All;
			PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, options );
			int[] highlight = {
				unoPlayers [unoGamePlayerIndex],
				(int)card.cardColor,
				Card.CONSIDER_COLOR,
				(int)card.cardValue
			};
			PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, options);
		}
	}
	/// <summary>
	/// Chooses the next turn from the card just played: action cards go to their own handlers, and
	/// all other cards go to handleNumberCard.
	/// </summary>
	private void WhoShouldMoveNext(GameObject drawnCard)
	{
		Card card = drawnCard.GetComponent<Card> ();
		if(card.type == Card.Type.ACTION_CARD)
		{
			//-------------DRAW_TWO---------------
			if (card.cardValue == Card.UnoCardValue.DRAW_TWO)
			{
				handleDrawTwoCard (card);
			}
			//--------------REVERSE---------------
			else if (card.cardValue == Card.UnoCardValue.REVERSE)
			{
				// The direction is flipped before the index moves, so the step goes the new way.
				// For example, with 4 players at index 2 moving left, the reverse sends the turn
				// to index 1.
				ShowUnoMessage ("REVERSE");
				isDirectionLeft = !isDirectionLeft;
				rightArrowAnim.SetBool ("reverse", !isDirectionLeft);
				leftArrowAnim.SetBool ("reverse",!isDirectionLeft);
                AudioManager.getInstance().PlaySound(AudioManager.REVERSE);
                updateGamePlayerIndex();
				// Every client keeps its own highlights array, while the matching network events
				// come only from the master.
				highlights = new int[]{
					unoPlayers[unoGamePlayerIndex],
					(int)card.cardColor,
					Card.CONSIDER_COLOR,
					(int)Card.UnoCardValue.REVERSE
				};
				if (PhotonNetwork.isMasterClient) {
					RaiseEventOptions options = new RaiseEventOptions ();
					options.Receivers = ReceiverGroup.All;
					PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, options );
					int[] highlight = {
						unoPlayers [unoGamePlayerIndex],
						(int)card.cardColor,
						Card.CONSIDER_COLOR,
						(int)Card.UnoCardValue.REVERSE
					};
					PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, options);
				}
			}
			//--------------SKIP--------------------
			else if (card.cardValue == Card.UnoCardValue.SKIP)
			{
				ShowUnoMessage ("SKIP");
				// handleSkipCard advances the index twice and sends its own turn and highlight
				// events.
				handleSkipCard (card);
			}
			//---------------DRAW_FOUR------------------
			else if (card.cardValue == Card.UnoCardValue.DRAW_FOUR)
			{
				// No cards are dealt on this path. It only advances the turn and highlights on the
				// card's colour with the DRAW_FOUR value.
				updateGamePlayerIndex ();
				highlights = new int[]{
					unoPlayers[unoGamePlayerIndex],
					(int)card.cardColor,
					Card.CONSIDER_COLOR,
					(int)Card.UnoCardValue.DRAW_FOUR
				};
				if (PhotonNetwork.isMasterClient) {
					RaiseEventOptions options = new RaiseEventOptions ();
					options.Receivers = ReceiverGroup.All;
					PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, options );
					int[] highlight = {
						unoPlayers [unoGamePlayerIndex],
						(int)card.cardColor,
						Card.CONSIDER_COLOR,
						(int)Card.UnoCardValue.DRAW_FOUR
					};
					PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, options);
				}
			}
			//----------WILD_CARD--------------
			else if (card.cardValue == Card.UnoCardValue.WILD_CARD)
			{
				updateGamePlayerIndex ();
				highlights = new int[]{
					unoPlayers[unoGamePlayerIndex],
					(int)card.cardColor,
					Card.CONSIDER_COLOR,
					(int)Card.UnoCardValue.WILD_CARD
				};
				if (PhotonNetwork.isMasterClient) {
					RaiseEventOptions options = new RaiseEventOptions ();
					options.Receivers = ReceiverGroup.All;
					PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, options );
					int[] highlight = {
						unoPlayers [unoGamePlayerIndex],
						(int)card.cardColor,
						Card.CONSIDER_COLOR,
						(int)Card.UnoCardValue.WILD_CARD
					};
					PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, options);
				}
			}
		} else {
			// Number cards only advance the turn and highlight on the top card.
			handleNumberCard ();
		}
	}
	/// <summary>
	/// Applies the opening card's effect at the start of a game. For DRAW_TWO, REVERSE and SKIP,
	/// the highlighter of unoPlayers[1], the player named in the opening-card event, is turned off
	/// before the handler moves the turn on.
	/// </summary>
	private void WhoShouldBeginTheGame(GameObject drawnCard)
	{
		Card card = drawnCard.GetComponent<Card> ();
		if(card.type == Card.Type.ACTION_CARD)
		{
			//-------------DRAW_TWO---------------
			if (card.cardValue == Card.UnoCardValue.DRAW_TWO)
			{
				gamePlayerInfos[unoPlayers[1]].highlighter.SetActive(false);
				handleDrawTwoCard (card);
			}
			//--------------REVERSE---------------
			else if (card.cardValue == Card.UnoCardValue.REVERSE)
			{
				gamePlayerInfos[unoPlayers[1]].highlighter.SetActive(false);
				// handleReverseCard flips the direction but does not advance the index, so the
				// turn stays with the player at the current index.
				handleReverseCard (card);
			}
			//--------------SKIP--------------------
			else if (card.cardValue == Card.UnoCardValue.SKIP)
			{
				gamePlayerInfos[unoPlayers[1]].highlighter.SetActive(false);
				handleSkipCard (card);
			}
			//----------WILD_CARD--------------
			else if (card.cardValue == Card.UnoCardValue.WILD_CARD)
			{
				// An opening wild card makes the next player choose a colour.
				handleWildCard (card);
			}
			else if (card.cardValue == Card.UnoCardValue.DRAW_FOUR)
			{
				RaiseEventOptions re = new RaiseEventOptions{ 
					Receivers = ReceiverGroup.All
				};
			}
			Debug.LogError("Action card drawn");
		} else {
			handleNumberCard ();
		}
	}
	/// <summary>
	/// Advances the turn and has the master send CHOOSE_COLOR to the player who now holds the
	/// index.
	/// </summary>
	private void handleWildCard(Card drawnUnoCard)
	{
		updateGamePlayerIndex ();
		RaiseEventOptions re = new RaiseEventOptions ();
		re.Receivers = ReceiverGroup.All;
		int id = unoPlayers [unoGamePlayerIndex];
		if (PhotonNetwork.isMasterClient) {
			PhotonNetwork.RaiseEvent (CHOOSE_COLOR, id, true, re);
		}
	}
	/// <summary>
	/// Advances twice. The first step lands on the skipped player, which is announced with
	/// PLAYER_SKIPPED, and the second gives the turn to the player after them. For example, with 4
	/// players moving left from index 0, player 1 is skipped and player 2 plays.
	/// </summary>
	private void handleSkipCard(Card drawnUnoCard)
	{
		updateGamePlayerIndex ();
		RaiseEventOptions re = new RaiseEventOptions ();

		if (PhotonNetwork.isMasterClient) {
			re.Receivers = ReceiverGroup.All;
			PhotonNetwork.RaiseEvent (PLAYER_SKIPPED, unoPlayers [unoGamePlayerIndex], true, re);
		}
		updateGamePlayerIndex ();
		highlights = new int[]{
			unoPlayers[unoGamePlayerIndex],
			(int)drawnUnoCard.cardColor,
			Card.CONSIDER_COLOR,
			(int)Card.UnoCardValue.SKIP
		};
		// Logs the index and player ID, then sends the turn and the SKIP highlight on fresh
		// options.
		if (PhotonNetwork.isMasterClient) {
			Debug.LogError ("Game Player Index:"+unoGamePlayerIndex);
			Debug.LogError ("Game Player ID: "+unoPlayers[unoGamePlayerIndex]);
            re = new RaiseEventOptions();
            re.Receivers = ReceiverGroup.All;
			PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers [unoGamePlayerIndex], true, re);
			int[] highlight = {
				unoPlayers [unoGamePlayerIndex],
				(int)drawnUnoCard.cardColor,
				Card.CONSIDER_COLOR,
				(int)Card.UnoCardValue.SKIP
			};
			PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, re);
		}
	}
	/// <summary>
	/// Only the direction and the arrow animations change here. The turn event names the player at
	/// the current index.
	/// </summary>
	private void handleReverseCard(Card drawnUnoCard)
	{
		isDirectionLeft = !isDirectionLeft;
		rightArrowAnim.SetBool ("reverse", !isDirectionLeft);
		leftArrowAnim.SetBool ("reverse",!isDirectionLeft);
		if (PhotonNetwork.isMasterClient) {
			RaiseEventOptions options = new RaiseEventOptions ();
			options.Receivers = ReceiverGroup.All;
			PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, options );
			int[] highlight = {
				unoPlayers [unoGamePlayerIndex],
				(int)drawnUnoCard.cardColor,
				Card.CONSIDER_COLOR,
				(int)Card.UnoCardValue.REVERSE
			};
			PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, options);
		}
	}
	/// <summary>
	/// Puts every discarded index back at the end of the draw pile, empties the discard pile and
	/// shuffles. The shuffle broadcasts the new order only when this client is the master.
	/// </summary>
	private void shuffleDiscardPileAndCreateDrawPile()
	{
		foreach (int cardIndex in unoDiscardPile) {
			unoCards.Add (cardIndex);
		}
		unoDiscardPile.Clear ();
		shuffleUnoCards (unoCards);

	}
	/// <summary>
	/// Does the same as shuffleDiscardPileAndCreateDrawPile, but shuffles inline and raises
	/// SEND_DRAW_PILE whether or not this client is the master.
	/// </summary>
	private void shuffleDiscardPileAndCreateDrawPileWithoutMaster()
	{
		Debug.LogError ("shuffleDiscardPileAndCreateDrawPileWithoutMaster");
		foreach (int cardIndex in unoDiscardPile) {
			unoCards.Add (cardIndex);
		}
		unoDiscardPile.Clear ();
		// Fisher–Yates shuffle: the integer Random.Range excludes its upper bound, so i + 1 lets
		// position i swap with itself.
		for (int i = unoCards.Count - 1; i > 0; i--) {
			int randomIndex = UnityEngine.Random.Range(0,i + 1) ;
			int swap = unoCards[i];
			unoCards[i] = unoCards[randomIndex];
			unoCards[randomIndex] = swap;
		}
		string drawPile = string.Empty;
		int count = 0;
		foreach (int card in unoCards) {
			count++;
			drawPile = drawPile + card + ", ";
		}
		Debug.LogError ("Draw Pile " + drawPile + " Count" + count);
		drawPile = string.Empty;
		RaiseEventOptions re = new RaiseEventOptions{
			Receivers = ReceiverGroup.All
		};
		PhotonNetwork.RaiseEvent (SEND_DRAW_PILE, unoCards.ToArray (), true, re);
	}
	/// <summary>
	/// The first advance picks the player who must draw. The two top indices are taken from the
	/// draw pile and sent in DRAW_TWO_CARD, and the second advance passes the turn past that
	/// player. For example, with a pile of [7, 9, ...], both cards are removed and the data sent is
	/// {id, 7, 9, 1, 1}.
	/// </summary>
	private void handleDrawTwoCard(Card drawnUnoCard)
	{
		RaiseEventOptions re = new RaiseEventOptions ();
		updateGamePlayerIndex ();
		int id = unoPlayers [unoGamePlayerIndex];
		bool isDraw2 = false;
		int cards = 1;
		int drawPileCards = 1;
		if (!isDraw2) {
			int first = 0;
			int second = 0;
			// If the pile runs out after the first card, the discard pile is reshuffled in. The
			// second card is then read from the new top without being removed, and drawPileCards
			// is set to 0.
			if (unoCards.Count > 0) {
				first = unoCards[0];
				unoCards.RemoveAt (0);
				if (unoCards.Count > 0) {
					second = unoCards [0];
					unoCards.RemoveAt (0);
				} else {
					shuffleDiscardPileAndCreateDrawPile ();
					second = unoCards [0];
					drawPileCards = 0;
				}
			}else {
				// On an empty pile, both cards are read from positions 0 and 1 of the reshuffled
				// pile without being removed, and both counts are sent as 0.
				shuffleDiscardPileAndCreateDrawPile ();
				first = unoCards [0];
				cards = drawPileCards = 0;
				second = unoCards [1];
			}
			if (PhotonNetwork.isMasterClient) {
				re.Receivers = ReceiverGroup.All;
				int[] data = new int[]{id,first,second,cards,drawPileCards};
				PhotonNetwork.RaiseEvent(DRAW_TWO_CARD,data,true,re);
			}

			// Moving past the player who draws means they lose their turn.
			updateGamePlayerIndex ();
			highlights = new int[]{
				unoPlayers[unoGamePlayerIndex],
				(int)drawnUnoCard.cardColor,
				Card.CONSIDER_COLOR,
				(int)Card.UnoCardValue.DRAW_TWO
			};
			if (PhotonNetwork.isMasterClient) {
				re.Receivers = ReceiverGroup.All;
				PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, re );
				int[] highlight = {
					unoPlayers [unoGamePlayerIndex],
					(int)drawnUnoCard.cardColor,
					Card.CONSIDER_COLOR,
					(int)Card.UnoCardValue.DRAW_TWO
				};
				PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, re);
			}

		} else {
			highlights = new int[]{
				unoPlayers[unoGamePlayerIndex],
				(int)drawnUnoCard.cardColor,
				Card.NOT_CONSIDER_COLOR,
				(int)Card.UnoCardValue.DRAW_TWO
			};
			if (PhotonNetwork.isMasterClient) {
				re.Receivers = ReceiverGroup.All;
				PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, re );
				int[] highlight = {
					unoPlayers [unoGamePlayerIndex],
					(int)drawnUnoCard.cardColor,
					Card.NOT_CONSIDER_COLOR,
					(int)Card.UnoCardValue.DRAW_TWO
				};
				PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, re);
			}
		}
	}
	/// <summary>
	/// Works on a copy of unoCards, so a normal draw leaves the real pile unchanged. If the pile
	/// has fewer than two cards, the indexer throws, any partial draw is thrown away, and the
	/// discard pile is reshuffled into unoCards and broadcast before the draw is retried.
	/// </summary>
	private List<int> drawTwoCards()
	{
		List<int> drawn = new List<int> ();
		List<int> tempList = new List<int> ();
		foreach (int cardIndex in unoCards) {
			tempList.Add (cardIndex);
		}
		try {
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
		} catch (Exception) {
			shuffleDiscardPileAndCreateDrawPileWithoutMaster ();
			tempList.Clear ();
			drawn.Clear ();
			foreach (int cardIndex in unoCards) {

				tempList.Add (cardIndex);
			}
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
		}
		return drawn;
	}
	/// <summary>
	/// Same as drawTwoCards but takes four top cards. A pile of three cards falls through to the
	/// reshuffle and retry.
	/// </summary>
	private List<int> drawFourCards()
	{
		List<int> drawn = new List<int> ();
		List<int> tempList = new List<int> ();
		foreach (int cardIndex in unoCards) {
			tempList.Add (cardIndex);
		}
		try {
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
		} catch (Exception) {
			shuffleDiscardPileAndCreateDrawPileWithoutMaster ();
			tempList.Clear ();
			drawn.Clear ();
			foreach (int cardIndex in unoCards) {

				tempList.Add (cardIndex);
			}
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
		}
		return drawn;
	}
	/// <summary>
	/// Same as drawTwoCards but takes six top cards from a copy, with the same reshuffle and retry
	/// when fewer than six are left.
	/// </summary>
	private List<int> drawSixCards()
	{
		List<int> drawn = new List<int> ();
		List<int> tempList = new List<int> ();
		foreach (int cardIndex in unoCards) {
			tempList.Add (cardIndex);
		}
		try {
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
		} catch (Exception) {
			shuffleDiscardPileAndCreateDrawPileWithoutMaster ();
			tempList.Clear ();
			drawn.Clear ();
			foreach (int cardIndex in unoCards) {

				tempList.Add (cardIndex);
			}
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
			drawn.Add (tempList [0]);
			tempList.RemoveAt (0);
		}
		return drawn;
	}
	/// <summary>
	/// Reads the card from currentUnoCard rather than taking a parameter. It advances the turn and
	/// highlights on that card's colour and value.
	/// </summary>
	private void handleNumberCard()
	{
		Card card = currentUnoCard.GetComponent<Card> ();
		RaiseEventOptions re = new RaiseEventOptions ();
		updateGamePlayerIndex ();
		re.Receivers = ReceiverGroup.All;
		highlights = new int[]{
			unoPlayers[unoGamePlayerIndex],
			(int)card.cardColor,
			Card.CONSIDER_COLOR,
			(int)card.cardValue
		};
		if (PhotonNetwork.isMasterClient) {
			PhotonNetwork.RaiseEvent (PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, re );
			int[] highlight = {
				unoPlayers [unoGamePlayerIndex],
				(int)card.cardColor,
				Card.CONSIDER_COLOR,
				(int)card.cardValue
			};

			PhotonNetwork.RaiseEvent (HIGHLIGHT_CARD, highlight, true, re);
		}
	}
	/// <summary>
	/// Moving left counts up and wraps to 0 once the index reaches a multiple of the player count.
	/// For example, with 3 players, index 2 becomes 3, and since 3 % 3 == 0 it resets to 0. Moving
	/// right counts down and wraps below 0 to the last seat.
	/// </summary>
	private void updateGamePlayerIndex()
	{
		if (isDirectionLeft) {
			unoGamePlayerIndex++;
			if (unoGamePlayerIndex % unoPlayers.Count == 0) {
				unoGamePlayerIndex = 0;
			}
		} else {
			unoGamePlayerIndex--;
			if (unoGamePlayerIndex < 0) {
				unoGamePlayerIndex = unoPlayers.Count - 1;
			}
		}	
	}
	/// <summary>
	/// Returns true as soon as any index in the list maps to a DRAW_TWO view. An empty list returns
	/// false.
	/// </summary>
	private bool hasDrawTwo(List<int> cards)
	{
		foreach (int card in cards) {
			Card unoCard = unoCardsViews[card].GetComponent<Card> ();
			if (unoCard.cardValue == Card.UnoCardValue.DRAW_TWO) {
				return true;
			}
		}
		return false;
	}
	#endregion
	/// <summary>
	/// Shuffles the given list in place with Fisher–Yates. When this client is the master, it
	/// raises SEND_DRAW_PILE with the resulting order to all receivers.
	/// </summary>
	public void shuffleUnoCards(List<int> deck)
	{
		for (int i = deck.Count - 1; i > 0; i--) {
			int randomIndex = UnityEngine.Random.Range(0,i + 1) ;
			int swap = deck[i];
			deck[i] = deck[randomIndex];
			deck[randomIndex] = swap;
		}
		// Builds a comma-separated dump of the order and the card count for the log.
		string drawPile = string.Empty;
		int count = 0;
		foreach (int card in deck) {
			count++;
			drawPile = drawPile + card + ", ";
		}
		Debug.LogError ("Draw Pile " + drawPile + " Count" + count);
		drawPile = string.Empty;
		if (PhotonNetwork.isMasterClient) {
			RaiseEventOptions re = new RaiseEventOptions{
				Receivers = ReceiverGroup.All
			};
			PhotonNetwork.RaiseEvent (SEND_DRAW_PILE, deck.ToArray (), true, re);
		}
	}
}
