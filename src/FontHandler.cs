/*
 * Keeps a static table that pairs each named System.Drawing font with a Direct3D font built from
 * it, and supplies GDI+ text-measuring helpers. InitializeFontHandler must run first, since it
 * creates the table and sets the device that every later Direct3D font is built on.
 * MeasureDisplayStringWidth gives the pixel width of a string. GetStringThatFitsInArea uses that
 * width to search for the longest prefix, or with a right anchor the longest suffix, that fits a
 * width. GetFullWordsThatFitInArea then trims that result back to a word boundary.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using D3D = Microsoft.DirectX.Direct3D;

public class FontHandler
{
    //Hashtable of D3D Fonts
    private static Hashtable FontHandles;
    /// <summary>
    /// Device handed to every Direct3D font built by _createD3DFontFromSystemDrawingFont.
    /// </summary>
    private static Microsoft.DirectX.Direct3D.Device _device;

    //private wrapper class, since we need to store both fonts
    private struct StoredFont
    {
        /// <summary>
        /// Kept next to the Direct3D font so GetSystemFont can return the GDI+ font for measuring
        /// with the same name.
        /// </summary>
        public Font SysFont;
        public Microsoft.DirectX.Direct3D.Font D3DFont;
    }

    //Convert a System.Drawing.Font to a D3D Font and then throw them both into a StoredFont object, which is returned
    private static StoredFont _createD3DFontFromSystemDrawingFont(Font font)
    {
        StoredFont sf;
        sf.SysFont = font;
        // Built on whatever device is stored at this moment, so fonts added before a later
        // InitializeFontHandler call keep the earlier device.
        sf.D3DFont = new Microsoft.DirectX.Direct3D.Font(_device, font);
        return sf;
    }

    //Initializer must be called before using the FontHandler (pass it your device to make this all work)
    public static void InitializeFontHandler(Microsoft.DirectX.Direct3D.Device device)
    {
        _device = device;
        // A fresh table replaces the old one, so calling this again forgets every font added
        // before.
        FontHandles = new Hashtable();
    }
    public static void AddFont(string fontName, Font font)
    {
        // Hashtable.Add throws on a name already present, so a name must be removed before it is
        // added again.
        FontHandles.Add(fontName, _createD3DFontFromSystemDrawingFont(font));
    }
    public static void AddFont(string ttfFile)
    {
        try
        {
            PrivateFontCollection pfc = new PrivateFontCollection();
            pfc.AddFontFile(ttfFile);
        }
        catch { }
    }
    public static D3D.Font GetFont(string fontName)
    {
        // For an unknown name the indexer gives null and the unboxing cast throws a
        // NullReferenceException.
        return ((StoredFont)FontHandles[fontName]).D3DFont;
    }
    public static Font GetSystemFont(string fontName)
    {
        return ((StoredFont)FontHandles[fontName]).SysFont;
    }

    //get rid of this font for whatever reason
    public static void RemoveFont(string fontName)
    {
        // Removing a name that is not in the table does nothing.
        FontHandles.Remove(fontName);
    }

    /// <summary>
    /// Used by SI_BitmapFont.DrawString to place each wrapped line inside the given width.
    /// </summary>
    public enum TextAlign
    {
        Left,
        Center,
        Right
    }


    public static int MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
    {
        // Empty text is 0 wide and is not measured.
        if (text == "")
        {
            return 0;
        }

        // Trailing spaces are counted, so "a " measures wider than "a" and the fit searches see
        // spaces.
        System.Drawing.StringFormat format = new System.Drawing.StringFormat(StringFormatFlags.MeasureTrailingSpaces);
        System.Drawing.RectangleF rect = new System.Drawing.RectangleF(0, 0, 1000, 1000);
        // One range over the whole string, so regions[0] bounds all of its characters.
        System.Drawing.CharacterRange[] ranges = { new System.Drawing.CharacterRange(0, text.Length) };
        System.Drawing.Region[] regions = new System.Drawing.Region[1];

        format.SetMeasurableCharacterRanges(ranges);

        regions = graphics.MeasureCharacterRanges(text, font, rect, format);
        rect = regions[0].GetBounds(graphics);

        // Right edge plus one, truncated: a right edge of 57.4 gives 58.
        return (int)(rect.Right + 1.0f);
    }
    public static string GetFullWordsThatFitInArea(Graphics graphics, string fullText, Font font, int widthOfTargetArea, bool anchorLeftSide)
    {
        // Only when something was cut is the partial word on the cut side removed.
        string text = GetStringThatFitsInArea(graphics, fullText, font, widthOfTargetArea, anchorLeftSide);
        if (fullText != text)
        {
            // For a left-anchored fit, the text after the last space is cut. For a right-anchored
            // fit, the text before the first space is cut.
            if (anchorLeftSide)
            {
                // Left anchor: "hello big wo" has its last space at 9 and becomes "hello big";
                // with no space at all the text is kept whole.
                text = text.TrimStart(new char[] { ' ' });
                int LastSpace = text.LastIndexOf(" ");
                if (LastSpace > -1)
                {
                    text = text.Substring(0, LastSpace);
                }
            }
            else
            {
                // Right anchor: "lo big world" has its first space at 2 and becomes "big world".
                text = text.TrimEnd(new char[] { ' ' });
                int FirstSpace = text.IndexOf(" ");
                if (FirstSpace > -1)
                {
                    text = text.Substring(FirstSpace + 1);
                }
            }
        }
        return text;
    }
    public static string GetStringThatFitsInArea(Graphics graphics, string fullText, Font font, int widthOfTargetArea, bool anchorLeftSide)
    {
        // Reversing lets one prefix search serve both anchors: a suffix of the text is a prefix of
        // the reversed text.
        string text = "";
        if (anchorLeftSide)
        {
            text = fullText;
        }
        else
        {
            text = FontHandler.ReverseString(fullText);
        }

        //get prelim length
        int iLength = 0;
        string rval = "";
        bool done = false;
        if (text == "")
        {
            iLength = 0;
        }
        else
        {
            // The whole text is measured first; if it fits it is returned as is, with no search.
            iLength = FontHandler.MeasureDisplayStringWidth(graphics, text, font);

            if (iLength > widthOfTargetArea)
            {
                //revised binary search algorithm
                int left = 0;
                int right = text.Length;
                float ratio = (float)0;
                int Measured = iLength;
                int FakeMeasured = iLength;
                string TestText = "";
                int testSize = 0;

                while (!done)
                {
                    // Next guess scales the full length by target over last measured width: target
                    // 200, measured 400, 30 characters gives 15.
                    ratio = (float)widthOfTargetArea / (float)FakeMeasured;

                    testSize = (int)((float)ratio * text.Length);
                    // Clamps the guess into left+1..right so each round narrows the range.
                    if (testSize < left)
                    {
                        testSize = (left + 1);
                    }
                    if (testSize >= right)
                    {
                        testSize = right;
                    }
                    TestText = text.Substring(0, testSize);
                    if (anchorLeftSide)
                    {
                        FakeMeasured = MeasureDisplayStringWidth(graphics, TestText, font);
                    }
                    else
                    {
                        // The reversed candidate is turned back before measuring, so width is
                        // taken in display order.
                        FakeMeasured = MeasureDisplayStringWidth(graphics, FontHandler.ReverseString(TestText), font);
                    }

                    //check for complete
                    if (FakeMeasured <= widthOfTargetArea)
                    {
                        // A fit proves at least testSize characters fit; otherwise at most
                        // testSize-1 can.
                        left = testSize;
                    }
                    else
                    {
                        right = testSize - 1;
                    }

                    //check for max/min and break if needed
                    if (left == right)
                    {
                        done = true;
                    }
                }
                rval = text.Substring(0, left);
            }
            else
            {
                done = true;
                rval = text;
            }
        }
        if (anchorLeftSide)
        {
            return rval;
        }
        else
        {
            // Reversing the kept prefix of the reversed text gives the fitting suffix in its
            // display order.
            return FontHandler.ReverseString(rval);
        }
    }
    /// <summary>
    /// Builds the result one character at a time from the end: "abc" gives "cba", and "" gives "".
    /// </summary>
    public static string ReverseString(string stringToReverse)
    {
        string stringReturned = "";
        for (int i = (stringToReverse.Length - 1); i >= 0; i--)
        {
            stringReturned = stringReturned + stringToReverse.Substring(i, 1);
        }
        return stringReturned;

    }//end ReverseString

}//end class
