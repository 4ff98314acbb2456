using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.Class.EditorClasses
{
    /// <summary>
    /// The game window as the editor set it up; stored in Window.dat.
    /// </summary>
    [Serializable]
    public class FormSettings
    {
        public string Text = "";
        public Icon Icon;
        public FormStartPosition StartPosition = FormStartPosition.CenterScreen;
        public RightToLeft RightToLeft = RightToLeft.No;
        public Size MaximumSize;
        public Size MinimumSize;
        public Size Size = new Size(800, 600);
        public bool ControlBox = true;
        public bool MaximizeBox = true;
        public bool MinimizeBox = true;
        public bool ShowIcon;
        public bool ShowInTaskbar = true;
        public bool TopMost;
        public double Opacity = 1.0;
        public SizeGripStyle SizeGripStyle = SizeGripStyle.Auto;
    }

    /// <summary>
    /// The game's scripting set-up; stored in Scripting.dat.
    /// </summary>
    [Serializable]
    public class ScriptSettings
    {
        /// <summary>The script the engine runs at start, by its name in the script pack.</summary>
        public string StartScript = "";
    }
}
