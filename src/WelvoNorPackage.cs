using BlueJeans.Logging.Interfaces;
using ReactNative.Bridge;
using ReactNative.Modules.Core;
using ReactNative.UIManager;
using WelvoNor.DTOs;
using WelvoNor.Interfaces;
using WelvoNor.Modules;
using WelvoNor.Views;
using System.Collections.Generic;
using System;

namespace WelvoNor
{
    /// <summary>
    /// The React Native BlueJeans Package for Windows.
    /// </summary>
    public class WelvoNorPackage : IReactPackage, ILifecycleEventListener, IWelvoNorPackage, IDisposable
    {
        /// <summary>
        /// BlueJeans Logging Provider for logging in WPF
        /// </summary>
        private readonly ILoggerFacade loggerFacade;

        /// <summary>
        /// Media Library configuration
        /// </summary>
        private readonly MediaLibraryConfiguration mediaLibraryConfiguration;

        /// <summary>
        /// Reference to the React context
        /// </summary>
        private ReactContext reactContext;

        /// <summary>
        /// BlueJeans Module
        /// </summary>
        private WelvoNorModule mediaControllerModule;

        /// <summary>
        /// BlueJeans video manager
        /// </summary>
        private BlueJeansVideoManager blueJeansVideoManager;

        /// <summary>
        /// Locks for multithreaded scenarios.
        /// </summary>
        private readonly object objectLocker = new object();

        /// <summary>
        /// Boolean to track disposed state.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Instantiates the <see cref="WelvoNorPackage"/>.
        /// </summary>
        public WelvoNorPackage()
        {
        }

        /// <summary>
        /// Instantiates the <see cref="WelvoNorPackage"/>.
        /// </summary>
        /// <param name="mediaLibraryConfiguration">Configuration for the BlueJeans Media library</param>
        public WelvoNorPackage(MediaLibraryConfiguration mediaLibraryConfiguration)
            : this(mediaLibraryConfiguration, null)
        {
        }

        /// <summary>
        /// Builds the package with logging but no media library configuration; null is passed
        /// through to the module unchanged.
        /// </summary>
        public WelvoNorPackage(ILoggerFacade loggerFacade)
            : this(null, loggerFacade)
        {
        }

        public WelvoNorPackage(MediaLibraryConfiguration mediaLibraryConfiguration, ILoggerFacade loggerFacade)
        {
            this.mediaLibraryConfiguration = mediaLibraryConfiguration;
            this.loggerFacade = loggerFacade;
        }

        /// <summary>
        /// The disposing flag is false only when called from the finalizer, where other managed
        /// objects may already be finalized and must not be touched.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // The flag is set in finally so a throw from the module's Dispose still marks this
            // instance disposed and a second call does not retry.
            try
            {
                if (disposing)
                {
                    if (this.mediaControllerModule != null)
                    {
                        this.mediaControllerModule.Dispose();
                        this.mediaControllerModule = null;
                    }
                    // The view manager is only dropped, not disposed, since this class does not
                    // own its cleanup.
                    this.blueJeansVideoManager = null;
                }
            }
            finally
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Only runs if Dispose was never called; it does nothing except mark the instance
        /// disposed.
        /// </summary>
        ~WelvoNorPackage()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Disposal is complete, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when the App is destroyed. Detaches from the React context and releases the module references.
        /// </summary>
        public void OnDestroy()
        {
            // Takes the same lock as CreateNativeModules so a teardown cannot interleave with a
            // module being created and registered.
            lock (objectLocker)
            {
                // Unregisters before clearing the reference; once the field is null the listener
                // could no longer be removed. The module is disposed before it is dropped, since a
                // later Dispose of the package no longer reaches it.
                this.reactContext?.RemoveLifecycleEventListener(this);
                this.reactContext = null;
                this.mediaControllerModule?.Dispose();
                this.mediaControllerModule = null;
                this.blueJeansVideoManager = null;
            }
        }

        /// <summary>
        /// Called when the application resumes.
        /// </summary>
        public void OnResume()
        {
        }

        /// <summary>
        /// Called when the application is suspended.
        /// </summary>
        public void OnSuspend()
        {
        }

        /// <summary>
        /// Creates the native modules corresponding to this package.
        /// </summary>
        /// <param name="context">The react context.</param>
        /// <returns>The native modules.</returns>
        public IReadOnlyList<INativeModule> CreateNativeModules(ReactContext context)
        {
            lock (objectLocker)
            {
                // The context is stored so OnDestroy can later remove this listener from it.
                this.reactContext = context;
                this.reactContext?.AddLifecycleEventListener(this);
                // A new module replaces any earlier one on each call, and the earlier module is
                // not disposed here.
                this.mediaControllerModule = new WelvoNorModule(this.reactContext, this.mediaLibraryConfiguration, this.loggerFacade);
                return new List<INativeModule>() { this.mediaControllerModule };
            }
        }

        /// <summary>
        /// Creates the JavaScript modules corresponding to this package.
        /// </summary>
        /// <returns>The JavaScript module types.</returns>
        public IReadOnlyList<Type> CreateJavaScriptModulesConfig()
        {
            // The package adds no JavaScript modules; an empty list is returned rather than null.
            return new List<Type>(0);
        }

        /// <summary>
        /// Creates the view managers corresponding to this package.
        /// </summary>
        /// <param name="context">The react context.</param>
        /// <returns>The view managers.</returns>
        public IReadOnlyList<IViewManager> CreateViewManagers(ReactContext context)
        {
            // Unlike native module creation, this runs outside the lock and does not store the
            // context.
            blueJeansVideoManager = new BlueJeansVideoManager(context);
            return new List<IViewManager>() { this.blueJeansVideoManager };
        }

        /// <summary>
        /// Returns the media controller module.
        /// </summary>
        public IWelvoNorModule MediaControllerModule => mediaControllerModule;
    }
}
