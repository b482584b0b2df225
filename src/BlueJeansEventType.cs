/*
 * Names the event kinds as plain enum values, grouped by blank lines into creation,
 * initialization, deinitialization, connection, disconnection, media, capture, stream, content,
 * content share, mute or enable toggles and device updates, followed by Error and Unknown.
 */
namespace WelvoNor
{
    /// <summary>
    /// Defines the BlueJeans Event type
    /// </summary>
    public enum BlueJeansEventType
    {
        /// <summary>
        /// Creating is pinned to 0 and each later member takes the previous value plus one, so
        /// Created is 1 and CreatedFailed is 2. Inserting or reordering a member shifts the value
        /// of every member after it.
        /// </summary>
        Creating = 0,
        Created,
        CreatedFailed,
        StateChanged,

        Initializing,
        Initialized,
        InitializationFailed,

        Deinitializing,
        Deinitialized,

        MediaSessionStateChanged,
        Connecting,
        Connected,
        ConnectionFailed,

        Disconnecting,
        Disconnected,
        DisconnectFailed,

        MediaLost,
        MediaRecovered,
        MediaDegradation,

        CaptureStarted,
        CaptureStopped,
        CaptureError,
        CaptureCameraInUse,
        CaptureNotAvailable,

        StreamAttached,
        StreamUpdated,
        StreamDetached,

        ContentStarted,
        ContentStopped,

        ContentShareStarted,
        ContentShareUpdated,
        ContentShareStartFailed,
        ContentShareStopped,

        VideoMuted,
        VideoUnmuted,
        AudioMuted,
        AudioUnmuted,
        RemoteAudioEnabled,
        RemoteAudioDisabled,
        RemoteVideoEnabled,
        RemoteVideoDisabled,
        ContentStreamEnabled,
        ContentStreamDisabled,

        MediaDeviceUpdated,
        DesktopDeviceUpdated,

        /// <summary>
        /// An Error Event
        /// </summary>
        Error,

        /// <summary>
        /// An unknown generic event
        /// </summary>
        Unknown
    }
}
