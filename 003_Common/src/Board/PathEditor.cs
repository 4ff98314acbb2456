using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;

namespace HelperPropertiesGrid
{
    /// <summary>
    /// Picks a file for a text property in a property grid. The property's OfdParams attribute
    /// gives the file filter, the dialog title and the project folder the file belongs in; a file
    /// picked elsewhere is copied there. The value is the bare file name.
    /// </summary>
    public class PathEditor : UITypeEditor
    {
        [AttributeUsage(AttributeTargets.Property)]
        public sealed class OfdParamsAttribute : Attribute
        {
            public OfdParamsAttribute(string filter, string title, string folder)
            {
                Filter = filter;
                Title = title;
                Folder = folder;
            }

            public string Filter { get; private set; }
            public string Title { get; private set; }
            /// <summary>
            /// The folder under the project, e.g. "Media\Sound".
            /// </summary>
            public string Folder { get; private set; }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            OfdParamsAttribute ofd = context == null || context.PropertyDescriptor == null ? null
                : (OfdParamsAttribute)context.PropertyDescriptor.Attributes[typeof(OfdParamsAttribute)];
            string folder = Path.Combine(Common.EditorClass.ProjectPath, ofd != null ? ofd.Folder : "");
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = ofd != null ? ofd.Filter : "";
                dialog.Title = ofd != null ? ofd.Title : "";
                dialog.CheckFileExists = true;
                dialog.InitialDirectory = folder;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return value;
                }
                string name = Path.GetFileName(dialog.FileName);
                string target = Path.Combine(folder, name);
                if (!File.Exists(target))
                {
                    Directory.CreateDirectory(folder);
                    File.Copy(dialog.FileName, target);
                }
                return name;
            }
        }
    }

    /// <summary>
    /// Lists the names of the board's events for a text property (a type converter, despite the
    /// name); the first entry, "", means none.
    /// </summary>
    public class EventsListAttribute : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> names = new List<string>();
            names.Add("");
            foreach (Common.Event e in Common.Engine.GameBoard.Events.Event)
            {
                if (e != null && !names.Contains(e.Name))
                {
                    names.Add(e.Name);
                }
            }
            return new StandardValuesCollection(names);
        }
    }
}
