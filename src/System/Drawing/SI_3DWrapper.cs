using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Form = System.Windows.Forms.Form;
using Control = System.Windows.Forms.Control;
using FormBorderStyle = System.Windows.Forms.FormBorderStyle;
using FormStartPosition = System.Windows.Forms.FormStartPosition;

namespace System.Drawing
{
    /// <summary>
    /// SI_3DWrapper is a DirectX (Version 9) video framework for
    /// handling Direct3D sprite scenes fussing over much of the
    /// backend in the operating system. Many useful extensions
    /// have been added to increase performance especially on
    /// aging computers.
    /// </summary>
    /// <seealso cref="SI_BitmapFont"/>
    /// <seealso cref="SI_Sprite"/>
    /// <nickname>System.Drawing.SI_3DWrapper</nickname>
    public sealed class SI_3DWrapper
    {
        private Device _device;
        private Form _deviceForm = null;
        private FormBorderStyle _origFormBorderStyle;
        private Rectangle _origFormBounds;
        private bool _deviceFormIsActive = false;
        private bool _isWindowedByChoice = false; // Determines if player chose Windowed mode
        private bool _isDeviceLost = false;

        private PresentParameters _presentParamsFullscreen;
        private PresentParameters _presentParamsWindowed;
        private Microsoft.DirectX.Direct3D.Font _deviceFont;
        private Matrix _deviceMatrix;
        private Sprite _deviceSprite;
        private Sprite _deviceSpriteFont;
        private PresentParameters _presentParameters;

        private Surface _backBuffer;
        private Surface _clipBoard;
        private Rectangle _clipArea;
        private string _clipName = "";
        private Color _clipColor;

        private float _sceneDepth = 0;
        private SI_Sprite _blankTexture;
        private SI_Sprite _drawingSprite;
        private SortedList _spriteList;
        private SortedList _bitmapList;
        private SI_BitmapFont _currentFont = null;

        private static readonly Vector2 _zeroVector2 = new Vector2(0, 0);
        private static readonly Vector2 _oneVector2 = new Vector2(1, 1);
        private static readonly Vector3 _zeroVector3 = new Vector3(0, 0, 0);
        private static readonly Vector3 _oneVector3 = new Vector3(1, 1, 1);

        private static readonly int _alphaBitShift = 24;
        private static readonly int _colorBitMask = 16777215; // Should be integer version of 0x00FFFFFF

        private static readonly int _fullColor = -1;          // Should be integer version of 0xFFFFFFFF
        private static int _transparent;
        private int _transparent2 = _transparent;

        /// <summary>
        /// Presentation Parameters of the Video Form as used by DirectX.
        /// </summary>
        /// <remarks>
        /// This object is needed to generate textures that are compatible with the video state.
        /// </remarks>
        public PresentParameters PresentParameters
        {
            get { return _presentParameters; }
        }

        /// <summary>
        /// Constructor.  Initializes Wrapper class and DirectX application resources.
        /// </summary>
        /// <param name="control">Active Window control used to initialize Direct3D.</param>
        /// <param name="width">Requested Width of Form / Desktop</param>
        /// <param name="height">Requested Height of Form / Desktop</param>
        /// <param name="fullscreen">Defines whether Fullscreen mode is.  Otherwise Window mode.</param>
        /// <param name="multisample">Defines whether Multi-Sample mode can be activated.</param>
        /// <nickname>System.Drawing.SI_3DWrapper(control, width, height, fullscreen, multisample)</nickname>
        public SI_3DWrapper(Control control, int width, int height, bool fullscreen, bool multisample)
        {
            PresentParameters prepar = _createPresentParams(width, height, fullscreen, multisample);
            _presentParameters = prepar;
            _createDevice(control, prepar);
        }
        /// <summary>
        /// Constructor.  Initializes Wrapper class and DirectX application resources.
        /// Constructor uses the desktop resolution for width/height.
        /// </summary>
        /// <param name="control">Active Window control used to initialize Direct3D.</param>
        /// <param name="fullscreen">Defines whether Fullscreen mode is.  Otherwise Window mode.</param>
        /// <param name="multisample">Defines whether Multi-Sample mode can be activated.</param>
        /// <nickname>System.Drawing.SI_3DWrapper(control, fullscreen, multisample)</nickname>
        public SI_3DWrapper(Control control, bool fullscreen, bool multisample)
        {
            PresentParameters prepar = _createPresentParams(0, 0, fullscreen, multisample);
            _presentParameters = prepar;
            _createDevice(control, prepar);
        }

        private PresentParameters _createPresentParams(int width, int height, bool fullscreen, bool multisample)
        {
            // This method overwrites both stored parameter sets. GetPresentParams restores them
            // afterwards, so later resets and mode switches keep the originals.
            _presentParamsWindowed = new PresentParameters();
            _presentParamsFullscreen = new PresentParameters();

            _presentParamsWindowed.Windowed = true;
            _presentParamsWindowed.EnableAutoDepthStencil = true;
            _presentParamsWindowed.AutoDepthStencilFormat = DepthFormat.D16;

            _presentParamsFullscreen.Windowed = false;
            _presentParamsFullscreen.EnableAutoDepthStencil = true;
            _presentParamsFullscreen.AutoDepthStencilFormat = DepthFormat.D16;

            if (multisample)
            {
                // Multisampling in Direct3D 9 requires the Discard swap effect, which is why both
                // parameter sets switch to Discard only when multisample is on.
                _presentParamsWindowed.SwapEffect = SwapEffect.Discard;
                _presentParamsWindowed.MultiSample = MultiSampleType.NonMaskable;
                _presentParamsWindowed.MultiSampleQuality = 1;

                _presentParamsFullscreen.SwapEffect = SwapEffect.Discard;
                _presentParamsFullscreen.MultiSample = MultiSampleType.NonMaskable;
                _presentParamsFullscreen.MultiSampleQuality = 1;
            }
            else
            {
                // Without multisampling, the windowed set uses Copy and the fullscreen set uses
                // Flip.
                _presentParamsWindowed.SwapEffect = SwapEffect.Copy;
                _presentParamsFullscreen.SwapEffect = SwapEffect.Flip;
            }

            // The fullscreen back buffer takes the desktop's current pixel format so that
            // switching modes does not require a format the adapter lacks.
            _presentParamsFullscreen.BackBufferFormat = Manager.Adapters.Default.CurrentDisplayMode.Format;
            _presentParamsFullscreen.PresentationInterval = PresentInterval.One;

            // A width or height of zero or less means the desktop resolution and refresh rate are
            // used. An explicit size leaves the refresh rate at 0, the adapter default.
            if (width > 0 && height > 0)
            {
                _presentParamsFullscreen.BackBufferWidth = width;
                _presentParamsFullscreen.BackBufferHeight = height;
                _presentParamsFullscreen.FullScreenRefreshRateInHz = 0;
            }
            else
            {
                _presentParamsFullscreen.BackBufferWidth = Manager.Adapters.Default.CurrentDisplayMode.Width;
                _presentParamsFullscreen.BackBufferHeight = Manager.Adapters.Default.CurrentDisplayMode.Height;
                _presentParamsFullscreen.FullScreenRefreshRateInHz = Manager.Adapters.Default.CurrentDisplayMode.RefreshRate;
            }

            // Both parameter sets are always built. The flag only selects which one is returned
            // and records the player's choice.
            if (fullscreen)
            {
                _isWindowedByChoice = false;
                return _presentParamsFullscreen;
            }
            else
            {
                _isWindowedByChoice = true;
                return _presentParamsWindowed;
            }
        }

        private void _createDevice(Control control, PresentParameters presentparams)
        {
            _deviceForm = control.FindForm();
            if (_deviceForm != null)
            {
                _origFormBorderStyle = _deviceForm.FormBorderStyle;
                int _formW = _deviceForm.Size.Width;
                int _formH = _deviceForm.Size.Height;

                // For a CenterScreen form the restore position is computed from the display size
                // instead of read from Location. For example, an 816x639 form on a 1024x768
                // display gives (104, 64).
                if (_deviceForm.StartPosition == FormStartPosition.CenterScreen)
                {
                    int _screenW = Manager.Adapters.Default.CurrentDisplayMode.Width;
                    int _screenH = Manager.Adapters.Default.CurrentDisplayMode.Height;
                    int _horiz = (_screenW - _formW) / 2;
                    int _vert = (_screenH - _formH) / 2;
                    _origFormBounds = new Rectangle(_horiz, _vert, _formW, _formH);
                }
                else
                {
                    _origFormBounds = new Rectangle(_deviceForm.Location.X, _deviceForm.Location.Y, _formW, _formH);
                }
            }

            // Device creation falls back step by step: hardware vertex processing, then software
            // vertex processing on the hardware device, then the software device type, then the
            // reference rasterizer. Only when all four fail does _device stay null.
            try
            {
                _device = new Device(0, DeviceType.Hardware, control, CreateFlags.HardwareVertexProcessing, presentparams);
            }
            catch
            {
                try
                {
                    _device = new Device(0, DeviceType.Hardware, control, CreateFlags.SoftwareVertexProcessing, presentparams);
                }
                catch
                {
                    try
                    {
                        _device = new Device(0, DeviceType.Software, control, CreateFlags.SoftwareVertexProcessing, presentparams);
                    }
                    catch
                    {
                        try
                        {
                            _device = new Device(0, DeviceType.Reference, control, CreateFlags.SoftwareVertexProcessing, presentparams);
                        }
                        catch
                        {
                            _device = null;
                        }
                    }
                }
            }

            if (_device == null)
                throw new Exception("Your video card does not support Direct3D.");

            try
            {
                _isDeviceLost = false;
                // A 64x64 solid-white texture is created first. DrawBox tints and scales it to
                // draw every box.
                _blankTexture = new SI_Sprite(_device, _makeBaseBitmap(64, 64, Color.FromArgb(_fullColor)));
                _backBuffer = _device.GetBackBuffer(0, 0, BackBufferType.Mono);

                // A windowed start is forced into fullscreen when the display is not larger than
                // the windowed back buffer in both dimensions.
                if (_device.PresentationParameters.Windowed)
                {
                    if (!_checkMaxScreenSize())
                    {
                        _device.Reset(_presentParamsFullscreen);
                    }
                }

                // This wires up the device events and sprites. It must run after any Reset above
                // so the sprite objects belong to the final device state.
                InitDeviceObjects();

                ClearSprites();
                _bitmapList = new SortedList();
            }
            catch
            {
                throw new Exception("There was a problem initializing graphics.  Your video card may not support Direct3D.");
            }
        }

        private bool _checkMaxScreenSize()
        {
            if (_device.PresentationParameters.Windowed)
            {
                bool bReset = false;

                try
                {
                    // The result is true only when the display mode is strictly larger than the
                    // windowed back buffer in both width and height. An exception while reading
                    // the display mode counts as false.
                    bReset = (_device.DisplayMode.Width > _presentParamsWindowed.BackBufferWidth && _device.DisplayMode.Height > _presentParamsWindowed.BackBufferHeight);
                }
                catch
                {
                }

                if (bReset)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Creates Color Mask (Bitmap based)
        /// </summary>
        /// <param name="bitmap">
        /// Used to Determine which color is transparent.
        /// </param>
        /// <param name="transColor">
        /// Used to define which color is transparent.
        /// </param>
        /// <returns>
        /// Used to generated a mask based on the given Bitmap and/or transColor.
        /// </returns>
        /// <remarks>
        /// The Mask only has Two entries (Transparent, and Full Color).
        /// </remarks>
        /// <nickname>CreatePaletteMask(bitmap, transColor)</nickname>
        public ColorPalette CreatePaletteMask(Bitmap bitmap, Color transColor)
        {
            // Bitmap.Palette returns a copy. Edits here do not touch the bitmap until the palette
            // is assigned back, which the texture builders do on bitmapConvert.
            ColorPalette palette = bitmap.Palette;

            // Find Transparency Color if not defined earlier
            if (transColor.IsEmpty)
            {
                transColor = FindTransparency(palette);
            }

            for (int idx = palette.Entries.Length - 1; idx >= 0; idx--)
            {
                Color entry = palette.Entries[idx];
                // Every entry that is not exactly transColor becomes opaque white. Duplicate
                // entries equal to transColor all stay transparent.
                if (entry != transColor)
                {
                    // Force Color to Full if not transparent
                    palette.Entries[idx] = Color.FromArgb(_fullColor);
                }
            }

            return palette;
        }

        /// <summary>
        /// Gets the first Transparent color of a color palette.
        /// </summary>
        /// <param name="palette">
        /// The palette to check for transparency of.
        /// </param>
        /// <returns>
        /// Integer version of the transparent color of a palette.
        /// </returns>
        /// <nickname>FindTransparencyInt(palette)</nickname>
        public static int FindTransparencyInt(ColorPalette palette)
        {
            Color[] colors = FindTransparency(palette, 1);
            return colors[0].ToArgb();
        }

        /// <summary>
        /// Gets the first Transparent color of a color palette.
        /// </summary>
        /// <param name="palette">
        /// The palette to check for transparency of.
        /// </param>
        /// <returns>
        /// Transparent color of a palette.
        /// </returns>
        /// <nickname>FindTransparency(palette)</nickname>
        public static Color FindTransparency(ColorPalette palette)
        {
            Color[] colors = FindTransparency(palette, 1);
            return colors[0];
        }

        /// <summary>
        /// Gets all Transparent colors of a color palette.
        /// </summary>
        /// <param name="palette">
        /// Color palette to find all Transparent Colors for.
        /// </param>
        /// <param name="count">
        /// Number of Transparent Colors to find.
        /// </param>
        /// <returns>
        /// Transparent colors of a palette.
        /// </returns>
        /// <remarks>
        /// Will return a default transparency if palette contains no Transparency.
        /// </remarks>
        /// <nickname>FindTransparency(palette, count)</nickname>
        public static Color[] FindTransparency(ColorPalette palette, int count)
        {
            // count is clamped to 1 through 256, so 0 or a negative count still yields one color.
            // Slots with no match are left as Color.Empty.
            if (count < 1)
            {
                count = 1;
            }
            else if (count > 256)
            {
                count = 256;
            }
            Color[] transColors = new Color[count];
            int tc = 0;

            for (int c = 0; c < palette.Entries.Length && tc < count; c++)
            {
                Color entry = palette.Entries[c];
                // Only entries with alpha 0 count as transparent, regardless of their RGB values.
                // The search stops once count matches are found, taking them in palette order.
                if (entry.A == 0)
                {
                    transColors[tc] = entry;
                    tc++;
                }
            }

            // If not transparency color found, revert to default transparency
            if (tc == 0)
            {
                transColors[0] = Color.FromArgb(DefaultTransparent);
            }

            return transColors;
        }

        /// <summary>
        /// Given a bitmap, use Colors with the bitmap (which aids in bitmap recoloring).
        /// If no Fill, Find, or Replace colors are defined, it will default to the
        /// recolors of the defined bitmap.
        /// </summary>
        /// <param name="bitmap">
        /// Source bitmap used to create a new palette.
        /// This is typically used to create a recolored version of the copied bitmap later.
        /// </param>
        /// <param name="findColors">
        /// Colors to check for replacement on the copyBitmap palette.
        /// </param>
        /// <param name="replaceColors">
        /// Colors to replace with on the copyBitmap palette.
        /// </param>
        /// <returns>
        /// Recolored Palette based on the bitmap and any color series given.
        /// </returns>
        /// <remarks>
        /// findColors and replaceColors must be the same length to properly create
        /// a palette swap.
        /// 
        /// Length of findColors become the
        /// number of finalColors used in fill.  Up to 256 Colors can be defined
        /// in the findColors and replaceColors.
        /// </remarks>
        public static ColorPalette ColorSwapPalette(Bitmap bitmap, Color[] findColors, Color[] replaceColors)
        {
            ColorPalette palette = bitmap.Palette;
            // A null array or arrays of different lengths leave the palette unchanged rather than
            // throwing.
            if (findColors == null ||
                replaceColors == null ||
                findColors.Length != replaceColors.Length)
            {
                // Default no ColorSwapping
                return palette;
            }

            // Perform ColorSwap based on defined palette
            for (int idx = palette.Entries.Length - 1; idx >= 0; idx--)
            {
                Color entry = palette.Entries[idx];

                // findColors is searched from its last element and stops at the first match. If a
                // color appears twice in findColors, the later replacement wins.
                for (int c = findColors.Length - 1; c >= 0; c--)
                {
                    // Matching uses Color equality. Colors with the same ARGB but different names,
                    // such as a known color versus FromArgb, do not match.
                    if (entry == findColors[c])
                    {
                        // Determine Fill Color (Ignore Alpha given by replaceColors)
                        palette.Entries[idx] = replaceColors[c];
                        break;
                    }
                }
            }

            return palette;
        }

        private static Bitmap _makeBaseBitmap(int width, int height, Color color)
        {
            // Texture is built in sizes that are powers of 2 (aka. 16x16, 32x32, 64x64)
            width = SI_Sprite.GetCeilingByPowers(width);
            height = SI_Sprite.GetCeilingByPowers(height);

            Bitmap baseBitmap = new Bitmap(width, height);
            // SetPixel is slow, but this only runs once, for the 64x64 blank texture.
            for (int idx1 = 0; idx1 < height; idx1++)
            {
                for (int idx2 = 0; idx2 < width; idx2++)
                {
                    baseBitmap.SetPixel(idx2, idx1, color);
                }
            }

            return baseBitmap;
        }        
        
        /// <summary>
        /// Build a Plain Texture from a bitmap filename.  Make 16-Bit color.
        /// </summary>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <nickname>MakeTexture(filename)</nickname>
        public void MakeTexture(string filename)
        {
            MakeTexture(filename, false);
        }
        /// <summary>
        /// Builds a Plain Texture from a bitmap filename.  Make 16-Bit color.
        /// </summary>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="frameSize">
        /// Maps tile size for texture.
        /// </param>
        /// <nickname>MakeTexture(filename, frameSize)</nickname>
        public void MakeTexture(string filename, Size frameSize)
        {
            MakeTexture(filename, frameSize, false);
        }
        /// <summary>
        /// Builds a Plain Texture from a bitmap filename.  Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="is32BitColor">
        /// Determines if bitmap is created in 32-Bit or 16-Bit.  32 Bit is preferred format,
        /// but supported by fewer video cards, and Intel RIVA hardware which is used by the
        /// majority of laptops.
        /// </param>
        /// <nickname>MakeTexture(filename, is32BitColor)</nickname>
        public void MakeTexture(string filename, bool is32BitColor)
        {
            char[] dirSplit = { '\\' };
            char[] extSplit = { '.' };
            // The key is the file name without its folders or anything from its first dot onward.
            // For example, "gfx\\hero.big.bmp" gives "hero".
            string[] fileSplit = filename.Split(dirSplit);
            string basename = fileSplit[fileSplit.Length - 1];
            string keyName = basename.Split(extSplit, 2)[0];
            MakeTextureColorSwap(keyName, new Bitmap(Global.GetWadItem(filename)), null, null, Size.Empty, is32BitColor);
        }
        /// <summary>
        /// Builds a Plain Texture from a bitmap filename.  Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="frameSize">
        /// Maps tile size for texture.
        /// </param>
        /// <param name="is32BitColor">
        /// Determines if bitmap is created in 32-Bit or 16-Bit.  32 Bit is preferred format,
        /// but supported by fewer video cards, and Intel RIVA hardware which is used by the
        /// majority of laptops.
        /// </param>
        /// <nickname>MakeTexture(filename, frameSize, is32BitColor)</nickname>
        public void MakeTexture(string filename, Size frameSize, bool is32BitColor)
        {
            char[] dirSplit = { '\\' };
            char[] extSplit = { '.' };
            string[] fileSplit = filename.Split(dirSplit);
            string basename = fileSplit[fileSplit.Length - 1];
            string keyName = basename.Split(extSplit, 2)[0];
            MakeTextureColorSwap(keyName, new Bitmap(Global.GetWadItem(filename)), null, null, frameSize, is32BitColor);
        }
        /// <summary>
        /// Builds a Plain Texture from a bitmap filename.  Make 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <nickname>MakeTexture(name, filename)</nickname>
        public void MakeTexture(string name, string filename)
        {
            MakeTexture(name, filename, false);
        }
        /// <summary>
        /// Builds a Plain Texture from a bitmap filename.  Make 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="transColor">
        /// Integer version of the color used for transparency.
        /// </param>
        /// <nickname>MakeTexture(name, filename, transColor)</nickname>
        public void MakeTexture(string name, string filename, int transColor)
        {
            Bitmap bitmap = new Bitmap(Global.GetWadItem(filename));
            ColorPalette pal = bitmap.Palette;
            // The bitmap is locked so bitmapConvert can share its pixel memory without copying.
            // The lock must outlive the SI_Sprite constructor and is released only after that.
            BitmapData bm = bitmap.LockBits(SI_Sprite.GetRectangle(bitmap.Size), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            // bitmapConvert reads directly from the locked bits of bitmap. It must be disposed
            // after the sprite is built and never used once bitmap is unlocked.
            Bitmap bitmapConvert = new Bitmap(bitmap.Width, bitmap.Height, bm.Stride, bitmap.PixelFormat, bm.Scan0);
            // The palette must be reassigned because a bitmap built on raw scan memory does not
            // get the source palette.
            bitmapConvert.Palette = pal;
            // Here the given integer is the transparency, instead of one read from the palette as
            // in _makeTextureColorSwap.
            _setSprite(name, new SI_Sprite(_device, bitmapConvert, Size.Empty, transColor, true));
            bitmap.UnlockBits(bm);
            bitmap.Dispose();
            bitmapConvert.Dispose();
        }
        /// <summary>
        /// Builds a Plain Texture from a bitmap filename.  Make 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="frameSize">
        /// Maps tile size for texture.
        /// </param>
        /// <nickname>MakeTexture(name, filename, frameSize)</nickname>
        public void MakeTexture(string name, string filename, Size frameSize)
        {
            MakeTexture(name, filename, frameSize, false);
        }
        /// <summary>
        /// Builds a Plain Texture from a bitmap filename.  Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="is32BitColor">
        /// Determines if bitmap is created in 32-Bit or 16-Bit.  32 Bit is preferred format,
        /// but supported by fewer video cards, and Intel RIVA hardware which is used by the
        /// majority of laptops.
        /// </param>
        /// <nickname>MakeTexture(name, filename, is32BitColor)</nickname>
        public void MakeTexture(string name, string filename, bool is32BitColor)
        {
            MakeTextureColorSwap(name, new Bitmap(Global.GetWadItem(filename)), null, null, Size.Empty, is32BitColor);
        }
        /// <summary>
        /// Builds a Plain Texture from a bitmap filename.  Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="frameSize">
        /// Maps tile size for texture.
        /// </param>
        /// <param name="is32BitColor">
        /// Determines if bitmap is created in 32-Bit or 16-Bit.  32 Bit is preferred format,
        /// but supported by fewer video cards, and Intel RIVA hardware which is used by the
        /// majority of laptops.
        /// </param>
        /// <nickname>MakeTexture(name, filename, frameSize, is32BitColor)</nickname>        
        public void MakeTexture(string name, string filename, Size frameSize, bool is32BitColor)
        {
            MakeTextureColorSwap(name, new Bitmap(Global.GetWadItem(filename)), null, null, frameSize, is32BitColor);
        }
        /// <summary>
        /// Creates new texture based on given bitmap.  Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <remarks>
        /// Creates new texture and disposes of the given bitmap afterwards.
        /// </remarks>
        /// <nickname>MakeTexture(name, bitmap, is32BitColor)</nickname>
        public void MakeTexture(string name, Bitmap bitmap, bool is32BitColor)
        {
            MakeTextureColorSwap(name, bitmap, null, null, Size.Empty, is32BitColor);
        }

        /// <summary>
        /// Retrieves Direct3D PresentParameters for given form.
        /// </summary>
        /// <remarks>
        /// This function returns PresentParameters for transient usage.  Returned parameters
        /// do not replace the parameters of the actual form.
        /// 
        /// Used for saving and manipulating bitmaps from the active video form.
        /// </remarks>
        /// <returns>
        /// Returns PresentParameters of the form as used in Direct3D.
        /// </returns>
        /// <nickname>GetPresentParams(width, height, fullscreen, multisample)</nickname>
        public PresentParameters GetPresentParams(int width, int height, bool fullscreen, bool multisample)
        {
            PresentParameters savedWindowed = _presentParamsWindowed;
            PresentParameters savedFullscreen = _presentParamsFullscreen;
            bool savedWindowedByChoice = _isWindowedByChoice;
            PresentParameters result = _createPresentParams(width, height, fullscreen, multisample);
            _presentParamsWindowed = savedWindowed;
            _presentParamsFullscreen = savedFullscreen;
            _isWindowedByChoice = savedWindowedByChoice;
            return result;
        }

        /// <summary>
        /// Build a Plain Texture from a bitmap filename. Uses ColorSwap definitions.
        /// All Colors recolored to a full solid color excluding transparent color.
        /// Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <nickname>MakeTextureMask(name, filename)</nickname>
        public void MakeTextureMask(string name, string filename)
        {
            Bitmap bitmap = new Bitmap(Global.GetWadItem(filename));
            // The transparent color is the first palette entry with alpha 0, or DefaultTransparent
            // when there is none.
            MakeTextureMask(name, bitmap, FindTransparency(bitmap.Palette), Size.Empty, true);
        }
        /// <summary>
        /// Build a Plain Texture from a bitmap filename. Uses ColorSwap definitions.
        /// All Colors recolored to a full solid color excluding transparent color.
        /// Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="tileSize">
        /// Used if you want to have a tiled sprite.  Otherwise Empty.
        /// </param>
        /// <nickname>MakeTextureMask(name, filename, tileSize)</nickname>
        public void MakeTextureMask(string name, string filename, Size tileSize)
        {
            Bitmap bitmap = new Bitmap(Global.GetWadItem(filename));
            MakeTextureMask(name, bitmap, FindTransparency(bitmap.Palette), tileSize, true);
        }
        /// <summary>
        /// Build a Plain Texture from a bitmap. Uses ColorSwap definitions.
        /// All Colors recolored to a full solid color excluding transparent color.
        /// Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="bitmap">
        /// Bitmap used to create the texture.
        /// </param>
        /// <param name="transColor">
        /// Color used for transparency.
        /// </param>
        /// <param name="tileSize">
        /// Used if you want to have a tiled sprite.  Otherwise Empty.
        /// </param>
        /// <nickname>MakeTextureMask(name, bitmap, transColor, tileSize)</nickname>
        public void MakeTextureMask(string name, Bitmap bitmap, Color transColor, Size tileSize)
        {
            MakeTextureMask(name, bitmap, transColor, tileSize, true);
        }
        /// <summary>
        /// Build a Plain Texture from a bitmap filename. Uses ColorSwap definitions.
        /// All Colors recolored to a full solid color excluding transparent color.
        /// Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="transColor">
        /// Color used for transparency.
        /// </param>
        /// <param name="tileSize">
        /// Used if you want to have a tiled sprite.  Otherwise Empty.
        /// </param>
        /// <nickname>MakeTextureMask(name, filename, transColor, tileSize)</nickname>
        public void MakeTextureMask(string name, string filename, Color transColor, Size tileSize)
        {
            Bitmap bitmap = new Bitmap(Global.GetWadItem(filename));
            MakeTextureMask(name, bitmap, transColor, tileSize, true);
            // This overload disposes the bitmap itself after the call that was already told to
            // dispose it. The other filename overloads leave that to the callee.
            bitmap.Dispose();
        }
        /// <summary>
        /// Build a Plain Texture from a bitmap. Uses ColorSwap definitions.
        /// All Colors recolored to a full solid color excluding transparent color.
        /// Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="bitmap">
        /// Bitmap used to create the texture.
        /// </param>
        /// <param name="transColor">
        /// Color used for transparency.
        /// </param>
        /// <param name="tileSize">
        /// Used if you want to have a tiled sprite.  Otherwise Empty.
        /// </param>
        /// <param name="doDisposeBitmap">
        /// Setting to true will automatically delete the bitmap after use.
        /// </param>
        /// <nickname>MakeTextureMask(name, bitmap, transColor, tileSize, doDisposeBitmap)</nickname>
        public void MakeTextureMask(string name, Bitmap bitmap, Color transColor, Size tileSize, bool doDisposeBitmap)
        {
            ColorPalette pal = CreatePaletteMask(bitmap, transColor);
            // Masks are built with is32BitColor false.
            _makeTextureColorSwap(name, bitmap, pal, tileSize, doDisposeBitmap, false);
            pal = null;
        }
        /// <summary>
        /// Build a Plain Texture from a bitmap filename.  Uses ColorSwap definitions.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="findColors">
        /// Colors to check for replacement on the copyBitmap palette.
        /// </param>
        /// <param name="replaceColors">
        /// Colors to replace with on the copyBitmap palette.
        /// </param>
        /// <nickname>MakeTextureColorSwap(name, filename, findColors, replaceColors)</nickname>
        public void MakeTextureColorSwap(string name, string filename, Color[] findColors, Color[] replaceColors)
        {
            MakeTextureColorSwap(name, new Bitmap(Global.GetWadItem(filename)), findColors, replaceColors, Size.Empty, false);
        }
        /// <summary>
        /// Build a Plain Texture from a bitmap filename.  Uses ColorSwap definitions.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="tileSize">
        /// Size of sprite tile for later reference when re-drawing each tile part.
        /// </param>
        /// <param name="findColors">
        /// Colors to check for replacement on the copyBitmap palette.
        /// </param>
        /// <param name="replaceColors">
        /// Colors to replace with on the copyBitmap palette.
        /// </param>
        /// <nickname>MakeTextureColorSwap(name, filename, findColors, replaceColors, tileSize)</nickname>
        public void MakeTextureColorSwap(string name, string filename, Color[] findColors, Color[] replaceColors, Size tileSize)
        {
            MakeTextureColorSwap(name, new Bitmap(Global.GetWadItem(filename)), findColors, replaceColors, tileSize, false);
        }

        /// <summary>
        /// Builds a 32-Bit alpha mask texture from a bitmap filename.  The color channels
        /// are set to full and the alpha channel is taken from the bitmap data.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="fileName">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <nickname>MakeAlphaMask(name, fileName)</nickname>
        public void MakeAlphaMask(string name, string fileName)
        {
            MakeAlphaMask(name, fileName, Size.Empty);
        }
        /// <summary>
        /// Builds a 32-Bit alpha mask texture from a bitmap filename.  The color channels
        /// are set to full and the alpha channel is taken from the bitmap data.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="fileName">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <param name="tileSize">
        /// Size of sprite tile for later reference when re-drawing each tile part.
        /// </param>
        /// <nickname>MakeAlphaMask(name, fileName, tileSize)</nickname>
        public void MakeAlphaMask(string name, string fileName, Size tileSize)
        {
            Bitmap bitmap = new Bitmap(Global.GetWadItem(fileName));
            BitmapData bm = bitmap.LockBits(SI_Sprite.GetRectangle(bitmap.Size), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            Bitmap maskBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            BitmapData maskData = maskBitmap.LockBits(SI_Sprite.GetRectangle(bitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            byte[] sourceBytes = new byte[bm.Stride * bm.Height];
            byte[] maskBytes = new byte[maskData.Stride * maskData.Height];
            Marshal.Copy(bm.Scan0, sourceBytes, 0, bm.Stride * bm.Height);
            // The mask buffer is read back first so that any bytes the loop below does not write
            // keep what LockBits handed out.
            Marshal.Copy(maskData.Scan0, maskBytes, 0, maskData.Stride * maskData.Height);

            // Color channels are full, alpha comes from the preceding source byte
            int pos = 0;
            for (int row = 0; row < bitmap.Height; row++)
            {
                for (int col = 0; col < bitmap.Width; col++)
                {
                    for (int channel = 0; channel < 4; channel++)
                    {
                        if (channel == 3)
                        {
                            // Each pixel is handled as four bytes and pos only advances by four,
                            // so rows are assumed to hold exactly Width * 4 bytes with no stride
                            // padding. The fourth output byte copies the source byte just before
                            // it. For pixel 0 that means mask bytes 0, 1 and 2 become 255 and mask
                            // byte 3 takes source byte 2.
                            maskBytes[pos] = sourceBytes[pos - 1];
                        }
                        else
                        {
                            maskBytes[pos] = 255;
                        }
                        pos++;
                    }
                }
            }

            // The mask is written back before either bitmap is unlocked. Unlocking first would
            // drop the copied bytes.
            Marshal.Copy(maskBytes, 0, maskData.Scan0, maskData.Stride * maskData.Height);
            bitmap.UnlockBits(bm);
            maskBitmap.UnlockBits(maskData);
            _setSprite(name, new SI_Sprite(_device, maskBitmap, tileSize, -256, true));
            bitmap.Dispose();
            maskBitmap.Dispose();
        }

        /// <summary>
        /// Build a Plain Texture from a bitmap filename.  Uses ColorSwap definitions.
        /// Make 32-Bit or 16-Bit color.
        /// </summary>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="bitmap">
        /// Bitmap created texture based on file.
        /// </param>
        /// <param name="findColors">
        /// Colors to check for replacement on the copyBitmap palette.
        /// </param>
        /// <param name="replaceColors">
        /// Colors to replace with on the copyBitmap palette.
        /// </param>
        /// <param name="tileSize">
        /// Size of sprite tile for later reference when re-drawing each tile part.
        /// </param>
        /// <param name="is32BitColor">
        /// Determines if bitmap is created in 32-Bit or 16-Bit.  32 Bit is preferred format,
        /// but supported by fewer video cards, and Intel RIVA hardware which is used by the
        /// majority of laptops.
        /// </param>
        /// <nickname>MakeTextureColorSwap(name, bitmap, findColors, replaceColors, tileSize, is32BitColor)</nickname>
        public void MakeTextureColorSwap(string name, Bitmap bitmap, Color[] findColors, Color[] replaceColors, Size tileSize, bool is32BitColor)
        {
            _makeTextureColorSwap(name, bitmap, findColors, replaceColors, tileSize, true, is32BitColor);
        }
        private void _makeTextureColorSwap(string name, Bitmap bitmap, Color[] findColors, Color[] replaceColors, Size tileSize, bool doDisposeBitmap, bool is32BitColor)
        {
            ColorPalette pal = ColorSwapPalette(bitmap, findColors, replaceColors);
            _makeTextureColorSwap(name, bitmap, pal, tileSize, doDisposeBitmap, is32BitColor);
        }
        private void _makeTextureColorSwap(string name, Bitmap bitmap, ColorPalette pal, Size tileSize, bool doDisposeBitmap, bool is32BitColor)
        {
            // The source stays locked while bitmapConvert shares its memory. Unlocking or
            // disposing it earlier would leave the sprite constructor reading freed pixels.
            BitmapData bm = bitmap.LockBits(SI_Sprite.GetRectangle(bitmap.Size), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            Bitmap bitmapConvert = new Bitmap(bitmap.Width, bitmap.Height, bm.Stride, bitmap.PixelFormat, bm.Scan0);
            bitmapConvert.Palette = pal;
            // The transparency key comes from the recolored palette, so a swap that moves the
            // transparent entry changes which color is keyed out.
            _setSprite(name, new SI_Sprite(_device, bitmapConvert, tileSize, FindTransparencyInt(pal), is32BitColor));
            bitmap.UnlockBits(bm);
            // When doDisposeBitmap is false the caller keeps ownership. MakeTextureReuseBitmap
            // relies on this so the bitmap in the shared list stays usable.
            if (doDisposeBitmap)
            {
                bitmap.Dispose();
            }
            bitmapConvert.Dispose();
        }

        /// <summary>
        /// Creates a reusable bitmap to be used later because it's a resource-consuming process.
        /// This is directly used when creating a SI_Sprite list found in Direct3D Textures.
        /// This process increases performance when the same bitmap will be used multiple times.
        /// </summary>
        /// <param name="name">
        /// Key used to identify the bitmap in a bitmap list.
        /// </param>
        /// <param name="filename">
        /// Name of the filename in WAD data or flat file.
        /// </param>
        /// <nickname>MakeReusableBitmap(name, filename)</nickname>
        public void MakeReusableBitmap(string name, string filename)
        {
            // Replacing an entry disposes the previous bitmap first, so reloading under the same
            // name does not leak it.
            if (_bitmapList.Contains(name))
            {
                // Dispose old Bitmap if entry exists, so it can be overwritten.
                Bitmap oldBitmap = (Bitmap)(_bitmapList[name]);
                oldBitmap.Dispose();
                _bitmapList.Remove(name);
            }
            _bitmapList.Add(name, new Bitmap(Global.GetWadItem(filename)));
        }
        /// <summary>
        /// Creates a Sprite Texture from a bitmap of a bitmap reusable list
        /// </summary>
        /// <remarks>
        /// This function is used when new sprite lists are needed, based on existing bitmaps,
        /// but with different recolor series to aid in different colored versions of the texture.
        /// </remarks>
        /// <param name="bitmapName">
        /// Key name of the bitmap in the reusable bitmap list.
        /// </param>
        /// <param name="findColors">
        /// Colors to check for replacement on the copyBitmap palette.
        /// </param>
        /// <param name="replaceColors">
        /// Colors to replace with on the copyBitmap palette.
        /// </param>
        /// <param name="tileSize">
        /// Size of sprite tile for later reference when re-drawing each tile part.
        /// </param>
        /// <nickname>MakeTextureReuseBitmap(bitmapName, findColors, replaceColors, tileSize)</nickname>
        public void MakeTextureReuseBitmap(string bitmapName, Color[] findColors, Color[] replaceColors, Size tileSize)
        {
            MakeTextureReuseBitmap(bitmapName, bitmapName, findColors, replaceColors, tileSize);
        }
        /// <summary>
        /// Creates a Sprite Texture from a bitmap of a bitmap reusable list
        /// </summary>
        /// <remarks>
        /// This function is used when new sprite lists are needed, based on existing bitmaps,
        /// but with different recolor series to aid in different colored versions of the texture.
        /// </remarks>
        /// <param name="bitmapName">
        /// Key name of the bitmap in the reusable bitmap list.
        /// </param>
        /// <param name="name">
        /// Key used to identify texture in the drawing lists.
        /// </param>
        /// <param name="findColors">
        /// Colors to check for replacement on the copyBitmap palette.
        /// </param>
        /// <param name="replaceColors">
        /// Colors to replace with on the copyBitmap palette.
        /// </param>
        /// <param name="tileSize">
        /// Size of sprite tile for later reference when re-drawing each tile part.
        /// </param>
        /// <nickname>MakeTextureReuseBitmap(bitmapName, name, findColors, replaceColors, tileSize)</nickname>
        public void MakeTextureReuseBitmap(string bitmapName, string name, Color[] findColors, Color[] replaceColors, Size tileSize)
        {
            // A missing bitmap name does nothing. The old sprite under name is disposed before the
            // new one is built, so the list never holds two textures for one name.
            if (_bitmapList[bitmapName] != null)
            {
                SpriteDispose(name); /* Always dispose when new texture is made */
                _makeTextureColorSwap(
                    name, (Bitmap)_bitmapList[bitmapName], findColors, replaceColors, tileSize, false, false);
            }
        }

        /// <summary>
        /// Dispose Bitmap by its name in the Bitmap List.
        /// And if bitmap sprite still exists, automatically
        /// dispose it too.
        /// </summary>
        /// <returns>True only if Bitmap Entry was successfully removed.</returns>
        /// <nickname>BitmapDispose(name)</nickname>
        public bool BitmapDispose(string name)
        {
            return BitmapDispose(name, true);
        }
        /// <summary>
        /// Dispose Bitmap by its name in the Bitmap List.
        /// </summary>
        /// <param name="name">
        /// Used to define the key name of the bitmap entry to dispose.
        /// </param>
        /// <param name="doSpriteDispose">
        /// Set to false if you do not want to remove the associated sprite in the sprite list.
        /// </param>
        /// <returns>True only if Bitmap Entry was successfully removed.</returns>
        /// <nickname>BitmapDispose(name, doSpriteDispose)</nickname>
        public bool BitmapDispose(string name, bool doSpriteDispose)
        {
            // Always Dispose of Associated Sprite as well
            if (doSpriteDispose)
            {
                SpriteDispose(name);
            }

            if (_bitmapList[name] != null)
            {
                Bitmap bitmap = (Bitmap)(_bitmapList[name]);
                bitmap.Dispose();
                _bitmapList.Remove(name);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Empties the bitmap list for this particluar video device.
        /// </summary>
        /// <remarks>
        /// Since FontHandler is dependent on Video wrappers, bitmap lists must be
        /// cleared when creating a new video device, or by preferences.  Simply
        /// call this function on major video change events or other events similar
        /// to these.
        /// </remarks>
        /// <nickname>ClearBitmaps()</nickname>
        public void ClearBitmaps()
        {
            // Bitmaps are removed without being disposed here, unlike BitmapDispose.
            _bitmapList.Clear();
        }

        /// <summary>
        /// Creates a Directional Light, using global coordinates.
        /// </summary> 
        /// <param name="index">
        /// Index number of the light.
        /// </param>
        /// <param name="onoff">
        /// Determine if the light is on or off.
        /// </param>
        /// <param name="dx">
        /// X Coordinate of the light direction.
        /// </param>
        /// <param name="dy">
        /// Y Coordinate of the light direction.
        /// </param>
        /// <param name="dz">
        /// Z Coordinate of the light direction.
        /// </param>
        /// <param name="ambient">
        /// Ambient Color of the light.
        /// </param>
        /// <param name="diffuse">
        /// Diffuse Color of the light.
        /// </param>
        /// <param name="specular">
        /// Specular Color of the light.
        /// </param>
        /// <nickname>MakeDirectionalLight()</nickname>
        public void MakeDirectionalLight(int index, bool onoff, float dx, float dy, float dz, Color ambient, Color diffuse, Color specular)
        {
            // The index must be one the device supports. The light is only configured, and the
            // Lighting render state in LightOptions decides whether lights are applied at all.
            _device.Lights[index].Enabled = onoff;
            _device.Lights[index].Type = LightType.Directional;
            _device.Lights[index].Direction = new Vector3(dx, dy, dz);
            _device.Lights[index].Ambient = ambient;
            _device.Lights[index].Diffuse = diffuse;
            _device.Lights[index].Specular = specular;
        }
        /// <summary>
        /// Creates a Point Light, using global coordinates.
        /// If the point light is too dark, set Attenuation to 0;
        /// to get the brightest light.
        /// </summary> 
        /// <param name="index">
        /// Index number of the light.
        /// </param>
        /// <param name="onoff">
        /// Determine if the light is on or off.
        /// </param>
        /// <param name="px">
        /// X Coordinate of the light position.
        /// </param>
        /// <param name="py">
        /// Y Coordinate of the light position.
        /// </param>
        /// <param name="pz">
        /// Z Coordinate of the light position.
        /// </param>
        /// <param name="ambient">
        /// Ambient Color of the light.
        /// </param>
        /// <param name="diffuse">
        /// Diffuse Color of the light.
        /// </param>
        /// <param name="specular">
        /// Specular Color of the light.
        /// </param>
        /// <param name="att0">
        /// Attenuation value.
        /// </param>
        /// <param name="att1">
        /// Attenuation value.
        /// </param>
        /// <param name="att2">
        /// Attenuation value.
        /// </param>
        /// <param name="range">
        /// Range value.
        /// </param>
        /// <nickname>MakePointLight()</nickname>
        public void MakePointLight(int index, bool onoff, float px, float py, float pz, Color ambient, Color diffuse, Color specular, float att0, float att1, float att2, float range)
        {
            _device.Lights[index].Enabled = onoff;                    /* point status is on */
            _device.Lights[index].Type = LightType.Point;               /* indicate source as point */
            _device.Lights[index].Position = new Vector3(px, py, pz); /* set light position */
            // Direction is not set for a point light, so a direction left at this index from an
            // earlier light stays in place.
            _device.Lights[index].Ambient = ambient;
            _device.Lights[index].Diffuse = diffuse;
            _device.Lights[index].Specular = specular;
            _device.Lights[index].Attenuation0 = att0;
            _device.Lights[index].Attenuation1 = att1;
            _device.Lights[index].Attenuation2 = att2;
            _device.Lights[index].Range = range;
        }
        /// <summary>
        /// Creates a Spot Light, using global coordinates.
        /// </summary> 
        /// <param name="index">
        /// Index number of the light.
        /// </param>
        /// <param name="onoff">
        /// Determine if the light is on or off.
        /// </param>
        /// <param name="px">
        /// X Coordinate of the light position.
        /// </param>
        /// <param name="py">
        /// Y Coordinate of the light position.
        /// </param>
        /// <param name="pz">
        /// Z Coordinate of the light position.
        /// </param>
        /// <param name="dx">
        /// X Coordinate of the light direction.
        /// </param>
        /// <param name="dy">
        /// Y Coordinate of the light direction.
        /// </param>
        /// <param name="dz">
        /// Z Coordinate of the light direction.
        /// </param>
        /// <param name="ambient">
        /// Ambient Color of the light.
        /// </param>
        /// <param name="diffuse">
        /// Diffuse Color of the light.
        /// </param>
        /// <param name="specular">
        /// Specular Color of the light.
        /// </param>
        /// <param name="att0">
        /// Attenuation value.
        /// </param>
        /// <param name="att1">
        /// Attenuation value.
        /// </param>
        /// <param name="att2">
        /// Attenuation value.
        /// </param>
        /// <param name="range">
        /// Range value.
        /// </param>
        /// <param name="inner">
        /// Inner Cone Angle value (in Degrees).
        /// </param>
        /// <param name="outer">
        /// Outer Cone Angle value (in Degrees).
        /// </param>
        /// <param name="falloff">
        /// Falloff value.
        /// </param>
        /// <nickname>MakeSpotLight(index, onoff, px, py, pz, dx, dy, dz, ambient, diffuse, specular, att0, att1, att2, range, inner, outer, falloff)</nickname>
        public void MakeSpotLight(int index, bool onoff, float px, float py, float pz, float dx, float dy, float dz, Color ambient, Color diffuse, Color specular, float att0, float att1, float att2, float range, float inner, float outer, float falloff)
        {
            _device.Lights[index].Enabled = onoff;                    /* point status is on */
            _device.Lights[index].Type = LightType.Spot;                /* indicate source as point */
            _device.Lights[index].Position = new Vector3(px, py, pz); /* set light position */
            _device.Lights[index].Direction = new Vector3(dx, dy, dz);
            _device.Lights[index].Ambient = ambient;
            _device.Lights[index].Diffuse = diffuse;
            _device.Lights[index].Specular = specular;
            _device.Lights[index].Attenuation0 = att0;
            _device.Lights[index].Attenuation1 = att1;
            _device.Lights[index].Attenuation2 = att2;
            _device.Lights[index].Range = range;
            // Direct3D takes cone angles in radians. Values passed here are converted from degrees.
            _device.Lights[index].InnerConeAngle = (float)(inner * Math.PI / 180.0);
            _device.Lights[index].OuterConeAngle = (float)(outer * Math.PI / 180.0);
            _device.Lights[index].Falloff = falloff;
        }
        /// <summary>
        /// Creates Fog for objects sitting in a scene.
        /// </summary>        
        /// <param name="onoff">
        /// Determines if fog is on or off.
        /// </param>
        /// <param name="color">
        /// Color of the fog. TIP: Use same color as your Scene Background.
        /// </param>
        /// <param name="density">
        /// The density of the fog laid on the scene.
        /// </param>
        /// <param name="start">
        /// Distance where fog starts.
        /// </param>
        /// <param name="end">
        /// Distance where fog ends.
        /// </param>
        /// <param name="exp">
        /// Switches between Exponential and Linear Fog.
        /// </param>
        /// <nickname>MakeFog(onoff, color, density, start, end, exp)</nickname>
        public void MakeFog(bool onoff, Color color, float density, float start, float end, bool exp)
        {
            _device.RenderState.FogEnable = onoff;
            _device.RenderState.FogColor = color;
            _device.RenderState.FogDensity = density;
            _device.RenderState.FogStart = start;
            _device.RenderState.FogEnd = end;
            // Only the table fog mode is set. Density is used by the exponential mode, while start
            // and end are used by the linear one.
            if (exp)
            {
                _device.RenderState.FogTableMode = FogMode.Exp;
            }
            else
            {
                _device.RenderState.FogTableMode = FogMode.Linear;
            }
        }

        /// <summary>
        /// Sets the viewport for use at the next scene.
        /// </summary>        
        /// <param name="viewport">
        /// Rectangle for viewport.
        /// </param>
        /// <nickname>Viewport(viewport)</nickname>
        public void Viewport(Rectangle viewport)
        {
            Microsoft.DirectX.Direct3D.Viewport vp = new Microsoft.DirectX.Direct3D.Viewport();
            vp.X = viewport.X;
            vp.Y = viewport.Y;
            vp.Width = viewport.Width;
            vp.Height = viewport.Height;
            vp.MinZ = 0.0f;
            // The depth range is fixed to the full 0 to 1.
            vp.MaxZ = 1.0f;
            _device.Viewport = vp;
        }

        private void _clearScene(Color color)
        {
            // Only the color target is cleared. The depth value is passed but has no effect
            // without the ZBuffer flag.
            _device.Clear(ClearFlags.Target, color, _sceneDepth, 0);
        }
        /// <summary>
        /// Sets the Direct3D Device to start drawing onto the background buffer.
        /// </summary>
        /// <returns>True if Device can begin fresh scene.</returns>
        /// <nickname>SceneBegin()</nickname>
        public bool SceneBegin()
        {
            try
            {
                // Check to see if Device is Lost
                if (_checkDeviceLost(true))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            
            // This variant neither clears the screen nor records _clipColor. BufferEnd then
            // restores with whatever color an earlier SceneBegin set.
            _device.BeginScene();
            return true;
        }
        /// <summary>
        /// Sets the Direct3D Device to start drawing onto the background buffer.
        /// </summary>
        /// <param name="color">Color of the background to clear.</param>
        /// <returns>True if Device can begin fresh scene.</returns>
        /// <nickname>SceneBegin(color)</nickname>
        public bool SceneBegin(Color color)
        {
            try
            {
                // Check to see if Device is Lost
                if (_checkDeviceLost(true))
                {
                    return false;
                }

                _clearScene(color);
                _device.BeginScene();
            }
            catch
            {
                return false;
            }
            // _clipColor is what BufferEnd clears to when restoring the screen after an off-screen
            // buffer.
            _clipColor = color;
            return true;
        }
        /// <summary>
        /// Sets the Direct3D Device to start drawing onto the background buffer.
        /// Clears background and depth state.
        /// </summary>
        /// <param name="color">Color of the background to clear.</param>
        /// <param name="depth">Depth state of the next scene.</param>
        /// <returns>True if Device can begin fresh scene.</returns>
        /// <nickname>SceneBegin(color, depth)</nickname>
        public bool SceneBegin(Color color, float depth)
        {
            try
            {
                // Check to see if Device is Lost
                if (_checkDeviceLost(true))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            // Only this variant clears the depth buffer and sets the common blend, filter and
            // shading state. The other SceneBegin variants rely on state left from earlier.
            _device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, color, depth, 0);
            _device.BeginScene();
            _clipColor = color;

            // Setting Common Render State
            _device.RenderState.NormalizeNormals = true;
            _device.RenderState.SourceBlend = Blend.SourceAlpha;
            _device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            _device.RenderState.ShadeMode = ShadeMode.Gouraud;
            _device.SamplerState[0].MagFilter = TextureFilter.Linear;
            _device.SamplerState[0].MinFilter = TextureFilter.Linear;
            _device.RenderState.AlphaBlendEnable = true;

            return true;
        }

        /// <summary>
        /// Sets render options of the next scene.
        /// </summary>        
        /// <param name="blend">Enables Alpha Bleding.</param>
        /// <nickname>RenderOptions(blend)</nickname>
        public void RenderOptions(bool blend)
        {
            _device.RenderState.AlphaBlendEnable = blend;
        }

        /// <summary>
        /// Sets Matte options of the next scene.
        /// </summary>        
        /// <param name="ztest">Renders objects in the next scene with respect to how distant they are, i.e. mountains.</param>
        /// <param name="zwrite">Saves depth data into the Z-buffer.</param>
        /// <nickname>Matte(ztest, zwrite)</nickname>
        public void Matte(bool ztest, bool zwrite)
        {
            _device.RenderState.ZBufferEnable = ztest;
            _device.RenderState.ZBufferWriteEnable = zwrite;
        }

        /// <summary>
        /// Picks a texture to prepare for drawing the next sprite.
        /// </summary>
        /// <param name="name">
        /// The name of the texture to pick from the sprite list.
        /// </param>
        /// <remarks>
        /// Always wrap a Draw* after Texture*.  If name is null, it will simply remove reference
        /// to any active texture to draw.
        /// </remarks>
        /// <nickname>Texture(string)</nickname>
        public void Texture(string name)
        {
            if (name == null)
            {
                _device.SetTexture(0, null);
            }
            else
            {
                // An unknown name gives a null sprite and throws here. Use SpriteExists first when
                // unsure.
                SI_Sprite sprite = (SI_Sprite)_spriteList[name];
                _device.SetTexture(0, sprite.Texture);
            }
        }

        /// <summary>
        /// Set transformation and filter options for the upcoming call to Texture.
        /// </summary>
        /// <param name="matrix">
        /// 3D Transformation matrix to apply onto the texture.
        /// </param>
        /// <param name="filter">
        /// Filters the texture for anti-aliasing.
        /// </param>
        /// <nickname>TextureOptions(matrix, filter)</nickname>
        public void TextureOptions(Matrix matrix, bool filter)
        {
            // The texture matrix only takes effect if texture coordinate transforms are enabled on
            // the device. It is stored here either way.
            _device.Transform.Texture0 = matrix;
            if (filter)
            {
                _device.SamplerState[0].MagFilter = TextureFilter.Linear;
                _device.SamplerState[0].MinFilter = TextureFilter.Linear;
            }
            else
            {
                _device.SamplerState[0].MagFilter = TextureFilter.None;
                _device.SamplerState[0].MinFilter = TextureFilter.None;
            }
        }
        /// <summary>
        /// Set transformation and filter options for the upcoming call to Texture.
        /// </summary>
        /// <param name="matrix">
        /// 3D Transformation matrix to apply onto the texture.
        /// </param>
        /// <param name="filter">
        /// Filters the texture for anti-aliasing.
        /// </param>
        /// <param name="textureAddress">
        /// TextureAddress applied to both U and V coordinates of texture.  See DirectX Reference.
        /// </param>
        /// <nickname>TextureOptions(matrix, filter, textureAddress)</nickname>
        public void TextureOptions(Matrix matrix, bool filter, TextureAddress textureAddress)
        {
            _device.Transform.Texture0 = matrix;
            if (filter)
            {
                _device.SamplerState[0].MagFilter = TextureFilter.Linear;
                _device.SamplerState[0].MinFilter = TextureFilter.Linear;
            }
            else
            {
                _device.SamplerState[0].MagFilter = TextureFilter.None;
                _device.SamplerState[0].MinFilter = TextureFilter.None;
            }
            _device.SamplerState[0].AddressU = textureAddress;
            _device.SamplerState[0].AddressV = textureAddress;
        }

        /// <summary>
        /// Turns Lighting on or off.
        /// </summary>
        /// <param name="onoff">Determines if Lights are on or off.</param>
        /// <param name="ambient">Color of Ambient light to set on the scene.</param>
        /// <nickname>LightOptions(onoff, ambient)</nickname>
        public void LightOptions(bool onoff, Color ambient)
        {
            _device.RenderState.Lighting = onoff;
            // Specular highlights follow the lighting switch.
            _device.RenderState.SpecularEnable = onoff;
            _device.RenderState.Ambient = ambient;
        }

        /// <summary>
        /// Sets up projection for the next scene.
        /// </summary>
        /// <param name="matrix">
        /// 3D Matrix to use for transformation of the next scene.
        /// </param>
        /// <nickname>Projection(matrix)</nickname>
        public void Projection(Matrix matrix)
        {
            _device.Transform.Projection = matrix;
        }
        /// <summary>
        /// Sets up projection for the next scene.
        /// </summary>
        /// <param name="fov">Angle of Field of View.</param>
        /// <param name="aspect">Ratio of height over width of the scene.</param>
        /// <param name="near">Near limit to view.</param>
        /// <param name="far">Far limit to view.</param>
        /// <nickname>Projection(fov, aspect, near, far)</nickname>
        public void Projection(float fov, float aspect, float near, float far)
        {
            _device.Transform.Projection = Matrix.PerspectiveFovLH(fov, aspect, near, far);
        }
        /// <summary>
        /// Use projections with Texture usage to allow 3-Dimensional Surface Texture Mapping.
        /// </summary>
        /// <param name="matrix">
        /// 3D Matrix to use for transformation of the next scene.
        /// </param>
        /// <nickname>View(matrix)</nickname>
        public void View(Matrix matrix)
        {
            _device.Transform.View = matrix;
        }

        /// <summary>
        /// Use View with Texture usage to allow 3-Dimensional Surface Texture Mapping.
        /// </summary>
        /// <param name="px">
        /// X Position of the Camera.
        /// </param>
        /// <param name="py">
        /// Y Position of the Camera.
        /// </param>
        /// <param name="pz">
        /// Z Position of the Camera.
        /// </param>
        /// <param name="tx">
        /// X Coordinate of the target to face.
        /// </param>
        /// <param name="ty">
        /// Y Coordinate of the target to face.
        /// </param>
        /// <param name="tz">
        /// Z Coordinate of the target to face.
        /// </param>
        /// <param name="ux">
        /// X Coordinate of the camera's vertical position.
        /// </param>
        /// <param name="uy">
        /// Y Coordinate of the camera's vertical position.
        /// </param>
        /// <param name="uz">
        /// Z Coordinate of the camera's vertical position.
        /// </param>
        /// <nickname>View(px, py, pz, tx, ty, tz, ux, uy, uz)</nickname>
        public void View(float px, float py, float pz, float tx, float ty, float tz, float ux, float uy, float uz)
        {
            _device.Transform.View = Matrix.LookAtLH(new Vector3(px, py, pz), new Vector3(tx, ty, tz), new Vector3(ux, uy, uz));
        }

        /// <summary>
        /// Use World with Texture usage to allow 3-Dimensional Surface Texture Mapping.
        /// </summary>
        /// <param name="matrix">
        /// 3D Matrix to use for transformation of the next scene.
        /// </param>
        /// <nickname>World(matrix)</nickname>
        public void World(Matrix matrix)
        {
            _deviceMatrix = matrix;
            _device.Transform.World = _deviceMatrix;
        }
        /// <summary>
        /// Use World with Texture usage to allow 3-Dimensional Surface Texture Mapping.
        /// </summary>
        /// <param name="px">
        /// X Position of surface to transform.
        /// </param>
        /// <param name="py">
        /// Y Position of surface to transform.
        /// </param>
        /// <param name="pz">
        /// Z Position of surface to transform.
        /// </param>
        /// <param name="rx">
        /// X-axis Rotation of surface to transform.
        /// </param>
        /// <param name="ry">
        /// Y-axis Rotation of surface to transform.
        /// </param>
        /// <param name="rz">
        /// Z-axis Rotation of surface to transform.
        /// </param>
        /// <param name="sx">
        /// X-axis Scale of surface to transform.
        /// </param>
        /// <param name="sy">
        /// Y-axis Scale of surface to transform.
        /// </param>
        /// <param name="sz">
        /// Z-axis Scale of surface to transform.
        /// </param>
        /// <nickname>World(px, py, pz, rx, ry, rz, sx, sy, sz)</nickname>
        public void World(float px, float py, float pz, float rx, float ry, float rz, float sx, float sy, float sz)
        {
            // Direct3D multiplies row vectors, so this applies scale first, then rotations about
            // Z, Y and X in that order, then translation.
            _deviceMatrix =
                Matrix.Scaling(sx, sy, sz) *
                Matrix.RotationZ(rz) *
                Matrix.RotationY(ry) *
                Matrix.RotationX(rx) *
                Matrix.Translation(px, py, pz);
            _device.Transform.World = _deviceMatrix;
        }

        /// <summary>
        /// Initialize a FontHanlder to draw text letter by letter.
        /// </summary>
        /// <param name="fontName">
        /// Name of the Bitmap Text File is automatically use for mapping
        /// bitmaps to their correct letter marking.
        /// </param>
        /// <remarks>
        /// This starts the backend setup for working with bitmap fonts.
        /// Use DrawText() to draw to the screen at a single location.
        /// </remarks>
        /// <nickname>FontBegin(fontName)</nickname>
        public void FontBegin(string fontName)
        {
            // The font's sprite must already be in the sprite list under fontName. SpriteBegin
            // opens the device sprite, which FontEnd closes.
            SpriteBegin(fontName);
            _currentFont = Global.BitmapFontHandler[fontName];
        }

        private static string _fixAmpersand(string text)
        {
            // Fix. Double &'s to '&&'
            return text.Replace(@"&", @"&&");
        }
        /// <summary>
        /// Draws the amount of text onto the screen.
        /// </summary>
        /// <param name="text">
        /// Text to draw on screen.
        /// </param>
        /// <param name="x">
        /// X-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <nickname>DrawText(text, x, y)</nickname>
        public void DrawText(string text, int x, int y)
        {
            _currentFont.DrawString(text, x, y);
        }
        /// <summary>
        /// Draws the amount of text onto the screen.
        /// </summary>
        /// <param name="text">
        /// Text to draw on screen.
        /// </param>
        /// <param name="x">
        /// X-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="color">
        /// Color (RGB) of the text which can be used to change the color of the text.
        /// </param>
        /// <nickname>DrawText(text, x, y, color)</nickname>
        public void DrawText(string text, int x, int y, Color color)
        {
            _currentFont.DrawString(text, x, y, color);
        }
        /// <summary>
        /// Draws the amount of text onto the screen.
        /// </summary>
        /// <param name="text">
        /// Text to draw on screen.
        /// </param>
        /// <param name="x">
        /// X-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="color">
        /// Integer version of the color (RGB) of the text which can be used to change the color of the text.
        /// </param>
        /// <param name="alpha">
        /// Alpha value for the brightness of the text drawn.
        /// </param>
        /// <nickname>DrawText(text, x, y, color, alpha)</nickname>
        public void DrawText(string text, int x, int y, int color, int alpha)
        {
            _currentFont.DrawString(text, x, y, Color.FromArgb(color), alpha);
        }
        /// <summary>
        /// Draws the amount of text onto the screen, limited to a certain width.
        /// </summary>
        /// <param name="text">
        /// Text to draw on screen.
        /// </param>
        /// <param name="x">
        /// X-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="color">
        /// Integer version of the color (RGB) of the text which can be used to change the color of the text.
        /// </param>
        /// <param name="alpha">
        /// Alpha value for the brightness of the text drawn.
        /// </param>
        /// <param name="maxWidth">
        /// Maximum width of the text box.  Width will cut off if drawing continues over maximum width.
        /// </param>
        /// <nickname>DrawText(text, x, y, maxWidth, color, alpha)</nickname>
        public void DrawText(string text, int x, int y, int maxWidth, int color, int alpha)
        {
            _currentFont.DrawString(text, x, y, Color.FromArgb(color), alpha, maxWidth);
        }
        /// <summary>
        /// Draws the amount of text onto the screen, limited to a certain width.
        /// </summary>
        /// <param name="text">
        /// Text to draw on screen.
        /// </param>
        /// <param name="x">
        /// X-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="maxWidth">
        /// Maximum width of the text box.  Width will cut off if drawing continues over maximum width.
        /// </param>
        /// <param name="color">
        /// Color (RGB) of the text which can be used to change the color of the text.
        /// </param>
        /// <nickname>DrawText(text, x, y, maxWidth, color)</nickname>
        public void DrawText(string text, int x, int y, int maxWidth, Color color)
        {
            // The whole ARGB value is passed as the color and the alpha byte is passed again
            // separately.
            DrawText(text, x, y, maxWidth, color.ToArgb(), (int)color.A);
        }
        /// <summary>
        /// Draws the amount of text onto the screen, limited to a certain width.
        /// </summary>
        /// <param name="text">
        /// Text to draw on screen.
        /// </param>
        /// <param name="x">
        /// X-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the text
        /// is drawn.
        /// </param>
        /// <param name="maxWidth">
        /// Maximum width of the text box.  Width will cut off if drawing continues over maximum width.
        /// </param>
        /// <param name="color">
        /// Color (RGB) of the text which can be used to change the color of the text.
        /// </param>
        /// <param name="align">
        /// Define the alignment of the text.
        /// </param>
        /// <nickname>DrawText(text, x, y, maxWidth, color, align)</nickname>
        public void DrawText(string text, int x, int y, int maxWidth, Color color, FontHandler.TextAlign align)
        {
            _currentFont.DrawString(text, x, y, color, maxWidth, align);
        }

        /// <summary>
        /// Completion of FontBegin().  Wrap around all DrawText() calls.
        /// </summary>
        /// <nickname>FontEnd()</nickname>
        public void FontEnd()
        {
            SpriteEnd();
            _currentFont = null;
        }

        private void _initDeviceSprite()
        {
            // Every Begin here must be matched by one End. DrawBox, DrawSectionRect and DrawBuffer
            // close their own, while SpriteBegin leaves it to SpriteEnd.
            _deviceSprite.Begin(SpriteFlags.AlphaBlend);
        }
        /// <summary>
        /// Start of all Draw commands for a particular sprite.
        /// </summary>
        /// <param name="name">
        /// Sprite name to start drawing.
        /// </param>
        /// <nickname>SpriteBegin(name)</nickname>
        public void SpriteBegin(string name)
        {
            _initDeviceSprite();
            _drawingSprite = (SI_Sprite)_spriteList[name];
        }

        /// <summary>
        /// Creates an empty bitmap to draw to in a later call.
        /// Anything drawn will be saved to the bitmap.
        /// </summary>
        /// <param name="bufferName">
        /// Name of the Buffer to create.
        /// </param>
        /// <remarks>
        /// This new empty bitmap will replace the contents currently on the
        /// display screen, so be mindful of this when you have no visible
        /// effect on the screen afterwards.  Disabling Desktop clearing
        /// should still be a viable option.
        ///
        /// For transparency following DrawTiles, Sprite options are derived
        /// from the selected Mask (define one to minimize rendering), but
        /// your texture MUST be recolored using ColorSwaps, so include
        /// any foreground Colors on the recolor list you've predefined.
        /// </remarks>
        /// <nickname>BufferBegin(bufferName)</nickname>
        public void BufferBegin(string bufferName)
        {
            // An off-screen buffer started this way is cleared to the shared transparent color,
            // which later becomes the keyed-out color of the buffer.
            BufferBegin(bufferName, Color.FromArgb(Transparent));
        }
        /// <summary>
        /// Creates an empty bitmap to draw to in a later call.
        /// Anything drawn will be saved to the bitmap.
        /// </summary>
        /// <param name="bufferName">
        /// Name of the Buffer to create.
        /// </param>
        /// <param name="bgColor">
        /// Color for the background to be cleared as
        /// </param>
        /// <remarks>
        /// This new empty bitmap will replace the contents currently on the
        /// display screen, so be mindful of this when you have no visible
        /// effect on the screen afterwards.  Disabling Desktop clearing
        /// should still be a viable option.
        ///
        /// For transparency following DrawTiles, Sprite options are derived
        /// from the selected Mask (define one to minimize rendering), but
        /// your texture MUST be recolored using ColorSwaps, so include
        /// any foreground Colors on the recolor list you've predefined.
        /// </remarks>
        /// <nickname>BufferBegin(bufferName, bgColor)</nickname>
        public void BufferBegin(string bufferName, Color bgColor)
        {
            int _screenW = _backBuffer.Description.Width;
            int _screenH = _backBuffer.Description.Height;
            // The whole visible back buffer is saved in _clipBoard before clearing, so BufferEnd
            // can put the screen back.
            if (_clipBoard != null) _clipBoard.Dispose();
            _clipBoard = _bufferCopy(SI_Sprite.GetRectangle(_screenW, _screenH));
            _clearScene(bgColor);
            _clipName = bufferName;
        }

        /// <summary>
        /// Creates an empty bitmap to draw to in a later call.
        /// Anything drawn will be saved to the bitmap.
        /// </summary>
        /// <param name="bufferName">
        /// Name of the Buffer to create.
        /// </param>
        /// <param name="drawArea">
        /// Area of Screen you want to specifically work on for fast video performance.
        /// </param>
        /// <remarks>
        /// This new empty bitmap will replace the contents currently on the
        /// display screen, so be mindful of this when you have no visible
        /// effect on the screen afterwards.  Disabling Desktop clearing
        /// should still be a viable option.
        ///
        /// For transparency following DrawTiles, Sprite options are derived
        /// from the selected Mask (define one to minimize rendering), but
        /// your texture MUST be recolored using ColorSwaps, so include
        /// any foreground Colors on the recolor list you've predefined.
        /// </remarks>
        /// <nickname>BufferBegin(bufferName, drawArea)</nickname>
        public void BufferBegin(string bufferName, Rectangle drawArea)
        {
            // Treat this like a Fast Surface Buffer test if defined
            BufferBeginFast(bufferName, drawArea);
        }

        /// <summary>
        /// Creates an empty surface to draw to in a later call.  Unlike BufferBegin*(),
        /// the background color does not have to be of a particular choice of color, as
        /// it's easier to make the clipArea transparent for these functions.
        /// </summary>
        /// <remarks>
        /// BufferBeginFast*() does not clear the backbuffer or anything on the screen.  Calls New Surface to prevent side
        /// effects if it's used with a BufferBegin*().  Instead, the clipping area on the backbuffer is made transparent
        /// using ColorFill() and Transparent2.  You will see this until you call a following BufferEndFast*().  BufferEnd*()
        /// functions will bring the active surface back to what's being shown if that is what you want to do.
        ///
        /// For transparency following DrawTiles, Sprite options are derived
        /// from the selected Mask (define one to minimize rendering), but
        /// your texture MUST be recolored using ColorSwaps, so include
        /// any foreground Colors on the recolor list you've predefined.
        /// </remarks>
        /// <param name="bufferName">
        /// Name of the buffer to save to.
        /// </param>
        /// <nickname>BufferBeginFast(bufferName)</nickname>
        public void BufferBeginFast(string bufferName)
        {
            int _screenW = _backBuffer.Description.Width;
            int _screenH = _backBuffer.Description.Height;
            _clipArea = SI_Sprite.GetRectangle(_screenW, _screenH);
            _clipName = bufferName;
        }
        /// <summary>
        /// Creates an empty surface to draw to in a later call.  Unlike BufferBegin*(),
        /// the background color does not have to be of a particular choice of color, as
        /// it's easier to make the clipArea transparent for these functions.
        /// </summary>
        /// <remarks>
        /// BufferBeginFast*() does not clear the backbuffer or anything on the screen.  Calls New Surface to prevent side
        /// effects if it's used with a BufferBegin*().  Instead, the clipping area on the backbuffer is made transparent
        /// using ColorFill() and Transparent2.  You will see this until you call a following BufferEndFast*().  BufferEnd*()
        /// functions will bring the active surface back to what's being shown if that is what you want to do.
        ///
        /// For transparency following DrawTiles, Sprite options are derived
        /// from the selected Mask (define one to minimize rendering), but
        /// your texture MUST be recolored using ColorSwaps, so include
        /// any foreground Colors on the recolor list you've predefined.
        /// </remarks>
        /// <param name="bufferName">
        /// Name of the buffer to save to.
        /// </param>
        /// <param name="drawArea">
        /// Size of area affected.  To make sure we do not disrupt the same surface, New Surface is still used to
        /// track this surface instead of back buffer.
        /// </param>
        /// <nickname>BufferBeginFast(bufferName, drawArea)</nickname>
        public void BufferBeginFast(string bufferName, Rectangle drawArea)
        {
            if (drawArea.IsEmpty)
            {
                // An empty area starts nothing. _clipArea and _clipName keep their previous
                // values.
                ; // Do nothing.  This will catch otherwise existing functionality where drawArea was Empty.
            }
            else
            {
                // Only the affected area is saved and then filled with Transparent2. Drawing that
                // follows lands on a transparent background, which BufferEndFast copies out.
                if (_clipBoard != null) _clipBoard.Dispose();
                _clipBoard = _bufferCopy(drawArea);
                _device.ColorFill(_backBuffer, drawArea, Transparent2);
                _clipArea = drawArea;
                _clipName = bufferName;
            }
        }

        private static Matrix _transformTile(float posX, float posY, float scale)
        {
            // The Y scale uses the absolute value, so a negative scale mirrors only horizontally.
            return _transformTile(posX, posY, scale, Math.Abs(scale), 0, 0, 0);
        }
        private static Matrix _transformTile(float posX, float posY, float scaleX, float scaleY)
        {
            return _transformTile(posX, posY, scaleX, scaleY, 0, 0, 0);
        }
        private static Matrix _transformTile(float posX, float posY, float scaleX, float scaleY, float centerX, float centerY, float rotation)
        {
            // Transformation of Each Tile before Drawn
            // [Not real Matrix operations, but gives general idea of process]
            // posTile = scaleMatrix * rotationMatrix * posXYMatrix

            Vector2 scaling = new Vector2(scaleX, scaleY);
            Vector2 rotationCenter = new Vector2(centerX, centerY);
            Vector2 posXY = new Vector2(posX, posY);
            // Scaling is about the origin, while rotation is about rotationCenter in the scaled
            // tile's local space, before the tile is translated to posXY.
            return Matrix.Transformation2D(_zeroVector2, 0, scaling, rotationCenter, rotation, posXY);
        }

        /// <summary>
        /// Draws a box onto the screen.
        /// </summary>
        /// <param name="x">
        /// X-Coordinate of the location of where the box
        /// is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the box
        /// is drawn.
        /// </param>
        /// <param name="width">
        /// Width of the box to draw on screen.
        /// </param>
        /// <param name="height">
        /// Height of the box to draw on screen.
        /// </param>
        /// <param name="color">
        /// Integer version of the color (RGB) of the box.
        /// </param>
        /// <param name="alpha">
        /// Alpha value for the brightness of the box drawn.
        /// </param>
        /// <remarks>
        /// To enable transparent text, remember to enable alpha blending during various
        /// parts of the scene.
        /// </remarks>
        /// <nickname>DrawBox(x, y, width, height, color, alpha)</nickname>
        public void DrawBox(int x, int y, int width, int height, int color, int alpha)
        {
            // Only the low 24 bits of color are kept, and alpha goes in the top byte. For example,
            // alpha 128 with color 0xFF0000 gives 0x80FF0000. Alpha above 255 spills past the top
            // byte.
            DrawBox(x, y, width, height, Color.FromArgb((alpha << _alphaBitShift) + (color & _colorBitMask)));
        }
        /// <summary>
        /// Draws a box onto the screen.
        /// </summary>
        /// <param name="x">
        /// X-Coordinate of the location of where the box is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the box is drawn.
        /// </param>
        /// <param name="width">
        /// Width of the box to draw on screen.
        /// </param>
        /// <param name="height">
        /// Height of the box to draw on screen.
        /// </param>
        /// <remarks>
        /// To enable transparent text, remember to enable alpha blending during various
        /// parts of the scene.
        /// </remarks>
        /// <nickname>DrawBox(x, y, width, height)</nickname>
        public void DrawBox(int x, int y, int width, int height)
        {
            DrawBox(x, y, width, height, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws a box onto the screen.
        /// </summary>
        /// <param name="x">
        /// X-Coordinate of the location of where the box
        /// is drawn.
        /// </param>
        /// <param name="y">
        /// Y-Coordinate of the location of where the box
        /// is drawn.
        /// </param>
        /// <param name="width">
        /// Width of the box to draw on screen.
        /// </param>
        /// <param name="height">
        /// Height of the box to draw on screen.
        /// </param>
        /// <param name="color">
        /// Color (RGB and Alpha for ARGB Format) with transparency.
        /// </param>
        /// <remarks>
        /// To enable transparent text, remember to enable alpha blending during various
        /// parts of the scene.
        /// </remarks>
        /// <nickname>DrawBox(x, y, width, height, color)</nickname>
        public void DrawBox(int x, int y, int width, int height, Color color)
        {
            // A fully transparent box returns before opening the device sprite, so no Begin/End
            // pair is used.
            if (color.A == 0)
            {
                return; // Ignore if Alpha is Completely Transparent
            }

            _initDeviceSprite();

            float scaleX = (float)width / (float)_blankTexture.TileWidth;
            float scaleY = (float)height / (float)_blankTexture.TileHeight;
            Rectangle localRect = _blankTexture.GetTileRect(0);

            // The blank texture is 64x64. Only when both sides are at least 64 is it stretched.
            // Otherwise it is drawn at scale 1 and cropped to width and height.
            if (scaleX >= 1 && scaleY >= 1)
            {
                _deviceSprite.Transform = _transformTile(x, y, scaleX, scaleY);
            }
            else
            {
                // Skip Scaling by using appropriate Texture Size
                _deviceSprite.Transform = _transformTile(x, y, 1f, 1f);
                // For example, a 32x16 box gives scales 0.5 and 0.25, and the source rectangle is
                // cut to 32x16.
                localRect.Width = (int)(scaleX * _blankTexture.TileWidth);
                localRect.Height = (int)(scaleY * _blankTexture.TileHeight);
            }

            _deviceSprite.Draw(_blankTexture.Texture, localRect, _zeroVector3, _zeroVector3, color);
            _deviceSprite.End();
        }

        /// <summary>
        /// Draws Part of a tile section onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="left">
        /// Specifies how far to the left of the tile to start drawing.
        /// </param>
        /// <param name="width">
        /// Specifies how wide section of the tile to draw.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <nickname>DrawSectionHorizontal(name, frameNum, left, width, x, y)</nickname>
        public int DrawSectionHorizontal(string name, int frameNum, int left, int width, int x, int y)
        {
            return DrawSectionHorizontal(name, frameNum, left, width, x, y, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Part of a tile section onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="left">
        /// Specifies how far to the left of the tile to start drawing.
        /// </param>
        /// <param name="width">
        /// Specifies how wide section of the tile to draw.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawSectionHorizontal(name, frameNum, left, width, x, y, color)</nickname>
        public int DrawSectionHorizontal(string name, int frameNum, int left, int width, int x, int y, Color color)
        {
            return DrawSectionHorizontal(name, frameNum, (float)1.0, left, width, x, y, color);
        }
        /// <summary>
        /// Draws Part of a tile section onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="left">
        /// Specifies how far to the left of the tile to start drawing.
        /// </param>
        /// <param name="width">
        /// Specifies how wide section of the tile to draw.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <nickname>DrawSectionHorizontal(name, frameNum, scale, left, width, x, y)</nickname>
        public int DrawSectionHorizontal(string name, int frameNum, float scale, int left, int width, int x, int y)
        {
            return DrawSectionHorizontal(name, frameNum, scale, left, width, x, y, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Part of a tile section onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="left">
        /// Specifies how far to the left of the tile to start drawing.
        /// </param>
        /// <param name="width">
        /// Specifies how wide section of the tile to draw.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawSectionHorizontal(name, frameNum, scale, left, width, x, y, color)</nickname>
        public int DrawSectionHorizontal(string name, int frameNum, float scale, int left, int width, int x, int y, Color color)
        {
            // A zero width returns 0 at once. A negative width falls through and becomes the full
            // tile width in DrawSectionRect.
            if (width == 0)
            {
                return 0;
            }

            // A height of -1 stands for the full tile height, since DrawSectionRect widens any
            // negative size to the tile size.
            if (DrawSectionRect(name, frameNum, SI_Sprite.GetRectangle(left, 0, width, -1), scale, x, y, color))
            {
                // The requested width is returned, not the width after clamping, so callers add it
                // straight to a running offset.
                return width;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Draws Part of a tile section onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="top">
        /// Specifies how far to the top of the tile to start drawing.
        /// </param>
        /// <param name="height">
        /// Specifies how tall section of the tile to draw.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <nickname>DrawSectionVertical(name, frameNum, top, height, x, y)</nickname>
        public int DrawSectionVertical(string name, int frameNum, int top, int height, int x, int y)
        {
            return DrawSectionVertical(name, frameNum, top, height, x, y, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Part of a tile section onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="top">
        /// Specifies how far to the top of the tile to start drawing.
        /// </param>
        /// <param name="height">
        /// Specifies how tall section of the tile to draw.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawSectionVertical(name, frameNum, top, height, x, y, color)</nickname>
        public int DrawSectionVertical(string name, int frameNum, int top, int height, int x, int y, Color color)
        {
            if (height == 0)
            {
                return 0;
            }

            // This passes a width of -1, which DrawSectionRect widens to the full tile width.
            if (DrawSectionRect(name, frameNum, SI_Sprite.GetRectangle(0, top, -1, height), x, y, color))
            {
                return height;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Draws Part of a tile rectangle onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="srcRect">
        /// Source rectangle used to chop tile up into smaller sections.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <nickname>DrawSectionRect(name, frameNum, srcRect, x, y)</nickname>
        public bool DrawSectionRect(string name, int frameNum, Rectangle srcRect, int x, int y)
        {
            return DrawSectionRect(name, frameNum, srcRect, (float)1.0, x, y, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Part of a tile rectangle onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="srcRect">
        /// Source rectangle used to chop tile up into smaller sections.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawSectionRect(name, frameNum, srcRect, x, y, color)</nickname>
        public bool DrawSectionRect(string name, int frameNum, Rectangle srcRect, int x, int y, Color color)
        {
            return DrawSectionRect(name, frameNum, srcRect, (float)1.0, x, y, color);
        }
        /// <summary>
        /// Draws Part of a tile rectangle onto the screen.
        /// </summary>
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="section">
        /// Specifies a smaller portion of the frame to be drawn instead of the whole thing.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawSectionRect(name, frameNum, section, scale, x, y, color)</nickname>
        public bool DrawSectionRect(string name, int frameNum, Rectangle section, float scale, int x, int y, Color color)
        {
            SI_Sprite sprite = (SI_Sprite)_spriteList[name];
            if (sprite != null)
            {
                // Get Sprite's Tile Rectangle via Frame Number
                int framePosX = sprite.GetFrameX(frameNum);
                int framePosY = sprite.GetFrameY(frameNum);
                int clipWidth = section.Width;
                int clipHeight = section.Height;
                // A section wider or taller than one tile, or negative in size, is clamped to the
                // tile size. The clamping never looks at section.X or section.Y.
                if (clipWidth > sprite.TileWidth || clipWidth < 0)
                {
                    clipWidth = sprite.TileWidth;
                    section.Width = clipWidth;
                }
                if (clipHeight > sprite.TileHeight || clipHeight < 0)
                {
                    clipHeight = sprite.TileHeight;
                    section.Height = clipHeight;
                }

                _initDeviceSprite();
                // The section is offset from the frame's top-left corner within the texture.
                Rectangle localRect = SI_Sprite.GetRectangle(framePosX + section.X, framePosY + section.Y, clipWidth, clipHeight);

                float drawScaleX = Math.Abs(scale);
                float screenOffsetX = 0;

                if (sprite.IsChunked)
                {
                    int spriteSizeX = 0;
                    int spriteSizeY = 0;

                    if (scale < 0)
                    {
                        // When mirrored, each chunk is shifted right by the unscaled clipped
                        // width.
                        screenOffsetX = clipWidth;
                    }

                    SI_Sprite.ChunkingIter iter = sprite.InitChunker(localRect, scale, x, y);
                    while (iter.IsChunking)
                    {
                        // Determination of which Tile to Use, and create transformation matrix
                        _deviceSprite.Transform = _transformTile(
                            x + (spriteSizeX * scale) + screenOffsetX, y + spriteSizeY, scale, drawScaleX);

                        _deviceSprite.Draw(sprite.TextureChunks[iter.ci], iter.rc, _zeroVector3, _zeroVector3, color);

                        // Check to See if Sprite Size Needs to be Updated
                        spriteSizeX += iter.rc.Width;
                        // The chunk walk goes left to right, then down a row. A row ends once the
                        // drawn width plus one reaches clipWidth.
                        if (spriteSizeX + 1 >= clipWidth)
                        {
                            spriteSizeX = 0;
                            spriteSizeY += iter.rc.Height;
                        }

                        // Go to next Portion of the Tile
                        iter = sprite.NextChunk();
                    }
                }
                else
                {
                    if (scale < 0)
                    {
                        // When mirrored, the scaled width is added to x. A negative X scale draws
                        // leftward from that point, so the mirrored tile ends up covering the same
                        // span. For example, scale -2 on a 16-pixel tile shifts it right by 32.
                        screenOffsetX = (int)(-scale * localRect.Width);
                    }
                    _deviceSprite.Transform = _transformTile(x + screenOffsetX, y, scale, drawScaleX);
                    _deviceSprite.Draw(sprite.Texture, localRect, _zeroVector3, _zeroVector3, color);
                }
                // This closes the Begin opened above, so it must not run inside an open
                // SpriteBegin/SpriteEnd pair.
                _deviceSprite.End();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws Part of a tile rectangle onto the screen from a previously called 
        /// Sprite definition.  Use BEFORE SpriteEnd() is called.
        /// </summary>
        /// <param name="section">
        /// Specifies a smaller portion of the frame to be drawn instead of the whole thing.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw section of tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw section of tile.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawRectFromImage(section, x, y, color)</nickname>
        public bool DrawRectFromImage(Rectangle section, int x, int y, Color color)
        {
            float scale = (float)1.0;
            // This draws from the sprite chosen by SpriteBegin and does not open or close the
            // device sprite. It must be called between SpriteBegin and SpriteEnd.
            SI_Sprite sprite = _drawingSprite;
            if (sprite != null)
            {
                // Frame positions are fixed at zero, so the section is measured from the texture's
                // top-left corner, not from a frame.
                int framePosX = 0;
                int framePosY = 0;
                int clipWidth = section.Width;
                int clipHeight = section.Height;
                if (clipWidth > sprite.TileWidth || clipWidth < 0)
                {
                    clipWidth = sprite.TileWidth;
                    section.Width = clipWidth;
                }
                if (clipHeight > sprite.TileHeight || clipHeight < 0)
                {
                    clipHeight = sprite.TileHeight;
                    section.Height = clipHeight;
                }
                Rectangle localRect = SI_Sprite.GetRectangle(framePosX + section.X, framePosY + section.Y, clipWidth, clipHeight);

                float drawScaleX = Math.Abs(scale);
                float screenOffsetX = 0;

                if (sprite.IsChunked)
                {
                    int spriteSizeX = 0;
                    int spriteSizeY = 0;

                    if (scale < 0)
                    {
                        screenOffsetX = clipWidth;
                    }

                    SI_Sprite.ChunkingIter iter = sprite.InitChunker(localRect, scale, x, y);
                    while (iter.IsChunking)
                    {
                        // Determination of which Tile to Use, and create transformation matrix
                        _deviceSprite.Transform = _transformTile(
                            x + (spriteSizeX * scale) + screenOffsetX, y + spriteSizeY, scale, drawScaleX);

                        _deviceSprite.Draw(sprite.TextureChunks[iter.ci], iter.rc, _zeroVector3, _zeroVector3, color);

                        // Check to See if Sprite Size Needs to be Updated
                        spriteSizeX += iter.rc.Width;
                        if (spriteSizeX + 1 >= clipWidth)
                        {
                            spriteSizeX = 0;
                            spriteSizeY += iter.rc.Height;
                        }

                        // Go to next Portion of the Tile
                        iter = sprite.NextChunk();
                    }
                }
                else
                {
                    if (scale < 0)
                    {
                        screenOffsetX = (int)(-scale * localRect.Width);
                    }
                    _deviceSprite.Transform = _transformTile(x + screenOffsetX, y, scale, drawScaleX);
                    _deviceSprite.Draw(sprite.Texture, localRect, _zeroVector3, _zeroVector3, color);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws Gauge to show quantity of a number like health or mana.
        /// </summary>        
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="amount">
        /// Draw the following amount.  Total will be sum of all the amounts in the group.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to start drawing gauge.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to start drawing gauge.
        /// </param>
        /// <param name="isVertical">
        /// Define the Orientation of the gauge.  Arrays are cut down the horizontal direction.
        /// </param>
        /// <nickname>DrawBarGauge(name, frameNum, amount, x, y, isVertical)</nickname>
        public void DrawBarGauge(string name, int[] frameNum, int[] amount, int x, int y, bool isVertical)
        {
            DrawBarGauge(name, frameNum, amount, x, y, isVertical, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Gauge to show quantity of a number like health or mana.
        /// </summary> 
        /// <param name="name">
        /// Sprite array used to find desired texture.
        /// </param>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="amount">
        /// Draw the following amount.  Total will be sum of all the amounts in the group.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to start drawing gauge.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to start drawing gauge.
        /// </param>
        /// <param name="isVertical">
        /// Define the Orientation of the gauge.  Arrays are cut down the horizontal direction.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawBarGauge(name, frameNum, amount, x, y, isVertical, color)</nickname>
        public void DrawBarGauge(string name, int[] frameNum, int[] amount, int x, int y, bool isVertical, Color color)
        {
            // Each segment starts where the last one ended, in both the source tile and on screen.
            // For example, amounts {30, 20} draw tile columns 0 to 29 from frame 0, then columns
            // 30 to 49 from frame 1 at x + 30.
            int runningAmount = 0;
            if (isVertical)
            {
                // frameNum and amount are read with the same index, so amount needs at least as
                // many entries as frameNum.
                for (int idx = 0; idx < frameNum.Length; idx++)
                {
                    DrawSectionVertical(
                        name, frameNum[idx], runningAmount, amount[idx], x, y + runningAmount, color);
                    runningAmount += amount[idx];
                }
            }
            else
            {
                for (int idx = 0; idx < frameNum.Length; idx++)
                {
                    DrawSectionHorizontal(
                        name, frameNum[idx], runningAmount, amount[idx], x + runningAmount, y, color);
                    runningAmount += amount[idx];
                }
            }
        }
        /// <summary>
        /// Draws a Progress Bar based on a Range Calculation from 0 to 1.
        /// </summary> 
        /// <param name="x">
        /// Screen X-Coordinate to start drawing gauge.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to start drawing gauge.
        /// </param>
        /// <param name="w">
        /// Screen Width to start drawing gauge.
        /// </param>
        /// <param name="h">
        /// Screen Height to start drawing gauge.
        /// </param>
        /// <param name="amount">
        /// Draw the following amount.  The is based on percent from 0 to 1.
        /// </param>
        /// <param name="valueColor">
        /// Color of the upper/left portion of the progress bar that represents as the currentamount or "value".
        /// </param>
        /// <param name="fillerColor">
        /// Color of the bottom/right portion of the progress bar that represents maximum capacity or "empty" area.
        /// </param>
        /// <nickname>DrawBarGauge(x, y, w, h, amount, valueColor, fillerColor)</nickname>
        public void DrawBarGauge(int x, int y, int w, int h, float amount, Color valueColor, Color fillerColor)
        {
            int drawstate = -1; // Indicates No Bar Drawn
            int linePartVal, linePartRem;
            int lineSizeW = 0; // Used for Horizontal Bars
            int lineSizeH = 0; // Used for Vertical Bars

            // Determine Orientation
            if (w < h)
            {
                // Orient Vertical
                lineSizeW = 0;
                linePartRem = w;

                // Determine Value Color Progress Bar Length
                // Must be > 0 for this bar to appear
                linePartVal = (int)(h * amount);
                lineSizeH = h - linePartVal;

                // Determine Draw State
                if (linePartVal == h)
                {
                    drawstate = 1; // Only Value
                }
                else if (linePartVal > 0)
                {
                    drawstate = 0; // Value + Filler
                }
            }
            else
            {
                // Orient Horizontal
                linePartVal = 0; // Draws from the left
                linePartRem = w; // Draws till the right
                lineSizeH = h;

                // Determine Value Color Progress Bar Length
                // Must be > 0 for this bar to appear
                lineSizeW = (int)(w * amount);
                // For example, w 100, h 10 and amount 0.25 draw a 25x10 value box at x and a 75x10
                // filler box at x + 25.
                linePartRem -= lineSizeW;

                // Determine Draw State
                if (lineSizeW == w)
                {
                    drawstate = 1; // Only Value
                }
                else if (lineSizeW > 0)
                {
                    drawstate = 0; // Value + Filler
                }
            }

            // drawstate 1 draws only the value box, 0 draws both, and -1 draws only the filler
            // box.
            if (drawstate >= 0)
            {
                DrawBox(x, y, (w < h) ? w : lineSizeW, (w < h) ? linePartVal : lineSizeH, valueColor); // Draw Value
            }
            if (drawstate <= 0)
            {
                DrawBox(x + lineSizeW, y + linePartVal, linePartRem, lineSizeH, fillerColor); // Draw Filler
            }
        }        
        /// <summary>
        /// Draws Present Tile onto the screen.
        /// </summary>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw tile.
        /// </param>
        /// <nickname>DrawSpriteTile(frameNum, scale, x, y)</nickname>
        public void DrawSpriteTile(int frameNum, float scale, int x, int y)
        {
            DrawSpriteTile(frameNum, scale, x, y, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Present Tile onto the screen.
        /// </summary>
        /// <param name="frameX">
        /// Mapped tile frame position X-coordinate to reference tile.  Set this to 0 to reference first tile.
        /// </param>
        /// <param name="frameY">
        /// Mapped tile frame position Y-coordinate to reference tile.  Set this to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw tile.
        /// </param>
        /// <nickname>DrawSpriteTile(frameX, frameY, scale, x, y)</nickname>
        public void DrawSpriteTile(int frameX, int frameY, float scale, int x, int y)
        {
            // The frame number is row-major: frameY * TilesAcross + frameX. For example, (2, 1) on
            // a sheet 8 tiles across is frame 10.
            DrawSpriteTile(frameX + frameY * _drawingSprite.TilesAcross, scale, x, y, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Present Tile onto the screen.
        /// </summary>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw tile.
        /// </param>
        /// <param name="color">
        /// Integer version of the color (RGB) of the tile which can be used to change the color of the text.
        /// </param>
        /// <param name="alpha">
        /// Alpha value for the brightness of the tile drawn.
        /// </param>
        /// <nickname>DrawSpriteTile(frameNum, scale, x, y, color, alpha)</nickname>
        public void DrawSpriteTile(int frameNum, float scale, int x, int y, int color, int alpha)
        {
            DrawSpriteTile(frameNum, scale, x, y, Color.FromArgb((alpha << _alphaBitShift) + (color & _colorBitMask)));
        }
        /// <summary>
        /// Draws Present Tile onto the screen.
        /// </summary>
        /// <param name="frameX">
        /// Mapped tile frame position X-coordinate to reference tile.  Set this to 0 to reference first tile.
        /// </param>
        /// <param name="frameY">
        /// Mapped tile frame position Y-coordinate to reference tile.  Set this to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw tile.
        /// </param>
        /// <param name="color">
        /// Integer version of the color (RGB) of the tile which can be used to change the color of the text.
        /// </param>
        /// <param name="alpha">
        /// Alpha value for the brightness of the tile drawn.
        /// </param>
        /// <nickname>DrawSpriteTile(frameX, frameY, scale, x, y, color, alpha)</nickname>
        public void DrawSpriteTile(int frameX, int frameY, float scale, int x, int y, int color, int alpha)
        {
            DrawSpriteTile(frameX + frameY * _drawingSprite.TilesAcross, scale, x, y, Color.FromArgb((alpha << _alphaBitShift) + (color & _colorBitMask)));
        }
        /// <summary>
        /// Draws sprite tile to screen without use of SI_Sprite definitions.  Good for font drawing where no matrix is required.
        /// </summary>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw tile.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw tile.
        /// </param>
        /// <nickname>DrawSpriteTileFlat(frameNum, x, y)</nickname>
        public void DrawSpriteTileFlat(int frameNum, int x, int y)
        {
            // Flat drawing always uses scale 1 and opaque white, so the texture shows in its own
            // colors. The caller must have the device sprite open.
            if (_drawingSprite.IsChunked)
            {
                SI_Sprite.ChunkingIter iter = _drawingSprite.InitChunker(frameNum, 1, x, y);
                while (iter.IsChunking)
                {
                    // Pre-Determination of which Tile to Use
                    _deviceSprite.Transform = _transformTile(iter.px, iter.py, 1);

                    _deviceSprite.Draw(_drawingSprite.TextureChunks[iter.ci], iter.rc, _zeroVector3, _zeroVector3, _fullColor);

                    // Go to next Portion of the Tile
                    iter = _drawingSprite.NextChunk();
                }
            }
            else
            {
                _deviceSprite.Transform = _transformTile(x, y, 1);
                _deviceSprite.Draw(
                    _drawingSprite.Texture, _drawingSprite.GetTileRect(frameNum), _zeroVector3, _zeroVector3, _fullColor);
            }
        }
        /// <summary>
        /// Draws Present Tile onto the screen.
        /// </summary>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="screenX">
        /// Screen X-Coordinate to draw tile.
        /// </param>
        /// <param name="screenY">
        /// Screen Y-Coordinate to draw tile.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawSpriteTile(frameNum, scale, screenX, screenY, color)</nickname>
        public void DrawSpriteTile(int frameNum, float scale, int screenX, int screenY, Color color)
        {
            float drawScaleSign = scale;
            float drawScaleX = Math.Abs(scale);

            // Draws cleaner when Scaling Slightly above the required amount to prevent tearing.
            float uhdXScale = drawScaleSign * 1.0001f;
            float uhdYScale = drawScaleX * 1.0001f;

            if (_drawingSprite.IsChunked)
            {
                // Pre-Determination of which Tile to Use
                SI_Sprite.ChunkingIter iter = _drawingSprite.InitChunker(frameNum, scale, screenX, screenY);
                while (iter.IsChunking)
                {
                    // Create Actual Tile Draw Transformation Matrix
                    _deviceSprite.Transform = _transformTile(iter.px, iter.py, uhdXScale, uhdYScale);

                    _deviceSprite.Draw(_drawingSprite.TextureChunks[iter.ci], iter.rc, _zeroVector3, _zeroVector3, color);

                    // Go to next Portion of the Tile
                    iter = _drawingSprite.NextChunk();
                }
            }
            else
            {
                // Mirror Draw Adjustment
                float screenOffsetX = 0;
                if (drawScaleSign < 0)
                {
                    // When mirrored, the tile is shifted right by its full scaled width so it
                    // still covers screenX onward.
                    screenOffsetX = (float)(-drawScaleSign * _drawingSprite.TileWidth);
                }

                // Create Actual Tile Draw Transformation Matrix
                _deviceSprite.Transform = _transformTile(screenOffsetX + screenX, screenY, uhdXScale, uhdYScale);

                _deviceSprite.Draw(
                    _drawingSprite.Texture, _drawingSprite.GetTileRect(frameNum), _zeroVector3, _zeroVector3, color);
            }
        }
        /// <summary>
        /// Draws Present Sprite onto the screen.
        /// </summary>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="rotation">
        /// Angle of rotation.
        /// </param>
        /// <param name="px">
        /// Screen X-Coordinate to draw sprite image.
        /// </param>
        /// <param name="py">
        /// Screen Y-Coordinate to draw sprite image.
        /// </param>
        /// <nickname>DrawSprite(scale, rotation, px, py)</nickname>
        public void DrawSprite(float scale, float rotation, int px, int py)
        {
            DrawSprite(0, scale, rotation, px, py, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Present Sprite onto the screen.
        /// </summary>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="rotation">
        /// Angle of rotation.
        /// </param>
        /// <param name="px">
        /// Screen X-Coordinate to draw sprite image.
        /// </param>
        /// <param name="py">
        /// Screen Y-Coordinate to draw sprite image.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format..
        /// </param>
        /// <nickname>DrawSprite(scale, rotation, px, py, color)</nickname>
        public void DrawSprite(float scale, float rotation, int px, int py, Color color)
        {
            DrawSprite(0, scale, rotation, px, py, color);
        }        
        /// <summary>
        /// Draws Present Sprite onto the screen.
        /// </summary>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="rotation">
        /// Angle of rotation.
        /// </param>
        /// <param name="px">
        /// Screen X-Coordinate to draw sprite image.
        /// </param>
        /// <param name="py">
        /// Screen Y-Coordinate to draw sprite image.
        /// </param>
        /// <nickname>DrawSprite(frameNum, scale, rotation, px, py)</nickname>
        public void DrawSprite(int frameNum, float scale, float rotation, int px, int py)
        {
            DrawSprite(frameNum, scale, rotation, px, py, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Present Sprite onto the screen.
        /// </summary>
        /// <param name="frameNum">
        /// Frame number to draw from sprite array.  Set to 0 to reference first tile.
        /// </param>
        /// <param name="scale">
        /// Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="rotation">
        /// Angle of rotation.
        /// </param>
        /// <param name="px">
        /// Screen X-Coordinate to draw sprite image.
        /// </param>
        /// <param name="py">
        /// Screen Y-Coordinate to draw sprite image.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format.
        /// </param>
        /// <nickname>DrawSprite(frameNum, scale, rotation, px, py, color)</nickname>
        public void DrawSprite(int frameNum, float scale, float rotation, int px, int py, Color color)
        {
            if (rotation != 0)
            {
                float centerx = 0;
                float centery = 0;

                float drawScaleX = Math.Abs(scale);

                // Calculate Center of Tile for Rotation Transformation
                centerx = scale * _drawingSprite.TileSize.Width / 2f;
                centery = drawScaleX * _drawingSprite.TileSize.Height / 2f;

                DrawSprite(
                    _drawingSprite.GetTileRect(frameNum), scale, drawScaleX, centerx, centery, rotation, px, py, color);
            }
            else
            {
                DrawSprite(
                    _drawingSprite.GetTileRect(frameNum), scale, Math.Abs(scale), 0, 0, 0, px, py, color);
            }
        }
        /// <summary>
        /// Draws Present Sprite onto the screen.
        /// </summary>
        /// <param name="sx">
        /// X-axis scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="sy">
        /// Y-axis Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="rcx">
        /// X-axis Relative center point for rotation.  Can be on, left, or right of drawn sprite.
        /// Given in coordinates of drawn sprite zero-based from its upper-left corner.
        /// </param>
        /// <param name="rcy">
        /// Y-axis Relative center point for rotation.  Can be at, above, or below of drawn sprite.
        /// Given in coordinates of drawn sprite zero-based from its upper-left corner.
        /// </param>
        /// <param name="r">
        /// Angle of rotation to apply.
        /// </param>
        /// <param name="px">
        /// Screen X-Coordinate to draw sprite image.
        /// </param>
        /// <param name="py">
        /// Screen Y-Coordinate to draw sprite image.
        /// </param>
        /// <nickname>DrawSprite(sx, sy, rcx, rcy, r, px, py)</nickname>
        public void DrawSprite(float sx, float sy, float rcx, float rcy, float r, float px, float py)
        {
            DrawSprite(sx, sy, rcx, rcy, r, px, py, Color.FromArgb(_fullColor));
        }
        /// <summary>
        /// Draws Present Sprite onto the screen.
        /// </summary>
        /// <param name="sx">
        /// X-axis scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="sy">
        /// Y-axis Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="rcx">
        /// X-axis Relative center point for rotation.  Can be on, left, or right of drawn sprite.
        /// Given in coordinates of drawn sprite zero-based from its upper-left corner.
        /// </param>
        /// <param name="rcy">
        /// Y-axis Relative center point for rotation.  Can be at, above, or below of drawn sprite.
        /// Given in coordinates of drawn sprite zero-based from its upper-left corner.
        /// </param>
        /// <param name="r">
        /// Angle of rotation to apply.
        /// </param>
        /// <param name="px">
        /// Screen X-Coordinate to draw sprite image.
        /// </param>
        /// <param name="py">
        /// Screen Y-Coordinate to draw sprite image.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format.
        /// </param>
        /// <nickname>DrawSprite(sx, sy, rcx, rcy, r, px, py, color)</nickname>
        public void DrawSprite(float sx, float sy, float rcx, float rcy, float r, float px, float py, Color color)
        {
            DrawSprite(_drawingSprite.GetTileRect(0), sx, sy, rcx, rcy, r, px, py, color);
        }        
        /// <summary>
        /// Draws Present Sprite from section onto the screen.
        /// </summary>
        /// <param name="src">
        /// Source rectangle used to chop frame up into smaller sections.
        /// </param>
        /// <param name="sx">
        /// X-axis scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="sy">
        /// Y-axis Size scale to draw tile.  Can be negative for mirror effects.
        /// </param>
        /// <param name="rcx">
        /// X-axis Relative center point for rotation.  Can be on, left, or right of drawn sprite.
        /// Given in coordinates of drawn sprite zero-based from its upper-left corner.
        /// </param>
        /// <param name="rcy">
        /// Y-axis Relative center point for rotation.  Can be at, above, or below of drawn sprite.
        /// Given in coordinates of drawn sprite zero-based from its upper-left corner.
        /// </param>
        /// <param name="r">
        /// Angle of rotation to apply.
        /// </param>
        /// <param name="px">
        /// Screen X-Coordinate to draw sprite image.
        /// </param>
        /// <param name="py">
        /// Screen Y-Coordinate to draw sprite image.
        /// </param>
        /// <param name="color">
        /// Color (RGB and A for transparency) value switches color and Alpha value for RGB Format.
        /// </param>
        /// <nickname>DrawSprite(src, sx, sy, rcx, rcy, r, px, py, color)</nickname>
        public void DrawSprite(Rectangle src, float sx, float sy, float rcx, float rcy, float r, float px, float py, Color color)
        {
            if (_drawingSprite.IsChunked)
            {
                int screenOffsetX = 0;
                int screenOffsetY = 0;

                // The chunker takes integer screen positions, while the transform below keeps the
                // float px and py.
                SI_Sprite.ChunkingIter iter = _drawingSprite.InitChunker(src, sx, (int)px, (int)py);
                while (iter.IsChunking)
                {
                    // Create Actual Tile Draw Transformation Matrix
                    _deviceSprite.Transform = _transformTile(px + screenOffsetX * sx, py + screenOffsetY, sx, sy, rcx, rcy, r);

                    // Draw Tile
                    _deviceSprite.Draw(_drawingSprite.TextureChunks[iter.ci], iter.rc, _zeroVector3, _zeroVector3, color);

                    // Check to See if Sprite Size Needs to be Updated
                    screenOffsetX += iter.rc.Width;
                    // A row ends when the drawn width reaches the source width less one. The next
                    // chunk then starts one chunk height lower at the left edge.
                    if (screenOffsetX + 1 >= src.Width)
                    {
                        screenOffsetX = 0;
                        screenOffsetY += iter.rc.Height;
                    }

                    // Go to next Portion of the Tile
                    iter = _drawingSprite.NextChunk();
                }
            }
            else
            {
                // Create Actual Tile Draw Transformation Matrix
                _deviceSprite.Transform = _transformTile(px, py, sx, sy, rcx, rcy, r);

                _deviceSprite.Draw(_drawingSprite.Texture, src, _zeroVector3, _zeroVector3, color);
            }
        }

        /// <summary>
        /// Draws a Buffer to the screen.
        /// </summary>
        /// <param name="bufferName">
        /// Buffer name to draw to the screen.  Buffer must exist.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw bitmap buffer.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw bitmap buffer.
        /// </param>
        /// <nickname>DrawBuffer(bufferName, x, y)</nickname>
        public void DrawBuffer(string bufferName, int x, int y)
        {
            // A missing buffer name gives null and draws nothing.
            DrawBuffer((SI_Sprite)_spriteList[bufferName], x, y);
        }
        /// <summary>
        /// Draws a SI_Sprite Bitmap Buffer to the screen.
        /// </summary>
        /// <param name="sprite">
        /// SI_Sprite to draw
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw SI_Sprite bitmap.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw SI_Sprite bitmap.
        /// </param>
        /// <nickname>DrawBuffer(sprite, x, y)</nickname>
        public void DrawBuffer(SI_Sprite sprite, int x, int y)
        {
            if (sprite != null)
            {
                // The current drawing sprite is saved and restored, so a buffer can be drawn
                // between SpriteBegin and SpriteEnd of another sprite. This opens its own device
                // sprite, though, so it must not be called while one is already open.
                SI_Sprite drawingSprite = _drawingSprite;
                _drawingSprite = sprite;
                _initDeviceSprite();
                DrawSpriteTileFlat(0, x, y);
                _deviceSprite.End();
                _drawingSprite = drawingSprite;
            }
        }
        /// <summary>
        /// Draws contents of SI_Sprite to another sprite.
        /// </summary>
        /// <param name="spriteName">
        /// SI_Sprite name to source to draw.
        /// </param>
        /// <param name="x">
        /// Screen X-Coordinate to draw SI_Sprite bitmap.
        /// </param>
        /// <param name="y">
        /// Screen Y-Coordinate to draw SI_Sprite bitmap.
        /// </param>
        /// <nickname>DrawToOffScreenSurface</nickname>
        public void DrawToOffScreenSurface(string spriteName, int x, int y)
        {
            SI_Sprite sprite = (SI_Sprite)_spriteList[spriteName];
            if (sprite != null)
            {
                SI_Sprite drawingSprite = _drawingSprite;
                _drawingSprite = sprite;
                _initDeviceSprite();
                DrawSpriteTileFlat(0, x, y);
                _deviceSprite.End();
                _drawingSprite = drawingSprite;
            }
        }

        /// <summary>
        /// Completion of SpriteBegin().  Wrap around all Draw* commands un to the
        /// call to this function if the amount of Draw* calls are balanced out.  Otherwise
        /// each Draw* call should wrapped with a separate SpriteBegin() and SpriteEnd() calls.
        /// </summary>
        /// <nickname>SpriteEnd()</nickname>
        public void SpriteEnd()
        {
            _deviceSprite.End();
        }

        /// <summary>
        /// Apply scene to backbuffer and draw it to the form.
        /// </summary>
        /// <nickname>SceneEnd()</nickname>
        public void SceneEnd()
        {
            // The scaling runs before EndScene, so it draws inside the scene that SceneBegin
            // opened.
            _redrawGametoWindowSize();
            try
            {
                _device.EndScene();
                _device.Present();
            }
            catch
            {
                _checkDeviceLost(true);
            }
        }
        private void _redrawGametoWindowSize()
        {
            LandOfLegendsApp.LandOfLegends.Game.EnforceMinWindowSize();
            // The scene is always laid out at 800x600. It is scaled by the smaller of the two
            // ratios so the whole scene fits, then centered. For example, a 1280x1024 back buffer
            // gives hscale 1.6 and vscale about 1.707. The scale is 1.6, the scene becomes
            // 1280x960, and it sits at x 0, y 32 with 32-pixel black bands above and below.
            float hscale = (float)(_presentParameters.BackBufferWidth) / (float)(800);
            float vscale = (float)(_presentParameters.BackBufferHeight) / (float)(600);
            float scale;
            if (hscale < vscale)
            {
                scale = hscale;
            }
            else
            {
                scale = vscale;
            }
            int adaptwidth = (int)((float)800 * scale);
            int adaptheight = (int)((float)600 * scale);
            int adaptx = (_presentParameters.BackBufferWidth - adaptwidth) / 2;
            int adapty = (_presentParameters.BackBufferHeight - adaptheight) / 2;
            try
            {
                Surface backsurface = _device.GetBackBuffer(0, 0, BackBufferType.Mono);
                Surface tempsurface = _device.CreateRenderTarget(_presentParameters.BackBufferWidth, _presentParameters.BackBufferHeight,
                    backsurface.Description.Format, MultiSampleType.None, 0, true);
                // The 800x600 scene is copied aside first because the back buffer is cleared to
                // black next. Stretching straight onto itself would overlap the source and
                // destination areas.
                _device.StretchRectangle(backsurface, new Rectangle(0, 0, 800, 600), tempsurface, new Rectangle(0, 0, 800, 600), TextureFilter.Linear);
                // This clears the whole back buffer so the letterbox bands show black instead of
                // leftover frame data.
                Global.DrawingWrapper.DrawBox(0, 0, _presentParameters.BackBufferWidth, _presentParameters.BackBufferHeight, Color.FromArgb(0, 0, 0));
                _device.StretchRectangle(tempsurface, new Rectangle(0, 0, 800, 600), backsurface, new Rectangle(adaptx, adapty, adaptwidth, adaptheight), TextureFilter.Linear);
                
                tempsurface.Dispose();
                backsurface.Dispose();
            }
            catch
            {
            }
        }

        private bool _checkDeviceLost()
        {
            return _checkDeviceLost(false);
        }
        private bool _checkDeviceLost(bool doTestDevice)
        {
            if (doTestDevice)
            {
                int tmpResult;
                // tmpResult is filled by this first call and read below even when the call returns
                // false. The later checks therefore always see the latest cooperative-level
                // result.
                if (_device.CheckCooperativeLevel(out tmpResult))
                {
                    // Simple Test Here to see if Device is Lost
                    bool doResetDeviceLost = false;
                    try
                    {
                        _device.TestCooperativeLevel();
                    }
                    catch (DeviceLostException)
                    {
                        doResetDeviceLost = true;
                    }
                    catch (DeviceNotResetException)
                    {
                        doResetDeviceLost = true;
                    }
                    if (doResetDeviceLost)
                    {
                        // Upon Testing, device is lost.
                        try
                        {
                            // This refreshes tmpResult after TestCooperativeLevel threw, so the
                            // checks below see the state the device reported at that moment.
                            _device.CheckCooperativeLevel(out tmpResult);
                            _isDeviceLost = true;
                        }
                        catch
                        {
                            // Do Nothing
                        }
                    }
                }
                // Only these two results of the cooperative-level check are acted on. The first
                // makes the thread sleep half a second and try again on the next frame. The second
                // resets the device further down. Any other value falls through.
                if (tmpResult == unchecked((int)0x88760868))
                {
                    System.Threading.Thread.Sleep(500);
                }
                else if (tmpResult == unchecked((int)0x88760869))
                {
                    // Don't do major DX initializations here, because of making
                    // XP dysfunctional in these situations
                    try
                    {
                        // If the reset throws, _isDeviceLost stays true, so SceneBegin keeps
                        // returning false and the reset is tried again on the next frame.
                        _resetDevice();
                        _isDeviceLost = false;
                        _deviceFormIsActive = true;
                    }
                    catch
                    {
                        // Do Absolutely Nothing
                    }
                }
                // This runs when the device is fine but the form is inactive. It throttles the
                // render loop by 100 ms per SceneBegin so a background window does not spin the
                // CPU.
                if (!_isDeviceLost && _deviceForm != null && !_deviceFormIsActive)
                {
                    // Let OS do other things even when not Lost
                    System.Threading.Thread.Sleep(100);
                }
            }
            return _isDeviceLost;
        }

        /// <summary>
        /// Called when program application is selected to the top.
        /// </summary>
        public void OnActivate(object sender, EventArgs e)
        {
            _deviceFormIsActive = true;
        }
        /// <summary>
        /// Called when program application is no longer in focus.
        /// </summary>
        public void OnDeactivate(object sender, EventArgs e)
        {
            _deviceFormIsActive = false;
        }
        /// <summary>
        /// Restores form back to window from fullscreen mode.
        /// </summary>
        public void RestoreForm()
        {
            if (_deviceForm != null)
            {
                _deviceForm.FormBorderStyle = _origFormBorderStyle;
                _deviceForm.SetDesktopLocation(_origFormBounds.X, _origFormBounds.Y);
                _deviceForm.TopMost = false;
            }
        }
        /// <summary>
        /// Called when device is lost.  This event only works when Direct3D is initialized.
        /// </summary>
        public void OnDeviceLost(object sender, EventArgs e)
        {
            _isDeviceLost = true;
        }
        /// <summary>
        /// Called when device is reset.  This event only works when Direct3D is initialized.
        /// </summary>
        public void OnDeviceReset(object sender, EventArgs e)
        {
            // Only a windowed reset restores the form's border style and position saved at
            // creation.
            if (_device.PresentationParameters.Windowed)
            {
                RestoreForm();
            }

            _isDeviceLost = false;
        }
        /// <summary>
        /// In windowed mode with room to spare, the device is reset to fullscreen and then back to
        /// windowed. Without room, it stays fullscreen. A fullscreen device is always reset to
        /// fullscreen.
        /// </summary>
        private void _resetDevice()
        {
            // The choice of reset path follows the device's current Windowed flag, not
            // _isWindowedByChoice.
            if (_device.PresentationParameters.Windowed)
            {
                if (_checkMaxScreenSize())
                {
                    _device.Reset(_presentParamsFullscreen);
                    _device.Reset(_presentParamsWindowed);
                }
                else
                {
                    _device.Reset(_presentParamsFullscreen);
                }
            }
            else
            {
                _device.Reset(_presentParamsFullscreen);
            }
        }

        /// <summary>
        /// Gets the size of the current sprite tile used for drawing.
        /// </summary>
        /// <returns>Size of current sprite tile used for drawing.</returns>
        public Size GetSpriteSize()
        {
            if (_drawingSprite == null)
            {
                return Size.Empty;
            }
            else
            {
                return _drawingSprite.TileSize;
            }
        }
        /// <summary>
        /// Gets the size of the specified sprite tile.
        /// </summary>
        /// <returns>Size of the specified sprite tile by name.</returns>
        public Size GetSpriteSize(string spriteName)
        {
            SI_Sprite sprite = (SI_Sprite)_spriteList[spriteName];
            if (sprite == null)
            {
                return Size.Empty;
            }
            else
            {
                return sprite.TileSize;
            }
        }
        /// <summary>
        /// Checks if Sprite Exists in the list.
        /// </summary>
        /// <param name="keyName">Key Name of the Sprite to Check on.</param>
        /// <returns>True if Sprite exists, false otherwise.</returns>
        /// <seealso cref="SpriteExists(string, bool)"></seealso>
        /// <seealso cref="SpriteDispose(string)"></seealso>
        public bool SpriteExists(string keyName)
        {
            return SpriteExists(keyName, false);
        }
        /// <summary>
        /// Checks if Sprite Exists in the list.
        /// <seealso cref="SpriteExists(string)"></seealso>
        /// <seealso cref="SpriteDispose(string)"></seealso>
        /// </summary>
        /// <param name="keyName">Key Name of the Sprite to Check on.</param>
        /// <param name="hasValue">Do you also want to check if Sprite has a valid object value.</param>
        /// <returns>True if Sprite exists, false otherwise.</returns>
        public bool SpriteExists(string keyName, bool hasValue)
        {
            if (_spriteList.ContainsKey(keyName))
            {
                if (hasValue)
                {
                    if (_spriteList[keyName] != null)
                    {
                        return true;
                    }
                }
                else
                {
                    return true; // No Need To Check For Any Value
                }
            }
            return false;
        }
        /// <summary>
        /// Dispose Sprite by its name in the Sprite List.  Reduces Overhead, and
        /// frees memory used to initialize it.
        /// </summary>
        /// <param name="keyName">
        /// Key Name of desired Sprite to remove.
        /// </param>
        /// <returns>Returns true if item was removed successfully from the list.  False otherwise.</returns>
        public bool SpriteDispose(string keyName)
        {
            if (SpriteExists(keyName))
            {
                SI_Sprite sprite = (SI_Sprite)(_spriteList[keyName]);
                sprite.Dispose();
                _spriteList.Remove(keyName);
                return true;
            }
            return false;
        }
        private void _setSprite(string name, SI_Sprite sprite)
        {
            // An existing key is overwritten without disposing the old sprite. Callers that
            // replace a texture dispose it first through SpriteDispose.
            if (_spriteList[name] == null)
            {
                _spriteList.Add(name, sprite);
            }
            else
            {
                _spriteList[name] = sprite;
            }
        }

        private Surface _bufferCopy(Rectangle copyArea)
        {
            return _bufferCopy(copyArea, Transparent);
        }
        private Surface _bufferCopy(Rectangle copyArea, int transColor)
        {
            // Create Temporary Surface
            int width = copyArea.Width;
            int height = copyArea.Height;
            // The buffer's size is the copy area. The full-size surface below is needed because
            // GetRenderTargetData only copies a whole render target into a system-memory surface
            // of matching size and format.
            Surface bufferTexture = _device.CreateOffscreenPlainSurface(width, height, Format.A8B8G8R8, Pool.SystemMemory);

            // Create Full Scene Surface (Required by Direct3D due to surface restrictions)
            SurfaceDescription desc = _backBuffer.Description;
            Surface tempSurface = _device.CreateOffscreenPlainSurface(desc.Width, desc.Height, desc.Format, Pool.SystemMemory);
            _device.GetRenderTargetData(_backBuffer, tempSurface);

            // Pixels matching transColor become transparent as they are copied out of the given
            // area.
            SurfaceLoader.FromSurface(
                bufferTexture, SI_Sprite.GetRectangle(width, height), tempSurface, copyArea, Filter.None, transColor);

            tempSurface.Dispose();
            return bufferTexture;
        }
        /// <summary>
        /// Copies backbuffer onto a Surface for use in drawing bitmaps.
        /// </summary>
        public void BufferCopy(string bufferName, int x, int y, int w, int h)
        {
            BufferCopy(bufferName, SI_Sprite.GetRectangle(x, y, w, h));
        }
        /// <summary>
        /// Copies backbuffer Surface for use in drawing bitmaps.
        /// </summary>
        public void BufferCopy(string bufferName, Rectangle copyArea)
        {
            BufferCopy(bufferName, copyArea, Transparent);
        }
        /// <summary>
        /// Copies backbuffer Surface to contain transparency area for use when drawing bitmaps.
        /// </summary>
        /// <param name="bufferName">
        /// Name of the buffer to clear.
        /// </param>
        /// <param name="copyArea">
        /// Rectangle of space used to copy buffer.
        /// </param>
        /// <param name="transColor">
        /// Color used to determine what is the be clear on screen.
        /// </param>
        public void BufferCopy(string bufferName, Rectangle copyArea, int transColor)
        {
            // An empty name skips the copy entirely.
            if (bufferName != "")
            {
                Surface bufferTexture = _bufferCopy(copyArea, transColor);

                // Create Sprite from Texture and Dispose
                SI_Sprite sprite = new SI_Sprite(_device, bufferTexture);
                SpriteDispose(bufferName);
                _setSprite(bufferName, sprite);
                bufferTexture.Dispose();
            }
        }
        /// <summary>
        /// End of Surface-related draw commands.
        /// </summary>
        public void BufferEnd()
        {
            // An empty _clipArea means BufferBegin started a full-screen buffer. Otherwise
            // BufferBeginFast set an area, and the fast path ends it.
            if (_clipArea.IsEmpty)
            {
                BufferEnd(SI_Sprite.GetRectangle(_backBuffer.Description.Width, _backBuffer.Description.Height));
            }
            else
            {
                BufferEndFast();
            }
        }
        /// <summary>
        /// Completes tasks started with a previously called BufferBeginFast*().
        /// Does not require the drawn item to be repositioned to its old position in memory.
        /// Simply call this function after you're done with calls to BufferBeginFast*().
        /// </summary>
        /// <nickname>BufferEndFast()</nickname>
        public void BufferEndFast()
        {
            BufferEndFast(false);
        }
        /// <summary>
        /// Completes tasks started with a previously called BufferBeginFast*().
        /// Does not require the drawn item to be repositioned to its old position in memory.
        /// Simply call this function after you're done with calls to BufferBeginFast*().
        /// </summary>
        /// <param name="doRedraw">
        /// Should buffer surface be redrawn onto the screen.
        /// </param>
        /// <nickname>BufferEndFast(doRedraw)</nickname>
        public void BufferEndFast(bool doRedraw)
        {
            if (_clipArea.IsEmpty)
            {
                ; // Do nothing.  This will catch otherwise existing functionality where drawArea was Empty.
            }
            else
            {
                // The area is copied with Transparent2 as the key, matching the fill used in
                // BufferBeginFast, so untouched pixels come out transparent.
                BufferCopy(_clipName, _clipArea, Transparent2); // Use bufferCopy, since somewhat Slowdown should be Minimal
                // Redrawing puts back what was under the area before it was filled. Without it,
                // the transparent fill stays on screen until the next clear.
                if (doRedraw && _clipBoard != null)
                {
                    SI_Sprite sprite = new SI_Sprite(_device, _clipBoard);
                    DrawBuffer(sprite, _clipArea.X, _clipArea.Y);
                    sprite.Dispose();
                }

                // Resetting the area makes the next BufferEnd take the full-screen path unless
                // another fast buffer is started.
                _clipArea = Rectangle.Empty;
            }
        }
        /// <summary>
        /// End of Surface-related draw commands.
        /// </summary>
        /// <param name="copyArea">
        /// Area of the back buffer to grab for a surface.
        /// </param>
        public void BufferEnd(Rectangle copyArea)
        {
            // The buffer is grabbed before the screen is restored. Reversing these steps would
            // capture the restored background instead of the drawing.
            if (_clipName != "")
            {
                Surface bufferTexture = _bufferCopy(copyArea, Transparent2);

                // Create Sprite from Texture and Dispose
                SpriteDispose(_clipName);
                _setSprite(_clipName, new SI_Sprite(_device, bufferTexture));
                bufferTexture.Dispose();

                // Restore Background
                _clearScene(_clipColor);
                SI_Sprite sprite = new SI_Sprite(_device, _clipBoard);
                DrawBuffer(sprite, 0, 0);
                sprite.Dispose();
            }
            // The name is cleared even when no buffer was open, so a second BufferEnd does
            // nothing.
            _clipName = "";
        }
        /// <summary>
        /// Initializes the necessary objects to get Direct3D to determine video state automatically.
        /// </summary>
        public void InitDeviceObjects()
        {
            // Event handlers are added each time this runs, so calling it again on the same device
            // subscribes the handlers twice.
            _deviceSprite = new Sprite(_device);
            _deviceSpriteFont = new Sprite(_device);

            FontHandler.InitializeFontHandler(_device);

            _device.DeviceLost += new EventHandler(OnDeviceLost);
            _device.DeviceReset += new EventHandler(OnDeviceReset);
            if (_deviceForm != null)
            {
                _deviceForm.Activated += new EventHandler(OnActivate);
                _deviceForm.Deactivate += new EventHandler(OnDeactivate);
                // The form counts as active from the start, so no sleep is added before the first
                // Activated event.
                _deviceFormIsActive = true;
            }
        }
        /// <summary>
        /// Empties the sprite list for this particluar video device.
        /// </summary>
        public void ClearSprites()
        {
            // Sprites are dropped without being disposed here, unlike SpriteDispose.
            if (_spriteList != null)
            {
                _spriteList.Clear();
            }
            // Synchronized: the load screens' worker threads add sprites while the UI thread draws.
            _spriteList = SortedList.Synchronized(new SortedList());
        }
        /// <summary>
        /// Clears lights out for this particular video Device.
        /// </summary>
        public void ClearLights()
        {
            _device.Lights.Reset();
        }

        /// <summary>
        /// Toggles through each available of the form.
        /// </summary>
        /// <returns>
        /// False is form is Windowed, otherwise True.
        /// </returns>
        /// <nickname>SetFullScreen()</nickname>
        public bool SetFullScreen()
        {
            // Passing the current Windowed flag flips the mode: a windowed device is asked for
            // fullscreen, and a fullscreen device for windowed.
            return SetFullScreen(_device.PresentationParameters.Windowed);
        }
        /// <summary>
        /// Sets the Device Fullscreen state.
        /// </summary>
        /// <param name="isFullScreen">
        /// True if it's wanted that the device is fullscreen, false if its windowed.
        /// </param>
        /// <returns>
        /// False is form is Windowed, otherwise True.
        /// </returns>
        /// <nickname>SetFullScreen(isFullScreen)</nickname>
        public bool SetFullScreen(bool isFullScreen)
        {
            // When windowed is requested but the display is no larger than the window, the device
            // goes back to fullscreen and the method reports true. The caller should use the
            // return value, not its argument.
            if (isFullScreen)
            {
                _device.Reset(_presentParamsFullscreen);
                _isWindowedByChoice = false;
            }
            else
            {
                _device.Reset(_presentParamsWindowed);
                _isWindowedByChoice = true;
                if (!_checkMaxScreenSize())
                {
                    // Redo Fullscreen if Maximize by Windows (or it does it for us)
                    _device.Reset(_presentParamsFullscreen);
                    isFullScreen = true;
                }
            }
            // The form is marked active after a mode switch so _checkDeviceLost does not start
            // throttling right away.
            _deviceFormIsActive = true;
            return isFullScreen;
        }

        /// <summary> 
        /// Direct3D Device for this particular Video Device.
        /// </summary>
        public Device Device
        {
            get { return _device; }
            set { _device = value; }
        }
        /// <summary>
        /// Default Transparency to be used for rest of SI_3DWrapper Video Device Class.
        /// Set this to your own liking.  See Default for value used.
        /// </summary>
        /// <remarks>Defaults to Color.Empty.</remarks>
        public static int DefaultTransparent { get { return _transparent; } set { _transparent = value; SI_Sprite.Transparent = _transparent; } }
        /// <summary>
        /// Transparent color to use 16 Bit RGB color format.
        /// </summary>
        public int Transparent { get { return DefaultTransparent; } set { DefaultTransparent = value; } }
        /// <summary>
        /// Transparent color to use 32 Bit ARGB color format.
        /// </summary>
        public int Transparent2 { get { return _transparent2; } set { _transparent2 = value; } }

        /// <summary>
        /// Disposes of all lists created for this particular video device.
        /// </summary>
        public void Dispose()
        {
            // The device is disposed before the sprites and surfaces made from it.
            if (_device != null) _device.Dispose();
            if (_deviceFont != null) _deviceFont.Dispose();
            if (_deviceSprite != null) _deviceSprite.Dispose();
            if (_deviceSpriteFont != null) _deviceSpriteFont.Dispose();
            if (_backBuffer != null) _backBuffer.Dispose();
            if (_clipBoard != null) _clipBoard.Dispose();

            if (_blankTexture != null) _blankTexture.Dispose();
            if (_drawingSprite != null) _drawingSprite.Dispose();

            foreach (SI_Sprite sprite in _spriteList.Values)
            {
                sprite.Dispose();
            }
            foreach (Bitmap bitmap in _bitmapList.Values)
            {
                bitmap.Dispose();
            }
        }

        #region "Line Drawing Commands"
        /// <summary>
        /// Alternate Bresenham's Line Drawing Algorithm utilizing Box Drawing Commands for Faster Line Drawing Performance
        /// </summary>
        /// <param name="x1">Starting Point of Line in X-Coordinate</param>
        /// <param name="y1">Starting Point of Line in Y-Coordinate</param>
        /// <param name="x2">Ending Point of Line in X-Coordinate</param>
        /// <param name="y2">Ending Point of Line in Y-Coordinate</param>
        /// <param name="color">Color Drawn on Screen</param>
        /// <nickname>DrawLine (x1, y1, x2, y2, color)</nickname>
        public void DrawLine(int x1, int y1, int x2, int y2, Color color)
        {
            #region "------------------------- Variable Setup -------------------------"

            int dx, dy, x, y, xinc;
            int errorMod, error;
            int pixX;

            #endregion

            #region "----------------------- Line Normalization -----------------------"

            // The endpoints are swapped so the line always runs left to right. After this, xinc is
            // the Y step: -1 when the line rises, 1 otherwise.
            if (x1 > x2)
            {
                // Line Point 1 > Point 2 - Swap
                int tmpx = x2;
                int tmpy = y2;
                x2 = x1;
                y2 = y1;
                x1 = tmpx;
                y1 = tmpy;
            }
            #endregion

            #region "----------------- Slope-Change Determination -----------------------"

            dx = x2 - x1;
            dy = (int)Math.Abs(y2 - y1);
            x = x1;
            y = y1;
            xinc = (y1 > y2) ? -1 : 1;
            #endregion

            #region "---------------------- Drawing Line -----------------------------"
            // Shallow lines are drawn as horizontal runs, one box per run of equal Y. Steep lines
            // are drawn as vertical runs, one box per column.
            if (dx >= dy)
            {
                #region "--------------------- X-Slope Line ------------------------"

                // This is the integer Bresenham error term scaled by 2. bounce > 0 means the next
                // pixel moves one step in Y. For example, (0,0) to (4,2) gives errorMod 4, error
                // -4 and a start bounce of 0, which produces the runs x 0 to 1 at y 0, x 2 to 3 at
                // y 1, then x 4 at y 2.
                errorMod = (dy << 1);
                error = errorMod - (dx << 1);
                int bounce = errorMod - dx;
                int boxX = x;

                while (dx-- > 0)
                {
                    x++;
                    if (bounce > 0)
                    {
                        DrawBox(boxX, y, x - boxX, 1, color);
                        y += xinc;
                        bounce += error;
                        boxX = x;
                    }
                    else
                    {
                        bounce += errorMod;
                    }
                }

                // Catch Any Remaining Points
                DrawBox(boxX, y, x2 - boxX + 1, 1, color);
                #endregion
            }
            else
            {
                #region "Anomaly Y-Slope Line Drawing (X Incremental)"

                errorMod = (dx << 1);
                error = errorMod - (dy << 1);
                int bounce = errorMod - dy;

                // This is also the Current Left Point for the Next Box
                // Our New Box Always Starts Here
                pixX = y;

                // Lines going upward draw each column from the current y down to pixX. Downward
                // lines take the other branch and draw from pixX down to y.
                if (y2 <= y1)
                {
                    while (dy-- > 0)
                    {
                        // Calls until Y Changes
                        if (bounce > 0)
                        {
                            // The box height is pixX - y + 1 because y is above pixX when going
                            // up, so the run's top pixel is included.
                            DrawBox(x++, y, 1, pixX - y + 1, color);
                            y += xinc; // Only Increment Y-axis, when Y Update Occurs
                            bounce += error;
                            pixX = y; // This is correct
                        }
                        else
                        {
                            y += xinc; // Continue to Increment Position
                            bounce += errorMod;
                        }
                    }

                    // Catch Any Remaining Points
                    DrawBox(x2, y2, 1, pixX - y2 + 1, color);
                }
                #endregion

                #region "Anomaly Y-Slope Line Drawing (X Decremental)"
                // Different in that X-axis must be Decremented instead of Y-axis
                // Also, Direction of Draw is Top instead of Bottom
                else
                {
                    while (dy-- > 0)
                    {
                        // In the downward branch y steps before the test, so the box spans from
                        // pixX to just above the new y.
                        y += xinc; // Continue to Increment Position

                        // Calls until Y Changes
                        if (bounce > 0)
                        {
                            DrawBox(x++, pixX, 1, y - pixX, color); // Direction of Drawing Change
                            bounce += error;
                            pixX = y;
                        }
                        else
                        {
                            bounce += errorMod;
                        }
                    }

                    // Catch Any Remaining Points
                    // Direction of Drawing Change [Y2-Y+1] Notice Extra +1 to handle border
                    DrawBox(x2, pixX, 1, y2 - pixX + 1, color);
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Bresenham's Line Drawing Algorithm utilizing Box Drawing Commands for Faster Line Drawing Performance 
        /// for Bolded Lines
        /// </summary>
        /// <param name="x1">Starting Point of Line in X-Coordinate</param>
        /// <param name="y1">Starting Point of Line in Y-Coordinate</param>
        /// <param name="x2">Ending Point of Line in X-Coordinate</param>
        /// <param name="y2">Ending Point of Line in Y-Coordinate</param>
        /// <param name="color">Color Drawn on Screen</param>
        /// <param name="stroke">Thickness/Width of the Line Stroke in Pixels</param>
        /// <nickname>DrawLine (x1, y1, x2, y2, color, stroke)</nickname>
        public void DrawLine(int x1, int y1, int x2, int y2, Color color, int stroke)
        {
            #region "------------------------- Variable Setup -------------------------"

            int dx, dy, x, y, xinc;
            int errorMod, error;

            int strokeLine = stroke; // Line Stroke Size
            // The stroke is centered on the line. For example, stroke 3 gives ceil(1.5) = 2 and a
            // start of -1, so rows -1, 0 and 1. Stroke 1 gives 0 and stays on the line.
            int strokeStart = (0) - ((int)(Math.Ceiling((double)(stroke / 2.0F))) - 1); // Starting Draw Point for Line

            #endregion

            #region "----------------------- Line Normalization -----------------------"

            if (x1 > x2)
            {
                // Line Point 1 > Point 2 - Swap
                int tmpx = x2;
                int tmpy = y2;
                x2 = x1;
                y2 = y1;
                x1 = tmpx;
                y1 = tmpy;
            }
            #endregion

            #region "----------------- Slope-Change Determination -----------------------"

            dx = x2 - x1;
            dy = (int)Math.Abs(y2 - y1);
            x = x1;
            y = y1;
            xinc = (y1 > y2) ? -1 : 1;
            #endregion

            #region "-------------------- Drawing Bolded Line -------------------------"
            if (dx >= dy)
            {
                #region "--------------------- X-Slope Line ------------------------"

                int strokeBolder = strokeLine;

                // Calculate Stroke Thickness using Pythagorean Theorem
                if (strokeLine - 3 > 0)
                {
                    // Calculate strokeBolder
                    double pvalue1 = (strokeLine * dx * Math.Sqrt((double)(1 + (dy * dy) / (float)(dx * dx))) - dx - (strokeLine >> 1) * dy) / dx;
                    strokeBolder = (int)(((strokeLine - 4) == 0) ? Math.Ceiling(pvalue1) : Math.Round(pvalue1)) + 1;
                }

                // Each run is lengthened by half the stroke, rounded up, so consecutive thick runs
                // overlap at their joints instead of leaving notches.
                int strokeAdd = (int)Math.Ceiling((float)(strokeLine / 2.0F));
                errorMod = (dy << 1);
                error = errorMod - (dx << 1);
                int bounce = errorMod - dx;
                int boxX = x;

                while (dx-- > 0)
                {
                    x++;

                    // Additional Point Set forced here
                    if (bounce > 0)
                    {
                        // Draw as a Concentric Box
                        DrawBox((boxX + strokeStart), (y + strokeStart), (x - boxX + strokeAdd), strokeBolder, color);
                        y += xinc;
                        bounce += error;
                        boxX = x;
                    }
                    else
                    {
                        bounce += errorMod;
                    }
                }

                // Draw as a Concentric Box
                // Catch Any Remaining Points
                DrawBox((boxX + strokeStart), (y + strokeStart), (x2 - boxX + strokeAdd + 1), strokeBolder, color);
                #endregion
            }
            else
            {
                #region "Anomaly Y-Slope Line Drawing (X Incremental)"

                int strokeBolder = strokeLine;

                // Calculate Stroke Thickness using Pythagorean Theorem
                if (strokeLine - 3 > 0)
                {
                    // Calculate strokeBolder
                    double pvalue2 = (int)(strokeLine * dy * Math.Sqrt((double)(1 + (dx * dx) / (float)(dy * dy))) - (strokeLine >> 1) * dx - dy) / dy;
                    strokeBolder = (int)(((strokeLine - 4) == 0) ? Math.Ceiling(pvalue2) : Math.Round(pvalue2)) + 1;
                }
                // stroke / 2 here is integer division, so odd strokes round down. For example,
                // stroke 5 gives 2, unlike the shallow branch's 3.
                int strokeAdd = (int)(Math.Round((double)(strokeLine / 2)));
                errorMod = (dx << 1);
                error = errorMod - (dy << 1);
                int bounce = errorMod - dy;

                // This is also the Current Left Y Point for the Next Box
                // Our New Box Start Location is here
                int pixY = y;

                if (y2 <= y1)
                {
                    // Upward steep lines get one more pixel per run to cover the inclusive end
                    // row, like the +1 in the thin line.
                    strokeAdd++;
                    while (dy-- > 0)
                    {
                        if (bounce > 0)
                        {
                            // Draw as a Concentric Box
                            DrawBox((x + strokeStart), (y + strokeStart), strokeBolder, (pixY - y + strokeAdd), color);
                            x++;
                            y += xinc;
                            bounce += error;
                            pixY = y;
                        }
                        else
                        {
                            y += xinc;
                            bounce += errorMod;
                        }
                    }
                    // Draw as a Concentric Box
                    // Catch Any Remaining Points
                    DrawBox((x2 + strokeStart), (y2 + strokeStart), strokeBolder, (pixY - y2 + strokeAdd), color);
                }
                #endregion

                #region "Anomaly Y-Slope Line Drawing (X Decremental)"
                // Different in that X-axis must be Decremented instead of Y-axis
                // Also, Direction of Draw is Top instead of Bottom
                else
                {
                    while (dy-- > 0)
                    {
                        y += xinc; // Continue to Increment Position

                        if (bounce > 0)
                        {
                            // Direction of Drawing Change
                            // Draw as a Concentric Box
                            DrawBox((x + strokeStart), (pixY + strokeStart), strokeBolder, (y - pixY + strokeAdd), color);
                            x++;
                            bounce += error;
                            pixY = y;
                        }
                        else
                        {
                            bounce += errorMod;
                        }
                    }

                    // Draw as a Concentric Box
                    // Catch Any Remaining Points
                    // Direction of Drawing Change [Y2-Y+1] Notice Extra +1 to handle border
                    DrawBox((x2 + strokeStart), (pixY + strokeStart), strokeBolder, (y2 - pixY + strokeAdd + 1), color);
                }
                #endregion
            }
            #endregion
        }
        #endregion		
    }
}
