/*
 * Loads a saved quiz board from a folder. LoadBoard parses board.json and stores the folder in the
 * static boardDirectory. Each later LoadQuestion call reads "<name>.json" from that stored folder
 * and attaches up to four optional media files as raw bytes. LoadQuestion therefore only works
 * after a successful LoadBoard.
 */
using System.IO;
using UnityEngine;

public static class BoardSaver
{
    /// <summary>
    /// The position in this array is the media index: it selects the mediaSize slot and which of
    /// image, audio, answerImage or answerAudio receives the bytes.
    /// </summary>
    private static readonly string[] mediaNames = { "image", "audio", "answerImage", "answerAudio" };

    private static string boardDirectory;

    //board.json im Ordner, sonst null
    public static Board LoadBoard(string directory)
    {
        string path = directory + "/board.json";
        if (!File.Exists(path)) return null;
        // The folder is stored only once board.json is found, so a failed load keeps the
        // previously loaded folder for LoadQuestion.
        boardDirectory = directory;
        return JsonUtility.FromJson<Board>(File.ReadAllText(path));
    }

    //"Q-col-row" des zuletzt geladenen Boards, mit den Medien aus "Q-col-row.image" usw.
    public static Question LoadQuestion(string name)
    {
        Question question = JsonUtility.FromJson<Question>(File.ReadAllText(boardDirectory + "/" + name + ".json"));
        byte[][] media = new byte[mediaNames.Length][];
        // A missing media file leaves its size at 0 and its byte array null. For example, a
        // question with no media gets mediaSize {0,0,0,0}.
        question.mediaSize = new int[mediaNames.Length];
        for (int i = 0; i < mediaNames.Length; i++)
        {
            string path = boardDirectory + "/" + name + "." + mediaNames[i];
            if (File.Exists(path))
            {
                media[i] = File.ReadAllBytes(path);
                question.mediaSize[i] = media[i].Length;
            }
        }
        question.image = media[0];
        question.audio = media[1];
        question.answerImage = media[2];
        question.answerAudio = media[3];
        return question;
    }
}
