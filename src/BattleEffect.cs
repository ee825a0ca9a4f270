/*
 * Loads named battle animation definitions from an XML data file, turns a semicolon-separated
 * effect string into per-use copies that carry a delay and parameter text, and draws one frame of
 * an effect each time DrawAnimation is called. InitializeBattleEffects must run before
 * ParseBattleEffectStringIntoList, which looks each name up in the static BattleEffects table and
 * clones it. DrawAnimation picks its drawing from the lowercased type and draws through
 * Global.DrawingWrapper, with the attacker's half starting at x 0 and the defender's at x 400.
 * Some effects keep state across frames in static fields: impact points, the effect phase, shake
 * offsets, and the particle lists of the nested Earthquake, Rat and Vine classes.
 * CleanUpBattleEffects resets that state so the next effect re-seeds it. The nested classes move
 * their particles by wall-clock time read from DateTime.Now, not by the time passed to
 * DrawAnimation.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Globalization;

/// <summary>
/// BattleEffect holds all the attributes prescribed by the BattleEffects.xml, including
/// ID, image, animation length, animation type, number of frames, and image filename.
/// It also has big methods for loading the BattleEffects.xml file and for drawing each animation.
/// </summary>
public class BattleEffect
{
	/// <summary>
	/// Appended to Global.PathToData and opened through Global.GetWadItem by
	/// InitializeBattleEffects.
	/// </summary>
	private const string _battleEffectFile = "BattleEffects.xml";

	/// <summary>
	/// Maps each ID attribute to a prototype BattleEffect; stays null until InitializeBattleEffects
	/// runs. A name that is not a key yields null, and the Clone call in
	/// ParseBattleEffectStringIntoList then throws NullReferenceException.
	/// </summary>
	public static Hashtable BattleEffects = null; // Every known effect & its ID
	/// <summary>
	/// Shared by every effect and reseeded whenever _effectPhase changes; CleanUpBattleEffects puts
	/// it back to an empty array.
	/// </summary>
	private static Point[] _impactPoints = new Point[0]; // Defines where/when another image needs to be drawn.
														 // Used by singleimpact, multiimpact, sparkle & flicker.
	private static int _effectPhase = -1; // Defines which image # to draw.  Defaults to -1.
	/// <summary>
	/// Written only by the prepareshake and shake cases and added to the position by stand, color,
	/// colormask, the impact cases and flicker, so an effect drawn after a shake in the same frame
	/// jitters by the same amount; prepareshake exists only to set these.
	/// </summary>
	private static int _shakeOffsetX = 0; // Keeps track of where a shake offset is, if it exists.
	private static int _shakeOffsetY = 0; // Keeps track of where a shake offset is, if it exists.

	// Returns a point somewhere inside a hitbox, given the Rectange of the hitbox
	private static Point _getPointFromHitbox(Rectangle hitbox)
	{
		// Random.Next(n) returns 0 to n-1, so the point lies in [Left, Right) by [Top, Bottom);
		// e.g. a hitbox at (10, 20) sized 100x50 gives x 10..109 and y 20..69. A zero width or
		// height gives the edge itself.
		int x = hitbox.Left + Global.Random.Next(hitbox.Width);
		int y = hitbox.Top + Global.Random.Next(hitbox.Height);
		return new Point(x, y);
	}

	// Returns an array of numPoints, where each one is within the hitbox.
	private static Point[] _getPointsFromHitbox(Rectangle hitbox, int numPoints)
	{
		// numPoints 0 gives an empty array; flicker passes the count from its second parameter
		// here.
		Point[] points = new Point[numPoints];
		for (int i = 0; i < numPoints; i++)
		{
			points[i] = _getPointFromHitbox(hitbox);
		}
		return points;
	}

	/// <summary>
	/// Rebuilds the table from scratch on each call, streaming the XML and adding one prototype for
	/// each BattleEffect element; other elements are ignored wherever they sit.
	/// </summary>
	public static void InitializeBattleEffects()
	{
		//Loads up data from XML
		//BattleEffect({0}ID, {1}Time, {2}Image, {3}ImageFileName, {4}NumFrames, {5}Type)
		string id = "";
		// These locals live across elements, so an element that omits an attribute keeps the
		// previous element's value rather than the default.
		float timeToRun = 0.0f;
		string image = "";
		string imageFileName = "";
		int numFrames = 1;
		string type = "";

		// A fresh table drops any definitions from an earlier call.
		BattleEffects = new Hashtable();

		XmlTextReader reader = new XmlTextReader(Global.GetWadItem(Global.PathToData + _battleEffectFile));
		// With no resolver the reader does not fetch external resources that the document refers
		// to.
		reader.XmlResolver = null;
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element)
			{
				if (reader.Name == "BattleEffect") //a BattleEffect node
				{
					// Walks the attributes of the current element; unknown attribute names are
					// skipped, and a malformed number throws FormatException and ends the load.
					while (reader.MoveToNextAttribute())
					{
						switch (reader.Name)
						{
							case "ID": { id = reader.Value; break; }
							case "TimeToRun": { timeToRun = float.Parse(reader.Value, Global.NumFormatInfo); break; }
							// The Image attribute is the file name; the sprite handle is derived
							// from it below.
							case "Image": { imageFileName = reader.Value; break; }
							case "NumFrames": { numFrames = int.Parse(reader.Value, Global.NumFormatInfo); break; }
							case "Type": { type = reader.Value; break; }
						}
					}
					//Sets Image to Effect War Image
					if (imageFileName != "")
					{
						// The handle is "Effect_" plus the text before the first dot, e.g.
						// "Fire.png" becomes "Effect_Fire"; a non-empty name with no dot makes
						// IndexOf return -1 and Substring throw ArgumentOutOfRangeException.
						image = "Effect_" + imageFileName.Substring(0, imageFileName.IndexOf(".", 0));
					}
					else
					{
						image = "";
					}
					// Hashtable.Add throws ArgumentException if an ID repeats.
					BattleEffects.Add(id, new BattleEffect(id, timeToRun, image, imageFileName, numFrames, type));
				}
			}
		}
		reader.Close();
	}

	public static BattleEffect[] ParseBattleEffectStringIntoList(string battleEffectString)
	{
		float delay = 0f;
		string paramaterString = "";

		string[] battleEffectStrings = battleEffectString.Split(';');
		BattleEffect[] battleEffects = new BattleEffect[battleEffectStrings.Length];
		int i = 0;
		BattleEffect battleEffectTemp;

		for (; i < battleEffectStrings.Length; i++)
		{
			delay = 0f;
			// The delay is cut off first, so parameters cannot contain '@'; the check is > 0, so
			// an '@' at position 0 is not read as a delay.
			if (battleEffectStrings[i].IndexOf("@") > 0)
			{
				// Milliseconds become seconds, e.g. "@1500" gives 1.5.
				delay = float.Parse(battleEffectStrings[i].Substring(battleEffectStrings[i].IndexOf("@") + 1), Global.NumFormatInfo) / 1000f;
				battleEffectStrings[i] = battleEffectStrings[i].Substring(0, battleEffectStrings[i].IndexOf("@"));
			}

			paramaterString = "";
			// Only the first '_' separates name from parameters, so the parameter text may contain
			// more underscores.
			if (battleEffectStrings[i].IndexOf("_") > 0)
			{
				paramaterString = battleEffectStrings[i].Substring(battleEffectStrings[i].IndexOf("_") + 1);
				battleEffectStrings[i] = battleEffectStrings[i].Substring(0, battleEffectStrings[i].IndexOf("_"));
			}

			// Cloning lets each use carry its own delay and parameters without changing the shared
			// prototype in the table.
			battleEffectTemp = ((BattleEffect)BattleEffects[battleEffectStrings[i]]).Clone();
			battleEffectTemp._delay = delay;
			battleEffectTemp._parameters = paramaterString;

			battleEffects[i] = battleEffectTemp;
		}

		return battleEffects;
	}



	/// <summary>
	/// Returns the latest end time, the maximum of Delay + TimeToRun; e.g. (delay 0, run 1.0) and
	/// (delay 0.5, run 0.8) give 1.3. An empty array gives 0.
	/// </summary>
	public static float ComputeDurectionFromBattleEffectList(BattleEffect[] battleEffects)
	{
		float duration = 0f;
		for (int i = 0; i < battleEffects.Length; i++)
		{
			if (battleEffects[i].Delay + battleEffects[i].TimeToRun > duration)
				duration = battleEffects[i].Delay + battleEffects[i].TimeToRun;
		}
		return duration;
	}

	public static void CleanUpBattleEffects()
	{
		// Clears every piece of cross-frame state so the next impact, earthquake, rat or vine
		// effect seeds itself again.
		if (_impactPoints.Length != 0)
			_impactPoints = new Point[0];
		// Zero out all the crap from the earthquake!
		if (BattleEffect.Earthquake.Rocks != null)
			BattleEffect.Earthquake.Rocks = null;
		// Zero out all the crap from the rats!
		if (BattleEffect.Rat.Rats != null)
			BattleEffect.Rat.Rats = null;
		// Zero out all the crap from the vines!
		if (BattleEffect.Vine.Vines != null)
			BattleEffect.Vine.Vines = null;

		// -1 makes singleimpact choose a new point on its next draw and cannot match the 0-based
		// slot number used by multiimpact, sparkle and flicker, so each of those also reseeds on
		// its first frame.
		_effectPhase = -1;

		// Later effects add these offsets, so a finished shake must not carry over.
		_shakeOffsetX = 0;
		_shakeOffsetY = 0;
	}

	private string _id = "";
	/// <summary>
	/// Divided into timeIntoAnimation in DrawAnimation; a value of 0 makes those ratios infinite or
	/// NaN.
	/// </summary>
	private float _timeToRun = 0.0f; // in seconds
	/// <summary>
	/// The derived "Effect_..." handle passed to SpriteBegin and GetSpriteSize; empty when the
	/// element had no Image attribute.
	/// </summary>
	private string _image = ""; // filename/handle from the units.wad
	/// <summary>
	/// The raw Image attribute as read from the XML.
	/// </summary>
	private string _imageFileName = ""; // filename/handle from the units.wad
	private int _numFrames = 1; // Used for things like singleimpact or multiimpact.
	/// <summary>
	/// Compared after ToLower in DrawAnimation, so case in the XML does not matter; a type with no
	/// matching case draws nothing.
	/// </summary>
	private string _type = ""; // Stand, color, shake, levitate...
	/// <summary>
	/// In seconds; set only through ParseBattleEffectStringIntoList, and added to TimeToRun when
	/// computing a sequence's duration.
	/// </summary>
	private float _delay = 0; // For interspersed animations
	/// <summary>
	/// Its meaning depends on the type: one hex ARGB value (color, colormask), two hex colors (aura
	/// and shadow types), a count (multiimpact, sparkle), or comma lists of numbers (shake, impact
	/// and slide types).
	/// </summary>
	private string _parameters = ""; // For things like color (lets us specify the color)

	public string ID { get { return _id; } }
	public float TimeToRun { get { return _timeToRun; } }
	public string Image { get { return _image; } }
	public string ImageFileName { get { return _imageFileName; } }
	public int NumFrames { get { return _numFrames; } }
	public string Type { get { return _type; } }
	public float Delay { get { return _delay; } }
	public string Parameters { get { return _parameters; } }

	/// <summary>
	/// Delay and parameters are left at 0 and empty; only the parser or Clone fills them.
	/// </summary>
	public BattleEffect(string id, float timeToRun, string image, string imageFileName, int numFrames, string type)
	{
		_id = id;
		_timeToRun = timeToRun;
		_image = image;
		_imageFileName = imageFileName;
		_numFrames = numFrames;
		_type = type;
	}

	// Position is between 0 and TimeToRun.
	// IsAttacker is true if it's attacker, false if it's defender.
	// unitBeingAffected is the unit that the effect directly applies to.
	// Ability abilityBeingUsed is the ability being used.
	public void DrawAnimation(float timeIntoAnimation, bool isAttacker, Unit unitBeingAffected, Ability abilityBeingUsed)
	{
		// Draws one frame at timeIntoAnimation seconds into this effect. Most types work out a
		// fraction of the run time and place either the unit's sprite sheet or this effect's
		// image; several types also read or write the static shake, impact and phase state, so the
		// order in which effects are drawn within one frame matters.
		float timePercent = 0; // Between 0 and 1

		// Levitate
		float levitateTime = 0f;
		float levitatePercent = 0f;

		// Fade
		float fadeTime = 0f;
		float fadePercent = 0f;

		// shake, Prepare Shake
		string[] shakeTemp;
		int shakeAmount = 0;

		int numImages = 0;
		int numFlashes = 0;

		float flickerTime = 0f;
		float flickerPercent = 0f;

		float colorFadeTime = 0.3f;
		float colorFadePercent = 1.0f;

		int i = 0;

		float distanceToTravel = 0f;

		float flashTime = 0f;

		Rectangle spriteHitbox;

		float sideShadowDurationPerWave = 0.3f;
		float sideShadowTimeToFullyApear = 2f;
		float sideShadowFadeInAndFadeOutTime = 0.3f;
		int sideShadowBGWave = 0;

		int wx;

		// Global wy
		int wy = 0;

		// +1 for the attacker and -1 for the defender; passed as the scale argument so the
		// defender's sprite is drawn with the opposite sign, the same flip aura and the shadows
		// use.
		float coefficient = -1f;
		if (isAttacker)
			coefficient = 1;

		// Fraction of the run completed, 0 at the start and 1 at the end; some cases overwrite it
		// with their own fraction.
		timePercent = timeIntoAnimation / _timeToRun;

		// Select the hitbox based on whether the image is the attacker or the defender.
		if (isAttacker)
		{
			spriteHitbox = unitBeingAffected.UnitType.HitBox2;
		}
		else
		{
			spriteHitbox = unitBeingAffected.UnitType.HitBox1;
		}
		// The unit sheet holds two tiles per unit image, 2n for the defender and 2n+1 for the
		// attacker; e.g. UnitImageNum 3 gives tile 6 or 7.
		int imageNum = unitBeingAffected.UnitType.UnitImageNum * 2;
		if (isAttacker)
			imageNum++;

		// Each side's panel is 400 wide and 600 tall; mirrored positions are taken from 800 (twice
		// the width).
		const int FULL_BORDER_WIDTH = 400;
		const int FULL_BORDER_HEIGHT = 600;
		const int HEIGHT_OF_BORDER = 300;

		int wyFinal = 0;
		wy = 0;
		// Sets the starting x of the panel for this side; cases that place images relative to a
		// hitbox overwrite wx.
		if (isAttacker)
			wx = 0;
		else
			wx = FULL_BORDER_WIDTH;

		// Lowercased so the XML's capitalisation does not matter; unknown types fall to default
		// and draw nothing.
		switch (_type.ToLower())
		{
			case "stand":
				// Stand draws the unit unmoved except for any shake offset left by an earlier
				// effect this frame.
				wx += _shakeOffsetX;
				wy += _shakeOffsetY;
				// The sheet name joins the race ID and player number, so each player's units come
				// from their own sheet.
				Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Player" + unitBeingAffected.PlayerNum.ToString());
				Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy);
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "levitate":
				// Three phases: rise linearly to 100 px over the first 0.5 s, bob by up to 15 px
				// around that height, and sink back over the last 0.5 s.
				levitateTime = 0.5f;
				levitatePercent = 1f;

				int levFullLevitateWaves = 1;
				int levBeginningZ = 0;
				int levFullLevitateZ = 100;
				int levFloatWaveZ = 15;

				if (timeIntoAnimation < levitateTime)
				{
					levitatePercent = timeIntoAnimation / levitateTime;
					// e.g. at 0.25 s the unit is 50 px up.
					levBeginningZ = (int)(levitatePercent * levFullLevitateZ);
				}
				else if (timeIntoAnimation > _timeToRun - levitateTime)
				{
					levitatePercent = ((_timeToRun - timeIntoAnimation) / levitateTime);
					levBeginningZ = (int)(levitatePercent * levFullLevitateZ);
				}
				else
				{
					// The middle time is split into 1.5 sine waves; with a 3 s run each wave lasts
					// (3 - 1) / 1.5 = 1.333 s, so 0.333 s into the middle sin gives 1 and the
					// height is 115.
					float timeToFullLevitate = (float)((_timeToRun - (levitateTime * 2)) /
					(levFullLevitateWaves + 0.5));
					levitatePercent = (float)Math.Sin(((timeIntoAnimation - levitateTime) % timeToFullLevitate) / timeToFullLevitate * 2 * Math.PI);
					levBeginningZ = (int)(levFullLevitateZ + (levitatePercent * levFloatWaveZ));
				}

				// Subtracting moves the sprite up the screen by the levitation height.
				wyFinal = wy - levBeginningZ;

				Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Player" + unitBeingAffected.PlayerNum.ToString());
				Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wyFinal);
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "prepareshake":
				fadeTime = 0.5f;
				fadePercent = 1f;
				// Parameters are "start,middle,end" amplitudes in pixels; the amplitude ramps from
				// start to middle over the first 0.5 s, holds middle, then ramps from middle to
				// end over the last 0.5 s. This case draws nothing itself.
				shakeTemp = _parameters.Split(new char[] { ',' });

				// Shake as a way to ready for attack...
				if (timeIntoAnimation < fadeTime)
				{
					// e.g. start 0, middle 10, at 0.25 s: 0.5 * 10 + 0.5 * 0 = 5 px.
					shakeAmount = (int)((timeIntoAnimation / fadeTime * int.Parse(shakeTemp[1], Global.NumFormatInfo)) + ((1f - (timeIntoAnimation / fadeTime)) * int.Parse(shakeTemp[0], Global.NumFormatInfo)));
				}
				else if (timeIntoAnimation > _timeToRun - fadeTime)
				{
					shakeAmount = (int)(((_timeToRun - timeIntoAnimation) / fadeTime * int.Parse(shakeTemp[1], Global.NumFormatInfo)) + (1f - ((_timeToRun - timeIntoAnimation) / fadeTime)) * int.Parse(shakeTemp[2], Global.NumFormatInfo));
				}
				else
				{
					shakeAmount = int.Parse(shakeTemp[1], Global.NumFormatInfo);
				}
				// Gives an offset from -amount+1 to amount; amount 0 gives Next(0) = 0 and no
				// offset, and a negative amount makes Next throw ArgumentOutOfRangeException.
				_shakeOffsetX = shakeAmount - Global.Random.Next(2 * shakeAmount);
				_shakeOffsetY = shakeAmount - Global.Random.Next(2 * shakeAmount);
				break;
			case "shake":
				fadeTime = 0.5f;
				fadePercent = 1f;
				// Same amplitude ramp as prepareshake, but it also draws the unit at the new
				// offset.
				shakeTemp = _parameters.Split(new char[] { ',' });

				if (timeIntoAnimation < fadeTime)
				{
					shakeAmount = (int)((timeIntoAnimation / fadeTime * int.Parse(shakeTemp[1], Global.NumFormatInfo)) +
					((1f - (timeIntoAnimation / fadeTime)) * int.Parse(shakeTemp[0], Global.NumFormatInfo)));
				}
				else if (timeIntoAnimation > _timeToRun - fadeTime)
				{
					shakeAmount = (int)(((_timeToRun - timeIntoAnimation) / fadeTime * int.Parse(shakeTemp[1], Global.NumFormatInfo)) + (1f - ((_timeToRun - timeIntoAnimation) / fadeTime)) * int.Parse(shakeTemp[2]));
				}
				else
				{
					shakeAmount = int.Parse(shakeTemp[1], Global.NumFormatInfo);
				}
				_shakeOffsetX = shakeAmount - Global.Random.Next(2 * shakeAmount);
				_shakeOffsetY = shakeAmount - Global.Random.Next(2 * shakeAmount);

				wx += _shakeOffsetX;
				wy += _shakeOffsetY;

				Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Player" + unitBeingAffected.PlayerNum.ToString());
				Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy);
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "color":
				// The tint ramps in over 0.3 s and out over the last 0.3 s, capped at 0.8; e.g. a
				// 2 s run gives 0.5 at 0.15 s and 0.8 at 1 s.
				colorFadeTime = 0.3f;
				colorFadePercent = 1f;
				if (timeIntoAnimation < colorFadeTime)
					colorFadePercent = timeIntoAnimation / colorFadeTime;
				if (timeIntoAnimation > _timeToRun - colorFadeTime)
					colorFadePercent = (_timeToRun - timeIntoAnimation) / colorFadeTime;
				if (colorFadePercent > 0.8f)
					colorFadePercent = 0.8f;
				// _parameters is one hexadecimal packed ARGB value; the tint is this color mixed
				// with white by Global.AverageTwoColorsWithPercent using the fade fraction.
				Color colorT = Color.FromArgb(int.Parse(_parameters, NumberStyles.HexNumber, Global.NumFormatInfo));
				wx += _shakeOffsetX;
				wy += _shakeOffsetY;
				Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Player" + unitBeingAffected.PlayerNum.ToString());
				Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy, Global.AverageTwoColorsWithPercent(colorT, Color.White, colorFadePercent));
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "colormask":
				// Draws the plain unit, then the race's _Mask sheet on top in the parameter color,
				// with alpha 255 times a fraction that ramps like color but is capped at 0.7, so
				// alpha peaks at 178.
				colorFadeTime = 0.3f;
				colorFadePercent = 1f;
				if (timeIntoAnimation < colorFadeTime)
					colorFadePercent = timeIntoAnimation / colorFadeTime;
				if (timeIntoAnimation > _timeToRun - colorFadeTime)
					colorFadePercent = (_timeToRun - timeIntoAnimation) / colorFadeTime;
				if (colorFadePercent > 0.7f)
					colorFadePercent = 0.7f;
				Color colormaskColor = Color.FromArgb(int.Parse(_parameters, NumberStyles.HexNumber, Global.NumFormatInfo));
				wx += _shakeOffsetX;
				wy += _shakeOffsetY;
				Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Player" + unitBeingAffected.PlayerNum.ToString());
				Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy);
				Global.DrawingWrapper.SpriteEnd();
				Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Mask");
				Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy, colormaskColor.ToArgb(), (int)(255 * colorFadePercent));
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "reverseaura":
				// The mask tile shrinks from scale 2 to 1 while its alpha grows from 0 to 0.8 of
				// 255; the two hex colors in _parameters are blended by timePercent.
				colorFadeTime = 2f;

				float reverseAuraScale = (colorFadeTime - 1f) * (1f - timePercent) + 1f;

				string[] reverseAuraParms = _parameters.Split(new char[] { ',' });
				Color reverseAura1 = Color.FromArgb(int.Parse(reverseAuraParms[0], NumberStyles.HexNumber, Global.NumFormatInfo));
				Color reverseAura2 = Color.FromArgb(int.Parse(reverseAuraParms[1], NumberStyles.HexNumber, Global.NumFormatInfo));

				// Shifting by half the growth keeps the scaled image centred on the 400x600 panel;
				// e.g. scale 1.5 moves it 100 px left and 150 px up.
				wx -= (int)((reverseAuraScale - 1) * FULL_BORDER_WIDTH / 2);
				wy -= (int)((reverseAuraScale - 1) * FULL_BORDER_HEIGHT / 2);

				colorFadePercent = timePercent * 0.8f;

				// Negated only after the offset above is computed, so the centring uses the
				// positive scale.
				if (!isAttacker)
					reverseAuraScale = 0 - reverseAuraScale;

				Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Mask");
				Global.DrawingWrapper.DrawSpriteTile(imageNum, reverseAuraScale, wx, wy, Color.FromArgb((int)(colorFadePercent * 255), Global.AverageTwoColorsWithPercent(reverseAura2, reverseAura1, timePercent)));
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "aura":
				// The reverse of reverseaura: the mask grows from scale 1 to 2 while alpha falls
				// from 0.8 of 255 to 0.
				colorFadeTime = 2f;

				float auraScale = (colorFadeTime - 1f) * timePercent + 1f;

				string[] auraParms = _parameters.Split(new char[] { ',' });
				Color aura1 = Color.FromArgb(int.Parse(auraParms[0], NumberStyles.HexNumber, Global.NumFormatInfo));
				Color aura2 = Color.FromArgb(int.Parse(auraParms[1], NumberStyles.HexNumber, Global.NumFormatInfo));

				wx -= (int)((auraScale - 1) * FULL_BORDER_WIDTH / 2);
				wy -= (int)((auraScale - 1) * FULL_BORDER_HEIGHT / 2);

				colorFadePercent = (1f - timePercent) * 0.8f;

				if (!isAttacker)
					auraScale = 0 - auraScale;

				Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Mask");
				Global.DrawingWrapper.DrawSpriteTile(imageNum, auraScale, wx, wy, Color.FromArgb((int)(colorFadePercent * 255), Global.AverageTwoColorsWithPercent(aura2, aura1, timePercent)));
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "topshadow":
				// Launches a new mask copy every 0.3 s; each copy moves up 600 px over its own 2 s
				// life, tinted by a blend of the two hex colors with alpha up to 96. E.g. at 0.7 s
				// copies started at 0, 0.3 and 0.6 s have progress 0.35, 0.2 and 0.05, giving y
				// -210, -120 and -30.
				string[] topShadowParams = _parameters.Split(new char[] { ',' });
				Color topShadow1 = Color.FromArgb(int.Parse(topShadowParams[0], NumberStyles.HexNumber, Global.NumFormatInfo));
				Color topShadow2 = Color.FromArgb(int.Parse(topShadowParams[1], NumberStyles.HexNumber, Global.NumFormatInfo));

				sideShadowDurationPerWave = 0.3f;
				sideShadowTimeToFullyApear = 2f; // Time to apear at the very end, after all waves are complete
				sideShadowFadeInAndFadeOutTime = 0.3f; // How long it takes to fade in each piece

				sideShadowBGWave = 0;
				// Runs floor(t / 0.3) + 1 times; the newest copy has progress 0 and is skipped by
				// the 0 < p < 1 check, as are copies past the end of their life.
				while ((sideShadowBGWave * sideShadowDurationPerWave) <= timeIntoAnimation)
				{
					timePercent = (timeIntoAnimation - (sideShadowBGWave * sideShadowDurationPerWave)) / sideShadowTimeToFullyApear;

					wy = 0 - (int)(HEIGHT_OF_BORDER * 2 * timePercent);

					colorFadePercent = 1f;
					// Every copy fades out together over the last 0.3 s of the effect.
					if ((_timeToRun - timeIntoAnimation) < sideShadowFadeInAndFadeOutTime)
						colorFadePercent *= ((_timeToRun - timeIntoAnimation) / sideShadowFadeInAndFadeOutTime);
					if ((timePercent > 0) && (timePercent < 1))
					{
						Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Mask");
						Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy, Color.FromArgb((int)(colorFadePercent * 96), Global.AverageTwoColorsWithPercent(topShadow2, topShadow1, timePercent)));
						Global.DrawingWrapper.SpriteEnd();
					}
					sideShadowBGWave++;
				}

				break;
			case "reversetopshadow":
				// Like topshadow, but copies start every 0.2 s, live 1.5 s and move down from y
				// -600 towards 0.
				string[] rTopShadowParams = _parameters.Split(new char[] { ',' });
				Color rTopShadow1 = Color.FromArgb(int.Parse(rTopShadowParams[0], NumberStyles.HexNumber, Global.NumFormatInfo));
				Color rTopShadow2 = Color.FromArgb(int.Parse(rTopShadowParams[1], NumberStyles.HexNumber, Global.NumFormatInfo));

				sideShadowDurationPerWave = 0.2f;
				sideShadowTimeToFullyApear = 1.5f; // Time to apear at the very end, after all waves are complete
				sideShadowFadeInAndFadeOutTime = 0.3f; // How long it takes to fade in each piece

				sideShadowBGWave = 0;
				while ((sideShadowBGWave * sideShadowDurationPerWave) <= timeIntoAnimation)
				{
					timePercent = (timeIntoAnimation - (sideShadowBGWave * sideShadowDurationPerWave)) / sideShadowTimeToFullyApear;

					wy = -FULL_BORDER_HEIGHT + (int)(HEIGHT_OF_BORDER * 2 * timePercent);

					colorFadePercent = 1f;
					if ((_timeToRun - timeIntoAnimation) < sideShadowFadeInAndFadeOutTime)
						colorFadePercent *= ((_timeToRun - timeIntoAnimation) / sideShadowFadeInAndFadeOutTime);

					if ((timePercent > 0) && (timePercent < 1))
					{
						Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Mask");
						Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy, Color.FromArgb((int)(colorFadePercent * 96), Global.AverageTwoColorsWithPercent(rTopShadow2, rTopShadow1, timePercent)));
						Global.DrawingWrapper.SpriteEnd();
					}
					sideShadowBGWave++;
				}
				break;
			case "sideshadow":
				// Copies start every 0.3 s and live 3 s, sliding outward: the attacker's from x 0
				// to -400, the defender's from 400 to 800.
				string[] sideShadowParams = _parameters.Split(new char[] { ',' });
				Color sideShadow1 = Color.FromArgb(int.Parse(sideShadowParams[0], NumberStyles.HexNumber, Global.NumFormatInfo));
				Color sideShadow2 = Color.FromArgb(int.Parse(sideShadowParams[1], NumberStyles.HexNumber, Global.NumFormatInfo));

				sideShadowDurationPerWave = 0.3f;
				sideShadowTimeToFullyApear = 3f; // Time to apear at the very end, after all waves are complete
				sideShadowFadeInAndFadeOutTime = 0.3f; // How long it takes to fade in each piece

				sideShadowBGWave = 0;
				while ((sideShadowBGWave * sideShadowDurationPerWave) <= timeIntoAnimation)
				{
					timePercent = (timeIntoAnimation - (sideShadowBGWave * sideShadowDurationPerWave)) / sideShadowTimeToFullyApear;

					if (isAttacker)
						wx = 0 - (int)((FULL_BORDER_WIDTH) * timePercent);
					else
						wx = FULL_BORDER_WIDTH + (int)((FULL_BORDER_WIDTH) * timePercent); // 400 is the width of the whole thing

					wy = 0; colorFadePercent = 1f;
					if ((_timeToRun - timeIntoAnimation) < sideShadowFadeInAndFadeOutTime)
						colorFadePercent *= ((_timeToRun - timeIntoAnimation) / sideShadowFadeInAndFadeOutTime);

					if ((timePercent > 0) && (timePercent < 1))
					{
						Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Mask");
						Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy, Color.FromArgb((int)(colorFadePercent * 96), Global.AverageTwoColorsWithPercent(sideShadow2, sideShadow1, timePercent)));
						Global.DrawingWrapper.SpriteEnd();
					}

					sideShadowBGWave++;
				}

				break;
			case "reversesideshadow":
				// Copies start every 0.2 s and live 1 s, sliding inward: the attacker's from x
				// -400 to 0, the defender's from 800 to 400.
				string[] rSideShadowParams = _parameters.Split(new char[] { ',' });
				Color rSideShadow1 = Color.FromArgb(int.Parse(rSideShadowParams[0], NumberStyles.HexNumber, Global.NumFormatInfo));
				Color rSideShadow2 = Color.FromArgb(int.Parse(rSideShadowParams[1], NumberStyles.HexNumber, Global.NumFormatInfo));

				sideShadowDurationPerWave = 0.2f;
				sideShadowTimeToFullyApear = 1.0f; // Time to apear at the very end, after all waves are complete
				sideShadowFadeInAndFadeOutTime = 0.3f; // How long it takes to fade in each piece

				sideShadowBGWave = 0;
				while ((sideShadowBGWave * sideShadowDurationPerWave) <= timeIntoAnimation)
				{
					timePercent = (timeIntoAnimation - (sideShadowBGWave * sideShadowDurationPerWave)) / sideShadowTimeToFullyApear;

					if (isAttacker)
						wx = -FULL_BORDER_WIDTH + (int)((FULL_BORDER_WIDTH) * timePercent);
					else
						wx = 2 * FULL_BORDER_WIDTH - (int)((FULL_BORDER_WIDTH) * timePercent); // 400 is the width of the whole thing

					wy = 0; colorFadePercent = 1f;
					if ((_timeToRun - timeIntoAnimation) < sideShadowFadeInAndFadeOutTime)
						colorFadePercent *= ((_timeToRun - timeIntoAnimation) / sideShadowFadeInAndFadeOutTime);

					if ((timePercent > 0) && (timePercent < 1))
					{
						Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitBeingAffected.UnitType.Race.ID + "_Mask");
						Global.DrawingWrapper.DrawSpriteTile(imageNum, coefficient, wx, wy, Color.FromArgb((int)(colorFadePercent * 96), Global.AverageTwoColorsWithPercent(rSideShadow2, rSideShadow1, timePercent)));
						Global.DrawingWrapper.SpriteEnd();
					}

					sideShadowBGWave++;
				}

				break;
			case "singleimpact":
				// The image fades out over a fixed 0.6 s whatever TimeToRun is, reaching alpha 0
				// and staying there.
				const float IMPACT_DURATION = 0.6f;
				int impactWidth1;
				int impactHeight1;

				// A point is chosen only when the phase is -1; the phase then becomes 0, so until
				// cleanup a later singleimpact reuses the same point unless another impact type
				// changes the phase.
				if (_effectPhase == -1)
				{
					_effectPhase++;
					if (isAttacker)
						_impactPoints = _getPointsFromHitbox(unitBeingAffected.UnitType.HitBox2, 1);
					else
						_impactPoints = _getPointsFromHitbox(unitBeingAffected.UnitType.HitBox1, 1);
				}
				impactWidth1 = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				impactHeight1 = Global.DrawingWrapper.GetSpriteSize(_image).Height;
				// e.g. 0.3 s gives 0.5 and alpha 127.
				timePercent = timeIntoAnimation / IMPACT_DURATION; // Linear

				if (timePercent > 1)
					timePercent = 1;
				// timePercent is only used for alpha

				// Preparation of the impact -> where we draw it to the screen
				if (isAttacker)
					wx += _impactPoints[0].X;
				else
					wx += FULL_BORDER_WIDTH - _impactPoints[0].X;
				// With the branch above, the defender's x becomes 800 - X, mirroring the hitbox
				// point; subtracting half the image width centres the image, e.g. X 100 and width
				// 64 give 668 for the defender.
				wx -= (impactWidth1 / 2);

				wy += _impactPoints[0].Y - (impactHeight1 / 2);

				wx += _shakeOffsetX;
				wy += _shakeOffsetY;
				Global.DrawingWrapper.SpriteBegin(_image);
				// Tile 1 at scale 1, so the image is never mirrored; alpha falls from 255 to 0.
				Global.DrawingWrapper.DrawSpriteTile(1, 1f, wx, wy, Color.White.ToArgb(), (int)(255 * (1f - timePercent)));
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "centerimpact":
			case "centerfadeimpact":
				// Here fadeTime holds the fraction of the run, used for centerfadeimpact's alpha.
				fadeTime = timeIntoAnimation / _timeToRun;
				// Parameters are "offsetX,offsetY,symmetrical": fractions of the hitbox size plus
				// a bool.Parse flag; true draws at scale 1 for both sides, false uses the side's
				// coefficient.
				string[] centerimpactOptions = _parameters.Split(new char[] { ',' });
				float centeroffsetx = float.Parse(centerimpactOptions[0], Global.NumFormatInfo);
				float centeroffsety = float.Parse(centerimpactOptions[1], Global.NumFormatInfo);
				bool symmetricalattack = bool.Parse(centerimpactOptions[2]);
				int impactCenter = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				int impactCenterH = Global.DrawingWrapper.GetSpriteSize(_image).Height;
				if (isAttacker)
				{
					// e.g. hitbox X 50, width 200, offsetX 0.5 gives 150; the defender's x is 800
					// - 150 = 650, before subtracting half the image width.
					wx = (int)(unitBeingAffected.UnitType.HitBox2.X + unitBeingAffected.UnitType.HitBox2.Width * centeroffsetx);
					wy = (int)(unitBeingAffected.UnitType.HitBox2.Y + unitBeingAffected.UnitType.HitBox2.Height * centeroffsety);
				}
				else
				{
					wx = (int)(FULL_BORDER_WIDTH * 2 - (unitBeingAffected.UnitType.HitBox1.X + unitBeingAffected.UnitType.HitBox1.Width * centeroffsetx));
					wy = (int)(unitBeingAffected.UnitType.HitBox1.Y + unitBeingAffected.UnitType.HitBox1.Height * centeroffsety);
				}
				wx -= (impactCenter / 2);
				wy -= (impactCenterH / 2);
				wx += _shakeOffsetX;
				wy += _shakeOffsetY;
				float coefficient2;
				if (symmetricalattack)
					coefficient2 = 1f;
				else
					coefficient2 = coefficient;
				// centerimpact draws tile 1 fully opaque; centerfadeimpact draws tile 0 with alpha
				// falling from 255 to 0 across the run.
				if (_type.ToLower() == "centerimpact")
				{
					Global.DrawingWrapper.SpriteBegin(_image);
					Global.DrawingWrapper.DrawSpriteTile(1, coefficient2, wx, wy);
					Global.DrawingWrapper.SpriteEnd();
				}
				else
				{
					Global.DrawingWrapper.SpriteBegin(_image);
					Global.DrawingWrapper.DrawSpriteTile(0, coefficient2, wx, wy, Color.White.ToArgb(), (int)((1f - fadeTime) * 255));
					Global.DrawingWrapper.SpriteEnd();
				}
				break;
			case "multiimpact":
				// The parameter is the number of impacts N; each lasts TimeToRun / N. E.g. run 1 s
				// and N 4 give 0.25 s slots; at 0.6 s the slot is 2 and the in-slot fraction 0.4,
				// so alpha is 153.
				flashTime = TimeToRun / int.Parse(_parameters, Global.NumFormatInfo); // Time each individual impact image remains
				numImages = (int)(timeIntoAnimation / flashTime);
				timePercent = (timeIntoAnimation % flashTime) / flashTime; // We should repeatedly get from 0 to 1 for each image.
				// Clamped so the alpha given to DrawSpriteTile stays within 0 to 255.
				if (timePercent < 0)
					timePercent = 0;
				if (timePercent > 1)
					timePercent = 1;
				// New image needed
				if (_effectPhase != numImages)
				{
					// Entering a new slot picks a new random point; after cleanup the phase is -1,
					// so slot 0 also gets one.
					_effectPhase = numImages;
					if (isAttacker)
						_impactPoints = _getPointsFromHitbox(unitBeingAffected.UnitType.HitBox2, 1);
					else
						_impactPoints = _getPointsFromHitbox(unitBeingAffected.UnitType.HitBox1, 1);
				}

				impactWidth1 = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				impactHeight1 = Global.DrawingWrapper.GetSpriteSize(_image).Height;

				// Preparation of the impact > where we draw it to the screen
				if (isAttacker)
					wx += _impactPoints[0].X;
				else
					wx += FULL_BORDER_WIDTH - _impactPoints[0].X;
				wx -= (impactWidth1 / 2);

				wy += _impactPoints[0].Y - (impactHeight1 / 2);

				wx += _shakeOffsetX;
				wy += _shakeOffsetY;

				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSpriteTile(1, 1f, wx, wy, Color.White.ToArgb(), (int)(255 * (1f - timePercent)));
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "sparkle":
				// Slots work as in multiimpact: the slot index (t / TimeToRun) * N picks a new
				// point on each change.
				flashTime = TimeToRun / int.Parse(_parameters, Global.NumFormatInfo); // Time each individual impact image remains
				numFlashes = (int)(((timeIntoAnimation / TimeToRun) * int.Parse(_parameters, Global.NumFormatInfo)));

				if (_effectPhase != numFlashes)
				{
					_effectPhase = numFlashes;
					if (isAttacker)
						_impactPoints = _getPointsFromHitbox(unitBeingAffected.UnitType.HitBox2, 1);
					else
						_impactPoints = _getPointsFromHitbox(unitBeingAffected.UnitType.HitBox1, 1);
				}

				impactWidth1 = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				impactHeight1 = Global.DrawingWrapper.GetSpriteSize(_image).Height;

				distanceToTravel = (timeIntoAnimation - (flashTime * numFlashes));
				// Fraction of the current slot elapsed, 0 to just under 1; times 1.5 it becomes
				// the second DrawSprite argument, ranging 0 to 1.5 within a slot.
				flickerTime = distanceToTravel / flashTime;

				if (isAttacker)
					wx += _impactPoints[0].X;
				else
					wx += FULL_BORDER_WIDTH - _impactPoints[0].X;
				wx -= (impactWidth1 / 2);

				wy += _impactPoints[0].Y - (impactHeight1 / 2);

				wx += _shakeOffsetX;
				wy += _shakeOffsetY;

				coefficient2 = 1f;
				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSprite(coefficient2, (float)(flickerTime * 1.5), wx, wy);
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "flicker":
				string[] flickerParameters = _parameters.Split(new char[] { ',' });
				// Parameters are "N,count": N slots over the run, each reseeding count points.
				// Alpha is 160 times a fade fraction that ramps in over the first 0.4 s and out
				// over the last 0.4 s.
				flashTime = TimeToRun / int.Parse(flickerParameters[0], Global.NumFormatInfo); // Time each individual impact image remains
				fadeTime = 0.4f;
				fadePercent = 1f;

				if (timeIntoAnimation < fadeTime)
				{
					fadePercent = timeIntoAnimation / fadeTime;
				}
				if (timeIntoAnimation > _timeToRun - fadeTime)
				{
					fadePercent = (_timeToRun - timeIntoAnimation) / fadeTime;
				}



				// Recomputed with the same value as above; numFlashes is the current slot index.
				flashTime = TimeToRun / int.Parse(flickerParameters[0], Global.NumFormatInfo); // Time each individual impact image remains
				numFlashes = (int)(((timeIntoAnimation / TimeToRun) * int.Parse(flickerParameters[0], Global.NumFormatInfo)));
				// New image needed
				if (_effectPhase != numFlashes)
				{
					_effectPhase = numFlashes;
					if (isAttacker)
						_impactPoints = _getPointsFromHitbox(unitBeingAffected.UnitType.HitBox2, int.Parse(flickerParameters[1], Global.NumFormatInfo));
					else
						_impactPoints = _getPointsFromHitbox(unitBeingAffected.UnitType.HitBox1, int.Parse(flickerParameters[1], Global.NumFormatInfo));
				}

				int dj;
				for (dj = 0; dj < _impactPoints.Length; dj++)
				{
					// wx and wy are reset on every pass because each point adds its own offsets.
					if (isAttacker)
						wx = 0;
					else
						wx = FULL_BORDER_WIDTH;
					wy = 0;

					impactWidth1 = Global.DrawingWrapper.GetSpriteSize(_image).Width;
					impactHeight1 = Global.DrawingWrapper.GetSpriteSize(_image).Height;

					// Timing stuff
					distanceToTravel = (timeIntoAnimation - (flashTime * numFlashes));
					flickerTime = distanceToTravel / flashTime;

					// Preparation of the impact > where we draw it to the screen
					if (isAttacker)
						wx += _impactPoints[dj].X;
					else
						wx += FULL_BORDER_WIDTH - _impactPoints[dj].X;
					wx -= (impactWidth1 / 2);

					wy += _impactPoints[dj].Y - (impactHeight1 / 2);

					wx += _shakeOffsetX;
					wy += _shakeOffsetY;

					i = 2; // There are two images "flickered."  This is not configurable at XML level, but this is an easyish change.
					// The sign flips four times per slot: (int)(fraction * 4) % 2; e.g. a fraction
					// of 0.3 gives 1, which is odd, so the scale is -1.
					if ((int)(flickerTime * i * 2) % 2 == 0)
						coefficient2 = 1f;
					else
						coefficient2 = -1f;
					Global.DrawingWrapper.SpriteBegin(_image);
					Global.DrawingWrapper.DrawSpriteTile(0, coefficient2, wx, wy, Color.White.ToArgb(), (int)(fadePercent * 160));
					Global.DrawingWrapper.SpriteEnd();
				}
				break;
			case "earthquake":
				// Waves of rock SPEWING OUT OF THE GROUND

				// Initialize rocks, if they don't exist.
				if (Earthquake.Rocks == null)
					Earthquake.InitializeEarthquake(_timeToRun, _image, isAttacker);

				// No more parms for earthquakes always rock from offscreen...

				// Do the magic math for the rocks
				Earthquake.DrawEarthquakes();

				break;
			case "rats":
				// Same lazy start as earthquake: the first draw after cleanup creates the rat
				// state, and later frames only advance it.
				if (Rat.Rats == null)
					Rat.InitializeRats(_timeToRun, _image, isAttacker);

				Rat.DrawRats();

				break;
			case "vines":
				// The first draw after cleanup creates all vines at once; later frames only redraw
				// them.
				if (Vine.Vines == null)
					Vine.InitializeVines(_timeToRun, _image, isAttacker);

				Vine.DrawVines();

				break;
			case "bitetop":
				// The image is centred on the hitbox and descends from 100 px above its resting
				// place over TimeToRun - 0.5 s, fading in over the first 0.25 s and out over the
				// last 0.25 s. E.g. a 1.5 s run gives a 1 s descent, so at 0.5 s it is 50 px above
				// rest.
				fadeTime = 0.25f;
				fadePercent = 1f;
				flashTime = _timeToRun - (fadeTime * 2); // "Recovery" time
				int screenTimePixelHeight;
				float bitePercent;
				// Despite its name, screenTimePixelHeight holds the image width and is used to
				// centre it horizontally.
				screenTimePixelHeight = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				impactHeight1 = Global.DrawingWrapper.GetSpriteSize(_image).Height;
				if (timeIntoAnimation < fadeTime)
					fadePercent = timeIntoAnimation / fadeTime;
				else if (timeIntoAnimation > _timeToRun - fadeTime)
					fadePercent = (_timeToRun - timeIntoAnimation) / fadeTime;

				flickerPercent = 1f;
				if (timeIntoAnimation < flashTime)
					flickerPercent = timeIntoAnimation / flashTime;

				if (isAttacker)
					wx = (int)(unitBeingAffected.UnitType.HitBox2.X + (unitBeingAffected.UnitType.HitBox2.Width * 0.5));
				else
					wx = (int)(FULL_BORDER_WIDTH * 2 - (unitBeingAffected.UnitType.HitBox1.X + (unitBeingAffected.UnitType.HitBox1.Width * 0.5)));
				wx -= (screenTimePixelHeight / 2);

				// Both sides use HitBox1 for the vertical position; at rest the image's bottom
				// edge sits 20 px below a third of the way down the hitbox.
				wy = (int)(unitBeingAffected.UnitType.HitBox1.Y + (unitBeingAffected.UnitType.HitBox1.Height * 0.33) - (100 * (1f - flickerPercent)) - (impactHeight1 - 20));

				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSpriteTile(0, 1f, wx, wy, Color.White.ToArgb(), (int)(fadePercent * 255));
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "bitebottom":
				// The mirror of bitetop: the image rises from 100 px below rest, and at rest its
				// top edge is 20 px above a third of the way down HitBox1, so the two images
				// overlap by 40 px.
				fadeTime = 0.25f;
				fadePercent = 1f;
				flashTime = _timeToRun - (fadeTime * 2); // "Recovery" time
				screenTimePixelHeight = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				impactHeight1 = Global.DrawingWrapper.GetSpriteSize(_image).Height;
				if (timeIntoAnimation < fadeTime)
					fadePercent = timeIntoAnimation / fadeTime;
				else if (timeIntoAnimation > _timeToRun - fadeTime)
					fadePercent = (_timeToRun - timeIntoAnimation) / fadeTime;

				bitePercent = 1f;
				if (timeIntoAnimation < flashTime)
					bitePercent = timeIntoAnimation / flashTime;

				if (isAttacker)
					wx = (int)(unitBeingAffected.UnitType.HitBox2.X + (unitBeingAffected.UnitType.HitBox2.Width * 0.5));
				else
					wx = (int)(FULL_BORDER_WIDTH * 2 - (unitBeingAffected.UnitType.HitBox1.X + (unitBeingAffected.UnitType.HitBox1.Width * 0.5)));
				wx -= (screenTimePixelHeight / 2);

				wy = (int)(unitBeingAffected.UnitType.HitBox1.Y + (unitBeingAffected.UnitType.HitBox1.Height * 0.33) + (100 * (1f - bitePercent)) - 20);

				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSpriteTile(0, 1f, wx, wy, Color.White.ToArgb(), (int)(fadePercent * 255));
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "rain":
				// Draws a column of copies spaced 200 px apart whose leading copy falls 800 px per
				// second from y -200, fading over the last 0.5 s; e.g. at 0.5 s copies are at y
				// 200 and 0.
				fadeTime = 0.5f;
				fadePercent = 1f;
				if (timeIntoAnimation > _timeToRun - fadeTime)
					fadePercent = (_timeToRun - timeIntoAnimation) / fadeTime;

				const float RAIN_APPEAR_IN_HALF = 0.25f; // Amount of time it takes for the images to get to the bottom of the sprite

				int rainStart = -200; // Start off screen
				// 1 / 0.25 * 200 = 800 px per second.
				rainStart += (int)((1f / RAIN_APPEAR_IN_HALF) * 200 * timeIntoAnimation);

				float proportionOfTimeToEnd = TimeToRun - RAIN_APPEAR_IN_HALF;
				int rainEnd = -200 + (int)(proportionOfTimeToEnd * ((1f / RAIN_APPEAR_IN_HALF) * 200));

				int currentRain = rainStart;

				int rainIndex = 1;

				// Copies are stacked upward from the leading one until they reach -200; those at y
				// 600 or below are skipped.
				while (currentRain > -200)
				{
					if (currentRain < 600) // Dont bother drawing ones that're off screen
					{
						Global.DrawingWrapper.SpriteBegin(_image);
						Global.DrawingWrapper.DrawSpriteTile(0, 1f, wx, currentRain, Color.White.ToArgb(), (int)(fadePercent * 255));
						Global.DrawingWrapper.SpriteEnd();
					}
					currentRain -= 200;
					rainIndex++;
				}
				break;
			case "lightning":
				fadeTime = 0.5f;
				fadePercent = 1f;
				if (timeIntoAnimation < fadeTime)
					fadePercent = 1 - (timeIntoAnimation / (_timeToRun - fadeTime));
				else
					fadePercent = 1 - ((timeIntoAnimation - fadeTime) / (_timeToRun - fadeTime));
				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSpriteTile(0, coefficient, wx, 0, Color.White.ToArgb(), (int)(fadePercent * 255));
				Global.DrawingWrapper.SpriteEnd();
				// Also washes the whole 800x600 screen with white at 0.8 of the image's alpha.
				Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.White.ToArgb(), (int)(fadePercent * 0.8 * 255));
				break;
			case "spritesidefadeslide":
				float spriteSideFadeAmount;
				spriteSideFadeAmount = timeIntoAnimation / _timeToRun;

				int dropGravity = 1200; // The speed at which the sprite falls.

				// y follows 1200 * t * t and reaches the target when t = TimeToRun; e.g. a 0.5 s
				// run starts 300 px above the target.
				int dropFinalTopPosition = (int)(dropGravity * (_timeToRun * _timeToRun));

				// Parameters are "offsetX,offsetY", fractions of the hitbox size giving the target
				// point, mirrored from 800 for the defender.
				string[] spriteSideFadeParams = _parameters.Split(new char[] { ',' });
				float spriteSideFadeOffsetX = float.Parse(spriteSideFadeParams[0], Global.NumFormatInfo);
				float spriteSideFadeOffsetY = float.Parse(spriteSideFadeParams[1], Global.NumFormatInfo);

				int spriteSideFadeWidth = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				int spriteSideFadeHeight = Global.DrawingWrapper.GetSpriteSize(_image).Height;
				if (isAttacker)
				{
					wx = (int)(unitBeingAffected.UnitType.HitBox2.X + unitBeingAffected.UnitType.HitBox2.Width * spriteSideFadeOffsetX);
					wy = (int)(unitBeingAffected.UnitType.HitBox2.Y + unitBeingAffected.UnitType.HitBox2.Height * spriteSideFadeOffsetY);
				}
				else
				{
					wx = (int)(FULL_BORDER_WIDTH * 2 - (unitBeingAffected.UnitType.HitBox1.X + unitBeingAffected.UnitType.HitBox1.Width * spriteSideFadeOffsetX));
					wy = (int)(unitBeingAffected.UnitType.HitBox1.Y + unitBeingAffected.UnitType.HitBox1.Height * spriteSideFadeOffsetY);
				}
				wx -= (spriteSideFadeWidth / 2);
				wy -= (spriteSideFadeHeight / 2);

				if (isAttacker)
				{
					// x moves linearly from 800 at the start to the target at the end; the
					// defender instead comes in from -width.
					wx = FULL_BORDER_WIDTH * 2 - (int)(spriteSideFadeAmount * (FULL_BORDER_WIDTH * 2 - wx));
				}
				else
				{
					wx = 0 - spriteSideFadeWidth + (int)(spriteSideFadeAmount * (wx + spriteSideFadeWidth));
				}

				wy = wy - dropFinalTopPosition + (int)((dropGravity * (timeIntoAnimation * timeIntoAnimation))); // Followes gravity equation...

				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSpriteTile(0, coefficient, wx, wy);
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "spritesideslide":
				// Like spritesidefadeslide without the fall, and with the start sides swapped: the
				// attacker's image comes in from -width and the defender's from 800.
				spriteSideFadeAmount = timeIntoAnimation / _timeToRun;

				spriteSideFadeParams = _parameters.Split(new char[] { ',' });
				spriteSideFadeOffsetX = float.Parse(spriteSideFadeParams[0], Global.NumFormatInfo);
				spriteSideFadeOffsetY = float.Parse(spriteSideFadeParams[1], Global.NumFormatInfo);

				spriteSideFadeWidth = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				spriteSideFadeHeight = Global.DrawingWrapper.GetSpriteSize(_image).Height;
				if (isAttacker)
				{
					wx = (int)(unitBeingAffected.UnitType.HitBox2.X + unitBeingAffected.UnitType.HitBox2.Width * spriteSideFadeOffsetX);
					wy = (int)(unitBeingAffected.UnitType.HitBox2.Y + unitBeingAffected.UnitType.HitBox2.Height * spriteSideFadeOffsetY);
				}
				else
				{
					wx = (int)(FULL_BORDER_WIDTH * 2 - (unitBeingAffected.UnitType.HitBox1.X + unitBeingAffected.UnitType.HitBox1.Width * spriteSideFadeOffsetX));
					wy = (int)(unitBeingAffected.UnitType.HitBox1.Y + unitBeingAffected.UnitType.HitBox1.Height * spriteSideFadeOffsetY);
				}
				wx -= (spriteSideFadeWidth / 2);
				wy -= (spriteSideFadeHeight / 2);

				if (isAttacker)
				{
					wx = 0 - spriteSideFadeWidth + (int)(spriteSideFadeAmount * (wx + spriteSideFadeWidth));
				}
				else
				{
					wx = FULL_BORDER_WIDTH * 2 - (int)(spriteSideFadeAmount * (FULL_BORDER_WIDTH * 2 - wx));
				}

				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSpriteTile(0, coefficient, wx, wy);
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "spritetopslide":
				spriteSideFadeAmount = timeIntoAnimation / _timeToRun;

				spriteSideFadeParams = _parameters.Split(new char[] { ',' });
				spriteSideFadeOffsetX = float.Parse(spriteSideFadeParams[0], Global.NumFormatInfo);
				spriteSideFadeOffsetY = float.Parse(spriteSideFadeParams[1], Global.NumFormatInfo);

				spriteSideFadeWidth = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				spriteSideFadeHeight = Global.DrawingWrapper.GetSpriteSize(_image).Height;
				if (isAttacker)
				{
					wx = (int)(unitBeingAffected.UnitType.HitBox2.X + unitBeingAffected.UnitType.HitBox2.Width * spriteSideFadeOffsetX);
					wy = (int)(unitBeingAffected.UnitType.HitBox2.Y + unitBeingAffected.UnitType.HitBox2.Height * spriteSideFadeOffsetY);
				}
				else
				{
					wx = (int)(FULL_BORDER_WIDTH * 2 - (unitBeingAffected.UnitType.HitBox1.X + unitBeingAffected.UnitType.HitBox1.Width * spriteSideFadeOffsetX));
					wy = (int)(unitBeingAffected.UnitType.HitBox1.Y + unitBeingAffected.UnitType.HitBox1.Height * spriteSideFadeOffsetY);
				}
				wx -= (spriteSideFadeWidth / 2);
				wy -= (spriteSideFadeHeight / 2);

				// Slides straight down from just above the screen (-height) to the target; scale
				// 1, so it is not mirrored.
				wy = 0 - spriteSideFadeHeight + (int)(spriteSideFadeAmount * (wy + spriteSideFadeHeight));

				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSpriteTile(0, 1f, wx, wy);
				Global.DrawingWrapper.SpriteEnd();
				break;
			case "spritedrop":
				// Starts at the target and moves away at 400 px per second (attacker to +x,
				// defender to -x) while falling 1200 * t * t; e.g. at 0.5 s it has moved 200 px
				// sideways and 300 px down.
				int spriteDropAmount = 400; // Horizontal speed of the drop
				dropGravity = 1200;
				spriteSideFadeAmount = timeIntoAnimation / _timeToRun;

				spriteSideFadeParams = _parameters.Split(new char[] { ',' });
				spriteSideFadeOffsetX = float.Parse(spriteSideFadeParams[0], Global.NumFormatInfo);
				spriteSideFadeOffsetY = float.Parse(spriteSideFadeParams[1], Global.NumFormatInfo);

				spriteSideFadeWidth = Global.DrawingWrapper.GetSpriteSize(_image).Width;
				spriteSideFadeHeight = Global.DrawingWrapper.GetSpriteSize(_image).Height;
				if (isAttacker)
				{
					wx = (int)(unitBeingAffected.UnitType.HitBox2.X + unitBeingAffected.UnitType.HitBox2.Width * spriteSideFadeOffsetX);
					wy = (int)(unitBeingAffected.UnitType.HitBox2.Y + unitBeingAffected.UnitType.HitBox2.Height * spriteSideFadeOffsetY);
				}
				else
				{
					wx = (int)(FULL_BORDER_WIDTH * 2 - (unitBeingAffected.UnitType.HitBox1.X + unitBeingAffected.UnitType.HitBox1.Width * spriteSideFadeOffsetX));
					wy = (int)(unitBeingAffected.UnitType.HitBox1.Y + unitBeingAffected.UnitType.HitBox1.Height * spriteSideFadeOffsetY);
				}
				wx -= (spriteSideFadeWidth / 2);
				wy -= (spriteSideFadeHeight / 2);

				if (isAttacker)
				{
					wx = wx + (int)(spriteDropAmount * timeIntoAnimation);
				}
				else
				{
					wx = wx - (int)(spriteDropAmount * timeIntoAnimation);
				}

				wy = wy + (int)((dropGravity * (timeIntoAnimation * timeIntoAnimation))); // Followes gravity equation...

				Global.DrawingWrapper.SpriteBegin(_image);
				Global.DrawingWrapper.DrawSpriteTile(0, coefficient, wx, wy);
				Global.DrawingWrapper.SpriteEnd();
				break;
			default:
				break;
		}
	}

	// Returns a deep copy of the BattleEffect.
	public BattleEffect Clone()
	{
		// Copies every field, delay and parameters included; the fields are strings and numbers,
		// so changing the copy's fields leaves the original as it was.
		BattleEffect e = new BattleEffect(_id, _timeToRun, _image, _imageFileName, _numFrames, _type);
		e._parameters = _parameters;
		e._delay = _delay;
		return e;
	}


	/// <summary>
	/// The earthquake code - creates the lovely earthquake effects.
	/// </summary>
	public class Earthquake
	{
		/// <summary>
		/// Live rocks of the running earthquake; null means it has not been initialised since the
		/// last cleanup. Each instance is one rock with a centre X, Y and a velocity MX, MY in
		/// pixels per second.
		/// </summary>
		public static ArrayList Rocks = null;

		public int X = 0;
		public int Y = 0;
		public float MX = 0.0f;
		public float MY = 0.0f;
		/// <summary>
		/// 1.0 to 1.6, drawn as both scale arguments.
		/// </summary>
		private float _scale = 0f;

		/// <summary>
		/// Pixels per second squared, added to MY each frame.
		/// </summary>
		private static float _gravity = 1400f; // In pixels per second per second
		/// <summary>
		/// Average spawn rate; fractions of a rock are resolved by chance in DrawEarthquakes.
		/// </summary>
		private static float _newRocksPerSecond = 20f;

		/// <summary>
		/// The latest frame's elapsed seconds, shared by every rock; ApplyMomentumAndGravity relies
		/// on DrawEarthquakes having set it first.
		/// </summary>
		private static float _timeSinceLastUpdate = 0f;

		/// <summary>
		/// Used to stop spawning rocks that would still be in the air when the animation ends.
		/// </summary>
		private static float _lengthOfAnimation = 0f;
		private static float _totalTimeElapsed = 0f;

		private static string _imageName;
		/// <summary>
		/// Read by the constructor to choose a half of the screen, so it must be set by
		/// InitializeEarthquake before rocks are created.
		/// </summary>
		private static bool _isAttacker = false;

		private static DateTime _lastUpdate;

		// Initialize variables.
		public static void InitializeEarthquake(float lengthOfAnimation, string imageName, bool isAttacker)
		{
			// Resets the list, clocks and image; the effect's length is kept to limit spawning
			// near the end.
			Rocks = new ArrayList();
			_timeSinceLastUpdate = 0f;

			// AnimationHandler values
			_lengthOfAnimation = lengthOfAnimation;
			_totalTimeElapsed = 0f;

			_imageName = imageName;
			_isAttacker = isAttacker;

			// Starts the wall clock, so the first DrawEarthquakes measures from this moment.
			_lastUpdate = System.DateTime.Now;
		}

		public static void DrawEarthquakes()
		{
			// Update _timeSinceLastUpdate (how much time since.. yeah)
			_timeSinceLastUpdate = (float)new TimeSpan((System.DateTime.Now.Ticks - _lastUpdate.Ticks)).TotalSeconds;
			_lastUpdate = System.DateTime.Now;

			// Update _totalTimeElapsed (AnimationHandler's flavor)
			_totalTimeElapsed += _timeSinceLastUpdate;

			// Create the new rocks.
			float rocksToMake = _timeSinceLastUpdate * _newRocksPerSecond;
			// The fractional part is a spawn chance; e.g. a 0.033 s frame gives 0.66 rocks: none
			// for sure, plus a 66% chance of one.
			int rocksToMake_Int = (int)rocksToMake;
			if (Global.Random.Next(100) < ((rocksToMake - (int)rocksToMake) * 100))
				rocksToMake_Int++;
			for (int i = 0; i < rocksToMake_Int; i++)
			{
				Earthquake rockTemp = new Earthquake();

				// 2|MY| / g is the time for a rock to go up and fall back to its start; e.g. MY
				// -750 gives about 1.07 s, and the rock is only kept if more time than that
				// remains.
				if ((0 - (rockTemp.MY / _gravity) * 2) < (_lengthOfAnimation - _totalTimeElapsed))
					Rocks.Add(rockTemp); // We're good to go
				else
					rockTemp = null; // Don't bother to create one
			}

			// Draw all the rocks... also, move the rocks.
			Global.DrawingWrapper.SpriteBegin(_imageName);
			// Iterating from the end lets RemoveAt drop a rock without skipping the next one.
			for (int i = Rocks.Count - 1; i >= 0; i--)
			{
				((Earthquake)(Rocks[i])).ApplyMomentumAndGravity();

				// Rocks start at 600 and move up on their first step, so passing 600 means they
				// have fallen back down.
				if (((Earthquake)(Rocks[i])).Y > 600)
					Rocks.RemoveAt(i);
				else
					((Earthquake)(Rocks[i])).Draw();
			}
			Global.DrawingWrapper.SpriteEnd();
		}

		public Earthquake()
		{
			// X is 0..369 on the attacker's half, or 400..769 when the effect targets the
			// defender.
			X = Global.Random.Next(370);
			if (!_isAttacker)
				X += 400;
			Y = 600;

			// MX is -150..149 px/s sideways; MY is -899..-600, upward.
			MX = (float)Global.Random.Next(300) - 150f;
			MY = 0f - ((float)Global.Random.Next(300) + 600f);

			// Float division: 0, 0.1 … 0.6 added to 1.
			_scale = ((float)Global.Random.Next(7)) / 10 + 1f;
		}

		public void ApplyMomentumAndGravity()
		{
			// Position moves with the old velocity, then gravity updates the velocity; each step
			// is truncated to whole pixels.
			X = (int)(X + MX * _timeSinceLastUpdate);
			Y = (int)(Y + MY * _timeSinceLastUpdate);

			MY += _gravity * _timeSinceLastUpdate;
		}

		public void Draw()
		{
			int rockWidth = Global.DrawingWrapper.GetSpriteSize(_imageName).Width;
			int rockHeight = Global.DrawingWrapper.GetSpriteSize(_imageName).Height;

			// Offsets by half the sprite size so X, Y is the rock's centre.
			Global.DrawingWrapper.DrawSprite(_scale, _scale, X - (rockWidth / 2), Y - (rockHeight / 2));
		}
	}

	/// <summary>
	/// The rat code - creates the rats that go on/off screen when Zeth casts "rats..."
	/// </summary>
	public class Rat
	{
		/// <summary>
		/// Live rats of the running effect; null until InitializeRats runs after a cleanup. Each
		/// instance has a position X, Y and a velocity MX, MY in pixels per second.
		/// </summary>
		public static ArrayList Rats = null;

		public int X = 0;
		public int Y = 0;
		public float MX = 0.0f;
		public float MY = 0.0f;
		private float _scale = 1.0f;

		/// <summary>
		/// Average spawn rate; fractional rats are resolved by chance as with rocks.
		/// </summary>
		private static float _newRatsPerSecond = 60f;

		private static float _timeSinceLastUpdate = 0f;

		private static float _lengthOfAnimation = 0f;
		private static float _totalTimeElapsed = 0f;

		private static string _imageName;
		private static bool _isAttacker = false;

		private static DateTime _lastUpdate;

		// Initialize variables.
		public static void InitializeRats(float lengthOfAnimation, string imageName, bool isAttacker)
		{
			// Resets the list, clocks, image and side; the effect's length limits spawning near
			// the end.
			Rats = new ArrayList();
			_timeSinceLastUpdate = 0f;

			// AnimationHandler values
			_lengthOfAnimation = lengthOfAnimation;
			_totalTimeElapsed = 0f;

			_imageName = imageName;
			_isAttacker = isAttacker;

			_lastUpdate = System.DateTime.Now;
		}

		public static void DrawRats()
		{
			// Update _timeSinceLastUpdate (how much time since.. yeah)
			_timeSinceLastUpdate = (float)new TimeSpan((System.DateTime.Now.Ticks - _lastUpdate.Ticks)).TotalSeconds;
			_lastUpdate = System.DateTime.Now;

			// Update _totalTimeElapsed (AnimationHandler's flavor)
			_totalTimeElapsed += _timeSinceLastUpdate;

			// Create the new rats.
			float ratsToMake = _timeSinceLastUpdate * _newRatsPerSecond;
			int ratsToMake_Int = (int)ratsToMake;
			if (Global.Random.Next(100) < ((ratsToMake - (int)ratsToMake) * 100))
				ratsToMake_Int++;
			for (int i = 0; i < ratsToMake_Int; i++)
			{
				Rat ratTemp = new Rat();

				// 1100 / MX is the time to cross 1100 px; e.g. MX 800 gives 1.375 s, and the rat
				// is only added when more time than that remains.
				if ((1100f / ratTemp.MX) < (_lengthOfAnimation - _totalTimeElapsed))
					Rats.Add(ratTemp); // We're good to go
				else
					ratTemp = null; // Don't bother to create one
			}

			// Draw all the rats... also, move the rats.
			Global.DrawingWrapper.SpriteBegin(_imageName);
			for (int i = 0; i < Rats.Count; i++)
			{
				((Rat)(Rats[i])).ApplyMomentumAndGravity();

				// Rats are dropped once past 800 on the right or -300 on the left, the points
				// where they spawn on either side.
				if ((((Rat)(Rats[i])).X > 800) || (((Rat)(Rats[i])).X < -300))
					Rats.RemoveAt(i);
				else
					((Rat)(Rats[i])).Draw();
			}
			Global.DrawingWrapper.SpriteEnd();
		}

		public Rat()
		{
			// Runs left to right from -300 at 700..899 px/s; when isAttacker is set it starts at
			// 800 and runs right to left at the same speed.
			X = -300;
			MX = 700f + (float)(Global.Random.Next(200));
			if (_isAttacker)
			{
				X = 800;
				MX = 0f - MX;
			}
			// Y is 400..574 and MY starts at -20..20.
			Y = Global.Random.Next(175) + 400;

			MY = (float)(Global.Random.Next(41)) - 20f;

			_scale = 1f;
		}

		public void ApplyMomentumAndGravity()
		{
			X = (int)(X + MX * _timeSinceLastUpdate);
			Y = (int)(Y + MY * _timeSinceLastUpdate);

			// MY takes a random step of -2..2 each frame, so the vertical drift wanders.
			MY = MY + (float)(Global.Random.Next(5)) - 2f;
		}

		public void Draw()
		{
			// Rats running right to left are drawn with a negative scale.
			if (_isAttacker)
				Global.DrawingWrapper.DrawSpriteTile(0, 0f - _scale, X, Y);
			else
				Global.DrawingWrapper.DrawSpriteTile(0, _scale, X, Y);
		}
	}

	/// <summary>
	/// The vine code - creates the vines that grow and recede when Cireus casts "vines..."
	/// </summary>
	public class Vine
	{
		/// <summary>
		/// All vines of the running effect, created at once by InitializeVines; null until then
		/// after a cleanup.
		/// </summary>
		public static ArrayList Vines = null;

		public int x = 0;
		public int y = 0;
		private float _scale = 1.0f;

		/// <summary>
		/// The number of vines InitializeVines creates.
		/// </summary>
		private static float _numTotalVines = 30f;

		private static float _timeSinceLastUpdate = 0f;

		private static float _lengthOfAnimation = 0f;
		private static float _totalTimeElapsed = 0f;
		/// <summary>
		/// Each vine's rise and sink times are _fadeInMin plus Next(30) / 100, i.e. 0.40..0.69 s;
		/// the second field sets the width of that random range.
		/// </summary>
		private static float _fadeInMin = 0.4f;
		private static float _fadeInMax = 0.3f;
		/// <summary>
		/// The bounce amplitude in pixels, also used in the resting y.
		/// </summary>
		private static int _bounceRange = 20;

		private static string _imageName;
		private static bool _isAttacker = false;
		private static DateTime _lastUpdate;
		/// <summary>
		/// Cached in InitializeVines before any vine is built, because the constructor reads them.
		/// </summary>
		private static int _spriteWidth = 0;
		private static int _spriteHeight = 0;

		/// <summary>
		/// Per vine: whether it is mirrored and whether its bounce starts downward or upward on
		/// screen.
		/// </summary>
		private bool _isReversed = false;
		private bool _goesUpFirst = false;
		private float _fadeInTime = 0f;
		private float _fadeOutTime = 0f;

		// Initialize variables.
		public static void InitializeVines(float lengthOfAnimation, string imageName, bool isAttacker)
		{
			// The order matters: clocks, image and sprite size are set before the vines are
			// constructed, since the constructor reads them.
			_timeSinceLastUpdate = 0f;

			// AnimationHandler values
			_lengthOfAnimation = lengthOfAnimation;
			_totalTimeElapsed = 0f;

			_imageName = imageName;
			_isAttacker = isAttacker;

			_lastUpdate = System.DateTime.Now;

			_spriteWidth = Global.DrawingWrapper.GetSpriteSize(_imageName).Width;
			_spriteHeight = Global.DrawingWrapper.GetSpriteSize(_imageName).Height;

			Vines = new ArrayList();
			for (int i = 0; i < _numTotalVines; i++)
				Vines.Add(new Vine());
		}

		public static void DrawVines()
		{
			// Update _timeSinceLastUpdate (how much time since.. yeah)
			_timeSinceLastUpdate = (float)new TimeSpan((System.DateTime.Now.Ticks - _lastUpdate.Ticks)).TotalSeconds;
			// Wall-clock time since the last call, summed into _totalTimeElapsed, which drives
			// each vine's phase.
			_lastUpdate = System.DateTime.Now;

			// Update _totalTimeElapsed (AnimationHandler's flavor)
			_totalTimeElapsed += _timeSinceLastUpdate;

			// Draw all the vines...
			Global.DrawingWrapper.SpriteBegin(_imageName);
			// No vines are added or removed here; all were created at initialisation.
			for (int i = 0; i < Vines.Count; i++)
			{
				((Vine)(Vines[i])).Draw();
			}
			Global.DrawingWrapper.SpriteEnd();
		}

		public Vine()
		{
			// Rise and sink times are chosen independently, so vines move out of step.
			_fadeInTime = _fadeInMin + ((float)Global.Random.Next((int)(_fadeInMax * 100)) / 100f);
			_fadeOutTime = _fadeInMin + ((float)Global.Random.Next((int)(_fadeInMax * 100)) / 100f);
			// Set reverse
			if (Global.Random.Next(2) == 1)
				_isReversed = true;
			else
				_isReversed = false;
			// Go up/bounce first?
			if (Global.Random.Next(2) == 1)
				_goesUpFirst = true;
			else
				_goesUpFirst = false;

			// Set vine properties
			x = Global.Random.Next(400 - _spriteWidth);

			// x was picked in 0..(399 - width), keeping the sprite inside its half; the defender's
			// half adds 400. A sprite wider than 400 makes Next throw ArgumentOutOfRangeException.
			if (!_isAttacker)
				x += 400;
			// The top edge sits 20..39 px below 600 - height, e.g. 420..439 for a 200 px sprite,
			// leaving room for the 20 px bounce.
			y = 600 - (_spriteHeight - (_bounceRange + Global.Random.Next(20)));

			// Scale 1.0 to 2.9 in steps of 0.1.
			_scale = 1f + (((float)Global.Random.Next(20)) / 10);
		}

		public void Draw()
		{
			// Three phases: rise from a full sprite height below over the rise time, bounce in the
			// middle, and sink over the last sink time.
			int myX = x;
			int myY = y;

			// Handle fade in and fade out...
			if (_totalTimeElapsed < _fadeInTime)
			{
				// e.g. height 200 and a 0.5 s rise give 100 px below rest at 0.25 s.
				myY = y + (int)((float)_spriteHeight * (1f - (_totalTimeElapsed / _fadeInTime)));
			}
			else if ((_lengthOfAnimation - _totalTimeElapsed) < _fadeOutTime)
			{
				myY = y + (int)((float)_spriteHeight * (1f - ((_lengthOfAnimation - _totalTimeElapsed) / _fadeOutTime)));
			}
			else
			{
				int levFullBounceWaves = 1;
				// As in levitate, the middle time holds 1.5 sine waves, each taking (length - rise
				// - sink) / 1.5 seconds.
				float timeToFullBounce = (float)((_lengthOfAnimation - (_fadeInTime + _fadeOutTime)) /
				(levFullBounceWaves + 0.5));
				float bouncePercent = (float)Math.Sin(((_totalTimeElapsed - _fadeInTime) % timeToFullBounce) / timeToFullBounce * 2 * Math.PI);
				int levBounceZ = (int)(bouncePercent * (float)_bounceRange);
				// The sign of the bounce depends on the vine, so neighbours move in opposite
				// directions.
				if (_goesUpFirst)
					myY = y + levBounceZ;
				else
					myY = y - levBounceZ;
			}

			// Mirrored vines are drawn with a negative scale.
			if (_isReversed)
				Global.DrawingWrapper.DrawSpriteTile(0, 0f - _scale, myX, myY);
			else
				Global.DrawingWrapper.DrawSpriteTile(0, _scale, myX, myY);
		}
	}
}
