namespace Brivizo.Png
{
	/// <summary>
	/// PNG format helpers.
	/// </summary>
	public static class PngImage
	{
		private static readonly byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		/// <summary>
		/// Whether the data starts with the 8-byte PNG signature.
		/// </summary>
		public static bool IsPng(BinaryData data)
		{
			if (data.Length < signature.Length)
			{
				return false;
			}
			for (int i = 0; i < signature.Length; i++)
			{
				if (data[i] != signature[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
