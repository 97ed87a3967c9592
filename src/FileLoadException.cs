namespace Brivizo;

using System;

/// <summary>
/// Carries the failing path and whether the file was missing, alongside the message and inner
/// exception.
/// </summary>
public class FileLoadException : Exception
{
    public FileLoadException(string path, bool isFileMissing)
    {
        this.Path = path;
        this.FileNotFound = isFileMissing;
    }

    public FileLoadException(string path, bool isFileMissing, string message)
        : base(message)
    {
        this.Path = path;
        this.FileNotFound = isFileMissing;
    }

    public FileLoadException(string path, bool isFileMissing, string message, Exception innerException)
        : base(message, innerException)
    {
        this.Path = path;
        this.FileNotFound = isFileMissing;
    }

    public string Path { get; private set; }
    public bool FileNotFound { get; private set; }
}
