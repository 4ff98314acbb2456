/*
 * Compares a remote version text with the project version. When they differ, it starts the update
 * either after asking the user or at once when ForceUpdate is set. Check returns -1 only when
 * RunUpdate reports true; otherwise it returns 0.
 */
using System;
using System.Windows.Forms;
using Common.Class.EditorClasses;
using System.Drawing;
using Common.Class;
using G=System.Globalization;
using Common.Setting;

namespace Common.Class
{
    public class Updater
    {
        /// <summary>
        /// Return -1 is a refresh request. Or 0.
        /// </summary>
        /// <returns></returns>
        public int Check()
        {
            if (ProjectSettings.Engine.VersionScript.Length > 0 && ProjectSettings.Engine.UpdatePath.Length > 0)
            {
                // The notes are fetched before the comparison, so they are downloaded even when no
                // update follows.
                string remoteversion = Engine.Internet.HTTPFileToString("", ProjectSettings.Engine.VersionScript, 5000).Replace("???", "");
                string notes = Engine.Internet.HTTPFileToString("", ProjectSettings.Engine.UpdateNotesPath, 5000).Replace("???", "");
                if (remoteversion != null && remoteversion.Length > 0)
                {
                    // The trimmed text is compared exactly: "1.2" and "1.2.0" count as different,
                    // so any difference, older or newer, takes the update path.
                    remoteversion = remoteversion.Trim();
                    if (remoteversion != ProjectSettings.Engine.ProjectVersion)
                    {
                        if (!ProjectSettings.Engine.ForceUpdate)
                        {
                            // Without ForceUpdate and with an empty UpdateMessage, no dialog is
                            // shown and Check returns 0.
                            if (ProjectSettings.Engine.UpdateMessage.Length > 0)
                            {
                                // The [version] and [name] placeholders take the remote version
                                // and the form text, so "Update to [version]" becomes "Update to
                                // 2.0".
                                string UpdateMessageTitle = ProjectSettings.Engine.UpdateMessageTitle.Replace("[version]", remoteversion).Replace("[name]", ProjectSettings.Form.Text);
                                string UpdateMessage = ProjectSettings.Engine.UpdateMessage.Replace("[version]", remoteversion).Replace("[name]", ProjectSettings.Form.Text);

                                using (FrmUpdateAsk msg = new FrmUpdateAsk(UpdateMessageTitle, UpdateMessage, ProjectSettings.Form.Icon, notes))
                                {
                                    if (msg.ShowDialog() == DialogResult.Yes)
                                        if (Engine.Scripted.RunUpdate(ProjectSettings.Engine.UpdatePath, ProjectSettings.Form.Text, ProjectSettings.Form.Icon, ProjectSettings.Engine.UpdateRunArguments, ProjectSettings.Engine.UpdateRestart,notes,msg.UpdateNotesOpen, ProjectSettings.Engine.UpdateNotesShowAfterInstall))
                                            return -1;
                                }
                            }
                        }
                        else
                        {
                            // A forced update passes false for whether the notes were opened,
                            // because no dialog is shown.
                            if (Engine.Scripted.RunUpdate(ProjectSettings.Engine.UpdatePath, ProjectSettings.Form.Text, ProjectSettings.Form.Icon, ProjectSettings.Engine.UpdateRunArguments, ProjectSettings.Engine.UpdateRestart, notes, false, ProjectSettings.Engine.UpdateNotesShowAfterInstall))
                                return -1;
                        }
                    }
                }
            }
            return 0;
        }
    }
}
