using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;

namespace Common
{
    #region Event
    /// <summary>
    /// The collection list and manager of Event Object
    /// </summary>
    public class Events : Class.GameObject
    {
        #region Fields
        /// <summary>
        /// A list position is the event ID. Removed events are set to null instead of being taken
        /// out, so the IDs stored in tile EventIDs keep pointing at the right entries.
        /// </summary>
        List<Event> eventLE = new List<Event>();
        string eventKey = "eventKey";
        /// <summary>
        /// Set just before an event's script runs, so the script can read it through GetCurrentID.
        /// </summary>
        int currentID = -1;
        /// <summary>
        /// Held around every Lua call made from Do, so those calls run one at a time.
        /// </summary>
        public static string daKey = "keylockthing";
        #endregion

        #region Properties
        /// <summary>
        /// The current underlying Event ID that was executed
        /// </summary>
        public int GetCurrentID()
        {
            return currentID;
        }
        /// <summary>
        /// Remove all events associated with the defined layer
        /// </summary>
        /// <param name="_layer"></param>
        public void RemoveLayer(int _layer)
        {
            // Remove nulls the slot without shrinking the list, so the loop index never skips an
            // entry.
            for (int i = 0; i < Event.Count; i++)
            {
                if (Event[i] != null && _layer == Event[i].Layer)
                {
                    Remove(i);
                }
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Build a string representing all events
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Null slots are skipped. After saving and reloading, the remaining events are
            // renumbered by position.
            for (int i = 0; i < Engine.GameBoard.Events.Event.Count; i++)
            {
                if (Engine.GameBoard.Events.Event[i] != null)
                {
                    sb.Append(Engine.GameBoard.Events.Event[i].ToString());
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Release the event to memory disposal
        /// </summary>
        /// <param name="_id">The Event ID to remove</param>
        public void Remove(int _id)
        {
            // Markers must be cleared first because the clearing reads the event's location and
            // size.
            removeEventBoardMarkers(_id);
            Event[_id] = null;
        }
        /// <summary>
        /// Remove all markers representing the given event
        /// </summary>
        /// <param name="_id"></param>
        public void removeEventBoardMarkers(int _id)
        {
            int xTile, yTile, width, height;
            markerSpan(Event[_id], out xTile, out yTile, out width, out height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Tiles off the board are skipped.
                    if (Engine.GameBoard.Size.Width > (xTile + x) && xTile + x > -1 && yTile + y > -1 && Engine.GameBoard.Size.Height > (yTile + y))
                    {
                        if (Engine.GameBoard.Tile[xTile + x, yTile + y].EventIDs.Contains(_id))
                        {
                            Engine.GameBoard.Tile[xTile + x, yTile + y].EventIDs.Remove(_id);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Get the id of the event by its name
        /// </summary>
        /// <param name="_name">Event Name</param>
        /// <returns>Event ID or -1</returns>
        public int GetID(string _name)
        {
            // Names are not unique; the lowest ID with a matching name wins.
            for (var n = 0; n < Event.Count; n++)
            {
                if (Event[n] != null && Event[n].Name == _name)
                {
                    return n;
                }
            }
            return -1;
        }
        /// <summary>
        /// Get Location from given event id in pixels
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetLocation(int id)
        {
            // Pixel coordinates as "x,y".
            return Event[id].Location.X + "," + Event[id].Location.Y;
        }
        /// <summary>
        /// Set the Pixel Location from the given event id
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <returns></returns>
        public bool SetLocation(int _id, int _x, int _y)
        {
            // The Location setter already re-marks; the explicit remove and add repeat it. Always
            // returns true.
            Event[_id].Location = new Point(_x, _y);
            removeEventBoardMarkers(_id);
            AddEventMarkers(_id);
            return true;
        }
        /// <summary>
        /// Update markers based on current levelboard and event
        /// </summary>
        /// <param name="_e"></param>
        public void UpdateMarkers(Event _e)
        {
            // Matches by reference. An event not in the list leaves _id at -1 and changes nothing.
            int _id = -1;
            for (var n = 0; n < Event.Count; n++)
            {
                if (Event[n] == _e)
                {
                    _id = n;
                    break;
                }
            }
            if (_id != -1)
            {
                removeEventBoardMarkers(_id);
                AddEventMarkers(_id);
            }
        }
        /// <summary>
        /// Add event Markers at the defined eventID
        /// </summary>
        /// <param name="_id"></param>
        public void AddEventMarkers(int _id)
        {
            int xTile, yTile, width, height;
            markerSpan(Event[_id], out xTile, out yTile, out width, out height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (xTile + x > -1 && yTile + y > -1 && Engine.GameBoard.Size.Width > (xTile + x) && Engine.GameBoard.Size.Height > (yTile + y))
                    {
                        // Each ID is listed at most once per tile.
                        if (!Engine.GameBoard.Tile[xTile + x, yTile + y].EventIDs.Contains(_id))
                        {
                            Engine.GameBoard.Tile[xTile + x, yTile + y].EventIDs.Add(_id);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The tiles an event's rectangle covers: the first column and row, and how many of each
        /// (at least one). With TileSize 32, Width 32 at X 64 covers column 2 only; at X 70 it
        /// covers columns 2 and 3. Adding, removing and loading all mark this span. Locations are
        /// zoomed, so the tile is too.
        /// </summary>
        void markerSpan(Event _e, out int _xTile, out int _yTile, out int _width, out int _height)
        {
            float tileSize = Engine.GameBoard.TileSize * PlayScreen.Zoom;
            _xTile = (int)Math.Floor(_e.Location.X / tileSize);
            _yTile = (int)Math.Floor(_e.Location.Y / tileSize);
            _width = Math.Max(1, (int)Math.Ceiling((_e.Location.X + _e.Size.Width) / tileSize) - _xTile);
            _height = Math.Max(1, (int)Math.Ceiling((_e.Location.Y + _e.Size.Height) / tileSize) - _yTile);
        }
        /// <summary>
        /// Check if the player or npc hit a collision event
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <param name="_leftSide"></param>
        /// <param name="_bottom"></param>
        /// <returns></returns>
        public override bool Collision(bool _isNpc, int _npcID, int _id, float _x, float _y, int _leftSide, int _bottom, int _layer, bool _allowZoning)
        {
            // The mover spans _x to _leftSide and _y to _bottom. All tests are strict, so boxes
            // that only touch edges do not trigger. The layer must match exactly.
            if (Event.Count > _id && Event[_id] != null)
            {
                if (Event[_id].Layer == _layer)
                {
                    if (_leftSide > Event[_id].Location.X)
                    {
                        if (_x < Event[_id].Location.X + Event[_id].Size.Width)
                        {
                            if (_bottom > Event[_id].Location.Y)
                            {
                                if (_y < Event[_id].Location.Y + Event[_id].Size.Height)
                                {
                                    return Do(_id, _isNpc, _npcID, _allowZoning);
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Check if the player or npc hit a collision event
        /// </summary>
        /// <param name="_isNpc"></param>
        /// <param name="_npcID"></param>
        /// <param name="_id"></param>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <param name="_radius"></param>
        /// <param name="_layer"></param>
        /// <param name="_allowZoning"></param>
        /// <returns></returns>
        public override bool Collision(bool _isNpc, int _npcID, int _id, float _x, float _y, int _radius, int _layer, bool _allowZoning)
        {
            if (Event.Count > _id && Event[_id] != null)
            {
                if (Event[_id].Layer == _layer)
                {
                    // Circle test against the event rectangle; the layer must still match exactly.
                    if (Engine.Collision.CircleVsRectangle(new PointF(_x, _y), _radius, new RectangleF(Event[_id].Location.X, Event[_id].Location.Y, Event[_id].Size.Width, Event[_id].Size.Height)))
                    {
                        return Do(_id, _isNpc, _npcID, _allowZoning);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Text for a single-quoted Lua string: backslashes, quotes and line breaks escaped.
        /// </summary>
        static string luaText(string _text)
        {
            return (_text ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
        }
        /// <summary>
        /// Execute the Event
        /// </summary>
        /// <param name="_id">Event ID</param>
        /// <param name="_isNpc">Is the instigator an Npc or the Player</param>
        /// <param name="_npcID"></param>
        /// <param name="_allowZoning">If the event may zone the player to another location or map</param>
        /// <returns></returns>
        public bool Do(int _id, bool _isNpc, int _npcID, bool _allowZoning)
        {
            // Any exception inside is swallowed and false is returned. True is returned only when
            // a map load has been started.
            try
            {
                if (Event.Count > _id && Event[_id] != null)
                {
                    //Shared Events between Players and Maps
                    if (Event[_id].Script.Length > 0)
                    {
                        lock (daKey)
                        {
                            currentID = _id;
                            // Prepends the Lua globals HitType (1 for an NPC, 0 for the player)
                            // and HitEventID to the event script, and runs them as one chunk.
                            Engine.Scripting.DoString("HitType = " + Convert.ToInt32(_isNpc) + " HitEventID = " + _id + " " + Event[_id].Script);
                        }
                    }
                    if (!_isNpc)
                    {
                        //State Change for the Player
                        if (Event[_id].GetStateID != -1)
                        {
                            Engine.GameBoard.Player.State = Event[_id].State;
                        }
                    }
                    if (Event[_id].Sound.Length > 0)
                    {
                        Engine.Sound.PlayFromFile(Event[_id].Sound);
                    }
                    // A layer change and a message are exclusive: the message is considered only
                    // when LayerChange is 0. An NPC moves layer only if it is on the event's
                    // layer.
                    if (Event[_id].LayerChange != 0)
                    {
                        if (!_isNpc)
                        {
                            Engine.GameBoard.Player.Layer += Event[_id].LayerChange;
                        }
                        else if (Engine.GameBoard.Actors.Actor[_npcID].Layer == Event[_id].Layer)
                        {
                            Engine.GameBoard.Actors.Actor[_npcID].Layer += Event[_id].LayerChange;
                        }
                    }
                    else if (Event[_id].Message.Length > 1)
                    {
                        if (Event[_id].ChainEvent == "")
                        {
                            if (!_isNpc)
                            {
                                // The texts are escaped to stay inside the Lua string literals. A
                                // null caption becomes empty.
                                Engine.Scripting.DoString("MessageBox.Show('" + luaText(Event[_id].Message) + "', '" + luaText(Event[_id].MessageCaptionText) + "')");
                            }
                        }
                        else
                        {
                            if (!_isNpc)
                            {
                                // With a chain event set, the message is shown only if an event of
                                // that name exists; the chained event itself is not run here.
                                for (var n = 0; n < Event.Count; n++)
                                {
                                    if (Event[n] != null && Event[n].Name == Event[_id].ChainEvent)
                                    {
                                        Engine.Scripting.DoString("MessageBox.Show('" + luaText(Event[_id].Message) + "', '" + luaText(Event[_id].MessageCaptionText) + "')");
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (_allowZoning)
                    {
                        if (Event[_id].EnableZoning)
                        {
                            if (Event[_id].MapName.Length > 0)
                            {
                                Event zone = Event[_id];
                                // An event that occurs once goes before the map is saved, so the
                                // saved copy does not hold it.
                                if (zone.OccursOnce)
                                {
                                    Remove(_id);
                                }
                                // A copy in the temp folder, left by an earlier save, is preferred
                                // over the project copy. The last LoadMap argument says which one
                                // was used.
                                string zonePathTemp = System.IO.Path.Combine(Setting.FileLocations.TempFolder, zone.MapName);
                                string zonePathOrg = System.IO.Path.Combine(Setting.FileLocations.ProjectPath, zone.MapName);
                                // Saves before MapName is changed, so the current map is stored
                                // under its own name in the temp folder, where zonePathTemp looks.
                                if (zone.SaveMap)
                                {
                                    using (Common.Saver saver = new Saver())
                                    {
                                        saver.saveLevel(System.IO.Path.GetDirectoryName(Setting.FileLocations.TempFolder), System.IO.Path.GetFileName(Setting.FileLocations.TempFolder), Engine.MapName);
                                    }
                                }
                                Engine.MapName = zone.MapName;
                                if (System.IO.File.Exists(zonePathTemp))
                                {
                                    ThreadController.LoadMap(zonePathTemp, zone.ZoneToIndex.X, zone.ZoneToIndex.Y, Engine.GameBoard.Player.Layer, true);
                                }
                                else
                                {
                                    ThreadController.LoadMap(zonePathOrg, zone.ZoneToIndex.X, zone.ZoneToIndex.Y, Engine.GameBoard.Player.Layer, false);
                                }
                                // Returns as soon as the load starts.
                                return true;
                            }
                            else
                            {
                                // ZoneToIndex is in tiles. With TileSize 32, (3,5) becomes pixel
                                // (96,160), times the zoom like every location on the board.
                                Engine.GameBoard.Player.SetLocation((int)(Event[_id].ZoneToIndex.X * Engine.GameBoard.TileSize * PlayScreen.Zoom), (int)(Event[_id].ZoneToIndex.Y * Engine.GameBoard.TileSize * PlayScreen.Zoom));
                                if (Engine.MapProperties.MoveMode != Class.EditorClasses.MapProperties.CameraMoveModes.Fixed)
                                {
                                    PlayScreen.Camera.GotoPlayer();
                                }
                            }
                        }
                    }
                    // Removal comes last, after every effect has read the event.
                    if (Event[_id].OccursOnce)
                    {
                        Remove(_id);
                    }
                }
            }
            catch //Fail silently
            {
            }
            return false;
        }
        /// <summary>
        /// An original value of BoardTile.NotCaptured means not yet captured, so the first call
        /// stores the tile's base value. The tile then shows base + OnFrame.
        /// </summary>
        public void AnimaterByLayerXAxis(int _layer, int _xTile, int _yTile, int _eventID)
        {
            if (Engine.GameBoard.Tile[_xTile, _yTile].OrginalLayer[_layer] == BoardTile.NotCaptured)
            {
                Engine.GameBoard.Tile[_xTile, _yTile].OrginalLayer[_layer] = Engine.GameBoard.Tile[_xTile, _yTile].Layer[_layer];
            }
            Engine.GameBoard.Tile[_xTile, _yTile].Layer[_layer] = Engine.GameBoard.Tile[_xTile, _yTile].OrginalLayer[_layer] + Event[_eventID].OnFrame;
        }
        /// <summary>
        /// Calculate and Resolve the current animation frame
        /// </summary>
        /// <param name="_xTile">Current X Tile sending animation</param>
        /// <param name="_yTile">Current Y Tile sending animation</param>
        /// <param name="_id">Event ID</param>
        public void Animater(int _xTile, int _yTile, int _id)
        {
            // All tiles of one event share Time and OnFrame. The first tile call after Timer
            // milliseconds advances the frame, and the other tiles draw that same frame.
            if (Engine.GameBoard.Events.Event.Count > _id && Event[_id] != null && Event[_id].TileAnimation)
            {
                TimeSpan ts = DateTime.Now.Subtract(Event[_id].Time);
                if (ts.TotalMilliseconds > Event[_id].Timer)
                {
                    // Wraps when OnFrame reaches Frames * SkipFrames. With Frames 4 and SkipFrames
                    // 2 the sequence is 0, 2, 4, 6, 0. With SkipFrames 0 it stays at 0.
                    Event[_id].OnFrame += Event[_id].SkipFrames;
                    if (Event[_id].OnFrame == Event[_id].Frames * Event[_id].SkipFrames)
                    {
                        Event[_id].OnFrame = 0;
                    }
                    Event[_id].Time = DateTime.Now;
                }
                // The event layer is one higher than the tile layer index it animates.
                AnimaterByLayerXAxis(Event[_id].Layer - 1, _xTile, _yTile, _id);
            }
        }
        #endregion

        #region PropertyMethods
        /// <summary>
        /// The Event Data
        /// </summary>
        public List<Event> Event
        {
            get
            {
                // The lock covers only getting or replacing the list reference.
                lock (eventKey)
                {
                    return eventLE;
                }
            }
            set
            {
                lock (eventKey)
                {
                    eventLE = value;
                }
            }
        }
        /// <summary>
        /// Build the Events from a text string
        /// </summary>
        /// <param name="_str">The string data</param>
        public void FromString(string _str)
        {
            // Existing events are cleared first. Records are split on ']', and the empty text
            // after the last ']' is skipped by the length check.
            Engine.GameBoard.ClearEvents();
            if (_str.Length > 0)
            {
                string[] lines = _str.Split(']');
                for (var i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Length > 2)
                    {
                        Event tmp = new Event();
                        tmp.FromString(lines[i]);

                        // The tiles the event covers, as markerSpan gives them.
                        int xIndex, yIndex, width, height;
                        markerSpan(tmp, out xIndex, out yIndex, out width, out height);

                        for (int x = 0; x < width; x++)
                        {
                            for (int y = 0; y < height ; y++)
                            {
                                //Safety Bounds Check
                                if ((xIndex + x) < Engine.GameBoard.Tile.GetLength(0) && (yIndex + y) < Engine.GameBoard.Tile.GetLength(1) && (xIndex + x) > -1 && (yIndex + y) > -1)
                                {
                                    // The marker ID is the record's position in the text.
                                    Engine.GameBoard.Tile[xIndex + x, yIndex + y].EventIDs.Add(i);
                                }
                            }
                        }
                        Event.Add(tmp);
                    }
                }
                lines = null;
            }
        }
        /// <summary>
        /// Rescale the location and size of all events from the last zoom to the new zoom
        /// </summary>
        /// <param name="last"></param>
        /// <param name="_zoom"></param>
        internal void Refresh(float last, float _zoom)
        {
            foreach (Event e in Event)
            {
                if (e != null)
                {
                    e.Location = new PointF(Class.MathEx.Ceiling(e.Location.X / last) * _zoom, Class.MathEx.Ceiling(e.Location.Y / last) * _zoom);
                    e.Size = new Size((int)(Class.MathEx.Ceiling(e.Size.Width / last) * _zoom), (int)(Class.MathEx.Ceiling(e.Size.Height / last) * _zoom));
                    UpdateMarkers(e);
                }
            }
        }
        #endregion
    }
    #endregion
}
