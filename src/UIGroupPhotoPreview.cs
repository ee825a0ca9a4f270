/*
 * Shows a 300 by 200 team portrait for one of two player slots and animates changes to it. A color
 * change fades the recolored image in over the old one, and a race change slides the new image in
 * while the old one shrinks away. Each image is a texture built from a per-race source by swapping
 * the find colors for the team colors. It is keyed by slot, race and first team color. ChangeColor
 * and ChangeRace build the new texture and start an animation, Draw advances it by elapsed time,
 * and _endAnimation disposes the replaced texture; these three public methods all lock the
 * instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;



public class UIGroupPhotoPreview : UIControl
{
    private Color[] _teamColors;
    private Color[] _findColors;
    private string _oldImage = "";
    private string _newImage = "";
    private string _raceID = "";
    private string _playerID = "";
	/// <summary>
	/// Set by the change methods so Draw zeroes progress on the next frame instead of counting time
	/// from before the change.
	/// </summary>
	private bool _justStartedNewAnimation = false;
    private AnimationType _animationType = AnimationType.None;
    private bool _isTopPlayer;
	private bool _slideRight = true;
    private enum AnimationType
    {
        None,
        ColorChange,
        RaceChange
    }

    public UIGroupPhotoPreview(UIControlContainer uiControlContainer, int xLocation, int yLocation, bool isTopPlayer, string raceID, Color[] teamColors, Color[] findColors, bool slideRight)
    {
        _uiControlContainer = uiControlContainer;
        _xLocation = xLocation;
        _yLocation = yLocation;
		if(isTopPlayer)
		{
			_playerID = "TopPlayer";
		}
		else
		{
			_playerID = "BottomPlayer";
		}
		_isTopPlayer = isTopPlayer;
        _raceID = raceID;
        _teamColors = teamColors;
        _findColors = findColors;
        _oldImage = _playerID + "GroupPhoto" + raceID + _teamColors[0].ToString();
		_newImage = _oldImage;
		Global.DrawingWrapper.MakeTextureReuseBitmap("GroupPhotoSourceGif" + _raceID, _oldImage, _findColors, _teamColors,new Size(300, 200));
		_slideRight = slideRight;
    }
    
    /// <summary>
    /// The old texture is disposed and the slide-in sound played only when the key changed; when
    /// the keys already match, only the state is reset.
    /// </summary>
    private void _endAnimation()
    {
        if (_oldImage != _newImage)
        {
            Global.DrawingWrapper.SpriteDispose(_oldImage);
			Global.SoundWrapper.SoundBegin("SlideIn");
        }
        _animationType = AnimationType.None;
        _hoverPercent = 0;
        _oldImage = _newImage;
    }
	
    public override double TimeToHoverFade
    {
        get { return .5; }
    }

    public void ChangeColor(Color[] newTeamColors, bool showAnimation)
    {
        lock (this)
        {
            // Arrays do not override Equals, so this compares references: any new array, even with
            // identical colors, counts as a change.
            if (!newTeamColors.Equals(_teamColors))
            {
                // A running animation is completed first, so its old texture is disposed and the
                // current new image becomes the starting point.
                if (_animationType != AnimationType.None)
                {
                    _endAnimation();
                }
                _teamColors = newTeamColors;
                _newImage = _playerID + "GroupPhoto" + _raceID + _teamColors[0].ToString();

                Global.DrawingWrapper.MakeTextureReuseBitmap("GroupPhotoSourceGif" + _raceID, _newImage, _findColors, newTeamColors,new Size(300,200));

                if (showAnimation)
                {
                    _animationType = AnimationType.ColorChange;
                    _justStartedNewAnimation = true;
                }
                else
                {
                    _endAnimation();
                }
            }
        }
    }

    /// <summary>
    /// Follows the same steps as ChangeColor, but the key changes with the race and the slide-out
    /// sound starts with the animation.
    /// </summary>
    public void ChangeRace(string newRaceID, bool showAnimation)
    {
        lock (this)
        {
            if (newRaceID != _raceID)
            {
                if (_animationType != AnimationType.None)
                {
                    _endAnimation();
                }
                _raceID = newRaceID;
                _newImage = _playerID + "GroupPhoto" + _raceID + _teamColors[0].ToString();
                Global.DrawingWrapper.MakeTextureReuseBitmap("GroupPhotoSourceGif" + _raceID, _newImage, _findColors, _teamColors,new Size(300,200));
                if (showAnimation)
                {
                    _animationType = AnimationType.RaceChange;
                    _justStartedNewAnimation = true;
					Global.SoundWrapper.SoundBegin("SlideOut");
                }
                else
                {
                    _endAnimation();
                }
            }
        }
    }

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup) { }

    public override void Draw()
    {
        lock (this)
        {
            if (_justStartedNewAnimation)
            {
                _hoverPercent = 0;
                _justStartedNewAnimation = false;
            }

            // Progress grows by elapsed seconds divided by TimeToHoverFade, so a 16 ms frame adds
            // 0.032 and an animation ends after about half a second. It also grows while idle,
            // where _endAnimation only resets it.
            _hoverPercent += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000;
            if (_hoverPercent > 1)
            {
                _endAnimation();
            }
			
			float origOldFlip = 1f;
			float origNewFlip = 1f;
			
			// The top player's portrait is drawn mirrored (flip -1) unless its key begins with
			// TopPlayerGroupPhotoRandom, meaning a race ID starting with Random.
			if(_isTopPlayer)
			{
				origOldFlip = -1;
				origNewFlip = -1;
			}

            if (_oldImage.IndexOf("TopPlayerGroupPhotoRandom") == 0)
            {
                origOldFlip = 1;
            }
            if (_newImage.IndexOf("TopPlayerGroupPhotoRandom") == 0)
            {
                origNewFlip = 1;
            }
			
			int distance;
            switch (_animationType)
            {
                case AnimationType.None:
                    Global.DrawingWrapper.SpriteBegin(_oldImage);
                    Global.DrawingWrapper.DrawSpriteTile(0, origOldFlip, _xLocation, _yLocation);
                    Global.DrawingWrapper.SpriteEnd();
                    break;
                case AnimationType.ColorChange:
                    Global.DrawingWrapper.SpriteBegin(_oldImage);
                    Global.DrawingWrapper.DrawSpriteTile(0, origOldFlip, _xLocation, _yLocation);
                    Global.DrawingWrapper.SpriteEnd();
                    Global.DrawingWrapper.SpriteBegin(_newImage);
                    Global.DrawingWrapper.DrawSpriteTile(0, origNewFlip, _xLocation, _yLocation, Color.White.ToArgb(), (int)(255 * _hoverPercent));
                    Global.DrawingWrapper.SpriteEnd();
                    break;
                case AnimationType.RaceChange:
					distance = 0;
					// The old image's visible width shrinks from 300 to 0 while the new one grows
					// from 0 to 300. Sliding right anchors both to the right edge. Example: at
					// progress 0.25 the old strip is 225 wide starting 75 pixels in, and the new
					// strip is 75 wide starting 225 in.
					distance = 300-(int)(300*_hoverPercent);
					if(_slideRight)
					{
						// A mirrored image takes its strip from source offset 300 - width, an
						// unmirrored one from offset 0.
						if(origOldFlip < 0)
						{
							Global.DrawingWrapper.DrawSectionHorizontal(_oldImage, 0, origOldFlip, 300-distance, distance , _xLocation+(300-distance), _yLocation);
						}
						else
						{
							Global.DrawingWrapper.DrawSectionHorizontal(_oldImage, 0, origOldFlip, 0, distance, _xLocation+(300-distance), _yLocation);
						}
					}
					else
					{
						// Sliding left uses the overload without a flip value, anchored at the
						// control's left edge.
						Global.DrawingWrapper.DrawSectionHorizontal(_oldImage, 0, 300-distance, distance , _xLocation, _yLocation);
					}
                    distance = (int) (300 * _hoverPercent);
					if(_slideRight)
					{
						if(origNewFlip < 0)
						{
							Global.DrawingWrapper.DrawSectionHorizontal(_newImage, 0, origNewFlip, 300-distance, distance,(_xLocation+(300-distance)), _yLocation);
						}
						else
						{
							Global.DrawingWrapper.DrawSectionHorizontal(_newImage, 0, origNewFlip, 0, distance, (_xLocation+(300-distance)), _yLocation);
						}
					}
					else
					{
						Global.DrawingWrapper.DrawSectionHorizontal(_newImage, 0, 300-distance, distance , _xLocation, _yLocation);
					}
                    break;
            }
        }
    }

    public override string GetUIControlType()
    {
        return "UIGroupPhotoPreview";
    }
}
