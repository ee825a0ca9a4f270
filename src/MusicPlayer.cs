using System;
using System.Windows.Forms;
using System.Threading;
using System.Security.AccessControl;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using csvorbis;
using System.IO;


public class MusicPlayer
{
    //
    // FIELDS
    //
    public enum AudioFormat
    {
        WAV,
        OGG,
        MP3,
    }

    private const int UPDATE_DELAY = 100; //Ideally 1/4 to 1/10 of runtime of a single buffer (so it won't overlap gaps)
    private const int STREAM_CHUNK  = 8192; //This is constant because it's only to decode a OGG Vorbis file chunk
     // Control volume levels. DirectSound goes from 0 to -10000, which is logarithmic.
    private const int VOLUME_NORMAL =  0;
    private const int VOLUME_START  = -2000; // Used at the start to control fades
    private const int VOLUME_SILENT = -3000; // DirectSound.Buffer.MinVolume == -10000


    // End of Constants
    private static bool _bStreaming = true;


    private int BUFSIZE = 4194304; //  4 MB buffer


    private bool _bFileOpened;
    private VorbisFile _stream;
    private System.IO.Stream _streamDecoded;
    private SecondaryBuffer _buffer;
    private BufferPositionNotify[] _notifyPos;
    private int _nLastSection;
    private int _nCurSection;
    private bool _bAlmostDone;
    private bool _bDone;
    private bool _bLoop;
    private AutoResetEvent _caughtEvent = null;
    private Notify _playbackNotify = null;
    public static MusicPlayer[] Playlist = null;
    public static int CurrentPlaylistIndex = -1;
    public Thread PlayingThread;
    private AudioFormat _format;
    public int DelayStart;
    public int DelayFade;
    private int _delayStep = 1;
    public string KeyName = "";
    private bool _isEndOfFade = false;
    //
    // PROPERTIES
    //

    public MusicPlayer()
    {
        _bFileOpened = false;
        _bAlmostDone = false;
        _bLoop = false;
        _bDone = true;
        PlayingThread = null;
        _delayStep = 1;
        DelayStart = 0;
        DelayFade = 0;
    }
    public int LastSection
    {
        get { return _nLastSection; }
        set { _nLastSection = value; }
    }
    private Device _device;
    public Device Device
    {
        get { return _device; }
    }
    private string _musicFileName;
    public string MusicFileName
    {
        get { return _musicFileName; }
        set { _musicFileName = value; }
    }
    public AudioFormat Format
    {
        get { return _format; }
    }
    public bool IsPlaying
    {
        get { return !_bDone; }
        // The value is stored inverted in the done flag, so assigning true marks playback as
        // playing.
        set { _bDone = !value; }
    }

    public SecondaryBuffer Buffer
    {
        get { return _buffer; }
        set { _buffer = value; }
    }
    public int Volume
    {
        get
        {
            if (_buffer != null)
                return _buffer.Volume;
            else
                return VOLUME_NORMAL;
        }

        set
        {
            if (_buffer != null)
            {

                // DirectSound volume is in hundredths of a decibel. Values are clamped to
                // VOLUME_SILENT..VOLUME_NORMAL (-3000..0), not to the full -10000 floor.
                if (value < VOLUME_SILENT)
                    _buffer.Volume = VOLUME_SILENT;
                else if (value > VOLUME_NORMAL)
                    _buffer.Volume = VOLUME_NORMAL;
                else
                    _buffer.Volume = value;
            }
        }
    }
    public bool IsEndOfFade
    {
        get { return _isEndOfFade; }
        set { _isEndOfFade = value; }
    }
    public bool IsUsableBuffer
    {
        get
        {
            if (_buffer == null)
                return false;
            try
            {
                // Status can throw on a released buffer, so any exception also counts as unusable.
                if (_buffer.Disposed || _buffer.Status.Terminated || _buffer.Status.BufferLost)
                    return false;
            }
            catch { return false; }
            return true;
        }
    }
    //
    // METHODS
    //
    /// <summary>
    /// Set the music volume.
    /// </summary>
    /// <param name="fracVolume">From 0.0 (mute) to 1.0 (full volume)</param>
    public void SetVolume(float fracVolume)
    {
        if (fracVolume > 1)
            Volume = VOLUME_NORMAL;
        else if (fracVolume < 0)
            Volume = VOLUME_SILENT;
        else
            Volume = (int)((1.0f - fracVolume) * VOLUME_SILENT);
    }

    public float GetVolume()
    {
        if (_buffer != null)
        {
            // The inverse of SetVolume: -1500 gives 1 - (-1500 / -3000) = 0.5.
            return 1.0f - (Volume / (float)VOLUME_SILENT);
        }
        return 0.0f;
    }

    public void SetFade(int fade)
    {
        if (fade != 0)
        {
            // Gives the volume change per 100 ms tick needed to cover the range down to
            // VOLUME_SILENT in the fade time. For example, at volume 0 with fade 2000 there are 20
            // ticks, so the step is 3000 / 20 = 150. The step is never less than 1.
            float tmpStep = Math.Abs((Volume - VOLUME_SILENT) / (fade / 100.0f));

            if (tmpStep < 1)
                _delayStep = 1;
            else
                _delayStep = (int)tmpStep;
            DelayStart = 0;
            DelayFade = fade;
            // Resets any start delay, keeping the fade length and its sign.
            _isEndOfFade = false;
        }
    }
    public bool Open(Device device, String filename, bool delayRead)
    {
        bool ret = false;
        _musicFileName = filename; // for delayed (second thread) reads.

        // Remembers the first device given, so a later deferred open from Play has a device to
        // use.
        if (_device == null) _device = device;

        if (delayRead)
            return true;

        if (_bStreaming)
        {
            ret = _openOGGStreaming(device, filename);
        }
        else
        {
            ret = _openOGGDecoded(device, filename);
        }
        _isEndOfFade = false;
        // Notification setup only runs when a file was actually opened into a stream. A failure
        // during setup is ignored and leaves ret unchanged.
        if (ret && (_stream != null || _streamDecoded != null))
        {
            if (!IsUsableBuffer)
                return false;
            try
            {
                Volume = VOLUME_NORMAL;
                _caughtEvent = new AutoResetEvent(false);
                _notifyPos = new BufferPositionNotify[2];
                _notifyPos[0].Offset = 0;
                _notifyPos[0].EventNotifyHandle = _caughtEvent.Handle;
                // One notification at the start of the buffer and one at BUFSIZE, the start of its
                // second half. Both signal the same event, so waits wake at each half boundary.
                _notifyPos[1].Offset = BUFSIZE;
                _notifyPos[1].EventNotifyHandle = _caughtEvent.Handle;
                _playbackNotify = new Notify(_buffer);
                _playbackNotify.SetNotificationPositions(_notifyPos, 2);
            }
            catch
            {
            }
        }
        _device = device;
        return ret;
    }
    static BufferDescription _getBufferDesc()
    {
        const BufferDescriptionFlags flags =
          BufferDescriptionFlags.ControlVolume |
           BufferDescriptionFlags.GetCurrentPosition2 | BufferDescriptionFlags.ControlPositionNotify;
        BufferDescription ret = new BufferDescription();
        ret.Flags = flags;
        ret.ControlVolume = true;
        ret.CanGetCurrentPosition = true;
        ret.ControlPositionNotify = true;
        return ret;
    }
    static BufferDescription _getBufferDesc_old()
    {
        const BufferDescriptionFlags flags =
          BufferDescriptionFlags.ControlVolume | BufferDescriptionFlags.ControlFrequency |
           BufferDescriptionFlags.GetCurrentPosition2 | BufferDescriptionFlags.ControlPositionNotify;
        BufferDescription ret = new BufferDescription();
        ret.Flags = flags;
        ret.ControlFrequency = true;
        ret.ControlVolume = true;
        ret.CanGetCurrentPosition = true;
        ret.ControlPositionNotify = true;
        return ret;
    }
    /// <summary>
    /// Open OGG Vorbis file and fills it to the entire buffer in RAM
    /// WARNING: Do NOT use OGG Vorbis files if you are using dual thread mode and playlist. Massive dropouts.
    /// </summary>
    /// <param name="device"></param>
    /// <param name="filename"></param>
    private bool _openOGGDecoded(Device device, string filename)
    {
        BufferDescription desc = _getBufferDesc();
        if (filename.ToLower().EndsWith(".ogg"))
        {
            _format = AudioFormat.OGG;
            // File stream
            string tmpFilename = filename.Replace(".ogg", ".pcm");
            if (!File.Exists(tmpFilename))
            {
                Decoder.OggToPCM(filename, tmpFilename);
            }

            VorbisFile v = new VorbisFile(Global.ExtractWadItem(filename));
            csvorbis.Info vInfo = v.getInfo(-1);

            // Force conversion to integer and use .pcm as a temp decoded filesystem file
            WaveFormat waveFormat = new WaveFormat();
            waveFormat.Channels = (short)vInfo.channels;
            waveFormat.BitsPerSample = 16; // Set 16 bit to it fits our floats()
            waveFormat.SamplesPerSecond = vInfo.rate;
            waveFormat.AverageBytesPerSecond = waveFormat.SamplesPerSecond * waveFormat.Channels * (waveFormat.BitsPerSample / 8);
            waveFormat.BlockAlign = (short)(waveFormat.Channels * (waveFormat.BitsPerSample / 8));
            waveFormat.FormatTag = WaveFormatTag.Pcm;
            // Create a buffer of to double the max stream chunk
            int bufSizeBytes = BUFSIZE * 2;
            byte[] buf = new byte[bufSizeBytes];

            _streamDecoded = File.OpenRead(tmpFilename);
            
            // Preloads both halves from the start of the .pcm file. A shorter file leaves the rest
            // of the buffer as zeros.
            _streamDecoded.Read(buf, 0, bufSizeBytes);

            // Create a secondary sound buffer with this format
            desc.Format = waveFormat;
            desc.BufferBytes = bufSizeBytes;
            _buffer = new SecondaryBuffer(desc, device);
            _buffer.Write(0, buf, LockFlag.None);
        }
        else if (filename.ToLower().EndsWith(".wav"))
        {
            _format = AudioFormat.WAV;
            _buffer = new SecondaryBuffer(filename, desc, device);
            _stream = null;
            _streamDecoded = null;
        }
        else //mp3
        {
            return false;
        }
        _nCurSection = 0;
        _nLastSection = 0;
        _bFileOpened = true;
        _device = device;
        return _bFileOpened;
    }

    /// <summary>
    /// Open OGG Vorbister audio stream and fill buff as needed
    /// </summary>
    /// <param name="device"></param>
    /// <param name="filename"></param>
    private bool _openOGGStreaming(Device device, string filename)
    {
        BufferDescription desc = _getBufferDesc();
        if (filename.ToLower().EndsWith(".ogg"))
        {
            _format = AudioFormat.OGG;
            // File stream
            _stream = new VorbisFile(Global.ExtractWadItem(filename));
            _streamDecoded = null;

            csvorbis.Info vInfo = _stream.getInfo(-1);

            WaveFormat waveFormat = new WaveFormat();
            waveFormat.Channels = (short)vInfo.channels;
            waveFormat.BitsPerSample = 16; // Set 16 bit to it fits our floats()
            waveFormat.SamplesPerSecond = vInfo.rate;
            waveFormat.AverageBytesPerSecond = waveFormat.SamplesPerSecond * waveFormat.Channels * (waveFormat.BitsPerSample / 8);
            waveFormat.BlockAlign = (short)(waveFormat.Channels * (waveFormat.BitsPerSample / 8));
            waveFormat.FormatTag = WaveFormatTag.Pcm;
            // Create a buffer of to double the max stream chunk
            int bufSizeBytes = (int)_stream.pcm_total(0) * 4; 
            // Note: the last iteration is always clipped since the chunks don't line up
            // The offset is about 3.9 (4) bytes per byte chunk read.
            byte[] buf = new byte[STREAM_CHUNK];

            // Create a secondary sound buffer with this format
            desc.Format = waveFormat;
            desc.BufferBytes = bufSizeBytes;
            int i, pln=0;
            if (_buffer == null)
            {// Bug fix with trying to recreate buffer in syncro update thread while disposing it at the same time in the main
                try
                {
                    _buffer = new SecondaryBuffer(desc, device);
                }
                catch { return false; }
            }
            else
            {
                // Locked on the old buffer object so that another thread locking it cannot
                // interleave with the replacement.
                lock (_buffer)
                {
                    try
                    {
                        _buffer = new SecondaryBuffer(desc, device);
                    }
                    catch { return false; }
                }
            }
            try {
                i = 1; // Read loop results, -1 Error, 0 EOF, # SOmething
                pln = 0;// Play length in bytes
                int bytesread = 256;
                while (i != 0)
                {
                    // The arguments are the buffer, the byte count, little-endian (0), 2-byte
                    // words and signed samples (1). The return value is -1 on error, 0 at end of
                    // stream, and otherwise the bytes decoded. Each chunk is written at the
                    // running byte offset pln.
                    i = _stream.read(buf, bytesread, 0, 2, 1, null);
                    if (i > 0)
                    {
                        bytesread = i;
                        byte[] chunk = new byte[i];
                        Array.Copy(buf, chunk, i);
                        _buffer.Write(pln, chunk, LockFlag.None);
                        pln += i;
                    }
                }
            }catch(Exception e){
                // On a decode error, whatever has been written so far is kept, and the end offset
                // records how far it got.
                _nLastSection = (pln - 1);
                string nm = e.Message;
            }
            // Offset of the last byte written. An empty stream gives -1.
            _nLastSection = (pln - 1);
            
        }
        else if (filename.ToLower().EndsWith(".wav"))
        {
            _format = AudioFormat.WAV;
            _buffer = new SecondaryBuffer(Global.GetWadItem(filename), desc, device);
            _stream = null;
            _streamDecoded = null;
        }
        else //mp3
        {
            return false;
        }
        _nCurSection = 0;
        _bFileOpened = true;
        _isEndOfFade = false;
        _device = device;
        if (IsUsableBuffer && _bFileOpened)
            return true;
        return false;
    }

    /// <summary>
    /// Plays the buffer. Use this method after Open() is done.
    /// </summary>
    /// <param name="loop">Play music in loop or simply stops after playback is done</param>
    public void Play(bool loop)
    {
        Play(loop, 0, 0);
    }

    /// <summary>
    /// Plays with an optional start delay and fade, both in milliseconds. A positive fade fades in
    /// from silence and a negative fade fades out, so -2000 fades out over two seconds.
    /// </summary>
    public void Play(bool loop, int delay, int fade)
    {
        // Open with delayRead stores only the file name, so the real open happens here on first
        // play. A null name or a failed open returns without playing.
        if (!_bFileOpened)
        {
            bool openFailed = true;
            if (_musicFileName != null)
                openFailed = !Open(_device, _musicFileName, false);
            if (openFailed)
                return;
        }
        _bLoop = loop;
        _bDone = false;
        _bAlmostDone = false;

        SetFade(fade);

        DelayStart = delay;
        // Playback starts only when there is no start delay. With a delay, nothing starts here,
        // and the countdown is left to UpdateThread.
        if (DelayStart == 0) //No delay
        {
            if (DelayFade > 0) //We delay our volume, but not silent playback
                Volume = VOLUME_SILENT;
            else if (DelayFade < 0) //We delay and want the music to play at full volume at the end
                Volume = VOLUME_NORMAL;

            if (_stream == null && _streamDecoded == null) //WAV
            {
                // A WAV buffer that is already playing is stopped and cloned on the device, so the
                // sound restarts from offset 0.
                if (_buffer.Status.Playing) //Don't know how to retrigger cleanly with just reset. This works nice tho
                {
                    _buffer.Stop();
                    _buffer = _buffer.Clone(_device);
                }
                _buffer.Play(0, BufferPlayFlags.Default);
            }
            else // Ogg
            {
                _buffer.Play(0, _bLoop ? BufferPlayFlags.Looping : BufferPlayFlags.Default);
                if (IsPlaying)
                {
                    // The decoded (.pcm) path runs its refill loop on a separate thread. The
                    // streaming path runs UpdateThread on the calling thread and blocks until that
                    // loop exits.
                    if (_stream == null) //use thread if doing mem based
                    {
                        PlayingThread = new Thread(new ThreadStart(this.UpdateThread));
                        PlayingThread.Priority = ThreadPriority.Normal;
                        PlayingThread.Start();
                    }
                    else
                        UpdateThread();  //Note nothing runs below this till this thread is done with its main while loop
                }
            }
        }
    }
    public void KillThread()
    {
        try
        {
            if (PlayingThread != null)
            {
                PlayingThread.Interrupt();
                PlayingThread.Abort();
            }
        }
        catch { }
        try
        {
            // Wakes a thread blocked in WaitOne so it does not sit out its timeout.
            _caughtEvent.Set();
        }
        catch { }
    }
    public void Close()
    {
        _bFileOpened = false;
    }
    public void Stop()
    {
        try
        {
            _buffer.Stop();
        }
        catch { }
        _bDone = true;
        KillThread();

        // The decoded stream is only closed while a file is open. Close only clears the flag and
        // leaves the stream open.
        if (_bFileOpened)
        {
            if (_streamDecoded != null)
                _streamDecoded.Close();
        }
    }
    public void UpdateThread() //For dual threading
    {
        // Ticks every UPDATE_DELAY (100 ms) until playback is done, a fade has ended, or the
        // buffer becomes unusable.
        while (IsPlaying && !_isEndOfFade && IsUsableBuffer)
        {
            if (DelayStart > 0)
            {
                // A start delay of 250 takes three ticks: 150, 50, then -50, which is clamped to 0
                // before Play is called again.
                DelayStart -= UPDATE_DELAY;
                if (DelayStart <= 0)
                {
                    DelayStart = 0;
                    Play(_bLoop, DelayStart, DelayFade);
                }
            }
            else
            {
                if (DelayFade > 0)
                {
                    // Fade-in raises the volume by one step per tick and snaps to full volume when
                    // the remaining time runs out.
                    DelayFade -= UPDATE_DELAY;
                    if (DelayFade <= 0)
                    {
                        DelayFade = 0;
                        Volume = VOLUME_NORMAL;
                    }
                    else
                        Volume += _delayStep;
                }
                else if (DelayFade < 0)
                {
                    // Fade-out counts up toward zero from a negative length. At zero the music is
                    // silenced, stopped, and the thread loop ends.
                    DelayFade += UPDATE_DELAY;
                    if (DelayFade >= 0)
                    {
                        DelayFade = 0;
                        Volume = VOLUME_SILENT;
                        _isEndOfFade = true;
                        Stop();
                        return;
                    }
                    else
                        Volume -= _delayStep;
                }

                Update();
                // An extra wait during a fade, making each fading tick up to two UPDATE_DELAY
                // waits long.
                if (DelayFade != 0 && _caughtEvent != null)
                    _caughtEvent.WaitOne(UPDATE_DELAY, false);
                try
                {
                    // This wait also wakes early when a buffer-half notification fires or when
                    // KillThread sets the event.
                    _caughtEvent.WaitOne(UPDATE_DELAY, true);
                    Application.DoEvents();
                }catch {  return; } // happens when it advances to next playlist here
            }
        }
    }
    public void Update() //iPod mode, not really using as it goes by itself
    {
        if (Format == AudioFormat.OGG)
        {
            if (DelayStart == 0) //No update if we are delaying playback
            {
                if (_bStreaming)
                {
                    // In streaming mode the whole track is already in the buffer, so a buffer that
                    // is no longer playing means the track has ended.
                    if (_buffer.Status.Terminated || (_buffer.Status.Playing != true))
                    {
                        _bDone = true;
                        Volume = VOLUME_SILENT;
                        Stop();
                    }
                    else if (_buffer.Status.BufferLost)
                    {
                        _buffer.Restore();
                    }
                } 
                else 
                {
                    _updateOGGDecoded();
                }
            }
        }else if (DelayFade == 0)
        {
            KillThread();
        }
    }
    private void _updateOGGDecoded() //No WaitHandler or Playback Position Notification(s)
    {
        int wp; // Write position = ignored in our case
        _buffer.GetCurrentPosition(out _nCurSection, out wp);
        // Reduces the play cursor to the half being played: 0 or BUFSIZE.
        if (_nCurSection < BUFSIZE) _nCurSection = 0; else _nCurSection = BUFSIZE; // Second buffer half
        // A change of half means the other half has just finished playing, so it is refilled at
        // _nLastSection while the new half plays.
        if (_nCurSection != _nLastSection)
        {
            if (_bDone && !_bLoop)
            {
                Stop();
            }
            if (_bAlmostDone && !_bLoop)
            {
                _bDone = true;
            }
            {
                int bufsectionsize = BUFSIZE; // detachfrom actual stream size
                byte[] tmpbuf = new byte[bufsectionsize];
                int i = _streamDecoded.Read(tmpbuf, 0, bufsectionsize);
                // When looping, reaching the end rewinds and refills from the start. Without
                // looping, the half is filled with silence and the end is flagged, so the next
                // switch marks done and the one after that stops.
                if (i == 0 && _bLoop)
                {
                    _streamDecoded.Seek(0, SeekOrigin.Begin);  // Reset stream thus loop the file
                    i = _streamDecoded.Read(tmpbuf, 0, bufsectionsize);
                } else if (i == 0 && !_bLoop)
                {
                    while (i < bufsectionsize)
                        tmpbuf[i++] = 0;
                    _bAlmostDone = true;
                }
                _buffer.Write(_nLastSection, tmpbuf, LockFlag.None);
                _nLastSection = _nCurSection;
            }
        }
    }
    private void _updateOGGDecodedV1() //No WaitHandler or Playback Position Notification(s)
    {
        int wp; // Write position = ignored in our case
        _buffer.GetCurrentPosition(out _nCurSection, out wp);
        if (_nCurSection < BUFSIZE) _nCurSection = 0; else _nCurSection = BUFSIZE; // Second buffer half
        if (_nCurSection != _nLastSection)
        {
            if (_bDone && !_bLoop)
            {
                Stop();
            }
            if (_bAlmostDone && !_bLoop)
            {
                _bDone = true;
            }
            {
                int bufsamples = BUFSIZE; // detachfrom actual stream size
                byte[] tmpbuf = new byte[bufsamples];
                int i = _streamDecoded.Read(tmpbuf, 0, bufsamples);
                if (i == 0)
                {
                    if (!_bLoop)
                        while (i < bufsamples)
                            tmpbuf[i++] = 0;
                    _bAlmostDone = true;
                }
                _buffer.Write(_nLastSection, tmpbuf, LockFlag.None);
                _nLastSection = _nCurSection;
            }
        }
    }
    private void _updateOGGStreaming() //No WaitHandler or Playback Position Notification(s)
    {
        int wp; // Write position = ignored in our case
        _buffer.GetCurrentPosition(out _nCurSection, out wp);
        if (_nCurSection < BUFSIZE) _nCurSection = 0; else _nCurSection = BUFSIZE; // Second buffer half
        if (_nCurSection != _nLastSection)
        {
            if (_bDone && !_bLoop)
            {
                Stop();
            }
            else
            {
                if (_bAlmostDone && !_bLoop)
                {
                    _bDone = true;
                }
                int i = 1; //How many bytes read + loop counter
                int plen = 0; // Section of buffer writing counter
                int bufsamples = BUFSIZE; //Buffer size

                byte[] samples = new byte[STREAM_CHUNK];
                // Decodes 8 KB chunks into the finished half until it is full or the stream ends.
                // The tail of a short chunk is zeroed so that no stale samples play.
                while (i != 0 && plen < bufsamples)
                {
                    i = _stream.read(samples, STREAM_CHUNK, 0, 2, 1, null); //16bit, signed
                    if (i > 0)
                    {
                        int j = i;
                        while (samples.Length > j)	//fill extra space with 0 or $80 is passed length of read
                            samples[j++] = 0;
                        _buffer.Write(_nLastSection + plen, samples, LockFlag.None);
                        plen += i;
                    }
                }
                if (i == 0 && _bLoop)
                {
                    i = 1; //How many bytes read + loop counter
                    _stream.pcm_seek(0);
                    while (i != 0 && plen < bufsamples)
                    {
                        i = _stream.read(samples, STREAM_CHUNK, 0, 2, 1, null); // Force 16bit output since it's our other option
                        _buffer.Write(_nLastSection + plen, samples, LockFlag.None);
                        plen += i;
                    }
                }
                else if (i == 0 && !_bLoop)
                {
                    int j = plen;
                    int plen_cap = STREAM_CHUNK; // Loop 8K at a time
                    // Pads the rest of the half with silent 8 KB writes. The last write is capped
                    // so that it does not pass BUFSIZE.
                    while (plen < bufsamples) // while play length is less than buffer size, write out buffer
                    {
                        while (j < plen_cap) // Fill silence
                        {
                            samples[j] = 0;
                            j++;
                        }
                        _buffer.Write(_nLastSection + plen, samples, LockFlag.None);
                        plen += plen_cap;
                        j = 0;
                        int rem = bufsamples - plen; // Overwite bytes that we don't actually need
                        if (rem < plen_cap)
                            plen_cap = rem;
                    }
                    _bAlmostDone = true;
                }
                _nLastSection = _nCurSection;
            }
        }
    }
    private void _updateOGGStreamingV1() //No WaitHandler or Playback Position Notification(s)
    {
        int wp; // Write position = ignored in our case
        _buffer.GetCurrentPosition(out _nCurSection, out wp);
        if (_nCurSection < BUFSIZE) _nCurSection = 0; else _nCurSection = BUFSIZE; // Second buffer half
        if (_nCurSection != _nLastSection)
        {
            if (_bDone && !_bLoop)
            {
                Stop();
            }
            if (_bAlmostDone && !_bLoop)
            {
                _bDone = true;
            }
            int bufsamples = BUFSIZE; //Buffer size

            byte[] samples = new byte[STREAM_CHUNK];
            int i = _stream.read(samples, STREAM_CHUNK, 0, 2, 1, null); //16bit, signed
            if (i == 0 || i < STREAM_CHUNK)
            {
                if (!_bLoop)
                {
                    int j = i;
                    if (i < STREAM_CHUNK)
                        i = 0;
                    while (i < bufsamples) // while play length is less than buffer size, write out buffer
                    {
                        while (j < STREAM_CHUNK) // Fill null
                        {
                            samples[j] = 0;
                            j++;
                        }
                        _buffer.Write(_nLastSection + i, samples, LockFlag.None);
                        i += STREAM_CHUNK;
                        j = 0;
                    }
                }
                _bAlmostDone = true;
            }
            else
            {
                int bytes_read = i; // How many bytes read + loop counter
                _buffer.Write(_nLastSection, samples, LockFlag.None); //Fill out chunk since we know we have a valid section
                while (bytes_read != 0 && i < bufsamples)
                {
                    bytes_read = _stream.read(samples, STREAM_CHUNK, 0, 2, 1, null); // Force 16bit output since it's our other option
                    _buffer.Write(_nLastSection + i, samples, LockFlag.None);
                    i += bytes_read;
                }
            }
            _nLastSection = _nCurSection;
        }
    }
    public void Dispose()
    {
        Stop();
        // The Notify object is built on the buffer, so it is disposed before the buffer. Stop runs
        // first so that no thread is still using either.
        if (_playbackNotify != null && (_playbackNotify.Disposed == false)) _playbackNotify.Dispose();
        if (_buffer != null && (_buffer.Disposed == false)) _buffer.Dispose();
    }
}
