/*
 * Copies and lists directory contents, checks whether a script file name exists, downloads a URL
 * as decoded text, and fills a project object from a line-based file. Files.FileNamePureMatch
 * depends on Directory.GetAllFilesSafe and must allow for the nulls it returns. Each copy method
 * makes the target path by removing _from from each source path and appending what is left to _to.
 * FileProject.Read fills the public fields from the file in a fixed line order, and each field
 * keeps its default when the file ends before that field's line.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

namespace LEIO {
    public class Directory {
        /// <summary>
        /// Copies only the files at the top level of _from and overwrites existing ones. For
        /// example, _from "C:\a" and file "C:\a\x.lua" leave "\x.lua", so with _to "C:\b" the copy
        /// goes to "C:\b\x.lua".
        /// </summary>
        public static void Copy(string _from, string _to) /*Standard Method*/ {
            System.IO.Directory.CreateDirectory(_to);
            foreach (string s in System.IO.Directory.GetFiles(_from)) {
                string f = s.Replace(_from, "");
                System.IO.File.Copy(s, _to + f, true);
            }
        }
        /// <summary>
        /// The filter is a case-insensitive substring test on the name that is left, so ".lua" also
        /// matches "x.LUA" and "x.luac".
        /// </summary>
        public static void Copy(string _from, string _to, string _contains)  /*File should contain this string, like .lua for configs*/ {
            System.IO.Directory.CreateDirectory(_to);
            foreach (string s in System.IO.Directory.GetFiles(_from)) {
                string f = s.Replace(_from, "");
                if (f.ToLowerInvariant().Contains(_contains.ToLowerInvariant())) {
                    System.IO.File.Copy(s, _to + f, true);
                }
            }
        }

        public static void Open(string _directory) {
            // The directory is created first so that the path handed to Process.Start exists.
            ExistOrCreate(_directory);
            System.Diagnostics.Process.Start(_directory);
        }

        public static void ExistOrCreate(string _directory) {
            if (!(System.IO.Directory.Exists(_directory))) {
                System.IO.Directory.CreateDirectory(_directory);
            }
        }

        /// <summary>
        /// The result has the same length as the directory listing. Matching entries become bare
        /// file names and every other entry becomes null. The match is a substring test on the full
        /// path, so "lua" also matches "x.vlua" and any file whose folder name contains "lua".
        /// </summary>
        public static string[] GetAllFilesSafe(string _path, string _fileExstinsion) {
            string[] stringarray = System.IO.Directory.GetFiles(_path);
            for (int i = 0; i < stringarray.Length; i++) {
                if (stringarray[i].Contains(_fileExstinsion)) {
                    // The bare file name.
                    stringarray[i] = Path.GetFileName(stringarray[i]);
                } else {
                    stringarray[i] = null;
                }
            }
            return stringarray;
        }

        public static void CopyWithSubs(string _from, string _to) {
            System.IO.Directory.CreateDirectory(_to);
            foreach (string s in System.IO.Directory.GetFiles(_from)) {
                string file = s.Replace(_from, "");
                System.IO.File.Copy(s, _to + file, true);
            }
            foreach (string s in System.IO.Directory.GetDirectories(_from)) {
                string file = s.Replace(_from, "");
                CopyWithSubs(s, _to + file);
            }

        }
    }

    public class Files {
        public static bool FileNamePureMatch(string _path, string _filename) {
            // The comparison is exact and case-sensitive against the bare name. Null entries never
            // equal a non-null _filename. The "lua" pass also covers every "vlua" name, so the
            // first loop only returns earlier.
            foreach (string alf in Directory.GetAllFilesSafe(_path, "vlua")) {
                if (alf == _filename) {
                    return true;
                }
            }
            foreach (string alf in Directory.GetAllFilesSafe(_path, "lua")) {
                if (alf == _filename) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads _url within _timeout milliseconds and decodes the body with the named
        /// encoding. Any exception, including a timeout or an HTTP error status, gives "" and
        /// closes the response if one was received.
        /// </summary>
        public static string WebFileToString(string _encoding, string _url, int _timeout) {
            System.Net.HttpWebResponse httpWebResponse = null;
            try {
                byte[] bytes = new byte[8192];
                System.Net.HttpWebRequest httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(_url);
                httpWebRequest.Timeout = _timeout;
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream stream = httpWebResponse.GetResponseStream();
                string text = null;
                int count;
                // The whole body is read first and decoded once, so a character split between two
                // reads stays whole.
                MemoryStream body = new MemoryStream();
                while ((count = stream.Read(bytes, 0, bytes.Length)) > 0)
                    body.Write(bytes, 0, count);
                bytes = body.ToArray();
                count = bytes.Length;
                // The encoding name is lowercased before the switch, so "UTF8" and "utf8" select
                // the same case. An unknown name falls through to ASCII.
                switch (_encoding.ToLower()) {
                    case "utf8":
                        text = Encoding.UTF8.GetString(bytes, 0, count);
                        break;
                    case "utf7":
                        text = Encoding.UTF7.GetString(bytes, 0, count);
                        break;
                    case "bigendianunicode":
                        text = Encoding.BigEndianUnicode.GetString(bytes, 0, count);
                        break;
                    case "unicode":
                        text = Encoding.Unicode.GetString(bytes, 0, count);
                        break;
                    case "utf32":
                        text = Encoding.UTF32.GetString(bytes, 0, count);
                        break;
                    case "ascii":
                    default:
                        text = Encoding.ASCII.GetString(bytes, 0, count);
                        break;
                    // ASCII decoding turns each byte above 0x7F into '?', and this case then
                    // removes every "???" run. For example, a three-byte UTF-8 character becomes
                    // "???" and is dropped, while a two-byte character still leaves "??".
                    case "text":
                        text = Encoding.ASCII.GetString(bytes, 0, count).Replace("???", "");
                        break;
                }

                httpWebResponse.Close();
                return text;
            } catch 
            { 
                if (httpWebResponse != null)
                    httpWebResponse.Close();
                return ""; 
            }
        }
    }


    public class FileProject
{
    public string Version = "0.1.0.0";
    public string[] _sptVal0;
    public string _valPlayer;
    public bool _hasItems;
    public string[] Items;
    public bool _hasNpcs;
    public string[] NpcLines;
    public bool _hasEvents;
    public string[] Events;
    public bool _hasSpells;
    public string[] Spells;
    public bool _hasASpells;
    public string[] ASpells;
    public bool ForceUpdate;
    public string UpdateMessage = "";
    public string UpdatePath = "";
    public string VersionScript = "";
    public string UpdateMessageTitle = "";
    public int FPS = 30;
    public bool RunMinimized;
    public string UpdateNotesPath = "";
    public string UpdateRunArguments = "";
    public bool UpdateRestart;
    public bool UpdateNotesShowAfterInstall;

    public bool Read(string _file)
    {
        using (var reader = new System.IO.StreamReader(_file))
        {
            reader.ReadLine();
            _sptVal0 = reader.ReadLine().Split('|');
            _valPlayer = reader.ReadLine();

            var _strbuf = reader.ReadLine();
            if (_strbuf != null)
            {
                _hasItems = true;
            }
            else
            {
                // A missing line becomes three spaces, so Items holds one element "   " while
                // _hasItems stays false.
                _strbuf = "   ";
            }
            Items = _strbuf.Split('┴');

            var s = reader.ReadLine();
            if (s != null)
            {
                _hasNpcs = true;
            }
            else
            {
                s = "   ";
            }
            // When the line is missing, "   " split on spaces gives four empty strings.
            NpcLines = s.Split(' ');

            var e = reader.ReadLine();
            if (e != null)
            {
                _hasEvents = true;
            }
            else
            {
                e = "   ";
            }
            // When the line is missing, "   " contains no ']', so Events holds the single element
            // "   ".
            Events = e.Split(']');

            var sp = reader.ReadLine();
            if (sp != null)
            {
                _hasSpells = true;
            }
            else
            {
                // A missing spells line gives a single empty string, not an empty array.
                sp = "";
            }
            Spells = sp.Split('┴');

            var ase = reader.ReadLine();
            if (ase != null)
            {
                _hasASpells = true;
            }
            else
            {
                ase = "";
            }
            ASpells = ase.Split('┴');
            if (!reader.EndOfStream)
            {
                Version = reader.ReadLine();
            }
            // The engine's settings follow, one a line in the order of their fields; a file that ends
            // sooner keeps the defaults of the rest.
            string line = reader.ReadLine();
            // Convert.ToBoolean accepts "True" or "false" in any case and throws FormatException
            // on other text.
            if (line != null) { ForceUpdate = Convert.ToBoolean(line); line = reader.ReadLine(); }
            if (line != null) { UpdateMessage = line; line = reader.ReadLine(); }
            if (line != null) { UpdatePath = line; line = reader.ReadLine(); }
            if (line != null) { VersionScript = line; line = reader.ReadLine(); }
            if (line != null) { UpdateMessageTitle = line; line = reader.ReadLine(); }
            // A line that is not an integer throws, and the exception leaves Read.
            if (line != null) { FPS = Convert.ToInt32(line); line = reader.ReadLine(); }
            if (line != null) { RunMinimized = Convert.ToBoolean(line); line = reader.ReadLine(); }
            if (line != null) { UpdateNotesPath = line; line = reader.ReadLine(); }
            if (line != null) { UpdateRunArguments = line; line = reader.ReadLine(); }
            if (line != null) { UpdateRestart = Convert.ToBoolean(line); line = reader.ReadLine(); }
            if (line != null) { UpdateNotesShowAfterInstall = Convert.ToBoolean(line); }

            reader.Close();
        }

        return true;
    }

    public bool Write()
    {
        return true;
    }
}

}
