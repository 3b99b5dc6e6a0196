/*
 * Stops the relay server during or before a game and checks how the table reacts: the no-internet
 * panel and its two leaving buttons, or, for a friend room not yet dealt, connecting again once a
 * server is back on the same port.
 */
using UnityEngine;
using Xunit;

public class ConnectionTests : TableFixture
{
    [Fact]
    public void ALostConnectionShowsTheNoInternetPanelWhoseButtonsLeaveTheTable()
    {
        Start(mode: "quick");
        RunUntil(() => PhotonNetwork.room != null);
        // The room is joined first so the loss comes mid-session; the following one-second run
        // lets the table notice it.
        server.Stop();
        Engine.RunFor(1f);
        Assert.True(table.noInternetPanel.activeSelf);

        Table.Run("press NoInternetOfflineClicked");
        Assert.Equal("offline", Engine.loadedScene);
        Table.Run("press NoInternetOkClicked");
        Assert.Equal("menu", Engine.loadedScene);
    }

    [Fact]
    public void ATableStartedWithNoServerShowsTheNoInternetPanel()
    {
        server.Stop();
        Start(mode: "quick");
        Engine.RunFor(1f);
        Assert.True(table.noInternetPanel.activeSelf);
    }

    [Fact]
    public void AFriendRoomBeforeItsDealConnectsAgainUntilTheServerIsBack()
    {
        Start(mode: "create");
        RunUntil(() => PhotonNetwork.room != null);
        int port = server.Port;
        server.Stop();
        Engine.RunFor(1f);
        Assert.False(PhotonNetwork.connected);
        // The new server takes the old port so the table's reconnect attempts can reach it within
        // the 5-second limit.
        RelayServer restarted = new RelayServer(port);
        RunUntil(() => table.roomJoinFailedPanel.activeSelf, 5f);
        Assert.True(PhotonNetwork.connected);
        Assert.False(table.noInternetPanel.activeSelf);
        restarted.Stop();
    }
}
