// Stand-in for PUN's PunTurnManager: a turn counter with a time limit on this client's clock, and
// moves sent as events 1 (move) and 2 (final move) to the whole room.
using System;
using UnityEngine;

public interface IPunTurnManagerCallbacks
{
    void OnTurnBegins(int turn);
    void OnTurnCompleted(int turn);
    void OnPlayerMove(PhotonPlayer player, int turn, object move);
    void OnPlayerFinished(PhotonPlayer player, int turn, object move);
    void OnTurnTimeEnds(int turn);
}

public class PunTurnManager : Photon.PunBehaviour
{
    public const byte EvMove = 1;
    public const byte EvFinalMove = 2;

    public int Turn;
    public float TurnDuration = 20f;
    public IPunTurnManagerCallbacks TurnManagerListener;
    float turnStart;
    bool overCalled = true;
    int finishedPlayers;

    public float RemainingSecondsInTurn => Math.Max(0f, TurnDuration - (Time.time - turnStart));
    public bool IsOver => RemainingSecondsInTurn <= 0f;

    void OnEnable() => PhotonNetwork.OnEventCall += OnEvent;

    void OnDisable() => PhotonNetwork.OnEventCall -= OnEvent;

    public void BeginTurn()
    {
        // Here the turn number and its start time change only on this client, and OnTurnBegins is
        // called at once; PUN's BeginTurn writes the turn to the room properties, so every
        // client's turn advances.
        Turn++;
        turnStart = Time.time;
        overCalled = false;
        finishedPlayers = 0;
        TurnManagerListener.OnTurnBegins(Turn);
    }

    void Update()
    {
        if (Turn > 0 && IsOver && !overCalled)
        {
            overCalled = true;
            TurnManagerListener.OnTurnTimeEnds(Turn);
        }
    }

    public void SendMove(object move, bool finished)
    {
        RaiseEventOptions options = new RaiseEventOptions { Receivers = ReceiverGroup.All };
        PhotonNetwork.RaiseEvent(finished ? EvFinalMove : EvMove, new object[] { Turn, move }, true, options);
    }

    void OnEvent(byte eventCode, object content, int senderId)
    {
        if (eventCode != EvMove && eventCode != EvFinalMove) return;
        object[] data = (object[])content;
        PhotonPlayer sender = PhotonPlayer.Find(senderId);
        if (eventCode == EvMove)
        {
            TurnManagerListener.OnPlayerMove(sender, (int)data[0], data[1]);
            return;
        }
        TurnManagerListener.OnPlayerFinished(sender, (int)data[0], data[1]);
        if (++finishedPlayers == PhotonNetwork.room.PlayerCount) TurnManagerListener.OnTurnCompleted((int)data[0]);
    }
}
