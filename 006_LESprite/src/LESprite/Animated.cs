using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.IO;
using DRALETEC.Common;

namespace LESprite
{
    /// <summary>
    /// Animated sprite
    /// </summary>
    public class Animated
    {
        /// <summary>
        /// Texture ID to use during rendering
        /// </summary>
        public int texure;

        /// <summary>
        /// Frame index of the current sprite
        /// </summary>
        public double currentFrame;

        /// <summary>
        /// Frames per second as last set through FPS
        /// </summary>
        public double toAdvance;

        /// <summary>
        /// Number of total frames in the animation
        /// </summary>
        public int numFrames;

        /// <summary>
        /// Width of each frame
        /// </summary>
        public int Width;

        /// <summary>
        /// Height of each frame
        /// </summary>
        public int Height;

        /// <summary>
        /// Starting frame based on 0 index
        /// </summary>
        public int startCell;

        /// <summary>
        /// Number of rows in the source texture
        /// </summary>
        public int numRows;

        /// <summary>
        /// Number of columns in the source texture
        /// </summary>
        public int numColumns;

        /// <summary>
        /// Filename and path of the source file
        /// </summary>
        public string Filename;

        /// <summary>
        /// Color to use as a transparent color key
        /// </summary>
        public int TransparentKey;

        /// <summary>
        /// Milliseconds per frame for the animation
        /// </summary>
        private int msPerFrame;
        /// <summary>
        /// When animated is false, every Draw overload takes the single-frame path instead of
        /// computing a cell from currentFrame.
        /// </summary>
        public bool animated, Refresh;
        private Timer timer;

        #region constructors

        /// <summary>
        /// Creates an empty Animiated object
        /// </summary>
        public Animated()
        {
            // Only the timer is created; every other field keeps its default value.
            timer = new Timer();
        }

        /// <summary>
        /// Creates an Animated object with the specified settings
        /// </summary>
        /// <param name="_device">Device to use with the sprite</param>
        /// <param name="_filename">File to load</param>
        /// <param name="_colorKey">Transparent color key</param>
        /// <param name="cellWidth">Width of a frame in pixels</param>
        /// <param name="cellHeight">Height of a frame in pixels</param>
        /// <param name="rows">Number of rows in the source image</param>
        /// <param name="columns">Number of columns in the source image</param>
        /// <param name="numberOfFrames">Number of total frames in the animation</param>
        /// <param name="startingCell">First frame in the sequence</param>
        /// <param name="ammountToAdvance">Frames per second</param>
        /// <param name="_animated">Animated Flag.</param>
        /// <param name="_isEditor">Are we using this from the editor mode?</param>
        public Animated(Device _device, string _filename, int _colorKey, int cellWidth,
                        int cellHeight, int rows, int columns, int numberOfFrames,
                        int startingCell, double ammountToAdvance,
                        bool _animated,
                        bool _isEditor)
        {

            timer = new Timer();

            currentFrame = 0;
            numFrames = numberOfFrames;

            // The editor loads from the full path; otherwise only the file name is loaded and
            // stored in Filename.
            if (_isEditor)
            {
                texure = TextureManager.LoadTexture(_isEditor, _device, _filename, _colorKey);
            }
            else
            {
                if (_filename.Contains("\\"))
                {
                    // Removes everything up to and including the last backslash, e.g.
                    // "media\\tiles\\a.png" becomes "a.png".
                    _filename = _filename.Replace(_filename.Remove(_filename.LastIndexOf("\\") + 1), "");
                }
                
                texure = TextureManager.LoadTexture(_device, _filename, _colorKey, true);
            }
            

            Filename = _filename;
            TransparentKey = _colorKey;

            Width = cellWidth;
            Height = cellHeight;

            startCell = startingCell;

            numRows = rows;
            numColumns = columns;

            animated = _animated;
            // The cast truncates a fractional rate. A rate of 0 is ignored by FPS, leaving msPerFrame at
            // 0, so Check fires whenever any time has passed.
            FPS = (int)ammountToAdvance;
        }

        /// <summary>
        /// The setter takes frames per second but stores milliseconds per frame, and the getter
        /// returns that millisecond value, so AdvanceFrame can pass it straight to Timer.Check.
        /// </summary>
        public int FPS
        {
            get { return msPerFrame; }

            set
            {
                if (value != 0)
                {
                    toAdvance = value;
                    // Integer division: 24 gives 41 ms, and any rate above 1000 gives 0. Zero is
                    // skipped to avoid dividing by zero, so the previous values stay.
                    msPerFrame = 1000 / value;
                }
            }
        }

        public string FileNameNoPath
        {
            get
            {
                // Same stripping as the constructor: the text after the last backslash, or the
                // whole name when there is none.
                string _filename = Filename;
                // Strip the path
                if (Filename.Contains("\\"))
                {
                    _filename = Filename.Remove(Filename.LastIndexOf("\\") + 1);
                    _filename = Filename.Replace(_filename, "");
                }

                return _filename;
            }
        }

        /// <summary>
        /// Creates a single frame animation from a file
        /// </summary>
        /// <param name="_device">Device to use</param>
        /// <param name="ProjectPathMediaSafe">Project media path</param>
        /// <param name="_filename">File to use when adding above path</param>
        /// <param name="_isEditor">Are we using this from the editor mode?</param>
        public Animated(Device _device, string ProjectPathMediaSafe, string _filename, bool _isEditor)
        {
            timer = new Timer();

            currentFrame = 0;
            numFrames = 1;

            // Path.Combine inserts a separator if needed; a rooted _filename replaces the media
            // path entirely.
            Filename = Path.Combine(ProjectPathMediaSafe, _filename);
            texure = TextureManager.LoadTexture(_isEditor, _device, Filename, 0);
            TransparentKey = 0;

            // A fixed 16 by 16 single cell. animated stays false, so Draw takes the non-animated
            // path, whose source origin numRows and numColumns give: the image's corner.
            Width = 16;
            Height = 16;
            startCell = 0;
            numRows = 0;
            numColumns = 0;
            FPS = 1;
        }

        /// <summary>
        /// Creates a blank animation
        /// </summary>
        /// <param name="_device">Device to use</param>
        /// <param name="_width">Sprite width</param>
        /// <param name="_height">Sprite height</param>
        public Animated(Device _device, int _width, int _height)
        {
            timer = new Timer();

            currentFrame = 0;
            numFrames = 1;
            Filename = "Blank";

            // Filename is the literal "Blank", which FileNameNoPath and both string forms write
            // out unchanged.
            texure = TextureManager.LoadBlankTexture(_device);
            TransparentKey = 0;

            Width = _width;
            Height = _height;
            startCell = 0;
            numRows = 0;
            numColumns = 0;
            FPS = 1;
        }

        #endregion


        /// <summary>
        /// Gets or sets the currently displayed frame
        /// </summary>
        public int Frame
        {
            // Convert.ToInt32 rounds half to even, not down, should currentFrame ever hold a
            // fraction.
            get { return Convert.ToInt32(currentFrame); }

            set
            {
                // validate
                if (value >= numFrames || value < 0)
                {
                    throw new IndexOutOfRangeException("Specified frame was outside the range of frames for this animation.");
                }

                currentFrame = value;
            }
        }

        /// <summary>
        /// Moves to the next frame once the frame time has passed
        /// </summary>
        public void AdvanceFrame()
        {
            // FPS here is milliseconds per frame. At most one frame advances per call, however
            // long the gap since the last hit.
            if (timer.Check(FPS))
            {
                currentFrame++;

                // Reset if too many frames have passed
                if (currentFrame > Convert.ToDouble(numFrames) - 1)
                {
                    // Wraps after the last frame: with numFrames 4 the sequence is 0, 1, 2, 3, 0.
                    // currentFrame is an offset from startCell, not a sheet index.
                    currentFrame = 0;
                }
            }
        }
        

        /// <summary>
        /// Returns the string representing this Animated object
        /// </summary>
        /// <returns>Pipe delimited string</returns>
        public override string ToString()
        {
            // Pipe form without frame count, start cell or rate; FromSting does not read this
            // form, it reads ToStringAlt.
            return Filename + "|" + numRows + "|" + numColumns + "|" + Width + "|" + Height + "|" + TransparentKey; 
        }

        public string ToStringAlt()
        {
            // Field order must match the indexes FromSting reads. Only the bare file name is
            // written, so the reader supplies the media path. The rate is written in frames per
            // second, as FromSting reads it.
            return FileNameNoPath + "ƒ" + TransparentKey + "ƒ" + Width + "ƒ" + Height + "ƒ" + numRows + "ƒ" + numColumns + "ƒ"
                + numFrames + "ƒ" + startCell + "ƒ" + toAdvance + "ƒ" + animated.ToString();
        }


        /// <summary>
        /// Parses an Animated from a string
        /// </summary>
        /// <param name="_device">Graphics device</param>
        /// <param name="_str">String to parse</param>
        /// <param name="_mediaPath">Path to add</param>
        /// <param name="_isEditor">Are we using this from the editor mode?</param>
        /// <returns>An Animated</returns>
        public static Animated FromSting(Device _device, string _str, string _mediaPath, bool _isEditor)
        {
            // Needs at least ten fields, else IndexOutOfRangeException. The number and bool
            // conversions use the current culture and throw FormatException on bad text. A file
            // name containing the separator shifts every later field.
            string[] _split = _str.Split(new Char[] { 'ƒ' });
            return new Animated(
                _device, Path.Combine(_mediaPath, _split[0]),
                Convert.ToInt32(_split[1]), Convert.ToInt32(_split[2]), Convert.ToInt32(_split[3]), Convert.ToInt32(_split[4]),
                Convert.ToInt32(_split[5]), Convert.ToInt32(_split[6]), Convert.ToInt32(_split[7]), Convert.ToDouble(_split[8]), Convert.ToBoolean(_split[9]), _isEditor);
        }

        #region Drawing

        /// <summary>
        /// Overload for drawing an animation
        /// </summary>
        /// <param name="sprite">Sprite to use</param>
        /// <param name="upperLeftPosition">Position to draw at</param>
        /// <param name="color">Color to use as a mask</param>
        public void Draw(Sprite sprite, Vector3 upperLeftPosition, System.Drawing.Color color)
        {
            int row, col;

            if (animated)
            {
                // Calculate current frame's row and column
                row = Convert.ToInt32(currentFrame + startCell) / numColumns;
                // Cells are numbered row by row from startCell. With 4 columns, startCell 2 and
                // frame 3, cell 5 is row 1, column 1, cut from (Width, Height). numColumns 0
                // throws DivideByZeroException.
                col = Convert.ToInt32(currentFrame + startCell) % numColumns;


                Rectangle srcRectangle = new Rectangle(col * Width, row * Height, Width, Height);

                // Draw the animation's current frame
                sprite.Draw(TextureManager.Textures[texure].Texture, srcRectangle, Vector3.Empty, upperLeftPosition, color);
            }
            else
            { 
                // The non-animated source rectangle takes numRows and numColumns as its pixel X
                // and Y offset, not as a grid size.
                Rectangle srcRectangle = new Rectangle(numRows, numColumns, Width, Height);
                // Draw the animation's current frame
                sprite.Draw(TextureManager.Textures[texure].Texture, srcRectangle, Vector3.Empty, upperLeftPosition, color);
            }
        }

        /// <summary>
        /// Overload for drawing a zoomed animation
        /// </summary>
        /// <param name="sprite">Sprite to use</param>
        /// <param name="upperLeftPosition">Position to draw at</param>
        /// <param name="color">Color to use as a mask</param>
        /// <param name="_zoom">Zoom percent for the frame.</param>
        public void Draw(Sprite sprite, Vector3 upperLeftPosition, System.Drawing.Color color, float _zoom)
        {
            int row, col;
            Rectangle srcRectangle;

            // The sprite is scaled by zoom, so the position goes through the inverse scale to
            // land unscaled: zoom 2 at (100, 50) draws at (50, 25), which scales back to (100,
            // 50).
            sprite.Transform = Matrix.Scaling(_zoom, _zoom, 1.0f);

            Matrix inv = Matrix.Invert(sprite.Transform);
            Vector3 trans = Vector3.TransformCoordinate(new Vector3(upperLeftPosition.X, upperLeftPosition.Y, upperLeftPosition.Z), inv);

            if (animated)
            {
                // Calculate current frame's row and column
                row = Convert.ToInt32(currentFrame + startCell) / numColumns;
                col = Convert.ToInt32(currentFrame + startCell) % numColumns;

                srcRectangle = new Rectangle(col * Width, row * Height, Width, Height);
            }
            else
            {
                srcRectangle = new Rectangle(numRows, numColumns, Width, Height);
            }

            // Draw the animation's current frame
            sprite.Draw(TextureManager.Textures[texure].Texture, srcRectangle, Vector3.Empty, trans, color);
        }

        /// <summary>
        /// Overload for drawing a zoomed and rotated animation
        /// </summary>
        /// <param name="sprite">Sprite to use</param>
        /// <param name="upperLeftPosition">Position to draw at</param>
        /// <param name="color">Color to use as a mask</param>
        /// <param name="_zoom">Zoom percent for the frame.</param>
        /// <param name="rotation">Rotation for a non animated frame.</param>
        public void Draw(Sprite sprite, Vector3 upperLeftPosition, System.Drawing.Color color, float _zoom, float rotation)
        {
            int row, col;

            if (animated)
            {
                // Calculate current frame's row and column
                row = Convert.ToInt32(currentFrame + startCell) / numColumns;
                col = Convert.ToInt32(currentFrame + startCell) % numColumns;

                sprite.Transform = Matrix.Identity;
                sprite.Transform = Matrix.Scaling(_zoom, _zoom, 1.0f);

                Matrix inv = Matrix.Invert(sprite.Transform);
                Vector3 trans = Vector3.TransformCoordinate(new Vector3(upperLeftPosition.X, upperLeftPosition.Y, upperLeftPosition.Z), inv);

                Rectangle srcRectangle = new Rectangle(col * Width, row * Height, Width, Height);

                // Draw the animation's current frame
                sprite.Draw(TextureManager.Textures[texure].Texture, srcRectangle, Vector3.Empty, trans, color);
            }
            else
            {
                // Rotation applies only here, about the frame's top-left corner, since the axis is
                // the origin; the animated branch above ignores it.
                Draw(sprite, upperLeftPosition, color, _zoom, new Point(), rotation);
            }
        }

        /// <summary>
        /// Overload for drawing a zoomed animation
        /// </summary>
        /// <param name="sprite">Sprite to use</param>
        /// <param name="upperLeftPosition">Position to draw at</param>
        /// <param name="color">Color to use as a mask</param>
        /// <param name="_zoom">Zoom percent for the frame.</param>
        public void Draw(Sprite sprite, Vector3 upperLeftPosition, System.Drawing.Color color, float _zoom, Point axis, float rotation)
        {
            int row, col;

            // Scale, rotation about axis and the position all go into the transform, so Draw is
            // given Vector3.Empty. The transform stays set after the call.
            sprite.Transform =
                Matrix.Transformation2D(new Vector2(), 0.0f, new Vector2(_zoom, _zoom), new Vector2(axis.X, axis.Y), rotation,
                new Vector2(upperLeftPosition.X, upperLeftPosition.Y));

            if (animated)
            {
                // Calculate current frame's row and column
                row = Convert.ToInt32(currentFrame + startCell) / numColumns;
                col = Convert.ToInt32(currentFrame + startCell) % numColumns;

                Rectangle srcRectangle = new Rectangle(col * Width, row * Height, Width, Height);

                // Draw the animation's current frame
                sprite.Draw(TextureManager.Textures[texure].Texture, srcRectangle, Vector3.Empty, Vector3.Empty, color);
            }
            else
            {
                Rectangle srcRectangle = new Rectangle(numRows, numColumns, Width, Height);

                // Draw the animation's current frame
                sprite.Draw(TextureManager.Textures[texure].Texture, srcRectangle, Vector3.Empty, Vector3.Empty, color);
            }
        }

        /// <summary>
        /// Overload for drawing a zoomed animation in a moved position
        /// </summary>
        /// <param name="sprite">Sprite to use</param>
        /// <param name="upperLeftPosition">Position to draw at</param>
        /// <param name="color">Color to use as a mask</param>
        /// <param name="_adjustedPosition">_Addjusted Position for the sprite.</param>
        /// <param name="_zoom">Zoom percent for the frame.</param>
        public void Draw(Sprite sprite, Vector3 upperLeftPosition, System.Drawing.Color color, Vector3 _adjustedPosition, float _zoom)
        {
            int row, col;

            if (animated)
            {
                // Calculate current frame's row and column
                row = Convert.ToInt32(currentFrame + startCell) / numColumns;
                col = Convert.ToInt32(currentFrame + startCell) % numColumns;

                sprite.Transform = Matrix.Identity;
                sprite.Transform = Matrix.Scaling(_zoom, _zoom, 1.0f);

                Matrix inv = Matrix.Invert(sprite.Transform);
                // The offset is added to X and Y only, before the inverse scale; Z is not
                // adjusted.
                Vector3 trans = Vector3.TransformCoordinate(new Vector3(upperLeftPosition.X + _adjustedPosition.X, upperLeftPosition.Y + _adjustedPosition.Y, upperLeftPosition.Z), inv);

                Rectangle srcRectangle = new Rectangle(col * Width, row * Height, Width, Height);

                // Draw the animation's current frame
                sprite.Draw(TextureManager.Textures[texure].Texture, srcRectangle, Vector3.Empty, trans, color);
            }
            else
            {
                Rectangle srcRectangle = new Rectangle(numRows, numColumns, Width, Height);
                sprite.Transform = Matrix.Identity;
                sprite.Transform = Matrix.Scaling(_zoom, _zoom, 1.0f);

                Matrix inv = Matrix.Invert(sprite.Transform);
                Vector3 trans = Vector3.TransformCoordinate(new Vector3(upperLeftPosition.X + _adjustedPosition.X, upperLeftPosition.Y + _adjustedPosition.Y, upperLeftPosition.Z), inv);

                // Draw the animation's current frame
                sprite.Draw(TextureManager.Textures[texure].Texture, srcRectangle, Vector3.Empty, trans, color);


                // Only this branch restores unit scale afterwards; the other zoomed draws leave
                // the scaled transform on the sprite.
                sprite.Transform = Matrix.Scaling(1.0f, 1.0f, 1.0f);
            }
        }
        #endregion
    }
}
