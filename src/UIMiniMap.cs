/*
 * Shows a 15 by 15 terrain preview of a map, or a generic random-map sprite when the map is null,
 * and cross-fades between maps when ChangeMap asks for an animation. ChangeMap shifts the current
 * map into the old slot and reserves a new cache name. Draw advances the fade by elapsed time, and
 * _endAnimation disposes the old cache entry and makes the new map current. ChangeMap and Draw
 * lock the instance.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;
using IWClient;



public class UIMiniMap : UIControl
{
	/// <summary>
	/// Shared by all instances, so every cache name is unique: MiniMapCache0, MiniMapCache1 and so
	/// on.
	/// </summary>
	private static int _cacheCounter = 0;
    private static int _cellSize = 10;
    private MapInfo _newMap;
    private MapInfo _oldMap;
    private string _oldMapCacheName = "";
    private string _newMapCacheName = "";
	private bool _justStartedNewAnimation = false;
    private bool _timerNeedsReset = false;
    private AnimationType _animationType = AnimationType.None;
	private bool _slideRight = true;
    private enum AnimationType
    {
        None,
        MapChange
    }

    public UIMiniMap(UIControlContainer uiControlContainer, int xLocation, int yLocation, MapInfo displayedMap, bool slideRight)
    {
        _uiControlContainer = uiControlContainer;
        _xLocation = xLocation;
        _yLocation = yLocation;
        _oldMap = displayedMap;
        _newMap = displayedMap;
		_slideRight = slideRight;
        _justStartedNewAnimation = true;
    }
	
    /// <summary>
    /// Disposes the old cache entry only when its name differs from the new one, and plays the
    /// slide-in sound only if a fade was running.
    /// </summary>
    private void _endAnimation()
    {
        if (_oldMapCacheName != _newMapCacheName)
        {
            Global.DrawingWrapper.SpriteDispose(_oldMapCacheName);
			if(_animationType != AnimationType.None)
			{
				Global.SoundWrapper.SoundBegin("SlideIn");
			}
        }
        _animationType = AnimationType.None;
        _hoverPercent = 0;
        _oldMap = _newMap;
        _oldMapCacheName = _newMapCacheName;
    }

    public override double TimeToHoverFade
    {
        get { return .35f; }
    }

    /// <summary>
    /// Only reserves a new name; no sprite is created under it here.
    /// </summary>
    private void _buildNewMapCache()
    {
        lock (this)
        {
            string newMapCacheName = "MiniMapCache" + _cacheCounter.ToString();
            _cacheCounter++;

            _newMapCacheName = newMapCacheName;
        }
    }

    public void ChangeMap(MapInfo newMap, bool ShowAnimation)
    {
        lock (this)
        {
            // The map being faded in, if any, becomes the old map at once, so a change made
            // mid-fade starts from the newest map.
            _oldMap = _newMap;
            _oldMapCacheName = _newMapCacheName;
            _newMap = newMap;
			_buildNewMapCache();
            if (ShowAnimation)
            {
                _animationType = AnimationType.MapChange;
                _justStartedNewAnimation = true;
				Global.SoundWrapper.SoundBegin("SlideOut");
            }
            else
            {
                _endAnimation();
            }
        }
    }

    /// <summary>
    /// Draws 15 columns by 15 rows of squareSize boxes in each terrain's minimap color, so the
    /// terrain array must be at least 15 by 15. A size of 10 gives a 150-pixel square.
    /// </summary>
    public static void DrawMiniMapAtLocation(int xLocation, int yLocation, MapInfo displayedMap, int squareSize, int alpha)
    {
        int color;
        for (int x = 0; x < 15; x++)
        {
            for (int y = 0; y < 15; y++)
            {
                color =  displayedMap.gameMapTerrainSquares[x, y].TerrainType.MiniMapColor;
                Global.DrawingWrapper.DrawBox(xLocation + x * squareSize, yLocation + y * squareSize, squareSize, squareSize, color, alpha);
            }
        }
    }

    public override void Draw()
    {
        lock (this)
        {
            int xLocation = _xLocation;
            int yLocation = _yLocation;

            if (_animationType == AnimationType.MapChange)
            {
                _hoverPercent += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000;
                if (_hoverPercent > 1)
                {
                    _endAnimation();
                }
            }
            // After an animation starts, progress is zeroed on that frame and again on the next,
            // so time elapsed over the first two frames of a fade is discarded.
            if (_timerNeedsReset)
            {
                _hoverPercent = 0;
                _timerNeedsReset = false;
            }
            if (_justStartedNewAnimation)
            {
                _justStartedNewAnimation = false;
                _timerNeedsReset = true;
                _hoverPercent = 0;
            }
            switch (_animationType)
            {
                case AnimationType.None:
					// _endAnimation leaves progress at 0, placing the map at _xLocation; larger
					// values would push it toward x = 800.
					xLocation = _xLocation + (int)((800 - _xLocation) * _hoverPercent);
                    if (_oldMap != null)
                    {
                        DrawMiniMapAtLocation(xLocation, yLocation, _oldMap, _cellSize, 255);
                    }
                    else
                    {
                        Global.DrawingWrapper.SpriteBegin("RandomMap");
                        Global.DrawingWrapper.DrawSprite(1, 0, xLocation, yLocation);
                        Global.DrawingWrapper.SpriteEnd();
                    }
                    break;
                case AnimationType.MapChange:
                    int alpha = 255;
                    xLocation = _xLocation;
                    // The old map's alpha falls from 255 to 0 while the new map's rises from 0 to
                    // 255 at the same spot, finishing after about 0.35 seconds.
                    alpha = (int)(255 * (1 - _hoverPercent));
                    if (_oldMap != null)
                    {
                        DrawMiniMapAtLocation(xLocation, yLocation, _oldMap, _cellSize, alpha);
                    }
                    else
                    {
                        Global.DrawingWrapper.SpriteBegin("RandomMap");
                        Global.DrawingWrapper.DrawSprite(1, 0, xLocation, yLocation, Color.FromArgb(alpha, Color.White));
                        Global.DrawingWrapper.SpriteEnd();
                    }
                    xLocation = _xLocation;
                    alpha = (int)(255 * (_hoverPercent));
                    if (_newMap != null)
                    {
                        DrawMiniMapAtLocation(xLocation, yLocation, _newMap, _cellSize, alpha);
                    }
                    else
                    {
                        Global.DrawingWrapper.SpriteBegin("RandomMap");
                        Global.DrawingWrapper.DrawSprite(1, 0, xLocation, yLocation, Color.FromArgb(alpha, Color.White));
                        Global.DrawingWrapper.SpriteEnd();
                    }
                    break;
            }
        }
    }

    public override string GetUIControlType()
    {
        return "UIMiniMap";
    }
}
