extern alias oldHashcode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brivizo {

	/// <summary>
	/// Management utility for additional render attachment textures beyond the first one in a <see cref="RenderTarget"/>.
	/// By default, attachment index 0 is set to the RenderTarget's Texture.
	/// You can add additional attachment indices by assigning a texture with <see cref="RenderAttachments"/>[index:int].
	/// You can use this class to also get an array of indices of registered attachments.
	/// </summary>
	public class RenderAttachments : IEnumerable<KeyValuePair<int, Texture>> {
		private Dictionary<int, Texture> attachments = new Dictionary<int, Texture>();
		private bool dirty;
		private int[] indices;


		/// <summary>
		/// Only used by the RenderTarget class.
		/// </summary>
		public RenderAttachments(Texture zero) {
			dirty = true;
			// Index 0 always holds the target's own texture and cannot be replaced through the
			// indexer.
			attachments[0] = zero;
		}

		/// <summary>
		/// Gets or assigns an additional attachment
		/// </summary>
		/// <param name="index">Index of the attachment inside the render target</param>
		public Texture this[int index] {
			get {
				return attachments[index];
			}
			internal set {
				if (index == 0) {
					throw new ArgumentException("Cannot assign to RenderTarget attachment with index 0");
				}
				attachments[index] = value;
				// Marks the cached index array as stale so GetIndices rebuilds it on the next
				// call.
				dirty = true;
			}
		}

		/// <summary>
		/// Enumerates over attachments by their indices
		/// </summary>
		public IEnumerator<KeyValuePair<int, Texture>> GetEnumerator() {
			// Yields entries in ascending index order no matter what order they were assigned in.
			foreach (var i in attachments.Keys.OrderBy(key => key)) {
				yield return new KeyValuePair<int, Texture>(i, attachments[i]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Returns an array of all attachment indices that were assigned.
		/// Will always be [0] if you haven't assigned any additional attachments.
		/// </summary>
		public int[] GetIndices() {
			if (dirty) {
				indices = attachments.Keys.OrderBy(i => i).ToArray();
				dirty = false;
			}

			// Returns the cached array itself, so a caller that changes it changes the cache until
			// the next assignment.
			return indices;
		}

		public int Count => attachments.Count;
	}
}
