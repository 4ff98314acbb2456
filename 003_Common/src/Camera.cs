/*
 * A camera for the play view that moves the view by rewriting the shared PlayScreen.UpperLeft and
 * then calls PlayScreen.UpdateVisible. Goto, GotoCenterBoard and GotoPlayer jump straight to a
 * point. GotoSmooth only stores a distance, and Update must then be called again and again to
 * cover it one unit per axis per call. Zoom rescales the player and the GameBoard collections to
 * the new zoom. ToString and FromString save and load the settings as text, and Screenshot writes
 * the Direct3D back buffer to a bitmap file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Common
{
    public class Camera : ScriptedClass {
        //デフォルトの移動モード(0:スムーズ,1:カクカク)
        public int MoveMode = 0;
        //ポータル移動したらPLAYERの近くに移動するか(0:PLAYER,1:EVENT)
        public int GotoOnStart = 0;
        //カメラ余白
        public Padding Padding;
        //スムーズに移動するか
        private bool enableAutoMove = false;
        //移動するまでの差
        private float difY = 0;
        /// <summary>
        /// difY and difX hold the distance still left to scroll. GotoSmooth sets them to whole
        /// numbers, and autoMove counts them down to zero.
        /// </summary>
        private float difX = 0;
        
        public void FromString(string _str) {
            // Takes the format that ToString writes, for example "0┴1┴10┴20┴30┴40" gives MoveMode
            // 0, GotoOnStart 1 and a Padding of left 10, top 20, right 30, bottom 40.
            string[] point = _str.Split('┴');
            //移動
            this.MoveMode = Convert.ToInt32(point[0]);
            this.GotoOnStart = Convert.ToInt32(point[1]);
            //カメラ余白
            if (point.Length > 2) {
                // Once there are more than two parts, all six must be present, or indexing throws.
                this.Padding = new Padding(Convert.ToInt32(point[2]), Convert.ToInt32(point[3]), Convert.ToInt32(point[4]), Convert.ToInt32(point[5]));
            }
        }
        /// <summary>
        /// Always writes all six fields, so the result can be read back by FromString.
        /// </summary>
        public override string ToString() {
            StringBuilder buf = new StringBuilder();
            //移動
            buf.Append(this.MoveMode);
            buf.Append("┴");
            buf.Append(this.GotoOnStart);
            buf.Append("┴");
            //余白
            buf.Append(this.Padding.Left);
            buf.Append("┴");
            buf.Append(this.Padding.Top);
            buf.Append("┴");
            buf.Append(this.Padding.Right);
            buf.Append("┴");
            buf.Append(this.Padding.Bottom);
            return buf.ToString();
        }

        //指定位置に移動する
        public void Goto(float _x, float _y) {
            GotoWithZoom(_x, _y, 1);
        }
        //指定位置にズームを考慮して移動する
        public void GotoWithZoom(float _x, float _y, double _zoom) {
            // Adding the difference leaves UpperLeft.Y equal to _y * PlayScreen.Zoom. The X axis
            // works the same way.
            float move = _y * PlayScreen.Zoom - PlayScreen.UpperLeft.Y;
            PlayScreen.UpperLeft.Y += move;
            
            move = _x * PlayScreen.Zoom - PlayScreen.UpperLeft.X;
            PlayScreen.UpperLeft.X += move;
            
            if (Framework.DeviceSettings.presentParams.Windowed) {
                // Half the screen, divided by _zoom, is taken off so the point ends up in the
                // centre. For example, x 100 at Zoom 2 with width 640 and _zoom 1 gives 200 - 320
                // = -120.
                PlayScreen.UpperLeft.X -= (int)(Framework.DeviceSettings.presentParams.BackBufferWidth / _zoom / 2);
                PlayScreen.UpperLeft.Y -= (int)(Framework.DeviceSettings.presentParams.BackBufferHeight / _zoom / 2);
            } else {
                //フルスクリーンだとDeviceSettings.presentParamsが取得できない
                PlayScreen.UpperLeft.X -= (int)(Framework.Window.Width / _zoom / 2);
                PlayScreen.UpperLeft.Y -= (int)(Framework.Window.Height / _zoom / 2);
            }

            PlayScreen.UpdateVisible();
        }
        public void Zoom(float _zoom) {
            float oldZoom = PlayScreen.Zoom;
            PlayScreen.Zoom = _zoom;
            PlayScreen.ZoomPass = _zoom;

            //ズームの値が違ったらズームする
            if (oldZoom != _zoom) {
                // The player position is scaled from the old zoom to the new one, and the view
                // corner starts from it. For example, X 300 going from zoom 2 to zoom 3 becomes
                // Ceiling(150) * 3.
                PlayScreen.UpperLeft.X = GameBoard.Player.location.X = Class.MathEx.Ceiling(GameBoard.Player.location.X / oldZoom) * _zoom;
                PlayScreen.UpperLeft.Y = GameBoard.Player.location.Y = Class.MathEx.Ceiling(GameBoard.Player.location.Y / oldZoom) * _zoom;

                // Each collection gets both zoom values so it can rescale its own positions the
                // same way.
                GameBoard.Actors.Refresh(oldZoom, _zoom);
                GameBoard.Items.Refresh(oldZoom, _zoom);
                GameBoard.Events.Refresh(oldZoom, _zoom);
                GameBoard.Emitters.Refresh(oldZoom, _zoom);
                GameBoard.Paths.Refresh(oldZoom, _zoom);
                
                // Shifts by half the back buffer so the player sits in the middle of the view.
                PlayScreen.UpperLeft.X -= Framework.DeviceSettings.presentParams.BackBufferWidth / 2;
                PlayScreen.UpperLeft.Y -= Framework.DeviceSettings.presentParams.BackBufferHeight / 2;

                PlayScreen.UpdateVisible();
            }
        }

        //ボードの中心に移動する
        public void GotoCenterBoard() {
            // The centre in board units. Goto applies the zoom itself.
            this.Goto(GameBoard.Size.Width * GameBoard.TileSize / 2, GameBoard.Size.Height * GameBoard.TileSize / 2);
        }

        //プレイヤー付近に移動する
        public void GotoPlayer() {
            // Divides by Zoom because Goto multiplies by it again.
            this.Goto(GameBoard.Player.Location.X / PlayScreen.Zoom, GameBoard.Player.Location.Y / PlayScreen.Zoom);
        }

        //オブジェクト付近にスムーズに移動する
        public void GotoSmooth(float _x, float _y) {
            // The distances are rounded to whole numbers so autoMove's steps of one reach exactly
            // zero. No half-screen offset is taken off here.
            difY = Convert.ToInt32(_y * PlayScreen.Zoom - PlayScreen.UpperLeft.Y);
            difX = Convert.ToInt32(_x * PlayScreen.Zoom - PlayScreen.UpperLeft.X);
            
            enableAutoMove = true;
        }

        /// <summary>
        /// Moves at most one unit per axis per call, so a distance of 5 takes 5 updates. The player
        /// stays where it stands on the board.
        /// </summary>
        private void autoMove() {
            float move = 0;
            // Any value between -1 and 1 counts as arrived and is cleared. For example, difX 3 and
            // difY -1 move X and Y on the first call and only X on the next two, then movement
            // stops.
            if (difX < 1 && difX > -1) {
                move = 0;
                difX = 0;
            } else if (difX > 0) {
                move = 1;
                difX--;
            } else if (difX < 0) {
                move = -1;
                difX++;
            }
            PlayScreen.UpperLeft.X += move;

            move = 0;
            if (difY < 1 && difY > -1) {
                move = 0;
                difY = 0;
            } else if (difY > 0) {
                move = 1;
                difY--;
            } else if (difY < 0) {
                move = -1;
                difY++;
            }
            PlayScreen.UpperLeft.Y += move;
            PlayScreen.UpdateVisible();

            //移動が完了したら動作を停止する
            if (difX == 0 && difY == 0) enableAutoMove = false;
        }

        //スクリーンショットを撮る
        public void Screenshot() {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            string name = Setting.ProjectSettings.Form.Text + "_Screenshot";
            path += name + ".bmp";

            string buf = path;
            int i = 0;
            // Adds a number before the extension until the name is free, for example
            // _Screenshot.bmp, then _Screenshot1.bmp, then _Screenshot2.bmp.
            while (File.Exists(buf)) {
                i++;
                buf = path.Replace(".bmp", i + ".bmp");
            }

            //スクリーンショット
            using (Surface surface = Framework.Device.GetBackBuffer(0, 0, BackBufferType.Mono)) {
                SurfaceLoader.Save(buf, ImageFileFormat.Bmp, surface);
            }
        }

        //アップデート
        public void Update() {
            //オブジェクトの付近までスムーズに移動する
            if (enableAutoMove) autoMove();
        }
    }
}
