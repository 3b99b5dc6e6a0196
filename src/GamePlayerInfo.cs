using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One seat of the table as laid out in the inspector.
/// </summary>
[Serializable]
public class GamePlayerView
{
    public GameObject view;
    public Transform playerCardLocation;
    public Vector3 playerLocation;
    public Image loader;
    public Image pic;
    public Text name;
    public Animator profileAnim;
    public Animator anim;
    public GameObject container;
    public GameObject highlighter;
    public GameObject disconnectUI;
    public GameObject chatMessageUI;
    public GameObject medalUI;
}

/// <summary>
/// A seated player's name and the seat's views, keyed by player id in the table.
/// </summary>
public class GamePlayerInfo
{
    public string playerName;
    public Image playerLoader;
    public Image playerPic;
    public Vector3 playerLocation;
    public Transform playerCardLocation;
    public GameObject disconnectUI;
    public GameObject chatMessageUI;
    public GameObject medalUI;
    public GameObject unoCardContainer;
    public GameObject highlighter;
    public GameObject view;
    public Animator skipAnim;
    public int rank;

    public GamePlayerInfo(string playerName, Image playerLoader, Image playerPic, GameObject chatMessageUI, GameObject medalUI)
    {
        this.playerName = playerName;
        this.playerLoader = playerLoader;
        this.playerPic = playerPic;
        this.chatMessageUI = chatMessageUI;
        this.medalUI = medalUI;
    }

    public GamePlayerInfo(string playerName, Image playerLoader, Image playerPic, Vector3 playerLocation, Transform playerCardLocation, GameObject disconnectUI, GameObject chatMessageUI, GameObject medalUI)
        : this(playerName, playerLoader, playerPic, chatMessageUI, medalUI)
    {
        this.playerLocation = playerLocation;
        this.playerCardLocation = playerCardLocation;
        this.disconnectUI = disconnectUI;
    }

    public GamePlayerInfo(string playerName, Image playerLoader, Image playerPic, Vector3 playerLocation, GameObject chatMessageUI, GameObject medalUI, GameObject unoCardContainer, GameObject highlighter, GameObject view, Animator skipAnim)
        : this(playerName, playerLoader, playerPic, chatMessageUI, medalUI)
    {
        this.playerLocation = playerLocation;
        this.unoCardContainer = unoCardContainer;
        this.highlighter = highlighter;
        this.view = view;
        this.skipAnim = skipAnim;
    }

    public GamePlayerInfo(string playerName, Image playerLoader, Image playerPic, Vector3 playerLocation, Transform playerCardLocation, GameObject disconnectUI, GameObject chatMessageUI, GameObject medalUI, GameObject unoCardContainer, GameObject highlighter, GameObject view, Animator skipAnim)
        : this(playerName, playerLoader, playerPic, playerLocation, chatMessageUI, medalUI, unoCardContainer, highlighter, view, skipAnim)
    {
        this.playerCardLocation = playerCardLocation;
        this.disconnectUI = disconnectUI;
    }
}

[Serializable]
public class PlayerRank
{
    public Text playerName;
    public Image playerPhoto;
}

public class CardInfo
{
    public GameObject card;
    public int playerId;

    public CardInfo(GameObject card, int playerId)
    {
        this.card = card;
        this.playerId = playerId;
    }
}

/// <summary>
/// Where a card of the hand is headed while it animates.
/// </summary>
public class UnoCardTransform
{
    public Vector3 position;
    public Quaternion rotation;
}

/// <summary>
/// Suit flags in the order spade, diamond, heart, club, and how many are set.
/// </summary>
public class FinalMemory
{
    public int[] memory;
    public int count;
}

/// <summary>
/// Highlight values that are not a card value: after a time-out only the colour is matched.
/// </summary>
public enum HighlightAction
{
    SKIP_FIRST_CARD = 15
}
