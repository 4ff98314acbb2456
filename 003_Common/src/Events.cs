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
            // Tile span is rounded, and the loops cover one extra tile. With TileSize 32, a Width
            // of 48 rounds to 2, so columns 0 to 2 are cleared.
            int width = (int)Math.Round((double)((float)Event[_id].Size.Width / (float)Engine.GameBoard.TileSize));
            int height = (int)Math.Round((double)((float)Event[_id].Size.Height / (float)Engine.GameBoard.TileSize));
            for (int x = 0; x < (width + 1); x++)
            {
                for (int y = 0; y < (height + 1); y++)
                {
                    int xTile = (int)Event[_id].Location.X / Engine.GameBoard.TileSize;
                    int yTile = (int)Event[_id].Location.Y / Engine.GameBoard.TileSize;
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
            int width = (int)Math.Round((double)((float)Event[_id].Size.Width / (float)Engine.GameBoard.TileSize));
            int height = (int)Math.Round((double)((float)Event[_id].Size.Height / (float)Engine.GameBoard.TileSize));
            for (int x = 0; x < (width + 1); x++)
            {
                for (int y = 0; y < (height + 1); y++)
                {
                    int xTile = (int)Event[_id].Location.X / Engine.GameBoard.TileSize;
                    int yTile = (int)Event[_id].Location.Y / Engine.GameBoard.TileSize;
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
                    if (Engine.Collision.CircleVsRectangle(new PointF(_x, _y), (float)_radius, new RectangleF(Event[_id].Location.X, Event[_id].Location.Y, (float)Event[_id].Size.Width, (float)Event[_id].Size.Height)))
                    {
                        return Do(_id, _isNpc, _npcID, _allowZoning);
                    }
                }
            }
            return false;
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
                        currentID = _id;
                        lock (daKey)
                        {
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
                                // Single quotes are escaped so the text stays inside the Lua
                                // string literals. A null caption becomes empty.
                                Engine.Scripting.DoString("MessageBox.Show('" + Event[_id].Message.Replace("'", "\\'") + "', '" + (Event[_id].MessageCaptionText ?? "").Replace("'", "\\'") + "')");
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
                                        Engine.Scripting.DoString("MessageBox.Show('" + Event[_id].Message.Replace("'", "\\'") + "', '" + (Event[_id].MessageCaptionText ?? "").Replace("'", "\\'") + "')");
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
                                // A copy in the temp folder, left by an earlier save, is preferred
                                // over the project copy. The last LoadMap argument says which one
                                // was used.
                                string zonePathTemp = System.IO.Path.Combine((string)Setting.FileLocations.TempFolder, Event[_id].MapName);
                                string zonePathOrg = System.IO.Path.Combine((string)Setting.FileLocations.ProjectPath, Event[_id].MapName);
                                // Saves before MapName is changed, so the current map is stored
                                // under its own name. Removing "\Temp" gives the parent folder,
                                // e.g. "C:\Game\Temp" becomes "C:\Game".
                                if (Event[_id].SaveMap)
                                {
                                    using (Common.Saver saver = new Saver())
                                    {
                                        saver.saveLevel(Setting.FileLocations.TempFolder.Replace(@"\Temp", ""), "Temp", Engine.MapName);
                                    }
                                }
                                Engine.MapName = Event[_id].MapName;
                                if (System.IO.File.Exists(zonePathTemp))
                                {
                                    ThreadController.LoadMap(zonePathTemp, Event[_id].ZoneToIndex.X, Event[_id].ZoneToIndex.Y, Engine.GameBoard.Player.Layer, true);
                                }
                                else
                                {
                                    ThreadController.LoadMap(zonePathOrg, Event[_id].ZoneToIndex.X, Event[_id].ZoneToIndex.Y, Engine.GameBoard.Player.Layer, false);
                                }
                                // Returns as soon as the load starts, so the OccursOnce removal
                                // below is not reached on this path.
                                return true;
                            }
                            else
                            {
                                // ZoneToIndex is in tiles. With TileSize 32, (3,5) becomes pixel
                                // (96,160).
                                Engine.GameBoard.Player.SetLocation(Event[_id].ZoneToIndex.X * Engine.GameBoard.TileSize, Event[_id].ZoneToIndex.Y * Engine.GameBoard.TileSize);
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
        /// An original value of 0 means not yet captured, so the first call stores the tile's base
        /// value. A base tile of 0 is captured again on every call. The tile then shows base +
        /// OnFrame.
        /// </summary>
        public void AnimaterByLayerXAxis(int _layer, int _xTile, int _yTile, int _eventID)
        {
            if (Engine.GameBoard.Tile[_xTile, _yTile].OrginalLayer[_layer] == 0)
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

                        //Calculate the index position based on current location
                        int xIndex = (int)tmp.Location.X / Engine.GameBoard.TileSize;
                        int yIndex = (int)tmp.Location.Y / Engine.GameBoard.TileSize;

                        //Assuming the event is aligned to the Tile Grid correctly, what would the offset be?
                        int xOffset = (int)tmp.Location.X - (xIndex * Engine.GameBoard.TileSize);
                        int yOffset = (int)tmp.Location.Y - (yIndex * Engine.GameBoard.TileSize);

                        // Events smaller than a tile still mark one tile. A misaligned event gets
                        // one more tile on that axis, so Width 32 at X 70 marks columns 2 and 3.
                        int width = (int)Math.Round((double)((float)tmp.Size.Width / (float)Engine.GameBoard.TileSize));
                        int height = (int)Math.Round((double)((float)tmp.Size.Height / (float)Engine.GameBoard.TileSize));
                        if (width < 1)
                        {
                            width = 1;
                        }
                        if (height < 1)
                        {
                            height = 1;
                        }
                        //Account for misaligned tiles by increasing the axis
                        if (xOffset > 0)
                        {
                            width += 1;
                        }
                        if (yOffset > 0)
                        {
                            height += 1;
                        }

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
