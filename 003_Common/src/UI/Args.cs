using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Common.UI
{
    /// <summary>
    /// Lua set-up text put before a control's script: it sets the global table EventArgs, which
    /// the script (or a function it calls) reads. Every table has ID, Name and DialogID (the
    /// dialog holding the control, or the dialog itself); mouse events add X, Y (in the
    /// coordinates the control was given), Button, Clicks and Delta; key events add Key,
    /// KeyValue, Shift, Control and Alt; key presses add Char.
    /// </summary>
    public static class Args
    {
        static string Text(string value)
        {
            if (value == null)
                return "nil";
            StringBuilder quoted = new StringBuilder("\"");
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': quoted.Append("\\\\"); break;
                    case '"': quoted.Append("\\\""); break;
                    case '\n': quoted.Append("\\n"); break;
                    case '\r': quoted.Append("\\r"); break;
                    case '\0': quoted.Append("\\0"); break;
                    default: quoted.Append(c); break;
                }
            }
            return quoted.Append('"').ToString();
        }

        static string Number(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        static string Flag(bool value)
        {
            return value ? "true" : "false";
        }

        static string Sender(Control sender)
        {
            int dialog = sender.Parent != null ? sender.Parent.ID : sender.ID;
            return "ID = " + Number(sender.ID) + ", Name = " + Text(sender.Name) + ", DialogID = " + Number(dialog);
        }

        static string Table(string fields)
        {
            return "EventArgs = {" + fields + "}; ";
        }

        public static string Basic(Control sender)
        {
            return Table(Sender(sender));
        }

        public static string Mouse(Control sender, MouseEventArgs e)
        {
            return Table(Sender(sender) + ", X = " + Number(e.X) + ", Y = " + Number(e.Y) + ", Button = " + Text(e.Button.ToString())
                + ", Clicks = " + Number(e.Clicks) + ", Delta = " + Number(e.Delta));
        }

        public static string Key(Control sender, KeyEventArgs e)
        {
            return Table(Sender(sender) + ", Key = " + Text(e.KeyCode.ToString()) + ", KeyValue = " + Number(e.KeyValue)
                + ", Shift = " + Flag(e.Shift) + ", Control = " + Flag(e.Control) + ", Alt = " + Flag(e.Alt));
        }

        public static string KeyPress(Control sender, KeyPressEventArgs e)
        {
            return Table(Sender(sender) + ", Char = " + Text(e.KeyChar.ToString()));
        }
    }
}
