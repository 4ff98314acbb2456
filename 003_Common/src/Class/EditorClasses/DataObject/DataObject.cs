using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GlobalizedPropertyGrid;

namespace Common.Class.EditorClasses.DataObject
{
    /// <summary>A named entry of the game's data lists (animations, attributes).</summary>
    [Serializable]
    public class NamedObject : GlobalizedObject
    {
        public string Name { get; set; } = "";

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A named entry bound to a bone of the model (gear types).</summary>
    [Serializable]
    public class NamedObjectBone : NamedObject
    {
        public string Bone { get; set; } = "";
    }

    /// <summary>A state the player or an actor can be in; events set it by name.</summary>
    [Serializable]
    public class State : NamedObject
    {
    }

    /// <summary>
    /// Offers the names of the game's states (ProjectSettings.Data.States) in a property grid.
    /// </summary>
    public class PropEventStatesList : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            if (Common.Setting.ProjectSettings.Data != null)
            {
                foreach (State state in Common.Setting.ProjectSettings.Data.States)
                {
                    names.Add(state.Name);
                }
            }
            return new StandardValuesCollection(names);
        }
    }

    /// <summary>
    /// Shows the notes of an update once it is installed.
    /// </summary>
    public class FrmUpdateNotes : Form
    {
        public FrmUpdateNotes(string appName, Icon icon, string notes)
        {
            Text = appName + " Update Notes";
            Icon = icon;
            ShowIcon = icon != null;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 300);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            TextBox text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = notes ?? "" };
            Controls.Add(text);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
