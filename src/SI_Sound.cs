/*
 * Plays named sounds and a looping music playlist through one DirectSound device bound to a window
 * control. Each sound is a MusicPlayer stored under its key; WAV players count as sound effects
 * and all others as music, and two static switches mute or unmute each group. Callers load sounds
 * with AddSoundBuffer before SoundBegin, AdjustSound or SoundEnd can find them. For music,
 * AddTrackToPlaylist fills the static MusicPlayer.Playlist, and StartPlaylist starts a background
 * thread that calls StartNextTrack in a loop. The playlist, its index, the current track and the
 * thread are static, so they are shared by every instance.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

using Microsoft.DirectX.DirectSound;

using System.Xml.XPath;

public class SI_Sound
{
	//································································
	//
	// Constant values.
	//
	//································································

	const int BUFSIZE = 65536 * 10;

	/// <summary>
	/// The sentinel that the SoundBegin and AdjustSound overloads pass to mean "leave unchanged".
	/// </summary>
	public const int NO_VALUE = -1;

	//································································

	//································································
	//
	// Member Variables
	//
	//································································

	Control _control;

    /// <summary>
    /// The on/off switches are static, so setting a property on one instance changes behaviour for
    /// every instance.
    /// </summary>
    static bool IS_SOUNDFX_TURNED_ON = true;
    static bool IS_MUSIC_TURNED_ON = true;

    /// <summary>
    /// Set false when device setup fails or a load throws; most public methods then return at once.
    /// A later successful constructor sets it back to true.
    /// </summary>
    public static bool IS_SOUND_AVAILABLE = true;


    //································································

    Device _device = null;

	/// <summary>
	/// Maps each key name to its MusicPlayer; only players whose Open succeeded are added.
	/// </summary>
	Hashtable _bufferList = null;

    IAsyncResult _asynchResult = null;

    //································································

	//································································
	//
    // Member Functions
    //
    //································································

    public SI_Sound(Control control)
    {
        // Created before the try so that the lookups in the other methods have a table even if
        // device setup fails.
        _bufferList = new Hashtable();

        try
        {
            _device = new Device();
            _control = control;

            _device.SetCooperativeLevel
            (
                control,
                CooperativeLevel.Priority
            );

            IS_SOUND_AVAILABLE = true;
        }
        catch
        {
            // Any failure here leaves sound unavailable; if the Device constructor itself threw,
            // _device stays null.
            IS_SOUND_AVAILABLE = false;
        }
    }

    //································································

    public bool IsSoundFXTurnedOn
    {
        get
        {
            return IS_SOUNDFX_TURNED_ON;
        }

        set
        {
            // The static value is written first because SilenceAllSoundFX reads it to pick the
            // volume it applies to loaded effects.
            SI_Sound.IS_SOUNDFX_TURNED_ON = value;

            SilenceAllSoundFX(IS_SOUNDFX_TURNED_ON);
        }
    }

    //································································

    public bool IsMusicTurnedOn
    {
        get
        {
            return IS_MUSIC_TURNED_ON;
        }

        set
        {
            // Like the effects switch, this also starts or stops the playlist through
            // SilenceAllMusic.
            SI_Sound.IS_MUSIC_TURNED_ON = value;

            SilenceAllMusic(IS_MUSIC_TURNED_ON);
        }
    }

    //································································

    bool _isSoundFX(MusicPlayer buffer)
    {
        // Only the WAV format counts as a sound effect; every other format is treated as music.
        bool rtn =

            buffer.Format == MusicPlayer.AudioFormat.WAV;

        return rtn;
    }

    //································································

    public void SilenceAllMusic()
    {
        SilenceAllMusic(false);
    }
    //································································

    public void SilenceAllMusic(bool bTurnOn)
    {
        if (_bufferList == null) return;

        // Volume is either 0.0 (muted) or 1.0 (full); there are no values in between.
        float volume = 0.0f;

        if (bTurnOn)
        {
            volume = 1.0f;
        }

        // Errors while changing music volumes are swallowed so that the playlist step below still
        // runs.
        try {
            foreach (MusicPlayer buffer in _bufferList.Values)
            {
                if (!_isSoundFX(buffer))
                {
                    buffer.SetVolume(volume);
                }
            }
        }
        catch { }



        if (bTurnOn)
        {
            // Turning music on starts the playlist with no delay, but only when no thread
            // reference is held.
            if (_playlistThread == null)
            {
                StartPlaylist(0);
            }
            
        }
        else
        {
            StopPlaylist(0);
        }
    }

    //································································

    public void SilenceAllSoundFX()
    {
        SilenceAllSoundFX(false);
    }
    //································································

    public void SilenceAllSoundFX(bool bTurnOn)
    {
        if (_bufferList == null)  return;

        float volume = 0.0f;

        if (bTurnOn)
        {
            volume = 1.0f;
        }

        foreach (MusicPlayer buffer in _bufferList.Values)
        {
            if (_isSoundFX(buffer))
            {
                buffer.SetVolume(volume);
            }
        }
    }


    //································································

    MusicPlayer _getBuffer(string keyName)
    {
        // The Hashtable indexer returns null for a key it does not hold, so callers must check for
        // null.
        MusicPlayer buffer = (MusicPlayer)_bufferList[keyName];

        return buffer;
    }

    //································································

    delegate void DelegateSoundBuffer(string keyName, bool doLoop, int delayStart, int delayFade);

	//································································

	void _beginBuffer(string keyName, bool doLoop, int delayStart, int delayFade)
	{
        // Guards against starting playback after Dispose has released the device.
        if (_device == null 
            || 
            _device.Disposed)
        {
            return;
        }

        MusicPlayer buffer = _getBuffer(keyName);

        if (buffer != null)
        {
            bool bIsOff = false;

            if (_isSoundFX(buffer))
            {
                if (!IsSoundFXTurnedOn)
                {
                    bIsOff = true;
                }
            }
            else
            {
                if (!IsMusicTurnedOn)
                {
                    bIsOff = true;
                }
            }

            // If the sound's group is switched off, a sound that is already playing is muted
            // rather than stopped, and one that is not playing is not started.
            if (bIsOff)
            {
                if (buffer.IsPlaying)
                {
                    buffer.SetVolume(0.0f);
                }
            }
            else
            {
                buffer.Play(doLoop, delayStart, delayFade);
            }
        }
	}

	//································································

	public bool AddSoundBuffer(string keyName, string filename)
	{
		return AddSoundBuffer(keyName, filename, false);
	}

	//································································

	public bool AddSoundBuffer(string keyName, string filename, bool delayOpening)
	{
        bool rtn = false;

		if (!IS_SOUND_AVAILABLE)
		{
            return rtn;
		}

        try
        {
            // A duplicate key returns false and leaves the existing player unchanged without
            // opening the file.
            if (!_bufferList.ContainsKey(keyName))
            {
                MusicPlayer buffer = new MusicPlayer();

                // The player is stored only if Open reports success.
                rtn = buffer.Open(_device, filename, delayOpening);
                if (rtn)
                {
                    buffer.KeyName = keyName;

                    _bufferList.Add(keyName, buffer);
                }
            }
        }
        catch
        {
            // An exception while loading switches sound off for the whole class, not just this
            // key.
            IS_SOUND_AVAILABLE = false;
        }

        return rtn;
	}

	//································································

    public bool SoundExists(string keyName)
    {
        return SoundExists(keyName, false);
    }

    //································································

    public bool SoundExists(string keyName, bool hasValue)
    {
        // With hasValue true the key must also map to a non-null player; with false, the key alone
        // is enough.
        if (_bufferList.ContainsKey(keyName))
        {
            if (hasValue)
            {
                if (_bufferList[keyName] != null)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    //································································

    public void AddTrackToPlaylist(string keyName)
    {
        if (!IS_SOUND_AVAILABLE)
        {
            return;
        }

        // An unknown key gives null, and that null is still added; when StartNextTrack reaches it,
        // it returns false and the playlist thread ends.
        MusicPlayer buffer =  _getBuffer(keyName);


        if (MusicPlayer.Playlist == null)
        {
            MusicPlayer.Playlist = new MusicPlayer[]{ buffer};
            return;
        }

        // The array grows by one and the old entries are copied; with 2 tracks, a new array of 3
        // is made and the new track goes at index 2.
        MusicPlayer[] list1 = new MusicPlayer[MusicPlayer.Playlist.Length + 1];

        int index = 0;

        for (; index < MusicPlayer.Playlist.Length; index++)
        {
            list1[index] = MusicPlayer.Playlist[index];
        }


        list1[index] = buffer;

        MusicPlayer.Playlist = list1;
    }

    //································································

    public void ClearPlaylist()
    {
        // Nulling the playlist makes the loop in PlaylistThread and the checks in StartNextTrack
        // end playback.
        MusicPlayer.Playlist = null;

        _nextTrack = null;
    }

    //································································

    public void StopPlaylist(int fade)
    {
        try
        {
            // If no thread exists, the call on null throws and the catch ignores it, so this is
            // harmless to call at any time.
            _playlistThread.Abort();
        }
        catch { }

        _playlistThread = null;
    }

    //································································

    public void StartPlaylist(int delay)
    {
        if (MusicPlayer.Playlist == null || !IS_SOUND_AVAILABLE)
        {
            return;
        }

        if (!SI_Sound.IS_MUSIC_TURNED_ON)
        {
            return;
        }

        // Any running playlist thread is aborted first, so each call starts a fresh thread.
        StopPlaylist(0);

        _nextTrack = null;

        // Set to -1 so that the first increment in StartNextTrack lands on index 0.
        MusicPlayer.CurrentPlaylistIndex = -1;

        // The delay is used only once, before the first track, and then reset to zero.
        _playlistDelay = delay;

        if (_playlistThread == null
            ||
            !_playlistThread.IsAlive
            ||
            _playlistThread.ThreadState == ThreadState.Aborted
            )
        {
            _playlistThread = new Thread(new ThreadStart(PlaylistThread));

            _playlistThread.Priority = ThreadPriority.Normal;

            _playlistThread.Start();
        } 
    }

    //································································

    static public void PlaylistThread()
    {
        // Keeps going until the playlist is cleared or StartNextTrack returns false.
        while (MusicPlayer.Playlist != null)
        {
            if (!StartNextTrack())
            {
                break;
            }
        }
    }

    //································································

    public void SoundBegin(string keyName)
    {
        // NO_VALUE keeps the buffer's current volume and position; the sound plays once with no
        // start delay and no fade.
        SoundBegin(keyName, NO_VALUE, NO_VALUE, false, 0, 0);
    }
    //································································

    public void SoundBegin(string keyName, bool doLoop)
    {
        SoundBegin(keyName, NO_VALUE, NO_VALUE, doLoop, 0, 0);
    }
    //································································

    public void SoundBegin(string keyName, int delayStart)
    {
        SoundBegin(keyName, NO_VALUE, NO_VALUE, false, delayStart, 0);
    }
    //································································

    public void SoundBegin(string keyName, int delayStart, int delayFade)
    {
        SoundBegin(keyName, NO_VALUE, NO_VALUE, false, delayStart, delayFade);
    }
    //································································

	public void SoundBegin(string keyName, int volume, int bytePosition, bool doLoop, int delayStart, int delayFade)
	{
        if (!IS_SOUND_AVAILABLE)
        {
            return;
        }

        MusicPlayer buffer = _getBuffer(keyName);

        if (buffer != null)
        {
            Microsoft.DirectX.DirectSound.SecondaryBuffer s = buffer.Buffer;

            // NO_VALUE for position or volume leaves that setting unchanged. Both are applied even
            // if the sound then stays muted because its group is off.
            if (s != null && bytePosition != NO_VALUE)
            {
                s.SetCurrentPosition(bytePosition);
            }

            if (s != null && volume != NO_VALUE)
            {
                s.Volume = volume;
            }

            try
            {
                // Exceptions from starting playback are swallowed, so a failed start is silent to
                // the caller.
                _beginBuffer(keyName, doLoop, delayStart, delayFade);
            }
            catch { }

        }
	}

	//································································

	public void AdjustSound(string keyName, int bytePosition)
	{
		AdjustSound(keyName, bytePosition, NO_VALUE, NO_VALUE);
	}

	//································································

	public void AdjustSound(string keyName, int bytePosition, int volume, int frequency)
	{
        if (!IS_SOUND_AVAILABLE)
        {
            return;
        }

        MusicPlayer buffer = _getBuffer(keyName);

        if (buffer != null)
        {
            Microsoft.DirectX.DirectSound.SecondaryBuffer s = buffer.Buffer;

            // Each setting is applied only when it is not NO_VALUE and the player has a secondary
            // buffer.
            if (s != null && bytePosition != NO_VALUE)
            {
                s.SetCurrentPosition(bytePosition);
            }

            if (s != null && frequency != NO_VALUE)
            {
                s.Frequency = frequency;
            }

            if (s != null && volume != NO_VALUE)
            {
                s.Volume = volume;
            }
        }
	}

    //································································

    public void SoundEnd() 
    {
        if (!IS_SOUND_AVAILABLE)
        {
            return;
        }

        // Stops every player that is playing, then aborts the playlist thread.
        foreach (MusicPlayer buffer in _bufferList.Values)
        {
            if (buffer != null)
            {
                if (buffer.IsPlaying)
                {
                    buffer.Stop();
                }
            }
        }

        StopPlaylist(0);
    }

    //································································

	public void SoundEnd(string keyName)
	{
        SoundEnd(keyName, 0);
    }

    //································································

    public void SoundEnd(string keyName, int fade)
    {
        if (!IS_SOUND_AVAILABLE)
        {
            return;
        }

        MusicPlayer buffer = _getBuffer(keyName);

        if (buffer != null)
        {
            // Zero stops at once; any other value becomes a negative fade, so 500 and -500 both
            // pass -500 to SetFade.
            if (fade == 0)
            {
                buffer.Stop();
            }
            else
            {
                buffer.SetFade(- System.Math.Abs(fade));
            }
        }
    }

    //································································

    public void SoundDispose(string keyName)
    {
        // The disposed player stays in the table under its key; errors from disposing are ignored.
        if (SoundExists(keyName))
        {
            try
            {
                MusicPlayer t = _getBuffer(keyName);

                t.Dispose();
            }
            catch { }
        }
    }

	//································································

    public void Dispose()
    {
      // Players and the playlist are released first; the device is disposed last, after any
      // pending asynchronous call on the control has been waited for with EndInvoke.
      foreach (MusicPlayer buffer in _bufferList.Values)
      {
          buffer.Dispose();

      }

      ClearPlaylist();



      if (_device != null)
      {
          if (_asynchResult != null)
          {
              _control.EndInvoke(_asynchResult);
          }

          _device.Dispose();
      }
    }

    //································································
    //
    // Statics
    //
    //································································

    static int _playlistDelay = 0;

    //································································

    static MusicPlayer _nextTrack = null;

    static Thread _playlistThread = null;

    //································································

    public static bool StartNextTrack()
    {
        // Returns false, which ends the playlist thread, when music is off, the playlist is gone,
        // or the last track finished its fade.
        if (!IS_MUSIC_TURNED_ON
            ||
            MusicPlayer.Playlist == null
            ||
            (_nextTrack != null && _nextTrack.IsEndOfFade)
            )
        {
            return false;
        }

        // The start delay applies only before the first track; if a track has already played while
        // a delay is still set, the thread ends.
        if (_playlistDelay > 0)
        {
            if (_nextTrack != null)
            {
                return false;
            }

            Thread.Sleep(_playlistDelay);

            _playlistDelay = 0;
        }

        if (MusicPlayer.Playlist == null)
        {
            return false;
        }

        // Locks the playlist array while moving to the next index; it wraps around, so with 3
        // tracks, index 2 moves to 3 and then back to 0.
        lock (MusicPlayer.Playlist)
        {
            MusicPlayer.CurrentPlaylistIndex++;

            if (MusicPlayer.CurrentPlaylistIndex >= MusicPlayer.Playlist.Length)
            {
                MusicPlayer.CurrentPlaylistIndex = 0;
            }

            _nextTrack = MusicPlayer.Playlist[MusicPlayer.CurrentPlaylistIndex];

        }

        // Checked again because another thread may have cleared the playlist meanwhile.
        if (MusicPlayer.Playlist == null)
        {
            return false;
        }

        if (_nextTrack != null)
        {
            _nextTrack.Play(false, 0, 0);

            try
            {
                // After playing, the track is closed and its buffer disposed and nulled, so each
                // track's buffer is rebuilt by the player on its next turn.
                _nextTrack.Close();

                _nextTrack.Buffer.Dispose(); 
                _nextTrack.Buffer = null; 

                // True lets the loop move on to the next track unless this track ended by fading
                // out.
                if (_nextTrack.IsEndOfFade)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e) 
            {
                string sMessageC = e.Message;

                // An abort from StopPlaylist ends the loop by returning false; any other error
                // skips to the next track.
                if (sMessageC != null 
                    && 
                    sMessageC.IndexOf("Thread was being aborted") >= 0
                    )
                {
                    return false;
                }
                else
                {
                    return true;

                }
            }
        }

        return false;
    }
}
