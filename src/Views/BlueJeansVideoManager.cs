using System;
using BlueJeans.Logging.Interfaces;
using BlueJeans.MediaClient.DTOs;
using BlueJeans.MediaClient.Interfaces;
using BlueJeans.MediaClient.WPF.Controls;
using ReactNative.Bridge;
using ReactNative.UIManager;
using ReactNative.UIManager.Annotations;
using WelvoNor.Interfaces;
using WelvoNor.Modules;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace WelvoNor.Views
{
    /// <summary>
    /// Blue Jeans Video component manager.
    /// </summary>
    internal sealed class BlueJeansVideoManager : SimpleViewManager<BlueJeansVideoControl>
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// MediaClientProxy
        /// </summary>
        private IMediaClientProxy mediaClientProxy;

        /// <summary>
        /// Instantiates a <see cref="BlueJeansVideoManager"/>.
        /// </summary>
        public BlueJeansVideoManager(ReactContext reactContext)
        {
            // The context is required because the media module, and through it the media client
            // proxy, is looked up from it on demand.
            if (reactContext == null)
            {
                throw new ArgumentNullException(nameof(reactContext), "ReactContext argument is required!");
            }

            // Kept for the lifetime of the manager. GetMediaModule reads it each time the proxy
            // has to be fetched again.
            this.Context = reactContext;
            this.logger = new BlueJeans.Logging.LazyLogger<BlueJeansVideoManager>();
        }

        /// <summary>
        /// The name of the view manager.
        /// </summary>
        public override string Name
        {
            // The script side finds this view manager by this exact name, so renaming it breaks
            // the script references.
            get { return "BlueJeansVideoManager"; }
        }

        /// <summary>
        /// The view manager constants.
        /// </summary>
        public override IReadOnlyDictionary<string, object> ExportedViewConstants
        {
            get
            {
                // SetResizeMode matches keys after ToUpperInvariant, so keys must stay uppercase.
                // For example, "cover" becomes "COVER" and maps to Stretch.UniformToFill. A new
                // dictionary is built on every read.
                return new Dictionary<string, object>
                {
                    { "NONE", Stretch.None },
                    { "COVER", Stretch.UniformToFill },
                    { "CONTAIN", Stretch.Uniform },
                    { "STRETCH", Stretch.Fill }
                };
            }
        }

        /// <summary>
        /// Creates the 'BlueJeansVideoControl' instance that will be
        /// used to create the native view.
        /// </summary>
        /// <param name="reactContext">The React context.</param>
        /// <returns>The 'BlueJeansVideoControl' instance.</returns>
        protected override BlueJeansVideoControl CreateViewInstance(ThemedReactContext reactContext)
        {
            try
            {
                this.logger.Info("CreateViewInstance - BlueJeansVideoView");
                return new BlueJeansVideoControl();
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to create 'BlueJeansVideoControl' instance - {ex}");
                // The caller receives no inner exception, so the cause is recorded only in the log
                // entry above.
                throw new InvalidOperationException("Failed to create 'BlueJeansVideoControl' instance");
            }
        }

        /// <summary>
        /// Disposes the 'BlueJeansVideoControl' instance.
        /// </summary>
        /// <param name="reactContext">The React context.</param>
        /// <param name="view">The 'BlueJeansVideoControl' instance.</param>
        public override void OnDropViewInstance(ThemedReactContext reactContext, BlueJeansVideoControl view)
        {
            try
            {
                if (view != null)
                {
                    this.logger.Info($"DropViewInstance - BlueJeansVideoView[{view.GetTag()}]");
                    // The frame source is disposed before the base drop so it does not outlive its
                    // view. Clearing Source keeps the control from holding a disposed object.
                    view.Source?.Dispose();
                    view.Source = null;
                }

                base.OnDropViewInstance(reactContext, view);
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to drop 'BlueJeansVideoControl' instance - {ex}");
                throw new InvalidOperationException("Failed to drop 'BlueJeansVideoControl' instance");
            }
        }

        /// <summary>
        /// Sets the stream key.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="value">The stream key.</param>
        [ReactProp("stream")]
        public void SetStream(BlueJeansVideoControl view, string value)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            try
            {
                MediaStreamKey key;
                if (!MediaStreamKey.TryParse(value, out key))
                {
                    this.logger.Error($"Failed to set media stream source for [{value}] - Stream Key is invalid");
                }

                // The old source is detached from the view before it is disposed, so the view
                // never holds a disposed source. The old source is dropped even if the new stream
                // cannot be found, which leaves the view empty; a key that did not parse is not
                // looked up.
                var oldMediaStreamFrameSource = view.Source;
                view.Source = null;
                oldMediaStreamFrameSource?.Dispose();

                // MediaClient fetches a fresh proxy from the module whenever the cached one has
                // expired.
                var mediaStream = key == null ? null : this.MediaClient.FindStream(key);
                if (mediaStream == null)
                {
                    this.logger.Warn($"Failed to set media stream source for [{value}] - Stream not found");
                    return;
                }

                var mediaFrameSource = mediaStream.CreateMediaFrameSource();
                if (mediaFrameSource == null)
                {
                    this.logger.Warn($"Failed to set media stream source for [{value}] - Unable to get media frame source");
                    return;
                }

                var tag = view.GetTag();
                this.logger.Info(oldMediaStreamFrameSource != null
                    ? $"BlueJeansVideoView[{tag}] media frame source was updated from [{oldMediaStreamFrameSource}] to [{mediaFrameSource}]"
                    : $"BlueJeansVideoView[{tag}] media frame source set to [{mediaFrameSource}]");

                // Source is assigned before Start, so the view is attached by the time the source
                // begins producing frames.
                view.Source = mediaFrameSource;
                mediaFrameSource.Start();
            }
            catch (Exception ex)
            {
                // Any failure is logged as a warning and swallowed, so a bad "stream" value never
                // throws back to the script side.
                this.logger.Warn($"Failed to set media stream source for [{value}] - {ex}");
            }
        }

        /// <summary>
        /// Sets the resize mode for the video view.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="resizeMode">The resize mode.</param>
        [ReactProp("resizeMode")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetResizeMode(BlueJeansVideoControl view, string resizeMode)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            // A null or blank value leaves the current stretch mode unchanged. Values that are not
            // among the exported constants are ignored as well.
            if (string.IsNullOrWhiteSpace(resizeMode))
            {
                return;
            }

            object obj;
            if (this.ExportedViewConstants.TryGetValue(resizeMode.ToUpperInvariant(), out obj))
            {
                view.StretchMode = (Stretch)obj;
            }
        }

        /// <summary>
        /// Sets the visibility of the info bar.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="value">A boolean value indicating whether to show the info bar.</param>
        [ReactProp("showInfoBar")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetShowInfoBar(BlueJeansVideoControl view, bool value)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            view.ShowInfoBar = value;
        }

        /// <summary>
        /// Sets the visibility of the diagnostics info.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="value">A boolean value indicating whether to show the diagnostics info.</param>
        [ReactProp("showDiagnostics")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetShowDiagnostics(BlueJeansVideoControl view, bool value)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            view.ShowDiagnostics = value;
        }

        /// <summary>
        /// Sets the speaker name.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="value">The speaker name.</param>
        [ReactProp("speakerName")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetSpeakerName(BlueJeansVideoControl view, string value)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            // Null becomes an empty string, so the control never receives a null name.
            view.SpeakerName = value ?? string.Empty;
        }

        /// <summary>
        /// Sets the signal strength indicator's visibility.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="value">A boolean value indicating whether to show the signal indicator.</param>
        [ReactProp("showSignalStrengthIndicator")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetSignalStrengthIndicatorVisibility(BlueJeansVideoControl view, bool value)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            view.SignalStrenghtIndicatorVisibility = value;
        }

        /// <summary>
        /// Sets the signal strength of the video indicator.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="value">The signal strength value, represented as an integer.</param>
        [ReactProp("signalStrength")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetSignalStrength(BlueJeansVideoControl view, int value)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            view.SignalStrength = value;
        }

        /// <summary>
        /// Sets the muted audio indicator visibility.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="value">The boolean value of the visibility of the indicator.</param>
        [ReactProp("showAudioMutedIndicator")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetAudioIndicatorVisibility(BlueJeansVideoControl view, bool value)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            view.AudioIndicatorVisibility = value;
        }

        /// <summary>
        /// Sets video view with a blurry effect.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="value">A boolean whether to apply or not the blur</param>
        [ReactProp("blur")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void Blur(BlueJeansVideoControl view, bool value)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), "View is a required argument!");
            }

            // Each true creates a new BlurEffect that replaces the current effect. False clears
            // the effect entirely.
            if (value == true)
            {
                AddBlur(view);
            }
            else
            {
                RemoveBlur(view);
            }
        }

        /// <summary>
        /// Sets the foreground color.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="color">The color.</param>
        [ReactProp("color", CustomType = "Color")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetColor(BlueJeansVideoControl view, uint? color)
        {
            // A null colour clears the local brush instead of setting a colour.
            view.Foreground = color.HasValue
                ? new SolidColorBrush(ColorHelpers.Parse(color.Value))
                : null;
        }

        /// <summary>
        /// Sets the background color.
        /// </summary>
        /// <param name="view">The 'BlueJeansVideoControl' view instance.</param>
        /// <param name="color">The color.</param>
        [ReactProp("backgroundColor", CustomType = "Color")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void SetBackgroundColor(BlueJeansVideoControl view, uint? color)
        {
            // A null colour clears the local brush, as with the foreground.
            view.Background = color.HasValue
                ? new SolidColorBrush(ColorHelpers.Parse(color.Value))
                : null;
        }

        /// <summary>
        /// Applies blur effect to the video surface.
        /// </summary>
        /// <param name="videoSurface">The video surface.</param>
        private static void AddBlur(VideoControl videoSurface)
        {
            if (videoSurface == null)
            {
                return;
            }

            // A radius of 6 with a box kernel and performance bias keeps the cost low, since the
            // effect runs on every video frame.
            videoSurface.VideoEffect = new BlurEffect() { Radius=6, RenderingBias=RenderingBias.Performance, KernelType=KernelType.Box };
        }

        /// <summary>
        /// Removes blur effect from the video surface.
        /// </summary>
        /// <param name="videoSurface">The video surface.</param>
        private static void RemoveBlur(VideoControl videoSurface)
        {
            if (videoSurface == null)
            {
                return;
            }

            videoSurface.VideoEffect = null;
        }

        /// <summary>
        /// Gets the native WelvoNor module.
        /// </summary>
        /// <returns>The media module.</returns>
        private IWelvoNorModule GetMediaModule()
        {
            if (this.Context == null)
            {
                throw new InvalidOperationException("React context is null");
            }

            return this.Context.GetNativeModule<WelvoNorModule>();
        }

        /// <summary>
        /// Gets the media client proxy.
        /// </summary>
        /// <returns>The media client proxy.</returns>
        private IMediaClientProxy GetMediaClient()
        {
            // The cached proxy is reused until it reports IsExpired. After that, a new one is
            // requested from the module and cached.
            if (this.mediaClientProxy != null && !this.mediaClientProxy.IsExpired)
            {
                return this.mediaClientProxy;
            }

            this.mediaClientProxy = this.GetMediaModule().GetMediaControllerProxy();
            return this.mediaClientProxy;
        }

        /// <summary>
        /// Gets the media client.
        /// </summary>
        private IMediaClientProxy MediaClient
        {
            get
            {
                return this.GetMediaClient();
            }
        }

        /// <summary>
        /// The React native context.
        /// </summary>
        private ReactContext Context { get; }
    }
}
