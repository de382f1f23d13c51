/*
 * Reads WAV bytes into an AudioClip. It walks the RIFF chunks, takes channels, rate and sample
 * size from "fmt ", and turns the "data" samples into floats from -1 to 1. It gives null when no
 * data chunk comes.
 */
using System;
using System.Text;
using UnityEngine;

public static class WavUtility
{
    //liest RIFF/WAVE mit 8- oder 16-bit PCM
    public static AudioClip ToAudioClip(byte[] fileBytes)
    {
        int channels = 1;
        int sampleRate = 0;
        int bitsPerSample = 16;
        // Skips the 12-byte RIFF header.
        int position = 12;
        while (position + 8 <= fileBytes.Length)
        {
            string chunk = Encoding.ASCII.GetString(fileBytes, position, 4);
            int size = BitConverter.ToInt32(fileBytes, position + 4);
            position += 8;
            if (chunk == "fmt ")
            {
                channels = BitConverter.ToInt16(fileBytes, position + 2);
                sampleRate = BitConverter.ToInt32(fileBytes, position + 4);
                bitsPerSample = BitConverter.ToInt16(fileBytes, position + 14);
            }
            else if (chunk == "data")
            {
                // Holds the samples of all channels interleaved, e.g. 4000 bytes of 16-bit data
                // give 2000 floats.
                float[] samples = new float[size / (bitsPerSample / 8)];
                for (int i = 0; i < samples.Length; i++)
                {
                    if (bitsPerSample == 8)
                        samples[i] = (fileBytes[position + i] - 128) / 128f;
                    else
                        samples[i] = BitConverter.ToInt16(fileBytes, position + i * 2) / 32768f;
                }
                // Length is per channel, e.g. 2000 stereo floats make 1000 samples.
                AudioClip clip = AudioClip.Create("wav", samples.Length / channels, channels, sampleRate, false);
                clip.SetData(samples, 0);
                return clip;
            }
            // Chunks are padded to an even length, so a 7-byte chunk moves the position on by 8.
            position += size + size % 2;
        }
        return null;
    }
}
