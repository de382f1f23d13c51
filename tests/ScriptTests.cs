/*
 * Checks BoardSaver against the Quiz folder shipped with the tests. Also checks WavUtility on WAV
 * files built in memory, with a canonical 44-byte PCM header.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScriptTests
{
    private static readonly string quiz = Path.Combine(AppContext.BaseDirectory, "data", "Boards", "Quiz");

    [Fact]
    public void BoardSaverLoadsFinishedBoardWithMediaAndNothingFromEmptyFolder()
    {
        Board board = BoardSaver.LoadBoard(quiz);
        Assert.True(board.finished);
        Assert.Equal(new[] { "Allgemein", "Medien" }, board.categorieNames);
        // LoadQuestion reads from the folder stored by the LoadBoard call above, so the order of
        // these calls matters.
        Question media = BoardSaver.LoadQuestion("Q-1-0");
        string[] files = { "image", "audio", "answerImage", "answerAudio" };
        Assert.Equal(files.Select(f => (int)new FileInfo(Path.Combine(quiz, "Q-1-0." + f)).Length), media.mediaSize);
        Assert.Equal(media.mediaSize[1], media.audio.Length);
        Question plain = BoardSaver.LoadQuestion("Q-1-1");
        // A question without media files gets four zero sizes.
        Assert.Equal(new int[4], plain.mediaSize);
        Assert.Equal(new[] { "Maus", "Katze", "Pferd" }, plain.lineup);
        // An empty folder has no board.json, so LoadBoard returns null.
        Assert.Null(BoardSaver.LoadBoard(Directory.CreateTempSubdirectory().FullName));
    }

    /// <summary>
    /// Writes a RIFF/WAVE header with a 16-byte fmt chunk and format 1 (PCM). For 2 channels, rate
    /// 4 and 16 bits, the byte rate is 16 and the block align is 4.
    /// </summary>
    private static byte[] Wav(short channels, int rate, short bits, byte[] data)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        w.Write("RIFF".ToCharArray());
        w.Write(36 + data.Length);
        w.Write("WAVEfmt ".ToCharArray());
        w.Write(16);
        w.Write((short)1);
        w.Write(channels);
        w.Write(rate);
        w.Write(rate * channels * bits / 8);
        w.Write((short)(channels * bits / 8));
        w.Write(bits);
        w.Write("data".ToCharArray());
        w.Write(data.Length);
        w.Write(data);
        return stream.ToArray();
    }

    [Fact]
    public void WavUtilityReads16And8BitPcm()
    {
        // 16-bit samples map by dividing by 32768: 16384 gives 0.5, -32768 gives -1 and 8192 gives
        // 0.25. Four samples over 2 channels at 4 Hz last 0.5 s.
        byte[] pcm16 = new short[] { 16384, -32768, 0, 8192 }.SelectMany(BitConverter.GetBytes).ToArray();
        AudioClip stereo = WavUtility.ToAudioClip(Wav(2, 4, 16, pcm16));
        float[] samples = new float[4];
        stereo.GetData(samples, 0);
        Assert.Equal(new[] { 0.5f, -1f, 0f, 0.25f }, samples);
        Assert.Equal((2, 0.5f), (stereo.channels, stereo.length));

        // 8-bit samples are unsigned and centred on 128: (192-128)/128 gives 0.5, 0 gives -1 and
        // 128 gives 0. Three samples at 2 Hz last 1.5 s.
        AudioClip mono = WavUtility.ToAudioClip(Wav(1, 2, 8, new byte[] { 192, 0, 128 }));
        samples = new float[3];
        mono.GetData(samples, 0);
        Assert.Equal(new[] { 0.5f, -1f, 0f }, samples);
        Assert.Equal(1.5f, mono.length);
    }
}
