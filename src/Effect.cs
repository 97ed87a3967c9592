/*
 * Loads a JSON effect description naming a vertex and a fragment shader for each program, and
 * turns it into linked shader programs. Load only starts reading the file; FinalizeContent, called
 * repeatedly, parses it once the file is in, requests each shader through the same ContentManager,
 * and builds a ShaderProgram once both of a program's shaders have loaded. Uniforms from all
 * programs are grouped by name, so one parameter object sets the same uniform in every program.
 * Enumeration follows programOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivizo.JsonData;
using Brivizo.OpenGL.WebGL;
using Brivizo.Serialization;

namespace Brivizo {
	public class Effect : IDisposable, IAsset, IEnumerable<ShaderProgram> {
		Dictionary<string, ShaderProgram> programs;
		/// <summary>
		/// Uniform name to the matching uniform of every program that declares it.
		/// </summary>
		Dictionary<string, ShaderParamCollection> parameters;
		List<string> programOrder;
		ShaderProgramCollection programCol;

		FileResult<Brivizo.Text.TextFile> fileRes;
		ContentManager content;
		/// <summary>
		/// Per program name, its vertex and fragment shaders while they load; null before parsing
		/// and again once every program is built.
		/// </summary>
		Dictionary<string, List<Shader>> loadingShaders;

		public Effect() {
			programs = new Dictionary<string, ShaderProgram>();
			programCol = new ShaderProgramCollection( programs );
			parameters = new Dictionary<string, ShaderParamCollection>();
			programOrder = new List<string>();
		}

		public ShaderProgram GetProgram( string name ) {
			return programs[name];
		}

		/// <summary>
		/// Replacing an existing name keeps its place in programOrder. The new program's uniforms
		/// join the collections by name, so a later indexer lookup for a shared uniform also
		/// reaches this program.
		/// </summary>
		public void AddProgram( string name, ShaderProgram program ) {
			programs[name] = program;
			foreach( var unif in program.Uniforms ) {
				if( !parameters.ContainsKey( unif.Name ) ) {
					parameters[unif.Name] = new ShaderParamCollection( unif.Name );
				}
				parameters[unif.Name].Add( unif );
			}
			if( !programOrder.Contains( name ) ) {
				programOrder.Add( name );
			}
		}

		/// <summary>
		/// The name must exist, because the programs indexer throws otherwise. A uniform collection
		/// left empty is dropped, so the indexer rebuilds it on the next lookup.
		/// </summary>
		public bool RemoveProgram( string name ) {
			foreach( var unif in programs[name].Uniforms ) {
				if( parameters.ContainsKey( unif.Name ) ) {
					var col = parameters[unif.Name];
					col.Remove( unif );
					if( col.Count == 0 ) {
						parameters.Remove( unif.Name );
					}
				}
			}
			programOrder.Remove( name );
			return programs.Remove( name );
		}

		public void ApplyProgram( string programName, bool updateUniforms = true ) {
			var program = programs[programName];
			ApplyProgram( program, updateUniforms );
		}

		public void ApplyProgram( ShaderProgram program, bool updateUniforms = true ) {
			GL.UseProgram( program );
			if( updateUniforms ) {
				program.UpdateUniforms();
			}
		}

		/// <summary>
		/// Every name in programOrder must be present in programs, since the lookup throws for a
		/// missing one, including names given through the ProgramOrder setter.
		/// </summary>
		public IEnumerator<ShaderProgram> GetEnumerator() {
			foreach( var prog in programOrder ) {
				yield return programs[prog];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// A null name falls back to "texSampler" plus the index, so index 2 uses "texSampler2",
		/// and the texture is bound to unit TEXTURE0 plus that index. Min filtering uses mipmap
		/// modes only when the texture is mipmapped, and each wrap axis reads its own flag.
		/// </summary>
		public void SetSampler( int index, Texture texture, string name, TextureWrap wrap = TextureWrap.Clamp, TextureFilter filter = TextureFilter.Nearest ) {
			if( name == null ) {
				name = "texSampler" + index;
			}
			this[name].SetSampler( index );
			GL.ActiveTexture( GL.TEXTURE0 + index );
			GL.BindTexture( GL.TEXTURE_2D, texture );
			int minFilter;
			int unMinFilter;
			if( texture.Mipmapped ) {
				minFilter = GL.LINEAR_MIPMAP_LINEAR;
				unMinFilter = GL.NEAREST_MIPMAP_NEAREST;
			} else {
				minFilter = GL.LINEAR;
				unMinFilter = GL.NEAREST;
			}
			if( ( filter & TextureFilter.MagLinear ) != 0 ) {
				GL.TexParameter( GL.TEXTURE_2D, GL.TEXTURE_MAG_FILTER, GL.LINEAR );
			} else {
				GL.TexParameter( GL.TEXTURE_2D, GL.TEXTURE_MAG_FILTER, GL.NEAREST );
			}
			if( ( filter & TextureFilter.MinLinear ) != 0 ) {
				GL.TexParameter( GL.TEXTURE_2D, GL.TEXTURE_MIN_FILTER, minFilter );
			} else {
				GL.TexParameter( GL.TEXTURE_2D, GL.TEXTURE_MIN_FILTER, unMinFilter );
			}
			if( ( wrap & TextureWrap.ClampS ) != 0 ) {
				GL.TexParameter( GL.TEXTURE_2D, GL.TEXTURE_WRAP_S, GL.CLAMP_TO_EDGE );
			} else {
				GL.TexParameter( GL.TEXTURE_2D, GL.TEXTURE_WRAP_S, GL.REPEAT );
			}
			if( ( wrap & TextureWrap.ClampT ) != 0 ) {
				GL.TexParameter( GL.TEXTURE_2D, GL.TEXTURE_WRAP_T, GL.CLAMP_TO_EDGE );
			} else {
				GL.TexParameter( GL.TEXTURE_2D, GL.TEXTURE_WRAP_T, GL.REPEAT );
			}
		}

		public bool Ready => Loaded;
		public bool Loaded { get; protected set; }
		public string Name { get; protected set; }
		public event AssetLoadedHandler OnLoad;

		/// <summary>
		/// Only starts the file load and keeps the manager for FinalizeContent; the asset is not
		/// Loaded until every program has been built.
		/// </summary>
		public void Load( ContentManager content, string file, string name, params object[] args ) {
			Name = name;
			// Technically it doesn't have to be an absolute path ... ugh platform
			fileRes = File.Load<Brivizo.Text.TextFile>( file, null, null );
			this.content = content;
		}

		string[] GetDefines( Brivizo.Serialization.ReflectableList<string> defines ) {
			if( defines == null ) {
				return new string[0];
			}
			return System.Linq.Enumerable.ToArray( defines );
		}

		public void FinalizeContent() {
			if( Loaded ) {
				return;
			}
			// Parsing happens once, on the first call after the file arrives, because
			// loadingShaders is non-null from then on.
			if( fileRes.Loaded && loadingShaders == null ) {
				loadingShaders = new Dictionary<string, List<Shader>>();
				var j = Json.Parse( (string)fileRes.Value );

				var json = Json.Convert<EffectJson>( j );
				foreach( var prog in json.Programs ) {
					loadingShaders[prog.Name] = new List<Shader>();
					programOrder.Add( prog.Name );
					if( !string.IsNullOrEmpty( prog.VertexShader ) ) {
						if( !content.HasAsset<Shader>( prog.VertexShader ) ) {
							var vshad = content.LoadShader( prog.VertexShader, GetDefines( prog.VertexDefines ) );
							loadingShaders[prog.Name].Add( vshad );
						} else {
							// A shader already cached under this name is recompiled with this
							// program's defines, and the returned shader is the one used.
							var vshad = content.LoadShader( prog.VertexShader ).Recompile( GetDefines( prog.VertexDefines ) );
							loadingShaders[prog.Name].Add( vshad );
						}
					} else {
						// An empty shader name falls back to the device's built-in batch shader.
						// Vertex is always added before fragment, which the ShaderProgram
						// constructor below relies on.
						loadingShaders[prog.Name].Add( content.GraphicsDevice.BuiltinAssets.Shaders[BuiltinShader.BatchVertex] );
					}
					if( !string.IsNullOrEmpty( prog.FragmentShader ) ) {
						if( !content.HasAsset<Shader>( prog.FragmentShader ) ) {
							var fshad = content.LoadShader( prog.FragmentShader, GetDefines( prog.FragmentDefines ) );
							loadingShaders[prog.Name].Add( fshad );
						} else {
							var fshad = content.LoadShader( prog.FragmentShader ).Recompile( GetDefines( prog.FragmentDefines ) );
							loadingShaders[prog.Name].Add( fshad );
						}
					} else {
						loadingShaders[prog.Name].Add( content.GraphicsDevice.BuiltinAssets.Shaders[BuiltinShader.BatchFragment] );
					}
				}
			}
			if( loadingShaders != null ) {
				foreach( var key in loadingShaders.Keys.ToList() ) { // C# 4's GetEnumerator doesn't support modifying the collection during enumeration
					var progs = loadingShaders[key];
					var done = true;
					foreach( var prog in progs ) {
						if( !prog.Loaded ) {
							done = false;
							break;
						}
					}
					// Programs are built as soon as both of their shaders are loaded, so they can
					// finish over several calls.
					if( done ) {
						AddProgram( key, new ShaderProgram( content.GraphicsDevice, progs[0], progs[1] ) );
						loadingShaders.Remove( key );
					}
				}
				// Once every program is built, the manager and file references are released before
				// OnLoad fires.
				if( loadingShaders.Count == 0 ) {
					Loaded = true;
					content = null;
					fileRes = null;
					loadingShaders = null;
					OnLoad?.Invoke( this );
				}
			}
		}

		/// <summary>
		/// Beyond Dispose, this also disposes each program's vertex and fragment shaders.
		/// </summary>
		public void DisposeAll() {
			foreach( var prog in programs.Values ) {
				prog.Dispose();
				if( prog.VertexShader != null ) {
					prog.VertexShader.Dispose();
				}
				if( prog.FragmentShader != null ) {
					prog.FragmentShader.Dispose();
				}
			}
			Dispose();
		}

		public void Dispose() {
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		bool disposed;

		protected virtual void Dispose( bool disposing ) {
			if( disposed ) {
				return;
			}
			if( disposing ) {
				// dispose of managed resources
				foreach( var prog in programs.Values ) {
					prog.Dispose();
				}
			}
			disposed = true;
		}

		~Effect() {
			Dispose( false );
		}

		/// <summary>
		/// A name not yet indexed gets a collection of the valid uniforms from current programs,
		/// cached even when empty; AddProgram later extends it.
		/// </summary>
		public ShaderParamCollection this[string uniformName] {
			get {
				if( parameters.TryGetValue( uniformName, out var coll ) ) {
					return coll;
				}
				coll = new ShaderParamCollection( uniformName );
				foreach( var prog in Programs.Values ) {
					var unif = prog.GetUniform( uniformName );
					if( unif.IsValid ) {
						coll.Add( unif );
					}
				}
				parameters[uniformName] = coll;
				return coll;
			}
		}

		public Dictionary<string, ShaderParamCollection>.ValueCollection Uniforms => parameters.Values;

		public ShaderProgramCollection Programs => programCol;

		public List<string> ProgramOrder {
			get { return programOrder; }
			set { programOrder = value; }
		}
	}
}
