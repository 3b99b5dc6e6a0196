/*
 * Drives one client's online Uno match over Photon PUN. Awake fixes the table at four seats and
 * trims the seat views, and Start reads the game version, attaches a turn manager, connects, and
 * lays out the hand and reward labels. Once connected, either at once or from OnConnectedToMaster,
 * createRoom publishes the player's name and picture and joins a random room, a newly created
 * private room or a named room, depending on the LevelManager game mode. Custom Photon events
 * reach OnEvent only while the component is enabled, and the numeric event codes declared here
 * must match on every client. beginGame places the opening card from the shared content array onto
 * the discard pile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Photon;
using ExitGames.Client.Photon;
using UnityEngine.UI;
using System.Linq;
using Facebook.Unity;

public partial class PhotonManager : Photon.PunBehaviour, IPunTurnManagerCallbacks
{
    public bool showCustomMessages = false;
    /// <summary>
    /// 108 is the size of a standard Uno deck; beginGame moves card ids from unoCards to
    /// unoDiscardPile and uses them to index unoCardsViews.
    /// </summary>
    private const int TOTAL_UNO_CARDS = 108;
    /// <summary>
    /// Sentinel for roomId meaning no private room has been made yet; createRoom tests it to choose
    /// between creating a room and rejoining one.
    /// </summary>
    private const int ROOM_ID_DOESNT_EXISTS = -1;
    /// <summary>
    /// Negative ids for the two offline players, so they cannot match Photon actor numbers, which
    /// start at 1.
    /// </summary>
    private const int OFFLINE_PLAYER1_ID = -999;
    private const int OFFLINE_PLAYER2_ID = -998;
    private const float CARD_VERTICAL_OFFSET = 0.35f;
    private const float OFFSET_MOVEMENT = 0.25f;

    /// <summary>
    /// Custom event codes sent through Photon must stay below 200, because higher codes are
    /// reserved by Photon. Every client must use the same numbers. The 21-51 and 100-112 groups
    /// must not overlap.
    /// </summary>
    private const int SYCH_GAME_PLAYERS_ARRAY = 100;
    private const int SEND_PLAYER_CARDS = 101;
    private const int PUSH_CARD = 102;
    private const int PUSHED_CARD = 103;
    private const int GAME_STARTED = 104;
    private const int HIT_PLAYER = 105;
    private const int ROUND_COMPLETE = 106;
    private const int GAME_OVER = 107;
    private const int PLAYER_FINISHED_FIRST = 108;
    private const int IS_DRAW = 109;
    private const int GAME_DRAW = 110;
    private const int SEND_MESSAGE = 111;
    private const int OFFLINE_EVENT = 112;
    /// <summary>
    /// Uno game-flow codes; the four per-seat card codes run 21 to 24 in seat order, one for each
    /// seat of a four-seat table.
    /// </summary>
    private const int SEND_PLAYER_1_UNO_CARDS = 21;
    private const int SEND_PLAYER_2_UNO_CARDS = 22;
    private const int SEND_PLAYER_3_UNO_CARDS = 23;
    private const int SEND_PLAYER_4_UNO_CARDS = 24;
    private const int DRAWN_BEGIN_CARD = 25;
    private const int SEND_DRAW_PILE = 26;
    private const int SEND_UNO_PLAYERS_LIST = 27;
    private const int SEND_GAME_PLAYER_INDEX = 28;
    private const int DRAW_TWO_CARD = 29;
    private const int PLAYER_TURN = 30;
    private const int HIGHLIGHT_CARD = 31;
    private const int CHOOSE_COLOR = 32;
    private const int PUSHED_UNO_CARD = 33;
    private const int BEGIN_GAME = 34;
    private const int COLOR_CHOOSEN = 35;
    private const int FROM_DECK_TO_PLAYER = 36;
    private const int FROM_DECK_TO_DISCARD_PILE = 37;
    private const int PUSHED_WILD_FOUR_CARD = 38;
    private const int DRAW_FOUR_CARDS = 39;
    private const int DRAW_SIX_CARDS = 40;
    private const int NO_CHALLENGE = 41;
    private const int SAY_UNO = 42;
    private const int PUSHED_WILD_CARD = 43;
    private const int OFFLINE_PLAYER_JOINED = 44;
    private const int CHALLENGE_UNO_PLAYER = 45;
    private const int FINE_PLAYER = 46;
    private const int PLAYER_SKIPPED = 47;
    private const int PLAYER_TURN_ENDS = 48;
    private const int SEND_UNO_MESSAGE = 49;
    private const int SYNCH_MAX_PLAYERS = 50;
    private const int KEEP_WILD_CARD = 51;

    /// <summary>
    /// Fallback version string passed to ConnectUsingSettings when no LevelManager exists; Photon
    /// only matches clients that connect with the same version string.
    /// </summary>
    private string _gameVersion = "uno_friends";

    public int BOTS_START_TIME = 15;
    /// <summary>
    /// Copied once into PunTurnManager.TurnDuration by AddTunrManager during Start, so changing it
    /// later does not reach the turn manager.
    /// </summary>
    public float TURN_DELAY = 60f;//Player has 60 seconds to exert a move


    public int BOTS_START_TIME_FOUR_PLAYERS = 15;
    public int BOTS_START_TIME_FIVE_PLAYERS = 15;
    public int START_BUTTON_SHOW_TIME = 15;//For Start button to show 

    public GameObject[] gameCards;
    public Sprite[] avatars;
    public Sprite[] medals;
    public GamePlayerView[] playerViews;

    public GameObject unoCardContainer;

    public GameObject discardContainer;
    public GameObject deckPosition;

    public GameObject spadeContainer;
    public GameObject heartContainer;
    public GameObject diamondContainer;
    public GameObject clubesContainer;
    public GameObject thirdRankPlayer;

    public GameObject avatarRight;
    public GameObject avatarLeft;
    public GameObject pushCardButton;
    public GameObject startGameButton;

    private int TOTAL_CARDS = 52;
    public GameObject moveContainer;
    private GameObject userTouchedCard;
    private GameObject thrownCard;
    private GameObject thrownCardTemp;
    public Transform topLeftLocation, topRightLocation, P3Location, topLeftLocationiPad, topRightLocationiPad, P3LocationiPad;
    public GameObject locationLeft, locationCenter, locationRight, locationP3;
    public GameObject disconnectLeft, disconnectRight, P3disconnect;
    public GameObject chatMessageBottom, chatMessageTopLeft, chatMessageTopRight, P3chatMessage;
    /// <summary>
    /// Reset to 4 in Awake before the seat views are trimmed; gamePlayers and lostPlayerIndex are
    /// sized from it, and createRoom uses it as the room cap for random matches.
    /// </summary>
    public byte maxPlayers = 4;
    public GameObject topLeftMedal, topRightMedal, bottomMedal, P3Medal;
    public Sprite goldMedalSprite;
    public byte roomMaxPlayers = 4;
    public GameObject winView;
    public GameObject winParticle;
    public GameObject continuePanel;
    public GameObject shareRoomIdPanel;
    public GameObject chatMessagePanel;
    public GameObject chatButton;
    public GameObject chatCloseButton;
    public GameObject gameOverView;
    public GameObject roomJoinFailedPanel;
    public GameObject searchingPanel;
    public PhotonLogLevel loglevel = PhotonLogLevel.Informational;

    public GameObject quitPanel, noInternetPanel, quitMenuPanel, mutePanel;
    public Button ShareButton, GOShareButton;
    Vector3 cardDestinationLocation;


    public Text logTextView, TimerView, matchcode, quitMessage, quitSubMessage, quitButton, quitMenuText;
    public PlayerRank[] playerNames;
    public Text lostView, drawView;

    public Image currentLoader, topLeftLoader, topRightLoader, bottomCenterLoader, P3Loader;
    public Text topLeftName, topRightName, P3Name, dealMessage;

    public Text searchingMessage;
    public Button playWithFriend;
    /// <summary>
    /// Holds ROOM_ID_DOESNT_EXISTS until createRoom makes a private room, then holds the four-digit
    /// code used as that room's name.
    /// </summary>
    private int roomId = PhotonManager.ROOM_ID_DOESNT_EXISTS;


    public float SHOW_GAME_OVER_SCREEN = 5f;//Show the GameOver screen for 5 seconds

    public InputField messageBox;
    public Button sendMessageButton;

    public Animator profileTopLeftAnim, profileTopRightAnim, profileP3Anim;

    public Image profilePic, profilePicTopLeft, profilePicTopRight, profileP3;
    public Animator animator, dealAnimator, canvasScaleAnimator;
    public Animator cameraAnim;
    public GamePlayer[] gamePlayers;
    public GameObject cracker;
    int playerIndex;
    int gamePlayerIndex;
    int lostPlayerIndex;
    int firstFinishedPlayer;
    List<CardInfo> thrownCards;
    public List<int> playerCards;
    bool isPlayerTurn = false;
    bool isRoundComplete = false, IsUserFinished = false, IsGameOver = false;
    bool IsGameStarted = false;
    bool player2Finished = false;
    bool player3Finished = false;
    private PunTurnManager turnManager;
    AudioSource audioSource;
    /// <summary>
    /// Keyed by player id; beginGame looks up the starting player here, so the entry must exist
    /// before the opening card is placed.
    /// </summary>
    Dictionary<int, GamePlayerInfo> gamePlayerInfos;
    Dictionary<GameObject, Vector3> hitCardLocations;

    Dictionary<Card.Suit, bool> player1Memory;
    Dictionary<Card.Suit, bool> player2Memory;
    Dictionary<Card.Suit, bool> player3Memory;


    public OfflineAvatar avatar;

    bool isNewMaster = false;
    /// <summary>
    /// Payload read by beginGame as [starting player id, opening card id].
    /// </summary>
    int[] content;
    int beginCard;
    int colorChooserPlayerId;

    int gameFinishedPlayerId;

    RectTransform firstWinnerRect;
    RectTransform secondWinnerRect;
    RectTransform thirdWinnerRect;
    RectTransform fourthWinnerRect;
    int lastPlayerId;
    int[] highlights;
    bool isDrawFourWildCard;
    Vector3 initialTouchPosition;
    Vector3 touchedCardInitialLocation;
    GameObject wilcardCard;
    Vector3 wildcardLastTransform;
    Vector3 drawnCardDestination;

    [Header("Uno")]
    public GameObject[] unoCardsViews;
    public GameObject[] unoWildCardsViews;
    public GameObject[] unoWildFourCardsViews;
    public GameObject unoButton;
    public GameObject challengeButton;
    public GameObject backView;
    public Transform bottomplayerlocation;
    public ParticleSystem yellowParticle;
    public ParticleSystem greenParticle;
    public ParticleSystem blueParticle;
    public ParticleSystem redParticle;
    public ParticleSystem draw2yellowParticle;
    public ParticleSystem draw2greenParticle;
    public ParticleSystem draw2blueParticle;
    public ParticleSystem draw2redParticle;
    public GameObject cardHighlights;
    public GameObject wildCardConfirmPanel;
    public GameObject challengePanel;
    public GameObject colorPickerPanel;
    public GameObject gameOverPanel;
    public GameObject gameOverParticle;
    public GameObject quitMenu;
    public GameObject unoGameOverPanel;
    public Text unoCoins;
    public Text unoXps;
    public GameObject UnogameOverParticle;
    public GameObject[] UnogameOverRanks;
    public Text[] winningCoins;
    public Text[] winningXps;
    public RectTransform firstPlayerPosition;
    public RectTransform secondPlayerPosition;
    public RectTransform thirdPlayerPosition;
    public RectTransform fourthPlayerPosition;
    public Animator textAnimator;
    public Animator challengeAnimator;
    public Text challengeMessage;
    public Text unoTextMessage;
    public Animator rightArrowAnim;
    public Animator leftArrowAnim;
    private const float UNO_CARD_Y_OFFSET = 0.5f;
    bool isUnoPlayerTurn;
    bool animateUnoFromDeckToPlayer;
    bool animateUnoFromDeckToDiscardPile;
    bool animateUnoFromDeckToOtherPlayer;
    bool animateCircularToHorizontal;
    bool animateUnoFromPlayerToDiscardPile;
    bool animatePlayableUnoCards;
    GameObject currentUnoCard;
    GameObject deckToPlayerCard;
    GameObject playerToDiscardPileCard;
    private const int BOT_PLAYER_1_ID = 30;
    private const int BOT_PLAYER_2_ID = 40;
    private const int BOT_PLAYER_3_ID = 50;
    private const int BOT_PLAYER_4_ID = 60;
    private const float PLAYER_CARD_Y_OFFSET = 2f;
    public int unoGamePlayerIndex;
    int unoPlayerSelectedColor;
    int botsId;
    int turnPlayerId;
    bool isRewarded;
    public GameObject adRewardedPanel;
    public GameObject adRewardedRetryPanel;
    public Text watchAddMessage;
    public Text watchApXp;
    public GameObject doubleCoinsUI;
    public GameObject rewardedVideoUI;
    bool isBeginWildCard;
    int lastWildCard;
    bool animatePushedUnoCard;
    bool animatePushedUnoWildCard;
    bool animateFirstWinner;
    bool animateSecondWinner;
    bool animateThirdWinner;
    bool animateFourthWinner;
    public GameObject pushedCard;
    bool IsBeginCard;
    int thisPlayerId;
    bool nonMasterCanStartGame;
    private const string GAME_STARTING = "Starting the game...\nPlease wait";
    bool OfflinePlayerAdded;
    bool isAnybodyAlreadyFinished;
    int wonCoins;
    Vector3 unoCardOriginalPosition;
    bool isOfflineMode;
    PhotonPlayer[] offlinePlayers;
    int firstPlayerIndex;
    OfflinePlayer secondOfflinePlayer;
    OfflinePlayer firstOfflinePlayer;
    int count;
    int turn;
    bool canPushCard;
    bool animateUserPushedCard;
    bool animateNetworkUserPushedCard;
    bool animateHitCard;
    bool animateLocalHitCard;
    bool startHitDragging;
    float duration;
    float deckToPlayerduration;
    float deckToPlayerdurationEndDuration;
    float circularToHorizontalduration;
    float circularToHorizontalEndDuration;
    float deckToOtherPlayerduration;
    float deckToOtherPlayerendDuration;
    float playableUnoCardduration;
    float playableUnoCardEndduration;
    float firstWinnerduration;
    float firstWinnerendDuration;
    float secondWinnerduration;
    float secondWinnerendDuration;
    float thirdWinnerduration;
    float thirdWinnerendDuration;
    float fourthWinnerduration;
    float fourthWinnerendDuration;
    private const float CARD_DRAG_DURATION = 0.5f;
    private const float CARD_DURATION_DECK_TO_DISCARD_PILE = 0.5f;
    bool leaveRoom;
    public Text muteButton;
    public Text muteDetail;
    int mutingPlayerId;

    int hitPlayerId = -1;
    int winPlayerIndex = 1;
    bool shouldDestroyCard = true;
    bool shouldAnimateRemoveCard = true;
    Dictionary<GameObject, UnoCardTransform> horizontalCards = new Dictionary<GameObject, UnoCardTransform>();
    bool isCircular = true;
    Dictionary<GameObject, UnoCardTransform> drawnCards = new Dictionary<GameObject, UnoCardTransform>();
    /// <summary>
    /// Hand size dealt to each seat; with four seats, 4 x 7 = 28 cards leave 80 of the 108 before
    /// the opening card is turned.
    /// </summary>
    public int TOTAL_UNO_CARDS_TO_EACH_PLAYER = 7;
    public List<int> unoCards = new List<int>();
    public List<int> p1 = new List<int>();
    public List<int> p2 = new List<int>();
    public List<int> p3 = new List<int>();
    public List<int> p4 = new List<int>();
    public Dictionary<int, List<int>> unoPlayersCard = new Dictionary<int, List<int>>();
    public List<int> unoPlayers = new List<int>();
    /// <summary>
    /// Ids of cards already played; beginGame moves the opening card here from unoCards.
    /// </summary>
    public List<int> unoDiscardPile = new List<int>();
    public Dictionary<int, GameObject> instantiatedUnoCards = new Dictionary<int, GameObject>();
    public List<GameObject> playableUnoCards = new List<GameObject>();
    Dictionary<int, OfflinePlayer> unoOfflinePlayers = new Dictionary<int, OfflinePlayer>();
    public int BOT_DELAY_MIN = 5;
    public int BOT_DELAY_MAX = 10;
    int hasSameColorCards = -1;
    int draw4SentPlayerId = -1111;
    int challengeUnoPlayerId = -999;
    int lastChallengedPlayerId = -999;
    bool isDirectionLeft = true;
    float CAMERA_SHAKE_DELAY = 0.5f;
    List<GameObject> instantiatedCards = new List<GameObject>();
    List<int> player1 = new List<int>();
    List<int> player2 = new List<int>();
    List<int> player3 = new List<int>();
    List<int> player4 = new List<int>();
    List<int> player5 = new List<int>();
    /// <summary>
    /// Card scale; hideMultiplayerPlayers raises it from 0.66 to 0.81 for both the three-seat and
    /// four-seat layouts.
    /// </summary>
    float cardScale = 0.66f;
    float endDuration = 0.5f;
    Dictionary<int, bool> muteStates = new Dictionary<int, bool>();

    /// <summary>
    /// Runs before Start, so the seat layout and the gamePlayers array exist before Connect can
    /// lead to any room callback.
    /// </summary>
    private void Awake()
    {
        LevelManager instance = LevelManager.getInstance();
        // Both branches read the same LevelManager value, and the assignment after them sets 4, so
        // maxPlayers is 4 on every path and the four-seat layout is used.
        if (instance.gameMode == LevelManager.GameMode.JOIN_ROOM || instance.gameMode == LevelManager.GameMode.CREATE_ROOM)
        {
            maxPlayers = (byte)LevelManager.getInstance().maxPlayer;
        }
        else
        {
            maxPlayers = (byte)LevelManager.getInstance().maxPlayer;
        }
        maxPlayers = 4;


        hideMultiplayerPlayers();

        // Starts one past the last seat index, for example 4 with four seats.
        lostPlayerIndex = maxPlayers;
        playerCards = new List<int>();
        CustomStream.Register();
        gamePlayers = new GamePlayer[maxPlayers];
        PhotonNetwork.logLevel = loglevel;
        // With lobby auto-join off, PUN calls OnConnectedToMaster after connecting, and that is
        // where createRoom runs.
        PhotonNetwork.autoJoinLobby = false;
        // Number of seconds PUN keeps the connection alive while the app is in the background.
        PhotonNetwork.BackgroundTimeout = 60.0f;
    }

    void enableCanvasAnimation()
    {
    }

    /// <summary>
    /// Rearranges the seat views into the active layout and needs playerViews to hold at least five
    /// entries. It replaces the array with a shorter one and hides the views it leaves out. With
    /// four seats the result is views 0, 1, 2 and 4, with card anchors at x = -1.94, -0.68, 0.68
    /// and 1.94. With three seats, view 4 is swapped into slot 2 and the anchors sit at -1.2, 0 and
    /// 1.2.
    /// </summary>
    void hideMultiplayerPlayers()
    {
        LevelManager levelManager = LevelManager.getInstance();
        if (maxPlayers == 3)
        {
            GamePlayerView temp = playerViews[2];
            playerViews[2] = playerViews[4];
            playerViews[4] = temp;

            playerViews[0].playerCardLocation.transform.position = new Vector3(-1.2f, 2.3f, 0);
            playerViews[1].playerCardLocation.transform.position = new Vector3(0f, 2.3f, 0);
            playerViews[2].playerCardLocation.transform.position = new Vector3(1.2f, 2.3f, 0);
            playerViews[0].playerCardLocation.transform.localScale = new Vector3(0.61f, 0.61f, 0);
            playerViews[1].playerCardLocation.transform.localScale = new Vector3(0.61f, 0.61f, 0);
            playerViews[2].playerCardLocation.transform.localScale = new Vector3(0.61f, 0.61f, 0);
            maxPlayers = 3;
            GamePlayerView[] tempViews = new GamePlayerView[maxPlayers];
            tempViews[0] = playerViews[0];
            tempViews[1] = playerViews[1];
            tempViews[2] = playerViews[2];

            // Hidden through the full array before it is replaced, because the trimmed array no
            // longer holds these views.
            playerViews[3].view.SetActive(false);
            playerViews[4].view.SetActive(false);

            playerViews = tempViews;
            cardScale = 0.81f;
        }
        else if (maxPlayers == 4)
        {
            maxPlayers = 4;
            GamePlayerView[] tempViews = new GamePlayerView[maxPlayers];
            tempViews[0] = playerViews[0];
            tempViews[1] = playerViews[1];
            tempViews[2] = playerViews[2];
            tempViews[3] = playerViews[4];

            // View 3 is left out of the four-seat layout, so it is hidden while the full array
            // still references it.
            playerViews[3].view.SetActive(false);

            RectTransform current = playerViews[2].view.GetComponent<RectTransform>();

            tempViews[0].playerCardLocation.transform.position = new Vector3(-1.94f, 2.3f, 0);
            tempViews[1].playerCardLocation.transform.position = new Vector3(-0.68f, 2.3f, 0);
            tempViews[2].playerCardLocation.transform.position = new Vector3(0.68f, 2.3f, 0);
            tempViews[3].playerCardLocation.transform.position = new Vector3(1.94f, 2.3f, 0);
            tempViews[0].playerCardLocation.transform.localScale = new Vector3(0.61f, 0.61f, 0);
            tempViews[1].playerCardLocation.transform.localScale = new Vector3(0.61f, 0.61f, 0);
            tempViews[2].playerCardLocation.transform.localScale = new Vector3(0.61f, 0.61f, 0);
            tempViews[3].playerCardLocation.transform.localScale = new Vector3(0.61f, 0.61f, 0);
            playerViews = tempViews;
            cardScale = 0.81f;
        }

    }

    /// <summary>
    /// Must run before any turn starts: it adds the PunTurnManager component, registers this
    /// component as its listener and copies TURN_DELAY, in seconds, into the turn duration.
    /// </summary>
    void AddTunrManager()
    {
        this.turnManager = this.gameObject.AddComponent<PunTurnManager>();
        this.turnManager.TurnManagerListener = this;
        Debug.LogError("TURN_DELAY " + TURN_DELAY);
        this.turnManager.TurnDuration = this.TURN_DELAY;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the event handler attached only while
    /// the component is enabled, so a disabled manager receives no custom events.
    /// </summary>
    void OnEnable()
    {
        // Keeps the screen awake during a match; OnDisable restores the system setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        PhotonNetwork.OnEventCall += this.OnEvent;
    }

    void OnDisable()
    {
        PhotonNetwork.OnEventCall -= this.OnEvent;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    // Use this for initialization
    void Start()
    {


        LevelManager levelManager = LevelManager.getInstance();
        if (levelManager != null)
        {
            // The version is read before Connect so that ConnectUsingSettings uses it.
            _gameVersion = levelManager.gameVersion;
            Debug.LogError("Game Version:" + this._gameVersion);
        }

        // The turn manager is attached before connecting so it already exists when room callbacks
        // arrive.
        AddTunrManager();

        // #Critical: we must first and foremost connect to Photon Online Server.
        Connect();
        // Converts the bottom UI anchor's screen position to world space so that the local hand
        // container sits over it.
        unoCardContainer.transform.position = Camera.main.ScreenToWorldPoint(bottomplayerlocation.position);
        // The iPad anchors are swapped in before shiftCardsOnLargeDevice, which then moves
        // topLeftLocation and topRightLocation.
        if (SystemInfo.deviceModel.Contains("iPad"))
        {
            topLeftLocation = topLeftLocationiPad;
            topRightLocation = topRightLocationiPad;
        }

        audioSource = GetComponent<AudioSource>();
        loadFacebookProfile();

        if(AdManager.getInstance()!=null)
        {
        }
        AudioManager.getInstance().PlaySound(AudioManager.PLAY_TICK);

        shiftCardsOnLargeDevice();

        // Reward labels by finishing place, worked out from the bet with integer arithmetic: a bet
        // of 100 shows 200, 100, 50 and 0, and a bet of 25 shows 50, 25, 12 and 0.
        winningCoins[0].text = (2 * (int)LevelManager.getInstance().gameBet) + "";
        winningCoins[1].text = (int)LevelManager.getInstance().gameBet + "";
        winningCoins[2].text = ((int)LevelManager.getInstance().gameBet / 2) + "";
        winningCoins[3].text = 0 + ""; 

        winningXps[0].text = LeaderBoardManager.getInstance().WIN_MATCH_XP + "";
        winningXps[1].text = LeaderBoardManager.getInstance().WIN_MATCH_XP_2 + "";
        winningXps[2].text = LeaderBoardManager.getInstance().WIN_MATCH_XP_3 + "";
        winningXps[3].text = LeaderBoardManager.getInstance().WIN_MATCH_XP_4 + "";
    }

    /// <summary>
    /// Screen.height / Screen.width is integer division, so only screens at least twice as tall as
    /// they are wide qualify: 2436x1125 gives 2 and shifts the layout, while 1920x1080 gives 1 and
    /// leaves it alone. The canvas scale animator is disabled on every screen.
    /// </summary>
    void shiftCardsOnLargeDevice()
    {
        canvasScaleAnimator.enabled = false;

        int factValue = Screen.height / Screen.width;
        if (factValue >= 2)
        {
            Vector3 tempPos;
            tempPos = spadeContainer.transform.position;
            spadeContainer.transform.position = new Vector3(-1.9f, tempPos.y, tempPos.z);
            Debug.LogError("Aspecr:" + spadeContainer.transform.position);
            tempPos = heartContainer.transform.position;
            heartContainer.transform.position = new Vector3(-0.6f, tempPos.y, tempPos.z);

            tempPos = clubesContainer.transform.position;
            clubesContainer.transform.position = new Vector3(0.69f, tempPos.y, tempPos.z);

            tempPos = diamondContainer.transform.position;
            diamondContainer.transform.position = new Vector3(2.0f, tempPos.y, tempPos.z);

            // The top opponent anchors move to x = -1.8 and 1.8 at y = 4.3, keeping their z.
            tempPos = topLeftLocation.position;
            tempPos.x = -1.8f;
            tempPos.y = 4.3f;
            topLeftLocation.position = tempPos;


            tempPos = topRightLocation.position;
            tempPos.x = 1.8f;
            tempPos.y = 4.3f;
            topRightLocation.position = tempPos;
        }
    }
    /// <summary>
    /// Calls Connect on PhotonNetwork
    /// </summary>
    public void Connect()
    {
        if (PhotonNetwork.connected)
        {
            this.logTextView.text += "\n connected ";
            Debug.LogError("Already connected Photon server");
            createRoom();
        }
        else
        {
            this.logTextView.text += "\n not connected ";
            Debug.LogError("Connecting Photon server");
            PhotonNetwork.ConnectUsingSettings(_gameVersion);
            
        }
    }

    public override void OnConnectedToPhoton()
    {
        Debug.LogError("OnConnectedToPhoton ");
    }

    public override void OnConnectedToMaster()
    {
        Debug.LogError("OnConnectedToMaster:" + PhotonNetwork.player.ID);
        // While leaveRoom is set, reaching the master server does not start a room join.
        if (!leaveRoom)
        {
            createRoom();
        }
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        Debug.LogError("OnMasterClientSwitched " + newMasterClient.ID);
        Debug.LogError("Players: " + PhotonNetwork.room.PlayerCount);
        this.logTextView.text += "\nOnMasterClientSwitched" + newMasterClient.ID;
        if (!IsGameStarted && PhotonNetwork.room.PlayerCount == 2)
        {
        }
        // isNewMaster is set only when the local client becomes master, and this callback never
        // clears it.
        if (newMasterClient.ID == PhotonNetwork.player.ID)
        {
            isNewMaster = true;
        }
    }

    /// <summary>
    /// Publishes the local player's name and picture as Photon properties, then joins according to
    /// the LevelManager game mode. Quick play joins any open room whose cap equals maxPlayers.
    /// Create-room makes or rejoins a hidden room named by a four-digit code. Join-room joins the
    /// room named in LevelManager. Other modes join nothing.
    /// </summary>
    private void createRoom()
    {
        LevelManager instance = LevelManager.getInstance();

        PhotonNetwork.player.NickName = PlayerPrefs.GetString("name");
        int avatar = PlayerPrefs.GetInt("avatar", 0);
        ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
        // The pic property carries the Facebook user id only when the player is logged in and the
        // avatar is -1; otherwise it is "Empty:" followed by the stored avatar index, for example
        // "Empty:3".
        properties.Add("pic", FB.IsLoggedIn && avatar == -1 ? AccessToken.CurrentAccessToken.UserId : "Empty:" + avatar);
        PhotonNetwork.player.SetCustomProperties(properties);
        if (instance.gameMode == LevelManager.GameMode.QUICK_PLAY)
        {
            Debug.LogError("Max Players:" + maxPlayers);
            PhotonNetwork.JoinRandomRoom(null, maxPlayers);
        }
        else if (instance.gameMode == LevelManager.GameMode.CREATE_ROOM)
        {
            // A roomId that is already set means this client made the room earlier, so it joins
            // the same room name again instead of creating a new one.
            if (roomId != PhotonManager.ROOM_ID_DOESNT_EXISTS)
            {
                Debug.LogError("Rejoining");
                RoomOptions options = new RoomOptions();
                options.IsVisible = false;
                options.IsOpen = true;
                PhotonNetwork.JoinRoom(roomId + string.Empty);
            }
            else
            {
                // Random.Range with int arguments excludes the upper bound, giving 1000 to 9999.
                // The value is also kept in the field, so a later pass through here rejoins the
                // same room.
                int roomId = this.roomId = UnityEngine.Random.Range(1000, 10000);
                logTextView.text += "Creatin Room " + roomId;
                RoomOptions options = new RoomOptions();
                options.IsVisible = false;
                options.IsOpen = true;
                // An empty room is kept for 120000 ms, two minutes, before the server removes it.
                options.EmptyRoomTtl = 120000;
                PhotonNetwork.JoinOrCreateRoom(roomId.ToString(), options, null);
            }
        }
        else if (instance.gameMode == LevelManager.GameMode.JOIN_ROOM)
        {
            RoomOptions options = new RoomOptions();
            options.IsVisible = false;
            options.IsOpen = true;
            PhotonNetwork.JoinRoom(instance.roomName);
        }
    }

    /// <summary>
    /// Needs content to hold [starting player id, opening card id] and gamePlayerInfos to contain
    /// that player. The opening card is cloned at the deck, parented to the discard container and
    /// moved from unoCards to unoDiscardPile, and the starter's highlighter is switched on. For
    /// example, content {5, 12} places card 12 and highlights player 5.
    /// </summary>
    private void beginGame()
    {
        AudioManager.getInstance().PlaySound(AudioManager.PLAY_PLACE_CARD);
        chatButton.SetActive(true);
        int playerId = content[0];
        int cardId = beginCard = content[1];
        currentUnoCard = unoCardsViews[cardId];
        // The clone is stored in deckToPlayerCard before the animation starts, and its Card value
        // is read from it afterwards.
        GameObject unoCard = deckToPlayerCard = UnityEngine.Object.Instantiate(currentUnoCard, deckPosition.transform.position, Quaternion.identity);
        unoCard.transform.SetParent(discardContainer.transform);
        gamePlayerInfos[playerId].highlighter.SetActive(true);
        unoCards.Remove(cardId);
        unoDiscardPile.Add(cardId);
        startAnimateCardFromDeckToDiscardPile(true);
        Card card = deckToPlayerCard.GetComponent<Card>();
        string message = null;
        if (card.cardValue == Card.UnoCardValue.DRAW_TWO)
        {

        }
        else if (card.cardValue == Card.UnoCardValue.SKIP)
        {

        }


        if (message != null)
        {

        }
    }

    /// <summary>
    /// The text is set before the move trigger fires, so the animated label shows the new message.
    /// </summary>
    void ShowUnoMessage(string message)
    {
        unoTextMessage.text = message;
        textAnimator.SetTrigger("move");
    }




}
