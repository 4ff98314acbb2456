/*
 * Starts map loading on a background thread. LoadMap copies its arguments into a new Loader and
 * adds the editor controls only in editor state. It then pauses input, adjusts music and runs
 * Loader.LoadLevel on a lowest-priority thread, returning at once. The running thread is kept in
 * LoaderThread.
 */
namespace Common
{
    using DRALETEC.Common;
    using System.Threading;
    using System.Windows.Forms;

    public class ThreadController
    {

        /// <summary>
        /// Game-side entry point: every editor control is passed as null, so only the map, zone
        /// indices, layer and resource flag matter.
        /// </summary>
        public static void LoadMap(string _filename, int _zoneInIndexX, int _zoneInIndexY, int _ZoneInlayer, bool _overrideResource)
        {
            LoadMap(_filename, _zoneInIndexX, _zoneInIndexY, _ZoneInlayer, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, _overrideResource);
        }
        public static void LoadMap(string _filename, int _zoneInIndexX, int _zoneInIndexY, int _ZoneInlayer, TabControl _tcTileSets, ToolStripProgressBar _progressBar, TreeView tvMap, ContextMenuStrip contextItem, ContextMenuStrip contextDropItem, ContextMenuStrip contextNPC, ContextMenuStrip contextSong, ContextMenuStrip contextEffect, ContextMenuStrip contextPath, TrackBar hScrollBar1, TrackBar vScrollBar1, MouseEventHandler _mouseUp, MouseEventHandler _mouseDown, MouseEventHandler _mouseMove, PaintEventHandler _paint, ContextMenuStrip _contextTileSetSettings, PropertyGrid _propertyGrid, ContextMenuStrip _contextEmitter, TreeView _tvProject, bool _overrideResource)
        {
            Loader loader = new Loader();
            loader.filename = _filename;
            loader.zoneInIndexX = _zoneInIndexX;
            loader.zoneInIndexY = _zoneInIndexY;
            loader.ZoneInlayer = _ZoneInlayer;
            loader.OverrideResource = _overrideResource;
            // Outside the editor the control fields on the loader stay unset.
            loader.IsEditor = (Engine.CurrentState == Engine.State.Editor);

            if (loader.IsEditor)
            {
                loader.vScrollBar1 = vScrollBar1;
                loader.hScrollBar1 = hScrollBar1;
                // tvMap and tvProject are static on Loader, so each call replaces them for every
                // Loader, not just this one.
                Loader.tvMap = tvMap;
                loader.contextItem = contextItem;
                loader.contextDropItem = contextDropItem;
                loader.contextNPC = contextNPC;
                loader.contextSong = contextSong;
                loader.contextEffect = contextEffect;
                loader.contextEmitter = _contextEmitter;
                loader.ContextPath = contextPath;
                loader.tcTileSets = _tcTileSets;
                loader.progressBar = _progressBar;
                loader.mouseDown = _mouseDown;
                loader.mouseMove = _mouseMove;
                loader.mouseUp = _mouseUp;
                loader.paint = _paint;
                loader.contextTileSetSettings = _contextTileSetSettings;
                loader.propertiesGrid = _propertyGrid;
                Loader.tvProject = _tvProject;
            }

            Engine.PauseInput = true;

            if (Engine.CurrentState == Engine.State.Editor)
            {
                Engine.Music.Stop();
            }

            Engine.Music.AutoPlay = true;

            // LoadLevel runs on the new thread while the caller carries on. LoaderThread is
            // overwritten on each call, so it refers only to the latest load.
            LoaderThread = new Thread(new ThreadStart(loader.LoadLevel));
            LoaderThread.Priority = ThreadPriority.Lowest;
            LoaderThread.Start();
        }

        private static string loaderThreadKey = "loaderThreadKey";
        public static Thread loaderThread;
        /// <summary>
        /// The getter and setter share one lock object, so reads and writes through the property do
        /// not interleave.
        /// </summary>
        public static Thread LoaderThread
        {
            get
            {
                lock (loaderThreadKey)
                {
                    return loaderThread;
                }
            }
            set
            {
                lock (loaderThreadKey)
                {
                    loaderThread = value;
                }
            }
        }
    }
}
