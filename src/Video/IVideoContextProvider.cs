/*
 * Internal disposable contract for a video context exposing a single Update call.
 */
namespace Brivizo.Video
{
	internal interface IVideoContextProvider : System.IDisposable
	{
		void Update();
	}
}
