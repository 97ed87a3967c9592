namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// A packed sort key of a draw call.
	/// </summary>
	public interface IDrawKey
	{
	}
}
