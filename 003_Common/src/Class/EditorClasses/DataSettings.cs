/*
 * Holds the editor's data lists (animations, attributes, gear types and states) for editing in a
 * globalized property grid, and serializes them by hand through ISerializable. The deserialization
 * constructor treats the three core lists as required entries and the later ones as optional, each
 * with a fallback, while GetObjectData writes all six. The Trial and TrackCode values it writes
 * come from the application's current user email at save time, not from the properties, so loading
 * a file and saving it again replaces whatever values the file carried.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GlobalizedPropertyGrid;
using HelperPropertiesGrid;
using Common.Class.EditorClasses.DataObject;

namespace Common.Class.EditorClasses {
    [Serializable]
    public class DataSettings : GlobalizedPropertyGrid.GlobalizedObject, System.Runtime.Serialization.ISerializable {
        List<NamedObject> animations = new List<NamedObject>();
        List<NamedObject> attributes = new List<NamedObject>();
        /// <summary>
        /// Field initializers also run in the deserialization constructor, so a stream with no
        /// GearTypes entry still leaves an empty list here rather than null.
        /// </summary>
        List<NamedObjectBone> gearTypes = new List<NamedObjectBone>();
        List<State> states = new List<State>();
        /// <summary>
        /// Defaults to true, and keeps that value when a loaded stream has no Trial entry.
        /// </summary>
        bool trial = true;

        /// <summary>
        /// Returns the index of the first attribute whose name equals _name, compared by ordinal,
        /// case-sensitive equality, or -1 when none matches. For attributes named Str and Dex,
        /// "Dex" gives 1 while "dex" gives -1, and with duplicate names the earlier index wins.
        /// </summary>
        public int GetAttributeID(string _name) {
            for (int i = 0; i < attributes.Count; i++) {
                if (attributes[i].Name == _name) {
                    return i;
                }
            }

            return -1;
        }


        public DataSettings() {
        }

        /// <summary>
        /// Animations, States and Attributes are read without a guard, so a stream missing any of
        /// them fails the whole load. Each of the three later reads is wrapped because GetValue
        /// throws when a name is absent.
        /// </summary>
        public DataSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) {
            this.Animations = (List<NamedObject>)(info.GetValue("Animations", typeof(List<NamedObject>)));
            this.States = (List<State>)(info.GetValue("States", typeof(List<State>)));
            this.Attributes = (List<NamedObject>)(info.GetValue("Attributes", typeof(List<NamedObject>)));

            try {
                this.gearTypes = (List<NamedObjectBone>)(info.GetValue("GearTypes", typeof(List<NamedObjectBone>)));
            } catch { }

            try {
                this.Trial = (bool)(info.GetValue("Trial", typeof(bool)));
            } catch { } 
            
            // A missing TrackCode becomes "Unknown" instead of staying null.
            try {
                this.TrackCode = (string)(info.GetValue("TrackCode", typeof(string)));
            } catch { this.TrackCode = "Unknown"; }
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            info.AddValue("Animations", this.Animations);
            info.AddValue("States", this.States);
            info.AddValue("Attributes", this.Attributes);
            info.AddValue("GearTypes", this.GearTypes);
            // Writes true only when the email is exactly "Trial". Any other value, null included,
            // writes false.
            info.AddValue("Trial", Common.Setting.App.UserEmail == "Trial");
            info.AddValue("TrackCode", Common.Setting.App.UserEmail);
        }

        #region - Data -

        /// <summary>
        /// Each list is edited in the property grid through CustomCollectionEditor, and the third
        /// OfdParams argument passes the element type: NamedObject here, NamedObjectBone for
        /// GearTypes and State for States.
        /// </summary>
        [GlobalizedCategory("Data")]
        [TypeConverter(typeof(GlobalCollectionConverter))]
        [Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [CustomCollectionEditor.OfdParams("@AnimaCollectionEditor", "@AnimaCollectEditDataInfo", typeof(NamedObject))]
        public List<NamedObject> Animations {
            get { return this.animations; }
            set { this.animations = value; }
        }

        [GlobalizedCategory("Data")]
        [TypeConverter(typeof(GlobalCollectionConverter))]
        [Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [CustomCollectionEditor.OfdParams("@AttibutesCollectionEditor", "@AttrCollectEditDataInfo", typeof(NamedObject))]
        public List<NamedObject> Attributes {
            get { return this.attributes; }
            set { this.attributes = value; }
        }

        [GlobalizedCategory("Data")]
        [TypeConverter(typeof(GlobalCollectionConverter))]
        [Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [CustomCollectionEditor.OfdParams("@GearTypesCollectionEditor", "@GearTypesCollectEditDataInfo", typeof(NamedObjectBone))]
        public List<NamedObjectBone> GearTypes {
            get { return this.gearTypes; }
            set { this.gearTypes = value; }
        }

        [GlobalizedCategory("Data")]
        [TypeConverter(typeof(GlobalCollectionConverter))]
        [Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [CustomCollectionEditor.OfdParams("@StatesCollectionEditor", "@StatesCollectEditDataInfo", typeof(State))]
        public List<State> States {
            get { return this.states; }
            set { this.states = value; }
        }

        #endregion

        /// <summary>
        /// Hidden from the property grid, but it is still set and written by the serialization code
        /// above.
        /// </summary>
        [Browsable(false)]
        public bool Trial {
            get { return this.trial; }
            set { this.trial = value; }
        }

        [Browsable(false)]
        public string TrackCode { get; set; }
    }
}
