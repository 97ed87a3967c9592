using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using Brivizo.Collections;
using Brivizo.Audio;
using Brivizo.Gif;
using Brivizo.DotNet;
using System.Linq;

namespace Brivizo
{
	/// <summary>
	/// Provides a means of loading files as a FileResult in a non-blocking manner
	/// </summary>
	public static class File
	{
		/// <summary>
		/// Not read by any code in this class; queued loads go straight to the thread pool.
		/// </summary>
		public const int MaxConcurrentLoadingFiles = 4;

		/// <summary>
		/// Plain Lists are not thread-safe, so these two are touched only from Load, FileLoaded and
		/// Update. Pool threads hand results back through finishedFiles instead.
		/// </summary>
		private static List<FileResult> loadingList = new List<FileResult>();
		private static List<FileResult> loadedList = new List<FileResult>();

		/// <summary>
		/// Keys are full paths produced by TransformPath with AppContent, so lookups must transform
		/// the same way first.
		/// </summary>
		private static readonly Dictionary<string, BinFileEntry> virtualFiles;

		private class FileWorkItem
		{
			public readonly LoadFunc Func;
			public readonly FileResult Res;

			public FileWorkItem(LoadFunc func, FileResult res)
			{
				this.Func = func;
				this.Res = res;
			}
		}
		
		private static StreamWriter debugWriter;
		private static FileStream debugStream;

		private static bool debug = false;

		private static readonly string[] pathSepArr = new string[] { Platform.PathSeparator };

		// Enough to do audio decoding off-thread and provide convenient access, but not much more.
		private static IFileProvider provider = new FNAFileProvider();
		/// <summary>
		/// The only structure shared with pool threads: workers enqueue here and EmptyQueue drains
		/// it.
		/// </summary>
		private static LockFreeQueue<FileResult> finishedFiles = new LockFreeQueue<FileResult>();
		/// <summary>
		/// Serialises audio decoding so only one pool thread calls into PlatformAudio at a time.
		/// </summary>
		private static object musicLock = new object();

		static File()
		{
			if (debug)
			{
				debugStream = new FileStream("_file_debug_brivizo.log",
					FileMode.Append, FileAccess.Write, FileShare.Write
				);
				debugWriter = new StreamWriter(debugStream);
				debugWriter.AutoFlush = true;
			}


			virtualFiles = new Dictionary<string, BinFileEntry>();
		}

		/// <summary>
		/// Adds all files in the binary collection to the virtual file list
		/// </summary>
		/// <param name="binFile"></param>
		/// <exception cref="FileLoadException"></exception>
		public static void AddVirtualFiles(BinFileCollection binFile)
		{
			// A collision throws part-way through, and the entries before it stay registered.
			foreach (BinFileEntry entry in binFile)
			{
				string name = TransformPath(entry.Name, FileLocation.AppContent);

				if(virtualFiles.ContainsKey(name))
				{
					throw new FileLoadException(name, false, "Virtual file collision, file '" + name + "' was added twice.");
				}

				virtualFiles[name] = entry;
			}
		}

		/// <summary>
		/// Returns the virtual file at the specified location, if it is present in the virtual file list
		/// </summary>
		/// <param name="location"></param>
		/// <returns></returns>
		private static BinFileEntry GetVirtualFile(string location)
		{
			if (virtualFiles.TryGetValue(location, out BinFileEntry entry))
			{
				return entry;
			}
			return null;
		}

		/// <summary>
		/// Returns whether the file at the specified location is present in the virtual file list
		/// </summary>
		/// <param name="location"></param>
		/// <param name="locType"></param>
		/// <returns></returns>
		public static bool IsVirtualFile(string location, FileLocation locType = FileLocation.AppContent)
		{
			// Virtual keys were made with AppContent, so another locType matches only if it yields
			// the same full path.
			location = TransformPath(location, locType);
			return virtualFiles.ContainsKey(location);
		}

		/// <summary>
		/// Whether a file exists on disk at the given path
		/// </summary>
		public static bool Exists(string path)
		{
			return System.IO.File.Exists(path);
		}

		/// <summary>
		/// Reads all bytes of the virtual file at the given full path, or else of the file on disk
		/// </summary>
		public static byte[] ReadAllBytes(string path)
		{
			BinFileEntry entry = GetVirtualFile(path);
			return entry != null ? (byte[])entry.Read() : System.IO.File.ReadAllBytes(path);
		}

		/// <summary>
		/// Opens the virtual file at the given full path, or else the file on disk, for reading
		/// </summary>
		public static Stream OpenRead(string path)
		{
			BinFileEntry entry = GetVirtualFile(path);
			return entry != null ? new MemoryStream((byte[])entry.Read(), false) : System.IO.File.OpenRead(path);
		}

		/// <summary>
		/// The time the file on disk was last written, in UTC
		/// </summary>
		public static DateTime GetLastWriteTimeUtc(string path)
		{
			return System.IO.File.GetLastWriteTimeUtc(path);
		}

		/// <summary>
		/// Transforms the location of a file from a relative path to a fully qualified path based on the given FileLocation
		/// </summary>
		/// <param name="location"></param>
		/// <param name="locType"></param>
		/// <returns></returns>
		/// <exception cref="NotImplementedException"></exception>
		/// <exception cref="InvalidFormatException"></exception>
		public static string TransformPath(string location, FileLocation locType)
		{
			// A rooted path ignores locType and is only made absolute.
			if (Platform.IsPathRooted(location) || locType == FileLocation.Direct)
			{
				return Platform.GetFullPath(location);
			}
			else if(locType == FileLocation.AppContent)
			{
				return Platform.CombinePaths(Platform.AppContentPath, Platform.NormalizePath(location));
			}
			else if(locType == FileLocation.Storage)
			{
				return Platform.CombinePaths(Platform.GetStoragePath(), location);
			}
			else if(locType == FileLocation.SpecificStorage)
			{
				location = Platform.NormalizePath(location);
				//Remove leading path separators
				while(location.StartsWith(Platform.PathSeparator)) location = location.Substring(Platform.PathSeparator.Length);

				// Splits at most once: with a separator of "/", "Saves/slot1/a.bin" gives "Saves"
				// and "slot1/a.bin".
				string[] split = location.Split(pathSepArr, 2, StringSplitOptions.RemoveEmptyEntries);

				// A location with no separator has no base folder and cannot be mapped.
				if (split.Length < 2)
				{
					throw new InvalidFormatException(string.Format("Could not transform File location '{0}' to {1} type: location did not include base folder", location, locType.GetName<FileLocation>()));
				}

				return Platform.GetStoragePath(split[0], split[1]);
			}

			throw new NotImplementedException("Unknown FileLocation type " + locType.GetName<FileLocation>()+" in File.TransformPath");
		}

		/// <summary>
		/// Loads a file from the given AppContent location as a T; poll the result's Loaded.
		/// </summary>
		public static FileResult<T> Load<T>(string location) where T : class, IFileResult
		{
			return Load<T>(location, null, null, FileLocation.AppContent, null);
		}

		/// <summary>
		/// Loads a file with the given name from the given location and FileLocation (AppContent by default) as a T
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="location"></param>
		/// <param name="onLoad"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static FileResult<T> Load<T>(string location, FileLoadedDelegate onLoad, string name = null) where T : class, IFileResult
		{
			return Load<T>(location, onLoad, null, FileLocation.AppContent, name);
		}

		/// <summary>
		/// Loads a file with the given name from the given location and FileLocation (AppContent by default) as a T
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="location"></param>
		/// <param name="onLoad"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static FileResult<T> Load<T>(string location, FileLoadedDelegate onLoad, FileLocation locType, string name = null) where T : class, IFileResult
		{
			return Load<T>(location, onLoad, null, locType, name);
		}

		/// <summary>
		/// Loads a file with the given name from the given location and FileLocation (AppContent by default) as a T
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="location"></param>
		/// <param name="onLoad"></param>
		/// <param name="onError"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static FileResult<T> Load<T>(string location, FileLoadedDelegate onLoad, FileErrorDelegate onError, string name = null) where T : class, IFileResult
		{
			return Load<T>(location, onLoad, onError, FileLocation.AppContent, name);
		}

		/// <summary>
		/// Loads a file with the given name from the given location and FileLocation (AppContent by default) as a T
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="location"></param>
		/// <param name="onLoad"></param>
		/// <param name="onError"></param>
		/// <param name="locType"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		/// <exception cref="MissingAttributeException"></exception>
		/// <exception cref="MissingConstructorException"></exception>
		/// <exception cref="FileLoadException"></exception>
		public static FileResult<T> Load<T>(string location, FileLoadedDelegate onLoad, FileErrorDelegate onError, FileLocation locType, string name = null) where T : class, IFileResult
		{
			// Location is made absolute up front, so every later existence check and read uses the
			// full path.
			location = TransformPath(location, locType);

			// T must declare which FileType it loads from, and must have a public constructor
			// taking exactly the matching intermediate type.
			LoadableFromAttribute attr = typeof(T).GetAttribute<LoadableFromAttribute>();
			if(attr == null)
			{
				throw new MissingAttributeException(typeof(T), typeof(LoadableFromAttribute));
			}

			FileType type = attr.FileType;
			ConstructorInfo c = null;

			if (type == FileType.Canvas)
			{
				c = typeof(T).GetConstructor(new Type[] { typeof(Canvas) });
				if (c == null)
				{
					throw new MissingConstructorException(typeof(T), new Type[] { typeof(Canvas) });
				}
			}
			else if (type == FileType.Binary)
			{
				c = typeof(T).GetConstructor(new Type[] { typeof(BinaryData) });
				if (c == null)
				{
					throw new MissingConstructorException(typeof(T), new Type[] { typeof(BinaryData) });
				}
			}
			else if (type == FileType.Text)
			{
				c = typeof(T).GetConstructor(new Type[] { typeof(string) });
				if (c == null)
				{
					throw new MissingConstructorException(typeof(T), new Type[] { typeof(string) });
				}
			}
			else if (type == FileType.BufferedAudio)
			{
				c = typeof(T).GetConstructor(new Type[] { typeof(Sound) });
				if (c == null)
				{
					throw new MissingConstructorException(typeof(T), new Type[] { typeof(Sound) });
				}
			}
			else if (type == FileType.StreamingAudio)
			{
				c = typeof(T).GetConstructor(new Type[] { typeof(Music) });
				if (c == null)
				{
					throw new MissingConstructorException(typeof(T), new Type[] { typeof(Music) });
				}
			}
			else if (type == FileType.AnimatedGif)
			{
				c = typeof(T).GetConstructor(new Type[] { typeof(AnimatedGif) });
				if (c == null)
				{
					throw new MissingConstructorException(typeof(T), new Type[] { typeof(AnimatedGif) });
				}
			}

			// The result is registered before the file is queued. The existence check inside the
			// Load* helpers throws to the caller of Load, not through onError.
			FileResult<T> res = new FileResult<T>(c, type, location, name, onLoad, onError);
			loadingList.Add(res);

			switch (type)
			{
				case FileType.Canvas:
					LoadCanvas<T>(res, location, onLoad, name);
					break;
				case FileType.Binary:
				// Binary also serves as the fallback for any FileType not listed.
				default:
					LoadBinary<T>(res, location, onLoad, name);
					break;
				case FileType.Text:
					LoadText<T>(res, location, onLoad, name);
					break;
				case FileType.BufferedAudio:
					LoadSound<T>(res, location, onLoad, name);
					break;
				case FileType.StreamingAudio:
					LoadMusic<T>(res, location, onLoad, name);
					break;
				case FileType.AnimatedGif:
					LoadGif<T>(res, location, onLoad, name);
					break;
			}
			return res;
		}

		/// <summary>
		/// Method called once a loaded file has been retrieved
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="result"></param>
		/// <exception cref="FileLoadException"></exception>
		private static void FileLoaded<T>(FileResult<T> result) where T : class, IFileResult
		{
			// Runs on the thread that calls EmptyQueue, so it may touch the non-thread-safe lists.
			loadingList.Remove(result);

			// On error no value is built and Loaded stays false, so Value reads as null.
			if(result.Error == null)
			{
				if(result.Type == FileType.Canvas)
				{
					Canvas data = ImageToCanvas(result);

					object value = result.InvokeConstructor(data);

                    result.SetValue(value);
				}
				else if (result.Type == FileType.Binary)
				{
					BinaryData data = RequestToBinaryData(result);

					object value = result.InvokeConstructor(data);

					result.SetValue(value);
				}
				else if (result.Type == FileType.Text)
				{
					string data = RequestToText(result);

					object value = result.InvokeConstructor(data);

					result.SetValue(value);
				}
				else if(result.Type == FileType.BufferedAudio)
				{
					Sound data = BufferedAudioToSound(result);

					object value = result.InvokeConstructor(data);

					result.SetValue(value);
				}
				else if(result.Type == FileType.StreamingAudio)
				{
					Music data = StreamingAudioToMusic(result);

					object value = result.InvokeConstructor(data);

					result.SetValue(value);
				}
				else if(result.Type == FileType.AnimatedGif)
				{
					AnimatedGif data = GetAnimatedGif(result);

					object value = result.InvokeConstructor(data);

					result.SetValue(value);
				}

				result.Loaded = true;
			}

			// Drops the raw buffer whether or not loading succeeded, so it is not held beyond this
			// point.
			result.IntermediateValue = null;
			loadedList.Add(result);
		}

		/// <summary>
		/// Calls all OnLoad/OnError functions of files which have loaded
		/// </summary>
		public static void Update()
		{
			// Entries are taken from the end, so callbacks run newest-first, not in completion
			// order.
			while(loadedList.Count > 0)
			{
				// Read before the try so the catch can still name the file after the entry is
				// removed.
				string fileLoc = loadedList[loadedList.Count - 1].Location;
				try
				{
					//Take the most recent loaded file and remove it from the list
					int index = loadedList.Count - 1;
					FileResult res = loadedList[index];
					loadedList.RemoveAt(index);

					if (res.Error == null)
					{
						res.OnLoad?.Invoke(res);
					}
					else if (res.OnError != null)
					{
						res.OnError(res);
					}
					else
					{
						// With no error handler the load error escapes Update. Entries still in
						// the list wait for the next call.
						throw res.Error;
					}
				}
				catch (OutOfMemoryException e)
				{
					if (debug)
					{
						debugWriter.WriteLine("Out of memory on file " + fileLoc + ": " + e.Message);
						debugWriter.WriteLine(e.StackTrace);
					}
					// Only out-of-memory is logged, and it is rethrown. Other exceptions from
					// callbacks also propagate.
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the correct MIME type based on the given file name.
		/// </summary>
		public static string MimeTypeFromFile(string file)
		{
			if (file == null) throw new ArgumentNullException("file");

			string ext = Platform.GetExtension(file);
			return MimeTypeFromExt(ext);
		}

		/// <summary>
		/// Returns the correct MIME type based on the given extension.
		/// </summary>
		public static string MimeTypeFromExt(string ext)
		{
			if (ext == null) throw new ArgumentNullException("ext");
			
			// Case-insensitive match. Cases carry no leading dot, so an extension passed as ".png"
			// falls through to octet-stream.
			switch (ext.ToLowerInvariant())
			{
				case "txt":
				case "ini":
				case "json":
				case "js":
				case "frag":
				case "vert":
					return "text/plain";
				case "htm":
				case "html":
				case "php":
				case "asp":
				case "aspx":
					return "text/html";
				case "png":
					return "image/png";
				case "jpg":
				case "jpeg":
					return "image/jpeg";
				case "gif":
					return "image/gif";
				case "bmp":
					return "image/bmp";
				case "svg":
					return "image/svg+xml";
				case "ogg":
					return "audio/ogg";
				case "mid":
				case "midi":
					return "audio/midi";
				case "wav":
					return "audio/wav";
				case "mp4":
					return "audio/mp4";
				case "mp3":
					return "audio/mpeg";
				case "tga":
					return "image/x-targa";
			}

			return "application/octet-stream";
		}

		/// <summary>
		/// Returns the correct MIME type based on the given byte array.
		/// </summary>
		public static string MimeTypeFromBinary(BinaryData data)
		{
			// PNG
			if (Png.PngImage.IsPng(data))
			{
				return "image/png";
			}

			// JPEG/JFIF
			if (	data.Length > 3 &&
				data[0] == 0xFF &&
				data[1] == 0xD8 &&
				data[2] == 0xFF	)
			{
				return "image/jpeg";
			}

			// GIF
			if (	data.Length > 4 &&
				data[0] == 0x47 &&
				data[1] == 0x49 &&
				data[2] == 0x46 &&
				data[3] == 0x38	)
			{
				return "image/gif";
			}

			// Ogg
			if (	data.Length > 4 &&
				data[0] == 0x4F &&
				data[1] == 0x67 &&
				data[2] == 0x67 &&
				data[3] == 0x53	)
			{
				return "audio/ogg";
			}

			// MIDI
			if (	data.Length > 4 &&
				data[0] == 0x4D &&
				data[1] == 0x54 &&
				data[2] == 0x68 &&
				data[3] == 0x64	)
			{
				return "audio/midi";
			}

			// WAV
			if (	data.Length > 4 &&
				data[0] == 0x52 &&
				data[1] == 0x49 &&
				data[2] == 0x46 &&
				data[3] == 0x46	)
			{
				return "audio/wav";
			}

			// MP4/MOV/3GP/etc
			if (	data.Length > 12 &&
				data[4] == 0x66 &&
				data[5] == 0x74 &&
				data[6] == 0x79 &&
				data[7] == 0x70 &&
				data[8] == 0x69 &&
				data[9] == 0x73 &&
				data[10] == 0x6F &&
				data[11] == 0x6D	)
			{
				return "audio/mp4";
			}

			// MP3
			if (	data.Length > 3 &&
				data[0] == 0x49 &&
				data[1] == 0x44 &&
				data[2] == 0x33	)
			{
				// Yeah yeah, fake ID3v2, whatever!
				return "audio/mpeg";
			}

			// BMP
			if (	data.Length > 2 &&
				data[0] == 0x42 &&
				data[1] == 0x4D	)
			{
				return "image/bmp";
			}

			return "application/octet-stream";
		}

		private static void LoadCanvas<T>(FileResult<T> res, string location, FileLoadedDelegate onLoad, string name = null) where T : class, IFileResult
		{
			CheckExistsFile(location);

			QueueItem(LoadImage, res);
		}

		private static void LoadBinary<T>(FileResult<T> res, string location, FileLoadedDelegate onLoad, string name = null) where T : class, IFileResult
		{
			CheckExistsFile(location);
			
			QueueItem(LoadBytes, res);
		}

		private static void LoadText<T>(FileResult<T> res, string location, FileLoadedDelegate onLoad, string name = null) where T : class, IFileResult
		{
			CheckExistsFile(location);

			QueueItem(LoadString, res);
		}

		private static void LoadSound<T>(FileResult<T> res, string location, FileLoadedDelegate onLoad, string name = null) where T : class, IFileResult
		{
			// Sound and music are stored without their extension. AudioContext.AudioExtension is
			// appended both here and when reading.
			CheckExistsFile(location + AudioContext.AudioExtension);

			QueueItem(LoadSound, res);
		}

		private static void LoadMusic<T>(FileResult<T> res, string location, FileLoadedDelegate onLoad, string name = null) where T : class, IFileResult
		{
			CheckExistsFile(location + AudioContext.AudioExtension);

			QueueItem(LoadMusic, res);
		}

		private static void LoadGif<T>(FileResult<T> res, string location, FileLoadedDelegate onLoad, string name = null) where T : class, IFileResult
		{
			CheckExistsFile(location);

			QueueItem(LoadGif, res);
		}

		/// <summary>
		/// Checks if the given file exists, on disk or as a virtual file
		/// </summary>
		/// <param name="file"></param>
		/// <exception cref="FileLoadException"></exception>
		private static void CheckExistsFile(string file)
		{
			if (!System.IO.File.Exists(file) && GetVirtualFile(file) == null)
			{
				throw new FileLoadException(file, true, "File not found '" + file + "'");
			}
		}

		//Delegate to match the file loading functions
		private delegate void LoadFunc(FileResult res);

		/// <summary>
		/// Queues the given action to be executed when it can do so with res as an argument
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="func"></param>
		/// <param name="res"></param>
		private static void QueueItem<T>(LoadFunc func, FileResult<T> res) where T : class, IFileResult
		{
			// The FileWorkItem carries both the function and the result, because a WaitCallback
			// takes only one object.
			ThreadPool.QueueUserWorkItem(TryLoad, new FileWorkItem(func, res));
		}

		/// <summary>
		/// The thread pool entry point. Everything below it runs off the main thread.
		/// </summary>
		private static void TryLoad(object o)
		{
			FileWorkItem work = (FileWorkItem)o;
			TryLoad(work.Func, work.Res);
		}

		/// <summary>
		/// Runs the given function on a thread passing in the given file result
		/// </summary>
		/// <param name="func"></param>
		/// <param name="res"></param>
		private static void TryLoad(params object[] args)
		{
			LoadFunc func = args[0] as LoadFunc;
			FileResult res = args[1] as FileResult;

			// Each load function enqueues as its last step, so a throw means nothing was enqueued
			// yet. The catch enqueues the result exactly once, with Error set.
			if (func != null && res != null)
			{
				try
				{
					func(res);
				}
				catch (Exception e)
				{
					res.Error = e;
					finishedFiles.Enqueue(res);
				}
			}		
			else if(func != null)
			{
				throw new FileLoadException(res.Location, false, "TryLoad for file '" + res.Location + "' failed: could not cast second argument to FileResult");
			}
			else if(res != null)
			{
				res.Error = new FileLoadException(res.Location, false, "TryLoad for file '" + res.Location + "' failed: could not cast first argument to LoadFunc");
				finishedFiles.Enqueue(res);
			}
			else
			{
				throw new FileLoadException("?", false, "TryLoad failed: could not cast first argument to LoadFunc, could not cast second argument to FileResult");
			}
		}

		/// <summary>
		/// Loads an image stream from the filesystem
		/// </summary>
		private static void LoadImage(FileResult res)
		{
			object result = provider.LoadImage(res);

			// A null image is still enqueued so the request completes. Error stays null and no
			// intermediate value is set.
			if (result == null)
			{
				finishedFiles.Enqueue(res);
				return;
			}

			res.IntermediateValue = result;
			finishedFiles.Enqueue(res);
		}

		/// <summary>
		/// Loads a stream from the filesystem
		/// </summary>
		private static void LoadBytes(FileResult res)
		{
			byte[] fileData = ReadAllBytes(res.Location);
			res.IntermediateValue = fileData;
			finishedFiles.Enqueue(res);
		}

		/// <summary>
		/// Loads a string from the filesystem
		/// </summary>
		private static void LoadString(FileResult res)
		{
			string file;
			using (var reader = new StreamReader(OpenRead(res.Location)))
			{
				file = reader.ReadToEnd();
			}
			res.IntermediateValue = file;
			finishedFiles.Enqueue(res);
		}

		/// <summary>
		/// Loads an audio stream from the filesystem
		/// </summary>
		private static void LoadSound(FileResult res)
		{
			lock(musicLock)
			{
				// Decoding happens on the pool thread under musicLock. The main thread only wraps
				// the decoded object.
				res.IntermediateValue = AudioContext.PlatformAudio.LoadSound(res.Location + AudioContext.AudioExtension);
				finishedFiles.Enqueue(res);
			}
		}

		/// <summary>
		/// Loads an audio stream from the filesystem
		/// </summary>
		private static void LoadMusic(FileResult res)
		{
			lock(musicLock)
			{
				res.IntermediateValue = AudioContext.PlatformAudio.LoadMusic(res.Location + AudioContext.AudioExtension);
				finishedFiles.Enqueue(res);
			}
		}

		/// <summary>
		/// Loads an image stream from the filesystem but doesn't convert the data into a gif yet
		/// </summary>
		private static void LoadGif(FileResult res)
		{
			byte[] fileData = ReadAllBytes(res.Location);
			// The AnimatedGif is built here on the pool thread, and FileLoaded only casts it back.
			res.IntermediateValue = new AnimatedGif(new BinaryData(fileData));
			finishedFiles.Enqueue(res);
		}

		//Convert GL types
		private static Canvas ImageToCanvas(FileResult result)
		{
			return provider.ImageToCanvas(result);
		}

		//Convert binary types
		private static BinaryData RequestToBinaryData(FileResult result)
		{
			return new BinaryData((byte[]) result.IntermediateValue);
		}

		//Convert text types
		private static string RequestToText(FileResult result)
		{
			return (string) result.IntermediateValue;
		}

		//Convert audio types
		private static Sound BufferedAudioToSound(FileResult result)
		{
			return new Sound((IBufferedSound) result.IntermediateValue);
		}

		//Convert audio types
		private static Music StreamingAudioToMusic(FileResult result)
		{
			return new Music((IStreamedSound) result.IntermediateValue);
		}

		//Convert gif file to gif type
		private static AnimatedGif GetAnimatedGif(FileResult result)
		{
			return (AnimatedGif) result.IntermediateValue;
		}

		public static void EmptyQueue()
		{
			// Call from the main loop before Update. It turns finished work into values and fills
			// loadedList, which Update then drains.
			while (!finishedFiles.IsEmpty)
            {
				FileResult fileResult = finishedFiles.Dequeue();

				// The queue holds the non-generic base type, so T is recovered from the runtime
				// FileResult<T> type to call FileLoaded<T>.
				Type genericType = fileResult.GetType().GetGenericArguments().FirstOrDefault<Type>();
				if(genericType == null)
				{
					throw new TypeReflectionException("Generic type was null");
				}
				// Looks FileLoaded up by name, so renaming it breaks this call. Exceptions thrown
				// inside arrive wrapped in TargetInvocationException.
				typeof(File).GetMethod("FileLoaded", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(genericType).Invoke(null, new object[] { fileResult });
			}
		}
	}
}
