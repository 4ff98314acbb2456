/*
 * Holds the editor's appearance and build choices as public static fields, with defaults set when
 * each class is first used. Any code may read or overwrite them, and every later reader sees the
 * change. Style covers the colours and a few flags for each area of the window, and SettingsBuild
 * covers the build step. Neither class has methods, so nothing here checks a value or announces a
 * change.
 */
using System.Drawing;

namespace LESprite.StyleSettings
{
    /// <summary>
    /// The colours and flags of the editor's look, kept in the application settings file.
    /// </summary>
    public static class Style
    {
        /// <summary>
        /// Most window colours start from SystemColors, so they follow the Windows theme instead of
        /// a fixed palette.
        /// </summary>
        public static Color FormBackgroundColor = SystemColors.Control;
        public static Color FormFontColor = SystemColors.ControlText;
        public static Color DialogFooterBGColor = SystemColors.Control;
        public static Color DialogHeaderColor = SystemColors.ActiveCaption;
        public static Color DialogHeaderFontColor = SystemColors.ActiveCaptionText;
        public static Color DialogHeaderLineColor = SystemColors.ControlDark;
        public static Color ButtonColor = SystemColors.Control;
        public static Color ButtonFontColor = SystemColors.ControlText;
        public static Color RibbonColor = SystemColors.Control;
        public static Color RibbonHighlightColor = SystemColors.Highlight;
        public static Color RibbonFontColor = SystemColors.ControlText;
        public static Color StatusBarColor = SystemColors.Control;
        public static Color StatusBarFontColor = SystemColors.ControlText;
        /// <summary>
        /// The render area and the palette start black with a gray grid, whatever the theme.
        /// </summary>
        public static Color RenderAreaColor = Color.Black;
        public static Color RenderAreaGridColor = Color.Gray;
        /// <summary>
        /// Unset, so false by default.
        /// </summary>
        public static bool RenderAreaFade;
        public static Color PaletteColor = Color.Black;
        public static Color PaletteGridColor = Color.Gray;
        public static bool ShowTilesetGrid = true;
        public static Color PropertyGridSplitterColor = SystemColors.Control;
        public static Color PropertyGridLineColor = SystemColors.InactiveBorder;
        public static Color PropertyGridBGColor = SystemColors.Window;
        public static Color PropertyGridFontColor = SystemColors.WindowText;
        public static Color PropertyGridHelpBGColor = SystemColors.Control;
        public static Color PropertyGridHelpFontColor = SystemColors.ControlText;
        public static bool PropertyGridShowHelp = true;
        /// <summary>
        /// Unlike most fields, the script editor colours are fixed and ignore the system theme.
        /// </summary>
        public static Color ScriptEditorBGColor = Color.White;
        public static Color ScriptEditorFontColor = Color.Black;
        public static Color ScriptEditorStringFontColor = Color.Brown;
        public static Color ScriptEditorCommandsFontColor = Color.Blue;
        public static Color ScriptEditorClassFontColor = Color.Teal;
        public static Color ScriptEditorCommentsFontColor = Color.Green;
        public static Color GroupBoxTitleBGColor = SystemColors.Control;
        public static Color GroupBoxTitleFontColor = SystemColors.ControlText;
        public static Color GroupBoxBGColor = SystemColors.Control;
        public static Color GroupBoxFontColor = SystemColors.ControlText;
    }

    /// <summary>
    /// How the editor builds a game: the output folder and what to do after.
    /// </summary>
    public static class SettingsBuild
    {
        public static string Folder = "";
        public static bool ShowFolderAfter = true;
        /// <summary>
        /// Execute and Exit are false until set, and ShowFolderAfter is the only build flag on by
        /// default.
        /// </summary>
        public static bool Execute;
        public static bool Exit;
    }
}
