/*
 * Groups project-wide engine options into categories for a globalized property grid: version,
 * description, auto-update behaviour, frame rate, startup and closing options, update notes and
 * elevation. It relies on plain [Serializable] field serialization, so every auto-property's
 * backing field is saved.
 */
namespace Common.Class.EditorClasses {
    using GlobalizedPropertyGrid;
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class EngineSettings : GlobalizedObject {

        /// <summary>
        /// Only ProjectVersion has an explicit default. Every other property starts at null, false
        /// or 0 until set.
        /// </summary>
        private string projectVersion = "0.1.0.0";

        #region - Default -

        [GlobalizedCategory("Default")]
        public string ProjectVersion { get { return this.projectVersion; } set { this.projectVersion = value; } }

        [GlobalizedCategory("Default")]
        public string Description { get; set; }

        #endregion

        #region - Auto Update -

        [GlobalizedCategory("AutoUpdate")]
        public string VersionScript { get; set; }

        [GlobalizedCategory("AutoUpdate")]
        public string UpdatePath { get; set; }

        [GlobalizedCategory("AutoUpdate")]
        public string UpdateRunArguments { get; set; }

        [GlobalizedCategory("AutoUpdate")]
        public bool UpdateRestart { get; set; }

        [GlobalizedCategory("AutoUpdate")]
        public string UpdateMessageTitle { get; set; }

        [GlobalizedCategory("AutoUpdate")]
        public string UpdateMessage { get; set; }

        [GlobalizedCategory("AutoUpdate")]
        public bool ForceUpdate { get; set; }

        #endregion

        /// <summary>
        /// Starts at 0, and no range check is applied here, so any int is accepted, including zero
        /// or a negative value.
        /// </summary>
        [GlobalizedCategory("Speed")]
        public int FPS { get; set; }

        [GlobalizedCategory("Timers")]
        public bool RunMinimized { get; set; }

        [GlobalizedCategory("Process")]
        public string Closing { get; set; }

        #region - UpdateNotes -

        [GlobalizedCategory("UpdateNotes")]
        public string UpdateNotesPath { get; set; }

        [GlobalizedCategory("UpdateNotes")]
        public bool UpdateNotesShowAfterInstall { get; set; }

        #endregion

        #region - For Security -

        [GlobalizedCategory("Security")]
        public bool RunAsAdmin { get; set; }

        #endregion
    }
}
