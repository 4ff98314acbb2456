using System;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.IO;

namespace Language
{
	public class Fill
	{
		/// <summary>
		/// Fills a combobox with all language options in the application base directory 'Language' folder
		/// </summary>
		public void ComboBox(ComboBox _cb, string _currentlanguage, bool _usesCode)
		{
			_cb.Items.Clear();

			string d = Path.Combine(Application.StartupPath, "Language");
			if (!Directory.Exists(d)) {
				throw new NoLanguageFilesException("Language directory does not exist. Reinstall the application.", null,d);
			}

			string[] files = Directory.GetFiles(d);
			int selected=0;
			int matched=0;
			foreach (string file in files)
			{
				// Only the file name, e.g. "de-DE.xml".
				string temp = Path.GetFileName(file);
				// The match and the ".xml" removal ignore case, so "fr.XML" gives "fr".
				if (temp != null && temp.Length > 0 && temp.ToLowerInvariant().Contains(".xml"))
				{
					string fixedName = temp.Remove(temp.ToLowerInvariant().IndexOf(".xml"), 4);
					try
					{
						NameNCode newname = new NameNCode();
						// A file name that is not a valid culture name throws here and the file is
						// silently skipped.
						CultureInfo cInfo = new CultureInfo(fixedName);
						newname.Name = cInfo.NativeName;
						newname.Code = fixedName;
						_cb.Items.Add(newname);

						if (!_usesCode) {
							// Name mode is a substring match, so the longest native name that
							// occurs in the stored text wins: a regional name over its neutral one.
							if (_currentlanguage.Contains(newname.Name) && newname.Name.Length > matched)
							{
								selected = _cb.Items.Count - 1;
								matched = newname.Name.Length;
							}
						} else {
							if(newname.Code == _currentlanguage) {
								selected = _cb.Items.Count - 1;
							}
						}
					}
					catch { }
				}
			}
			// If no file matched, index 0 is selected; with an empty list, setting index 0 throws,
			// which is turned into the missing-files exception.
			try {
				_cb.SelectedIndex = selected;
			}catch {
				try
				{
					_cb.SelectedIndex = 0;
				}
				catch {
					throw new NoLanguageFilesException("No langauge files exist. Reinstall the application.", null, d);
				}
			}
		}
	}
}
