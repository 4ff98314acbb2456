using System.IO;
using System.Windows.Forms;

namespace LESprite
{
    /// <summary>
    /// The game's packed textures, looked up by bare file name. The pack is the folder "Textures"
    /// next to the program, or the folder given to Init.
    /// </summary>
    public static class TextureResources
    {
        static string folder = "";

        /// <summary>
        /// Chooses the pack; "" takes the Textures folder next to the program. A missing folder
        /// is not an error: every lookup then fails on its own.
        /// </summary>
        public static void Init(string _path)
        {
            folder = _path.Length > 0 ? _path : Path.Combine(Application.StartupPath, "Textures");
        }

        /// <summary>
        /// Opens the named texture; throws FileNotFoundException when the pack lacks it.
        /// </summary>
        public static Stream GetFileStream(string _name)
        {
            return File.OpenRead(Path.Combine(folder, _name));
        }
    }
}
