/*
 * Builds lines of script text and lets the user pick media files to put in them. FileAdd and
 * VideoAdd each open a file dialog in a folder under the project media path. When the chosen file
 * lies outside that folder, they copy it in. They return a script line holding the bare file name,
 * or an empty string if the dialog is cancelled.
 */
using System.IO;
using System.Windows.Forms;

namespace DataEditor
{
	public class ZeroScripting
	{
		/// <summary>
		/// Format strings take the name in {0}; all of them except Header end with CRLF.
		/// </summary>
		public string Header = "Scripting_RegisterClass(\"{0}\")";
		public string UIClear = "UI.Clear()\r\n";
		public string MusicStop = "Music.Stop()\r\n";
		public string SoundPlay = "Sound.Play(\"{0}\")\r\n";
		public string VideoPlay = "Video.Play(\"{0}\")\r\n";
		public string NextLine = "\r\n";
		
		public string AddHeader(string _type)
		{
			return string.Format(Header, _type);
		}
		
		public string FileAdd(string _projectPathMediaSafe, string _filter, string _folder, string _title, string _script)
		{
			OpenFileDialog _openFile = new OpenFileDialog();
			_openFile.Filter = _filter;
			_openFile.CheckFileExists = true;
			_openFile.Title = _title;

			// The paths are joined by plain concatenation, so the media path and _folder must each
			// end with a path separator.
			_openFile.InitialDirectory = _projectPathMediaSafe + _folder;

			string _fileName = "";
			string text = "";

			_openFile.FileName = _fileName;
			if (_openFile.ShowDialog() == DialogResult.OK)
			{
				_fileName = _openFile.SafeFileName;
				// The case-insensitive comparison of full paths detects a file already in the
				// target folder; a same-named file already there is kept.
				if (_openFile.FileName.ToLowerInvariant() != _projectPathMediaSafe.ToLowerInvariant() + _folder + _openFile.SafeFileName.ToLowerInvariant())
				{
					if (!File.Exists(_projectPathMediaSafe + _folder + _openFile.SafeFileName))
					{
						File.Copy(_openFile.FileName, _projectPathMediaSafe + _folder + _openFile.SafeFileName, true);
					}
				}
				
				// With SoundPlay as _script and a.wav chosen, this gives Sound.Play("a.wav")
				// followed by CRLF.
				text = string.Format(_script, _fileName);
			}

			_openFile.Dispose();
			_openFile = null;

			return text;
		}
		
		public string VideoAdd(string _projectPathMediaSafe, string _filter)
		{
			OpenFileDialog _openFile = new OpenFileDialog();
			_openFile.Filter = _filter;
			_openFile.CheckFileExists = true;
			_openFile.Title = "Video Files";

			_openFile.InitialDirectory = _projectPathMediaSafe + "Video\\";

			string _fileName = "";
			string text = "";

			_openFile.FileName = _fileName;
			if (_openFile.ShowDialog() == DialogResult.OK)
			{
				_fileName = _openFile.SafeFileName;
				if (_openFile.FileName.ToLowerInvariant() != _projectPathMediaSafe.ToLowerInvariant() + "Video\\" + _openFile.SafeFileName.ToLowerInvariant())
				{
					// Here a same-named file already in Video\ is overwritten.
					File.Copy(_openFile.FileName, _projectPathMediaSafe + "Video\\" + _openFile.SafeFileName, true);
				}
				
				text = "Video.Play(\"" + _fileName + "\")\r\n";
			}

			_openFile.Dispose();
			_openFile = null;

			return text;
		}
	}
}
