// Part of the audio stand-ins in this folder (iSpeech, SMPlayAndRecordX, MMStreaming): reads and
// writes the RIFF WAV files that they speak, record and play.
using System;
using System.IO;
using System.Text;

namespace Stubs
{
    internal class WavFile
    {
        public short Channels = 1;
        public int SamplesPerSecond = 22050;
        public short BitsPerSample = 16;
        public byte[] Data = new byte[0];

        public short BlockAlign { get { return (short)(Channels * BitsPerSample / 8); } }

        public int BytesPerSecond { get { return SamplesPerSecond * BlockAlign; } }

        public int LengthMS { get { return (int)(Data.Length * 1000L / BytesPerSecond); } }

        public static WavFile Parse(byte[] bytes)
        {
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                throw new InvalidDataException("Not a WAV file.");
            }
            WavFile wav = new WavFile();
            int at = 12;
            while (at + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, at, 4);
                int size = Math.Min(BitConverter.ToInt32(bytes, at + 4), bytes.Length - at - 8);
                if (id == "fmt ")
                {
                    wav.Channels = BitConverter.ToInt16(bytes, at + 10);
                    wav.SamplesPerSecond = BitConverter.ToInt32(bytes, at + 12);
                    wav.BitsPerSample = BitConverter.ToInt16(bytes, at + 22);
                }
                else if (id == "data")
                {
                    wav.Data = new byte[size];
                    Array.Copy(bytes, at + 8, wav.Data, 0, size);
                }
                at += 8 + size + (size & 1);
            }
            return wav;
        }

        public byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + Data.Length); w.Write(Encoding.ASCII.GetBytes("WAVE"));
            w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write(Channels);
            w.Write(SamplesPerSecond); w.Write(BytesPerSecond); w.Write(BlockAlign); w.Write(BitsPerSample);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(Data.Length); w.Write(Data);
            w.Flush();
            return ms.ToArray();
        }

        // Silence of the given length in this file's format.
        public byte[] Silence(long ms)
        {
            byte[] silence = new byte[BytesPerSecond * ms / 1000 / BlockAlign * BlockAlign];
            if (BitsPerSample == 8) { for (int i = 0; i < silence.Length; i++) { silence[i] = 128; } }
            return silence;
        }
    }
}
