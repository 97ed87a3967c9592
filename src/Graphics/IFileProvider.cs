namespace Brivizo
{
    /// <summary>
    /// Platform image loading for File: LoadImage runs on a worker thread, ImageToCanvas on the
    /// main thread.
    /// </summary>
    internal interface IFileProvider
    {
        /// <summary>
        /// Returns the decoded image, or null with res.Error set.
        /// </summary>
        object LoadImage(FileResult res);

        Canvas ImageToCanvas(FileResult result);
    }
}
