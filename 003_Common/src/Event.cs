using GlobalizedPropertyGrid;
using System;
using System.Drawing;
using System.Globalization;
namespace Common
{
    #region Associated Event
    /// <summary>
    /// The LE Event Screen Object
    /// </summary>
    [System.ComponentModel.DefaultProperty("Name")]
    public class Event : Class.ObjectBaseResize
    {
        int layerChange;
        private string message = "";
        private string messageCaptionText = "";
        private string chainEvent = "";
        private bool occursOnce;
        private string sound = "";
        private bool enableZoning;
        private Point zoneToIndex;
        private string mapName = "";
        private bool saveMap;
        private bool tileAnimation;
        private int frames;
        private int skipFrames;
        private int timer;

        /// <summary>
        /// Generate a Text-Based string that represents this event
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // One event per record: fields are joined with '|' and the record ends with ']'.
            // FromString reads the fields back by position, so the order here is the file format
            // and must not change. Text fields go through escape.
            return escape(Name) + "|" + LayerChange + "|" + Location + "|" + Size + "|" + Layer + "|" + escape(Message) + "|" + escape(ChainEvent) + "|" + OccursOnce.ToString() + "|" +
                escape(Sound) + "|" + EnableZoning.ToString() + "|" + escape(MapName) + "|" + ZoneToIndex.X + "|" + ZoneToIndex.Y + "|" + SaveMap.ToString() + "|" +
                TileAnimation.ToString() + "|" + Frames + "|" + Timer + "|" + escape(State) + "|" + Color.ToArgb() + "|" + escape(MessageCaptionText) + "|" + escape(Script) + "|" + escape(Group) + "|" + SkipFrames + "]";
        }
        /// <summary>
        /// Writes the record separators ('|', ']') and line breaks of a text field as character
        /// references, so user text (a script with "t[1]") cannot split a record and a record
        /// stays on one line. '&amp;' is written "&amp;amp;".
        /// </summary>
        static string escape(string _text)
        {
            return (_text ?? "").Replace("&", "&amp;").Replace("|", "&#124;").Replace("]", "&#93;").Replace("\r", "&#13;").Replace("\n", "&#10;");
        }
        static string unescape(string _text)
        {
            return _text.Replace("&#10;", "\n").Replace("&#13;", "\r").Replace("&#93;", "]").Replace("&#124;", "|").Replace("&amp;", "&");
        }
        /// <summary>
        /// Build an Event object from a string
        /// </summary>
        /// <param name="_val"></param>
        public void FromString(string _val)
        {
            // Fields are read by position. Indices 0 to 20 must be present. Indices 21 (Group) and
            // 22 (SkipFrames) are optional, so shorter records still load.
            string[] args = _val.Split('|');
            this.Name = unescape(args[0]);

            this.LayerChange = Convert.ToInt32(args[1]);

            // Strips the labels from the point text so only the numbers remain, e.g.
            // "{X=64, Y=32.5}" gives "64" and "32.5" (a zoomed location may be fractional).
            string[] xyloc = args[2].Replace("{X=", "").Replace("Y=", "").Replace("}", "").Split(',');
            this.Location = new PointF(float.Parse(xyloc[0], NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(xyloc[1], NumberStyles.Float, CultureInfo.InvariantCulture));

            string[] xysize = args[3].Replace("{Width=", "").Replace("Height=", "").Replace("}", "").Split(',');
            this.Size = new Size(Convert.ToInt32(xysize[0]), Convert.ToInt32(xysize[1]));
            // If the layer field does not parse, the exception is swallowed and Layer keeps its
            // default.
            try
            {
                //Added in an update to fix the no layer property in the events preventing events to be placed on different layers
                this.Layer = Convert.ToInt32(args[4]);
            }
            catch
            {
            }

            this.Message = unescape(args[5]);
            this.ChainEvent = unescape(args[6]);
            this.OccursOnce = Convert.ToBoolean(args[7]);
            this.Sound = unescape(args[8]);
            this.EnableZoning = Convert.ToBoolean(args[9]);
            this.MapName = unescape(args[10]);
            this.ZoneToIndex = new Point(Convert.ToInt32(args[11]), Convert.ToInt32(args[12]));
            this.SaveMap = Convert.ToBoolean(args[13]);
            this.TileAnimation = Convert.ToBoolean(args[14]);
            this.Frames = Convert.ToInt32(args[15]);
            this.Timer = Convert.ToInt32(args[16]);
            this.State = unescape(args[17]);

            // If the colour field is not an integer, Color keeps its default; the initial -1 is
            // overwritten by TryParse either way.
            int iColor = -1;
            if (int.TryParse(args[18], out iColor))
            {
                this.Color = Color.FromArgb(iColor);
            }
            this.MessageCaptionText = unescape(args[19]);
            this.Script = unescape(args[20]);
            // Records with fewer fields leave Group and SkipFrames at their defaults.
            if (args.Length > 21) this.Group = unescape(args[21]);
            if (args.Length > 22) this.SkipFrames = Convert.ToInt32(args[22]);
        }
        /// <summary>
        /// The Size of the event marker.
        /// </summary>
        [GlobalizedCategory("Orientation")]
        [System.ComponentModel.DisplayName("EventSize")]
        public override Size Size
        {
            get
            {
                return this.size;
            }
            // Every assignment re-marks the tile grid: the markers at the old size go first.
            // UpdateMarkers does nothing for an event not yet in the list, so setting this during
            // loading leaves the grid alone.
            set
            {
                int id = Engine.GameBoard.Events.Event.IndexOf(this);
                if (id != -1)
                {
                    Engine.GameBoard.Events.removeEventBoardMarkers(id);
                }
                this.size = value;
                Engine.GameBoard.Events.UpdateMarkers(this);
            }
        }
        /// <summary>
        /// The Location of the event marker
        /// </summary>
        [GlobalizedCategory("Orientation")]
        public override PointF Location
        {
            get
            {
                return this.location;
            }
            // Like Size, each assignment re-marks the grid, but only once the event is in the
            // list.
            set
            {
                int id = Engine.GameBoard.Events.Event.IndexOf(this);
                if (id != -1)
                {
                    Engine.GameBoard.Events.removeEventBoardMarkers(id);
                }
                this.location = value;
                Engine.GameBoard.Events.UpdateMarkers(this);
            }
        }
        /// <summary>
        /// Sets if the event occurs once, deleted when executed
        /// </summary>
        [GlobalizedCategory("Design")]
        public bool OccursOnce
        {
            get { return this.occursOnce; }
            set { this.occursOnce = value; }
        }
        /// <summary>
        /// <para>Sets the wav filename to play when executed</para>
        /// <para>Supports only 16bit PCM wav files</para>
        /// </summary>
        [GlobalizedCategory("Audio")]
        [HelperPropertiesGrid.PathEditor.OfdParams("Wav Files (*.wav)|*.wav", "Sound file", "Media\\Sound")]
        [System.ComponentModel.Editor(typeof(HelperPropertiesGrid.PathEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.DisplayName("EventSound")]
        public string Sound
        {
            get
            {
                return this.sound;
            }
            set
            {
                this.sound = value;
            }
        }
        /// <summary>
        /// If the event has an event chain attached to it
        /// </summary>
        [GlobalizedCategory("Events")]
        [System.ComponentModel.TypeConverter(typeof(HelperPropertiesGrid.EventsListAttribute))]
        public string ChainEvent
        {
            get { return this.chainEvent; }
            set { this.chainEvent = value; }
        }
        /// <summary>
        /// How many layers the player or npc will move when hitting this event
        /// </summary>
        [GlobalizedCategory("ActorModifyer")]
        public int LayerChange
        {
            get
            {
                return layerChange;
            }
            set
            {
                // Accepts -8 to 8 inclusive; anything else throws. A bad value in saved text
                // therefore makes loading that event throw.
                if (value > 8 || value < -8)
                {
                    throw new ArgumentException(String.Format(Common.Setting.App.Lang.GetString("@ErrorLayerRangeChange"), Engine.GameBoard.LayerCount));
                }
                layerChange = value;
            }
        }
        /// <summary>
        /// Whether zoning is enabled
        /// </summary>
        [GlobalizedCategory("Zoning")]
        public bool EnableZoning
        {
            get { return this.enableZoning; }
            set { this.enableZoning = value; }
        }
        /// <summary>
        /// Zoning X and Y Tile index to move the player too when event occurs
        /// </summary>
        [GlobalizedCategory("Zoning")]
        public Point ZoneToIndex
        {
            get { return this.zoneToIndex; }
            set { this.zoneToIndex = value; }
        }
        /// <summary>
        /// The MapName to zone to when event occurs
        /// </summary>
        [GlobalizedCategory("Zoning")]
        public string MapName
        {
            get { return this.mapName; }
            set { this.mapName = value; }
        }
        /// <summary>
        /// Whether the current level should be saved before zoning
        /// </summary>
        [GlobalizedCategory("Zoning")]
        [System.ComponentModel.DisplayName("EventSaveMap")]
        public bool SaveMap
        {
            get { return this.saveMap; }
            set { this.saveMap = value; }
        }
        /// <summary>
        /// Message to show on event (needs if MessageCaptionText AND if your ChainEvent script calls this event when executed.
        /// </summary>
        [GlobalizedCategory("Message")]
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }
        /// <summary>
        /// The lua Script String associated with the event (see doString Commands for legal LE Lua commands) to run after collision
        /// </summary>
        [GlobalizedCategory("Events")]
        [System.ComponentModel.DisplayName("CollisionEvent")]
        public string Script { get; set; } = "";
        /// <summary>
        /// The Message Box Caption to show for Message
        /// </summary>
        [GlobalizedCategory("Message")]
        public string MessageCaptionText
        {
            get { return this.messageCaptionText; }
            set { this.messageCaptionText = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public virtual Point Axis { get; set; }
        [System.ComponentModel.Browsable(false)]
        public virtual float Rotation { get; set; }
        /// <summary>
        /// Whether the current event is/oncoming a collision
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Collision { get; set; }
        /// <summary>
        /// Whether the event has a tile animation attached
        /// </summary>
        [GlobalizedCategory("TileAnimation")]
        public bool TileAnimation
        {
            set { this.tileAnimation = value; }
            get { return this.tileAnimation; }
        }
        [GlobalizedCategory("TileAnimation")]
        public int SkipFrames
        {
            set { this.skipFrames = value; }
            get { return this.skipFrames; }
        }
        /// <summary>
        /// The total Frame count of the animation
        /// </summary>
        [GlobalizedCategory("TileAnimation")]
        public int Frames
        {
            set { this.frames = value; }
            get { return this.frames; }
        }
        /// <summary>
        /// The timer used to estimate the frame delay.
        /// </summary>
        [GlobalizedCategory("TileAnimation")]
        public int Timer
        {
            set { this.timer = value; }
            get { return this.timer; }
        }
        /// <summary>
        /// The state to attach to the event
        /// </summary>
        [GlobalizedCategory("Default")]
        [System.ComponentModel.TypeConverter(typeof(Common.Class.EditorClasses.DataObject.PropEventStatesList))]
        public string State
        {
            // Clears the cached ID so the next GetStateID looks up the new name.
            set
            {
                state = value;
                stateID = -1;
            }
            get { return this.state; }
        }
        /// <summary>
        /// The ID for the defined state
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int GetStateID
        {
            get
            {
                // In the editor the lookup runs on every read. At runtime the index is cached
                // after the first match. A name with no match stays -1 and is searched again on
                // each read.
                if (Common.Setting.App.ISEDITOR || stateID == -1)
                {
                    for (int i = 0; i < Common.Setting.ProjectSettings.Data.States.Count; i++)
                    {
                        if (Common.Setting.ProjectSettings.Data.States[i].Name == state)
                        {
                            stateID = i;
                            break;
                        }
                    }
                }
                return stateID;
            }
        }
        /// <summary>
        /// The time the current animation frame started
        /// </summary>
        public DateTime Time = DateTime.Now;
        /// <summary>
        /// Offset added to each tile's original value; it advances by SkipFrames per step.
        /// </summary>
        public Int32 OnFrame = 0;
        int stateID = -1;
        /// <summary>
        /// New events start in the "Default" state.
        /// </summary>
        string state = "Default";
    }
    #endregion
}
