// Stand-in for the SMPlayAndRecordX play-and-record control, a sound device that these machines
// lack. Playing runs a clock over the length read from the file's own header (a WAV's byte rate,
// an MP3 frame's bit rate); recording writes a WAV of silence for the time recorded, since there
// is no microphone.
using System;
using System.Diagnostics;
using System.IO;

namespace SMPlayAndRecordX
{
    public class SMAudioPlayAndRecordX
    {
        public string WavFilename = "";
        public string RecFilename = "";
        public int RecBits = 16;
        public int RecChannels = 2;
        public int RecFrequency = 44100;
        public int WavLengthMS;

        private readonly Stopwatch played = new Stopwatch();
        private readonly Stopwatch recorded = new Stopwatch();
        private int startMS;

        public int WavPlayedMS
        {
            get { return (int)Math.Min(startMS + played.ElapsedMilliseconds, WavLengthMS); }
        }

        public void WaveOpen()
        {
            byte[] bytes = File.ReadAllBytes(WavFilename);
            WavLengthMS = WavFilename.ToLowerInvariant().EndsWith(".mp3") ? Mp3LengthMS(bytes) : Stubs.WavFile.Parse(bytes).LengthMS;
            WaveGotoPosition(0);
        }

        public void WavePlay() { played.Start(); }

        public void WavePause() { played.Stop(); }

        public void WaveGotoPosition(int ms)
        {
            startMS = ms;
            played.Reset();
        }

        public void WaveStop() { played.Stop(); }

        public void WaveClose() { WaveGotoPosition(0); }

        public void RecordStart() { recorded.Start(); }

        public void RecordPause() { recorded.Stop(); }

        public void RecordStop()
        {
            recorded.Stop();
            Stubs.WavFile wav = new Stubs.WavFile();
            wav.Channels = (short)RecChannels;
            wav.SamplesPerSecond = RecFrequency;
            wav.BitsPerSample = (short)RecBits;
            wav.Data = wav.Silence(recorded.ElapsedMilliseconds);
            File.WriteAllBytes(RecFilename, wav.ToBytes());
            recorded.Reset();
        }

        private static readonly int[] Mpeg1Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] Mpeg2Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        // The length from the first frame's bit rate, after any ID3v2 tag.
        private static int Mp3LengthMS(byte[] b)
        {
            int at = 0;
            if (b.Length > 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3')
            {
                at = 10 + ((b[6] & 0x7F) << 21 | (b[7] & 0x7F) << 14 | (b[8] & 0x7F) << 7 | (b[9] & 0x7F));
            }
            for (; at + 2 < b.Length; at++)
            {
                int index = b[at + 2] >> 4;
                if (b[at] == 0xFF && (b[at + 1] & 0xE0) == 0xE0 && index > 0 && index < 15)
                {
                    int kbps = ((b[at + 1] >> 3) & 3) == 3 ? Mpeg1Kbps[index] : Mpeg2Kbps[index];
                    return (int)((b.Length - at) * 8L / kbps);
                }
            }
            throw new InvalidDataException("No MP3 frame found.");
        }
    }
}
