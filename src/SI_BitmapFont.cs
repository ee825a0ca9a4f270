/*
 * Loads one bitmap font: a glyph image registered with the drawing wrapper as an alpha mask, and a
 * text description giving, for each character, a width, a source rectangle in the image and a draw
 * offset, plus a space width and a line height. The per-character arrays are parallel and are
 * indexed by a character's position in _charList, which every lookup scans from the start. The
 * measuring methods add up glyph widths to cut text to a width, at a line break or at a word
 * boundary. DrawString wraps text into lines with those cuts and draws each glyph through
 * Global.DrawingWrapper. Construction depends on Global.PathToFonts, Global.GetWadItem and
 * Global.DrawingWrapper.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;

public class SI_BitmapFont
{
    //config
    private int _spaceWidth = 0;
    /// <summary>
    /// Vertical step between wrapped lines in DrawString.
    /// </summary>
    private int _lineHeight = 0;
    private string _fontName = "";
    /// <summary>
    /// Entry i of _widthList, _rectList and _offsetList belongs to _charList[i], so the description
    /// file must give the lists in the same order and with equal counts.
    /// </summary>
    private char[] _charList;
    private int[] _widthList;
    private Rectangle[] _rectList;
    private Point[] _offsetList;

    //constructor
    public SI_BitmapFont(string fontName, string nameOfFontFile)
    {
        _fontName = fontName;

        // The image name carries a leading underscore before the file name; the description file
        // read below does not.
        string Path_ToFontPng = Global.PathToFonts + "_" + nameOfFontFile + ".png";
        // The glyph image is registered with the drawing wrapper under this font's name.
        Global.DrawingWrapper.MakeAlphaMask(fontName, Path_ToFontPng);

        //set fontfile lines
        StreamReader sr = new StreamReader(Global.GetWadItem(Global.PathToFonts + nameOfFontFile + ".txt"));
        string wholeFile = sr.ReadToEnd();
        sr.Close();

        //extract font file data and set bitmap font propertied
        _charList = _getCharList("CharList", wholeFile);
        _widthList = _getIntList("WidthList", wholeFile);
        _rectList = _getRectList("RectList", wholeFile);
        _offsetList = _getPointList("OffsetList", wholeFile);
        // A missing section comes back as "", and int.Parse throws on it, so SpaceWidth and
        // LineHeight must be present.
        _spaceWidth = int.Parse(_getSingleValueFromFontFile("SpaceWidth", wholeFile), Global.NumFormatInfo);
        _lineHeight = int.Parse(_getSingleValueFromFontFile("LineHeight", wholeFile), Global.NumFormatInfo);
    }

    //function to get a char in the char set
    public int GetIndexForCharInCharSet(char charToCheck)
    {
        // Linear scan; the first match wins and -1 means the character is not in the set.
        for (int i = 0; i < _charList.Length; i++)
        {
            if (charToCheck == _charList[i])
            {
                return i;
            }
        }

        return -1;  //not in char set
    }
    public int GetWidthForChar(char charToMeasure)
    {
        // A space is handled apart from the set, so the description needs no entry for it.
        if (charToMeasure == ' ')
        {
            return _spaceWidth;
        }
        else
        {
            for (int i = 0; i < _charList.Length; i++)
            {
                if (_charList[i] == charToMeasure)
                {
                    return _widthList[i];
                }
            }

            // Characters not in the set measure 0 wide.
            return 0;
        }
    }
    public Point GetOffsetForChar(char charToMeasure)
    {
        if (charToMeasure == ' ')
        {
            // Spaces and unknown characters get a zero offset, as they draw nothing.
            return new Point(0, 0);
        }
        else
        {
            for (int i = 0; i < _charList.Length; i++)
            {
                if (_charList[i] == charToMeasure)
                {
                    return _offsetList[i];
                }
            }

            return new Point(0, 0);
        }
    }
    public Rectangle GetRectForChar(char charToMeasure)
    {
        if (charToMeasure == ' ')
        {
            // Spaces and unknown characters get an empty rectangle.
            return new Rectangle(0, 0, 0, 0);
        }
        else
        {
            for (int i = 0; i < _charList.Length; i++)
            {
                if (_charList[i] == charToMeasure)
                {
                    return _rectList[i];
                }
            }

            return new Rectangle(0, 0, 0, 0);
        }
    }
    public int GetWidthForString(string stringToMeasure)
    {
        int width = 0;

        // Sum of single glyph widths, with no spacing between pairs: widths 6, 7 and 6 give 19.
        char[] theseChars = stringToMeasure.ToCharArray();
        for (int i = 0; i < theseChars.Length; i++)
        {
            width += this.GetWidthForChar(theseChars[i]);
        }

        return width;
    }

    //function to get text that fits in a given width
    public string GetStringThatFitsInWidth(string stringToMeasure, int width, bool fullWordsOnly, bool breakAtLineBreaks)
    {
        string strFull = stringToMeasure;
        bool breakAtLineBreak = false;

        // A width of 0 means no limit, so the whole string is returned, line breaks included.
        if (width == 0)
        {
            return strFull;
        }
        else
        {
            char[] arrChars = strFull.ToCharArray();
            string normalRes = "";
            int totalWidth = 0;
            int inc = 0;

            for (int i = 0; i < arrChars.Length; i++)
            {
                // Greedy: with widths 6, 6, 6 and a limit of 14, two characters fit (12) and the
                // third would make 18.
                if (totalWidth + this.GetWidthForChar(arrChars[i]) > width)
                {
                    break;
                }

                totalWidth += this.GetWidthForChar(arrChars[i]);
                inc++;
            }
            normalRes = strFull.Substring(0, inc);

            //do we need to cut out early because of a return char?
            if (breakAtLineBreaks)
            {
                // Cuts before the first Environment.NewLine; the flag marks that the row ended on
                // a line break, so the word trim below leaves it alone.
                string throughLineBreak = this.GetStringThroughLineBreak(normalRes);
                if (throughLineBreak != normalRes)
                {
                    breakAtLineBreak = true;
                }
                normalRes = throughLineBreak;
            }
            // If the whole input fits, there is nothing left to trim.
            if (normalRes == stringToMeasure)
            {
                return normalRes; //return if we're already to the end. no reason to pare it down further.
            }

            //remove incomplete word
            if (fullWordsOnly)
            {
                // When the next character is a space, or the row ended on a line break, the last
                // word is already complete.
                if ((strFull.Length > normalRes.Length && stringToMeasure[normalRes.Length] == ' ') || breakAtLineBreak) //don't remove last word if there will actually be a minor split.
                {
                    //nothing needed
                }
                else
                {
                    // Backs up to the last space, keeping that space: "big wor" from "big world"
                    // becomes "big ". The loop stops before index 0, and with no space the partial
                    // word is kept.
                    for (int i = normalRes.Length - 1; i > 0; i--)
                    {
                        if (normalRes[i] == ' ')
                        {
                            normalRes = normalRes.Substring(0, i + 1);
                            break;
                        }
                    }
                }
            }

            //return result
            return normalRes;
        }
    }
    public string GetEndOfStringThatFitsInWidth(string stringToMeasure, int width)
    {
        if (width == 0)
        {
            return stringToMeasure;
        }
        else
        {
            char[] arrChars = stringToMeasure.ToCharArray();
            string normalRes = "";
            int totalWidth = 0;
            int inc = 0;

            // Mirror of the forward fit: characters are taken from the end while the running width
            // stays within the limit.
            for (int i = arrChars.Length - 1; i >= 0; i--)
            {
                if (totalWidth + this.GetWidthForChar(arrChars[i]) > width)
                {
                    break;
                }

                totalWidth += this.GetWidthForChar(arrChars[i]);
                inc++;
            }
            // Keeps the last inc characters: widths 6, 6, 6 with limit 14 keep the final two.
            normalRes = stringToMeasure.Substring(stringToMeasure.Length - inc, inc);

            if (normalRes == stringToMeasure)
            {
                return normalRes;
            }


            return normalRes;
        }
    }
    /// <summary>
    /// Splits the text into rows that fit the width. If a row fits nothing and the text does not
    /// advance, the rest of the text is dropped.
    /// </summary>
    public object[] GetFullWordArrayThatFitsInArea(string fullText, int widthOfTargetArea)
    {
        Queue myQ = new Queue();
        while (fullText != "")
        {
            int lengthBefore = fullText.Length;
            // Each row is cut on whole words and at line breaks, using the same rules as
            // DrawString.
            string singleRow = this.GetStringThatFitsInWidth(fullText, widthOfTargetArea, true, true);
            fullText = fullText.Substring(singleRow.Length, fullText.Length - singleRow.Length);
            // Leading spaces are trimmed so the next row does not start with one.
            fullText = fullText.TrimStart(new char[] { ' ' });

            //if the next characters are a return character, remove it
            if (fullText.Length >= 2)
            {
                // After a cut at a line break the remainder starts with "\r\n"; both characters
                // are dropped, though only the '\r' is checked.
                if (fullText[0] == '\r')
                {
                    fullText = fullText.Substring(2);
                }
            }

            if (fullText.Length == lengthBefore)
            {
                break;
            }

            // Rows are queued in text order and returned as an object array of strings.
            myQ.Enqueue(singleRow);
        }

        object[] thisQ = myQ.ToArray();

        return thisQ;
    }

    //string measure utilities
    public string GetStringThroughLineBreak(string stringToMeasure)
    {
        // Cuts before the first Environment.NewLine, or returns the input unchanged when it has
        // none.
        if (stringToMeasure.IndexOf(Environment.NewLine) < 0)
        {
            return stringToMeasure;
        }
        else
        {
            return stringToMeasure.Substring(0, stringToMeasure.IndexOf(Environment.NewLine));
        }
    }

    //char drawers
    public void DrawChar(char charToDraw, int x, int y, Color textColor, int alpha)
    {
        // The alpha argument replaces the color's own alpha; Color.FromArgb throws outside 0 to
        // 255.
        Color drawColor = Color.FromArgb(alpha, textColor);

        // Spaces and characters not in the set draw nothing, yet DrawString still advances by
        // their width (space width or 0).
        if (charToDraw == ' ' || GetIndexForCharInCharSet(charToDraw) == -1)
        {
            //do nothing
        }
        else
        {
            Rectangle rect = GetRectForChar(charToDraw);
            Point offset = GetOffsetForChar(charToDraw);

            // Draws the glyph's image rectangle at the pen position moved by that glyph's offset.
            Global.DrawingWrapper.DrawRectFromImage(rect, x + offset.X, y + offset.Y,  drawColor);
        }
    }

    //string drawers
    public void DrawString(string textToDraw, int x, int y)
    {
        this.DrawString(textToDraw, x, y, Color.Black);
    }
    public void DrawString(string textToDraw, int x, int y, Color textColor)
    {
        // Alpha is taken from the color's own A, and width 0 puts all text on one unwrapped line.
        this.DrawString(textToDraw, x, y, textColor, (int)textColor.A, 0);
    }
    public void DrawString(string textToDraw, int x, int y, Color textColor, int alpha)
    {
        this.DrawString(textToDraw, x, y, textColor, alpha, 0);
    }
    public void DrawString(string textToDraw, int x, int y, Color textColor, int alpha, int width)
    {
        this.DrawString(textToDraw, x, y, textColor, alpha, width, FontHandler.TextAlign.Left);
    }
    public void DrawString(string textToDraw, int x, int y, Color textColor, int width, FontHandler.TextAlign textAlign)
    {
        this.DrawString(textToDraw, x, y, textColor, (int)textColor.A, width, textAlign);
    }
    public void DrawString(string textToDraw, int x, int y, Color textColor, int alpha, int width, FontHandler.TextAlign textAlign)
    {
        if (textToDraw == "")
        {
            //nothing to do!
        }
        else
        {
            // Both ends are trimmed before layout, so leading spaces do not push the first line
            // right.
            string theseChars = textToDraw.Trim();
            string chunk = "";
            int chunkWidth = 0;
            int startPoint = x;
            int diff = 0;
            int offset = 0;
            int currCount = 0;
            int lineCount = 0;

            while (theseChars.Length > 0)
            {
                startPoint = x;

                //get string that fits, and tack
                chunk = this.GetStringThatFitsInWidth(theseChars, width, true, true);
                chunkWidth = this.GetWidthForString(chunk);
                // Trim also removes the "\r\n" left after a line-break cut, so the next line
                // starts at its first word.
                theseChars = theseChars.Substring(chunk.Length).Trim();

                if (chunk == "")
                {
                    // An empty line means the first remaining character alone is wider than the
                    // width, so drawing stops there.
                    return;
                }

                //calc startpoint
                switch (textAlign)
                {
                    case FontHandler.TextAlign.Left:
                        {
                            break; //we've done nothing. left is base
                        }
                    case FontHandler.TextAlign.Center:
                        {
                            diff = width - chunkWidth;
                            startPoint += (diff / 2);
                            break;
                        }
                    case FontHandler.TextAlign.Right:
                        {
                            diff = width - chunkWidth;
                            // The line ends at x + width; with width 0 the difference is negative,
                            // so the line ends at x.
                            startPoint += (diff);
                            break;
                        }
                }

                //draw this chunk
                char[] theseChars2 = chunk.ToCharArray();
                offset = 0;
                for (int i = 0; i < theseChars2.Length; i++)
                {
                    // Each wrapped line sits _lineHeight pixels below the one before it.
                    DrawChar(theseChars2[i], startPoint + offset, y + (_lineHeight * lineCount), textColor, alpha);
                    offset = offset + this.GetWidthForChar(theseChars2[i]);
                }

                //move to next line
                lineCount++;
            }
        }
    }

    //private config parsing tool - string
    private string _getDataStringFromFontFile(string sectionName, string dataFileText)
    {
        //parse lines into row set
        string[] rows = Global.SplitString(dataFileText, "|||", true);

        //loop thru rows
        for (int i = 0; i < rows.Length; i++)
        {
            // The first row containing "name:" anywhere wins, and every occurrence of that tag in
            // the row is removed.
            if (rows[i].IndexOf(sectionName + ":") > -1)
            {
                //found a match for the string name
                string dataString = rows[i].Replace(sectionName + ":", "");
                dataString = dataString.Trim();
                return dataString;
            }
        }

        //no match!
        return "";
    }
    private string _getSingleValueFromFontFile(string sectionName, string dataFileText)
    {
        //parse lines into row set
        string[] rows = Global.SplitString(dataFileText, Environment.NewLine, true);

        //loop thru rows
        for (int i = 0; i < rows.Length; i++)
        {
            // Same lookup as _getDataStringFromFontFile, but over newline-separated rows.
            if (rows[i].IndexOf(sectionName + ":") > -1)
            {
                //found a match for the string name
                string dataString = rows[i].Replace(sectionName + ":", "");
                dataString = dataString.Trim();
                return dataString;
            }
        }

        //no match!
        return "";
    }

    //private config parsing tools
    private char[] _getCharList(string sectionName, string dataFileText)
    {
        string listString = _getDataStringFromFontFile(sectionName, dataFileText);
        // Every character of the trimmed section is one glyph, in the order the other lists
        // follow.
        return listString.ToCharArray();
    }
    private int[] _getIntList(string sectionName, string dataFileText)
    {
        string listString = _getDataStringFromFontFile(sectionName, dataFileText);
        // Comma-separated integers parsed with Global.NumFormatInfo; a bad entry throws and stops
        // construction.
        string[] chars = Global.SplitString(listString, ",", true);
        int[] res = new int[chars.Length];

        for (int i = 0; i < chars.Length; i++)
        {
            res[i] = int.Parse(chars[i], Global.NumFormatInfo);
        }

        return res;
    }
    private Rectangle[] _getRectList(string sectionName, string dataFileText)
    {
        string listString = _getDataStringFromFontFile(sectionName, dataFileText);
        // Entries are separated by "|" and written as "(x,y,w,h)"; the brackets are stripped, so
        // "(0,0,8,12)" gives Rectangle(0,0,8,12).
        string[] chars = Global.SplitString(listString, "|", true);
        Rectangle[] res = new Rectangle[chars.Length];
        string[] temp;

        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = chars[i].Replace("(", "");
            chars[i] = chars[i].Replace(")", "");
            chars[i] = chars[i].Trim();

            temp = Global.SplitString(chars[i], ",", true);

            res[i] = new Rectangle(
                int.Parse(temp[0], Global.NumFormatInfo),
                int.Parse(temp[1], Global.NumFormatInfo),
                int.Parse(temp[2], Global.NumFormatInfo),
                int.Parse(temp[3], Global.NumFormatInfo)
                );
        }

        return res;
    }
    private Point[] _getPointList(string sectionName, string dataFileText)
    {
        string listString = _getDataStringFromFontFile(sectionName, dataFileText);
        // Entries are "(x,y)" separated by "|", parsed the same way as the rectangles.
        string[] chars = Global.SplitString(listString, "|", true);
        Point[] res = new Point[chars.Length];
        string[] temp;

        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = chars[i].Replace("(", "");
            chars[i] = chars[i].Replace(")", "");
            chars[i] = chars[i].Trim();

            temp = Global.SplitString(chars[i], ",", true);

            res[i] = new Point(
                int.Parse(temp[0], Global.NumFormatInfo),
                int.Parse(temp[1], Global.NumFormatInfo)
                );
        }

        return res;
    }
}
