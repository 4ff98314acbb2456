/*
 * Holds one language choice, and ToString gives Name for combo box display.
 */
namespace Language
{
	public class NameNCode
	{
		public string Code;
		public string Name;

		public override string ToString()
		{
			return this.Name;
		}
	}
}
