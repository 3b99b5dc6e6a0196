using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One table in this process as the start builds it, against its own Photon server stand-in, with
/// its own player prefs.
/// </summary>
public abstract class TableFixture : IDisposable
{
    protected readonly RelayServer server = new RelayServer(0);
    protected PhotonManager table;

    protected PhotonManager Start(string mode = "quick", int seed = 3, int bet = 100, string room = null)
    {
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "localhost:" + server.Port);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "uno-prefs-" + Guid.NewGuid() + ".json"));
        PlayerPrefs.Reload();
        Debug.unityLogger.logEnabled = false;
        UnityEngine.Random.InitState(seed);
        table = Table.Build(mode, room, bet, "You");
        Engine.Step();
        return table;
    }

    protected T Private<T>(string name) =>
        (T)typeof(PhotonManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(table);

    protected int Me => PhotonNetwork.player.ID;

    /// <summary>Runs the engine until the condition holds, at most the given simulated seconds.</summary>
    protected void RunUntil(Func<bool> condition, float seconds = 600f)
    {
        for (float end = Time.time + seconds; !condition(); Engine.Step())
            Assert.True(Time.time < end, "timed out at " + Time.time + "\n" + Table.Show());
    }

    protected void RunUntilMyTurn() => RunUntil(() => table.playableUnoCards.Count > 0 && Private<bool>("isUnoPlayerTurn"));

    public void Dispose()
    {
        server.Stop();
        Engine.Step();
        Engine.Step();
        Engine.Reset();
        File.Delete(Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS"));
    }
}
