/*
 * Text file whose contents are parsed as JSON on each Deserialize call and converted into a
 * requested reference type.
 */
using System;
using Brivizo.Serialization;
using Brivizo.Text;

namespace Brivizo.Serialization
{
	[LoadableFrom(FileType.Json)]
	public class JsonFile : TextFile
	{
		[System.Runtime.CompilerServices.Reflectable]
		public JsonFile(string json)
			: base(json)
		{ }

		public T Deserialize<T>() where T : class
		{
			return Json.Convert<T>(
				Json.Parse(this.Contents));
		}
	}
}
