/*
 * Drives the in-game GUI end to end. Each test runs a start script that builds controls in dialog
 * d and records results with rec. A step callback, called on the engine's timer, then sends window
 * messages and runs more Lua in the live engine. Run returns the lines of result.txt in order, and
 * each test compares them with the expected sequence; some also read dialog objects or drawing
 * fonts directly. Coordinates given to Click are relative to d's content.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common;
using Common.UI;
using Microsoft.Xna.Framework.Input;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using WM = Common.NativeMethods.WindowMessage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The in-game GUI as a game's start script uses it: the Lua UI object (Engine.Interface) in
    /// the running engine, and input sent to the game window as the window messages Windows sends.
    /// </summary>
    public class GuiTests
    {
        /// <summary>
        /// Runs the engine with the Lua as start script, after rec(value) (a line to result.txt),
        /// F() (font arguments) and dialog d (content at 10,40); step then acts on the running
        /// engine each 50 ms until it returns true. Gives back the lines written.
        /// </summary>
        static string[] Run(string lua, Func<int, bool> step = null)
        {
            // The preamble puts d at 10,20 with a 20-pixel caption, so its content starts at
            // window 10,40, the offset Click adds. started.txt is written last, so once it exists
            // every line of the test's Lua has run.
            EngineRun.MakeGame("Scripting_RegisterClass('UI')\n" +
                "function rec(s) local f = io.open('result.txt', 'a') f:write(tostring(s) .. '\\n') f:close() end\n" +
                "function F() return 'Arial', 12, false, false, -1 end\n" +
                "d = UI.AddDialog('menu', 10, 20, 400, 300, false, -1, -1, -1, -1, 20, -16777216, 'Menu', -1, false, true, true, true, true, 'Arial', 12, false, false)\n" +
                lua + "\nlocal f = io.open('started.txt', 'w') f:close()\n");
            // A 16x16 picture for the tests that load pic.png from Media.
            using (Bitmap picture = new Bitmap(16, 16))
                picture.Save(Path.Combine(EngineRun.Folder, "Media", "pic.png"));
            int tick = 0;
            bool done = false;
            // step only sees ticks from 0 once the start script has finished; once it returns
            // true, done stays true and step is not called again while the window closes.
            int code = EngineRun.Start(() => File.Exists(Path.Combine(EngineRun.Folder, "started.txt")) && (done = done || step == null || step(tick++)));
            // A failing script line is written to Errors.log, so the log must be empty before the
            // recorded lines are compared.
            Assert.Equal("", EngineRun.Errors());
            Assert.Equal(0, code);
            string result = Path.Combine(EngineRun.Folder, "result.txt");
            return File.Exists(result) ? File.ReadAllLines(result) : new string[0];
        }

        static void Lua(string script)
        {
            // Runs on the timer tick of the engine's thread, so it shares the Lua state and the
            // globals (d, rec, the control ids) the start script left.
            Engine.Scripting.DoString(script);
        }

        /// <summary>
        /// Control.WndProc is protected; calling it through reflection hands a message straight to
        /// the game window's handler.
        /// </summary>
        static readonly MethodInfo wndProc = typeof(System.Windows.Forms.Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        static void Send(WM msg, int wParam, int x = 0, int y = 0)
        {
            Form window = Engine.Framework.WindowForm;
            // lParam packs y in the high word and x in the low word, as Windows does for mouse
            // messages; Click(50,20) sends x 60, y 60, that is (60<<16)|60. The call is
            // synchronous, so the next Lua line sees its effect.
            wndProc.Invoke(window, new object[] { Message.Create(window.Handle, (int)msg, (IntPtr)wParam, (IntPtr)((y << 16) | (x & 0xFFFF))) });
        }

        static void Click(int x, int y)
        {
            // Moving first lets the control under the pointer take hover before the press; wParam
            // 1 on the down message marks the left button as held.
            Send(WM.MouseMove, 0, x + 10, y + 40);
            Send(WM.LeftButtonDown, 1, x + 10, y + 40);
            Send(WM.LeftButtonUp, 0, x + 10, y + 40);
        }

        static void Key(Keys key)
        {
            // The key code travels as wParam, as Windows sends it for key messages.
            Send(WM.KeyDown, (int)key);
            Send(WM.KeyUp, (int)key);
        }

        /// <summary>
        /// Dialogs[0] is d, the dialog the preamble adds first; the first test reorders the dialogs
        /// but leaves d back at index 0 before reading D.
        /// </summary>
        static Common.UI.Dialog D { get { return Engine.Interface.Dialogs[0]; } }

        [Fact]
        public void DialogsAreMadeFoundArrangedStyledAndDrawn()
        {
            Directory.CreateDirectory(Path.Combine(EngineRun.Folder, "Media"));
            // A single Button element line gives a texture color that only dialog e, made from
            // this style file, should carry.
            File.WriteAllText(Path.Combine(EngineRun.Folder, "Media", "style.txt"), "element Button 0 0 0 16 16 FF102030 FF000000\n");
            Size window = Size.Empty;
            int primitives = 0;
            Microsoft.DirectX.Direct3D.Font caption = null;
            string[] lines = Run(
                "e = UI.AddDialogWithStyle(0, 0, 50, 50, 'style.txt')\n" +
                "f = UI.AddDialog('menu', 0, 0, 100, 100, false, -1, -1, -1, -1, 0, 0, '', -1, false, true, true, true, false, 'Arial', 12, false, false)\n" +
                "rec(UI.DialogIndexFromName('menu0') .. ' ' .. UI.DialogIndexFromID(e) .. ' ' .. UI.DialogIndexFromID(-5))\n" +
                "UI.SetDialogVisible(d, false) UI.SetDialogEnable(d, false)\n" +
                "rec(tostring(UI.GetDialogVisible(d)) .. ' ' .. tostring(UI.GetDialogEnable(d)))\n" +
                "UI.SetDialogVisible(d, true) UI.SetDialogEnable(d, true)\n" +
                "UI.SetDialogLocation(d, 15, 25) UI.SetDialogSize(d, 320, 220) rec(UI.GetDialogLocation(d) .. ' ' .. UI.GetDialogSize(d))\n" +
                "UI.DialogCenter(d) rec(UI.GetDialogLocation(d))\n" +
                "UI.DialogHAlign(d, 'right') UI.DialogVAlign(d, 'bottom') rec(UI.GetDialogLocation(d))\n" +
                "UI.SetDialogCaption(d, 'Title', -65536, 30) rec(UI.GetDialogCaptionText(d))\n" +
                "UI.SetDialogColors(d, -65536, -16711936, -16776961, -1) UI.SetDialogColor(f, -16776961)\n" +
                "UI.SetDialogFontColor(f, -65536) rec(UI.GetDialogFontColor(f))\n" +
                "UI.SetDialogFont(d, 'Courier New', 14)\n" +
                "UI.DialogBringToFront(d) rec(UI.DialogIndexFromID(d)) UI.DialogSendToBack(d) rec(UI.DialogIndexFromID(d))\n" +
                "UI.RemoveDialog(f) UI.RemoveDialog(-5)\n" +
                "UI.SetDialogFocus(e, UI.AddButton('b', e, 'Go', 0, 0, 40, 20, 0, 0, 0, 0, false, 'Arial', 11, false, false, -1))",
                tick =>
                {
                    // Read while the engine runs, since the client size and the draw counts exist
                    // only then.
                    window = Engine.Framework.Window.ClientSize;
                    primitives = Engine.Framework.Device.UserPrimitiveCount;
                    // The font of d's caption (its button's, in e, is another).
                    DialogResourceManager resources = DialogResourceManager.GetGlobalInstance();
                    // AddFont with the caption's face and size gives the index of the font the
                    // caption draws with; its LastText and LastRectangle keep its last draw.
                    caption = resources.GetFontNode(resources.AddFont(D.CaptionFont.Name, (uint)D.CaptionFont.Size, Microsoft.DirectX.Direct3D.FontWeight.Normal, false)).Font;
                    // Several ticks pass, so the dialogs are drawn with every setting in place.
                    return tick > 3;
                });

            // Trace: the second 'menu' dialog is found as 'menu0' at index 2, e at 1, and the
            // unknown id -5 gives -1. Centring a 320x220 dialog puts its corner at half the client
            // size less 160,110, and right/bottom alignment at the client size less 320,220.
            // Bringing d to the front makes it index 2 of three, and sending it back makes it 0.
            Assert.Equal(new[] { "2 1 -1", "false false", "15,25 320,220",
                (window.Width / 2 - 160) + "," + (window.Height / 2 - 110),
                (window.Width - 320) + "," + (window.Height - 220), "Title", "-65536", "2", "0" }, lines);
            Common.UI.Dialog e = Engine.Interface.Dialogs[1];
            // RemoveDialog(f) removed one dialog, and RemoveDialog(-5), an unknown id, removed
            // none and logged no error.
            Assert.Equal(2, Engine.Interface.Dialogs.Count);
            Assert.Equal(30, D.CaptionHeight);
            // The caption text is centred in the caption's 30 pixels.
            Assert.Equal("Title", caption.LastText);
            Assert.InRange(caption.LastRectangle.Y + caption.LastRectangle.Height / 2 - D.Location.Y, 14, 16);
            Assert.Equal(Color.Red.ToArgb(), D.CaptionFontColor.ToArgb());
            // SetDialogColors takes the corners as top-left, top-right, bottom-left, bottom-right,
            // here red, lime, blue and white.
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb(), Color.Blue.ToArgb(), Color.White.ToArgb() },
                new[] { D.TopLeftColor.ToArgb(), D.TopRightColor.ToArgb(), D.BottomLeftColor.ToArgb(), D.BottomRightColor.ToArgb() });
            Assert.Equal("Courier New", D.GetFont(0).FaceName);
            // Element 0 of e's button carries the style file's color while d's default button
            // element does not, so a style stays with its dialog.
            Assert.Equal(unchecked((int)0xFF102030), e.GetButton(0)[0].TextureColor.Current.ToArgb());
            Assert.NotEqual(unchecked((int)0xFF102030), D.GetDefaultElement(ControlType.Button, 0).TextureColor.Current.ToArgb());
            // controlFocus is one static field for all dialogs, holding the button SetDialogFocus
            // picked.
            Assert.Same(e.GetButton(0), Common.UI.Dialog.controlFocus);
            Assert.True(primitives > 0);
        }

        [Fact]
        public void DialogsAreDrawnOverThe2DBoardInPlay()
        {
            Microsoft.DirectX.Direct3D.Font caption = null, label = null;
            int from = 0, boardStart = 0, boardDraws = 0;
            Run("Scripting_RegisterClass('Gameboard') function OnEvent() end\n" +
                "l = UI.AddLabel('l', d, 'Hello', 10, 10, 200, 30, 0, 0, 'Arial', 20, false, false, -1)\n" +
                "Gameboard.LoadMap('Maps/first.map')",
                tick =>
                {
                    // Ticks before LoadMap has put the engine in Inplay are skipped; they still
                    // count, so from marks the first in-play tick.
                    if (Engine.CurrentState != Engine.State.Inplay)
                        return false;
                    if (caption == null)
                    {
                        // What shows from here on is drawn in play.
                        Lua("UI.SetDialogCaption(d, 'Forty', -65536, 40) UI.SetLabelText(d, l, 'Bye')");
                        DialogResourceManager resources = DialogResourceManager.GetGlobalInstance();
                        caption = resources.GetFontNode(resources.AddFont(D.CaptionFont.Name, (uint)D.CaptionFont.Size, Microsoft.DirectX.Direct3D.FontWeight.Normal, false)).Font;
                        // The label's own font node, so its LastText is the label's text alone.
                        label = resources.GetFontNode(D.GetStaticText(0).TextFontNode).Font;
                        boardStart = Engine.batchSprite.BeginCount;
                        from = tick;
                    }
                    // Sprite batches begun since the base show the board being drawn in the same
                    // frames as the dialogs.
                    boardDraws = Engine.batchSprite.BeginCount - boardStart;
                    // Five more ticks leave time for frames drawn with the new texts.
                    return tick > from + 5;
                });
            Assert.Equal("Forty", caption.LastText);
            Assert.Equal("Bye", label.LastText);
            Assert.True(boardDraws > 0);
        }

        [Fact]
        public void ButtonsKeepWhatIsSetAndRunTheirScripts()
        {
            string[] lines = Run(
                "b = UI.AddButton('b', d, 'Go', 10, 10, 80, 30, 0, 0, 0, 0, false, F())\n" +
                "UI.SetButtonLocation(d, b, 20, 30) UI.SetButtonSize(d, b, 90, 40) UI.SetButtonText(d, b, 'Stop')\n" +
                "rec(UI.GetButtonLocation(d, b) .. ' ' .. UI.GetButtonSize(d, b) .. ' ' .. UI.GetButtonText(d, b))\n" +
                "UI.SetButtonClickEvent(d, b, \"rec('click')\") UI.SetButtonMouseEnterEvent(d, b, \"rec('enter')\")\n" +
                "UI.SetEvents(d, b, '', \"rec('down')\", '', '', \"rec('leave')\")\n" +
                "UI.InvokeButtonMouseEnterEvent(d, b) UI.InvokeButtonMouseDownEvent(d, b) UI.InvokeButtonMouseUpEvent(d, b) UI.InvokeButtonMouseLeaveEvent(d, b)\n" +
                "UI.SetHotKey(d, b, 112) UI.SetButtonPicture(d, b, 0, 0, 16, 16, 'pic.png')\n" +
                "UI.SetControlVisible(d, b, false) rec(UI.GetControlVisible(d, b)) UI.SetControlVisible(d, b, true)\n" +
                "UI.SetControlLocation(d, b, 5, 6) UI.SetControlSize(d, b, 70, 20) rec(UI.GetControlLocation(d, b) .. ' ' .. UI.GetControlSize(d, b))",
                tick =>
                {
                    // SetHotKey gave b key code 112, the value of Keys.F1, so this press runs the
                    // down and click scripts; once the button is disabled, the same press runs
                    // neither.
                    Key(Keys.F1);
                    Lua("UI.SetControlEnable(d, b, false)");
                    Key(Keys.F1);
                    // GetObject gives nil for the removed button's name.
                    Lua("UI.RemoveButton(d, b) rec(UI.GetObject('b'))");
                    return true;
                });
            // InvokeButtonMouseUpEvent runs the click script, so the four invokes give enter,
            // down, click, leave in that order.
            Assert.Equal(new[] { "20,30 90,40 Stop", "enter", "down", "click", "leave", "false", "5,6 70,20", "down", "click", "nil" }, lines);
        }

        [Fact]
        public void LabelsKeepWhatIsSetAndAreDrawn()
        {
            string drawn = null;
            string[] lines = Run(
                "l = UI.AddLabel('l', d, 'Hello', 10, 10, 200, 30, 0, 0, 'Arial', 20, false, false, -16777216)\n" +
                "UI.SetLabelText(d, l, 'Bye') rec(UI.GetLabelText(d, l) .. ' ' .. UI.GetText(d, l))\n" +
                "UI.SetLabelLocation(d, l, 3, 4) UI.SetLabelSize(d, l, 50, 60) rec(UI.GetLabelLocation(d, l) .. ' ' .. UI.GetLabelSize(d, l))\n" +
                "UI.SetLabelAlign(d, l, 'center') UI.SetLabelTag(d, l, 'tag') rec(UI.GetLabelAlign(d, l) .. ' ' .. UI.GetLabelTag(d, l))\n" +
                "UI.SetLabelFontColor(d, l, -65536)\n" +
                "m = UI.AddLabel('m', d, 'Other', 10, 10, 200, 30, 0, 0, F()) UI.RemoveLabel(d, m) rec(UI.GetObject('m'))",
                tick =>
                {
                    // Read on every tick, before the translation below, so drawn keeps the text
                    // and color last drawn for 'Bye'.
                    Microsoft.DirectX.Direct3D.Font font = DialogResourceManager.GetGlobalInstance().GetFontNode(D.GetStaticText(0).TextFontNode).Font;
                    drawn = font.LastText + " " + font.LastColor;
                    // The first ticks only let the label be drawn.
                    if (tick < 3) return false;
                    // A translation is shown as it is, even where it is a key of the table too.
                    using (TestFolder dir = new TestFolder())
                    {
                        dir.File("en.xml", "<Lang><L name=\"@Title\">Back</L><L name=\"Back\">Zur\u00fcck</L></Lang>");
                        Common.Setting.App.Lang = new Language.Lang();
                        Common.Setting.App.Lang.ReadValues(dir.Path, "en");
                        Lua("UI.SetLabelText(d, l, '@Title') rec(UI.GetLabelText(d, l))");
                        // A fresh Lang is put back, so later tests see no translations.
                        Common.Setting.App.Lang = new Language.Lang();
                    }
                    return true;
                });
            // 'center' reads back as 'Center', and label m, added then removed, is no longer found
            // by name.
            Assert.Equal(new[] { "Bye Bye", "3,4 50,60", "Center tag", "nil", "Back" }, lines);
            // The -65536 passed to SetLabelFontColor is Color.Red's ARGB value.
            Assert.Equal("Bye " + Color.Red.ToArgb(), drawn);
        }

        [Fact]
        public void CheckBoxesKeepWhatIsSetAndRunTheirScriptsOnAClick()
        {
            string[] lines = Run(
                "c = UI.AddCheckBox('c', d, 'Check', 10, 10, 100, 20, true, 0, 0, F())\n" +
                "rec(UI.GetCheckBoxChecked(d, c)) UI.SetCheckBoxCheck(d, c, false) rec(UI.GetCheckBoxChecked(d, c))\n" +
                "UI.SetCheckBoxChangedEvent(d, c, \"rec('changed')\") UI.SetCheckBoxClickEvent(d, c, \"rec('click')\")\n" +
                "UI.SetEventsChecked(d, c, '', '', '', '', '', '', \"rec('checked')\", \"rec('unchecked')\")",
                tick =>
                {
                    // Point 15,20 in d's content is window 25,60, inside the box at 10,10 sized
                    // 100x20.
                    Click(15, 20);
                    Lua("rec(UI.GetCheckBoxChecked(d, c))");
                    Click(15, 20);
                    Lua("UI.RemoveCheckBox(d, c) rec(UI.GetObject('c'))");
                    return true;
                });
            // Each click records changed, then checked or unchecked for the new state, then click.
            Assert.Equal(new[] { "true", "false", "changed", "checked", "click", "true", "changed", "unchecked", "click", "nil" }, lines);
        }

        [Fact]
        public void ComboBoxesKeepTheirItemsAndSelectionAndRunTheChangeScriptOnAPick()
        {
            string[] lines = Run(
                "m = UI.AddComboBox('m', d, 10, 10, 100, 20, 0, 0, F())\n" +
                "UI.AddComboBoxItem(d, m, 'One', 'first') UI.AddComboBoxItem(d, m, 'Two', 'second')\n" +
                "rec(UI.ComboBoxItemCount(d, m) .. ' ' .. tostring(UI.ComboBoxContains(d, m, 'Two')) .. ' ' .. UI.GetComboBoxSelectedItem(d, m))\n" +
                "UI.SetComboBoxSelectedItem(d, m, 1) rec(UI.GetComboBoxSelectedItem(d, m))\n" +
                "UI.SetComboBoxSelectedItem(d, m, 'first') rec(UI.GetComboBoxSelectedItem(d, m))\n" +
                "UI.SetComboBoxChangedEvent(d, m, \"rec('changed ' .. UI.GetComboBoxSelectedItem(d, m))\")",
                tick =>
                {
                    // The first click opens the list under the box; the second, 40 pixels lower,
                    // picks the item whose value is 'second', which runs the change script.
                    Click(50, 20);
                    Click(50, 60);
                    // Clearing leaves 0 items before the box is removed.
                    Lua("UI.ClearComboBox(d, m) rec(UI.ComboBoxItemCount(d, m)) UI.RemoveComboBox(d, m) rec(UI.GetObject('m'))");
                    return true;
                });
            // GetComboBoxSelectedItem gives the item's second value ('first', 'second'), and
            // SetComboBoxSelectedItem takes either an index or that value.
            Assert.Equal(new[] { "2 true first", "second", "first", "changed second", "0", "nil" }, lines);
        }

        [Fact]
        public void TextBoxesKeepTheirTextAndRunTheirScriptsOnTyping()
        {
            string[] lines = Run(
                "t = UI.AddTextBox('t', d, 'abc', 10, 10, 100, 20, 0, 0, F())\n" +
                "UI.SetTextBoxText(d, t, 'hello world') UI.SetTextboxMaxLength(d, t, 5) UI.SetTextBoxTag(d, t, 'tag')\n" +
                "rec(UI.GetTextBoxText(d, t) .. ' ' .. UI.GetTextBoxTag(d, t))\n" +
                "UI.SetTextBoxChangedEvent(d, t, 'rec(1)') UI.SetTextBoxChangedEvent(d, t, \"rec('changed ' .. UI.GetTextBoxText(d, t))\") UI.SetTextBoxKeyPressedEvent(d, t, \"rec('key')\")",
                tick =>
                {
                    // The click focuses the box; the backspace that follows turns 'hello' into
                    // 'hell', so the caret sits at the end.
                    Click(95, 20);
                    // With MaxLength 5, 'x' makes 'hellx', and 'y' changes nothing and records
                    // only 'key'.
                    foreach (char c in "\bxy")
                        Send(WM.Character, c);
                    // The window losing focus takes it from the box, and gives it back with its own.
                    Send(WM.KillFocus, 0);
                    Send(WM.Character, 'z');
                    Send(WM.SetFocus, 0);
                    Send(WM.Character, '\b');
                    Lua("UI.RemoveTextBox(d, t) rec(UI.GetObject('t'))");
                    return true;
                });
            // SetTextboxMaxLength(5) cut 'hello world' to 'hello', and the second
            // SetTextBoxChangedEvent replaced the first, so 'rec(1)' never runs; the 'z' typed
            // while focus was away records nothing.
            Assert.Equal(new[] { "hello tag", "changed hell", "key", "changed hellx", "key", "key", "changed hell", "key", "nil" }, lines);
        }

        [Fact]
        public void RadioButtonsCheckOneOfTheirGroupAndRunTheChangeScriptOncePerClick()
        {
            string[] lines = Run(
                "r = {}\n" +
                "for i = 1, 3 do\n" +
                "  r[i] = UI.AddRadioButton('r' .. i, d, i == 3 and 2 or 1, 'R', 10, 30 * i, 100, 20, i ~= 2, 0, 0, F())\n" +
                "  UI.SetRadioButtonChangedEvent(d, r[i], \"rec('changed r\" .. i .. \"')\")\n" +
                "end\n" +
                "function states() rec(tostring(UI.GetRadioButtonChecked(d, r[1])) .. ' ' .. tostring(UI.GetRadioButtonChecked(d, r[2])) .. ' ' .. tostring(UI.GetRadioButtonChecked(d, r[3]))) end\n" +
                "UI.SetRadioButtonChecked(d, r[2], true) states()",
                tick =>
                {
                    // Point 15,40 falls in r1, placed at content 10,30 with height 20.
                    Click(15, 40);
                    Click(15, 40);
                    Lua("states() UI.RemoveRadioButton(d, r[3]) rec(UI.GetObject('r3'))");
                    return true;
                });
            // r1 and r2 share group 1 and r3 is alone in group 2, so checking r2 unchecks only r1.
            // Clicking r1 records one change, and the second click on the already checked r1
            // records none.
            Assert.Equal(new[] { "false true true", "changed r1", "true false true", "nil" }, lines);
        }

        [Fact]
        public void SlidersKeepTheirRangeAndValueAndRunTheChangeScriptOnInput()
        {
            string[] lines = Run(
                "s = UI.AddSlider('s', d, 10, 10, 100, 20, 0, 0, 0, 50, false, 10) rec(UI.GetSliderRange(d, s))\n" +
                "UI.SetSliderRange(d, s, 10, 20) UI.SetSliderValue(d, s, 99) rec(UI.GetSliderRange(d, s) .. ' ' .. UI.GetSliderValue(d, s))\n" +
                "UI.SetSliderChangedEvent(d, s, \"rec('changed ' .. UI.GetSliderValue(d, s))\")",
                tick =>
                {
                    // x 15 is near the left end of the 100-pixel slider, which gives the minimum,
                    // 10.
                    Click(15, 20);
                    // One wheel notch up (WheelDelta in wParam's high word) at window 25,60 over
                    // the slider raises the value by one, and the Right arrow raises it again.
                    Send(WM.MouseWheel, Dialog.WheelDelta << 16, 25, 60);
                    Key(Keys.Right);
                    Lua("UI.RemoveSlider(d, s) rec(UI.GetObject('s'))");
                    return true;
                });
            // SetSliderValue(99) is clamped to the new maximum, 20.
            Assert.Equal(new[] { "0,50", "10,20 20", "changed 10", "changed 11", "changed 12", "nil" }, lines);
        }

        [Fact]
        public void ListBoxesKeepTheirItemsAndSelectionAndRunTheirScriptsOnClicks()
        {
            string[] lines = Run(
                "x = UI.AddListBox('x', d, 10, 10, 100, 80, 0, 0, F()) rec(UI.GetListBoxSelectedItemID(d, x))\n" +
                "UI.AddListBoxItem(d, x, 'apple', 'a') UI.AddListBoxItem(d, x, 'pear', 'p')\n" +
                "UI.SetListBoxSelectedItem(d, x, 1) rec(UI.GetListBoxSelectedItem(d, x) .. ' ' .. UI.GetListBoxSelectedItemID(d, x))\n" +
                "UI.SetEventsChanged(d, x, '', '', '', '', '', \"rec('changed')\")\n" +
                "UI.SetListBoxDoubleClickEvent(d, x, \"rec('double ' .. UI.GetListBoxSelectedItem(d, x))\")",
                tick =>
                {
                    // Point 50,20 is on the first row, 'apple'; the first click selects it and
                    // runs the changed script, and the second, right after, counts as a double
                    // click.
                    Click(50, 20);
                    Click(50, 20);
                    Lua("UI.ListBoxClear(d, x) rec(UI.GetListBoxSelectedItemID(d, x)) UI.RemoveListBox(d, x) rec(UI.GetObject('x'))");
                    return true;
                });
            // An empty or cleared list reports -1 for its selected id; after selecting index 1 the
            // id is 1, while GetListBoxSelectedItem gives the item's text.
            Assert.Equal(new[] { "-1", "pear 1", "changed", "double apple", "-1", "nil" }, lines);
        }

        [Fact]
        public void PicturesShowTheirRegionOrAnimateAndKeepWhatIsSet()
        {
            double frame = 0;
            Rectangle added = Rectangle.Empty;
            string[] lines = Run(
                "p = UI.AddPictureArea('p', d, 10, 10, 32, 32, 2, 3, 8, 9, 'pic.png', 0, 0, 0, 1, 0, 1, false, -1)\n" +
                "UI.SetPictureAreaLocation(d, p, 7, 8) UI.SetPictureAreaSize(d, p, 40, 41) rec(UI.GetPictureAreaLocation(d, p) .. ' ' .. UI.GetPictureAreaSize(d, p))\n" +
                "UI.SetPictureColor(d, p, -65536) UI.SetPictureRotation(d, p, 1.5) UI.SetPictureAxis(d, p, 4, 5)\n" +
                "rec(UI.GetPictureColor(d, p) .. ' ' .. UI.GetPictureRotation(d, p) .. ' ' .. UI.GetPictureAxis(d, p))\n" +
                "q = UI.AddPictureArea('q', d, 60, 10, 32, 32, 0, 4, 4, 4, 'pic.png', 0, 0, 0, 4, 0, 1, true, -1)",
                tick =>
                {
                    // On the first tick p's region is still the one AddPictureArea gave, so it is
                    // read before SetPictureImage changes it.
                    if (tick == 0)
                    {
                        added = Region(D.GetPictureArea(0).Texture);
                        Lua("UI.SetPictureImage(d, p, 'pic.png', 0, 6, 7, 1, 4, 1, 0, 1, false)");
                    }
                    // q was added with animation on; the step ends once its frame has moved, or
                    // after 21 ticks.
                    frame = D.GetPictureArea(1).Texture.currentFrame;
                    return frame > 0 || tick > 20;
                });
            Assert.Equal(new[] { "7,8 40,41", "-65536 1.5 4,5" }, lines);
            // x, y, w, h from AddPictureArea; w, h, x, y from SetPictureImage.
            Assert.Equal(new Rectangle(2, 3, 8, 9), added);
            Assert.Equal(new Rectangle(1, 4, 6, 7), Region(D.GetPictureArea(0).Texture));
            Assert.True(frame > 0);
        }

        static Rectangle Region(LESprite.Animated texture)
        {
            // Reads the sprite's numRows, numColumns, Width and Height fields in that order as X,
            // Y, width and height.
            return new Rectangle(texture.numRows, texture.numColumns, texture.Width, texture.Height);
        }

        [Fact]
        public void WindowInputReachesTheTopDialogsControlAndRunsItsScriptOnce()
        {
            string[] lines = Run(
                "b = UI.AddButton('b', d, 'Go', 10, 10, 100, 30, 0, 0, 0, 0, false, F())\n" +
                "UI.SetButtonClickEvent(d, b, \"rec('click d')\") UI.SetButtonMouseEnterEvent(d, b, \"rec('enter')\")\n" +
                "top = UI.AddDialog('top', 200, 20, 100, 100, false, -1, -1, -1, -1, 20, 0, '', -1, false, true, true, true, false, 'Arial', 12, false, false)\n" +
                "UI.SetButtonClickEvent(top, UI.AddButton('t', top, 'Top', 0, 0, 100, 60, 0, 0, 0, 0, false, F()), \"rec('click top')\")",
                tick =>
                {
                    // Window 30,50 is on b's top edge (b spans x 20 to 120 and y 50 to 80), so it
                    // runs b's enter script.
                    Send(WM.MouseMove, 0, 30, 50);
                    Click(50, 20);
                    // Window 250,60 lies in both d and top; top, the front dialog, takes the
                    // click, and d's script does not run.
                    Click(240, 20);
                    Lua("UI.SetDialogVisible(top, false)");
                    // With top hidden, the same click reaches d, where no control sits at that
                    // point.
                    Click(240, 20);
                    // Dragging d by its caption.
                    Send(WM.LeftButtonDown, 1, 30, 30);
                    // The press at 30,30 is in d's caption (y 20 to 40); moving 50 right and 60
                    // down takes d from 10,20 to 60,80.
                    Send(WM.MouseMove, 1, 80, 90);
                    Send(WM.LeftButtonUp, 0, 80, 90);
                    Lua("rec(UI.GetDialogLocation(d))");
                    return true;
                });
            Assert.Equal(new[] { "enter", "click d", "click top", "60,80" }, lines);
        }

        [Fact]
        public void ActionKeysRunTheirScriptsOncePerPressUnlessTurbo()
        {
            string[] lines = Run(
                "UI.AddActionKey(d, \"rec('F2 down')\", \"rec('F2 up')\", 113, false)\n" +
                "UI.AddActionKey(d, \"rec('F3 down')\", \"rec('F3 up')\", 114, true)",
                tick =>
                {
                    foreach (Keys key in new[] { Keys.F2, Keys.F3 })
                    {
                        // Two KeyDowns without a KeyUp act as a held key: F2 (code 113, not turbo)
                        // runs its down script once, and F3 (code 114, turbo) runs it on each
                        // KeyDown.
                        Send(WM.KeyDown, (int)key);
                        Send(WM.KeyDown, (int)key);
                        Send(WM.KeyUp, (int)key);
                    }
                    // The last key is F3, giving 'F3 114'.
                    Lua("rec(UI.GetDialogLastKeyPressedName(d) .. ' ' .. UI.GetDialogLastKeyPressedID(d))");
                    return true;
                });
            Assert.Equal(new[] { "F2 down", "F2 up", "F3 down", "F3 down", "F3 up", "F3 114" }, lines);
        }

        /// <summary>A poll of a connected pad, as FrmMain.Update makes it, then a window message.</summary>
        static void Pad(ButtonState a, ButtonState b, float rightTrigger)
        {
            GamePadButtons buttons = new GamePadButtons { A = a, B = b };
            Engine.Interface.MsgControllerProc(new GamePadState(true, new GamePadThumbSticks(), new GamePadTriggers(0, rightTrigger), buttons, new GamePadDPad()));
            // Point 5,5 is left of d, which starts at x 10, so the message reaches no control.
            Send(WM.MouseMove, 0, 5, 5);
        }

        [Fact]
        public void TheStandInPadIsNotConnectedAndAPadsButtonsReachControllersAndTheFocusedTextBox()
        {
            string[] lines = Run(
                "UI.SetVibration(1, 1) rec(tostring(UI.IsConnected()) .. ' ' .. UI.ThumbLeftX() .. ' ' .. UI.ThumbRightLenght() .. ' ' .. UI.ThumbLeftRad())\n" +
                "a = UI.AddActionController(d, \"rec('A down')\", \"rec('A up')\", 0)\n" +
                "UI.SetActionControllerButtonDownEvent(d, a, \"rec('A pressed')\") UI.SetActionControllerButtonUpEvent(d, a, \"rec('A released')\")\n" +
                "UI.AddActionController(d, \"rec('trigger ' .. TriggerRight)\", \"rec('trigger up')\", 16)\n" +
                "t = UI.AddTextBox('t', d, '', 10, 10, 100, 20, 0, 0, F())\n" +
                "UI.SetTextBoxControllerPressedEvent(d, t, \"rec('B on text')\")",
                tick =>
                {
                    // The thread now uses a culture with a decimal comma, yet the trigger line
                    // still reads 0.5.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    Pad(ButtonState.Pressed, ButtonState.Released, 0);
                    Send(WM.MouseMove, 0, 5, 6);
                    Lua("rec(UI.GetDialogLastControllerButtonPressedName(d))");
                    Pad(ButtonState.Pressed, ButtonState.Released, 0);
                    Pad(ButtonState.Released, ButtonState.Released, 0);
                    Pad(ButtonState.Released, ButtonState.Released, 0.5f);
                    Pad(ButtonState.Released, ButtonState.Released, 0.5f);
                    Lua("rec('held')");
                    Pad(ButtonState.Released, ButtonState.Released, 0);
                    Click(50, 20);
                    Pad(ButtonState.Released, ButtonState.Pressed, 0);
                    Send(WM.MouseMove, 0, 5, 6);
                    return true;
                });
            // The button-down and button-up setters replaced 'A down' and 'A up'. A held A or a
            // held trigger fires once, and releasing it runs the up script. B runs the text box's
            // script once the click has focused it.
            Assert.Equal(new[] { "false 0.0 0.0 0.0", "A pressed", "A", "A released", "trigger 0.5", "held", "trigger up", "B on text" }, lines);
        }

        [Fact]
        public void ArrowKeysMoveTheFocusThroughTheControlsAndNotPastTheLast()
        {
            Keys[] presses = { Keys.Down, Keys.Down, Keys.Down, Keys.Up };
            string[] lines = Run(
                "UI.AddLabel('l', d, 'Pick', 10, 10, 100, 20, 0, 0, F())\n" +
                "for i = 0, 2 do UI.SetButtonClickEvent(d, UI.AddButton('b' .. i, d, 'B', 10, 40 * i + 40, 100, 30, 0, 0, 0, i, false, F()), 'rec(' .. i .. ')') end\n" +
                "UI.SetDialogFocus(d, 1)",
                tick =>
                {
                    // Each arrow is held for several frames, then Space clicks the focused button.
                    Keys arrow = presses[tick / 5];
                    // Ticks 0-4 press Down, 5-9 Down, 10-14 Down and 15-19 Up; the run ends at
                    // tick 19.
                    if (tick % 5 == 0)
                        Send(WM.KeyDown, (int)arrow);
                    else if (tick % 5 == 4)
                    {
                        Send(WM.KeyUp, (int)arrow);
                        Key(Keys.Space);
                    }
                    return tick == 5 * presses.Length - 1;
                });
            // Focus index 1 is b0, since the label is index 0. Down moves to b1 and then to b2, a
            // third Down stays on b2, and Up returns to b1.
            Assert.Equal(new[] { "1", "2", "2", "1" }, lines);
        }
    }
}
