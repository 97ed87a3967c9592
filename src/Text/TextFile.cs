/*
 * Holds a string as an IFileResult, converting implicitly back to string and explicitly from
 * string; the parameterless constructor leaves the contents null.
 */
namespace Brivizo.Text
{
	[LoadableFrom(FileType.Text)]
	public class TextFile : IFileResult
	{
		string contents;

		public TextFile()
		{
		}

		[System.Runtime.CompilerServices.Reflectable]
		public TextFile(string contents)
		{
			this.contents = contents;
		}

		public override string ToString()
		{
			return contents.ToString();
		}

		public static implicit operator string(TextFile text)
		{
			return text.contents;
		}

		public static explicit operator TextFile(string text)
		{
			return new TextFile(text);
		}

		public string Contents { get { return this.contents; } }
	}
}
