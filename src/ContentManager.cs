/*
 * Caches game assets by relative name and requested type, so a repeat load of the same file
 * returns the same instance. Load builds a path from the content root and any folder registered
 * for the type, checks the cache, then other cached types under that name, and only then
 * constructs a new asset that may finish later. New assets wait in a queue that FinalizeContent
 * must be polled to advance, and IsContentReady reports when every queued asset is ready. The two
 * font tables are static, so every manager shares them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brivizo.Audio;
using Brivizo.Gui;
using Brivizo.Gif;
using Brivizo.Localization;

namespace Brivizo {
	[System.Runtime.CompilerServices.DefaultMemberReflectability( System.Runtime.CompilerServices.MemberReflectability.PublicAndProtected )]
	public class ContentManager : IDisposable {
		/// <summary>
		/// Cache key pairing the name relative to the content root with the requested type, so one
		/// file can be cached separately as, say, a Texture and a TextureGif.
		/// </summary>
		readonly struct AssetKey : IEquatable<AssetKey> {
			public readonly string Name;
			public readonly Type Type;

			public AssetKey( string name, Type type ) {
				Name = name;
				Type = type;
			}

			public override bool Equals( object obj ) {
				return obj is AssetKey key && Name == key.Name && EqualityComparer<Type>.Default.Equals( Type, key.Type );
			}

			public bool Equals( AssetKey other ) {
				return Name == other.Name && EqualityComparer<Type>.Default.Equals( Type, other.Type );
			}

			public override int GetHashCode() {
				// Mixes the name's hash and the type's hash, so keys that compare equal through
				// Equals also hash equally, as Dictionary requires.
				var hashCode = -1608227512;
				hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode( Name );
				return hashCode * -1521134295 + EqualityComparer<Type>.Default.GetHashCode( Type );
			}

			public override string ToString() {
				return string.Format( "\"{0}\" as {1}", Name, Type.FullName );
			}

			public static bool operator ==( AssetKey key1, AssetKey key2 ) {
				return key1.Equals( key2 );
			}

			public static bool operator !=( AssetKey key1, AssetKey key2 ) {
				return !( key1 == key2 );
			}
		}

		/// <summary>
		/// Exposes the static table to other code in this assembly; GetFont reads it but nothing
		/// here fills it.
		/// </summary>
		internal static Dictionary<string, FileResult<Font>> Fonts => fonts;

		static Dictionary<string, FileResult<Font>> fonts = new();

		/// <summary>
		/// Static, so a family registered through one manager is visible to every other manager.
		/// </summary>
		static Dictionary<string, MultiFont> registeredFonts = new();

		GraphicsDevice graphicsDevice;
		public GraphicsDevice GraphicsDevice => graphicsDevice;
		string contentRoot;
		public string ContentRoot => contentRoot;
		/// <summary>
		/// Holds an entry for every asset handed out, including ones still loading, so a second
		/// Load of the same file returns the same unfinished instance.
		/// </summary>
		Dictionary<AssetKey, IAsset> assets;
		/// <summary>
		/// Reverse index from asset name to every type it is cached under; Load uses it to reuse an
		/// asset cached under a different type, and _Unload uses it to find every key for a name.
		/// </summary>
		Dictionary<string, HashSet<Type>> assetTypes;
		/// <summary>
		/// Maps an asset type to a subfolder of the content root; GetAssetPath uses it for relative
		/// paths, and subclasses of a mapped type also pick it up.
		/// </summary>
		Dictionary<Type, string> typePaths;
		public Dictionary<Type, string> TypePaths => typePaths;
		/// <summary>
		/// Assets that Load created but FinalizeContent has not yet seen finish; AssetLoaded and
		/// _Unload remove them.
		/// </summary>
		List<IAsset> loadingAssets;
		/// <summary>
		/// Maps each font name and file name of a finished SpriteFont to that font; filled by
		/// AssetLoaded.
		/// </summary>
		Dictionary<string, SpriteFont> spriteFonts;
		public bool LoadingContent => loadingAssets.Count != 0;
		/// <summary>
		/// An asset can be Ready while still queued, so this may return true before FinalizeContent
		/// has drained the queue, whereas LoadingContent stays true until it has.
		/// </summary>
		public bool IsContentReady {
			get {
				if( loadingAssets.Count == 0 ) {
					return true;
				}
				for( var i = 0; i < loadingAssets.Count; i++ ) {
					if( !loadingAssets[i].Ready ) {
						return false;
					}
				}
				return true;
			}
		}
		public Brivizo.Gui.MultiFont DefaultFont {
			get; set;
		}

		public ContentManager( GraphicsDevice graphicsDevice, string contentRoot ) {
			this.graphicsDevice = graphicsDevice;
			this.contentRoot = contentRoot;
			this.assets = new Dictionary<AssetKey, IAsset>();
			this.assetTypes = new Dictionary<string, HashSet<Type>>();
			this.typePaths = new Dictionary<Type, string>();
			this.loadingAssets = new List<IAsset>();
			this.spriteFonts = new Dictionary<string, SpriteFont>();

			// Links this manager to the device; Dispose(true) undoes this with
			// RemoveContentManager.
			graphicsDevice.RegisterContentManager( this );
		}

		/// <summary>
		/// A later call with the same family replaces the earlier font.
		/// </summary>
		public void RegisterFont( MultiFont font, string family ) {
			registeredFonts[family] = font;
		}

		/// <summary>
		/// A registered family takes priority; otherwise a font from the static table is wrapped in
		/// a new MultiFont on every call. Returns null when neither table has the key.
		/// </summary>
		public Brivizo.Gui.MultiFont GetFont( string fileOrFamily ) {
			if( registeredFonts.TryGetValue( fileOrFamily, out var registered ) ) {
				return registered;
			}
			if( fonts.TryGetValue( fileOrFamily, out var fres ) ) {
				return new Brivizo.Gui.MultiFont( GraphicsDevice.DefaultFontManager, new Brivizo.Gui.FontCollection( fres.Value, null, null, null ) );
			}
			return null;
		}

		/// <summary>
		/// Resolves the name the same way Load does but checks only the exact name and type pair,
		/// so an asset cached only under another type reports false here.
		/// </summary>
		public bool HasAsset<T>( string filename ) where T : IAsset, new() {
			string assetPath = GetAssetPath<T>( filename );
			string assetName = GetAssetName( assetPath );
			if( assets.ContainsKey( new AssetKey( assetName, typeof( T ) ) ) ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Must be polled until IsContentReady; each pass lets every queued asset advance. Walking
		/// backwards also keeps the loop valid when AssetLoaded removes the current entry, since
		/// only indices already visited shift.
		/// </summary>
		public void FinalizeContent() {
			for( int i = loadingAssets.Count - 1; i >= 0; i-- ) { // iterate in reverse so it grabs the newest assets first, decreasing the odds of grabbing a wrong asset
				var loading = loadingAssets[i];
				loading.FinalizeContent();
				if( loading.Loaded ) {
					AssetLoaded( loading );
				}
			}
		}

		/// <summary>
		/// A SpriteFont becomes findable in spriteFonts under each name its font reports and under
		/// its file name, and later entries overwrite earlier ones for the same key.
		/// </summary>
		void AssetLoaded( IAsset asset ) {
			if( loadingAssets.Contains( asset ) ) {
				loadingAssets.Remove( asset );
			}
			if( asset is SpriteFont font ) {
				foreach( var name in font.Font.Names ) {
					spriteFonts[name] = font;
				}
				var fileName = Platform.GetFileName( font.Name );
				spriteFonts[fileName] = font;
			}
		}

		/// <summary>
		/// Loads an asset. Note: <paramref name="onLoad"/> may be called immediately, so don't rely solely on it to
		/// create your sprites or other content, to avoid null exceptions. IsContentReady will be updated appropriately
		/// regardless.
		/// </summary>
		public T Load<T>( string filename, AssetLoadedHandler onLoad, params object[] args ) where T : IAsset, new() {
#pragma warning disable IDE0063 // Use simple 'using' statement
			// A cache hit that has already loaded runs onLoad at once; otherwise the handler waits
			// for the asset's OnLoad event.
			var asset = Load<T>( filename, args );
			if( asset.Loaded ) {
				onLoad( asset );
			} else {
				asset.OnLoad += onLoad;
			}
			return asset;
#pragma warning restore IDE0063 // Use simple 'using' statement
		}

		void AddAssetType( string name, Type t ) {
			if( !assetTypes.TryGetValue( name, out var set ) ) {
				set = new HashSet<Type>();
				assetTypes[name] = set;
			}
			set.Add( t );
		}

		/// <summary>
		/// Returns a cached asset as T and records it under the T key too, so the next Load of T
		/// hits directly. Objects that are not already a T go through Convert.ChangeType, and any
		/// InvalidCastException is rethrown with the name and both types.
		/// </summary>
		T Unbox<T>( object boxedAsset, string assetName ) where T : IAsset, new() {
			var assetType = boxedAsset.GetType();
			if( typeof( T ).IsAssignableFrom( assetType ) ) {
				assets[new AssetKey( assetName, typeof( T ) )] = (T)boxedAsset;
				AddAssetType( assetName, typeof( T ) );
				return (T)boxedAsset;
			}
			try {
				var converted = Convert.ChangeType( boxedAsset, typeof( T ) );
				assets[new AssetKey( assetName, typeof( T ) )] = (T)converted;
				AddAssetType( assetName, typeof( T ) );
				return (T)converted;
			} catch( InvalidCastException e ) {
				throw new InvalidCastException( string.Format( "Cannot convert type {0} to type {1} in ContentManager.Load<{1}> for file {2}", assetType.FullName, typeof( T ).FullName, assetName ), e );
			}
		}

		/// <summary>
		/// Lookup order: the exact key first, then any other cached type for the same name that
		/// converts, else a new asset. The new asset is cached and queued before asset.Load runs,
		/// so it is returned possibly unready and only FinalizeContent completes it. If asset.Load
		/// throws FileLoadException, the asset is taken back out and the exception goes on.
		/// </summary>
		public virtual T Load<T>( string filename, params object[] args ) where T : IAsset, new() {
			// The cached name is relative to the content root, so a rooted path outside that root
			// is cached under its full path.
			var assetPath = GetAssetPath<T>( filename );
			var assetName = GetAssetName( assetPath );
			var key = new AssetKey( assetName, typeof( T ) );
			if( assets.ContainsKey( key ) ) {
				return Unbox<T>( assets[key], assetName );
			}
			// Used only when there is no exact key: the first cached type for this name that Unbox
			// can turn into T is returned, and failed conversions just move on to the next type.
			if( assetTypes.ContainsKey( assetName ) && assetTypes[assetName] != null ) {
				foreach( var type in assetTypes[assetName] ) {
					if( assets.TryGetValue( new AssetKey( assetName, type ), out var assetOther ) ) {
						try {
							return Unbox<T>( assetOther, assetName );
						} catch( InvalidCastException ) {
							// Try the next asset
						}
					}
				}
			}
			// The asset is cached and queued before asset.Load, so a Load inside asset.Load for
			// the same file gets this instance. Only FileLoadException rolls that back; any other
			// exception leaves the entry in the cache and the queue.
			var asset = new T();
			assets[key] = asset;
			AddAssetType( assetName, typeof( T ) );
			loadingAssets.Add( asset );
			try {
				asset.Load( this, assetPath, assetName, args );
			} catch( FileLoadException ) {
				assets.Remove( key );
				loadingAssets.Remove( asset );
				throw;
			}
			// The first SpriteFont created through Load becomes the default when none has been
			// set, even if it has not finished loading yet.
			if( asset is SpriteFont && DefaultFont == null ) {
				var spr = (SpriteFont)(object)asset;
				DefaultFont = new Brivizo.Gui.MultiFont( spr.Manager, new Brivizo.Gui.FontCollection( spr, null, null, null ) );
			}
			return asset;
		}

		public Texture LoadTexture( string filename, bool premultipliedAlpha = true, bool mipmapped = true, bool disposeCanvas = true ) {
			return Load<Texture>( filename, premultipliedAlpha, mipmapped, disposeCanvas );
		}

		public Texture LoadTexture( string filename, AssetLoadedHandler onLoad, bool premultipliedAlpha = true, bool mipmapped = true, bool disposeCanvas = true ) {
			return Load<Texture>( filename, onLoad, premultipliedAlpha, mipmapped, disposeCanvas );
		}

		public TextureGif LoadTextureGif( string filename, bool premultipliedAlpha = true, bool mipmapped = true, bool disposeCanvas = true ) {
			return Load<TextureGif>( filename, premultipliedAlpha, mipmapped, disposeCanvas );
		}

		public TextureGif LoadTextureGif( string filename, AssetLoadedHandler onLoad, bool premultipliedAlpha = true, bool mipmapped = true, bool disposeCanvas = true ) {
			return Load<TextureGif>( filename, onLoad, premultipliedAlpha, mipmapped, disposeCanvas );
		}

		/// <summary>
		/// A cache hit returns before the base64 argument is read, so null is passed and the type's
		/// "Data" field is never touched. Otherwise the texture comes from the public static string
		/// field "Data" on the given type, cached under the type's full name.
		/// </summary>
		public Texture LoadBase64Texture( Type type, bool premultipliedAlpha = true, bool mipmapped = true ) {
			var key = new AssetKey( type.FullName, typeof( Texture ) );
			if( assets.ContainsKey( key ) ) {
				return LoadBase64Texture( type.FullName, null, premultipliedAlpha, mipmapped );
			}
			var fieldInfo = type.GetField( "Data", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static );
			var b64 = (string)fieldInfo.GetValue( null );
			return LoadBase64Texture( type.FullName, b64, premultipliedAlpha, mipmapped );
		}

		/// <summary>
		/// Uses the same lookup order as Load but with name as the key as given, with no content
		/// root or type folder applied.
		/// </summary>
		public Texture LoadBase64Texture( string name, string base64, bool premultipliedAlpha = true, bool mipmapped = true ) {
			var key = new AssetKey( name, typeof( Texture ) );
			var assetName = name;
			if( assets.ContainsKey( key ) ) {
				return Unbox<Texture>( assets[key], assetName );
			}
			if( assetTypes.ContainsKey( assetName ) && assetTypes[assetName] != null ) {
				foreach( var type in assetTypes[assetName] ) {
					if( assets.TryGetValue( new AssetKey( assetName, type ), out var assetOther ) ) {
						try {
							return Unbox<Texture>( assetOther, assetName );
						} catch( InvalidCastException ) {
							// Try the next asset
						}
					}
				}
			}

			// Built in one step and never added to loadingAssets, so FinalizeContent and
			// IsContentReady do not track it.
			var tex = new Texture( Canvas.FromBase64( base64 ), premultipliedAlpha, mipmapped, true );
			assets[key] = tex;
			AddAssetType( assetName, typeof( Texture ) );
			return tex;
		}

		/// <summary>
		/// Load may return a cached instance, so the stroke width is set on the object that every
		/// caller of this file shares; the default of -1.0 is applied too when no stroke is given.
		/// </summary>
		public SpriteFont LoadFont( string filename, SpriteFontManager manager = null, double stroke = -1.0 ) {
			var spr = Load<SpriteFont>( filename, manager );
			spr.StrokeWidth = stroke;
			return spr;
		}

		public SpriteFont LoadFont( string filename, AssetLoadedHandler onLoad, SpriteFontManager manager = null, double stroke = -1.0 ) {
			var spr = Load<SpriteFont>( filename, onLoad, manager );
			spr.StrokeWidth = stroke;
			return spr;
		}

		/// <summary>
		/// The image extension travels as the first extra argument to PixelFont.Load, ahead of the
		/// texture flags.
		/// </summary>
		public PixelFont LoadPixelFont( string fileWithoutExtension, string imageExtension, bool premultipliedAlpha = true, bool mipmapped = false, bool disposeCanvas = true ) {
			return Load<PixelFont>( fileWithoutExtension, imageExtension, premultipliedAlpha, mipmapped, disposeCanvas );
		}

		public PixelFont LoadPixelFont( string fileWithoutExtension, string imageExtension, AssetLoadedHandler onLoad, bool premultipliedAlpha = true, bool mipmapped = false, bool disposeCanvas = true ) {
			return Load<PixelFont>( fileWithoutExtension, onLoad, imageExtension, premultipliedAlpha, mipmapped, disposeCanvas );
		}

		public Brivizo.Audio.Sound LoadSound( string filename, IAudioManager manager ) {
			return Load<Brivizo.Audio.Sound>( filename, manager );
		}

		public Brivizo.Audio.Sound LoadSound( string filename, AssetLoadedHandler onLoad, IAudioManager manager ) {
			return Load<Brivizo.Audio.Sound>( filename, onLoad, manager );
		}

		public Brivizo.Audio.Music LoadMusic( string filename, IAudioManager manager ) {
			return Load<Brivizo.Audio.Music>( filename, manager );
		}

		public Brivizo.Audio.Music LoadMusic( string filename, AssetLoadedHandler onLoad, IAudioManager manager ) {
			return Load<Brivizo.Audio.Music>( filename, onLoad, manager );
		}

		/// <summary>
		/// The defines are passed as one array argument to Shader.Load.
		/// </summary>
		public Shader LoadShader( string filename, params string[] defines ) {
			return Load<Shader>( filename, defines );
		}

		public Shader LoadShader( string filename, AssetLoadedHandler onLoad, params string[] defines ) {
			return Load<Shader>( filename, onLoad, defines );
		}

		public GameLanguage LoadLanguage( string filename, string languageName = null, bool hasHeader = true ) {
			return Load<GameLanguage>( filename, languageName, hasHeader );
		}

		public GameLanguage LoadLanguage( string filename, AssetLoadedHandler onLoad, string languageName = null, bool hasHeader = true ) {
			return Load<GameLanguage>( filename, onLoad, languageName, hasHeader );
		}

		[Obsolete( "This probably won't work right, don't use!" )]
		public virtual void Unload( string assetName, bool unloadShaderPrograms = false ) {
			_Unload( assetName, unloadShaderPrograms );
		}

		/// <summary>
		/// Removes every type cached under the name, drops each one from the loading queue and from
		/// every spriteFonts alias, and disposes it if it is disposable. An Effect with
		/// unloadShaderPrograms set goes through DisposeAll, which also disposes its shaders.
		/// </summary>
		protected virtual void _Unload( string assetName, bool unloadShaderPrograms = false ) {
			if( !assetTypes.TryGetValue( assetName, out var types ) ) {
				return;
			}
			foreach( var type in types ) {
				var key = new AssetKey( assetName, type );
				if( assets.ContainsKey( key ) ) {
					var asset = assets[key];
					assets.Remove( key );
					loadingAssets.Remove( asset );
					var spritesToRemove = new List<string>();
					foreach( var kvp in spriteFonts ) {
						if( kvp.Value == asset ) {
							spritesToRemove.Add( kvp.Key );
						}
					}
					foreach( var sprite in spritesToRemove ) {
						spriteFonts.Remove( sprite );
					}
					if( asset is IDisposable disp ) {
						if( unloadShaderPrograms && asset is Effect fx ) {
							fx.DisposeAll();
						} else {
							disp.Dispose();
						}
					}
				}
			}
			// The type set is emptied but its entry stays in assetTypes, so a later Load of this
			// name finds no fallback types and creates a new asset.
			types.Clear();
		}

		public virtual void Unload( IAsset asset, bool unloadShaderPrograms = false ) {
			_Unload( asset.Name, unloadShaderPrograms );
		}

		/// <summary>
		/// Snapshotting the keys lets _Unload remove entries while this loops; a name cached under
		/// several types is fully cleared on its first visit, and later visits find an empty set.
		/// </summary>
		public virtual void UnloadAll( bool unloadShaderPrograms = false ) {
			foreach( var key in assets.Keys.ToList() ) {
				_Unload( key.Name, unloadShaderPrograms );
			}
			spriteFonts.Clear();
		}

		/// <summary>
		/// With contentRoot "Content" and a separator of "/", "Content/textures/a.png" becomes
		/// "textures/a.png"; paths outside the root are returned unchanged.
		/// </summary>
		protected virtual string GetAssetName( string assetPath ) {
			if( !assetPath.StartsWith( contentRoot ) ) {
				return assetPath;
			}
			return assetPath.Substring( contentRoot.Length + Platform.PathSeparator.Length );
		}

		/// <summary>
		/// Rooted paths skip both prefixes. With typePaths mapping Texture to "textures", "a.png"
		/// becomes "Content/textures/a.png" when the separator is "/".
		/// </summary>
		protected virtual string GetAssetPath<T>( string assetWithExt ) where T : IAsset, new() {
			if( Platform.IsPathRooted( assetWithExt ) ) {
				return assetWithExt;
			}
			var fullAssetPath = assetWithExt;
			var type = typeof( T );
			if( typePaths.ContainsKey( type ) ) {
				// prepend the type's folder to path
				fullAssetPath = typePaths[type] + Platform.PathSeparator + assetWithExt;
			} else {
				// With no exact entry for T, a mapped base type or interface of T supplies the
				// folder; if several match, the last one met in enumeration wins.
				foreach( var kvp in typePaths ) {
					if( kvp.Key.IsAssignableFrom( typeof( T ) ) ) {
						fullAssetPath = kvp.Value + Platform.PathSeparator + assetWithExt;
					}
				}
			}
			// prepend content folder to path
			return contentRoot + Platform.PathSeparator + fullAssetPath;
		}

		public virtual string GetTypePath<T>() {
			var type = typeof( T );
			if( typePaths.ContainsKey( type ) ) {
				return typePaths[type];
			}
			return null;
		}

		/// <summary>
		/// Affects only later loads; assets already cached keep the names they were stored under.
		/// </summary>
		public virtual void SetTypePath<T>( string path ) {
			var type = typeof( T );
			typePaths[type] = path;
		}

		bool disposed;

		public void Dispose() {
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// The disposed flag makes repeat calls do nothing. Only an explicit Dispose unloads
		/// assets, shader programs included, and unregisters from the device; the finalizer path
		/// touches neither.
		/// </summary>
		protected virtual void Dispose( bool disposing ) {
			if( disposed ) {
				return;
			}
			if( disposing ) {
				// dispose stuff here
				UnloadAll( true );
				graphicsDevice.RemoveContentManager( this );
			}
			disposed = true;
		}

		~ContentManager() {
			Dispose( false );
		}
	}
}
