/*
 * Exercises the Audio tab of MainForm and checks what lands on disk by parsing the written WAV
 * files with Stubs.WavFile. Each test body gets the form f from Ui.Run. The helpers build the test
 * data: Sine makes PCM samples, Listed writes one as a tone file and adds its AudioFiles row,
 * Loudest reads the peak of a 16-bit file, and Finished waits for a converter's output to settle.
 * Conversion runs apart from the click, so any test that reads a converted file calls Finished
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Ernzo.Windows.WaveAudio;
using Xunit;

namespace TORBEVIK.Tests
{
    public class AudioTests
    {
        private static string Audio(string file)
        {
            return Path.Combine(Ui.Dir, "Audio Files", file);
        }

        // Samples of a sine at the given frequency, for all channels alike.
        private static byte[] Sine(int bits, int channels, int rate, double hz, int frames)
        {
            // One byte per sample at 8 bits and two at 16, times channels and frames: 16-bit mono
            // over 22050 frames gives 44100 bytes.
            byte[] data = new byte[frames * channels * bits / 8];
            for (int i = 0, at = 0; i < frames; i++)
            {
                double v = Math.Sin(2 * Math.PI * hz * i / rate);
                for (int c = 0; c < channels; c++)
                {
                    // 8-bit PCM is unsigned around 128, so amplitude 100 spans 28 to 228; 16-bit
                    // is signed and written low byte first, peaking at 26000, which the Loudest
                    // thresholds below rely on.
                    if (bits == 8) { data[at++] = (byte)(128 + 100 * v); }
                    else { short s = (short)(26000 * v); data[at++] = (byte)s; data[at++] = (byte)(s >> 8); }
                }
            }
            return data;
        }

        // A listed WAV file of a 440 Hz tone, selected in the Audio tab's list.
        private static void Listed(MainForm f, string file, double seconds)
        {
            // A new WavFile is mono, 22050 Hz and 16-bit, which is why Sine is called with those
            // values; 1.5 seconds gives 33075 frames, 66150 bytes and a LengthMS of 66150 * 1000 /
            // 44100 = 1500.
            Stubs.WavFile wav = new Stubs.WavFile();
            wav.Data = Sine(16, 1, 22050, 440, (int)(22050 * seconds));
            File.WriteAllBytes(Audio(file), wav.ToBytes());
            Ui.Db("Insert into AudioFiles (FileName, Description, Created) Values(?, 'tone', ?)", file, DateTime.Now.ToString());
            Ui.Show(f, f.isp.lv);
            Ui.Call(f, "LoadAudio", null, null);
            Assert.True(f.pgm.findingrid(f.isp.lv, file, 0));
        }

        private static short Loudest(string wavFile)
        {
            byte[] data = Stubs.WavFile.Parse(File.ReadAllBytes(wavFile)).Data;
            short max = 0;
            // Reads the data as 16-bit little-endian samples of any channel and keeps the largest
            // magnitude, so it is meaningful only for 16-bit files; a Sine tone at 16 bits gives
            // about 26000.
            for (int i = 0; i + 1 < data.Length; i += 2) { max = Math.Max(max, Math.Abs((short)(data[i] | data[i + 1] << 8))); }
            return max;
        }

        // The converter runs on its own; the file is done when it stops growing.
        private static void Finished(string file)
        {
            // size starts at -1, so the first read can never match; the wait ends once two reads
            // 300 ms apart give the same nonzero length.
            long size = -1;
            Ui.Wait(() => { long now = new FileInfo(file).Length; bool same = now == size && now > 0; size = now; Thread.Sleep(300); return same; });
        }

        [Fact]
        public void TextToVoiceWritesSpeechAndListsTheFile()
        {
            Ui.Run(f =>
            {
                List<string> tips = new List<string>();
                Ui.Steps(Ui.Message(tips), Ui.Message(tips));
                // The text has 54 characters, so the description column is expected to hold only
                // its first 50.
                string text = "In the beginning God created the heaven and the earth.";
                Ui.Get<RichTextBox>(f, "txtListen").Text = text;
                TextBox name = Ui.Get<TextBox>(f, "txtFileName");
                name.Text = "speech10.wav";
                Ui.Click(f, Ui.Get<Button>(f, "btnTextToVoice"));
                Assert.True(Loudest(Audio("speech10.wav")) > 3000);
                Assert.Equal("speech10.wav", f.isp.lv.SelectedItems[0].Text);
                Assert.Equal(text.Substring(0, 50), f.isp.lv.SelectedItems[0].SubItems[1].Text);
                Assert.True(f.isp.TextToVoice(text, Audio("fast10.wav"), "", 0, 0, 10, false));
                // LengthMS is data bytes over byte rate, so this compares spoken durations, and
                // the second file must take under 80% of the first one's time.
                Assert.True(Stubs.WavFile.Parse(File.ReadAllBytes(Audio("fast10.wav"))).LengthMS < Stubs.WavFile.Parse(File.ReadAllBytes(Audio("speech10.wav"))).LengthMS * 0.8);

                name.Text = "speech10.mp3";
                Ui.Click(f, Ui.Get<Button>(f, "btnTextToVoice"));
                Assert.Single(tips);
                Assert.Equal("speech10.mp3", f.isp.lv.SelectedItems[0].Text);
                // The mp3's content is checked by converting it back, since Loudest reads only WAV
                // data.
                Assert.True(f.pgm.ConvertAudio("", Audio("speech10.mp3"), Audio("speech10b.wav")));
                Finished(Audio("speech10b.wav"));
                Assert.True(Loudest(Audio("speech10b.wav")) > 3000);
            });
        }

        [Fact]
        public void AudioFilesAreListedByDateOrByName()
        {
            Ui.Run(f =>
            {
                // b11's date is later than a11's whether read month-first or day-first, and c11's
                // year is later than both, so the expected orders hold under either date culture.
                Ui.Db("Insert into AudioFiles (FileName, Description, CategoryID, Created) Values('b11.wav', 'Newer', 1, '12/01/2026 10:00:00')");
                Ui.Db("Insert into AudioFiles (FileName, Description, CategoryID, Created) Values('a11.wav', 'Older', 1, '01/01/2026 10:00:00')");
                Ui.Db("Insert into AudioFiles (FileName, Description, CategoryID, Created) Values('c11.wav', 'Next year', 1, '01/05/2027 09:00:00')");
                CheckBox byDate = Ui.Get<CheckBox>(f, "chkSortByDate");
                Func<string[]> names = () => f.isp.lv.Items.Cast<ListViewItem>().Select(i => i.Text).Where(n => n.EndsWith("11.wav")).ToArray();
                byDate.Checked = false;
                Assert.Equal(new[] { "a11.wav", "b11.wav", "c11.wav" }, names());
                byDate.Checked = true;
                Assert.Equal(new[] { "c11.wav", "b11.wav", "a11.wav" }, names());
                ListViewItem newer = f.isp.lv.Items.Cast<ListViewItem>().First(i => i.Text == "b11.wav");
                // Skip(1) drops the name; the rest are the description, the category name for
                // CategoryID 1, and Created as stored.
                Assert.Equal(new[] { "Newer", "General", "12/01/2026 10:00:00" }, newer.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text));
            });
        }

        [Fact]
        public void PlayShowsThePositionPausesResumesAndStopsAtTheEnd()
        {
            Ui.Run(f =>
            {
                Listed(f, "play12.wav", 1.5);
                // A second instance is made and disposed before playing; the last check of this
                // block expects its gbPosition caption still empty, so playback must update only
                // the form's own instance.
                iSpeechTTS closed = new iSpeechTTS("", true);
                closed.Dispose();
                Ui.Click(f, f.isp.btnPlay);
                Assert.Equal("Status: playing play12.wav", f.isp.lblAudioStatus.Text);
                // The stub's clock gives 1500 ms for this 1.5 s file (see Listed); "miliseconds"
                // is spelled as the form shows it.
                Assert.True(Ui.Wait(() => f.isp.gbPosition.Text.EndsWith(" of 1500 miliseconds") && f.isp.tb.Value > 0));
                Ui.Click(f, f.isp.btnPause);
                // PlayState is expected as 2 while paused, 1 while playing and 0 once the clock
                // reaches the end.
                Assert.Equal(2, f.isp.PlayState);
                Assert.Equal("&Resume", f.isp.btnPause.Text);
                Ui.Click(f, f.isp.btnPause);
                Assert.Equal(1, f.isp.PlayState);
                Assert.True(Ui.Wait(() => f.isp.PlayState == 0, 10));
                Assert.Equal("Status: waiting...", f.isp.lblAudioStatus.Text);
                Assert.Equal("", closed.gbPosition.Text);

                List<string> said = new List<string>();
                Ui.Steps(Ui.Message(said));
                Assert.False(f.isp.PlayIt(f.pgm.appPath + "Audio Files\\missing12.wav"));
                Assert.Equal("Audio File: missing12.wav does not exist in the 'Audio Files' folder.", said.Single());
            });
        }

        [Fact]
        public void VolumeTrackbarSetsTheDeviceVolumeWhilePlaying()
        {
            Ui.Run(f =>
            {
                Listed(f, "volume17.wav", 1.5);
                f.isp.tbVol.Value = 5;
                Ui.Click(f, f.isp.btnPlay);
                uint volume = 0;
                // 0x7FFD7FFD holds 0x7FFD, or 32765, in both words, and waveOutGetVolume gives
                // left in the low word and right in the high word, so value 5 must set both
                // channels alike.
                Assert.True(Ui.Wait(() => { iSpeechTTS.waveOutGetVolume(IntPtr.Zero, out volume); return volume == 0x7FFD7FFD; }));
                // Setting the trackbar to 0 here is expected to leave the device volume at 32765
                // and the trackbar back at 5.
                f.isp.tbVol.Value = 0;
                Assert.Equal((ushort)32765, (ushort)Ui.Call(f.isp, "getVolume"));
                Assert.Equal(5, f.isp.tbVol.Value);
                Ui.Click(f, f.isp.btnStop);
            });
        }

        [Fact]
        public void RecordingToMp3IsConvertedAndListed()
        {
            Ui.Run(f =>
            {
                Ui.Get<TextBox>(f, "txtFileName").Text = "rec13.mp3";
                Ui.Click(f, f.isp.btnRecord);
                Assert.Equal("Recording: rec13.mp3...", f.isp.lblAudioStatus.Text);
                // This wait's result is not asserted; the length check allows 900 to 3000 ms
                // instead. In the stub, 1000 ms at 2 channels, 16 bits and 44100 Hz is 176400
                // bytes, a LengthMS of 1000.
                Ui.Wait(() => f.isp.gbPosition.Text == "Recording Time: 1000 miliseconds", 5);
                Ui.Click(f, f.isp.btnStop);
                Assert.True(File.Exists(Audio("rec13.mp3")));
                Stubs.WavFile recorded = Stubs.WavFile.Parse(File.ReadAllBytes(Audio("rec13.wav")));
                Assert.Equal(new[] { 2, 16, 44100 }, new[] { recorded.Channels, recorded.BitsPerSample, recorded.SamplesPerSecond });
                Assert.InRange(recorded.LengthMS, 900, 3000);
                Assert.Equal("rec13.mp3", f.isp.lv.SelectedItems[0].Text);
            });
        }

        [Fact]
        public void ConvertTurnsWavIntoMp3AndBack()
        {
            Ui.Run(f =>
            {
                Listed(f, "conv14.wav", 1);
                // The same button turns the WAV into mp3 and, once the WAV is deleted, the mp3
                // back into WAV; the selection is expected on the new file each time.
                Ui.Click(f, f.isp.btnConvert);
                Assert.Equal("conv14.mp3", f.isp.lv.SelectedItems[0].Text);
                Finished(Audio("conv14.mp3"));
                File.Delete(Audio("conv14.wav"));
                Ui.Click(f, f.isp.btnConvert);
                Assert.Equal("conv14.wav", f.isp.lv.SelectedItems[0].Text);
                Finished(Audio("conv14.wav"));
                // The source tone peaks at 26000, so above 20000 means the tone came back through
                // both conversions.
                Assert.True(Loudest(Audio("conv14.wav")) > 20000);
            });
        }

        [Fact]
        public void JoinEndsInConvertAudiosFalseSinceABatchFileCannotRun()
        {
            Ui.Run(f =>
            {
                Listed(f, "join15a.wav", 0.5);
                Listed(f, "join15b.wav", 0.5);
                foreach (ListViewItem item in f.isp.lv.Items) { item.Selected = item.Text.StartsWith("join15"); }
                Ui.Get<TextBox>(f, "txtFileName").Text = "joined15.mp3";
                Ui.Click(f, f.isp.btnJoin);
                // The join is expected to fail, yet leave CopyFiles.bat in Working and end the log
                // with a ConvertAudio entry.
                Assert.StartsWith("Could not join join15", f.pgm.StatusLabel.Text);
                Assert.True(File.Exists(Path.Combine(Ui.Dir, "Audio Files", "Working", "CopyFiles.bat")));
                Assert.Contains(", ConvertAudio, ", File.ReadAllLines(Path.Combine(Ui.Dir, "TORBEVIK.log")).Last());
            });
        }

        [Fact]
        public void PlayWithMeterShowsTheLevelsUntilTheEnd()
        {
            Ui.Run(f =>
            {
                Listed(f, "meter16.wav", 1);
                Ui.Click(f, Ui.Get<Button>(f, "btnPlayMeter"));
                Assert.True(f.isp.pnlGraphic.Visible);
                int[] meter = Ui.Get<int[]>(f.isp, "_meterData");
                // A nonzero level is expected within the first wait, and the panel hidden again
                // once playing ends.
                Assert.True(Ui.Wait(() => meter.Max() > 0, 5));
                Assert.True(Ui.Wait(() => !f.isp.pnlGraphic.Visible, 10));
            });
        }

        [Theory]
        [InlineData(8, 1)]
        [InlineData(8, 2)]
        [InlineData(16, 1)]
        [InlineData(16, 2)]
        public void ComputeFFTRaisesTheBandOfASineMost(int bits, int channels)
        {
            iSpeechTTS isp = new iSpeechTTS("", true);
            WaveFormat format = new WaveFormat((short)channels, 44100, (short)bits);
            // No form is needed: the private _wfmt and _bufferSize are set by reflection, and
            // AllocFFTData is called after both are set and before ComputeFFT.
            isp.GetType().GetField("_wfmt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(isp, format);
            uint size = Ernzo.DSP.FFT.NextPowerOfTwo((uint)(format.BytesPerSecond * 0.06));
            isp.GetType().GetField("_bufferSize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(isp, size);
            Ui.Call(isp, "AllocFFTData");
            int frames = (int)size / format.BlockAlign;
            // bin is the FFT bin just below 1000 Hz for this many frames, and the tone is tuned to
            // its exact centre, bin * 44100 / frames; with 4096 frames, bin is 92 and the tone
            // 990.5 Hz.
            int band = 11, bin = 1000 * frames / 44100;
            WaveBuffer buffer = new WaveBuffer();
            buffer.Allocate((int)size);
            // frames * BlockAlign equals size, so Sine fills the buffer exactly and every bit
            // depth and channel count carries the same tone.
            Marshal.Copy(Sine(bits, channels, 44100, bin * 44100.0 / frames, frames), 0, buffer.AudioData, (int)size);
            Ui.Call(isp, "ComputeFFT", buffer);
            int[] meter = Ui.Get<int[]>(isp, "_meterData");
            Assert.Equal(band, Array.IndexOf(meter, meter.Max()));
            buffer.Dispose();
        }
    }
}
