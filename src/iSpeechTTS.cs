/*
 * Plays and records audio files through calls on sm, saves iSpeech text-to-speech output as mp3 or
 * wav, and can show a live spectrum on peakMeterCtrl1. PlayIt and StartRecording set Type (1 play,
 * 2 record) and PlayState, lock the shared buttons and start atimer. PauseAudio, UnPauseAudio and
 * StopAudio read Type to choose the matching calls and unlock the buttons again. The spectrum path
 * reads the file through a multimedia stream into one WaveBuffer queued on a WaveOutDevice. Each
 * finished buffer returns via ProcessEvent, BeginInvoke and WndProc to ProcessAudioData, which
 * runs ComputeFFT and refills it. Terminate frees that device, its buffers, the mixer and the
 * streams.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using iSpeech;
using Ernzo.Windows.WaveAudio;
using Ernzo.Windows.DirectShowLib.MMStreaming;
using Ernzo.WinForms.Controls;
using Ernzo.DSP;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SMPlayAndRecordX;
using System.Timers;

namespace TORBEVIK
{
    /// <summary>
    /// The form is also the IWaveNotifyHandler that CreateWaveOutput registers on the wave-out
    /// device, so ProcessEvent receives that device's callbacks.
    /// </summary>
    class iSpeechTTS : System.Windows.Forms.Form, Ernzo.Windows.WaveAudio.IWaveNotifyHandler
    {
        /// <summary>
        /// Supplies the database lookup for the iSpeech key and the audio conversion after an mp3
        /// recording. Every catch block in this class passes its exception and method name to Er.
        /// </summary>
        Contents pgm = new Contents();
        private System.Timers.Timer visualtimer = new System.Timers.Timer();
        /// <summary>
        /// Holds the .wav path that StartRecording records into, which differs from the requested
        /// name when an mp3 was asked for.
        /// </summary>
        public string workingfile = "";
        public Panel pnlGraphic = new Panel();
        public PeakMeterCtrl peakMeterCtrl1 = new PeakMeterCtrl();
        public string filein = "";
        /// <summary>
        /// Full path most recently passed to PlayIt, stored before the existence check, so it is
        /// set even when the file is missing.
        /// </summary>
        public string currentfile = "";
        /// <summary>
        /// One band for each of the NUM_FREQUENCY levels in _meterData: keep NUM_FREQUENCY entries.
        /// </summary>
        private int[] METER_FREQUENCY = new int[] { 30, 60, 80, 90, 100, 150, 200, 330, 480, 660, 880, 1000, 1500, 2000, 3000, 5000, 8000, 12000, 16000 };
        /// <summary>
        /// Per-band levels that ComputeFFT fills and hands to peakMeterCtrl1.SetData. Entry i
        /// belongs to METER_FREQUENCY[i].
        /// </summary>
        private int[] _meterData = new int[NUM_FREQUENCY];
        /// <summary>
        /// Gates all spectrum work. When it is false, StopOrStartButtons leaves the meter panels
        /// alone, and PlayIt and StopAudio skip showvisual.
        /// </summary>
        private bool dovisual = false;
        private int lastaudioposition = 0;
        public int mmr = 0;
        private int numberofpauses = 0;

        private object waveOutLock;
        public int putcount = 0;	// count # of times PutAudioData called per WaveBuffer

        private const int WM_USER = 0x0400;
        /// <summary>
        /// 0x400 + 0x100 = 0x500. ProcessEvent sends this private message with a GCHandle to the
        /// finished WaveBuffer in LParam, so WndProc handles the buffer on the form's thread.
        /// </summary>
        private const int WM_AUDIO_DONE = (WM_USER + 0x0100);
        /// <summary>
        /// 977 is 0x3D1, the message the mixer sends to the window handle that SetupMixer passes to
        /// Open when a control changes. Its LParam carries the control ID.
        /// </summary>
        private const int WM_MIXM_CONTROL_CHANGE = 977;

        /// <summary>
        /// Only one WaveBuffer is created, so playit2 queues a single block and playback advances
        /// one buffer at a time through WndProc.
        /// </summary>
        private const int MAX_BUFFERS = 1;
        private const int MAX_BUFSIZE = 2048;
        /// <summary>
        /// Sets how many seconds of audio each buffer holds before rounding up to a power of two.
        /// At 44100 Hz, 16-bit stereo is 176400 bytes per second; times 0.06 that is 10584, so the
        /// buffer becomes 16384 bytes.
        /// </summary>
        private const double FFT_SPEED = 0.06;	// in seconds
        /// <summary>
        /// Must equal the length of METER_FREQUENCY, because ComputeFFT indexes that array and
        /// _meterData in the same loop.
        /// </summary>
        private const int NUM_FREQUENCY = 19;
        private SMPlayAndRecordX.SMAudioPlayAndRecordX sm = new SMAudioPlayAndRecordX();
        public bool IsWaveType = true;
        public TrackBar tb = new TrackBar();
        public TrackBar tbVol = new TrackBar();
        public Label lblAudioStatus = new Label();
        public Button btnImport = new Button();
        public Label lblPosition = new Label();
        public Button btnFEdit = new Button();
        public Button btnFDelete = new Button();
        public Button btnJoin = new Button();
        public Button btnConvert = new Button();
        public Button btnPlay = new Button();
        public Button btnPause = new Button();
        public Button btnStop = new Button();
        public Button btnRecord = new Button();
        public ToolStripStatusLabel StatusLabel = new ToolStripStatusLabel();
        public ListView lv = new ListView();
        public GroupBox gbPosition = new GroupBox();
        /// <summary>
        /// outfile is the name shown in status text and the mp3 target for conversion: after PlayIt
        /// it holds only the file name, after StartRecording the full requested path. infile is the
        /// .wav actually recorded.
        /// </summary>
        private string outfile = "";
        private string infile = "";
        /// <summary>
        /// FFT work arrays, sized by AllocFFTData to the frames in one buffer. RealIn takes one
        /// decoded channel, RealOut and ImagOut the transform, and AmplOut the FFT.Norm output that
        /// ComputeFFT reads per band.
        /// </summary>
        private double[] RealIn;
        private double[] RealOut;
        private double[] ImagOut;
        private double[] AmplOut;
        /// <summary>
        /// Managed copy of one buffer's raw bytes, sized to _bufferSize, which GetAudioData decodes
        /// into RealIn.
        /// </summary>
        private byte[] waveData;

        /// <summary>
        /// PCM format of the opened stream. It decides the buffer size, the FFT array length and
        /// how GetAudioData decodes samples.
        /// </summary>
        private WaveFormat _wfmt;
        private WaveBuffer[] _waveBuffer;
        private WaveOutDevice _waveOutput;

        /// <summary>
        /// Window that WM_AUDIO_DONE messages are addressed to. It is set to the form handle when a
        /// stream opens and cleared in Terminate.
        /// </summary>
        private IntPtr _CopyWindowHandle;

        private MMAudioStream _AudioStream;
        private MultimediaStream _MediaStream;

        /// <summary>
        /// _bufferSize is the byte length of each WaveBuffer. _numSamples is the frame count
        /// GetAudioData decoded; ComputeFFT pads it to a power of two and resets it to 0 after each
        /// transform.
        /// </summary>
        private uint _bufferSize;
        private uint _numSamples;
        /// <summary>
        /// Counts buffers handed to the device, changed only through Interlocked. ProcessAudioData
        /// ends playback once a read yields nothing and this count is 0.
        /// </summary>
        private int _numOutBuffers;

        private WaveMixerDevice _mixerDevice;
        /// <summary>
        /// 256 bytes of unmanaged memory, allocated in SetupMixer and freed in ReleaseMixerDevice.
        /// Every mixer call reuses it as scratch space for both control descriptions and control
        /// values.
        /// </summary>
        private IntPtr _mixerDataPtr;
        private int _MuteControlId;
        private int _VolumeControlId;
        public int PlayState = 0;      // 0 stopped, 1 playing, 2 paused
        /// <summary>
        /// Win32 waveform calls from winmm.dll. For the volume pair, the low word is the left
        /// channel and the high word the right, each from 0 to 0xFFFF.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int
        waveOutPause(IntPtr hWaveOut);

        [DllImport("winmm.dll")]
        public static extern int
        waveOutGetVolume(IntPtr hwo, out uint dwVolume);
        [DllImport("winmm.dll")]
        public static extern int
        waveOutRestart(IntPtr hWaveOut);
        [DllImport("winmm.dll")]
        public static extern int
        waveOutSetVolume(IntPtr hwo, uint dwVolume);

        private string _api;
        private bool _production;
        private int Type = 0;     //1 == play, 2 = record

        /// <summary>
        /// aRecordTime adds up atimer intervals while recording. PositionMax seeds tb.Maximum in
        /// TimerTick while that maximum is not positive.
        /// </summary>
        int aRecordTime, PositionMax;
        /// <summary>
        /// Set by StartRecording when an .mp3 name was requested. StopAudio then converts the
        /// recorded .wav to that name.
        /// </summary>
        public bool ConvertOutput = false;
        /// <summary>
        /// Reads ISPCode from the System table and uses it as the service key only when it is
        /// longer than 15 characters; otherwise the built-in key stays. Both timers get their
        /// handlers and intervals here, but neither is started.
        /// </summary>
        public iSpeechTTS(string api, bool production)
        {
            _api = "YOUR_ISPEECH_API_KEY"; // could be invalid, demo could expire.  It is better to store the key in the db.
            _production = true;
            String TTSCode = pgm.getDBValue("Select ISPCode from System");
            if (TTSCode.Length > 15)
            {
                _api = TTSCode;
            }
            atimer.Interval = 500;                         // Timer will tick every half second
            atimer.Tick += new EventHandler(this.TimerTick);    // Everytime timer ticks, TimerTick will be called
            visualtimer.Elapsed += new ElapsedEventHandler(this.HandleVisualTimer);
            visualtimer.Interval = 51;
        }
        /// <summary>
        /// Multiplies tbVol.Value by 6553 and writes the result to both channel words. Value 10
        /// gives 65530 (0xFFFA), packed as 0xFFFAFFFA; value 5 gives 32765 on each side. The &amp;
        /// 0xffff keeps each half within 16 bits before the shift.
        /// </summary>
        private void setVolume()
        {
            try
            {
                int x = 6553 * tbVol.Value;
                uint value = (uint)(x & 0x0000ffff) |
                  ((uint)(x & 0x0000ffff) << 16);
                waveOutSetVolume(IntPtr.Zero, value);
            }
            catch (Exception x)
            {
                pgm.Er(0, x, "setVolume");
            }
        }
        /// <summary>
        /// Runs every 500 ms and re-applies the tbVol volume on each tick. During playback it
        /// mirrors the played time into tb and gbPosition, and calls StopAudio once the played time
        /// reaches the length. During recording it only adds the interval, so four ticks show 2000
        /// milliseconds.
        /// </summary>
        private void TimerTick(Object sender, EventArgs e)
        {
            try
            {
                setVolume();
                if (this.Type == 1)
                {
                    // Leaves the display untouched until WavPlayedMS has a value.
                    if (sm.WavPlayedMS == null) return;
                    if (tb.Maximum <= 0) tb.Maximum = PositionMax;
                    // Keeps the maximum at least a second past the file length so assigning Value
                    // stays in range; a 5000 ms file gets a maximum of 6000.
                    if (tb.Maximum <= Convert.ToInt32(sm.WavLengthMS)) tb.Maximum = Convert.ToInt32(sm.WavLengthMS) + 1000;
                    tb.Value = Convert.ToInt32(sm.WavPlayedMS);
                    gbPosition.Text = "Position: " + sm.WavPlayedMS + " of " + sm.WavLengthMS + " miliseconds";
                    if (Convert.ToInt32(sm.WavPlayedMS) >= Convert.ToInt32(sm.WavLengthMS)) StopAudio();
                }
                else
                {
                    aRecordTime = aRecordTime + atimer.Interval;
                    this.gbPosition.Text = "Recording Time: " + aRecordTime + " miliseconds";
                }
            }
            catch (Exception x)
            {
                pgm.Er(0, x, "isP_TimerTick");
            }
        }
        /// <summary>
        /// Reads the output volume, keeps only the low (left) word and moves tbVol to it in steps
        /// of 6553. For example, 65535 becomes 10 and 32767 becomes 5. Returns 0 when anything
        /// throws.
        /// </summary>
        private ushort getVolume()
        {
            try
            {
                uint dwVolume;
                waveOutGetVolume(IntPtr.Zero, out dwVolume);
                ushort volL = (ushort)(dwVolume & 0x0000ffff);
                tbVol.Value = volL / 6553;
                return volL;
            }
            catch (Exception x)
            {
                pgm.Er(0, x, "getVolume");
                return 0;
            }
        }
        /// <summary>
        /// Sets up 16-bit stereo 44.1 kHz recording to ainfile, switches the form to record mode
        /// and starts atimer for the elapsed-time display. Returns false when anything throws.
        /// </summary>
        public bool StartRecording(string ainfile)
        {
            int i;
            try
            {
                this.sm.RecBits = 16;                   // 16Bit wav format
                sm.RecChannels = 2;                 // Stereo wav format
                this.sm.RecFrequency = 44100;           // 44kHz wav format
                this.aRecordTime = 0;
                this.Type = 2;
                this.PlayState = 1;                    // recording
                this.outfile = ainfile;
                // Keeps only the text after the last backslash for the status label, so
                // C:\Audio\note.mp3 becomes note.mp3.
                string x = ainfile;
                i = x.IndexOf("\\");
                while (i > -1)
                {
                    x = x.Substring(i + 1);
                    i = x.IndexOf("\\");
                }
                this.ConvertOutput = false;
                // A name containing .mp3 after its first character is recorded as a .wav and
                // converted in StopAudio. The match is case-sensitive, so a name ending in .MP3 is
                // recorded under the name as given.
                if (ainfile.IndexOf(".mp3") > 0)
                {
                    ainfile = ainfile.Replace(".mp3", ".wav");
                    this.ConvertOutput = true;
                }
                infile = ainfile;
                this.sm.RecFilename = ainfile;
                this.workingfile = infile;
                this.StopOrStartButtons(false);
                this.btnStop.Enabled = true;
                this.btnPause.Enabled = true;
                this.lblAudioStatus.Text = "Recording: " + x + "...";    // label
                this.lblAudioStatus.Refresh();
                // Lets the label repaint and pending UI messages run before recording begins.
                Application.DoEvents();
                this.setVolume();
                sm.RecordStart();                         // Start Recording
                atimer.Enabled = true;                       // Enable the timer
                atimer.Start();
                return true;
            }
            catch (Exception x)
            {
                pgm.Er(0, x, "StartRecording");
                return false;
            }
        }

        // ------------------------------------------------ Text to Voice
        public bool TextToVoice(string text, string filename, string voice, decimal spacebefore,
            decimal spaceafter, decimal speed, bool playit)
        {
            // err records the stage for the catch block: 0 while getting the instance and during
            // speak, 1 while setting voice and options, and 2 once audio is read and written. A
            // failure at stage 0 shows the connection message, other stages show the exception
            // text, and in every case the method returns false.
            int err = 0;
            try
            {
                iSpeechSynthesis audioObj = iSpeechSynthesis.getInstance(_api, _production);

                // http://www.ispeech.org/api/rest?action=convert&text=testing text,Voice,Format,StartPadding,EndPadding,Speed,API_KEY
                //     action=convert						Requests that API work to perform
                //     text=testing text					Text to convert
                //     voice=USLeeVoice						Voice to use, see voice codes, e.g. US English Male is "USEnglishMale"
                //     format=mp3							Audio format, see audio formats. 
                //     startpadding=100						(Optional) Start padding of audio in milliseconds, e.g. "100" for 1 second. Maximum value is 5000.
                //     endpadding=100						(Optional) End padding of audio in milliseconds, e.g. "100" for 1 second. Maximum value is 5000.
                //     speed=0								(Optional) Speed, i.e. rate of speech. Valid values are -10 thru 10. Default is: 0
                //     API_KEY = your API key

                PlayState = 0;
                audioObj.clearOptionalCommands();
                err = 1;

                // A voice name of zero or one character falls back to usenglishfemale.
                if (voice.Length > 1)
                {
                    audioObj.setVoice(voice);
                }
                else
                {
                    audioObj.setVoice("usenglishfemale");
                }
                // The format follows the target name, checked case-insensitively: a name
                // containing .MP3 after its first character gets mp3, anything else gets wav.
                if (filename.ToUpper().IndexOf(".MP3") > 0)
                {
                    audioObj.setOptionalCommands("format", "mp3");
                }
                else
                {
                    audioObj.setOptionalCommands("format", "wav");
                }
                // The padding and speed decimals are sent in their ToString form, which uses the
                // current culture.
                audioObj.setOptionalCommands("startpadding", spacebefore.ToString());
                audioObj.setOptionalCommands("endpadding", spaceafter.ToString());
                audioObj.setOptionalCommands("speed", speed.ToString());
                err = 0;
                TTSResult result = audioObj.speak(text);
                err = 2;
                // Sizes the buffer from the reported audio length and keeps reading until it is
                // full or a read returns no bytes, since one read may return fewer bytes than
                // requested.
                Byte[] buffer = new Byte[result.getAudioFileLength()];
                int read = 0, chunk;

                while (read < buffer.Length)
                {
                    chunk = result.getStream().Read(buffer, read, buffer.Length - read);
                    if (chunk <= 0) break;
                    read += chunk;
                }
                // FileMode.Create overwrites any existing file of that name. The finally block
                // closes the writer and the stream even if Write throws.
                FileStream f = new FileStream(filename, FileMode.Create);
                BinaryWriter w = new BinaryWriter(f);
                try
                {
                    w.Write(buffer, 0, buffer.Length);
                }
                finally
                {
                    w.Close();
                    f.Close();
                }
                return true;
            }
            catch (Exception x)
            {
                if (err==0)
                {
                    MessageBox.Show("Cannot connect to the internet for Text to Speech translation. Please check your internet connection.", "Cannot Translate");
                }
                else
                {
                    MessageBox.Show(x.Message, "Cannot Translate");
                }
                pgm.Er(0, x, "TexttoVoice");
            }
            return false;
        }

        // audio play functions ---------------
        public void PauseAudio()
        {
            // Pauses playback when Type is 1 and recording otherwise. It then stops atimer so the
            // shown position freezes, and enables tb so a new position can be picked for
            // UnPauseAudio.
            try
            {
                if (Type == 1)
                {
                    sm.WavePause();  // PauseAudio
                }
                else
                {
                    sm.RecordPause();  // PauseAudio
                }
                lblAudioStatus.Text = "Status: " + outfile + " paused...";
                btnPause.Text = "&Resume";
                btnPause.Image = null;
                tb.Enabled = true;
                atimer.Enabled = false;
                PlayState = 2;//paused
                atimer.Stop();
            }
            catch (Exception x)
            {
                pgm.Er(0, x, "PauseAudio");
            }
        }
        /// <summary>
        /// Passing false locks the list and file buttons while audio runs, and passing true unlocks
        /// them. When dovisual is set, the meter panels are visible exactly while the buttons are
        /// locked. Stop and Pause are not touched here, so callers set those afterwards.
        /// </summary>
        public void StopOrStartButtons(bool enab)
        {
            lblPosition.Text = "Position: ";
            lv.Enabled = enab;
            btnFEdit.Enabled = enab;
            btnFDelete.Enabled = enab;
            btnJoin.Enabled = enab;
            btnConvert.Enabled = enab;
            btnRecord.Enabled = enab;
            btnPlay.Enabled = enab;
            btnImport.Enabled = enab;
            if (dovisual)
            {
                pnlGraphic.Visible = !enab;
                peakMeterCtrl1.Visible = !enab;
            }
        }
        /// <summary>
        /// Ends whichever operation Type names and returns the form to idle, with PlayState 0 and
        /// tb at 0. Type itself keeps its value.
        /// </summary>
        public void StopAudio()
        {
            try
            {
                if (dovisual) { showvisual(2, ""); }
                this.gbPosition.Text = "Position:";
                if (Type == 2)
                {
                    this.sm.RecordStop();
                    this.sm.WaveClose(); //stop the audio
                    atimer.Stop();
                    // Conversion runs after RecordStop and WaveClose, turning the recorded .wav
                    // (infile) into the requested mp3 name (outfile).
                    if (ConvertOutput)
                    {
                        pgm.ConvertAudio("", infile, outfile);
                        Application.DoEvents();
                    }
                }
                if (Type == 1)
                {
                    this.sm.WaveStop();
                    this.sm.WaveClose(); //stop the audio
                    if (dovisual) { showvisual(2, ""); }
                }
                this.StopOrStartButtons(true);
                this.lblAudioStatus.Text = "Status: waiting...";
                btnPause.Text = "|";
                btnPause.Enabled = false;
                btnStop.Enabled = false;
                btnPlay.Enabled = true;
                this.lblPosition.Text = "Position: ";
                atimer.Enabled = false;
                tb.Enabled = true;
                this.StatusLabel.Text = "";
                this.PlayState = 0;
                this.tb.Value = 0;
            }
            catch (Exception x)
            {
                pgm.Er(0, x, "StopAudio");
            }
        }
        /// <summary>
        /// Seeks to tb.Value before resuming, which is the position shown at pause or one dragged
        /// to meanwhile. It then restarts atimer and locks tb again.
        /// </summary>
        public void UnPauseAudio()
        {
            try
            {
                this.PlayState = 1;//not paused
                this.lblAudioStatus.Text = "Status: playing " + outfile;
                btnPause.Text = "|";
                btnPause.Enabled = true;
                btnStop.Enabled = true;
                btnPlay.Enabled = false;
                sm.WaveGotoPosition(tb.Value);
                sm.WavePlay();  // PlayAudio
                atimer.Start();
                tb.Enabled = false;
                this.PlayState = 1;
                atimer.Enabled = true;
            }
            catch (Exception x)
            {
                pgm.Er(0, x, "UnpauseAudio");
            }

        }
        /// <summary>
        /// Starts playback of the path in playit. A missing file shows a message naming only the
        /// file and returns false without changing Type. Otherwise Type becomes 1 and the tbVol
        /// volume is applied before the file is opened.
        /// </summary>
        public bool PlayIt(string playit)
        {
            int i;
            currentfile = playit;
            try
            {
                if (!System.IO.File.Exists(playit))
                {
                    i = playit.IndexOf("\\");
                    while (i > -1)
                    {
                        playit = playit.Substring(i + 1);
                        i = playit.IndexOf("\\");
                    }
                    MessageBox.Show("Audio File: " + playit + " does not exist in the 'Audio Files' folder.", "Cannot Play Audio");
                    return false;
                }
                this.Type = 1;
                outfile = playit;
                i = outfile.IndexOf("\\");
                while (i > -1)
                {
                    outfile = outfile.Substring(i + 1);
                    i = outfile.IndexOf("\\");
                }
                this.sm.WavFilename = playit;
                this.setVolume();
                sm.WaveOpen();              // Open the wav file
                tb.Minimum = 0;
                this.lblAudioStatus.Text = "Status: playing " + outfile;
                btnPause.Text = "|";
                btnPause.Enabled = true;
                btnStop.Enabled = true;
                btnPlay.Enabled = false;
                this.StopOrStartButtons(false);
                btnPlay.Enabled = false;
                btnStop.Enabled = true;
                btnPause.Enabled = true;
                putcount = 0;
                // Opens the spectrum stream and starts visualtimer before WavePlay begins.
                if (dovisual) { showvisual(0, ""); }
                sm.WavePlay();                 // Start playing
                this.PlayState = 1;//not paused
                tb.Enabled = false;
                atimer.Enabled = true;
                atimer.Start();
                btnPause.Enabled = true;
                btnStop.Enabled = true;
                btnPlay.Enabled = false;
                this.StopOrStartButtons(false);
                btnPlay.Enabled = false;
                btnStop.Enabled = true;
                btnPause.Enabled = true;
                return true;
            }
            catch (Exception x)
            {
                pgm.Er(0, x, "PlayIt");
                return false;
            }
        }

        /// <summary>
        /// Releases everything the spectrum path created: the wave-out device and its buffers, the
        /// mixer and its unmanaged memory, both streams and the FFT arrays. It then hides the
        /// meter. Each release checks for null first, so a second call finds nothing left to free.
        /// </summary>
        private void Terminate()
        {
            ReleaseWaveOutput();
            ReleaseFFTData();
            pnlGraphic.Visible = false;
            peakMeterCtrl1.Visible = false;
            _CopyWindowHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Runs Terminate so the device, the streams and the unmanaged mixer memory are freed when
        /// the window goes away.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            Terminate();
            base.OnHandleDestroyed(e);
        }

        private void btnQuit_Click(System.Object sender, System.EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Plays filein through the wave-out device while feeding the meter. It opens the file as a
        /// multimedia stream and opens any output device in the stream's format. It then sizes the
        /// buffers, fills and queues the first one (adding it starts playback) and opens the mixer.
        /// If the device is already open, only the meter is reset. Any failure runs Terminate and
        /// shows the message.
        /// </summary>
        public void playit2(string filein)
        {
            peakMeterCtrl1.SetRange(40, 70, 100);      // sets the range;
            peakMeterCtrl1.Start(33);
            numberofpauses = 0;
            if (_waveOutput == null)
            {
                CreateWaveOutput();
            }
            if (!_waveOutput.IsOpen())
            {
                _CopyWindowHandle = this.Handle;
                try
                {
                    IMediaStream audioStream = null;
                    _MediaStream = new MultimediaStream();
                    int hr = _MediaStream.Initialize(
                            STREAM_TYPE.MSPLAY,
                            (int)STREAM_INIT_FLAGS.MSINIT_NOGRAPHTHREAD,
                            null);

                    hr = _MediaStream.AddMediaStream(
                                null,
                                MSPurposeId.PrimaryAudio,
                                0,
                                out audioStream);
                    MSStatus.ThrowExceptionForHR(hr);

                    hr = _MediaStream.OpenFile(filein,
                                (uint)AMMSOpenFile.FLAGS.AM_MMSF_NOGRAPHTHREAD);
                    MSStatus.ThrowExceptionForHR(hr);

                    _AudioStream = new MMAudioStream();
                    hr = _AudioStream.SetMediaStream(audioStream);
                    MSStatus.ThrowExceptionForHR(hr);

                    _wfmt = new WaveFormat(_AudioStream.Format);
                    hr = _waveOutput.Open(-1/*any device*/, _wfmt);
                    WaveOutStatus.ThrowExceptionForHR(hr);

                    // The byte count must be set before CreateBuffers and AllocFFTData, because
                    // both size from it.
                    _bufferSize = FFT.NextPowerOfTwo((uint)(_wfmt.BytesPerSecond * FFT_SPEED));
                    CreateBuffers();
                    AllocFFTData();
                    _numSamples = 0;
                    _numOutBuffers = 0;
                    for (int i = 0; i < MAX_BUFFERS; i++)
                    {
                        WaveBuffer wbuf = _waveBuffer[i];

                        int cbSize = wbuf.BufferLength;
                        // cbSize goes in as the buffer length and comes back as the bytes read. A
                        // read of 0 bytes queues nothing.
                        hr = _AudioStream.GetSampleData(wbuf.AudioData, ref cbSize, (int)AMMSOpenFile.FLAGS.AM_GETSAMPLE_RESETFIRST, -1);
                        MSStatus.ThrowExceptionForHR(hr);

                        if (cbSize > 0)
                        {
                            hr = _waveOutput.PrepareBuffer(wbuf);
                            hr = _waveOutput.AddBuffer(wbuf);
                            WaveOutStatus.ThrowExceptionForHR(hr);

                            // Counted so that ProcessAudioData can tell when no buffers remain on
                            // the device.
                            Interlocked.Increment(ref _numOutBuffers);

                            // playback begins when first buffer is added		
                            if (i == 0)
                            {
                                hr = _waveOutput.Start();
                                WaveOutStatus.ThrowExceptionForHR(hr);
                            }
                        }
                    }

                    CreateMixerDevice();
                    // A nonzero code from SetupMixer becomes an exception, so a mixer failure ends
                    // in Terminate.
                    hr = SetupMixer();
                    WaveOutStatus.ThrowExceptionForHR(hr);

                }
                catch (Exception ex)
                {
                    Terminate();
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Releases the spectrum playback resources through Terminate rather than StopAudio.
        /// </summary>
        private void btnStop_Click(System.Object sender, System.EventArgs e)
        {
            Terminate();
        }

        /// <summary>
        /// Writes 1 (muted) or 0 into the shared mixer memory and applies it to the mute control
        /// found by SetupMixer. It does nothing unless the mixer is open.
        /// </summary>
        private void btnMute_CheckedChanged(bool ismuted)
        {
            if (_mixerDevice != null && _mixerDevice.IsOpen())
            {
                MixerControlDetails mcd = new MixerControlDetails();

                tMIXERCONTROLDETAILS_BOOLEAN mdb;
                mdb.fValue = (ismuted ? 1 : 0);
                System.Runtime.InteropServices.Marshal.WriteInt32(_mixerDataPtr, mdb.fValue);

                mcd.ControlID = _MuteControlId;
                mcd.NumChannels = 1;
                mcd.MultipleItems = 0;
                mcd.CbDetails = Marshal.SizeOf(typeof(tMIXERCONTROLDETAILS_BOOLEAN));
                mcd.DataArray = _mixerDataPtr;

                _mixerDevice.SetControlDetails(ref mcd, (int)MixerFlag.SetControlValue);
            }
        }

        private void ctlVolume_ValueChanged(object sender, System.EventArgs e)
        {
            if (_mixerDevice != null && _mixerDevice.IsOpen())
            {
                MixerControlDetails mcd = new MixerControlDetails();

                tMIXERCONTROLDETAILS_SIGNED mds;
                mds.lValue = 10;
                System.Runtime.InteropServices.Marshal.WriteInt32(_mixerDataPtr, mds.lValue);

                mcd.ControlID = _VolumeControlId;
                mcd.NumChannels = 1;
                mcd.MultipleItems = 0;
                mcd.CbDetails = Marshal.SizeOf(typeof(tMIXERCONTROLDETAILS_SIGNED));
                mcd.DataArray = _mixerDataPtr;

                _mixerDevice.SetControlDetails(ref mcd, (int)MixerFlag.SetControlValue);
            }
        }

        /// <summary>
        /// Opens the mixer for the wave-out device with this form as callback window, so control
        /// changes arrive as WM_MIXM_CONTROL_CHANGE. It finds the speaker destination line and
        /// looks up its mute and volume controls, storing their IDs. Returns the code of the last
        /// mixer call it made, and playit2 throws on a nonzero value.
        /// </summary>
        private int SetupMixer()
        {
            int res = _mixerDevice.Open(
                        (int)_waveOutput.GetId(),
                        unchecked((int)0x90010000),	// MIXER_OBJECTF_HWAVEOUT | CALLBACK_WINDOW
                        Handle);

            if (res == 0)
            {
                // Now get the Mute and Volume control for the line.
                MixerLineInfo mli = new MixerLineInfo();
                MixerLineControls mlc = new MixerLineControls();
                MixerCaps caps = new MixerCaps();
                MixerControlDetails mcd = new MixerControlDetails();

                // Allocated only after the mixer opens. ReleaseMixerDevice frees it together with
                // the device.
                _mixerDataPtr = Marshal.AllocHGlobal(256);

                res = _mixerDevice.GetDeviceCaps(ref caps);

                mli.ComponentType = 4;	// MIXERLINE_COMPONENTTYPE_DST_SPEAKERS
                res = _mixerDevice.GetLineInfo(ref mli, (int)MixerFlag.ComponentType);

                if (res == 0)
                {
                    // Get mute control of line
                    Marshal.WriteInt32(_mixerDataPtr,
                            (int)Marshal.OffsetOf(typeof(tMIXERCONTROLW), "cbStruct"),
                            Marshal.SizeOf(typeof(tMIXERCONTROLW)));

                    // Asks for one control of the given type on the speaker line. The description
                    // is written into _mixerDataPtr, and PtrToStructure reads the control ID back
                    // from there.
                    mlc.LineID = mli.LineID;
                    mlc.NumControls = 1;
                    mlc.ControlType = MIXERCONTROL_CONTROLTYPE.MUTE;
                    mlc.CbControl = Marshal.SizeOf(typeof(tMIXERCONTROLW));
                    mlc.DataArray = _mixerDataPtr;

                    res = _mixerDevice.GetLineControls(ref mlc, 2);	// MIXER_GETLINECONTROLSF_ONEBYTYPE

                    if (res == 0)
                    {
                        tMIXERCONTROLW mc;
                        mc = (tMIXERCONTROLW)Marshal.PtrToStructure(_mixerDataPtr, typeof(tMIXERCONTROLW));
                        _MuteControlId = mc.dwControlID;

                        mcd.ControlID = _MuteControlId;
                        mcd.NumChannels = 1;
                        mcd.MultipleItems = 0;
                        mcd.CbDetails = Marshal.SizeOf(typeof(tMIXERCONTROLDETAILS_BOOLEAN));
                        mcd.DataArray = _mixerDataPtr;

                        res = _mixerDevice.GetControlDetails(ref mcd, (int)MixerFlag.SetControlValue);

                        if (res == 0)
                        {
                            tMIXERCONTROLDETAILS_BOOLEAN mdb;
                            mdb = (tMIXERCONTROLDETAILS_BOOLEAN)Marshal.PtrToStructure(_mixerDataPtr,
                                typeof(tMIXERCONTROLDETAILS_BOOLEAN));
                        }
                    }

                    // Get volume control of line
                    mlc.LineID = mli.LineID;
                    mlc.NumControls = 1;
                    mlc.ControlType = 0x50030001;	// MIXERCONTROL_CONTROLTYPE_VOLUME
                    mlc.CbControl = Marshal.SizeOf(typeof(tMIXERCONTROLW));
                    mlc.DataArray = _mixerDataPtr;

                    // The mute lookup just overwrote the scratch block, so cbStruct is written
                    // again before the second lookup.
                    Marshal.WriteInt32(_mixerDataPtr,
                        (int)Marshal.OffsetOf(typeof(tMIXERCONTROLW), "cbStruct"),
                        Marshal.SizeOf(typeof(tMIXERCONTROLW)));

                    res = _mixerDevice.GetLineControls(ref mlc, 2);	// MIXER_GETLINECONTROLSF_ONEBYTYPE

                    if (res == 0)
                    {
                        tMIXERCONTROLW mc;
                        mc = (tMIXERCONTROLW)Marshal.PtrToStructure(_mixerDataPtr, typeof(tMIXERCONTROLW));
                        _VolumeControlId = mc.dwControlID;

                        mcd.ControlID = _VolumeControlId;
                        mcd.NumChannels = 1;
                        mcd.MultipleItems = 0;
                        mcd.CbDetails = Marshal.SizeOf(typeof(tMIXERCONTROLDETAILS_SIGNED));
                        mcd.DataArray = _mixerDataPtr;

                        res = _mixerDevice.GetControlDetails(ref mcd, (int)MixerFlag.SetControlValue);

                        if (res == 0)
                        {
                            tMIXERCONTROLDETAILS_SIGNED mds;
                            mds = (tMIXERCONTROLDETAILS_SIGNED)Marshal.PtrToStructure(_mixerDataPtr,
                                typeof(tMIXERCONTROLDETAILS_SIGNED));
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Handles the two private audio messages on the form's thread and passes all others to the
        /// base form. For WM_AUDIO_DONE it recovers the WaveBuffer from LParam, unprepares it and
        /// decrements the queued count. Only while the device still reports Playing does it refill
        /// and requeue the buffer through ProcessAudioData. Any error is reported and ends playback
        /// through Terminate.
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case WM_AUDIO_DONE:
                    {
                        GCHandle gch = (GCHandle)m.LParam;
                        WaveBuffer wbuf = gch.Target as WaveBuffer;

                        if (wbuf != null && _waveOutput != null)
                        {
                            try
                            {
                                int res = _waveOutput.UnprepareBuffer(wbuf);
                                WaveOutStatus.ThrowExceptionForHR(res);

                                Interlocked.Decrement(ref _numOutBuffers);

                                WaveStatus status = _waveOutput.GetDeviceStatus();
                                if (status == WaveStatus.Playing)
                                {
                                    ProcessAudioData(wbuf);
                                }
                            }
                            catch (Exception e) { pgm.Er(0, e, "WndProc"); Terminate(); }
                        }

                        // Frees the handle allocated in ProcessEvent even when the buffer or the
                        // device was missing.
                        if (gch.IsAllocated)
                            gch.Free();
                    }
                    break;

                // LParam holds the changed control's ID. Only the mute and volume IDs stored by
                // SetupMixer are queried; other IDs leave res at 1 and skip the query.
                case WM_MIXM_CONTROL_CHANGE:
                    {
                        if (_mixerDevice != null && _mixerDevice.IsOpen())
                        {
                            MixerControlDetails mcd = new MixerControlDetails();
                            mcd.ControlID = (int)m.LParam;
                            mcd.NumChannels = 1;
                            int res = 1;

                            if (mcd.ControlID == _MuteControlId)
                            {
                                mcd.CbDetails = Marshal.SizeOf(typeof(tMIXERCONTROLDETAILS_BOOLEAN));
                                mcd.DataArray = _mixerDataPtr;
                                res = 0; 	// to get mute control
                            }
                            else if (mcd.ControlID == _VolumeControlId)
                            {
                                mcd.CbDetails = Marshal.SizeOf(typeof(tMIXERCONTROLDETAILS_SIGNED));
                                mcd.DataArray = _mixerDataPtr;
                                res = 0; 	// to get volume control
                            }

                            if (res == 0)
                            {
                                res = _mixerDevice.GetControlDetails(ref mcd, (int)MixerFlag.SetControlValue);

                                if (mcd.ControlID == _MuteControlId)
                                {
                                    tMIXERCONTROLDETAILS_BOOLEAN mdb;
                                    mdb = (tMIXERCONTROLDETAILS_BOOLEAN)Marshal.PtrToStructure(_mixerDataPtr,
                                        typeof(tMIXERCONTROLDETAILS_BOOLEAN));
                                }
                                else if (mcd.ControlID == _VolumeControlId)
                                {
                                    tMIXERCONTROLDETAILS_SIGNED mds;
                                    mds = (tMIXERCONTROLDETAILS_SIGNED)Marshal.PtrToStructure(_mixerDataPtr,
                                        typeof(tMIXERCONTROLDETAILS_SIGNED));
                                }
                            }
                        }
                    }
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        // --------------------------------------
        public void ProcessEvent(IWaveDevice waveDevice, int uMsg, WaveBuffer wbuf)
        {
            // Only events from _waveOutput are handled, and only MM_WOM_DONE does work. A GCHandle
            // keeps the finished buffer reachable while it travels as LParam, and BeginInvoke
            // queues WndProc on the form's thread instead of running it here. No message is sent
            // if the form handle does not exist.
            if (waveDevice == _waveOutput)
            {
                switch (uMsg)
                {
                    case (int)WaveOutput.MM_WOM_OPEN:
                        break;

                    case (int)WaveOutput.MM_WOM_CLOSE:
                        break;

                    case (int)WaveOutput.MM_WOM_DONE:
                        {
                            // Can't do any GDI operations without blocking or hanging on Win9x.
                            // PostMessage a WindowsMessage to a Window with Crossthread marshalling 
                            // as SendMessage or Invoke all hang.
                            // It might be possible to use Control.Invoke safely on WinNT/2000/XP.                    
                            GCHandle gch = GCHandle.Alloc(wbuf);

                            if (this.IsHandleCreated)
                            {
                                Message msg = Message.Create(_CopyWindowHandle,
                                    WM_AUDIO_DONE, IntPtr.Zero, (IntPtr)gch);

                                WndProcCallback wpc = new WndProcCallback(WndProc);

                                this.BeginInvoke(wpc, new object[] { msg });
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Matches WndProc's ref signature so ProcessEvent can hand it to BeginInvoke.
        /// </summary>
        private delegate void WndProcCallback(ref System.Windows.Forms.Message m);

        /// <summary>
        /// Decodes the buffer into RealIn, pads the sample count to a power of two and runs the
        /// FFT. It then turns each meter band into a level for peakMeterCtrl1. When decoding yields
        /// nothing, it only writes a trace line and the meter keeps its last data.
        /// </summary>
        private void ComputeFFT(WaveBuffer wbuf)
        {
            if (GetAudioData(wbuf.AudioData, wbuf.BufferLength, _wfmt))
            {
                // For example, 3000 decoded samples round up to 4096, and RealIn entries 3000 to
                // 4095 receive the fill value (128 for 8-bit, 0 otherwise).
                uint numSamples = FFT.NextPowerOfTwo(_numSamples);
                if (numSamples != _numSamples)
                {
                    // zero padding: fill with sample value silent
                    double emptyVal = 0;
                    if (_wfmt.BitsPerSample == 8)
                        emptyVal = 128;

                    for (uint i = _numSamples; i < numSamples; i++)
                    {
                        RealIn[i] = emptyVal;
                    }
                    _numSamples = numSamples;
                }

                FFT.Compute(_numSamples, RealIn, null/*slow*/, RealOut, ImagOut, false);
                FFT.Norm(_numSamples / 2, RealOut, ImagOut, AmplOut);

                double maxAmp = (_wfmt.BitsPerSample == 8) ? 16129 : 1073676289;
                int db = 0;
                // Bands above half the sample rate have no bin. At 22050 Hz the limit is 11025, so
                // the 12000 and 16000 Hz bands read 0.
                int nyquist = (int)_wfmt.SamplesPerSecond / 2;
                for (int i = 0; i < NUM_FREQUENCY; i++)
                {
                    if (METER_FREQUENCY[i] > nyquist)
                    {
                        _meterData[i] = 0;
                        continue;
                    }

                    // Converts the band frequency to an FFT bin. At 44100 Hz with 4096 samples,
                    // the 1000 Hz band uses bin 1000*4096/44100 = 92.
                    long idx = METER_FREQUENCY[i] * (long)_numSamples / _wfmt.SamplesPerSecond;
                    db = (int)(20.0 * Math.Log10(AmplOut[idx] / maxAmp));
                    // A value above -30 dB is made positive and then scaled by 1.1, so -20 becomes
                    // 20 and then 22. A value of -30 or lower stays negative, and 0 stays 0; both
                    // give a band level of 0.
                    if (db > -30)
                    {
                        db = Math.Abs(db);
                    }

                    if (db > 0)
                    {
                        db = (int)(db * 1.1);
                        _meterData[i] = db;
                    }
                    else
                        _meterData[i] = 0;
                }
                peakMeterCtrl1.SetData(_meterData, 0, NUM_FREQUENCY);

                // Reset so the next buffer's count comes fresh from GetAudioData.
                _numSamples = 0;
            }
            else
            {
                Trace.WriteLine("GET Audio data failed.");
            }
        }

        /// <summary>
        /// Called from WndProc with a buffer the device returned. While playing, it analyses the
        /// data just played, reads the next block into the same buffer, pads a short tail with
        /// silence and requeues it. When the read returns a nonzero code without throwing, nothing
        /// is requeued, and Terminate runs if no buffers remain queued.
        /// </summary>
        private void ProcessAudioData(WaveBuffer wbuf)
        {
            try
            {
                if (_waveOutput.GetDeviceStatus() == WaveStatus.Playing)
                {
                    ComputeFFT(wbuf);
                }

                int cbSize = wbuf.BufferLength;
                int res = _AudioStream.GetSampleData(wbuf.AudioData, ref cbSize, (int)AMMSOpenFile.FLAGS.AM_GETSAMPLE_RESETFIRST, -1);
                MSStatus.ThrowExceptionForHR(res);

                if (res == 0)
                {
                    PutAudioData(wbuf.AudioData, wbuf.BufferLength, cbSize, _wfmt);

                    res = _waveOutput.PrepareBuffer(wbuf);
                    WaveOutStatus.ThrowExceptionForHR(res);

                    res = _waveOutput.AddBuffer(wbuf);
                    WaveOutStatus.ThrowExceptionForHR(res);

                    Interlocked.Increment(ref _numOutBuffers);
                }
                else
                {
                    if (_numOutBuffers == 0)
                    {
                        Terminate();
                    }
                }
            }
            catch (Exception e)
            {
                // Feeding stops here, so the device and streams are released.
                pgm.Er(0, e, "ProcessAudioData");
                Terminate();
            }
        }

        /// <summary>
        /// Copies cbSize raw bytes into waveData and decodes one channel into RealIn, setting
        /// _numSamples to the frame count. An empty buffer or a sample width other than 8 or 16
        /// bits returns false.
        /// </summary>
        private bool GetAudioData(IntPtr ptr, int cbSize, WaveFormat wfmt)
        {
            bool res = false;

            if (cbSize == 0)
                return false;

            switch (wfmt.BitsPerSample)
            {
                case 8:
                    System.Runtime.InteropServices.Marshal.Copy(ptr, waveData, 0, cbSize);
                    if (wfmt.Channels == 1)
                    {
                        for (uint j = 0; j < cbSize; j++)
                        {
                            // 8-bit samples are unsigned around 128. Subtracting 128 and shifting
                            // left by 6 maps 0..255 to -8192..8128.
                            RealIn[j] = ((waveData[j] - 128) << 6);
                        }
                        _numSamples = (uint)cbSize;
                    }
                    else if (wfmt.Channels == 2)
                    {
                        // 8-bit stereo has one byte per channel, so every second byte, the first
                        // of each frame, is taken; 2048 bytes give 1024 samples.
                        int fact = cbSize >> 1;
                        uint j1 = 0;
                        for (uint j2 = 0; j1 < fact; j1++)
                        {
                            RealIn[j1] = ((waveData[j2] - 128) << 6);
                            j2 += 2;
                        }
                        _numSamples = (uint)fact;
                    }
                    res = (_numSamples != 0);
                    break;

                case 16:
                    System.Runtime.InteropServices.Marshal.Copy(ptr, waveData, 0, cbSize);
                    if (wfmt.Channels == 1)
                    {
                        int fact = cbSize >> 1;
                        uint j1 = 0;
                        uint j2 = 0;
                        while (j1 < fact)
                        {
                            // Builds a signed value from two little-endian bytes, so 0x34 then
                            // 0x12 give 0x1234 (4660). The cast to short turns 0xFFFF into -1.
                            short sample = (short)((waveData[j2 + 1] << 8) + waveData[j2]);	// little endian
                            RealIn[j1] = sample;
                            j1++;
                            j2 += 2;
                        }
                        _numSamples = (uint)fact;
                    }
                    else if (wfmt.Channels == 2)
                    {
                        // 16-bit stereo frames are 4 bytes, so only the first sample of each frame
                        // is read; 16384 bytes give 4096 samples.
                        int fact = cbSize >> 2;
                        uint j1 = 0;
                        uint j2 = 0;
                        while (j1 < fact)
                        {
                            short sample = (short)((waveData[j2 + 1] << 8) + waveData[j2]);	// little endian
                            RealIn[j1] = sample;
                            j1++;
                            j2 += 4;
                        }
                        _numSamples = (uint)fact;
                    }
                    res = (_numSamples != 0);
                    break;
            }

            return res;
        }

        /// <summary>
        /// Fills the unused end of a buffer with silence after a short read: 128 for 8-bit, 0 for
        /// 16-bit and any other width. With a 16384-byte buffer and 10000 bytes received, the last
        /// 6384 bytes are set. Always returns true.
        /// </summary>
        private bool PutAudioData(IntPtr pbData, int cbSize,
            int recvBytes, WaveFormat wfmt)
        {
            bool ret = true;

            switch (wfmt.BitsPerSample)
            {
                case 8:
                    if (cbSize > recvBytes)
                    {
                        MemorySet((IntPtr)((long)pbData + recvBytes), 128, cbSize - recvBytes);
                    }
                    break;

                case 16:
                default:
                    if (cbSize > recvBytes)
                    {
                        MemorySet((IntPtr)((long)pbData + recvBytes), 0, cbSize - recvBytes);
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Writes val into cb consecutive bytes of unmanaged memory, one Marshal.Copy per byte. A
        /// cb of 0 or less writes nothing.
        /// </summary>
        private void MemorySet(IntPtr ptrData, byte val, int cb)
        {
            byte[] bval = { val };
            for (int i = 0; i < cb; i++)
            {
                IntPtr ptrBuf = (IntPtr)((long)ptrData + i);
                Marshal.Copy(bval, 0, ptrBuf, 1);
            }
        }

        // --------------------------------------
        private void CreateWaveOutput()
        {
            // Created once and kept until ReleaseWaveOutput. Registering the form as notify
            // handler routes the device's callbacks to ProcessEvent.
            if (_waveOutput == null)
            {
                _waveOutput = new WaveOutDevice();
                _waveOutput.SetNotifyHandler(this);
            }
        }

        /// <summary>
        /// Disposes the device before its buffers, then the mixer, then the audio stream before the
        /// media stream it was taken from. Buffers are released here only when a device existed.
        /// </summary>
        private void ReleaseWaveOutput()
        {
            if (_waveOutput != null)
            {
                _waveOutput.Dispose();
                _waveOutput = null;
                ReleaseBuffers();
            }

            ReleaseMixerDevice();

            if (_AudioStream != null)
            {
                _AudioStream.Dispose();
                _AudioStream = null;
            }

            if (_MediaStream != null)
            {
                _MediaStream.Dispose();
                _MediaStream = null;
            }
        }

        /// <summary>
        /// Creates the mixer object once; SetupMixer opens it for the current device.
        /// </summary>
        private void CreateMixerDevice()
        {
            if (_mixerDevice == null)
            {
                _mixerDevice = new WaveMixerDevice();
            }
        }

        /// <summary>
        /// Frees the scratch memory only together with the device, and zeroes the pointer
        /// afterwards.
        /// </summary>
        private void ReleaseMixerDevice()
        {
            if (_mixerDevice != null)
            {
                _mixerDevice.Dispose();
                _mixerDevice = null;
                Marshal.FreeHGlobal(_mixerDataPtr);
                _mixerDataPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Builds buffers only when none exist, so _bufferSize at the first call fixes their size
        /// until ReleaseBuffers runs.
        /// </summary>
        private void CreateBuffers()
        {
            if (_waveBuffer == null)
            {
                _waveBuffer = new WaveBuffer[MAX_BUFFERS];
                for (int i = 0; i < MAX_BUFFERS; i++)
                {
                    _waveBuffer[i] = new WaveBuffer();
                    _waveBuffer[i].Allocate((int)_bufferSize);
                }
            }
        }

        private void ReleaseBuffers()
        {
            if (_waveBuffer != null)
            {
                for (int i = 0; i < MAX_BUFFERS; i++)
                {
                    _waveBuffer[i].Dispose();
                }
                _waveBuffer = null;
            }
        }

        /// <summary>
        /// Sizes the FFT arrays to frames per buffer; 16384 bytes with 4-byte frames (16-bit
        /// stereo) gives 4096 entries. That is the most GetAudioData can decode from one buffer in
        /// any supported format, and waveData holds the whole buffer.
        /// </summary>
        private void AllocFFTData()
        {
            int n = (int)_bufferSize / _wfmt.BlockAlign;
            RealIn = new double[n];
            RealOut = new double[n];
            ImagOut = new double[n];
            AmplOut = new double[n];
            waveData = new byte[_bufferSize];
        }

        /// <summary>
        /// Drops the arrays, so AllocFFTData must run again before the next ComputeFFT.
        /// </summary>
        private void ReleaseFFTData()
        {
            RealIn = null;
            RealOut = null;
            ImagOut = null;
            AmplOut = null;
            waveData = null;
        }

        /// <summary>
        /// Calls to this method are compiled only in DEBUG builds. It looks up the text for a
        /// waveOut error code in a 256-character buffer and traces it after the message.
        /// </summary>
        [Conditional("DEBUG")]
        private void DumpWaveErrorMessage(string message, int error)
        {
            StringBuilder sb = new StringBuilder(256);
            WaveOutput.waveOutGetErrorTextW(error, sb, 256);

            Trace.WriteLine(string.Format("{0} {1}", message, sb.ToString()));
        }

        /// <summary>
        /// Like the method above, it exists in DEBUG builds only and traces the message unchanged.
        /// </summary>
        [Conditional("DEBUG")]
        private void DumpDebugMessage(string message)
        {
            Trace.WriteLine(message);
        }
        // --------------------------------------

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // iSpeechTTS
            //
            this.ClientSize = new System.Drawing.Size(284, 264);
            this.Name = "iSpeechTTS";
            this.Load += new System.EventHandler(this.iSpeechTTS_Load);
            this.ResumeLayout(false);
        }
        #region --- Visual ---
        /// <summary>
        /// Action 0 opens playfile as a multimedia stream, sets up buffer 0 and the FFT arrays,
        /// computes once and starts visualtimer. Action 1 runs on each visualtimer tick, stopping
        /// the timer while it recomputes and restarting it after. Action 2 releases everything
        /// through Terminate. Any other value does nothing.
        /// </summary>
        private void showvisual(int action, string playfile)
        {
            if (action == 0) // start it
            {
                peakMeterCtrl1.SetRange(40, 70, 100);      // sets the range;
                peakMeterCtrl1.Start(33);
                _CopyWindowHandle = this.Handle;
                IMediaStream audioStream = null;
                _MediaStream = new MultimediaStream();
                int hr = _MediaStream.Initialize(
                        STREAM_TYPE.MSPLAY,
                        (int)STREAM_INIT_FLAGS.MSINIT_NOGRAPHTHREAD,
                        null);

                hr = _MediaStream.AddMediaStream(
                            null,
                            MSPurposeId.PrimaryAudio,
                            0,
                            out audioStream);
                MSStatus.ThrowExceptionForHR(hr);

                hr = _MediaStream.OpenFile(playfile,
                            (uint)AMMSOpenFile.FLAGS.AM_MMSF_NOGRAPHTHREAD);
                MSStatus.ThrowExceptionForHR(hr);

                _AudioStream = new MMAudioStream();
                hr = _AudioStream.SetMediaStream(audioStream);
                MSStatus.ThrowExceptionForHR(hr);

                _wfmt = new WaveFormat(_AudioStream.Format);
                _bufferSize = FFT.NextPowerOfTwo((uint)(_wfmt.BytesPerSecond * FFT_SPEED));
                CreateBuffers();
                AllocFFTData();
                _numSamples = 0;
                _numOutBuffers = 0;

                WaveBuffer wbuf = _waveBuffer[0];
                Interlocked.Increment(ref _numOutBuffers);
                ComputeFFT(wbuf);
                visualtimer.Start();
            }
            if (action == 1) // update it
            {
                try
                {
                    // After a failure here, visualtimer stays stopped, and Terminate runs before
                    // atimer is stopped too.
                    visualtimer.Stop();
                    if (_waveBuffer[0] != null)
                    {
                        AllocFFTData();
                        ComputeFFT(_waveBuffer[0]);
                        IntPtr ptrPos = _waveBuffer[0].AudioData;
                        long holdPos = (long)ptrPos + -2056;
                        _waveBuffer[0].AudioData = (IntPtr)holdPos;
                        lastaudioposition = (int)holdPos;
                    }
                    visualtimer.Start();
                }
                catch (Exception ex)
                {
                    Terminate();
                    atimer.Stop();
                    MessageBox.Show(ex.Message);
                }

            }
            if (action == 2)
            {
                Terminate();
            }
        }

        /// <summary>
        /// Each instance of this form has its own timer, and its constructor adds the Tick handler.
        /// </summary>
        private System.Windows.Forms.Timer atimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Runs on each visualtimer tick (51 ms) and asks showvisual for an update.
        /// </summary>
        private void HandleVisualTimer(object sender, EventArgs e)
        {
            showvisual(1, "");
        }
        #endregion Visual
        private void iSpeechTTS_Load(object sender, EventArgs e)
        {

        }

    }
}
