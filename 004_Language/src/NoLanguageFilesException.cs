/*
 * Signals missing language files and carries the searched directory in Path for callers.
 */
using System;

namespace Language
{
	public class NoLanguageFilesException:Exception
	{
		public string Path;

		public NoLanguageFilesException(string message, Exception innerException,string path)
			: base(message, innerException) {
			this.Path = path;
		}
	}
}
