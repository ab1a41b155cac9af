// Stand-in for the Ernzo DirectShow multimedia streaming wrapper: MultimediaStream opens a WAV
// file, MMAudioStream gives its format and hands out its PCM in GetSampleData chunks, answering
// MS_S_ENDOFSTREAM (a success code other than 0) once all of it has been read.
using System;

namespace Ernzo.Windows.DirectShowLib.MMStreaming
{
    public interface IMediaStream { }

    public enum STREAM_TYPE { MSPLAY = 0 }

    public enum STREAM_INIT_FLAGS { MSINIT_NOGRAPHTHREAD = 1 }

    public class AMMSOpenFile
    {
        public enum FLAGS { AM_MMSF_NOGRAPHTHREAD = 1, AM_GETSAMPLE_RESETFIRST = 2 }
    }

    public static class MSPurposeId
    {
        public static readonly Guid PrimaryAudio = new Guid("A35FF56B-9FDA-11D0-8FDF-00C04FD9189D");
    }

    public static class MSStatus
    {
        public const int MS_S_ENDOFSTREAM = 0x40003;

        // HRESULTs: negative codes are failures; 0 and other positive codes are successes.
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0) { throw new Exception("Multimedia stream error 0x" + hr.ToString("X8")); }
        }
    }

    public class MultimediaStream : IDisposable
    {
        internal Stubs.WavFile Wav;

        private class AudioPart : IMediaStream
        {
            public MultimediaStream Owner;
        }

        public int Initialize(STREAM_TYPE streamType, int flags, object hwnd) { return 0; }

        public int AddMediaStream(object streamObject, Guid purposeId, int flags, out IMediaStream stream)
        {
            AudioPart part = new AudioPart();
            part.Owner = this;
            stream = part;
            return 0;
        }

        public int OpenFile(string fileName, uint flags)
        {
            Wav = Stubs.WavFile.Parse(System.IO.File.ReadAllBytes(fileName));
            return 0;
        }

        public void Dispose() { Wav = null; }

        internal static MultimediaStream OwnerOf(IMediaStream stream) { return ((AudioPart)stream).Owner; }
    }

    public class MMAudioStream : IDisposable
    {
        private MultimediaStream owner;
        private int position;

        public int SetMediaStream(IMediaStream stream)
        {
            owner = MultimediaStream.OwnerOf(stream);
            position = 0;
            return 0;
        }

        public Ernzo.Windows.WaveAudio.WaveFormat Format
        {
            get { return new Ernzo.Windows.WaveAudio.WaveFormat(owner.Wav.Channels, owner.Wav.SamplesPerSecond, owner.Wav.BitsPerSample); }
        }

        // Copies the next cbSize bytes at most to buffer and sets cbSize to the count copied.
        public int GetSampleData(IntPtr buffer, ref int cbSize, int flags, int timeout)
        {
            int count = Math.Min(cbSize, owner.Wav.Data.Length - position);
            if (count > 0) { System.Runtime.InteropServices.Marshal.Copy(owner.Wav.Data, position, buffer, count); }
            position += Math.Max(count, 0);
            cbSize = Math.Max(count, 0);
            return count > 0 ? 0 : MSStatus.MS_S_ENDOFSTREAM;
        }

        public void Dispose() { owner = null; }
    }
}
