/*
 * One translation entry: the source text in name, its translation in value.
 */
namespace Language
{
	public class StringList
	{
		public string name;
		public string value;
	}
}
