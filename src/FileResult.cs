using System;
using System.Reflection;

namespace Brivizo
{
	/// <summary>
	/// Variable to be retrieved via File.Load
	/// </summary>
	public abstract class FileResult
	{
		private ConstructorInfo constructor;

		private FileType type;
		private string location;
		/// <summary>
		/// Protected so FileResult&lt;T&gt;.Value can read it. It is written only through SetValue.
		/// </summary>
		protected object value;
		private string name;
		private FileLoadedDelegate onLoad;
		private FileErrorDelegate onError;
		private bool loaded;

		private Exception error;

		/// <summary>
		/// Set on a pool thread and read and cleared on the main thread after the result passes
		/// through the queue.
		/// </summary>
		private object intermediateValue;

		/// <param name="location">The location of the file to load</param>
		/// <param name="name">The name of the file to load</param>
		/// <param name="onLoad">A method to call when this file has finished loading</param>
		/// <param name="type">The type of file to load</param>
		/// <param name="onError">A method to call if an exception is thrown while loading this file</param>
		public FileResult(ConstructorInfo constructor, FileType type, string location, string name, FileLoadedDelegate onLoad, FileErrorDelegate onError) : this()
		{
			this.type = type;
			this.location = location;
			this.name = name;
			this.onLoad = onLoad;
			this.onError = onError;
			this.constructor = constructor;
		}

		/// <summary>
		/// Leaves every field unset: no constructor, location or callbacks.
		/// </summary>
		public FileResult()
		{
		}

		internal void SetValue(object v)
		{
			value = v;
		}

		/// <summary>
		/// The type of this file
		/// </summary>
		public FileType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// The in-engine name of this file
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// The file on the file system of this file
		/// </summary>
		public string Location
		{
			get { return location; }
			set { location = value; }
		}

		/// <summary>
		/// Whether the file has loaded
		/// </summary>
		public bool Loaded
		{
			// True only after a successful load. A failed load leaves it false and sets Error
			// instead.
			get { return loaded; }
			internal set { loaded = value; }
		}

		/// <summary>
		/// The method to call when this file has finished loading
		/// </summary>
		internal FileLoadedDelegate OnLoad
		{
			get { return onLoad; }
			set { onLoad = value; }
		}

		/// <summary>
		/// The method to call if an exception is thrown while loading this file
		/// </summary>
		internal FileErrorDelegate OnError
		{
			get { return onError; }
			set { onError = value; }
		}

		/// <summary>
		/// The constructor to call to create a T which takes as an argument the result of loading this file
		/// </summary>
		public ConstructorInfo Constructor
		{
			get { return constructor; }
		}

		/// <summary>
		/// Any error which ocurred while loading this file
		/// </summary>
		public Exception Error
		{
			get { return error; }
			set { error = value; }
		}

		/// <summary>
		/// The raw loaded data before it is converted into its final type
		/// </summary>
		internal object IntermediateValue
		{
			get { return intermediateValue; }
			set { intermediateValue = value; }
		}
	}

	/// <summary>
	/// FileResult specific to type T. Holds the loaded file as a T when loading is complete
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class FileResult<T> : FileResult where T : class, IFileResult
	{
		public FileResult(ConstructorInfo constructor, FileType type, string location, string name, FileLoadedDelegate onLoad, FileErrorDelegate onError) : base(constructor, type, location, name, onLoad, onError)
		{
		}

		public T InvokeConstructor(params object[] args)
		{
			// The constructor belongs to T, chosen in File.Load for the file's FileType. Args must
			// match its single parameter type.
			return Constructor.Invoke(args) as T;
		}

		/// <summary>
		/// The resulting T
		/// </summary>
		public T Value
		{
			get
			{
				// Stays null until Loaded is true, even if a value was already stored.
				if(Loaded)
				{
					return value as T;
				}
				else
				{
					return default;
				}
			}
		}
	}
}
