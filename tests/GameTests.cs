using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    private readonly StringWriter output = new StringWriter();
    private GameScene host;
    private readonly List<GameScene> players = new List<GameScene>();

    public GameTests()
    {
        Console.SetOut(output);
        Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "data");
    }

    private void Open()
    {
        host = new GameScene("host", true);
        GameScene.RunFrames();
    }

    private GameScene Join(string name = null)
    {
        GameScene player = new GameScene("player " + (players.Count + 1), false);
        players.Add(player);
        GameScene.RunFrames();
        if (name == null) return player;
        ((TMP_InputField)player.fields["nameInput"]).text = name;
        player.manager.SubmitName();
        GameScene.RunFrames();
        return player;
    }

    private static T Private<T>(GameScene peer, string field) =>
        (T)typeof(SpielManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(peer.manager);

    private static IEnumerable<T> Items<T>(GameScene peer, string holder)
    {
        Transform t = (Transform)peer.fields[holder];
        return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).GetComponent<T>());
    }

    [Fact]
    public void PlayersJoinAndEveryLobbyListsThem()
    {
        Open();
        Join("Anna");
        Join("Ben");
        foreach (GameScene peer in players.Prepend(host))
            Assert.Equal(new[] { "Anna", "Ben" }, Items<PlayerItemScript>(peer, "playerLobbyItemHolder").Select(p => p.nameText.text));
        Assert.Equal(new[] { 0, 1 }, players.Select(p => Private<int>(p, "playerID")));
    }
}
