/*
 * Supplies the property-grid editors for text, Lua scripts and picture textures. TextPrompt.Show
 * builds a modal window with a text box and OK/Cancel buttons and returns the edited text, or null
 * on cancel. The script and label-text editors pass that result back, or keep the old value when
 * it is null. AnimatedTileEditor instead opens a file dialog, starting in a project folder named
 * by the property's OfdParams attribute. It returns a new LESprite.Animated made from the chosen
 * file and sized to that image.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.DirectX.Direct3D;

namespace Common.UI
{
    /// <summary>A small window to edit a text in, for the property-grid editors.</summary>
    internal static class TextPrompt
    {
        /// <summary>The edited text, or null when the window was cancelled.</summary>
        public static string Show(IServiceProvider provider, string title, string text, bool multiline)
        {
            using (Form form = new Form())
            using (TextBox box = new TextBox())
            using (System.Windows.Forms.Button ok = new System.Windows.Forms.Button())
            using (System.Windows.Forms.Button cancel = new System.Windows.Forms.Button())
            {
                form.Text = title;
                form.StartPosition = FormStartPosition.CenterParent;
                // Multiline windows get room to write in; a single line gets a 70-pixel strip,
                // just enough for one box row above the buttons.
                form.ClientSize = multiline ? new Size(480, 300) : new Size(360, 70);
                form.MinimizeBox = form.MaximizeBox = false;
                form.ShowInTaskbar = false;

                box.Multiline = multiline;
                box.AcceptsReturn = multiline;
                box.AcceptsTab = multiline;
                box.ScrollBars = multiline ? ScrollBars.Both : ScrollBars.None;
                box.WordWrap = false;
                box.Text = text ?? string.Empty;
                // The box leaves 50 pixels below it for the buttons. Example: 480x300 gives a
                // 464x250 box at (8,8), and the buttons sit 34 pixels from the bottom, 26 tall,
                // leaving an 8-pixel margin.
                box.SetBounds(8, 8, form.ClientSize.Width - 16, form.ClientSize.Height - 50);
                box.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                // Each button is 76 wide. At width 480, OK spans 312 to 388 and Cancel spans 396
                // to 472, leaving 8-pixel gaps.
                ok.SetBounds(form.ClientSize.Width - 168, form.ClientSize.Height - 34, 76, 26);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(form.ClientSize.Width - 84, form.ClientSize.Height - 34, 76, 26);
                ok.Anchor = cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

                form.Controls.AddRange(new System.Windows.Forms.Control[] { box, ok, cancel });
                // With several lines, Enter must insert a line break, so only a single-line window
                // lets Enter confirm.
                form.AcceptButton = multiline ? null : ok;
                form.CancelButton = cancel;

                // The grid's editor service shows the window over the grid. With no provider or no
                // service, a plain ShowDialog is used instead.
                IWindowsFormsEditorService service = provider == null ? null
                    : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
                // Returning null on cancel lets callers fall back to the old value with ??.
                return result == DialogResult.OK ? box.Text : null;
            }
        }
    }
}

namespace DRALETEC.Common
{
    /// <summary>Property-grid editor of a dialog's or control's Lua event script.</summary>
    public class UIEventWireUp : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The window's title is the property's display name, or "Script" when the context
            // carries no descriptor.
            string title = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.DisplayName : "Script";
            // A value that is not a string opens an empty box. Cancelling returns the original
            // value unchanged.
            return global::Common.UI.TextPrompt.Show(provider, title, value as string, true) ?? value;
        }
    }

    /// <summary>Property-grid editor of a label's text, with room for several lines.</summary>
    public class TextEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return global::Common.UI.TextPrompt.Show(provider, "Text", value as string, true) ?? value;
        }
    }
}

namespace HelperPropertiesGrid
{
    /// <summary>
    /// Property-grid editor of a picture's texture: picks an image file and gives a
    /// one-frame LESprite.Animated of the whole image.
    /// The OfdParams attribute is PathEditor's: its filter ("" for the usual image files), title and
    /// starting folder (in the project).
    /// </summary>
    public class AnimatedTileEditor : PathEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            OfdParamsAttribute settings = context != null && context.PropertyDescriptor != null
                ? (OfdParamsAttribute)context.PropertyDescriptor.Attributes[typeof(OfdParamsAttribute)] : null;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // An empty filter in the attribute means the usual image files, followed by All
                // files.
                dialog.Filter = settings != null && settings.Filter.Length > 0 ? settings.Filter
                    : "Images (*.png;*.bmp;*.jpg;*.gif;*.tga;*.dds)|*.png;*.bmp;*.jpg;*.gif;*.tga;*.dds|All files (*.*)|*.*";
                dialog.Title = settings != null ? settings.Title : "Texture";
                if (settings != null)
                {
                    // The folder is the project path plus the project name, joined with the
                    // attribute's folder. When it does not exist, the dialog keeps its own
                    // starting folder.
                    string folder = Path.Combine(global::Common.EditorClass.ProjectPath + global::Common.Engine.ProjectName, settings.Folder);
                    if (Directory.Exists(folder))
                        dialog.InitialDirectory = folder;
                }
                // Returning the unchanged value leaves the property as it was.
                if (dialog.ShowDialog() != DialogResult.OK)
                    return value;

                // With no framework the device passed is null.
                Device device = global::Common.Engine.Framework != null ? global::Common.Engine.Framework.Device : null;
                LESprite.Animated picture = new LESprite.Animated(device, string.Empty, dialog.FileName, true);
                // Width and Height come from the image file's own pixel size, so the picture
                // covers the whole image.
                ImageInformation info = TextureLoader.ImageInformationFromFile(dialog.FileName);
                picture.Width = info.Width;
                picture.Height = info.Height;
                return picture;
            }
        }
    }
}
