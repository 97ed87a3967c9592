/*
 * Key event whose handlers can set PreventDefault; Reset changes only Key, so one instance can be
 * reused.
 */
namespace Brivizo
{
	public class KeyInputEvent
	{
		public bool PreventDefault { get; set; }
		public KeyboardButton Key { get; private set; }

		public KeyInputEvent(KeyboardButton k)
		{
			Key = k;
		}

		public void Reset(KeyboardButton k)
		{
			Key = k;
		}
	}
}
