/*
 * Bridges a native media client to a React Native JavaScript app. Methods marked [ReactMethod]
 * take JSON settings or promises from JS, parse them, call the asynchronous media client, and
 * report back by resolving or rejecting the promise or by dispatching WelvoNorEvent events into
 * the React context. One module holds the shared state: the media client and the current session.
 * Init creates them, Connect and the other commands use them, and Deinit, lifecycle teardown or
 * failure handlers release them. Handlers attached when the client is created turn client,
 * session, stream, device and content-share events into JSON payloads for JS, and some of them
 * also drop the session or destroy the client. The expected order is Init, then Connect once the
 * client reports Initialized, then Disconnect and Deinit; commands called out of order are logged
 * and ignored or reported as failures.
 */
namespace WelvoNor.Modules
{
    using System;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading.Tasks;
    using System.Linq;
    using BlueJeans.MediaClient;
    using BlueJeans.MediaClient.Core;
    using BlueJeans.MediaClient.DTOs;
    using BlueJeans.MediaClient.Events;
    using BlueJeans.MediaClient.Interfaces;
    using BlueJeans.Logging;
    using BlueJeans.Logging.Interfaces;
    using BlueJeans.Logging.Attributes;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using ReactNative.Bridge;
    using WelvoNor.DTOs;
    using WelvoNor.Utilities;
    using IWelvoNorModule = WelvoNor.Interfaces.IWelvoNorModule;

    /// <summary>
    /// Native module exposed to React Native as "WelvoNor". Most [ReactMethod] entry points are
    /// async void, so their outcome reaches JS only through a promise or a dispatched event, never
    /// through a return value.
    /// </summary>
    [LoggerAttribute(Name = "ReactMediaModule")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Needs work")]
    public sealed class WelvoNorModule :
        ReactContextNativeModuleBase, ILifecycleEventListener, IWelvoNorModule, IDisposable
    {
        #region Public Constants

        public const String LocalVideoKey = "LOCAL";
        public const String RemoteVideoKey = "REMOTE";
        public const String ContentVideoKey = "PRESENTATION";
        /// <summary>
        /// Error codes used as the code argument of promise.Reject and as payloads of some failure
        /// events; changing a value changes what the JS side receives.
        /// </summary>
        public const String ErrorUnknown = "E_UNKNOWN";
        public const String ErrorException = "E_EXCEPTION";
        public const String ErrorNullData = "E_NULL_DATA";
        public const String ErrorNoData = "E_NO_DATA";
        public const String ErrorNullArgument = "E_NULL_ARGUMENT";
        public const String ErrorInvalidArgument = "E_INVALID_ARGUMENT";
        public const String ErrorSerializationError = "E_SERIALIZATION_ERROR";
        public const String ErrorInvalidOperation = "E_INVALID_OPERATION";
        public const String ErrorOperationFailed = "E_OPERATION_FAILED";

        #endregion

        #region Private Members

        /// <summary>
        /// Optional logger facade handed to the media client factory in Init; null when a
        /// constructor without it was used.
        /// </summary>
        private readonly ILoggerFacade loggerFacade;
        /// <summary>
        /// Optional host configuration read by AdornMediaClientSettings to fill in log directory,
        /// log prefix and crash-handler settings; when null, those come only from the parsed JSON
        /// or the fallback log directory.
        /// </summary>
        private readonly MediaLibraryConfiguration mediaLibraryConfiguration;
        private readonly ILogger logger;
        /// <summary>
        /// Last constructed instance, returned by GetInstance; each new construction overwrites it.
        /// </summary>
        private static WelvoNorModule singleton;
        /// <summary>
        /// Current media client. It is null until Init creates it and null again after
        /// DestroyMediaClient, and most commands check it before use.
        /// </summary>
        private IMediaClient mediaClient;
        /// <summary>
        /// Session returned by ConnectAsync; DestroyMediaSession clears it on connect failure, on
        /// disconnect and during client teardown. StartPresentation and Disconnect read it to
        /// decide whether a meeting is active.
        /// </summary>
        private IMediaSession mediaSession;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Internal read of the current client, null when none exists.
        /// </summary>
        internal IMediaClient MediaController
        {
            get { return this.mediaClient; }
        }

        #endregion
        #region Constructors and Destructor

        /// <summary>
        /// Constructor of WelvoNorModule.
        /// </summary>
        /// <param name="context">Current react native context</param>
        public WelvoNorModule(ReactContext context)
            : this(context, null, null)
        {
        }

        /// <summary>
        /// Constructor of WelvoNorModule with LoggerFacade.
        /// </summary>
        /// <param name="context">Current react native context</param>
        /// <param name="loggerFacade">loggerFacade</param>
        public WelvoNorModule(ReactContext context, ILoggerFacade loggerFacade)
            : this(context, null, loggerFacade)
        {
        }

        /// <summary>
        /// Constructor of WelvoNorModule.
        /// </summary>
        /// <param name="context">Current react native context</param>
        /// <param name="mediaLibraryConfiguration">react native Media library configuration</param>
        public WelvoNorModule(ReactContext context,
            MediaLibraryConfiguration mediaLibraryConfiguration)
            : this(context, mediaLibraryConfiguration, null)
        {
        }

        /// <summary>
        /// Constructor of WelvoNorModule.
        /// </summary>
        /// <param name="context">Current react native context</param>
        /// <param name="mediaLibraryConfiguration">react native Media library configuration</param>
        /// <param name="loggerFacade">loggerFacade</param>
        public WelvoNorModule(ReactContext context,
            MediaLibraryConfiguration mediaLibraryConfiguration,
            ILoggerFacade loggerFacade)
            : base(context)
        {
            // Registers this instance for GetInstance; when several modules are constructed, the
            // last one wins.
            WelvoNorModule.singleton = this;
            this.loggerFacade = loggerFacade;
            this.mediaLibraryConfiguration = mediaLibraryConfiguration;
            this.logger = new LazyLogger<WelvoNorModule>();
        }

        /// <summary>
        /// Returns the most recently constructed module, or null before any has been constructed.
        /// </summary>
        public static WelvoNorModule GetInstance()
        {
            return WelvoNorModule.singleton;
        }

        /// <summary>
        /// Set once by Dispose(Boolean); later calls see it and return at once.
        /// </summary>
        private Boolean disposed = false;

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set on this path.
        /// </summary>
        ~WelvoNorModule()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Runs the disposal path with disposing true, then suppresses finalization so
        /// Dispose(false) does not run later for this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls return early. The finally block sets the flag on
        /// both paths, including the finalizer path that returns from inside the try.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (this.disposed)
            {
                return;
            }

            try
            {
                if (!disposing)
                {
                    return;
                }
            }
            finally
            {
                this.disposed = true;
            }
        }

        #endregion

        #region Inherited Members

        /// <summary>
        /// Name under which React Native exposes this module to JS.
        /// </summary>
        public override String Name
        {
            get { return "WelvoNor"; }
        }

        /// <summary>
        /// Registers for host lifecycle callbacks so that OnDestroy can tear down the client.
        /// </summary>
        public override void Initialize()
        {
            this.Context.AddLifecycleEventListener(this);
        }

        /// <summary>
        /// React instance teardown releases the client, its event handlers and the session.
        /// </summary>
        public override void OnReactInstanceDispose()
        {
            this.DestroyMediaClient();
        }

        #endregion

        #region ILifecycleEventListener Members

        /// <summary>
        /// Host destroy does the same teardown; DestroyMediaClient returns at once when no client
        /// exists, so this and OnReactInstanceDispose may both run.
        /// </summary>
        public void OnDestroy()
        {
            this.DestroyMediaClient();
        }

        public void OnResume()
        {
        }

        public void OnSuspend()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True as soon as Init has created a client, whether or not initialization has finished.
        /// </summary>
        public Boolean IsMediaControllerCreated
        {
            get
            {
                return (this.mediaClient != null);
            }
        }

        /// <summary>
        /// True only when a client exists and reports Initialized.
        /// </summary>
        public Boolean IsMediaControllerInitialized
        {
            get
            {
                // The field is copied into a local so the null check and the State read use the
                // same object.
                var controller = this.mediaClient;
                return (controller != null && controller.State == MediaClientState.Initialized);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the client's proxy, or null when no client exists.
        /// </summary>
        public IMediaClientProxy GetMediaControllerProxy()
        {
            var controller = this.mediaClient;
            return controller?.GetMediaClientProxy();
        }

        /// <summary>
        /// Creates and initializes the one media client. A second call while a client exists only
        /// logs a warning. Invalid settings throw out of this async void method, so that case
        /// neither creates a client nor goes through the InitializationFailed dispatch below.
        /// Success is reported by OnMediaClientInitializedEvent, not here.
        /// </summary>
        [ReactMethod]
        public async void Init(JObject jsonSettings)
        {
            // Check what has been specified

            if (this.mediaClient != null)
            {
                this.logger.Warn("The media client library is already initialzied...");
                return;
            }
            // Both settings objects are read from the same JSON; if either parses to null, Init
            // stops before any client is created.
            var mediaClientSettings = SerializationHelpers.ParseMediaClientSettings(jsonSettings);
            var mediaClientInitializationSettings =
                SerializationHelpers.ParseMediaClientInitializationSettings(jsonSettings);
            if (mediaClientSettings == null || mediaClientInitializationSettings == null)
            {
                this.logger.Error("Failed to initialize media client library - Invalid initialization settings were specified...");
                throw new InvalidOperationException(
                    "Failed to initialize media client library - Invalid initialization settings were specified...");
            }

            // Log path, log prefix and crash settings must be filled in before the factory reads
            // the settings.
            this.AdornMediaClientSettings(mediaClientSettings);

            // Creating and Created bracket the factory call; if CreateMediaClient throws, JS has
            // seen Creating but never receives Created.
            new WelvoNorEvent(BlueJeansEventType.Creating).Dispatch(this.Context);
            this.mediaClient = MediaClientService.CreateMediaClient(mediaClientSettings, this.loggerFacade);
            new WelvoNorEvent(BlueJeansEventType.Created).Dispatch(this.Context);

            // Handlers are attached before InitializeAsync so that Initializing and Initialized
            // events raised during it reach JS.
            this.SubscribeToMediaClientEvents();

            // We have an media client proxy, so now we initiate the initialization process...

            Exception error = null;
            // ConfigureAwait(false) resumes without the captured context, so the failure handling
            // below may run on a thread-pool thread.
            try
            {
                await this.mediaClient.InitializeAsync(mediaClientInitializationSettings)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // Only a thrown initialization reaches this branch. The client is destroyed, which
                // also detaches its handlers, before InitializationFailed is dispatched with the
                // exception. An unsuccessful result reported through InitializedEvent is handled
                // in OnMediaClientInitializedEvent instead.
                if (error != null)
                {
                    this.logger.Error($"Failed to initialize media client library - {error}");
                    this.DestroyMediaClient();
                    new WelvoNorEvent(BlueJeansEventType.InitializationFailed).Dispatch(this.Context, error);
                }
            }
        }

        /// <summary>
        /// Requires an Initialized client; otherwise ConnectionFailed is sent with a plain message
        /// string and the method returns. A successful connection is reported by
        /// OnMediaCallConnectedEvent.
        /// </summary>
        [ReactMethod]
        public async void Connect(JObject jsonSettings)
        {
            if (this.mediaClient == null || this.mediaClient.State != MediaClientState.Initialized)
            {
                this.logger.Error("The media client library is not initialzied...");
                new WelvoNorEvent(BlueJeansEventType.ConnectionFailed).Dispatch(this.Context, "Media is not initialized");
                return;
            }

            Exception error = null;
            try
            {
                // Unparsable settings throw inside the try, so they end up as a ConnectionFailed
                // event carrying the exception.
                var settings = SerializationHelpers.ParseMediaSessionConnectSettings(jsonSettings);
                if (settings == null)
                {
                    this.logger.Error("Failed to connect media session - Invalid connection settings were specified...");
                    throw new InvalidOperationException("Failed to connect media session - Invalid connection settings were specified...");
                }

                // The session is stored only if ConnectAsync returns; on a throw the finally block
                // clears any earlier value.
                this.mediaSession =
                        await this.mediaClient.ConnectAsync(settings)
                            .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // Every failure here drops the session reference and dispatches ConnectionFailed
                // with the exception object. The client itself is kept, so Connect can be called
                // again.
                if (error != null)
                {
                    this.logger.Error($"Failed to connect media session - {error}");
                    this.DestroyMediaSession();
                    new WelvoNorEvent(BlueJeansEventType.ConnectionFailed).Dispatch(this.Context, error);
                }
            }
        }

        /// <summary>
        /// With a session, this asks the client to disconnect; the outcome arrives through
        /// OnMediaCallDisconnectedEvent, which also clears the session. A throw drops the session
        /// and sends DisconnectFailed with the exception.
        /// </summary>
        [ReactMethod]
        public async void Disconnect()
        {
            try
            {
                if (this.mediaSession != null)
                {
                    await this.mediaClient.DisconnectAsync().ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {       // If the session isn't valid, then send the event that says we've disconnected...
                    new WelvoNorEvent(BlueJeansEventType.Disconnected).Dispatch(this.Context);
                }
            }
            catch (Exception ex)
            {
                this.DestroyMediaSession();
                new WelvoNorEvent(BlueJeansEventType.DisconnectFailed).Dispatch(this.Context, ex);
            }
        }

        /// <summary>
        /// On success nothing is dispatched here: OnMediaClientDeinitializedEvent destroys the
        /// client and sends Deinitialized.
        /// </summary>
        [ReactMethod]
        public async void Deinit()
        {
            if (this.mediaClient != null)
            {
                // Perform external deinitialization... A throw ends as a failure the client reports:
                // the client is released and Deinitialized, here carrying the error, is still sent.
                try
                {
                    await this.mediaClient.DeinitializeAsync().ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception ex)
                {
                    this.logger.Error($"Failed to deinitialize media client library - {ex}");
                    this.DestroyMediaClient();
                    new WelvoNorEvent(BlueJeansEventType.Deinitialized).Dispatch(this.Context, ex);
                }
            }
            else
            {
                // With no client, DestroyMediaClient returns at once, but Deinitialized is still
                // sent with an empty object so a JS caller waiting for it gets a reply.
                this.DestroyMediaClient();
                new WelvoNorEvent(BlueJeansEventType.Deinitialized).Dispatch(this.Context, new object());
            }
        }

        /// <summary>
        /// Shares its pattern with HideLocalVideo and the four mute methods. With no client, or a
        /// client not in the Initialized state, the call is ignored with a warning. Exceptions are
        /// only logged, and JS receives no promise or event from these methods.
        /// </summary>
        [ReactMethod]
        public async void ShowLocalVideo()
        {
            if (this.mediaClient == null)
            {
                this.logger.Warn("The show local video operation was ignored because the media controller is not available");
                return;
            }

            try
            {
                // The state check is inside the try, so an exception from reading State is logged
                // like one from the toggle call.
                if (this.mediaClient.State == MediaClientState.Initialized)
                {
                    await this.mediaClient.ToggleVideoPreviewAsync(showVideoPreview: true)
                        .ConfigureAwait(continueOnCapturedContext: false);
                    return;
                }
                this.logger.Warn($"The show local video operation was ignored because the media controller state is {this.mediaClient.State}");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to show local video - {ex}");
            }
        }

        /// <summary>
        /// Same guards and error handling as ShowLocalVideo, with the preview turned off.
        /// </summary>
        [ReactMethod]
        public async void HideLocalVideo()
        {
            if (this.mediaClient == null)
            {
                this.logger.Warn("The hide local video operation was ignored because the media controller is not available");
                return;
            }

            try
            {
                if (this.mediaClient.State == MediaClientState.Initialized)
                {
                    await this.mediaClient.ToggleVideoPreviewAsync(showVideoPreview: false)
                            .ConfigureAwait(continueOnCapturedContext: false);
                    return;
                }
                this.logger.Warn($"The hide local video operation was ignored because the media controller state is {this.mediaClient.State}");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to hide local video - {ex}");
            }
        }

        /// <summary>
        /// Same guards as ShowLocalVideo; passes true to MuteVideoAsync, while UnmuteVideo passes
        /// false to the same call.
        /// </summary>
        [ReactMethod]
        public async void MuteVideo()
        {
            if (this.mediaClient == null)
            {
                this.logger.Warn("The mute video operation was ignored because the media controller is not available");
                return;
            }

            try
            {
                if (this.mediaClient.State == MediaClientState.Initialized)
                {
                    await this.mediaClient.MuteVideoAsync(mute: true).ConfigureAwait(continueOnCapturedContext: false);
                    return;
                }
                this.logger.Warn($"The mute video operation was ignored because the media controller state is {this.mediaClient.State}");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to mute video - {ex}");
            }
        }

        [ReactMethod]
        public async void UnmuteVideo()
        {
            if (this.mediaClient == null)
            {
                this.logger.Warn("The unmute video operation was ignored because the media controller is not available");
                return;
            }

            try
            {
                if (this.mediaClient.State == MediaClientState.Initialized)
                {
                    await this.mediaClient.MuteVideoAsync(mute: false).ConfigureAwait(continueOnCapturedContext: false);
                    return;
                }
                this.logger.Warn($"The unmute video operation was ignored because the media controller state is {this.mediaClient.State}");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to unmute video - {ex}");
            }
        }

        /// <summary>
        /// Audio counterpart of MuteVideo; UnmuteAudio passes false to the same MuteAudioAsync
        /// call.
        /// </summary>
        [ReactMethod]
        public async void MuteAudio()
        {
            if (this.mediaClient == null)
            {
                this.logger.Warn("The mute audio operation was ignored because the media controller is not available");
                return;
            }

            try
            {
                if (this.mediaClient.State == MediaClientState.Initialized)
                {
                    await this.mediaClient.MuteAudioAsync(mute: true).ConfigureAwait(continueOnCapturedContext: false);
                    return;
                }
                this.logger.Warn($"The mute audio operation was ignored because the media controller state is {this.mediaClient.State}");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to mute audio - {ex}");
            }
        }

        [ReactMethod]
        public async void UnmuteAudio()
        {
            if (this.mediaClient == null)
            {
                this.logger.Warn("The unmute audio operation was ignored because the media controller is not available");
                return;
            }

            try
            {
                if (this.mediaClient.State == MediaClientState.Initialized)
                {
                    await this.mediaClient.MuteAudioAsync(mute: false).ConfigureAwait(continueOnCapturedContext: false);
                    return;
                }
                this.logger.Warn($"The unmute audio operation was ignored because the media controller state is {this.mediaClient.State}");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to unmute audio - {ex}");
            }
        }

        /// <summary>
        /// Round-trips the JObject through JSON text into a MediaFlowState, hands it to the client,
        /// and resolves the promise with the same JSON text. Unlike the mute commands, it does not
        /// check the client state first.
        /// </summary>
        [ReactMethod]
        public async void UpdateMediaStreamState(JObject data, IPromise promise)
        {
            // A null promise throws before the try, because there would be nothing to reject.
            if (promise == null)
            {
                throw new ArgumentNullException(nameof(promise));
            }

            // errorCode is set just before each deliberate throw so the general catch keeps it;
            // the JsonException catch replaces it with the serialization code, and the finally
            // fills in E_UNKNOWN if it is still empty and rejects once. Example: data is null, so
            // errorCode becomes E_NULL_ARGUMENT; the ArgumentNullException reaches the general
            // catch, the code is not empty and is kept, and the promise is rejected with
            // E_NULL_ARGUMENT.
            String errorCode = String.Empty;
            Exception error = null;

            try
            {
                if (data == null)
                {
                    this.logger.Error("Failed to update media flow state - Null argument was specified");
                    errorCode = WelvoNorModule.ErrorNullArgument;
                    throw new ArgumentNullException(nameof(data));
                }

                // Indented formatting only affects the text resolved back to JS; deserialization
                // reads it either way.
                var jsonData = JsonConvert.SerializeObject(data, Formatting.Indented);
                if (String.IsNullOrEmpty(jsonData))
                {
                    this.logger.Error("Failed to update media flow state - Invalid Data (Serialization Check Failed)");
                    errorCode = WelvoNorModule.ErrorInvalidArgument;
                    throw new DataException("Invalid Data Received");
                }

                // JSON whose shape does not fit MediaFlowState throws JsonException and is
                // rejected with E_SERIALIZATION_ERROR. An exception from the client update has no
                // preset code and is rejected with E_EXCEPTION.
                var newMediaStreamState = JsonConvert.DeserializeObject<MediaFlowState>(jsonData);
                await this.mediaClient
                    .UpdateMediaFlowStateAsync(newState: newMediaStreamState)
                        .ConfigureAwait(continueOnCapturedContext: false);
                // Resolve runs only after the client update completes; error stays null, so the
                // finally block does not also reject.
                promise.Resolve(jsonData);
            }
            catch (JsonException jsonException)
            {
                this.logger.Error($"Failed to update flow stream state - A serialization exception occurred - {jsonException}");
                errorCode = WelvoNorModule.ErrorSerializationError;
                error = jsonException;
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to update media flow state - {ex}");
                errorCode = String.IsNullOrEmpty(errorCode) ? WelvoNorModule.ErrorException : errorCode;
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    if (String.IsNullOrEmpty(errorCode))
                    {
                        errorCode = WelvoNorModule.ErrorUnknown;
                    }

                    promise.Reject(errorCode, "Failed to update media flow state", error);
                }
            }
        }

        /// <summary>
        /// Each validation failure both dispatches ContentShareStartFailed with its code and
        /// rejects the promise directly, then returns. Because error stays null on those paths, the
        /// finally block does not reject a second time. Checks run in this order: null settings,
        /// unparsable settings, no connected session, null share info.
        /// </summary>
        [ReactMethod]
        public async void StartPresentation(JObject jsonSettings, IPromise promise)
        {
            if (promise == null)
            {
                throw new ArgumentNullException(nameof(promise));
            }

            String errorCode = String.Empty;
            Exception error = null;

            try
            {
                if (jsonSettings == null)
                {
                    this.logger.Error("Failed to start content share - No start jsonSettings were specified");
                    new WelvoNorEvent(BlueJeansEventType.ContentShareStartFailed).Dispatch(this.Context, WelvoNorModule.ErrorNullArgument);
                    promise.Reject(WelvoNorModule.ErrorNullArgument, "Start jsonSettings are null");
                    return;
                }

                // A null result from the parser is reported as E_INVALID_ARGUMENT without a log
                // line.
                var settings = SerializationHelpers.ParseContentShareSettings(jsonSettings);
                if (settings == null)
                {
                    new WelvoNorEvent(BlueJeansEventType.ContentShareStartFailed).Dispatch(this.Context, WelvoNorModule.ErrorInvalidArgument);
                    promise.Reject(WelvoNorModule.ErrorInvalidArgument, "One or more arguments is missing or invalid");
                    return;
                }

                // Verify that we're in a meeting
                if (this.mediaSession == null || this.mediaSession.State != MediaSessionState.Connected)
                {
                    this.logger.Error("Failed to start content share - Operation only allowed when in a meeting");
                    new WelvoNorEvent(BlueJeansEventType.ContentShareStartFailed).Dispatch(this.Context, WelvoNorModule.ErrorInvalidOperation);
                    promise.Reject(WelvoNorModule.ErrorInvalidOperation, "Operation only allowed when in a meeting");
                    return;
                }

                // The promise resolves once this call returns non-null info. ContentShareStarted
                // is dispatched separately, by OnContentShareEvent, when the manager raises
                // SenderStarted.
                var contentShareInfo =
                    await this.mediaClient.ContentShareManager.StartContentShareAsync(settings)
                        .ConfigureAwait(continueOnCapturedContext: false);
                if (contentShareInfo == null)
                {
                    this.logger.Error("Failed to start content share - Operation failed immediately");
                    new WelvoNorEvent(BlueJeansEventType.ContentShareStartFailed).Dispatch(this.Context, WelvoNorModule.ErrorOperationFailed);
                    promise.Reject(WelvoNorModule.ErrorOperationFailed, "Operation failed");
                    return;
                }

                // Resolves with the caller's own settings JSON, not with the returned share info.
                promise.Resolve(jsonSettings.ToString());
            }
            catch (JsonException jsonException)
            {
                this.logger.Error($"Failed to start content share - A serialization exception occurred - {jsonException}");
                errorCode = WelvoNorModule.ErrorSerializationError;
                error = jsonException;
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to start content share - {ex}");
                // Unlike the other promise methods, this catch always uses E_EXCEPTION, since the
                // early exits reject directly and never preset a code. Thrown exceptions only
                // reject the promise and do not dispatch ContentShareStartFailed.
                errorCode = WelvoNorModule.ErrorException;
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    if (String.IsNullOrEmpty(errorCode))
                    {
                        errorCode = WelvoNorModule.ErrorUnknown;
                    }

                    promise.Reject(errorCode, "Failed to start content share", error);
                }
            }
        }

        /// <summary>
        /// Resolves with an empty string when the stop call returns; any exception rejects the
        /// promise with E_UNKNOWN and the exception.
        /// </summary>
        [ReactMethod]
        public async void StopPresentation(IPromise promise)
        {
            if (promise == null)
            {
                throw new ArgumentNullException(nameof(promise));
            }

            try
            {
                await this.mediaClient.ContentShareManager.StopContentShareAsync().ConfigureAwait(continueOnCapturedContext: false);
                promise.Resolve(String.Empty);
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to stop content share - {ex}");
                promise.Reject(WelvoNorModule.ErrorUnknown, "Failed to stop content share", ex);
            }
        }

        /// <summary>
        /// Fetches the device list, serializes it as indented JSON and resolves the promise with
        /// that text. Codes: null list gives E_NULL_DATA, empty text gives E_NO_DATA, JsonException
        /// gives E_SERIALIZATION_ERROR, and any other exception gives E_EXCEPTION.
        /// </summary>
        [ReactMethod]
        public async void EnumerateDevices(IPromise promise)
        {
            if (promise == null)
            {
                throw new ArgumentNullException(nameof(promise));
            }

            String errorCode = String.Empty;
            Exception error = null;

            try
            {
                var deviceList = await this.mediaClient.DeviceManager.GetDeviceListAsync().ConfigureAwait(continueOnCapturedContext: false);
                if (deviceList == null)
                {
                    this.logger.Error("Failed to get media device list - Library returned a null media device data...");
                    errorCode = WelvoNorModule.ErrorNullData;
                    throw new DataException("Null Data Received");
                }

                var jsonData = JsonConvert.SerializeObject(deviceList, Formatting.Indented);
                if (String.IsNullOrEmpty(jsonData))
                {
                    this.logger.Error("Failed to get media device list - No Serialized Data");
                    errorCode = WelvoNorModule.ErrorNoData;
                    throw new DataException("No Data Received");
                }
                promise.Resolve(jsonData);
            }
            catch (JsonException jsonException)
            {
                this.logger.Error($"Failed to get media device list - A serialization exception occurred - {jsonException}");
                errorCode = WelvoNorModule.ErrorSerializationError;
                error = jsonException;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here; the full exception still goes to the
                // rejection.
                this.logger.Error($"Failed to get media device list - {ex.Message}");
                errorCode = String.IsNullOrEmpty(errorCode) ? WelvoNorModule.ErrorException : errorCode;
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    if (String.IsNullOrEmpty(errorCode))
                    {
                        errorCode = WelvoNorModule.ErrorUnknown;
                    }

                    promise.Reject(errorCode, "Failed to enumerate devices", error);
                }
            }
        }

        /// <summary>
        /// Uses the same JObject-to-text-to-object round trip as UpdateMediaStreamState, here into
        /// MediaDeviceSelectionData, and resolves the promise with the JSON text it received. Error
        /// codes follow the same preset-then-catch scheme.
        /// </summary>
        [ReactMethod]
        public async void SelectDevices(JObject devices, IPromise promise)
        {
            if (promise == null)
            {
                throw new ArgumentNullException(nameof(promise));
            }

            String errorCode = String.Empty;
            Exception error = null;

            try
            {
                if (devices == null)
                {
                    this.logger.Error("Failed to select media devices - Null argument was specified");
                    errorCode = WelvoNorModule.ErrorNullArgument;
                    throw new ArgumentNullException(nameof(devices));
                }

                var jsonData = JsonConvert.SerializeObject(devices, Formatting.Indented);
                if (String.IsNullOrEmpty(jsonData))
                {
                    this.logger.Error("Failed to select media device list - Invalid Data (Serialization Check Failed)");
                    errorCode = WelvoNorModule.ErrorInvalidArgument;
                    throw new DataException("Invalid Data Received");
                }

                var mediaDeviceSelection = JsonConvert.DeserializeObject<MediaDeviceSelectionData>(jsonData);
                // Input that deserializes but yields a null Selection is rejected with
                // E_INVALID_ARGUMENT before the device manager is called.
                if (mediaDeviceSelection?.Selection == null)
                {
                    this.logger.Error("Failed to select media device list - Invalid Data (Deserialization Check Failed)");
                    errorCode = WelvoNorModule.ErrorInvalidArgument;
                    throw new DataException("Invalid Data Received");
                }

                await this.mediaClient.DeviceManager.SelectDeviceAsync(mediaDeviceSelection).ConfigureAwait(continueOnCapturedContext: false);
                promise.Resolve(jsonData);
            }
            catch (JsonException jsonException)
            {
                this.logger.Error($"Failed to select media device list - A serialization exception occurred");
                this.logger.Error($"Serialization Exception: [{jsonException}]");
                errorCode = WelvoNorModule.ErrorSerializationError;
                error = jsonException;
            }
            catch (Exception ex)
            {
                this.logger.Error($"Failed to get media device list - {ex.Message}");
                errorCode = String.IsNullOrEmpty(errorCode) ? WelvoNorModule.ErrorException : errorCode;
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    if (String.IsNullOrEmpty(errorCode))
                    {
                        errorCode = WelvoNorModule.ErrorUnknown;
                    }
                    promise.Reject(errorCode, "Failed to select devices", error);
                }
            }
        }

        /// <summary>
        /// Runs synchronously. The level is turned into a string and wrapped as {"microphoneLevel":
        /// "&lt;level&gt;"}, and that object's text is resolved, so JS receives a JSON string, not
        /// an object. Rejection uses the overload taking a message and an exception, with none of
        /// this module's error codes.
        /// </summary>
        [ReactMethod]
        public void GetMicrophoneLevel(IPromise promise)
        {
            if (promise == null)
            {
                throw new ArgumentNullException(nameof(promise));
            }

            try
            {
                var micLevel = this.mediaClient.MicrophoneLevel.ToString();
                var resultObject = new JObject
                {
                    ["microphoneLevel"] = micLevel
                };
                promise.Resolve(resultObject.ToString());
            }
            catch (Exception ex)
            {
                promise.Reject("Failed to get microphone level", ex);
            }
        }

        /// <summary>
        /// Only the "audioLogging" key is read. Example: {"audioLogging": true} yields one option
        /// ("audio", "enableAudioDebugging", true), which is sent to the client. {} has no values,
        /// so nothing is sent.
        /// </summary>
        [ReactMethod]
        public async void DebugOptions(JObject options)
        {
            // A null options object, or no client, does nothing.
            if (options == null || this.mediaClient == null) return;

            var debugging = new MediaClientDebuggingCollection();
            // Property returns null for a missing key, and ?. turns that into null, which does not
            // equal true; a present property with a value reports HasValues true.
            if (options.HasValues && options.Property("audioLogging")?.HasValues == true)
            {
                var audioLogging = new MediaClientDebugOption("audio", "enableAudioDebugging",
                    options.Value<Boolean>("audioLogging"));
                debugging.Add(audioLogging);
            }

            // An empty collection skips the client call entirely.
            if (debugging.Count > 0)
            {
                await this.mediaClient.SetDebuggingOptionsAsync(debugging).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        [ReactMethod]
        public async void SendAudioDeviceStatistics(JObject jsonData)
        {
            var statistics = SerializationHelpers.ParseAudioDeviceStatistics(jsonData);
            // Statistics that do not parse, or that no client can take, are dropped without any
            // report.
            if (statistics == null || this.mediaClient == null) return;

            await this.mediaClient.SendAudioDeviceStatisticsAsync(statistics).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Throws if no client exists. Detaching first keeps repeated calls from attaching each
        /// handler twice, since removing a handler that is not attached does nothing for standard
        /// events. The handler list here must match UnsubscribeFromMediaClientEvents exactly, or a
        /// handler stays attached to a destroyed client.
        /// </summary>
        private void SubscribeToMediaClientEvents()
        {
            this.AssertMediaClient();
            this.UnsubscribeFromMediaClientEvents();

            // Subscribe to the client specific events...

            this.mediaClient.StateChangedEvent += this.OnMediaClientStateChangedEvent;
            this.mediaClient.InitializingEvent += this.OnMediaClientInitializingEvent;
            this.mediaClient.InitializedEvent += this.OnMediaClientInitializedEvent;
            this.mediaClient.DeinitializingEvent += this.OnMediaClientDeinitializingEvent;
            this.mediaClient.DeinitializedEvent += this.OnMediaClientDeinitializedEvent;
            this.mediaClient.CaptureEvent += this.OnMediaClientCaptureEvent;
            this.mediaClient.LocalAudioEvent += this.OnMediaCallLocalAudioEvent;
            this.mediaClient.LocalVideoEvent += this.OnMediaCallLocalVideoEvent;
            this.mediaClient.StreamAttachEvent += this.OnMediaStreamAttachedEvent;
            this.mediaClient.StreamUpdateEvent += this.OnMediaStreamUpdateEvent;
            this.mediaClient.StreamDetachEvent += this.OnMediaStreamDetachEvent;
            this.mediaClient.MediaSessionStateChangedEvent += this.OnMediaSessionStateChangedEvent;
            this.mediaClient.ConnectingEvent += this.OnMediaCallConnectingEvent;
            this.mediaClient.ConnectedEvent += this.OnMediaCallConnectedEvent;
            this.mediaClient.DisconnectingEvent += this.OnMediaCallDisconnectingEvent;
            this.mediaClient.DisconnectedEvent += this.OnMediaCallDisconnectedEvent;
            this.mediaClient.RemoteAudioEvent += this.OnMediaClientRemoteAudioEvent;
            this.mediaClient.RemoteVideoEvent += this.OnMediaClientRemoteVideoEvent;
            this.mediaClient.ContentStreamEvent += this.OnMediaClientContentStreamEvent;
            this.mediaClient.MediaLostEvent += this.OnMediaClientMediaLostEvent;
            this.mediaClient.MediaRecoveredEvent += this.OnMediaClientMediaRecoveredEvent;
            this.mediaClient.MediaDegradationEvent += this.OnMediaClientMediaDegradationEvent;

            // Device and content-share events come from the client's sub-managers and are attached
            // separately.
            this.mediaClient.DeviceManager.DeviceChangeEvent += this.OnDeviceChangeEvent;

            this.mediaClient.ContentShareManager.ContentShareEvent += this.OnContentShareEvent;
            this.mediaClient.ContentShareManager.DesktopChangeEvent += this.OnDesktopChangeEvent;
        }

        /// <summary>
        /// Mirror of SubscribeToMediaClientEvents. It is called before attaching and by
        /// DestroyMediaClient before disposing; with no client it does nothing.
        /// </summary>
        private void UnsubscribeFromMediaClientEvents()
        {
            if (this.mediaClient == null)
            {
                return;
            }

            // Unsubscribe from the client specific events...

            this.mediaClient.StateChangedEvent -= this.OnMediaClientStateChangedEvent;
            this.mediaClient.InitializingEvent -= this.OnMediaClientInitializingEvent;
            this.mediaClient.InitializedEvent -= this.OnMediaClientInitializedEvent;
            this.mediaClient.DeinitializingEvent -= this.OnMediaClientDeinitializingEvent;
            this.mediaClient.DeinitializedEvent -= this.OnMediaClientDeinitializedEvent;
            this.mediaClient.CaptureEvent -= this.OnMediaClientCaptureEvent;
            this.mediaClient.LocalAudioEvent -= this.OnMediaCallLocalAudioEvent;
            this.mediaClient.LocalVideoEvent -= this.OnMediaCallLocalVideoEvent;
            this.mediaClient.StreamAttachEvent -= this.OnMediaStreamAttachedEvent;
            this.mediaClient.StreamUpdateEvent -= this.OnMediaStreamUpdateEvent;
            this.mediaClient.StreamDetachEvent -= this.OnMediaStreamDetachEvent;
            this.mediaClient.MediaSessionStateChangedEvent -= this.OnMediaSessionStateChangedEvent;
            this.mediaClient.ConnectingEvent -= this.OnMediaCallConnectingEvent;
            this.mediaClient.ConnectedEvent -= this.OnMediaCallConnectedEvent;
            this.mediaClient.DisconnectingEvent -= this.OnMediaCallDisconnectingEvent;
            this.mediaClient.DisconnectedEvent -= this.OnMediaCallDisconnectedEvent;
            this.mediaClient.RemoteAudioEvent -= this.OnMediaClientRemoteAudioEvent;
            this.mediaClient.RemoteVideoEvent -= this.OnMediaClientRemoteVideoEvent;
            this.mediaClient.ContentStreamEvent -= this.OnMediaClientContentStreamEvent;
            this.mediaClient.MediaLostEvent -= this.OnMediaClientMediaLostEvent;
            this.mediaClient.MediaRecoveredEvent -= this.OnMediaClientMediaRecoveredEvent;
            this.mediaClient.MediaDegradationEvent -= this.OnMediaClientMediaDegradationEvent;

            this.mediaClient.DeviceManager.DeviceChangeEvent -= this.OnDeviceChangeEvent;

            this.mediaClient.ContentShareManager.ContentShareEvent -= this.OnContentShareEvent;
            this.mediaClient.ContentShareManager.DesktopChangeEvent -= this.OnDesktopChangeEvent;
        }

        /// <summary>
        /// Sends the transition as JSON text of the form {"oldState": ..., "newState": ...}, built
        /// from the ToString form of each value.
        /// </summary>
        private void OnMediaClientStateChangedEvent(object sender, MediaClientStateChangedEventArgs e)
        {
            var map = new JObject
            {
                ["oldState"] = e.OldValue.ToString(),
                ["newState"] = e.NewValue.ToString()
            };
            this.logger.Trace($"EVENT: MEDIA_CLIENT_STATE_CHANGED [{e.OldValue} -> {e.NewValue}");
            new WelvoNorEvent(BlueJeansEventType.StateChanged).Dispatch(this.Context, map.ToString());
        }

        private void OnMediaClientInitializingEvent(object sender, MediaClientInitializingEventArgs e)
        {
            this.logger.Trace("EVENT: MEDIA_CLIENT_INITIALIZING");
            new WelvoNorEvent(BlueJeansEventType.Initializing).Dispatch(this.Context);
        }

        /// <summary>
        /// A successful result sends Initialized even when Error is set; the error only appears in
        /// the trace. On failure the reason is the error message or a fixed text, and the client is
        /// destroyed before InitializationFailed is sent. Detaching this handler while it runs does
        /// not stop the current call, because a delegate invocation uses the list taken when the
        /// event was raised.
        /// </summary>
        private void OnMediaClientInitializedEvent(object sender, MediaClientInitializedEventArgs e)
        {
            if (e.IsSuccessful)
            {
                this.logger.Trace(e.Error == null
                    ? "EVENT: MEDIA_CLIENT_INITIALIZED"
                    : $"EVENT: MEDIA_CLIENT_INITIALIZED [{e.Error.Message}]");
                new WelvoNorEvent(BlueJeansEventType.Initialized).Dispatch(this.Context);
            }
            else
            {
                var reason = e.Error?.Message ?? "Unknown initialization error";
                this.logger.Trace(e.Error == null
                    ? "EVENT: MEDIA_CLIENT_INITIALIZATION_FAILED"
                    : $"EVENT: MEDIA_CLIENT_INITIALIZATION_FAILED [{reason}]");

                this.DestroyMediaClient();
                new WelvoNorEvent(BlueJeansEventType.InitializationFailed).Dispatch(this.Context, reason);
            }
        }

        private void OnMediaClientDeinitializingEvent(object sender, MediaClientDeinitializingEventArgs e)
        {
            this.logger.Trace("EVENT: MEDIA_CLIENT_DEINITIALIZING");
            new WelvoNorEvent(BlueJeansEventType.Deinitializing).Dispatch(this.Context, new object());
        }

        /// <summary>
        /// Both outcomes destroy the client and send Deinitialized with the same empty object;
        /// success and failure differ only in the trace text.
        /// </summary>
        private void OnMediaClientDeinitializedEvent(object sender, MediaClientDeinitializedEventArgs e)
        {
            if (e.IsSuccessful)
            {
                this.logger.Trace(e.Error == null
                    ? "EVENT: MEDIA_CLIENT_DEINITIALIZED"
                    : $"EVENT: MEDIA_CLIENT_DEINITIALIZED [{e.Error.Message}]");
            }
            else
            {
                this.logger.Trace(e.Error == null
                    ? "EVENT: MEDIA_CLIENT_DEINITIALIZATION_FAILED"
                    : $"EVENT: MEDIA_CLIENT_DEINITIALIZATION_FAILED [{e.Error.Message}]");
            }

            this.DestroyMediaClient();
            new WelvoNorEvent(BlueJeansEventType.Deinitialized).Dispatch(this.Context, new object());
        }

        /// <summary>
        /// Four capture states each map to their own event with an empty payload; any other state
        /// value is reported as CaptureError.
        /// </summary>
        private void OnMediaClientCaptureEvent(object sender, MediaCaptureEventArgs e)
        {
            switch (e.State)
            {
                case MediaCaptureState.Started:
                    this.logger.Trace("EVENT: CAPTURER_STARTED");
                    new WelvoNorEvent(BlueJeansEventType.CaptureStarted).Dispatch(this.Context, new object());
                    break;

                case MediaCaptureState.Stopped:
                    this.logger.Trace("EVENT: CAPTURER_STOPPED");
                    new WelvoNorEvent(BlueJeansEventType.CaptureStopped).Dispatch(this.Context, new object());
                    break;

                case MediaCaptureState.InUse:
                    this.logger.Trace("EVENT: CAPTURER_IN_USE");
                    new WelvoNorEvent(BlueJeansEventType.CaptureCameraInUse).Dispatch(this.Context, new object());
                    break;

                case MediaCaptureState.NotAvailable:
                    this.logger.Trace("EVENT: CAPTURER_NOT_AVAILABLE");
                    new WelvoNorEvent(BlueJeansEventType.CaptureNotAvailable).Dispatch(this.Context, new object());
                    break;

                default:
                    this.logger.Trace("EVENT: CAPTURER_FAILURE");
                    new WelvoNorEvent(BlueJeansEventType.CaptureError).Dispatch(this.Context, new object());
                    break;
            }
        }

        /// <summary>
        /// IsMuted chooses between AudioMuted and AudioUnmuted; the payload is an empty object.
        /// OnMediaCallLocalVideoEvent does the same for video.
        /// </summary>
        private void OnMediaCallLocalAudioEvent(object sender, LocalAudioEventArgs e)
        {
            this.logger.Trace(e.IsMuted ? "EVENT: LOCAL_AUDIO_MUTED" : "EVENT: LOCAL_AUDIO_UNMUTED");

            if (e.IsMuted)
            {
                new WelvoNorEvent(BlueJeansEventType.AudioMuted).Dispatch(this.Context, new object());
            }
            else
            {
                new WelvoNorEvent(BlueJeansEventType.AudioUnmuted).Dispatch(this.Context, new object());
            }
        }

        private void OnMediaCallLocalVideoEvent(object sender, LocalVideoEventArgs e)
        {
            this.logger.Trace(e.IsMuted ? "EVENT: LOCAL_VIDEO_MUTED" : "EVENT: LOCAL_VIDEO_UNMUTED");

            if (e.IsMuted)
            {
                new WelvoNorEvent(BlueJeansEventType.VideoMuted).Dispatch(this.Context, new object());
            }
            else
            {
                new WelvoNorEvent(BlueJeansEventType.VideoUnmuted).Dispatch(this.Context, new object());
            }
        }

        /// <summary>
        /// Missing stream info, or a stream of Unknown type, throws from the handler, so nothing is
        /// dispatched and the exception goes back into the client's event raise. Otherwise
        /// StreamInfo is serialized with default Json.NET settings and sent as text. The update and
        /// detach handlers apply the same checks.
        /// </summary>
        private void OnMediaStreamAttachedEvent(object sender, MediaStreamAttachEventArgs e)
        {
            if (e?.StreamInfo == null)
            {
                throw new ArgumentException("Media stream attached event received with invalid event arguments...");
            }
            if (e.StreamInfo.StreamType == MediaStreamType.Unknown)
            {
                throw new ArgumentException("Media stream attached event received with invalid stream type...");
            }

            this.logger.Trace("EVENT: STREAM_ATTACHED");

            var jsonData = JsonConvert.SerializeObject(e.StreamInfo);
            new WelvoNorEvent(BlueJeansEventType.StreamAttached).Dispatch(this.Context, jsonData);
        }

        /// <summary>
        /// Same checks as the attach handler, plus a trace of type, mode and frame size.
        /// </summary>
        private void OnMediaStreamUpdateEvent(object sender, MediaStreamUpdateEventArgs e)
        {
            if (e?.StreamInfo == null)
            {
                throw new ArgumentException("Media stream updated event received with invalid event arguments...");
            }
            if (e.StreamInfo.StreamType == MediaStreamType.Unknown)
            {
                throw new ArgumentException("Media stream updated event received with invalid stream type...");
            }

            this.logger.Trace("EVENT: STREAM_UPDATED");
            this.logger.Trace($"EVENT: STREAM UPDATED [Type= {e.StreamInfo.StreamType} Mode={e.StreamInfo.StreamingMode} Resolution={e.StreamInfo?.VideoFrameFormat.Width} x {e.StreamInfo?.VideoFrameFormat.Height}");

            var jsonData = JsonConvert.SerializeObject(e.StreamInfo);
            new WelvoNorEvent(BlueJeansEventType.StreamUpdated).Dispatch(this.Context, jsonData);
        }

        private void OnMediaStreamDetachEvent(object sender, MediaStreamDetachEventArgs e)
        {
            if (e?.StreamInfo == null)
            {
                throw new ArgumentException("Media stream detached event received with invalid event arguments...");
            }
            if (e.StreamInfo.StreamType == MediaStreamType.Unknown)
            {
                throw new ArgumentException("Media stream detached event received with invalid stream type...");
            }

            this.logger.Trace("EVENT: STREAM_DETACHED");

            var jsonData = JsonConvert.SerializeObject(e.StreamInfo);
            new WelvoNorEvent(BlueJeansEventType.StreamDetached).Dispatch(this.Context, jsonData);
        }

        /// <summary>
        /// Same payload shape as OnMediaClientStateChangedEvent, but for the session state.
        /// </summary>
        private void OnMediaSessionStateChangedEvent(object sender, MediaSessionStateChangedEventArgs e)
        {
            var map = new JObject
            {
                ["oldState"] = e.OldValue.ToString(),
                ["newState"] = e.NewValue.ToString()
            };

            this.logger.Trace($"EVENT: MEDIA_SESSION_STATE_CHANGED [{e.OldValue} -> {e.NewValue}");
            new WelvoNorEvent(BlueJeansEventType.MediaSessionStateChanged)
                .Dispatch(this.Context, map.ToString());
        }

        /// <summary>
        /// The payload is the connect settings serialized by SerializationHelpers, sent as text.
        /// </summary>
        private void OnMediaCallConnectingEvent(object sender, MediaSessionConnectingEventArgs e)
        {
            this.logger.Trace("EVENT: MEDIA_SESSION_CONNECTING");

            var data = SerializationHelpers.SerializeMediaSessionConnectSettings(e.Params);
            new WelvoNorEvent(BlueJeansEventType.Connecting).Dispatch(this.Context, data.ToString());
        }

        /// <summary>
        /// Success sends Connected with the serialized connect settings. Failure drops the session
        /// and sends ConnectionFailed with a reason string, while Connect's own catch path sends
        /// the exception object instead.
        /// </summary>
        private void OnMediaCallConnectedEvent(object sender, MediaSessionConnectedEventArgs e)
        {
            if (e.IsSuccessful)
            {
                this.logger.Trace("EVENT: MEDIA_SESSION_CONNECTED");
                var data = SerializationHelpers.SerializeMediaSessionConnectSettings(e.Params);
                new WelvoNorEvent(BlueJeansEventType.Connected).Dispatch(this.Context, data.ToString());
            }
            else
            {
                var reason = e.Error?.Message ?? "Unknown connection error";
                this.logger.Trace(e.Error != null
                    ? $"EVENT: MEDIA_SESSION_CONNECTED_FAILED - {reason}"
                    : "EVENT: MEDIA_SESSION_CONNECTED_FAILED - Unknown Error");

                this.DestroyMediaSession();
                new WelvoNorEvent(BlueJeansEventType.ConnectionFailed).Dispatch(this.Context, reason);
            }
        }

        private void OnMediaCallDisconnectingEvent(object sender, MediaSessionDisconnectingEventArgs e)
        {
            this.logger.Trace("EVENT: MEDIA_SESSION_DISCONNECTING");
            new WelvoNorEvent(BlueJeansEventType.Disconnecting).Dispatch(this.Context, new object());
        }

        /// <summary>
        /// Success sends Disconnected with {"direction", "reason"} taken from the enum-like values'
        /// ToString; failure sends DisconnectFailed with the error message or a fixed text. In both
        /// cases the session is dropped after the dispatch.
        /// </summary>
        private void OnMediaCallDisconnectedEvent(object sender, MediaSessionDisconnectedEventArgs e)
        {
            if (e.IsSuccessful)
            {
                this.logger.Trace("EVENT: MEDIA_SESSION_DISCONNECTED");
                var data = new JObject
                {
                    ["direction"] = e.Direction.ToString(),
                    ["reason"] = e.Reason.ToString()
                };
                new WelvoNorEvent(BlueJeansEventType.Disconnected).Dispatch(this.Context, data.ToString());
            }
            else
            {
                var reason = e.Error?.Message ?? "Unknown disconnection error";
                this.logger.Trace(e.Error != null
                    ? $"EVENT: MEDIA_SESSION_DISCONNECTED - {reason}"
                    : "EVENT: MEDIA_SESSION_DISCONNECTED - Unknown Error");

                new WelvoNorEvent(BlueJeansEventType.DisconnectFailed).Dispatch(this.Context, reason);
            }

            this.DestroyMediaSession();
        }

        /// <summary>
        /// Each boolean maps to an enabled or disabled event with no payload; the remote video and
        /// content stream handlers below follow the same pattern.
        /// </summary>
        private void OnMediaClientRemoteAudioEvent(object sender, RemoteAudioEventArgs e)
        {
            this.logger.Trace(e.Enabled ? "EVENT: REMOTE_AUDIO_ENABLED" : "EVENT: REMOTE_AUDIO_DISABLED");

            if (e.Enabled)
            {
                new WelvoNorEvent(BlueJeansEventType.RemoteAudioEnabled).Dispatch(this.Context);
            }
            else
            {
                new WelvoNorEvent(BlueJeansEventType.RemoteAudioDisabled).Dispatch(this.Context);
            }
        }

        private void OnMediaClientRemoteVideoEvent(object sender, RemoteVideoEventArgs e)
        {
            this.logger.Trace(e.Show ? "EVENT: REMOTE_VIDEO_ENABLED" : "EVENT: REMOTE_VIDEO_DISABLED");

            if (e.Show)
            {
                new WelvoNorEvent(BlueJeansEventType.RemoteVideoEnabled).Dispatch(this.Context);
            }
            else
            {
                new WelvoNorEvent(BlueJeansEventType.RemoteVideoDisabled).Dispatch(this.Context);
            }
        }

        private void OnMediaClientContentStreamEvent(object sender, ContentStreamEventArgs e)
        {
            this.logger.Trace(e.Enabled ? "EVENT: CONTENT_STREAM_ENABLED" : "EVENT: CONTENT_STREAM_DISABLED");

            if (e.Enabled)
            {
                new WelvoNorEvent(BlueJeansEventType.ContentStreamEnabled).Dispatch(this.Context);
            }
            else
            {
                new WelvoNorEvent(BlueJeansEventType.ContentStreamDisabled).Dispatch(this.Context);
            }
        }

        /// <summary>
        /// The payload is the ToString form of the event type; OnMediaClientMediaRecoveredEvent
        /// does the same for recovery.
        /// </summary>
        private void OnMediaClientMediaLostEvent(object sender, MediaLostEventArgs e)
        {
            this.logger.Trace($"EVENT: MEDIA_LOST [{e.EventType}]");
            new WelvoNorEvent(BlueJeansEventType.MediaLost).Dispatch(this.Context, e.EventType.ToString());
        }

        private void OnMediaClientMediaRecoveredEvent(object sender, MediaRecoveredEventArgs e)
        {
            this.logger.Trace($"EVENT: MEDIA_RECOVERED [{e.EventType}]");
            new WelvoNorEvent(BlueJeansEventType.MediaRecovered).Dispatch(this.Context, e.EventType.ToString());
        }

        /// <summary>
        /// A degradation event with no list, or an empty list, sends nothing; otherwise the whole
        /// degradation object is serialized and sent as text.
        /// </summary>
        private void OnMediaClientMediaDegradationEvent(object sender, MediaDegradationEventArgs e)
        {
            if (e?.Degradation?.Degradations == null ||
                e.Degradation.Degradations.Count == 0)
            {
                return;
            }

            var jsonData = JsonConvert.SerializeObject(e.Degradation);

            this.logger.Trace($"EVENT: MEDIA_DEGRADATION [{jsonData}]");
            new WelvoNorEvent(BlueJeansEventType.MediaDegradation).Dispatch(this.Context, jsonData);
        }

        /// <summary>
        /// The whole change data is serialized and sent as MediaDeviceUpdated.
        /// </summary>
        private void OnDeviceChangeEvent(object sender, DeviceChangeEventArgs e)
        {
            this.logger.Trace("EVENT: DEVICE_CHANGED");

            var jsonData = JsonConvert.SerializeObject(e.Data);
            new WelvoNorEvent(BlueJeansEventType.MediaDeviceUpdated).Dispatch(this.Context, jsonData);
        }

        /// <summary>
        /// The sequence number is only logged. Receiver events become ContentStarted and
        /// ContentStopped; sender events become the ContentShare* events, and SenderStarted and
        /// SenderUpdated carry the serialized share info.
        /// </summary>
        private void OnContentShareEvent(object sender, ContentShareEventArgs e)
        {
            switch (e.EventType)
            {
                case ContentShareEventType.ReceiverStarted:
                    this.logger.Trace($"EVENT: CONTENT_RECEIVE_STARTED[{e.SequenceNumber}]");
                    new WelvoNorEvent(BlueJeansEventType.ContentStarted).Dispatch(this.Context, new object());
                    break;

                case ContentShareEventType.ReceiverStopped:
                    this.logger.Trace($"EVENT: CONTENT_RECEIVE_STOPPED[{e.SequenceNumber}]");
                    new WelvoNorEvent(BlueJeansEventType.ContentStopped).Dispatch(this.Context, new object());
                    break;

                case ContentShareEventType.SenderStarted:
                    this.logger.Trace($"EVENT: CONTENT_SENDING_STARTED[{e.SequenceNumber}]");

                    var startedContentShareInfo = JsonConvert.SerializeObject(e.ContentShareInfo);
                    new WelvoNorEvent(BlueJeansEventType.ContentShareStarted).Dispatch(this.Context, startedContentShareInfo);
                    break;

                case ContentShareEventType.SenderUpdated:
                    this.logger.Trace($"EVENT: CONTENT_SENDING_UPDATED[{e.SequenceNumber}]");

                    var updatedContentShareInfo = JsonConvert.SerializeObject(e.ContentShareInfo);
                    new WelvoNorEvent(BlueJeansEventType.ContentShareUpdated).Dispatch(this.Context, updatedContentShareInfo);
                    break;

                // Both stop kinds share ContentShareStopped, and the payload "Normal" or
                // "Hijacked" tells them apart.
                case ContentShareEventType.SenderStopped:
                    this.logger.Trace($"EVENT: CONTENT_SENDING_STOPPED[{e.SequenceNumber}]");
                    new WelvoNorEvent(BlueJeansEventType.ContentShareStopped).Dispatch(this.Context, "Normal");
                    break;

                case ContentShareEventType.SenderStoppedHijacked:
                    this.logger.Trace($"EVENT: CONTENT_SENDING_STOPPED_HIJACKED[{e.SequenceNumber}]");
                    new WelvoNorEvent(BlueJeansEventType.ContentShareStopped).Dispatch(this.Context, "Hijacked");
                    break;

                case ContentShareEventType.SenderStartFailed:
                    this.logger.Trace($"EVENT: CONTENT_SENDING_FAILED[{e.SequenceNumber}]");
                    new WelvoNorEvent(BlueJeansEventType.ContentShareStartFailed).Dispatch(this.Context, new object());
                    break;

                // Unrecognized content-share event types are only logged, and nothing is sent to
                // JS.
                default:
                    this.logger.Trace($"EVENT: CONTENT_UNKNOWN[{e.SequenceNumber}]");
                    break;
            }
        }

        /// <summary>
        /// Sends the LayoutChanged and EndSharing flags. The JObject is passed itself rather than
        /// as text, unlike the other handlers, which pass strings.
        /// </summary>
        private void OnDesktopChangeEvent(object sender, DesktopChangeEventArgs e)
        {
            this.logger.Trace("EVENT: DESKTOP_CHANGED");

            var data = new JObject
            {
                ["layoutChanged"] = e.LayoutChanged,
                ["endSharing"] = e.EndSharing
            };
            new WelvoNorEvent(BlueJeansEventType.DesktopDeviceUpdated).Dispatch(this.Context, data);
        }

        /// <summary>
        /// Throws InvalidOperationException when no client exists; SubscribeToMediaClientEvents
        /// relies on it.
        /// </summary>
        private void AssertMediaClient()
        {
            if (this.mediaClient == null)
            {
                throw new InvalidOperationException("React native bluejeans client is not created");
            }
        }

        /// <summary>
        /// Throws when there is no client or the client is not Initialized; a given methodName is
        /// included in the message.
        /// </summary>
        private void AssertMediaClientInitialized(String methodName = "")
        {
            this.AssertMediaClient();
            if (this.mediaClient.State != MediaClientState.Initialized)
            {
                if (String.IsNullOrEmpty(methodName))
                {
                    throw new InvalidOperationException($"Unable to execute method because the media controller is not initialized [State: {this.mediaClient.State}]");
                }
                throw new InvalidOperationException($"Unable to execute method [{methodName}] because the media controller is not initialized [State: {this.mediaClient.State}]");
            }
        }

        /// <summary>
        /// Teardown order: drop the session, detach the handlers, dispose the client, clear the
        /// field. Detaching before Dispose means events raised during disposal no longer reach this
        /// module. With no client, it returns without logging.
        /// </summary>
        private void DestroyMediaClient()
        {
            var controller = this.mediaClient;
            if (controller == null)
            {
                return;
            }

            this.logger.Info("MediaClient instance is being destroyed...");

            this.DestroyMediaSession();

            // Reads the field again after the session is dropped and stops if it has become null,
            // so a client is not detached and disposed twice.
            controller = this.mediaClient;
            if (controller == null)
            {
                return;
            }

            this.UnsubscribeFromMediaClientEvents();

            ((IDisposable)controller).Dispose();
            // After this, IsMediaControllerCreated is false and Init may create a new client.
            this.mediaClient = null;

            this.logger.Info("MediaClient instance has been destroyed...");
        }

        /// <summary>
        /// Only drops the reference; no call is made to the client here.
        /// </summary>
        private void DestroyMediaSession()
        {
            this.mediaSession = null;
        }

        /// <summary>
        /// Creates a log directory for where the media library should write log files to
        /// </summary>
        /// <param name="userAgentMoniker">Specifies the web connector agent moniker string</param>
        /// <returns></returns>
        private static String CreateMediaLibraryLogPath(String userAgentMoniker)
        {
            String logPath;

            // The moniker is trimmed; a null or blank moniker falls back to the fixed default
            // name.
            var logName = (!String.IsNullOrWhiteSpace(userAgentMoniker)) ?
                userAgentMoniker.Trim() : "ReactNative-BlueJeans";

            try
            {
                // Example: moniker " Agent " becomes "<LocalApplicationData>\Agent\Logs", which is
                // resolved to a full path and created if missing. The separator is written
                // literally as a backslash in the string.
                var localAppDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $@"{logName}\Logs");
                logPath = Path.GetFullPath(localAppDataPath);
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
            }
            catch (Exception)
            {
                // Any failure to resolve or create the directory yields an empty string, so the
                // caller gets an empty LogPath instead of an exception.
                logPath = String.Empty;
            }

            return (logPath);
        }

        /// <summary>
        /// LogPath comes from the parsed JSON; if blank, from the configuration's
        /// LoggingOutputDirectory; and if still blank, from the default directory created by
        /// CreateMediaLibraryLogPath. LogPrefix falls back to the configuration only. A null
        /// settings object is ignored.
        /// </summary>
        private void AdornMediaClientSettings(MediaClientSettings mediaClientSettings)
        {
            if (mediaClientSettings == null) return;

            if (String.IsNullOrEmpty(mediaClientSettings.LogPath) ||
                String.IsNullOrWhiteSpace(mediaClientSettings.LogPath))
            {
                if (this.mediaLibraryConfiguration != null)
                {
                    mediaClientSettings.LogPath = this.mediaLibraryConfiguration.LoggingOutputDirectory;
                }
            }

            // This second check also covers a configuration that is absent or that supplies a
            // blank directory.
            if (String.IsNullOrEmpty(mediaClientSettings.LogPath) ||
                String.IsNullOrWhiteSpace(mediaClientSettings.LogPath))
            {
                mediaClientSettings.LogPath = CreateMediaLibraryLogPath(mediaClientSettings.UserAgentMoniker);
            }

            // With no configuration, a blank LogPrefix stays blank.
            if (String.IsNullOrEmpty(mediaClientSettings.LogPrefix) ||
                String.IsNullOrWhiteSpace(mediaClientSettings.LogPrefix))
            {
                if (this.mediaLibraryConfiguration != null)
                {
                    mediaClientSettings.LogPrefix = this.mediaLibraryConfiguration.LogPrefix;
                }
            }

            // Whenever a configuration exists, crash-handler settings are replaced wholesale, so
            // any crash settings in the parsed JSON are overwritten.
            if (this.mediaLibraryConfiguration != null)
            {
                mediaClientSettings.CrashHandlerSettings = new MediaClientCrashHandlerSettings
                {
                    CrashDumpLocation = this.mediaLibraryConfiguration.CrashDumpOutputDirectory,
                    EnableCrashDumpGeneration = this.mediaLibraryConfiguration.EnableCrashDumpGeneration,
                    CrashReporterAppPath = this.mediaLibraryConfiguration.CrashReporterAppPath,
                    EnableCrashReporter = this.mediaLibraryConfiguration.EnableCrashReporter
                };
            }
        }

        #endregion
    }
}
