namespace Brivizo
{
	/// <summary>
	/// Where a path given to File.Load is resolved from (see File.TransformPath).
	/// </summary>
	public enum FileLocation
	{
		/// <summary>The path is used as given, made absolute.</summary>
		Direct,
		/// <summary>The path is relative to the application's content folder.</summary>
		AppContent,
		/// <summary>The path is relative to the user storage folder.</summary>
		Storage,
		/// <summary>The path is "BaseFolder/rest", resolved in the storage folder of that base folder.</summary>
		SpecificStorage,
	}
}
