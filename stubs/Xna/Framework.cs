// Stand-in for XNA's Microsoft.Xna.Framework and .Input, which no package registry serves. Only the
// members this project calls. The game pad reads as "not connected": no controller is attached here.
using System;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One = 0, Two = 1, Three = 2, Four = 3 }

    public struct Point
    {
        public int X, Y;
        public Point(int x, int y) { X = x; Y = y; }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    }
}

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released = 0, Pressed = 1 }

    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 left, Vector2 right) { Left = left; Right = right; }
        public Vector2 Left { get; }
        public Vector2 Right { get; }
    }

    public struct GamePadTriggers
    {
        public GamePadTriggers(float left, float right) { Left = left; Right = right; }
        public float Left { get; }
        public float Right { get; }
    }

    public struct GamePadButtons
    {
        /// <summary>
        /// Writable fields here; XNA's buttons are read-only properties set through its
        /// constructor, so code that assigns them builds only against this stub.
        /// </summary>
        public ButtonState A, B, Back, BigButton, LeftShoulder, LeftStick, RightShoulder, RightStick, Start, X, Y;
    }

    public struct GamePadDPad
    {
        public ButtonState Up, Down, Left, Right;
    }

    public struct GamePadState
    {
        public GamePadState(bool isConnected, GamePadThumbSticks thumbSticks, GamePadTriggers triggers, GamePadButtons buttons, GamePadDPad dPad)
        {
            IsConnected = isConnected; ThumbSticks = thumbSticks; Triggers = triggers; Buttons = buttons; DPad = dPad;
        }

        public bool IsConnected { get; }
        public GamePadThumbSticks ThumbSticks { get; }
        public GamePadTriggers Triggers { get; }
        public GamePadButtons Buttons { get; }
        public GamePadDPad DPad { get; }
    }

    public static class GamePad
    {
        /// <summary>No pad is attached: a released, centred, disconnected state.</summary>
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }

        /// <summary>Nothing to shake; reports that no motor took the values.</summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { return GetState(playerIndex).IsConnected; }
    }
}
