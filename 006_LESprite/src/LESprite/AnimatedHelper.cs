/*
 * Builds a new Animated into a caller's ref variable from sprite settings, using three overloads
 * that all end in the last one. The string overload parses each setting with Convert. The int
 * overload also writes the file name and color key back to the caller's variables. Both of these
 * pass true for the animated flag. The last overload joins the media path and file name by plain
 * concatenation and hands everything to Animated's full constructor.
 */
using System;

namespace LESprite
{
    public class AnimatedHelper
    {
        public static void SetAnimated(Microsoft.DirectX.Direct3D.Device _device, string _ProjectMediaPathSafe, ref Animated _sprite, string _fileName, string _colorKey, string _cellWidth, string _cellHeight, string _rows, string _columns, string _numberOfFrames, string _startingCell, string _amountToAdvance, bool _isEditor)
        {
            #region set anmito
            SetAnimated(_device, _ProjectMediaPathSafe, ref _sprite, _fileName,
                Convert.ToInt32(_colorKey), Convert.ToInt32(_cellWidth), Convert.ToInt32(_cellHeight), Convert.ToInt32(_rows), Convert.ToInt32(_columns), Convert.ToInt32(_numberOfFrames), Convert.ToInt32(_startingCell), Convert.ToDouble(_amountToAdvance),
                true,
                _isEditor);
            #endregion
        }
        public static void SetAnimated(Microsoft.DirectX.Direct3D.Device _device, string _ProjectMediaPathSafe, ref string _stringSprite, ref int _transpartentColor, ref Animated _sprite, string _fileName, int _colorKey, int _cellWidth, int _cellHeight, int _rows, int _columns, int _numberOfFrames, int _startingCell, double _amountToAdvance, bool _isEditor)
        {
            // These are written before the sprite is built, so the caller's values change even if
            // the Animated constructor then throws.
            _stringSprite = _fileName;
            _transpartentColor = _colorKey;
            SetAnimated(_device, _ProjectMediaPathSafe, ref _sprite, _fileName, _colorKey, _cellWidth,
                _cellHeight, _rows, _columns, _numberOfFrames, _startingCell, _amountToAdvance, true, _isEditor);
        }

        public static void SetAnimated(Microsoft.DirectX.Direct3D.Device _device, string _ProjectMediaPathSafe, ref Animated _sprite, string _fileName, int _colorKey, int _cellWidth, int _cellHeight, int _rows, int _columns, int _numberOfFrames, int _startingCell, double _amountToAdvance,
            bool _animated, bool _isEditor)
        {
            // No separator is inserted, so the media path must already end with one. For example,
            // "media\" and "hero.png" give "media\hero.png".
            string path = _ProjectMediaPathSafe + _fileName;

            // The ref argument is replaced with a new object. Outside the editor, the Animated
            // constructor strips the directory again and keeps only the file name.
            _sprite = new Animated(_device, path, _colorKey, _cellWidth,
                _cellHeight, _rows, _columns, _numberOfFrames, _startingCell, _amountToAdvance,
                _animated,
                _isEditor);
        }
    }
}
