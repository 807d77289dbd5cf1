// Replacement for the WavUtility script: reads a RIFF/WAVE PCM file into an AudioClip with its samples.
using System;
using System.Text;
using UnityEngine;

public static class WavUtility
{
    public static AudioClip ToAudioClip(byte[] fileBytes, int offsetSamples = 0, string type = "wav")
    {
        if (Encoding.ASCII.GetString(fileBytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(fileBytes, 8, 4) != "WAVE")
        {
            throw new FormatException("not a RIFF/WAVE file");
        }

        int channels = 0, frequency = 0, bits = 0;
        for (int pos = 12; pos + 8 <= fileBytes.Length;)
        {
            string id = Encoding.ASCII.GetString(fileBytes, pos, 4);
            int size = BitConverter.ToInt32(fileBytes, pos + 4);
            pos += 8;
            if (id == "fmt ")
            {
                channels = BitConverter.ToInt16(fileBytes, pos + 2);
                frequency = BitConverter.ToInt32(fileBytes, pos + 4);
                bits = BitConverter.ToInt16(fileBytes, pos + 14);
            }
            else if (id == "data")
            {
                int bytesPerSample = bits / 8;
                size = Math.Min(size, fileBytes.Length - pos);
                float[] data = new float[size / bytesPerSample];
                for (int i = 0; i < data.Length; i++)
                {
                    int at = pos + i * bytesPerSample;
                    data[i] = bits switch
                    {
                        8 => (fileBytes[at] - 128) / 128f,
                        16 => BitConverter.ToInt16(fileBytes, at) / 32768f,
                        24 => ((fileBytes[at] | fileBytes[at + 1] << 8 | (sbyte)fileBytes[at + 2] << 16)) / 8388608f,
                        32 => BitConverter.ToInt32(fileBytes, at) / 2147483648f,
                        _ => throw new FormatException($"{bits}-bit samples are not supported"),
                    };
                }
                AudioClip clip = AudioClip.Create(type, data.Length / channels, channels, frequency, false);
                clip.SetData(data, offsetSamples);
                return clip;
            }
            pos += size + size % 2;
        }
        throw new FormatException("no data chunk");
    }
}
