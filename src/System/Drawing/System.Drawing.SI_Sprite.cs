using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace System.Drawing
{
    public class SI_Sprite
    {
        private const int _chunkSize = 256;
        private Microsoft.DirectX.Direct3D.Format _colorFormat = Microsoft.DirectX.Direct3D.Format.A1R5G5B5;
        private Size _usedSize;
        private Size _tileSize;
        private int _tilesAcross;
        private int _tilesTotal;
        private int _chunksAcross;
        private int _chunkCount = 0;
        private Microsoft.DirectX.Direct3D.Texture[] _textureChunks = null;
        private Microsoft.DirectX.Direct3D.Texture _spriteTexture = null;
        private int _transparent;
        private bool _isForCreation = false;

        /// <summary>
        /// This is a temporary struct for holding information on a chunked image
        /// for use in a loop.
        /// </summary>
        private struct ChunkingInit
        {
            public int x;
            public int y;
            public int fx;
            public int fy;
            public float sx;
            public float sy;
            public int ox;
            public int oy;
            public int cw;
            public int ch;
            public int sw;
            public int sh;
            public int mx;
            public int my;
        }
        
        /// <summary>
        /// This is a tempoarary struct for holding information on a chunk image
        /// for use in the loop.
        /// </summary>
        public struct ChunkingIter
        {
            public int ci;
            public Rectangle rc;
            public Rectangle rs;
            public int px;
            public int py;
            public int x1;
            public int y1;
            public int cx;
            public int cy;
            public bool IsChunking;
        }

        private ChunkingInit _chunking0;
        private ChunkingIter _chunkingI;

        private static int _transColor;

        static SI_Sprite()
        {
            // A default Color is zero in all components, so its ARGB value is the starting colour
            // key.
            System.Drawing.Color temp = new Color();
            _transColor = temp.ToArgb();
        }

        /// <summary>
        /// Creates a sprite with a surface.
        /// </summary>
        /// <param name="device">3d device to create the sprite in.</param>
        /// <param name="srcSurface">The source surface to base the sprite off of.</param>
        public SI_Sprite(Device device, Surface srcSurface)
        {
            _createSprite(device, srcSurface, Size.Empty, _transColor, false);
        }
        /// <summary>
        /// Creates a sprite with a bitmap.
        /// </summary>
        /// <param name="device">3d device to create the sprite in.</param>
        /// <param name="bitmap">The bitmap to create the sprite with.</param>
        public SI_Sprite(Device device, Bitmap bitmap)
        {
            _createSprite(device, bitmap, Size.Empty, SI_3DWrapper.FindTransparencyInt(bitmap.Palette), false);
        }
        /// <summary>
        /// Creates a sprite with a bitmap and a tile size.
        /// </summary>
        /// <param name="device">3d device to create the sprite in.</param>
        /// <param name="bitmap">The bitmap to create the sprite with.</param>
        /// <param name="tileSize">The tile size to use with the sprite.</param>
        public SI_Sprite(Device device, Bitmap bitmap, Size tileSize)
        {
            _createSprite(device, bitmap, tileSize, SI_3DWrapper.FindTransparencyInt(bitmap.Palette), false);
        }
        /// <summary>
        /// Creates a sprite with a bitmap, a tile size, and a transparency color.
        /// </summary>
        /// <param name="device">3d device to create the sprite in.</param>
        /// <param name="bitmap">The bitmap to create the sprite with.</param>
        /// <param name="tileSize">The tile size to use with the sprite.</param>
        /// <param name="transColor">The transparent color to use with the sprite.</param>
        public SI_Sprite(Device device, Bitmap bitmap, Size tileSize, int transColor)
        {
            _createSprite(device, bitmap, tileSize, transColor, false);
        }

        /// <summary>
        /// Creates a sprite with a surface and using 32bit color processing.
        /// </summary>
        /// <param name="device">3d device to create the sprite in.</param>
        /// <param name="srcSurface">The source surface to base the sprite off of.</param>
        /// <param name="is32BitColor">If true, uses 32bit color processing.</param>
        public SI_Sprite(Device device, Surface srcSurface, Boolean is32BitColor)
        {
            _createSprite(device, srcSurface, Size.Empty, _transColor, is32BitColor);
        }

        /// <summary>
        /// Creates a sprite with a bitmap and using 32bit color processing.
        /// </summary>
        /// <param name="device">3d device to create the sprite in.</param>
        /// <param name="bitmap">The bitmap to create the sprite with.</param>
        /// <param name="is32BitColor">If true, uses 32bit color processing.</param>
        public SI_Sprite(Device device, Bitmap bitmap, Boolean is32BitColor)
        {
            _createSprite(device, bitmap, Size.Empty, SI_3DWrapper.FindTransparencyInt(bitmap.Palette), is32BitColor);
        }

        /// <summary>
        /// Creates a sprite with a bitmap, a tile size, and using 32bit color processing.
        /// </summary>
        /// <param name="device">3d device to create the sprite in.</param>
        /// <param name="bitmap">The bitmap to create the sprite with.</param>
        /// <param name="tileSize">The tile size to use with the sprite.</param>
        /// <param name="is32BitColor">If true, uses 32bit color processing.</param>
        public SI_Sprite(Device device, Bitmap bitmap, Size tileSize, Boolean is32BitColor)
        {
            _createSprite(device, bitmap, tileSize, SI_3DWrapper.FindTransparencyInt(bitmap.Palette), is32BitColor);
        }
        
        /// <summary>
        /// Creates a sprite with a bitmap, a tile size, and a transparency color and using 32bit color processing.
        /// </summary>
        /// <param name="device">3d device to create the sprite in.</param>
        /// <param name="bitmap">The bitmap to create the sprite with.</param>
        /// <param name="tileSize">The tile size to use with the sprite.</param>
        /// <param name="transColor">The transparent color to use with the sprite.</param>
        /// <param name="is32BitColor">If true, uses 32bit color processing.</param>
        public SI_Sprite(Device device, Bitmap bitmap, Size tileSize, int transColor, Boolean is32BitColor)
        {
            _createSprite(device, bitmap, tileSize, transColor, is32BitColor);
        }

        private void _createSprite(Device device, Bitmap bitmap, Size tileSize, int transColor, Boolean is32BitColor)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            if (is32BitColor) { _colorFormat = Format.A8B8G8R8; }
            // The scratch surface uses the A1R5G5B5 format unless 32-bit colour is requested, in
            // which case A8B8G8R8 is used here.
            Surface imagesurface = device.CreateOffscreenPlainSurface(w, h, _colorFormat, Pool.Scratch);
            MemoryStream stream1 = new MemoryStream();
            // The bitmap goes through a BMP stream so SurfaceLoader can decode it into the surface
            // with the colour-key transparency applied.
            bitmap.Save(stream1, System.Drawing.Imaging.ImageFormat.Bmp);
            stream1.Position = 0;
            SurfaceLoader.FromStream(imagesurface, stream1, Microsoft.DirectX.Direct3D.Filter.None, transColor);
            // The decoded surface must stay alive until the overload below has copied it into
            // textures, so it is disposed only afterwards.
            _createSprite(device, imagesurface, tileSize, transColor, is32BitColor);
            stream1.Close();
            imagesurface.Dispose();
        }
        private void _createSprite(Device device, Surface srcSurface, Size tileSize, int transColor, Boolean is32BitColor)
        {
            int w = (int)srcSurface.Description.Width;
            int h = (int)srcSurface.Description.Height;
            _usedSize = new Size(w, h);
            if (tileSize.IsEmpty)
            {
                _tileSize = new Size(w, h);
                _tilesAcross = 1;
                _tilesTotal = 1;
            }
            else
            {
                _tileSize = new Size(tileSize.Width, tileSize.Height);
                // Integer division drops any partial tile at the right and bottom edges; e.g. 100
                // wide with 32-wide tiles gives 3 across.
                _tilesAcross = _usedSize.Width / tileSize.Width;
                _tilesTotal = _tilesAcross * (_usedSize.Height / tileSize.Height);
            }

            _chunkCount = 0;
            _textureChunks = null;
            _spriteTexture = null;
            _transparent = transColor;
            // This runs after the bitmap overload has already set A8B8G8R8, so chunk textures end
            // up in A8R8G8B8 when 32-bit colour is requested.
            if (is32BitColor) { _colorFormat = Format.A8R8G8B8; }

            // Chunking happens when either side exceeds 256; a 1000x200 image becomes four
            // chunks in one row.
            if (w > _chunkSize || h > _chunkSize)
            {
                _textureChunks = CreateChunks(device, srcSurface);
            }
            else
            {
                // The single texture is rounded up to power-of-two sides, so only the top-left
                // Width by Height region holds image data.
                _spriteTexture = new Texture(device, GetCeilingByPowers(w), GetCeilingByPowers(h), 0, Usage.SoftwareProcessing, Format.A8R8G8B8, Pool.Managed);
                Surface spriteSurface = _spriteTexture.GetSurfaceLevel(0);
                SurfaceLoader.FromSurface(spriteSurface, srcSurface, Microsoft.DirectX.Direct3D.Filter.None, transColor);
                spriteSurface.Dispose();
            }
        }
        /// <summary>
        /// Chunks the SI_Sprite into 256x256 textures for the DirectX 3D architecture.
        /// </summary>
        public Texture[] CreateChunks(Device device, Surface srcSurface)
        {
            // Width divided by 256, rounded up, gives the chunk columns; e.g. a 600x300 image
            // gives 3 across and 2 down, so 6 chunks.
            _chunksAcross = (int)Math.Ceiling((double)(Width / (float)_chunkSize));
            _chunkCount = _chunksAcross * (int)Math.Ceiling((double)(Height / (float)_chunkSize));
            Texture[] chunks = new Texture[_chunkCount];
            // The iterator keeps its state in instance fields, so it must not be interleaved with
            // a drawing walk started by InitChunker on the same sprite.
            for (ChunkingIter chi = InitChunkerForCreation(); chi.IsChunking; chi = NextChunk())
            {
                // Each chunk texture is sized to the power of two at or above the piece it holds;
                // e.g. a final 88-pixel-wide column gets a 128-wide texture.
                chunks[chi.ci] = new Texture(device, GetCeilingByPowers(chi.cx), GetCeilingByPowers(chi.cy), 0, Usage.SoftwareProcessing, _colorFormat, Pool.Managed);
                Surface chunkSurface = chunks[chi.ci].GetSurfaceLevel(0);
                // rs picks the piece out of the source surface, and rc places it at the
                // chunk-local offset inside the chunk texture.
                SurfaceLoader.FromSurface(chunkSurface, chi.rc, srcSurface, chi.rs, Microsoft.DirectX.Direct3D.Filter.None, _transparent);
                chunkSurface.Dispose();
            }
            return chunks;
        }

       
        /// <summary>
        /// Gets the Rectangle for the specific frame number the function is given.
        /// The frame number is determined by the index of the tile in relation to
        /// the texture. So 0 is the top left of the texture. 
        /// </summary>
        /// <param name="frameNum"></param>
        /// <returns></returns>
        public Rectangle GetTileRect(int frameNum)
        {
            // A sprite with no tile size always returns the whole image, whatever frame number is
            // passed.
            if (_tilesTotal == 1)
            {
                return GetRectangle(0, 0, TileWidth, TileHeight);
            }
            else
            {
                // Frames count left to right, then top to bottom; e.g. with 4 across and 32x32
                // tiles, frame 6 is at (64, 32).
                int x = (frameNum % _tilesAcross) * TileWidth;
                int y = (frameNum / _tilesAcross) * TileHeight;
                return GetRectangle(x, y, TileWidth, TileHeight);
            }
        }

        /// <summary>
        /// Gets the specified Rectangle as a System.Drawing.Rectangle object from
        /// the size parameter. This version also leaves the topleft
        /// x and y to 0.
        /// </summary>
        /// <param name="size">Size of the rectangle.</param>
        /// <returns>System.Drawing.Rectangle</returns>
        public static Rectangle GetRectangle(Size size)
        {
            return GetRectangle(0, 0, size.Width, size.Height);
        }
        /// <summary>
        /// Gets the specified Rectangle as a System.Drawing.Rectangle object from
        /// the width and height parameters. This version also leaves the topleft
        /// x and y to 0.
        /// </summary>
        /// <param name="width">Width to end at.</param>
        /// <param name="height">Height to end at.</param>
        /// <returns>System.Drawing.Rectangle</returns>
        public static Rectangle GetRectangle(int width, int height)
        {
            return GetRectangle(0, 0, width, height);
        }
        /// <summary>
        /// Gets the tile Rectangle for the specific frame number defined by the function
        /// parameters instead of by using the current object's size and tile sizes. This allows
        /// for different sized tiles to be drawn from one sprite!
        /// </summary>
        /// <param name="frameNum">Frame number to get the top left coord from.</param>
        /// <param name="width">Width to end at.</param>
        /// <param name="height">Height to end at.</param>
        /// <returns></returns>
        public Rectangle GetTileRect(int frameNum, int width, int height)
        {
            int x = GetFrameX(frameNum);
            int y = GetFrameY(frameNum);
            return GetRectangle(x, y, width, height);
        }
        /// <summary>
        /// Gets the specified Rectangle as a System.Drawing.Rectangle object from
        /// the x, y, and size parameters.
        /// </summary>
        /// <param name="x">X to start at.</param>
        /// <param name="y">Y to start at.</param>
        /// <param name="size">Size of the rectangle.</param>
        /// <returns>System.Drawing.Rectangle</returns>
        public static Rectangle GetRectangle(int x, int y, Size size)
        {
            return new Rectangle(x, y, size.Width, size.Height);
        }
        /// <summary>
        /// Gets the specified Rectangle as a System.Drawing.Rectangle object from
        /// the x, y, width, and height parameters.
        /// </summary>
        /// <param name="x">X to start at.</param>
        /// <param name="y">Y to start at.</param>
        /// <param name="width">Width to end at.</param>
        /// <param name="height">Height to end at.</param>
        /// <returns>System.Drawing.Rectangle</returns>
        public static Rectangle GetRectangle(int x, int y, int width, int height)
        {
            return new Rectangle(x, y, width, height);
        }
        public int GetChunkNum(int frameNum)
        {
            // Shifting right by 8 divides by the 256-pixel chunk size, so this is the chunk
            // holding the frame's top-left pixel.
            int x = GetFrameX(frameNum) >> 8;
            int y = GetFrameY(frameNum) >> 8;
            int num = x + (y * _chunksAcross);
            return num;
        }
        public int GetChunkNum(int x, int y)
        {
            // For example (300, 520) falls in chunk column 1 and row 2, so with 3 across this is
            // chunk 7.
            int num = (x >> 8) + ((y >> 8) * _chunksAcross);
            return num;
        }
        public int GetFrameX(int frameNum)
        {
            return ((frameNum % TilesAcross)) * TileWidth;
        }
        public int GetFrameY(int frameNum)
        {
            return (frameNum / TilesAcross) * TileHeight;
        }

        /// <summary>
        /// cw is the x offset within the current chunk, and cx is how wide a piece can be copied
        /// without crossing a chunk edge or the source stop.
        /// </summary>
        private void _correctChunkWidth()
        {
            // Calculate required destination and source widths.
            _chunking0.cw = _chunkingI.x1 % _chunkSize;
            int reqDW = _chunkSize;
            // When drawing, a frame narrower than a chunk asks only for its own width; during
            // creation the full chunk width is asked for.
            if (!_isForCreation && (_chunking0.sw - _chunking0.fx) < _chunkSize)
            {
                reqDW = _chunking0.sw - _chunking0.fx;
            }
            if (_chunking0.cw + reqDW > _chunkSize)
            {
                reqDW = _chunkSize - _chunking0.cw;
            }
            // Get the actual final source chunk widths.
            if (_chunkingI.x1 + reqDW > _chunking0.sw)
            {
                _chunkingI.cx = _chunking0.sw - _chunkingI.x1;
            }
            else
            {
                _chunkingI.cx = reqDW;
            }
        }

        /// <summary>
        /// This mirrors the width correction using y1, fh and sh.
        /// </summary>
        private void _correctChunkHeight()
        {
            // Calculate required destination and source heights.
            _chunking0.ch = _chunkingI.y1 % _chunkSize;
            int reqDH = _chunkSize;
            if (!_isForCreation && (_chunking0.sh - _chunking0.fy) < _chunkSize)
            {
                reqDH = _chunking0.sh - _chunking0.fy;
            }
            if (_chunking0.ch + reqDH > _chunkSize)
            {
                reqDH = _chunkSize - _chunking0.ch;
            }
            // Get the actual final source chunk heights.
            if (_chunkingI.y1 + reqDH > _chunking0.sh)
            {
                _chunkingI.cy = _chunking0.sh - _chunkingI.y1;
            }
            else
            {
                _chunkingI.cy = reqDH;
            }
        }

        /// <summary>
        /// Creation walks the whole image from (0, 0) with no scaling or offset, visiting every
        /// chunk in row order.
        /// </summary>
        public ChunkingIter InitChunkerForCreation()
        {
            _isForCreation = true;
            // No Effect Items
            _chunking0.x = 0;
            _chunking0.y = 0;
            _chunking0.ox = 0;
            _chunking0.oy = 0;
            _chunking0.sx = 1.0f;
            _chunking0.sy = 1.0f;
            // The frame X and Y are always 0 if for sprite creation
            _chunking0.fx = 0;
            _chunking0.fy = 0;
            // The source stop x, and y is basically the width and height
            _chunking0.sw = _chunking0.fx + Width;
            _chunking0.sh = _chunking0.fy + Height;
            // The max chunk sizes
            _chunking0.mx = (int)(_chunkSize * _chunking0.sx);
            _chunking0.my = (int)(_chunkSize * _chunking0.sy);

            // Setup first chunk iterator values.
            _chunkingI.ci = 0;
            _chunkingI.px = _chunking0.x + _chunking0.ox;
            _chunkingI.py = _chunking0.y + _chunking0.oy;
            _chunkingI.x1 = _chunking0.fx;
            _chunkingI.y1 = _chunking0.fy;

            // TAKE WIDTH AND HEIGHT INTO ACCOUNT.
            _correctChunkWidth();
            _correctChunkHeight();

            // Now setup the rectangles for the destination and source.
            _chunkingI.rc = GetRectangle(_chunking0.cw, _chunking0.ch, _chunkingI.cx, _chunkingI.cy);
            _chunkingI.rs = GetRectangle(_chunkingI.x1, _chunkingI.y1, _chunkingI.cx, _chunkingI.cy);
            // Start the chunking process!
            _chunkingI.IsChunking = true;
            return _chunkingI;
        }

        /// <summary>
        /// Starts a drawing walk over the chunks covered by one tile frame, with destination pixels
        /// starting at (x, y).
        /// </summary>
        public ChunkingIter InitChunker(int frameNum, float scale, int x, int y)
        {
            _isForCreation = false;
            // Setup first chunk iterator and initializer values.
            _chunking0.x = x;
            _chunking0.y = y;
            // A negative scale mirrors horizontally; the start is moved right by the scaled tile
            // width so the flipped image covers the same area.
            if (scale < 0)
                _chunking0.ox = (int)(-scale * TileWidth);
            else
                _chunking0.ox = 0;
            _chunking0.oy = 0;
            _chunking0.sx = scale;
            // Only x is mirrored; the vertical scale always uses the magnitude.
            _chunking0.sy = (float)Math.Abs(scale);
            _chunking0.fx = GetFrameX(frameNum);
            _chunking0.fy = GetFrameY(frameNum);
            _chunking0.sw = _chunking0.fx + TileWidth;
            _chunking0.sh = _chunking0.fy + TileHeight;
            // mx and my are the destination size of a full chunk at this scale; e.g. scale 0.5
            // gives 128.
            _chunking0.mx = (int)(_chunkSize * _chunking0.sx);
            _chunking0.my = (int)(_chunkSize * _chunking0.sy);

            // Setup first chunk iterator values.
            _chunkingI.ci = GetChunkNum(frameNum);
            _chunkingI.px = _chunking0.x + _chunking0.ox;
            _chunkingI.py = _chunking0.y + _chunking0.oy;
            _chunkingI.x1 = _chunking0.fx;
            _chunkingI.y1 = _chunking0.fy;

            // TAKE WIDTH AND HEIGHT INTO ACCOUNT.
            _correctChunkWidth();
            _correctChunkHeight();

            // Now setup the rectangles for the destination and source.
            _chunkingI.rc = GetRectangle(_chunking0.cw, _chunking0.ch, _chunkingI.cx, _chunkingI.cy);
            _chunkingI.rs = GetRectangle(_chunkingI.x1, _chunkingI.y1, _chunkingI.cx, _chunkingI.cy);
            // Start the chunking process!
            _chunkingI.IsChunking = true;
            return _chunkingI;
        }
        /// <summary>
        /// Same as the frame-based overload, but the source area comes from an explicit rectangle,
        /// so tiles of any size can be drawn.
        /// </summary>
        public ChunkingIter InitChunker(Rectangle srcRect, float scale, int x, int y)
        {
            _isForCreation = false;
            // Setup first chunk iterator and initializer values.
            _chunking0.x = x;
            _chunking0.y = y;
            if (scale < 0)
                _chunking0.ox = (int)(-scale * srcRect.Width);
            else
                _chunking0.ox = 0;
            _chunking0.oy = 0;
            _chunking0.sx = scale;
            _chunking0.sy = (float)Math.Abs(scale);
            _chunking0.fx = srcRect.X;
            _chunking0.fy = srcRect.Y;
            _chunking0.sw = _chunking0.fx + srcRect.Width;
            _chunking0.sh = _chunking0.fy + srcRect.Height;
            _chunking0.mx = (int)(_chunkSize * _chunking0.sx);
            _chunking0.my = (int)(_chunkSize * _chunking0.sy);

            // Setup first chunk iterator values.
            _chunkingI.ci = GetChunkNum(srcRect.X, srcRect.Y);
            _chunkingI.px = _chunking0.x + _chunking0.ox;
            _chunkingI.py = _chunking0.y + _chunking0.oy;
            _chunkingI.x1 = _chunking0.fx;
            _chunkingI.y1 = _chunking0.fy;

            // TAKE WIDTH AND HEIGHT INTO ACCOUNT.
            _correctChunkWidth();
            _correctChunkHeight();

            // Now setup the rectangles for the destination and source.
            _chunkingI.rc = GetRectangle(_chunking0.cw, _chunking0.ch, _chunkingI.cx, _chunkingI.cy);
            _chunkingI.rs = GetRectangle(_chunkingI.x1, _chunkingI.y1, _chunkingI.cx, _chunkingI.cy);
            // Start the chunking process!
            _chunkingI.IsChunking = true;
            return _chunkingI;
        }

        /// <summary>
        /// Moves to the next piece in row order; once IsChunking is false the other fields hold no
        /// valid piece.
        /// </summary>
        public ChunkingIter NextChunk()
        {
            // Iterate over the chunks
            _chunkingI.x1 += _chunkingI.cx;
            // The destination advances by the scaled piece width, so with a negative scale it
            // moves left and mirrors the pieces.
            _chunkingI.px += (int)(_chunkingI.cx * _chunking0.sx);
            // Past the right edge the walk goes back to the left column and moves down by the
            // height of the row just finished.
            if (_chunkingI.x1 >= _chunking0.sw)
            {
                _chunkingI.x1 = _chunking0.fx;
                _chunkingI.px = _chunking0.x + _chunking0.ox;
                _chunkingI.y1 += _chunkingI.cy;
                _chunkingI.py += (int)(_chunkingI.cy * _chunking0.sy);
                if (_chunkingI.y1 >= _chunking0.sh)
                {
                    // We are at the end, so finish up!
                    _chunkingI.IsChunking = false;
                    return _chunkingI;
                }
                // The height is recalculated only on a new row, because every piece in a row
                // shares the same y1.
                _correctChunkHeight();
            }
            // The width is recalculated for each piece, since the first and last columns may be
            // partial.
            _correctChunkWidth();
            // Get new chunk number.
            _chunkingI.ci = GetChunkNum(_chunkingI.x1, _chunkingI.y1);
            // Get new source and destination rectangles.
            _chunkingI.rc = GetRectangle(_chunking0.cw, _chunking0.ch, _chunkingI.cx, _chunkingI.cy);
            _chunkingI.rs = GetRectangle(_chunkingI.x1, _chunkingI.y1, _chunkingI.cx, _chunkingI.cy);
            return _chunkingI;
        }
        public Size Size
        {
            get
            {
                return _usedSize;
            }
        }
        public int Width
        {
            get
            {
                return _usedSize.Width;
            }
        }
        public int Height
        {
            get
            {
                return _usedSize.Height;
            }
        }
        public Size TileSize
        {
            get
            {
                return _tileSize;
            }
        }
        public int TileWidth
        {
            get
            {
                return _tileSize.Width;
            }
        }
        public int TileHeight
        {
            get
            {
                return _tileSize.Height;
            }
        }
        public int TilesAcross
        {
            get
            {
                return _tilesAcross;
            }
        }
        public int TilesTotal
        {
            get
            {
                return _tilesTotal;
            }
        }
        public Texture Texture
        {
            get
            {
                return _spriteTexture;
            }
        }
        public Texture[] TextureChunks
        {
            get
            {
                return _textureChunks;
            }
        }
        /// <summary>
        /// This is true only after CreateChunks has run; otherwise the single Texture holds the
        /// image.
        /// </summary>
        public Boolean IsChunked
        {
            get
            {
                if (_chunkCount > 0)
                    return true;
                else
                    return false;
            }
        }
        public int ChunksAcross
        {
            get
            {
                return _chunksAcross;
            }
        }
        public int ChunkCount
        {
            get
            {
                return _chunkCount;
            }
        }
        /// <summary>
        /// This is shared by every sprite; the surface constructors read it when they are called,
        /// so changing it later does not affect sprites already built.
        /// </summary>
        public static int Transparent
        {
            get
            {
                return _transColor;
            }
            set
            {
                _transColor = value;
            }
        }

        public static int GetCeilingByPowers(int number)
        {
            // Rounds up to a power of two; e.g. 300 gives 512 and 256 stays 256. The logarithm of
            // 0 is negative infinity, so 0 does not give a usable size.
            return ((int)System.Math.Pow(2, System.Math.Ceiling(System.Math.Log(number, 2))));
        }

        /// <summary>
        /// This releases every chunk texture and the single texture, depending on which of the two
        /// the sprite was built with.
        /// </summary>
        public void Dispose()
        {
            if (TextureChunks != null)
            {
                foreach (Texture current in TextureChunks)
                {
                    if (current != null)
                    {
                        current.Dispose();
                    }
                }
            }
            if (_spriteTexture != null) { _spriteTexture.Dispose(); }
        }
    }
}
