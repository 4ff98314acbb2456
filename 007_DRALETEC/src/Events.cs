using System.Drawing;

using Common;

namespace DRALETEC
{
    /// <summary>
    ///		所有消息的具体执行事件全部放在此处
    /// </summary>
    public class Events
    {
        /// <summary>
        ///		将控件的事件全部挂载到此类的方法上
        /// </summary>
        /// <param name="form"> 要挂载的控件 </param>
        public void HookEvents(System.Windows.Forms.Control form)
        {
            // Every handler is attached with +=, so calling this twice on the same control runs
            // each handler twice per event; nothing here detaches them.
            form.MouseWheel += MouseWheel;

            form.MouseMove += MouseMove;
            form.MouseUp += MouseUp;
            form.MouseDown += MouseDown;

            form.KeyDown += KeyDown;
            form.KeyUp += KeyUp;
            form.KeyPress += KeyPress;

            form.GotFocus += GotFocus;
            form.LostFocus += LostFocus;
        }

        /// <summary>
        ///		引擎在失去焦点时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void LostFocus(object sender, System.EventArgs e)
        {
            Engine.Interface.LostFocus(sender, e);
        }

        /// <summary>
        ///		引擎在获取焦点时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void GotFocus(object sender, System.EventArgs e)
        {
            Engine.Interface.GotFocus(sender, e);
        }

        /// <summary>
        ///		鼠标滚轮时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Engine.Interface.MouseWheel(sender, e);
        }

        /// <summary>
        ///		放开鼠标按键时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Engine.Interface.MouseUp(sender, e);
        }

        /// <summary>
        ///		鼠标按键时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The interface gets first refusal on every press; a true result means it consumed the
            // click, so the scene never sees it. Only a left press reaches the scene, and only
            // while running a started game with game mouse input not paused.
            if (Engine.Interface.MouseDown(sender, e)) { return; }
            if (Engine.CurrentState == Engine.State.Run && Engine.CurrentGameType == Engine.GameType.GameBegin
                && !Engine.Input.GameMousePause && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Engine.Sence.OnMouseLeftDown(e);
            }
        }

        /// <summary>
        ///		鼠标移动时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A true result means the interface handled the move, which skips both the position
            // update and the scene.
            if (Engine.Interface.MouseMove(sender, e)) { return; }
            if (Engine.CurrentState == Engine.State.Run)
            {
                // The pointer position is recorded whenever the engine is running, even outside a
                // started game, so it stays current for later reads; a move the interface consumed
                // leaves the previous position in place.
                global::Common.Input.Mouse.Location = new Point(e.X, e.Y);
                if (Engine.CurrentGameType == Engine.GameType.GameBegin)
                {
                    // Only a started game forwards moves to the scene.
                    Engine.Sence.OnMouseMove(e);
                }
            }
        }

        /// <summary>
        ///		按下键值时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Keyboard and focus events go only to the interface; the scene never receives them
            // from this class.
            Engine.Interface.KeyPress(sender, e);
        }

        /// <summary>
        ///		放开键值时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            Engine.Interface.KeyUp(sender, e);
        }

        /// <summary>
        ///		键值按下时的执行事件
        /// </summary>
        /// <param name="sender"> 消息的发送者 </param>
        /// <param name="e"> 此次消息事件 </param>
        private void KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            Engine.Interface.KeyDown(sender, e);
        }
    }
}
