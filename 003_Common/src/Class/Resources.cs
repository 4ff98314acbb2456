using System.IO;
using System.Windows.Forms;

namespace Common.Class
{
    /// <summary>
    /// One of the game's packs: a folder next to the program, its files looked up by bare name.
    /// A missing folder is not an error; each lookup then fails on its own.
    /// </summary>
    public class ResourcePack
    {
        readonly string name;
        string folder;

        public ResourcePack(string _name)
        {
            name = _name;
        }

        public void Init()
        {
            folder = Path.Combine(Application.StartupPath, name);
        }

        /// <summary>The pack's file of that name; the folder part of the name is ignored.</summary>
        public string PathOf(string _file)
        {
            if (folder == null)
                Init();
            return Path.Combine(folder, Path.GetFileName(_file.Replace('\\', '/')));
        }
    }

    /// <summary>The game's maps (the Maps folder).</summary>
    public static class MapsResources
    {
        public static readonly ResourcePack Pack = new ResourcePack("Maps");
        public static void Init() { Pack.Init(); }
    }

    /// <summary>The game's sounds and music (the Sound folder).</summary>
    public static class SoundResources
    {
        public static readonly ResourcePack Pack = new ResourcePack("Sound");
        public static void Init() { Pack.Init(); }
    }

    /// <summary>The game's 3D models (the Meshes folder).</summary>
    public static class MeshResources
    {
        public static readonly ResourcePack Pack = new ResourcePack("Meshes");
        public static void Init() { Pack.Init(); }
    }

    /// <summary>
    /// The game's scripts (the Scripts folder), each file holding its script in CryptorEngine's
    /// format.
    /// </summary>
    public static class ScriptingResources
    {
        public static readonly ResourcePack Pack = new ResourcePack("Scripts");
        public static void Init() { Pack.Init(); }

        /// <summary>The stored (encrypted) text of the named script, or null when the pack lacks it.</summary>
        public static string GetString(string _name)
        {
            string file = Pack.PathOf(_name);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }
    }
}
