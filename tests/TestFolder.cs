/*
 * Gives each test its own folder under the temp path, named by a new GUID, and writes files into
 * it by relative name.
 */
using System;
using System.IO;

namespace Tests
{
    /// <summary>A fresh folder under the temp path, deleted with the test.</summary>
    public sealed class TestFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "t" + Guid.NewGuid().ToString("N"));

        public TestFolder() { Directory.CreateDirectory(Path); }

        public string File(string name, string text)
        {
            string file = System.IO.Path.Combine(Path, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// An IOException while deleting is ignored, so cleanup does not fail the test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(Path, true); } catch (IOException) { } }
    }
}
