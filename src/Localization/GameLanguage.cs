using System.Collections.Generic;
using Brivizo.Text;

namespace Brivizo.Localization
{
	/// <summary>
	/// The strings of one language, read from a tab-separated table: one row per string, the key in
	/// the first column and one column per language. With a header row, the header names the
	/// languages and languageName picks the column; otherwise (or with no languageName) the second
	/// column is used.
	/// </summary>
	public class GameLanguage : IAsset
	{
		private FileResult<TextFile> fileRes;
		private string languageName;
		private bool hasHeader;
		private Dictionary<string, string> strings = new Dictionary<string, string>();

		public bool Ready => Loaded;

		public bool Loaded { get; protected set; }

		public string Name { get; protected set; }

		public event AssetLoadedHandler OnLoad;

		/// <summary>
		/// The string with the given key in this language.
		/// </summary>
		public string this[string key] => strings[key];

		/// <summary>
		/// args: the language name (string, may be null) and whether the table has a header row (bool).
		/// </summary>
		public void Load(ContentManager content, string file, string name, params object[] args)
		{
			Name = name;
			languageName = (string)args[0];
			hasHeader = (bool)args[1];
			fileRes = File.Load<TextFile>(file);
		}

		public void FinalizeContent()
		{
			if (fileRes == null || !fileRes.Loaded || Loaded)
			{
				return;
			}
			string[] lines = fileRes.Value.Contents.Replace("\r", "").Split('\n');
			int column = 1;
			if (hasHeader && languageName != null)
			{
				column = System.Array.IndexOf(lines[0].Split('\t'), languageName);
				if (column < 1)
				{
					throw new KeyNotFoundException("Language '" + languageName + "' is not in the header of '" + Name + "'");
				}
			}
			for (int i = hasHeader ? 1 : 0; i < lines.Length; i++)
			{
				string[] cells = lines[i].Split('\t');
				if (cells.Length > column)
				{
					strings[cells[0]] = cells[column];
				}
			}
			Loaded = true;
			fileRes = null;
			OnLoad?.Invoke(this);
		}
	}
}
