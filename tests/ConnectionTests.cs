using UnityEngine;
using Xunit;

public class ConnectionTests : TableFixture
{
    [Fact]
    public void ALostConnectionShowsTheNoInternetPanelWhoseButtonsLeaveTheTable()
    {
        Start(mode: "quick");
        RunUntil(() => PhotonNetwork.room != null);
        server.Stop();
        Engine.RunFor(1f);
        Assert.True(table.noInternetPanel.activeSelf);

        Table.Run("press NoInternetOfflineClicked");
        Assert.Equal("offline", Engine.loadedScene);
        Table.Run("press NoInternetOkClicked");
        Assert.Equal("menu", Engine.loadedScene);
    }

    [Fact]
    public void AFriendRoomBeforeItsDealConnectsAgainInsteadOfGivingUp()
    {
        Start(mode: "create");
        RunUntil(() => PhotonNetwork.room != null);
        server.Stop();
        Engine.RunFor(1f);
        Assert.False(table.noInternetPanel.activeSelf);
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(table.logTextView.text, "not connected").Count);
    }
}
