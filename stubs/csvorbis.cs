// Stand-in for the csvorbis Ogg Vorbis decoder (namespace csvorbis): VorbisFile, Info and
// Decoder.OggToPCM, with the members MusicPlayer.cs calls. The decoding is done by NVorbis; its
// float samples are turned into 16-bit PCM bytes.
using System;
using System.IO;
using NVorbis;

namespace csvorbis
{
    public class Info
    {
        public int channels;
        public int rate;
    }

    public class VorbisFile
    {
        readonly VorbisReader _reader;
        float[] _samples = new float[0];

        public VorbisFile(string path)
        {
            _reader = new VorbisReader(File.OpenRead(path), true);
        }

        public Info getInfo(int link)
        {
            Info info = new Info();
            info.channels = _reader.Channels;
            info.rate = _reader.SampleRate;
            return info;
        }

        // Length of the stream in sample frames (samples per channel).
        public long pcm_total(int link)
        {
            return _reader.TotalSamples;
        }

        public void pcm_seek(long pos)
        {
            _reader.SamplePosition = pos;
        }

        // Decodes up to length bytes of interleaved PCM into buffer, 16-bit signed little-endian:
        // the one form MusicPlayer asks for. Returns the bytes written, 0 at end of stream.
        public int read(byte[] buffer, int length, int bigendianp, int word, int sgned, int[] bitstream)
        {
            int channels = _reader.Channels;
            int count = Math.Min(length, buffer.Length) / (2 * channels) * channels;
            if (_samples.Length < count)
                _samples = new float[count];
            int got = 0;
            int n = 1;
            while (got < count && n > 0)
            {
                n = _reader.ReadSamples(_samples, got, count - got);
                got += n;
            }
            for (int i = 0; i < got; i++)
            {
                int value = (int)Math.Round(Math.Max(-1f, Math.Min(1f, _samples[i])) * 32767f);
                buffer[2 * i] = (byte)value;
                buffer[2 * i + 1] = (byte)(value >> 8);
            }
            return got * 2;
        }

        internal void Close()
        {
            _reader.Dispose();
        }
    }

    public static class Decoder
    {
        // Writes the whole stream as 16-bit signed little-endian interleaved PCM.
        public static void OggToPCM(string oggFile, string pcmFile)
        {
            VorbisFile ogg = new VorbisFile(oggFile);
            byte[] buffer = new byte[8192];
            using (Stream output = File.Create(pcmFile))
            {
                int n;
                while ((n = ogg.read(buffer, buffer.Length, 0, 2, 1, null)) > 0)
                    output.Write(buffer, 0, n);
            }
            ogg.Close();
        }
    }
}
