/*
 * Loads a fixed set of bitmap fonts from their files when constructed and hands them out by key
 * through a string indexer.
 */
using System.Collections;

public class SI_BitmapFontHandler
{
    private Hashtable _bitmapFonts = null;
    public SI_BitmapFont this[string fontName]
    {
        // An unknown name returns null rather than throwing.
        get { return (SI_BitmapFont)_bitmapFonts[fontName]; }
    }

    public SI_BitmapFontHandler()
    {
        _bitmapFonts = new Hashtable();
        // Every font is loaded here, so one bad font file makes the whole handler fail to
        // construct.
        _bitmapFonts.Add("GeneralFont", new SI_BitmapFont("GeneralFont", "CenturyGothic10"));
        _bitmapFonts.Add("GeneralBoldFont", new SI_BitmapFont("GeneralBoldFont", "CenturyGothic10Bold"));
        _bitmapFonts.Add("12ptBoldFont", new SI_BitmapFont("12ptBoldFont", "CenturyGothic12Bold"));
        _bitmapFonts.Add("CardNameFont", new SI_BitmapFont("CardNameFont", "CenturyGothic14Bold"));
        _bitmapFonts.Add("StatIconValueFont", new SI_BitmapFont("StatIconValueFont", "CenturyGothic18Bold"));
        _bitmapFonts.Add("MainMenuHeaderFont", new SI_BitmapFont("MainMenuHeaderFont", "CenturyGothic30Bold"));
    }
}
