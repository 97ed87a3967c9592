namespace Brivizo.Targa
{
	/// <summary>
	/// TGA image types (header byte 2); bit 3 marks run-length encoding.
	/// </summary>
	public enum TGADataType : byte
	{
		NoImageData = 0,
		ColorMapped = 1,
		RGB = 2,
		BlackAndWhite = 3,
		RLECompressed = 8,
		RLEColorMapped = 9,
		RLERGB = 10,
		RLEBlackAndWhite = 11,
	}

	/// <summary>
	/// Corner of the first stored pixel (descriptor bits 4 and 5).
	/// </summary>
	public enum TGAScreenOrigin
	{
		BottomLeft = 0,
		BottomRight = 1,
		TopLeft = 2,
		TopRight = 3,
	}

	/// <summary>
	/// Whether a TGA file holds a color map (header byte 1).
	/// </summary>
	public enum TGAColorMapType : byte
	{
		NoColorMap = 0,
		ColorMapped = 1,
	}
}
