using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

namespace Language
{
	public class Lang
	{
		static string wordLock="wordLock";
		List<StringList> words = new List<StringList>();
		public string Current = "En";
		#region Public Members

		private List<StringList> Words
		{
			get { return words; }
			set { words = value; }
		}

		public int Count
		{
			get { return Words.Count; }
		}

		/// <summary>
		/// Writes the current language name to file in 'fileLocation'
		/// </summary>
		public void WriteCurrentToFile(string fileLocation)
		{
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileLocation))
			{
				sw.WriteLine(Current);
				sw.Close();
			}
		}
		/// <summary>
		/// Reads the current language name from file in 'fileLocation' returns true or false( if the file exists)
		/// </summary>
		/// <param name="fileLocation"></param>
		/// <returns></returns>
		public bool ReadCurrentFromFile(string fileLocation)
		{
			if (System.IO.File.Exists(fileLocation))
			{
				using (System.IO.StreamReader f = new System.IO.StreamReader(fileLocation))
				{
					Current = f.ReadLine();
					f.Close();
					return true;
				}
			}
			return false;
		}

		public void Dispose()
		{
			Words.Clear();
			Words = null;
		}

		//	Read the enabled Langauge file into memory
		/// <summary>
		/// Reads the current language file
		/// </summary>
		public void ReadValues(string _path) {		//Light read (Current)
			ReadValues(_path, Current);
		}
		public void ReadValues(string _path, string _lang) {
			try {
				// The old words are cleared before the load, so a failed load leaves an empty
				// table and GetString returns its input unchanged.
				Words.Clear();
				// The file name is the language code plus ".xml", matching the names listed by
				// Fill.ComboBox.
				using (XmlReader reader = XmlReader.Create(Path.Combine(_path, _lang + ".xml"))) {
					bool reading = reader.Read();
					while (reading) {
						if (reader.NodeType == XmlNodeType.Element && reader.Name == "L") {
							StringList l = new StringList();
							l.name = reader["name"];
							// ReadElementString moves past the element onto the next node, which
							// may be the next entry, so no Read follows it.
							l.value = reader.ReadElementString().Trim();
							Words.Add(l);
						} else {
							reading = reader.Read();
						}
					}
					reader.Close();
				}
			} catch (Exception ex) {
				// Any read or parse error is rethrown with the file name; the original exception
				// is not kept as the inner exception.
				throw new Exception("Failed to load language file ( " + _lang + ".xml ). Problem[ " + ex.Message + " ] ");
			}
		}
		/// <summary>
		/// Returns the new translation if there is one otherwise returns the normal text
		/// </summary>
		/// <param name="_text"></param>
		/// <returns></returns>
		public string GetString(string _text) {
			// Lookup is linear and the first entry with a matching name wins when names repeat.
			lock (wordLock) {
				// Words is null after Dispose, and lookup then falls back to returning the text
				// unchanged.
				if (Words != null) {
					for (int i = 0; i < Words.Count; i++) {
						if (Words[i] != null && Words[i].name == _text) {
							return Words[i].value;
						}
					}
				}
			}
			return _text;
		}

		/// <summary>
		/// A format error or a missing placeholder in the translation returns the untranslated key.
		/// </summary>
		public string GetString(string _text, object _arg0) {
			try{
				return string.Format(GetString(_text), _arg0);
			}catch{
			}
			return _text;
		}

		public string GetString(string _text, object _arg0,object _arg1) {
			try {
				// Both arguments are translated too; a null argument throws and falls back to the
				// key.
				return string.Format(GetString(_text), GetString(_arg0.ToString()), GetString(_arg1.ToString()));
			} catch {
			}
			return _text;
		}

		//Update controls
		/// <summary>
		/// Update all the controls in a Controls.ControlCollection
		/// </summary>
		/// <param name="_controls"></param>
		public void Update(Control.ControlCollection _controls) {
			foreach (Control control in _controls) {
				// Text of one character or less is left alone, so single symbols are never
				// translated.
				if (control.Text.Length > 1) {
					control.Text = GetString(control.Text);
				}
				if (control.Controls.Count > 0) {
					// Recurses into containers so nested panels and group boxes are translated
					// too.
					Update(control.Controls);
				}
			}
		}
		/// <summary>
		/// Update all the ToolStrips in a Component.ComponentCollection
		/// </summary>
		/// <param name="_controls"></param>
		public void Update(ComponentCollection _controls) {
			foreach (object control in _controls) {
				if (control is ContextMenuStrip) {
					if (((ContextMenuStrip)control).Items.Count > 0) {
						Update(((ContextMenuStrip)control).Items);
					}
				}
			}
		}
		//Update the tool strips
		/// <summary>
		/// Updates all the toolstrips in a ToolStripItemCollection
		/// </summary>
		/// <param name="_controls"></param>
		public void Update(ToolStripItemCollection _controls) {
			foreach (ToolStripItem menu in _controls) {
				try {
					// Separators and other non-menu items are skipped; errors on one item do not
					// stop the rest.
					if (menu is ToolStripMenuItem) {
						if (menu.Text.Length > 1) {
							menu.Text = GetString(menu.Text);
						}
						if (menu.ToolTipText != null && menu.ToolTipText.Length > 1) {
							menu.ToolTipText = GetString(menu.ToolTipText);
						}
						if (((ToolStripMenuItem)menu).DropDownItems.Count > 0) {
							Update(((ToolStripMenuItem)menu).DropDownItems);
						}
					}
				} catch { }
			}
		}

		/// <summary>
		/// Update all the tree nodes in a Treenodecollection
		/// </summary>
		/// <param name="_treeNodeCollection"></param>
		public void Update(TreeNodeCollection _treeNodeCollection) {
			foreach (TreeNode treenode in _treeNodeCollection) {
				if (treenode.Text != null && treenode.Text.Length > 1) {
					treenode.Text = GetString(treenode.Text);
				}
				if (treenode.ToolTipText != null && treenode.ToolTipText.Length > 1) {
					treenode.ToolTipText = GetString(treenode.ToolTipText);
				}
				if (treenode.Nodes != null && treenode.Nodes.Count > 0) {
					Update(treenode.Nodes);
				}
			}
		}
		#endregion	//Public
	}
}
