using System;

namespace Brivizo.Video
{
    // A context allows multiple video instances to share graphical info
    // For example, if you have two videos playing at the same time in your game,
    // you would want to create a context so that both videos can share the same GraphicsDevice
    public class VideoContext : IDisposable
    {
        #region Public Members

        /// <summary>
        /// The context's GraphicsDevice
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        /// <summary>
        /// The context's master volume for all videos
        /// </summary>
        public double MasterVolume
        {
            // Starts at 1 until set.
            get { return masterVolume; }
            // Kept within 0 to 1. For example, 1.5 becomes 1 and -0.2 becomes 0.
            set { masterVolume = Calc.Clamp(value, 0, 1); }
        }

        #endregion

        #region Internal Members

        internal IVideoContextProvider Provider
        {
            get { return provider; }
        }

        #endregion

        #region Private Members

        // Internal GraphicsDevice
        private GraphicsDevice graphicsDevice;

        // Internal backend provider
        private IVideoContextProvider provider;

        // Volume levels
        private double masterVolume = 1.0;

        // To detect redundant calls
        private bool disposed;

        #endregion

        #region Constructors and Destructors

        public VideoContext(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // Each context owns one provider, which is disposed together with the context.
            provider = new FNAVideoContext(this);
        }

        /// <summary>
        /// This destructor will run only if the Dispose method does not get called.
        /// </summary>
        ~VideoContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes any resources associated with the context
        /// because we have access to managed object dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected Disposable pattern to elimate code duplication
        /// </summary>
        /// <param name="disposing">
        /// True: safe to free managed resources
        /// False: called from destructor, free only unmanaged memory
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            // The provider is only disposed on an explicit Dispose. The finalizer path releases
            // nothing.
            if (disposing)
            {
                if (provider != null) provider.Dispose(); // Dispose Provider
            }

            // Set disposed regardless of disposing flag to prevent frivolous dispose calls
            disposed = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates any playing video instances
        /// </summary>
        public void Update()
        {
            // All per-tick work for this context's videos goes through the provider.
            provider.Update();
        }

        #endregion
    }
}
