namespace Brivizo
{
	/// <summary>
	/// Raised by an asset once it has finished loading.
	/// </summary>
	public delegate void AssetLoadedHandler(IAsset asset);

	/// <summary>
	/// Content that a ContentManager loads, caches and finalizes.
	/// </summary>
	public interface IAsset
	{
		/// <summary>Whether the asset can be used.</summary>
		bool Ready { get; }

		/// <summary>Whether the asset has finished loading.</summary>
		bool Loaded { get; }

		/// <summary>The asset's name in its ContentManager.</summary>
		string Name { get; }

		/// <summary>Raised once the asset has loaded.</summary>
		event AssetLoadedHandler OnLoad;

		/// <summary>Starts loading the asset from the given file.</summary>
		void Load(ContentManager content, string file, string name, params object[] args);

		/// <summary>Called repeatedly on the main thread until the asset has loaded.</summary>
		void FinalizeContent();
	}
}
