// Stand-in for the Ernzo wave audio library (waveOut device, mixer, buffers), which drives Windows'
// sound device. There is none here: WaveOutDevice "plays" each added buffer for as long as its
// sound lasts and then hands it back to the notify handler with MM_WOM_DONE; WaveMixerDevice
// answers the mixer queries and keeps the mute and volume values that are set.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Ernzo.Windows.WaveAudio
{
    public interface IWaveDevice { }

    public interface IWaveNotifyHandler
    {
        void ProcessEvent(IWaveDevice waveDevice, int uMsg, WaveBuffer wbuf);
    }

    public enum WaveStatus { Closed, Stopped, Playing }

    public class WaveFormat
    {
        public readonly short Channels;
        public readonly int SamplesPerSecond;
        public readonly short BitsPerSample;

        public WaveFormat(short channels, int samplesPerSecond, short bitsPerSample)
        {
            Channels = channels; SamplesPerSecond = samplesPerSecond; BitsPerSample = bitsPerSample;
        }

        public WaveFormat(WaveFormat format) : this(format.Channels, format.SamplesPerSecond, format.BitsPerSample) { }

        public short BlockAlign { get { return (short)(Channels * BitsPerSample / 8); } }

        public int BytesPerSecond { get { return SamplesPerSecond * BlockAlign; } }
    }

    public class WaveBuffer : IDisposable
    {
        private IntPtr allocated = IntPtr.Zero;

        public IntPtr AudioData { get; set; }

        public int BufferLength { get; private set; }

        public void Allocate(int size)
        {
            allocated = Marshal.AllocHGlobal(size);
            AudioData = allocated;
            BufferLength = size;
        }

        public void Dispose()
        {
            if (allocated != IntPtr.Zero) { Marshal.FreeHGlobal(allocated); }
            allocated = IntPtr.Zero;
        }
    }

    public static class WaveOutStatus
    {
        // MMRESULT codes: 0 is success, any other value a failure.
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr != 0) { throw new Exception("Wave output error " + hr); }
        }
    }

    public class WaveOutput
    {
        public const int MM_WOM_OPEN = 0x3BB;
        public const int MM_WOM_CLOSE = 0x3BC;
        public const int MM_WOM_DONE = 0x3BD;

        [DllImport("winmm.dll")]
        public static extern int waveOutGetErrorTextW(int mmrError, StringBuilder pszText, int cchText);
    }

    public class WaveOutDevice : IWaveDevice, IDisposable
    {
        private IWaveNotifyHandler handler;
        private WaveFormat format;
        private bool playing;
        private WaveBuffer current;
        private readonly Queue<WaveBuffer> queue = new Queue<WaveBuffer>();
        private readonly Timer timer;

        public WaveOutDevice() { timer = new Timer(BufferDone); }

        public void SetNotifyHandler(IWaveNotifyHandler notifyHandler) { handler = notifyHandler; }

        public bool IsOpen() { return format != null; }

        /// <summary>
        /// Ignores deviceId and opens no device in this stub, unlike the real class, which opens a
        /// waveOut device in this format; here the format only sets how long each buffer takes to
        /// play.
        /// </summary>
        public int Open(int deviceId, WaveFormat waveFormat)
        {
            format = waveFormat;
            return 0;
        }

        public int GetId() { return 0; }

        /// <summary>
        /// Does nothing in this stub and always succeeds, whereas the real call prepares the
        /// buffer's header with the sound device.
        /// </summary>
        public int PrepareBuffer(WaveBuffer wbuf) { return 0; }

        public int UnprepareBuffer(WaveBuffer wbuf) { return 0; }

        public int AddBuffer(WaveBuffer wbuf)
        {
            lock (queue) { queue.Enqueue(wbuf); }
            PlayNext();
            return 0;
        }

        public int Start()
        {
            playing = true;
            PlayNext();
            return 0;
        }

        public WaveStatus GetDeviceStatus()
        {
            return format == null ? WaveStatus.Closed : playing ? WaveStatus.Playing : WaveStatus.Stopped;
        }

        private void PlayNext()
        {
            lock (queue)
            {
                if (!playing || current != null || queue.Count == 0) { return; }
                current = queue.Dequeue();
                timer.Change(current.BufferLength * 1000L / format.BytesPerSecond, Timeout.Infinite);
            }
        }

        private void BufferDone(object state)
        {
            WaveBuffer done;
            lock (queue) { done = current; current = null; }
            if (done != null && playing && handler != null) { handler.ProcessEvent(this, WaveOutput.MM_WOM_DONE, done); }
            PlayNext();
        }

        public void Dispose()
        {
            playing = false;
            format = null;
            timer.Dispose();
        }
    }

    public struct MixerCaps { }

    public struct MixerLineInfo
    {
        public int ComponentType;
        public int LineID;
    }

    public struct MixerLineControls
    {
        public int LineID;
        public int ControlType;
        public int NumControls;
        public int CbControl;
        public IntPtr DataArray;
    }

    public struct MixerControlDetails
    {
        public int ControlID;
        public int NumChannels;
        public int MultipleItems;
        public int CbDetails;
        public IntPtr DataArray;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tMIXERCONTROLW
    {
        public int cbStruct;
        public int dwControlID;
        public int dwControlType;
    }

    public struct tMIXERCONTROLDETAILS_BOOLEAN
    {
        public int fValue;
    }

    public struct tMIXERCONTROLDETAILS_SIGNED
    {
        public int lValue;
    }

    public enum MixerFlag { SetControlValue = 0, ComponentType = 3 }

    public static class MIXERCONTROL_CONTROLTYPE
    {
        public const int MUTE = 0x20010002;
        internal const int VOLUME = 0x50030001;
    }

    public class WaveMixerDevice : IDisposable
    {
        private bool open;
        // Each control's ID is its control type; the mixer starts unmuted at full volume.
        private readonly Dictionary<int, int> values = new Dictionary<int, int>
        {
            { MIXERCONTROL_CONTROLTYPE.MUTE, 0 }, { MIXERCONTROL_CONTROLTYPE.VOLUME, 0xFFFF }
        };

        /// <summary>
        /// Ignores the device and callback window and opens no mixer in this stub; it only records
        /// that Open was called.
        /// </summary>
        public int Open(int deviceId, int flags, IntPtr callbackWindow)
        {
            open = true;
            return 0;
        }

        public bool IsOpen() { return open; }

        /// <summary>
        /// Leaves caps unfilled in this stub, whereas the real mixer fills in the device's
        /// capabilities.
        /// </summary>
        public int GetDeviceCaps(ref MixerCaps caps) { return 0; }

        /// <summary>
        /// The line ID is just the requested component type in this stub, not one read from a mixer
        /// device.
        /// </summary>
        public int GetLineInfo(ref MixerLineInfo mli, int flags)
        {
            mli.LineID = mli.ComponentType;
            return 0;
        }

        public int GetLineControls(ref MixerLineControls mlc, int flags)
        {
            if (!values.ContainsKey(mlc.ControlType)) { return 1; }
            tMIXERCONTROLW control = new tMIXERCONTROLW();
            control.cbStruct = Marshal.SizeOf(typeof(tMIXERCONTROLW));
            control.dwControlID = mlc.ControlType;
            control.dwControlType = mlc.ControlType;
            Marshal.StructureToPtr(control, mlc.DataArray, false);
            return 0;
        }

        public int GetControlDetails(ref MixerControlDetails mcd, int flags)
        {
            if (!values.ContainsKey(mcd.ControlID)) { return 1; }
            Marshal.WriteInt32(mcd.DataArray, values[mcd.ControlID]);
            return 0;
        }

        public int SetControlDetails(ref MixerControlDetails mcd, int flags)
        {
            if (!values.ContainsKey(mcd.ControlID)) { return 1; }
            values[mcd.ControlID] = Marshal.ReadInt32(mcd.DataArray);
            return 0;
        }

        public void Dispose() { open = false; }
    }
}
