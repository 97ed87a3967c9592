/*
 * Loads shader source text as a content asset and, before reporting it loaded, requests each
 * include found in that text through the same content manager. Load only starts the file read;
 * FinalizeContent must then be called repeatedly until Loaded turns true. At that point Code holds
 * the text, Includes holds the child assets, and OnLoad fires. The content manager and file result
 * are kept only until then and are released afterwards.
 */
using System;
using System.Collections.Generic;
using Brivizo.Text;

namespace Brivizo
{
    public class ShaderInclude : IAsset
    {
        protected FileResult<TextFile> fileRes;
        protected ContentManager content;

        private bool loaded = false;
        /// <summary>
        /// Null means the include directives have not been parsed yet; an empty list means they
        /// were parsed and none were found.
        /// </summary>
        private List<ShaderInclude> includes = null;

        public string Code { get; set; }

        public ShaderInclude()
        {
            this.Name = "";
        }
        public ShaderInclude(string code) : this()
        {
            this.Code = code;
        }
        public string FullPath { get; protected set; }

        public string Filename { get; set; }

        public bool Ready
        {
            get { return Loaded; }
        }

        public virtual bool Loaded
        {
            get
            {
                return loaded;
            }
        }

        public string Name { get; protected set; }

        public event AssetLoadedHandler OnLoad;

        protected virtual void SetLoaded(bool value)
        {
            loaded = value;
        }

        public virtual void Load(ContentManager content, string file, string name, params object[] args)
        {
            this.content = content;

            this.Filename = file;
            this.Name = name;
            // Only starts the read; nothing is parsed here, so Code stays unset until
            // FinalizeContent sees the result finish.
            this.fileRes = Brivizo.File.Load<TextFile>(file, null);
        }

        public virtual void FinalizeContent()
        {
            // Already loaded, or no file result to wait on.
            if (this.fileRes == null)
                return;

            if (this.fileRes.Loaded && !this.loaded)
            {
                this.Code = (string)this.fileRes.Value;

                // Attempt to parse include files
                if (this.includes == null)
                {
                    // Each include must be an absolute path under this root, compared
                    // case-insensitively. Example: with a root of /app/Content/, an include at
                    // /app/Content/shaders/light.glsl passes and becomes the key
                    // shaders/light.glsl, while /app/shared/light.glsl throws FileLoadException.
                    string contentRoot = Platform.CombinePaths(Platform.AppContentPath, content.ContentRoot) + Platform.PathSeparator;
                    this.includes = new List<ShaderInclude>();
                    List<string> rawIncludes = Shader.GetIncludes((string)this.fileRes.Value, this.fileRes.Location);
                    if (rawIncludes.Count > 0)
                    {
                        foreach (string include in rawIncludes)
                        {
                            if (!include.ToLowerInvariant().StartsWith(contentRoot.ToLowerInvariant()))
                            {
                                throw new FileLoadException(include, true,
                                    string.Format("Couldn't load shader include '{0}', path was outside content root '{1}'.", include, contentRoot));

                            }

                            string contentKey = include.Substring(contentRoot.Length);

                            // Each include is loaded as its own ShaderInclude through the content
                            // manager, so its own includes are resolved in the same way.
                            ShaderInclude inc = this.content.Load<ShaderInclude>(contentKey);
                            inc.FullPath = include;
                            this.includes.Add(inc);
                        }

                        // Finalize again now that our includes have been requested
                        this.FinalizeContent();
                        return;
                    }
                }
                // Loaded is set only when every child reports Loaded. Each pending child is nudged
                // through its own FinalizeContent, and the first one still pending stops the scan
                // and leaves this asset waiting for the next call.
                bool loadedIncludes = true;
                foreach (ShaderInclude inc in this.includes)
                {
                    if (!inc.Loaded)
                    {
                        inc.FinalizeContent();
                        if (!inc.Loaded)
                        {
                            loadedIncludes = false;
                            break;
                        }
                    }
                }
                if (!loadedIncludes)
                    return;

                // Clearing fileRes makes later calls return at the top guard, so OnLoad is not
                // raised again.
                this.loaded = true;
                this.fileRes = null;
                this.content = null;

                var evt = OnLoad;
                if (evt != null)
                    evt(this);
            }
        }
        public static explicit operator string(ShaderInclude o)
        {
            if (o == null)
                return null;

            return o.Code;
        }

        public List<ShaderInclude> Includes
        {
            get
            {
                return includes;
            }
            set
            {
                this.includes = value;
            }
        }
    }
}
