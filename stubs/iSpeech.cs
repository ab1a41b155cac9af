// Stand-in for the iSpeech text-to-speech service (iSpeechSynthesis, TTSResult). There is no network
// here, so the text is spoken on this machine by Debian's espeak-ng; the padding options add silence,
// and the mp3 format goes through Debian's lame. Any key is taken: keys are the service's business.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace iSpeech
{
    public class iSpeechSynthesis
    {
        private string voice = "usenglishfemale";
        private readonly Dictionary<string, string> options = new Dictionary<string, string>();

        /// <summary>
        /// Both arguments are ignored here, whereas the iSpeech client sends the key with its
        /// requests to the service.
        /// </summary>
        public static iSpeechSynthesis getInstance(string apiKey, bool production)
        {
            return new iSpeechSynthesis();
        }

        public void clearOptionalCommands() { options.Clear(); }

        public void setVoice(string name) { voice = name; }

        public void setOptionalCommands(string name, string value) { options[name] = value; }

        public TTSResult speak(string text)
        {
            string lower = voice.ToLowerInvariant();
            string espeakVoice = (lower.StartsWith("uk") || lower.Contains("british") ? "en-gb" : "en-us")
                + (lower.Contains("female") ? "+f3" : "+m3");
            int speed = 0;
            int.TryParse(Option("speed"), out speed);
            string wav = Path.GetTempFileName();
            Run("espeak-ng", "-v " + espeakVoice + " -s " + (175 + 10 * speed) + " -w \"" + wav + "\" --stdin", text);
            byte[] sound = File.ReadAllBytes(wav);
            File.Delete(wav);
            sound = Pad(sound, Milliseconds("startpadding"), Milliseconds("endpadding"));
            if (Option("format") == "mp3")
            {
                string mp3 = wav + ".mp3";
                File.WriteAllBytes(wav, sound);
                Run("lame", "--quiet \"" + wav + "\" \"" + mp3 + "\"", null);
                sound = File.ReadAllBytes(mp3);
                File.Delete(wav);
                File.Delete(mp3);
            }
            return new TTSResult(sound);
        }

        private string Option(string name)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : "";
        }

        private int Milliseconds(string name)
        {
            decimal ms;
            return decimal.TryParse(Option(name), out ms) ? (int)Math.Min(Math.Max(ms, 0), 5000) : 0;
        }

        private static void Run(string program, string arguments, string input)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = input != null;
            using (Process p = Process.Start(info))
            {
                if (input != null) { p.StandardInput.Write(input); p.StandardInput.Close(); }
                p.WaitForExit();
                if (p.ExitCode != 0) { throw new Exception(program + " failed with exit code " + p.ExitCode); }
            }
        }

        // Puts silence before and after the spoken sound.
        private static byte[] Pad(byte[] bytes, int beforeMs, int afterMs)
        {
            Stubs.WavFile wav = Stubs.WavFile.Parse(bytes);
            byte[] before = wav.Silence(beforeMs), after = wav.Silence(afterMs);
            byte[] data = new byte[before.Length + wav.Data.Length + after.Length];
            wav.Data.CopyTo(data, before.Length);
            after.CopyTo(data, before.Length + wav.Data.Length);
            wav.Data = data;
            return wav.ToBytes();
        }
    }

    public class TTSResult
    {
        private readonly MemoryStream audio;

        public TTSResult(byte[] audio) { this.audio = new MemoryStream(audio); }

        public int getAudioFileLength() { return (int)audio.Length; }

        public Stream getStream() { return audio; }
    }
}
