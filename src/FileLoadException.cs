/*
 * Exception for a failed file load that keeps the path, and whether the file was missing, beside
 * the usual message and inner exception.
 */
namespace Brivizo;

using System;

public class FileLoadException : Exception
{
    /// <summary>
    /// Leaves the message to Exception's default.
    /// </summary>
    public FileLoadException(string path, bool fileNotFound)
    {
        this.Path = path;
        this.FileNotFound = fileNotFound;
    }

    public FileLoadException(string path, bool fileNotFound, string message)
        : base(message)
    {
        this.Path = path;
        this.FileNotFound = fileNotFound;
    }

    public FileLoadException(string path, bool fileNotFound, string message, Exception innerException)
        : base(message, innerException)
    {
        this.Path = path;
        this.FileNotFound = fileNotFound;
    }

    public string Path { get; private set; }
    public bool FileNotFound { get; private set; }
}
