/*
 * Plays the game scene end to end, with one host GameScene and player GameScenes in the same
 * process. The helpers join players, submit names, pick a board and open questions, then call Run
 * so pending messages and frames complete before the test inspects peers. Tests read the peers' UI
 * through the scene's field lookup, read private SpielManager fields through reflection, and read
 * captured console text. Console.Out and Application.persistentDataPath are static, so the tests
 * run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs of the game scene, played as the example joins them: a host and two players.
public class GameTests
{
    /// <summary>
    /// Captures every console line, such as "LoadScene 0" or an audio source's "plays" and "stops"
    /// lines, so tests can search them.
    /// </summary>
    private readonly StringWriter output = new StringWriter();
    private GameScene host;
    private readonly List<GameScene> players = new List<GameScene>();
    /// <summary>
    /// Host first, then players in join order. Tests that run checks on every peer use this order.
    /// </summary>
    private IEnumerable<GameScene> Peers => players.Prepend(host);

    public GameTests()
    {
        // xUnit builds a new instance for each test, so each test starts with an empty capture and
        // the default board folder.
        Console.SetOut(output);
        // Holds the shipped Quiz board. Tests that need their own boards point this at a temp
        // folder before Open.
        Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "data");
    }

    /// <summary>
    /// Tests call this after each action before they assert, so effects have reached every peer.
    /// One test instead uses a single GameScene.Frame to catch the loading screen part way through.
    /// </summary>
    private static void Run() => GameScene.RunFrames();

    private void Open()
    {
        // The host must exist before any Join, since players connect to it.
        host = new GameScene("host", true);
        Run();
    }

    private GameScene Join(string name = null)
    {
        // The scene is named "player N" from the join count. The lobby name is separate and comes
        // only from Submit.
        GameScene player = new GameScene("player " + (players.Count + 1), false);
        players.Add(player);
        Run();
        // With no name, the player stays at the name input, like someone who joined but has not
        // typed a name yet.
        if (name != null) Submit(player, name);
        return player;
    }

    private static void Submit(GameScene player, string name)
    {
        ((TMP_InputField)player.fields["nameInput"]).text = name;
        player.manager.SubmitName();
        Run();
    }

    // host, Anna and Ben, the board chosen and started
    private void Started(string board = "Quiz")
    {
        // Both players submit their names before the board is chosen and StartGame runs.
        Open();
        Join("Anna");
        Join("Ben");
        host.Click("board", board);
        host.manager.StartGame();
        Run();
    }

    private void Question(int collum, int row)
    {
        // The tile click selects the question on the host. ShowQuestionPanel then shows it to the
        // players.
        host.Click("tile", collum.ToString(), row.ToString());
        host.manager.ShowQuestionPanel();
        Run();
    }

    /// <summary>
    /// Reads a non-public instance field by reflection. A renamed field makes GetField return null
    /// and GetValue throw.
    /// </summary>
    private static T Private<T>(GameScene peer, string field) =>
        (T)typeof(SpielManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(peer.manager);

    private static IEnumerable<T> Items<T>(GameScene peer, string holder)
    {
        // Children are read in sibling order. GetComponent gives null for a child without T, which
        // some tests filter out.
        Transform t = (Transform)peer.fields[holder];
        return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).GetComponent<T>());
    }

    private static string Text(GameScene peer, string field) => ((TMP_Text)peer.fields[field]).text;

    private static bool Active(GameScene peer, string field) => peer.Object(field).activeSelf;

    private static Color Colour(GameScene peer, string field) => (Color)peer.fields[field];

    /// <summary>
    /// The host's scoreboard uses a different holder, with editable punkteInput fields. Players see
    /// read-only punkte text.
    /// </summary>
    private static IEnumerable<PlayerItemScript> Scoreboard(GameScene peer) =>
        Items<PlayerItemScript>(peer, peer.manager.isServer ? "playerHostItemHolder" : "playerItemHolder");

    private static IEnumerable<string> Scores(GameScene peer) =>
        Scoreboard(peer).Select(p => peer.manager.isServer ? p.punkteInput.text : p.punkte.text);

    private static IEnumerable<Color> Lights(GameScene peer) => Scoreboard(peer).Select(p => p.background.color);

    private static Color Buzzer(GameScene player) => ((UnityEngine.UI.Image)player.fields["buzzer"]).color;

    /// <summary>
    /// Only a folder whose board.json has finished true may appear in the list.
    /// </summary>
    [Fact]
    public void LobbyListsOnlyFinishedBoards()
    {
        string boards = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = boards;
        // Fertig is finished, Entwurf is not, and Leer has no board.json at all, so LoadBoard
        // returns null for it.
        foreach (string name in new[] { "Fertig", "Entwurf", "Leer" }) Directory.CreateDirectory(boards + "/Boards/" + name);
        File.WriteAllText(boards + "/Boards/Fertig/board.json", "{\"boardName\": \"Fertig\", \"finished\": true}");
        File.WriteAllText(boards + "/Boards/Entwurf/board.json", "{\"boardName\": \"Entwurf\", \"finished\": false}");
        Open();
        Assert.True(Active(host, "hostLobbyUI"));
        Assert.Equal(new[] { "Fertig" }, Items<BoardItemScript>(host, "boardItemHolder").Select(b => b.nameText.text));
    }

    [Fact]
    public void PlayerGetsNameInputBeforeStartAndSceneZeroAfter()
    {
        Open();
        GameScene early = Join();
        Assert.True(Active(early, "nameInputFeld"));
        Assert.False(Active(early, "hostLobbyUI"));
        Assert.DoesNotContain("LoadScene", output.ToString());
        host.Click("board", "Quiz");
        host.manager.StartGame();
        Run();
        Join();
        Assert.Contains("LoadScene 0", output.ToString());
    }

    [Fact]
    public void PlayersJoinAndEveryLobbyListsThem()
    {
        Open();
        host.Click("board", "Quiz");
        Join("Anna");
        Join("Ben");
        GameScene waiting = Join();
        Join("Dora");
        Submit(waiting, "Carl");
        foreach (GameScene peer in Peers)
            Assert.Equal(new[] { "Anna", "Ben", "Dora", "Carl" }, Items<PlayerItemScript>(peer, "playerLobbyItemHolder").Select(p => p.nameText.text));
        // The third joiner submits last as Carl. So Anna gets ID 0, Ben 1, Dora 2 and Carl 3,
        // which in join order is 0, 1, 3, 2.
        Assert.Equal(new[] { 0, 1, 3, 2 }, players.Select(p => Private<int>(p, "playerID")));
        // The board is chosen before anyone joins, yet every later joiner still sees its name.
        Assert.All(players, p => Assert.Equal("Quiz", Text(p, "playerLobbyText")));
    }

    [Fact]
    public void BoardClickShowsItsNameToPlayers()
    {
        Open();
        Join("Anna");
        host.Click("board", "Quiz");
        Run();
        Assert.Equal("Quiz", Text(players[0], "playerLobbyText"));
    }

    [Fact]
    public void StartGameLoadsBoardOnEveryPeerOnlyOnceBoardIsChosen()
    {
        Open();
        Join("Anna");
        Join("Ben");
        host.manager.StartGame();
        Run();
        Assert.All(Peers, p => Assert.True(Active(p, "lobbyPanel")));
        host.Click("board", "Quiz");
        host.manager.StartGame();
        // After one frame every peer shows the loading screen. Only the full Run hides it again.
        GameScene.Frame();
        Assert.All(Peers, p => Assert.True(Active(p, "loadingScreen")));
        Run();
        Assert.All(Peers, p => Assert.False(Active(p, "loadingScreen")));
        Assert.True(Active(host, "hostPanel"));
        foreach (GameScene peer in Peers)
        {
            // The Quiz board has two categories with values 100 and 200. Children without
            // BoardButtonScript are skipped.
            Assert.Equal(new[] { "100", "200", "100", "200" },
                Items<BoardButtonScript>(peer, peer == host ? "hostBoardHolder" : "playerBoardHolder").Where(b => b != null).Select(b => b.wertTxt.text));
            Assert.Equal(new[] { "0", "0" }, Scores(peer));
        }
        // Questions are indexed by category then row. Players must receive the host's answerAudio
        // bytes unchanged.
        Question media = Private<List<List<Question>>>(host, "questions")[1][0];
        Assert.All(players, p => Assert.Equal(media.answerAudio, Private<List<List<Question>>>(p, "questions")[1][0].answerAudio));
    }

    [Fact]
    public void MediumOver500000BytesReachesPlayersWholeInPackets()
    {
        string boards = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = boards;
        Directory.CreateDirectory(boards + "/Boards/Gross");
        // A one-category, one-row board whose only question has a value and an image file.
        File.WriteAllText(boards + "/Boards/Gross/board.json", "{\"boardName\": \"Gross\", \"finished\": true, \"categorieNames\": [\"A\"], \"rows\": 1}");
        File.WriteAllText(boards + "/Boards/Gross/Q-0-0.json", "{\"wert\": 100}");
        byte[] image = new byte[1_200_000];
        // The fixed seed makes the bytes repeatable. Random content means a missing or misordered
        // packet would change the result.
        new Random(1).NextBytes(image);
        File.WriteAllBytes(boards + "/Boards/Gross/Q-0-0.image", image);
        Started("Gross");
        foreach (GameScene player in players)
        {
            Assert.Equal(image, Private<List<List<Question>>>(player, "questions")[0][0].image);
            // The count of 3 fits packets of at most 500,000 bytes: 500,000 + 500,000 + 200,000 =
            // 1,200,000.
            Assert.Equal(3, Private<int>(player, "packets"));
            Assert.False(Active(player, "loadingScreen"));
        }
    }

    [Fact]
    public void QuestionClickFillsHostPanelForTypeAndMedia()
    {
        Started();
        host.Click("tile", "1", "0");
        Run();
        Assert.True(Active(host, "hostQuestionPanel"));
        Assert.Equal(("Medien", "100", "Rot"), (Text(host, "hostCategorieTxt"), Text(host, "hostWertTxt"), Text(host, "hostAntwortTXT")));
        // The media question (1,0) has no question text, so the host's question text stays hidden.
        // Its image, sound and panel buttons are shown, but the lineup button is not.
        Assert.False(Active(host, "hostFrageTxt"));
        Assert.Equal(new Vector2(1000, 250), host.Object("hostQuestionImage").GetComponent<RectTransform>().sizeDelta);
        Assert.All(new[] { "showQuestionImageBtn", "playQuestionSoundBtns", "showAnswerImageBtn", "playAnswerSoundBtns", "showQuestionPanelBtn" },
            b => Assert.True(Active(host, b)));
        Assert.False(Active(host, "showNewLineupBtn"));

        // The lineup question (1,1) shows its text and lineup items and hides the media buttons
        // and image.
        host.Click("tile", "1", "1");
        Run();
        Assert.True(Active(host, "hostFrageTxt"));
        Assert.Equal("Ordnet nach Größe.", Text(host, "hostFrageTxt"));
        Assert.Equal(new[] { "Maus", "Katze", "Pferd" }, Items<TMP_Text>(host, "hostLineupHolder").Select(t => t.text));
        Assert.All(new[] { "showQuestionImageBtn", "playQuestionSoundBtns", "hostQuestionImage" }, b => Assert.False(Active(host, b)));
        Assert.True(Active(host, "showNewLineupBtn"));
    }

    [Fact]
    public void ShownQuestionGivesPlayersBuzzerOrAnswerField()
    {
        Started();
        Question(0, 0);
        Assert.All(Peers, p => Assert.All(Lights(p), c => Assert.Equal(Colour(p, "buzzerActive"), c)));
        foreach (GameScene player in players)
        {
            Assert.True(Active(player, "questionPanel"));
            Assert.Equal(("Allgemein", "100"), (Text(player, "categorieTxt"), Text(player, "wertTxt")));
            Assert.Equal((true, false), (Active(player, "buzzer"), Active(player, "inputField")));
            Assert.Equal(Colour(player, "buzzerActive"), Buzzer(player));
        }
        Question(0, 1);
        Assert.All(players, p => Assert.Equal((false, true), (Active(p, "buzzer"), Active(p, "inputField"))));
    }

    [Fact]
    public void HostRevealsAndHidesPartsOnPlayersScreens()
    {
        Started();
        Question(1, 1);
        host.manager.ShowQuestionTxt();
        for (int i = 0; i < 4; i++) host.manager.ShowNextLineUp();
        host.manager.ShowAnswerTxt();
        Run();
        foreach (GameScene player in players)
        {
            Assert.Equal((true, "Ordnet nach Größe."), (Active(player, "frageTxt"), Text(player, "frageTxt")));
            Assert.Equal(new[] { "Maus", "Katze", "Pferd" }, Items<TMP_Text>(player, "lineupHolder").Select(t => t.text));
            Assert.Equal((true, "Maus, Katze, Pferd"), (Active(player, "antwortObj"), Text(player, "antwortTXT")));
        }
        // The host's lineup entries turn black once they have been revealed.
        Assert.All(Items<TMP_Text>(host, "hostLineupHolder"), t => Assert.Equal(Color.black, t.color));
        host.manager.HideQuestionTxt();
        Run();
        Assert.All(players, p => Assert.False(Active(p, "frageTxt")));

        // On media question (1,0), the question image is 8 pixels wide and the answer image is 2
        // pixels wide. The answer image replaces it on host and players at 500x500.
        Question(1, 0);
        host.manager.ShowQuestionImage();
        Run();
        Assert.All(players, p => Assert.Equal(8, ((UnityEngine.UI.RawImage)p.fields["questionImage"]).texture.width));
        host.manager.ShowAnswerImage();
        Run();
        foreach (GameScene peer in Peers)
        {
            var image = (UnityEngine.UI.RawImage)peer.fields[peer == host ? "hostQuestionImage" : "questionImage"];
            Assert.Equal((true, 2, new Vector2(500, 500)), (image.gameObject.activeSelf, image.texture.width, image.GetComponent<RectTransform>().sizeDelta));
        }
        host.manager.HideImage();
        Run();
        Assert.All(players, p => Assert.False(Active(p, "questionImage")));
    }

    [Fact]
    public void SoundsPlayOnEveryPeerAndStop()
    {
        Started();
        Question(1, 0);
        host.manager.PlayQuestionSound(0);
        Run();
        // StopAudio and the custom answer sound are delivered together in the next Run.
        host.manager.StopAudio();
        ((TMP_InputField)host.fields["customAnswerAudio"]).text = "1";
        host.manager.PlayCutomAnswerSound();
        Run();
        string[] lines = output.ToString().Split('\n');
        foreach (GameScene peer in Peers)
        {
            string source = peer.Object("audioSource").transform.parent.gameObject.name + "'s audioSource";
            Assert.Equal(new[] { " plays wav (2 s)", " stops", " plays wav (1.5 s)", " stops" },
                lines.Where(l => l.StartsWith(source)).Select(l => l.Substring(source.Length)));
        }
    }

    [Fact]
    public void FirstBuzzWinsAndSecondChangesNothing()
    {
        Started();
        Question(1, 0);
        host.manager.ShowQuestionImage();
        Run();
        players[1].manager.Buzzer();
        players[0].manager.Buzzer();
        Run();
        Assert.True(Active(host, "decideCorrectness"));
        // buzzered holds the index of the winner, here 1. The scoreboards light that player as
        // pressed and the other as deactivated.
        Assert.Equal(1, Private<int>(host, "buzzered"));
        Assert.All(Peers, p => Assert.Equal(new[] { Colour(p, "buzzerDeactive"), Colour(p, "buzzerPressed") }, Lights(p)));
        Assert.Equal((Colour(host, "buzzerDeactive"), Colour(host, "buzzerPressed")), (Buzzer(players[0]), Buzzer(players[1])));
        // A winning buzz hides the question image on the players' screens.
        Assert.All(players, p => Assert.False(Active(p, "questionImage")));
    }

    [Fact]
    public void HostJudgesIncorrectKeinAbzugAndCorrect()
    {
        Started();
        Question(0, 0);
        players[0].manager.Buzzer();
        Run();
        host.manager.Incorrect();
        Run();
        Assert.All(Peers, p => Assert.Equal(new[] { "-50", "0" }, Scores(p)));
        Assert.All(Peers, p => Assert.Equal(new[] { Colour(p, "buzzerDeactive"), Colour(p, "buzzerActive") }, Lights(p)));
        players[0].manager.Buzzer();
        Run();
        Assert.False(Active(host, "decideCorrectness"));

        players[1].manager.Buzzer();
        Run();
        // After KeinAbzug, Ben's score stays 0 and he may buzz again. Correct then adds the full
        // 100 and reveals the answer.
        host.manager.KeinAbzug();
        players[1].manager.Buzzer();
        Run();
        Assert.True(Active(host, "decideCorrectness"));
        host.manager.Correct();
        Run();
        Assert.All(Peers, p => Assert.Equal(new[] { "-50", "100" }, Scores(p)));
        Assert.All(players, p => Assert.Equal((true, "Paris"), (Active(p, "antwortObj"), Text(p, "antwortTXT"))));
    }

    [Fact]
    public void LockedPlayerCannotBuzzUntilUnlocked()
    {
        Started();
        Question(0, 0);
        host.Click("lock", "1");
        players[1].manager.Buzzer();
        Run();
        Assert.False(Active(host, "decideCorrectness"));
        Assert.All(Peers, p => Assert.Equal(Colour(p, "buzzerDeactive"), Lights(p).Last()));
        Assert.Equal(Colour(host, "buzzerDeactive"), Buzzer(players[1]));
        host.Click("lock", "1");
        Run();
        Assert.Equal(Colour(host, "buzzerActive"), Lights(host).Last());
        players[1].manager.Buzzer();
        Run();
        Assert.True(Active(host, "decideCorrectness"));
    }

    [Fact]
    public void EndedQuestionStopsBuzzersAndClosedTileTurnsInactive()
    {
        Started();
        Question(0, 1);
        host.manager.EndQuestion();
        Run();
        Assert.Equal((false, true), (Active(host, "endQuestionBtn"), Active(host, "closeQuestionBtn")));
        Assert.All(Scoreboard(host), p => Assert.True(p.givePointsBtn.activeSelf));
        Assert.All(Peers, p => Assert.All(Lights(p), c => Assert.Equal(Colour(p, "buzzerDeactive"), c)));
        // CloseQuestion returns every peer to the board, where tile (0,1) now has the inactive
        // colour.
        host.manager.CloseQuestion();
        Run();
        Assert.True(Active(host, "hostBoardPanel"));
        Assert.All(players, p => Assert.Equal((true, false), (Active(p, "boardPanel"), Active(p, "questionPanel"))));
        foreach (GameScene peer in Peers)
        {
            BoardButtonScript tile = Items<BoardButtonScript>(peer, peer == host ? "hostBoardHolder" : "playerBoardHolder")
                .Single(b => b != null && b.collum == 0 && b.row == 1);
            Assert.Equal(Colour(peer, "questionInactiveColor"), tile.background.color);
        }
    }

    [Fact]
    public void PointsGivenOrTypedShowOnEveryScoreboard()
    {
        Started();
        Question(0, 1);
        host.Click("give", "0");
        host.Click("score", "1", "500");
        Run();
        Assert.All(Peers, p => Assert.Equal(new[] { "200", "500" }, Scores(p)));
    }
}
