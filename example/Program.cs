// Plays Unity's part for the host and its players: loads the host's game scene, then reads one
// action a line from standard input, hands it to that peer and runs frames until all is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

const string usage = @"usage, one action a line:
  join                                a new player opens the game scene
  <peer> <Method> [args]              a button calling SpielManager.<Method>, e.g. host StartGame, 1 Buzzer
  <peer> type <field> <text>          text typed into an input field, e.g. 1 type nameInput Anna
  <peer> click board <name> | tile <collum> <row> | header <collum>
  <peer> click give <i> | lock <i> | score <i> <punkte>
  <peer> show                         what that peer's screen shows
<peer> is host or a player's number.";

// Saved data goes under the folder given as the first argument, or under a data folder beside the
// program.
Application.persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");
// The host comes first because its StartHost resets the connection list.
List<GameScene> peers = new List<GameScene> { new GameScene("host", true) };
GameScene.RunFrames();
string line;
while ((line = Console.ReadLine()) != null)
{
    // An empty line leaves no words, so words[0] throws and the usage text is printed.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        if (words[0] == "join")
        {
            // A player's number is its index in peers, so the first to join is player 1.
            peers.Add(new GameScene("player " + peers.Count, false));
        }
        else
        {
            GameScene peer = peers[words[0] == "host" ? 0 : int.Parse(words[0])];
            if (words[1] == "show") peer.Show();
            else if (words[1] == "type") ((TMP_InputField)peer.fields[words[2]]).text = string.Join(" ", words.Skip(3));
            else if (words[1] == "click") peer.Click(words.Skip(2).ToArray());
            else
            {
                // The remaining words become the arguments, each converted to its parameter type
                // with invariant culture. An unknown method or too few words also ends in the
                // usage text.
                MethodInfo method = typeof(SpielManager).GetMethod(words[1]);
                method.Invoke(peer.manager, method.GetParameters()
                    .Select((p, i) => Convert.ChangeType(words[i + 2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
            }
        }
        GameScene.RunFrames();
    }
    catch (TargetInvocationException e)
    {
        // Exceptions thrown inside the invoked SpielManager method arrive wrapped, and only their
        // message is shown.
        Console.WriteLine("error: " + e.InnerException.Message);
    }
    catch (Exception)
    {
        Console.WriteLine(usage);
    }
}
