/*
 * Runs the Photon room side of a multiplayer card game: joining or creating rooms, tracking
 * players as they arrive and leave, starting the match and sending a played card. gamePlayers
 * holds one seat per player, filled in join order, and playerIndex is the next free seat;
 * unoPlayers keeps the same IDs as a list for turn order. Seats are drawn on playerViews with
 * (slot + (maxPlayers - 1) * mySlot) % maxPlayers, which always maps the local player's own slot
 * to view 0. In quick play, onlinePlayersNotFound is scheduled after BOTS_START_TIME, restarted
 * when players join or leave, and cancelled when the room fills or a join fails.
 */
using Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public partial class PhotonManager : Photon.PunBehaviour, IPunTurnManagerCallbacks
{

	public override void OnJoinedRoom()
	{
		Debug.LogError("OnJoinedRoom " + PhotonNetwork.player.ID);
		displayLog("Room Name " + PhotonNetwork.room.Name);
		thisPlayerId = PhotonNetwork.player.ID;
		// playerIndex is reset to 0 only when roomId holds a real room; otherwise seat filling
		// continues from its current value.
		if (roomId != ROOM_ID_DOESNT_EXISTS)
		{
			playerIndex = 0;
			AudioManager.getInstance().PlaySound(AudioManager.PLAY_TICK);
		}

		Debug.LogError("Existing Players");
		// Other players are seated first and the local player is appended last, so on joining the
		// local player always takes the highest filled slot.
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			Debug.LogError("Player " + player.ID);
			if (player.ID != PhotonNetwork.player.ID)
			{
				gamePlayers[playerIndex] = new GamePlayer(player.ID);
				playerIndex += 1;

				unoPlayers.Add(player.ID);
			}
		}
		gamePlayers[playerIndex] = new GamePlayer(PhotonNetwork.player.ID);
		playerIndex += 1;
		unoPlayers.Add(PhotonNetwork.player.ID);
		LevelManager levelManager = LevelManager.getInstance();
		if (levelManager.gameMode == LevelManager.GameMode.QUICK_PLAY)
		{
			// Quick play starts the countdown after which bots fill the empty seats if too few
			// real players arrive.
			Invoke("onlinePlayersNotFound", BOTS_START_TIME);
		}
		else if (levelManager.gameMode == LevelManager.GameMode.CREATE_ROOM)
		{
			if (PhotonNetwork.isMasterClient)
			{
				shareRoomIdPanel.SetActive(true);
				matchcode.text = PhotonNetwork.room.Name;
			}
			else
			{
				// A joining client in create-room mode asks Photon to make itself the master
				// client.
				PhotonNetwork.SetMasterClient(PhotonNetwork.player);
			}
		}

		if (!PhotonNetwork.isMasterClient)
		{
			AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLAYER_JOINED);
			int index = 0;
			// Fills views from the end of playerViews backwards, one per other player; with 3
			// players in the room and 4 views, i = 2 writes view 2 from playerList[0], then i = 1
			// writes view 3 from playerList[1].
			for (int i = PhotonNetwork.room.PlayerCount - 1; i > 0; --i)
			{
				playerViews[playerViews.Length - i].profileAnim.enabled = false;
				playerViews[playerViews.Length - i].name.text = PhotonNetwork.playerList[index].NickName;
				playerViews[playerViews.Length - i].pic.gameObject.SetActive(true);
				setProfilePicture(PhotonNetwork.playerList[index], playerViews[playerViews.Length - i].pic);
				index++;
			}
			// Once the room is full it is hidden and closed so no further player can join, and
			// this client may start.
			if (PhotonNetwork.playerList.Length == maxPlayers)
			{
				nonMasterCanStartGame = true;
				searchingMessage.text = GAME_STARTING;
				Debug.LogError("Closing Room ");
				PhotonNetwork.room.IsVisible = false;
				PhotonNetwork.room.IsOpen = false;
			}

		}

	}

	public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		// Creation is retried by calling createRoom again, with no delay or counter here.
		createRoom();
	}

	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		LevelManager levelManager = LevelManager.getInstance();

		Debug.LogError("OnPhotonRandomJoinFailed " + maxPlayers);
		// Only quick play falls back to creating its own room; passing a null name lets the Photon
		// server generate one.
		if (levelManager.gameMode == LevelManager.GameMode.QUICK_PLAY)
		{
			RoomOptions ro = new RoomOptions();
			ro.MaxPlayers = maxPlayers;

			PhotonNetwork.CreateRoom(null, ro, null);
		}
	}

	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		Debug.LogError("OnPhotonJoinRoomFailed");
		// The pending bot fallback is cancelled because no room was joined.
		CancelInvoke("onlinePlayersNotFound");
		LevelManager levelManager = LevelManager.getInstance();

		if (levelManager.gameMode != LevelManager.GameMode.QUICK_PLAY)
		{
			AudioManager.getInstance().StopSound(AudioManager.PLAY_TICK);
			roomJoinFailedPanel.SetActive(true);
		}

	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		// Reaching the limit is only logged; the new player is still seated below.
		if (unoPlayers.Count == maxPlayers)
		{
			Debug.LogError("Reached Max " + newPlayer.ID);
		}
		Debug.LogError("OnPhotonPlayerConnected " + newPlayer.ID);
		AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLAYER_JOINED);

		// The newcomer takes the next free seat, after every player already present.
		gamePlayers[playerIndex] = new GamePlayer(newPlayer.ID);
		playerIndex += 1;
		unoPlayers.Add(newPlayer.ID);
		Debug.LogError("playerIndex " + playerIndex);
		Debug.LogError("Players size " + unoPlayers.Count);

		// When this join fills the room, every client closes it and marks the game as ready to
		// start.
		if (PhotonNetwork.playerList.Length == maxPlayers)
		{
			Debug.LogError("Closing Room connected");
			PhotonNetwork.room.IsVisible = false;
			PhotonNetwork.room.IsOpen = false;
			nonMasterCanStartGame = true;
			searchingMessage.text = GAME_STARTING;
		}

		Debug.LogError("Delaying bots time by: " + BOTS_START_TIME);
		LevelManager levelManager = LevelManager.getInstance();
		if (levelManager.gameMode == LevelManager.GameMode.QUICK_PLAY)
		{
			//if more than 1 players joined then increase the invoke time
			CancelInvoke("onlinePlayersNotFound");
			// Each join restarts the bot countdown, giving more real players time to arrive.
			Invoke("onlinePlayersNotFound", BOTS_START_TIME);

		}

		if (PhotonNetwork.isMasterClient)
		{
			// Only the master deals, and only once the room is full; dealing cancels the bot
			// timer.
			if (PhotonNetwork.playerList.Length == maxPlayers)
			{
				CancelInvoke("onlinePlayersNotFound");
				distributeUnoCards();

			}
			else
			{
				if (isOfflineMode)
				{

					// In offline mode the two extra players are drawn on fixed top-left or
					// top-right widgets instead of playerViews.
					if (newPlayer.ID == OFFLINE_PLAYER1_ID)
					{

						profileTopLeftAnim.enabled = false;
						topLeftName.text = newPlayer.NickName;
						profilePicTopLeft.gameObject.SetActive(true);
						setProfilePicture(newPlayer, profilePicTopLeft);
					}
					else
					{

						topRightName.text = newPlayer.NickName;
						profilePicTopRight.gameObject.SetActive(true);
						setProfilePicture(newPlayer, profilePicTopRight);
					}
				}
				else
				{
					int userPlayerIndex = getPlayerIndex(PhotonNetwork.player.ID);
					int index = playerIndex - 1;
					// Maps the newest slot to a view; with maxPlayers 4 and the master in slot 0,
					// a player in slot 2 goes to view 2.
					int i = (index + (maxPlayers - 1) * userPlayerIndex) % maxPlayers;
					if (gamePlayers[index] != null)
					{
						if (gamePlayers[index].ID != PhotonNetwork.player.ID)
						{
							PhotonPlayer lp1 = getLocalPlayer(gamePlayers[index].ID);
							if (lp1 != null)
							{
								playerViews[i].pic.gameObject.SetActive(true);
								playerViews[i].profileAnim.enabled = false;
								playerViews[i].name.text = lp1.NickName;
								setProfilePicture(lp1, playerViews[i].pic);
							}

						}

					}
					else
					{
						playerViews[i].pic.gameObject.SetActive(false);
						playerViews[i].profileAnim.enabled = true;
						playerViews[i].name.text = string.Empty;
					}
				}
				if (LevelManager.getInstance().gameMode == LevelManager.GameMode.CREATE_ROOM)
				{
					playWithFriend.enabled = true;
					// In create-room mode the start button appears after START_BUTTON_SHOW_TIME,
					// once at least one other player is present.
					Invoke("showStartButton", START_BUTTON_SHOW_TIME);
				}

			}


		}
		else
		{
			// Non-master clients redraw every seat relative to their own slot, clearing the views
			// of empty slots.
			int myIndex = getPlayerIndex(PhotonNetwork.player.ID);
			for (int i = 0; i < gamePlayers.Length; i++)
			{
				int index = (i + (maxPlayers - 1) * myIndex) % maxPlayers;

				if (gamePlayers[i] != null)
				{
					if (gamePlayers[i].ID != PhotonNetwork.player.ID)
					{

						PhotonPlayer lp = getLocalPlayer(gamePlayers[i].ID);
						if (lp != null)
						{
							playerViews[index].pic.gameObject.SetActive(true);
							playerViews[index].profileAnim.enabled = false;
							playerViews[index].name.text = lp.NickName;
							setProfilePicture(lp, playerViews[index].pic);
						}

					}
				}
				else
				{
					playerViews[index].pic.gameObject.SetActive(false);
					playerViews[index].profileAnim.enabled = true;
					playerViews[index].name.text = string.Empty;
				}
			}
		}
	}

	private PhotonPlayer getLocalPlayer(int playerId)
	{
		// Linear search of the current player list; returns null when the ID is no longer in the
		// room.
		foreach (PhotonPlayer p in PhotonNetwork.playerList)
		{
			if (p.ID == playerId)
				return p;
		}
		return null;
	}

	/// <summary>
	/// The player's slot in gamePlayers.
	/// </summary>
	private int getPlayerIndex(int playerId)
	{
		// Returns 0 when the ID is absent, which callers cannot tell apart from a player really in
		// slot 0.
		for (int i = 0; i < gamePlayers.Length; i++)
		{
			if (gamePlayers[i] != null && gamePlayers[i].ID == playerId)
				return i;
		}
		return 0;
	}

	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		Debug.LogError("OnPhotonPlayerDisconnected " + otherPlayer.ID);
		logTextView.text += "\nOnPhotonPlayerDisconnected" + otherPlayer.ID + ",ISMaster" + (PhotonNetwork.isMasterClient);
		// Once the game is over, departures change nothing.
		if (IsGameOver)
			return;

		LevelManager levelManager = LevelManager.getInstance();
		// In friend rooms a departure before the start frees the seat; after the start a bot takes
		// over the player's place.
		if (levelManager.gameMode == LevelManager.GameMode.CREATE_ROOM || levelManager.gameMode == LevelManager.GameMode.JOIN_ROOM)
		{
			if (!IsGameStarted)
			{
				AudioManager.getInstance().PlaySound(AudioManager.PLAYER_LEFT);
				unoPlayers.Remove(otherPlayer.ID);
				HandlePlayerDisconnect(otherPlayer);

			}
			else
			{
				HandlePlayerDisconnetWithBots(otherPlayer, false);
			}
		}
		else if (!IsGameStarted && !OfflinePlayerAdded)
		{
			AudioManager.getInstance().PlaySound(AudioManager.PLAYER_LEFT);
			unoPlayers.Remove(otherPlayer.ID);
			HandlePlayerDisconnect(otherPlayer);
			if (isNewMaster)
			{
				Debug.LogError("Call OnlinePlayerNotFound");
				CancelInvoke("onlinePlayersNotFound");
				Invoke("onlinePlayersNotFound", BOTS_START_TIME);
			}
		}
		else
		{
			Debug.LogError("HandlePlayerDisconnetWithBots");
			// Once bots are involved or the game has started, the leaver is always replaced by a
			// bot, and a new master still restarts the countdown if the game has not begun.
			if (!IsGameStarted && OfflinePlayerAdded && isNewMaster)
			{
				Debug.LogError("Call OnlinePlayerNotFound");
				CancelInvoke("onlinePlayersNotFound");
				Invoke("onlinePlayersNotFound", BOTS_START_TIME);
			}
			HandlePlayerDisconnetWithBots(otherPlayer, false);
		}

	}

	private void HandlePlayerDisconnetWithBots(PhotonPlayer otherPlayer, bool shouldIndiateLeftPlayer)
	{
		//index of player
		int unoPlayerIndex = 0;
		unoPlayerIndex = 0;
		// Finds the leaver's position in unoPlayers so the bot keeps the same place in turn order.
		for (; unoPlayerIndex < unoPlayers.Count; unoPlayerIndex++)
		{

			if (unoPlayers[unoPlayerIndex] == otherPlayer.ID)
				break;

		}
		// Positions 0 to 3 map to BOT_PLAYER_1_ID to BOT_PLAYER_4_ID, so the bot ID depends only
		// on turn position.
		if (unoPlayerIndex == 0)
		{
			unoPlayers[unoPlayerIndex] = BOT_PLAYER_1_ID;

		}
		else if (unoPlayerIndex == 1)
		{
			unoPlayers[unoPlayerIndex] = BOT_PLAYER_2_ID;
		}
		else if (unoPlayerIndex == 2)
		{
			unoPlayers[unoPlayerIndex] = BOT_PLAYER_3_ID;
		}
		else if (unoPlayerIndex == 3)
		{
			unoPlayers[unoPlayerIndex] = BOT_PLAYER_4_ID;
		}
		OfflinePlayer op = new OfflinePlayer();
		op.name = otherPlayer.NickName;
		// The bot keeps the leaver's display name; Dictionary.Add throws if this bot ID is already
		// registered.
		unoOfflinePlayers.Add(unoPlayers[unoPlayerIndex], op);
		if (IsGameStarted)
		{
			// The leaver's hand and UI info are moved under the bot's ID, so the game continues
			// with the same cards.
			List<int> cards = unoPlayersCard[otherPlayer.ID];
			unoPlayersCard.Remove(otherPlayer.ID);
			unoPlayersCard.Add(unoPlayers[unoPlayerIndex], cards);
			GamePlayerInfo info = gamePlayerInfos[otherPlayer.ID];
			gamePlayerInfos.Remove(otherPlayer.ID);
			gamePlayerInfos.Add(unoPlayers[unoPlayerIndex], info);


			if (shouldIndiateLeftPlayer)
			{
				info.disconnectUI.SetActive(true);
			}

			//if it was left players turn
			Debug.LogError("turnPlayerId:" + turnPlayerId);
			Debug.LogError("left PlayerId" + otherPlayer.ID);
			// If the leaver held the turn, the master marks the bot as highlighted and plays for
			// it at once.
			if (turnPlayerId == otherPlayer.ID && PhotonNetwork.isMasterClient)
			{
				highlights[0] = unoPlayers[unoPlayerIndex];
				OnBotsTurn();
				return;
			}

			//if it was last bot has drawn than I will check last thrown card and perform action 
			if (IsPlayerBot(turnPlayerId) && isNewMaster)
			{
				isNewMaster = false;
				Card currentCard = currentUnoCard.GetComponent<Card>();
				if (currentCard != null && currentCard.cardValue == Card.UnoCardValue.DRAW_FOUR)
				{
					letBotChallengePlayer(draw4SentPlayerId);
				}
				else
				{
					OnBotsTurn();
				}

				return;
			}

			if (isNewMaster)
			{
				Debug.LogError("New master making turn");
				isNewMaster = false;


				// The new master re-announces the turn and highlights only when the recorded turn
				// holder differs from the player at unoGamePlayerIndex.
				if (turnPlayerId != unoPlayers[unoGamePlayerIndex])
				{
					RaiseEventOptions raiseEventOptions = new RaiseEventOptions() { Receivers = ReceiverGroup.All };
					PhotonNetwork.RaiseEvent(PLAYER_TURN, unoPlayers[unoGamePlayerIndex], true, raiseEventOptions);
					PhotonNetwork.RaiseEvent(HIGHLIGHT_CARD, highlights, true, raiseEventOptions);
				}
			}


			//if the player left from color chooser
			if (colorChooserPlayerId == otherPlayer.ID && PhotonNetwork.isMasterClient)
			{
				// Clearing colorChooserPlayerId stops this branch from matching again, and the bot
				// picks the wild-card colour in the leaver's place.
				colorChooserPlayerId = -999;
				isBeginWildCard = false;
				makeBotChooseColor(unoPlayers[unoPlayerIndex]);
			}
		}
	}

	private void HandlePlayerDisconnect(PhotonPlayer otherPlayer)
	{
		int leftUserIndex = 1;
		bool isPlayerExist = false;
		// leftUserIndex keeps its initial 1 when the player is not seated, but it is used only
		// when isPlayerExist is set.
		for (int i = 0; i < gamePlayers.Length; i++)
		{
			Debug.LogError("comparing " + gamePlayers[i]?.ID);
			if (gamePlayers[i] != null)
			{
				if (gamePlayers[i].ID == otherPlayer.ID)
				{
					leftUserIndex = i;
					isPlayerExist = true;
					break;
				}
			}
		}
		Debug.LogError("leftUserIndex " + leftUserIndex);
		if (isPlayerExist)
		{
			//store a temp index
			int userPlayerIndex = 0;
			// Shifts later seats left over the leaver; with [A,B,C,null] and B leaving this gives
			// [A,C,null,null] and playerIndex 2, and with [A,B,C,D] it gives [A,C,D,null] and
			// playerIndex 3, which is the next free seat.
			for (int i = leftUserIndex; i < gamePlayers.Length; i++)
			{
				if (i + 1 < gamePlayers.Length)
				{
					gamePlayers[i] = gamePlayers[i + 1];
					if (gamePlayers[i] == null)
					{
						userPlayerIndex = i;
						break;
					}
					else
					{
						userPlayerIndex = i + 1;
					}
				}
				else
				{
					gamePlayers[i] = null;
					userPlayerIndex = i;
				}
			}
			playerIndex = userPlayerIndex;

		}
		logTextView.text += "\nIdx " + playerIndex;



		Debug.LogError("playerIndex " + playerIndex);
		if (PhotonNetwork.isMasterClient)
		{
			// Once the room has filled, the master leaves the seat views unchanged.
			if(nonMasterCanStartGame)
			return;
			// Alone again, the master clears every opponent view and reopens the room for
			// matchmaking.
			if (PhotonNetwork.room.PlayerCount == 1)
			{
				for (int i = 1; i < playerViews.Length; i++)
				{
					playerViews[i].pic.gameObject.SetActive(false);
					playerViews[i].profileAnim.enabled = true;
					playerViews[i].name.text = string.Empty;
				}
					searchingMessage.text = "Searching For Players...";
					PhotonNetwork.room.IsVisible = true;
					PhotonNetwork.room.IsOpen = true;
					Debug.LogError("Opening Room ");
			}
			else
			{
				// Otherwise all seats are redrawn from the compacted gamePlayers, with the local
				// slot mapped to view 0.
				int userPlayerIndex = getPlayerIndex(PhotonNetwork.player.ID);



				for (int i = 0; i < gamePlayers.Length; i++)
				{
					int index = (i + (maxPlayers - 1) * userPlayerIndex) % maxPlayers;
					if (gamePlayers[i] != null)
					{
						if (gamePlayers[i].ID != PhotonNetwork.player.ID)
						{

							PhotonPlayer lp = getLocalPlayer(gamePlayers[i].ID);
							if (lp != null)
							{
								playerViews[index].pic.gameObject.SetActive(true);
								playerViews[index].profileAnim.enabled = false;
								playerViews[index].name.text = lp.NickName;
								setProfilePicture(lp, playerViews[index].pic);
							}

						}

					}
					else
					{
						playerViews[index].pic.gameObject.SetActive(false);
						playerViews[index].profileAnim.enabled = true;
						playerViews[index].name.text = string.Empty;
					}
				}

			}

		}
		else
		{
			Debug.LogError("PhotonNetwork.room.PlayerCount " + PhotonNetwork.room.PlayerCount);
			// Non-master clients redraw the same way, relative to their own slot after compaction.
			int userPlayerIndex = getPlayerIndex(PhotonNetwork.player.ID);



			for (int i = 0; i < gamePlayers.Length; i++)
			{
				int index = (i + (maxPlayers - 1) * userPlayerIndex) % maxPlayers;
				if (gamePlayers[i] != null)
				{
					if (gamePlayers[i].ID != PhotonNetwork.player.ID)
					{

						PhotonPlayer lp = getLocalPlayer(gamePlayers[i].ID);

						if (lp != null)
						{
							playerViews[index].pic.gameObject.SetActive(true);
							playerViews[index].profileAnim.enabled = false;
							playerViews[index].name.text = lp.NickName;
							setProfilePicture(lp, playerViews[index].pic);
						}

					}
				}
				else
				{
					playerViews[index].pic.gameObject.SetActive(false);
					playerViews[index].profileAnim.enabled = true;
					playerViews[index].name.text = string.Empty;
				}
			}


		}

	}

	public void startGame()
	{

		nonMasterCanStartGame = false;
		// Online, maxPlayers shrinks to the number of players actually present, so a part-filled
		// room can start.
		maxPlayers = isOfflineMode ? maxPlayers : (byte)PhotonNetwork.playerList.Length;
		maxPlayers = isOfflineMode ? maxPlayers : (byte)PhotonNetwork.room.PlayerCount;
		// At least two players are needed; with fewer, nothing is changed.
		if (maxPlayers <= 1)
		{
			Debug.LogError("Not enough players begin");
			return;
		}
		AudioManager.getInstance().StopSound(AudioManager.PLAY_TICK);
		startGameButton.SetActive(false);
		shareRoomIdPanel.SetActive(false);
		if (maxPlayers == 2)
		{
			// The integer overload of Random.Range excludes its upper bound, so the count is at
			// least 39 and below 46.
			TOTAL_CARDS = UnityEngine.Random.Range(39, 46);
		}
		// Marking the game started before closing the room makes later departures go to bot
		// replacement.
		IsGameStarted = true;
		PhotonNetwork.room.IsVisible = false;
		PhotonNetwork.room.IsOpen = false;
		sychGamePlayers();


		// If gamePlayers has one entry or fewer, dealing is skipped and no events are sent.
		if (gamePlayers.Length <= 1)
		{
			Debug.LogError("Not enough players");
			return;
		}
		// Cards are shuffled and sent before GAME_STARTED, then PUSH_CARD names the player in slot
		// gamePlayerIndex; ReceiverGroup.All also delivers both events to this client.
		shuffleAndSendPlayerCards();
		RaiseEventOptions raiseEventOptions = new RaiseEventOptions() { Receivers = ReceiverGroup.All };
		PhotonNetwork.RaiseEvent(GAME_STARTED, gamePlayerIndex, true, raiseEventOptions);

		raiseEventOptions = new RaiseEventOptions() { Receivers = ReceiverGroup.All };
		PhotonNetwork.RaiseEvent(PUSH_CARD, gamePlayers[gamePlayerIndex].ID, true, raiseEventOptions);
	}

	public void PushCard()
	{

		// With no card selected, the help message is shown with a nudge animation and the turn
		// stays open.
		if (userTouchedCard == null)
		{
			dealMessage.text = LogHelpMessage();
			dealAnimator.SetTrigger("move");
			return;
		}
		// The turn timer is filled and released so it stops counting for this turn.
		currentLoader.fillAmount = 1;
		currentLoader = null;
		pushCardButton.gameObject.SetActive(false);
		isPlayerTurn = false;

		int cardIndex = getCardIndexFromUserCards(userTouchedCard.GetComponent<Card>());
		// The card id is read before RemoveAt, because cardIndex is no longer valid afterwards.
		int cardId = playerCards[cardIndex];
		playerCards.RemoveAt(cardIndex);
		instantiatedCards.Remove(userTouchedCard);
		moveUserCard();
		AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
		// The event carries the card id and the sender's ID; this client applies the card itself
		// through handlePushedCard.
		int[] data = { cardId, PhotonNetwork.player.ID };
		PhotonNetwork.RaiseEvent(PUSHED_CARD, data, true, null);
		thrownCard = userTouchedCard;
		handlePushedCard(new CardInfo(userTouchedCard, PhotonNetwork.player.ID));
		startPushCardAnimation();
	}

}
