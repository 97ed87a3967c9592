namespace Brivizo
{
	/// <summary>
	/// Called on the main thread (from File.Update) when a file has loaded.
	/// </summary>
	public delegate void FileLoadedDelegate(FileResult result);

	/// <summary>
	/// Called on the main thread (from File.Update) when a file failed to load; result.Error holds the cause.
	/// </summary>
	public delegate void FileErrorDelegate(FileResult result);
}
