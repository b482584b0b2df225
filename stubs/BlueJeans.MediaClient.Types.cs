// Stand-in for the BlueJeans media client library: its settings, data, enums, event arguments,
// interfaces and WPF controls, with only the members WelvoNor calls (see the README).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using BlueJeans.MediaClient.Core;
using BlueJeans.MediaClient.DTOs;
using BlueJeans.MediaClient.Events;
using BlueJeans.MediaClient.Interfaces;

namespace BlueJeans.MediaClient.Core
{
    public enum MediaClientState { Created, Initializing, Initialized, Deinitialized }

    public enum MediaSessionState { Disconnected, Connecting, Connected, Disconnecting }

    public enum MediaCaptureState { Started, Stopped, InUse, NotAvailable, Failed }

    public enum MediaStreamType { Unknown, Local, Remote, Content }

    public enum MediaStreamingMode { Active, Paused }

    public enum MediaEventType { Audio, Video, Content }

    public enum DisconnectDirection { Local, Remote }

    public enum DisconnectReason { Requested, MeetingEnded }

    public enum ContentShareEventType
    {
        ReceiverStarted, ReceiverStopped, SenderStarted, SenderUpdated, SenderStopped, SenderStoppedHijacked, SenderStartFailed
    }
}

namespace BlueJeans.MediaClient.DTOs
{
    public enum MediaClientPlatformType { Unknown, WpfWebView }

    public enum MediaArchitectureType { Default, MultiStream }

    [Flags]
    public enum MediaFlowProfile { None = 0, Recv = 1, Send = 2, Content = 4 }

    public enum ContentShareType { Desktop, Application, Window }

    public class MediaClientCrashHandlerSettings
    {
        public string CrashDumpLocation { get; set; }
        public bool EnableCrashDumpGeneration { get; set; }
        public string CrashReporterAppPath { get; set; }
        public bool EnableCrashReporter { get; set; }
    }

    public class MediaClientSettings
    {
        public MediaClientPlatformType PlatformType { get; set; }
        public string UserAgentMoniker { get; set; }
        public string AppVersion { get; set; }
        public string ConfigPath { get; set; }
        public string LogPath { get; set; }
        public string LogPrefix { get; set; }
        public string Features { get; set; }
        public MediaClientCrashHandlerSettings CrashHandlerSettings { get; set; }
    }

    public class MediaClientInitializationSettings
    {
    }

    public class MediaFlowState
    {
        public bool IsOutgoingAudioMuted { get; set; }
        public bool IsOutgoingVideoMuted { get; set; }
        public bool IsRemoteAudioEnabled { get; set; }
        public bool IsRemoteVideoEnabled { get; set; }
        public bool IsContentStreamEnabled { get; set; }
    }

    public class TurnServer
    {
        public string Address { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Hostname { get; set; }
    }

    public class TurnServerCollection : Collection<TurnServer>
    {
        public void AddTurnServer(TurnServer turnServer) => this.Add(turnServer);
    }

    /// <summary>
    /// The meeting features, given as one comma-separated string.
    /// </summary>
    public class MeetingFeatureCollection : Collection<string>
    {
        public MeetingFeatureCollection()
        {
        }

        public MeetingFeatureCollection(string features)
            : base(features.Split(',').Select(feature => feature.Trim()).Where(feature => feature.Length > 0).ToList())
        {
        }
    }

    public class MediaSessionConnectSettings
    {
        public MediaArchitectureType MediaArchitecture { get; set; }
        public string MeetingId { get; set; }
        public string MeetingGuid { get; set; }
        public string PairingCode { get; set; }
        public string EndpointDisplayName { get; set; }
        public string EndpointGuid { get; set; }
        public string Version { get; set; }
        public string UserData { get; set; }
        public MeetingFeatureCollection MeetingFeatures { get; set; }
        public MediaFlowProfile MediaFlowProfile { get; set; }
        public MediaFlowState MediaFlowState { get; set; }
        public bool ForceTurn { get; set; }
        public TurnServerCollection TurnServers { get; set; }
        public string OverrideConfigXml { get; set; }
        public int MaxBandwidth { get; set; }
        public bool EnableAudioDebugging { get; set; }
        public bool EnableRemoteDesktopControl { get; set; }
    }

    public class SharingBorderSettings
    {
        public string DesktopSharingTitleFormat { get; set; }
        public string AppSharingTitleFormat { get; set; }
        public string WinSharingTitleFormat { get; set; }
        public string SharingBorderTitleText { get; set; }
        public string SharingBorderStopText { get; set; }
    }

    public class AppSharingParams
    {
        public int AppId { get; set; }
        public string ApplicationName { get; set; }
    }

    public class WinSharingParams
    {
        public ulong WindowHandle { get; set; }
        public string WindowTitle { get; set; }
        public bool ExcludeTitleBarFromCapture { get; set; }
    }

    public class ContentShareSettings
    {
        public ContentShareType ShareType { get; set; }
        public string MonitorSlot { get; set; }
        public AppSharingParams AppSharing { get; set; }
        public WinSharingParams WinSharing { get; set; }
        public SharingBorderSettings SharingBorderSettings { get; set; }
    }

    public class ContentShareInfo
    {
        public ContentShareType ShareType { get; set; }
        public string MonitorSlot { get; set; }
        public int AppId { get; set; }
        public ulong WindowHandle { get; set; }
        public string Title { get; set; }
    }

    public class AudioDeviceStats
    {
        public string MicrophoneName { get; set; }
        public string SpeakerName { get; set; }
        public int CaptureGlitches { get; set; }
        public int RenderGlitches { get; set; }
    }

    public class MediaDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }

    public class MediaDeviceList
    {
        public List<MediaDevice> Cameras { get; set; } = new List<MediaDevice>();
        public List<MediaDevice> Microphones { get; set; } = new List<MediaDevice>();
        public List<MediaDevice> Speakers { get; set; } = new List<MediaDevice>();
    }

    /// <summary>
    /// The id of the device to select of each kind; a kind left null keeps its selection.
    /// </summary>
    public class MediaDeviceSelection
    {
        public string CameraId { get; set; }
        public string MicrophoneId { get; set; }
        public string SpeakerId { get; set; }
    }

    public class MediaDeviceSelectionData
    {
        public MediaDeviceSelection Selection { get; set; }
    }

    public class MediaClientDebugOption
    {
        public MediaClientDebugOption(string group, string name, object value)
        {
            this.Group = group;
            this.Name = name;
            this.Value = value;
        }

        public string Group { get; }
        public string Name { get; }
        public object Value { get; }
    }

    public class MediaClientDebuggingCollection : Collection<MediaClientDebugOption>
    {
    }

    public class MediaDegradation
    {
        public List<string> Degradations { get; set; } = new List<string>();
    }

    public class VideoFrameFormat
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class MediaStreamInfo
    {
        /// <summary>
        /// The stream's key (LOCAL, REMOTE or PRESENTATION), which the app hands back as the view's stream.
        /// </summary>
        public string Key { get; set; }
        public MediaStreamType StreamType { get; set; }
        public MediaStreamingMode StreamingMode { get; set; }
        public VideoFrameFormat VideoFrameFormat { get; set; } = new VideoFrameFormat();
    }

    /// <summary>
    /// Names a stream: LOCAL, REMOTE or PRESENTATION.
    /// </summary>
    public sealed class MediaStreamKey
    {
        private static readonly string[] Names = { "LOCAL", "REMOTE", "PRESENTATION" };

        public MediaStreamKey(MediaStreamType streamType)
        {
            this.StreamType = streamType;
        }

        public MediaStreamType StreamType { get; }

        public static bool TryParse(string value, out MediaStreamKey key)
        {
            var index = Array.IndexOf(Names, value);
            key = index < 0 ? null : new MediaStreamKey((MediaStreamType)(index + 1));
            return key != null;
        }

        public override string ToString() => Names[(int)this.StreamType - 1];
    }
}

namespace BlueJeans.MediaClient.DTOs.Builders
{
    public class MediaClientSettingsBuilder
    {
        private readonly MediaClientSettings settings = new MediaClientSettings();

        public MediaClientSettingsBuilder WithPlatformType(MediaClientPlatformType platformType) => this.With(() => this.settings.PlatformType = platformType);

        public MediaClientSettingsBuilder WithUserAgent(string userAgent) => this.With(() => this.settings.UserAgentMoniker = userAgent);

        public MediaClientSettingsBuilder WithAppVersion(string appVersion) => this.With(() => this.settings.AppVersion = appVersion);

        public MediaClientSettingsBuilder WithConfigPath(string configPath) => this.With(() => this.settings.ConfigPath = configPath);

        public MediaClientSettingsBuilder WithLogPath(string logPath) => this.With(() => this.settings.LogPath = logPath);

        public MediaClientSettingsBuilder WithFeatures(string features) => this.With(() => this.settings.Features = features);

        public MediaClientSettings Build() => this.settings;

        private MediaClientSettingsBuilder With(Action set)
        {
            set();
            return this;
        }
    }
}

namespace BlueJeans.MediaClient.Events
{
    public class MediaClientStateChangedEventArgs : EventArgs
    {
        public MediaClientState OldValue { get; set; }
        public MediaClientState NewValue { get; set; }
    }

    public class MediaSessionStateChangedEventArgs : EventArgs
    {
        public MediaSessionState OldValue { get; set; }
        public MediaSessionState NewValue { get; set; }
    }

    public class MediaClientInitializingEventArgs : EventArgs
    {
    }

    public class MediaClientInitializedEventArgs : EventArgs
    {
        public bool IsSuccessful { get; set; }
        public Exception Error { get; set; }
    }

    public class MediaClientDeinitializingEventArgs : EventArgs
    {
    }

    public class MediaClientDeinitializedEventArgs : EventArgs
    {
        public bool IsSuccessful { get; set; }
        public Exception Error { get; set; }
    }

    public class MediaCaptureEventArgs : EventArgs
    {
        public MediaCaptureState State { get; set; }
    }

    public class LocalAudioEventArgs : EventArgs
    {
        public bool IsMuted { get; set; }
    }

    public class LocalVideoEventArgs : EventArgs
    {
        public bool IsMuted { get; set; }
    }

    public class MediaStreamAttachEventArgs : EventArgs
    {
        public MediaStreamInfo StreamInfo { get; set; }
    }

    public class MediaStreamUpdateEventArgs : EventArgs
    {
        public MediaStreamInfo StreamInfo { get; set; }
    }

    public class MediaStreamDetachEventArgs : EventArgs
    {
        public MediaStreamInfo StreamInfo { get; set; }
    }

    public class MediaSessionConnectingEventArgs : EventArgs
    {
        public MediaSessionConnectSettings Params { get; set; }
    }

    public class MediaSessionConnectedEventArgs : EventArgs
    {
        public bool IsSuccessful { get; set; }
        public MediaSessionConnectSettings Params { get; set; }
        public Exception Error { get; set; }
    }

    public class MediaSessionDisconnectingEventArgs : EventArgs
    {
    }

    public class MediaSessionDisconnectedEventArgs : EventArgs
    {
        public bool IsSuccessful { get; set; }
        public DisconnectDirection Direction { get; set; }
        public DisconnectReason Reason { get; set; }
        public Exception Error { get; set; }
    }

    public class RemoteAudioEventArgs : EventArgs
    {
        public bool Enabled { get; set; }
    }

    public class RemoteVideoEventArgs : EventArgs
    {
        public bool Show { get; set; }
    }

    public class ContentStreamEventArgs : EventArgs
    {
        public bool Enabled { get; set; }
    }

    public class MediaLostEventArgs : EventArgs
    {
        public MediaEventType EventType { get; set; }
    }

    public class MediaRecoveredEventArgs : EventArgs
    {
        public MediaEventType EventType { get; set; }
    }

    public class MediaDegradationEventArgs : EventArgs
    {
        public MediaDegradation Degradation { get; set; }
    }

    public class DeviceChangeEventArgs : EventArgs
    {
        public MediaDeviceList Data { get; set; }
    }

    public class ContentShareEventArgs : EventArgs
    {
        public ContentShareEventType EventType { get; set; }
        public int SequenceNumber { get; set; }
        public ContentShareInfo ContentShareInfo { get; set; }
    }

    public class DesktopChangeEventArgs : EventArgs
    {
        public bool LayoutChanged { get; set; }
        public bool EndSharing { get; set; }
    }
}

namespace BlueJeans.MediaClient.Interfaces
{
    public interface IMediaSession
    {
        MediaSessionState State { get; }
    }

    public interface IMediaFrameSource : IDisposable
    {
        void Start();
    }

    public interface IMediaStream
    {
        IMediaFrameSource CreateMediaFrameSource();
    }

    public interface IMediaClientProxy
    {
        bool IsExpired { get; }
        IMediaStream FindStream(MediaStreamKey key);
    }

    public interface IContentShareManager
    {
        event EventHandler<ContentShareEventArgs> ContentShareEvent;
        event EventHandler<DesktopChangeEventArgs> DesktopChangeEvent;
        Task<ContentShareInfo> StartContentShareAsync(ContentShareSettings settings);
        Task StopContentShareAsync();
    }

    public interface IDeviceManager
    {
        event EventHandler<DeviceChangeEventArgs> DeviceChangeEvent;
        Task<MediaDeviceList> GetDeviceListAsync();
        Task SelectDeviceAsync(MediaDeviceSelectionData selectionData);
    }

    public interface IMediaClient
    {
        event EventHandler<MediaClientStateChangedEventArgs> StateChangedEvent;
        event EventHandler<MediaClientInitializingEventArgs> InitializingEvent;
        event EventHandler<MediaClientInitializedEventArgs> InitializedEvent;
        event EventHandler<MediaClientDeinitializingEventArgs> DeinitializingEvent;
        event EventHandler<MediaClientDeinitializedEventArgs> DeinitializedEvent;
        event EventHandler<MediaCaptureEventArgs> CaptureEvent;
        event EventHandler<LocalAudioEventArgs> LocalAudioEvent;
        event EventHandler<LocalVideoEventArgs> LocalVideoEvent;
        event EventHandler<MediaStreamAttachEventArgs> StreamAttachEvent;
        event EventHandler<MediaStreamUpdateEventArgs> StreamUpdateEvent;
        event EventHandler<MediaStreamDetachEventArgs> StreamDetachEvent;
        event EventHandler<MediaSessionStateChangedEventArgs> MediaSessionStateChangedEvent;
        event EventHandler<MediaSessionConnectingEventArgs> ConnectingEvent;
        event EventHandler<MediaSessionConnectedEventArgs> ConnectedEvent;
        event EventHandler<MediaSessionDisconnectingEventArgs> DisconnectingEvent;
        event EventHandler<MediaSessionDisconnectedEventArgs> DisconnectedEvent;
        event EventHandler<RemoteAudioEventArgs> RemoteAudioEvent;
        event EventHandler<RemoteVideoEventArgs> RemoteVideoEvent;
        event EventHandler<ContentStreamEventArgs> ContentStreamEvent;
        event EventHandler<MediaLostEventArgs> MediaLostEvent;
        event EventHandler<MediaRecoveredEventArgs> MediaRecoveredEvent;
        event EventHandler<MediaDegradationEventArgs> MediaDegradationEvent;

        MediaClientState State { get; }
        int MicrophoneLevel { get; }
        IContentShareManager ContentShareManager { get; }
        IDeviceManager DeviceManager { get; }

        IMediaClientProxy GetMediaClientProxy();
        Task InitializeAsync(MediaClientInitializationSettings settings);
        Task DeinitializeAsync();
        Task<IMediaSession> ConnectAsync(MediaSessionConnectSettings settings);
        Task DisconnectAsync();
        Task ToggleVideoPreviewAsync(bool showVideoPreview);
        Task MuteVideoAsync(bool mute);
        Task MuteAudioAsync(bool mute);
        Task UpdateMediaFlowStateAsync(MediaFlowState newState);
        Task SetDebuggingOptionsAsync(MediaClientDebuggingCollection debuggingOptions);
        Task SendAudioDeviceStatisticsAsync(AudioDeviceStats statistics);
    }
}

namespace BlueJeans.MediaClient.WPF.Controls
{
    // The renderer is not rebuilt: the controls hold what they are given. They derive from
    // DependencyObject alone so that no PresentationCore type is in their class chain (see README).
    public class VideoControl : DependencyObject
    {
        public Effect VideoEffect { get; set; }
    }

    public class BlueJeansVideoControl : VideoControl
    {
        public IMediaFrameSource Source { get; set; }
        public Stretch StretchMode { get; set; }
        public bool ShowInfoBar { get; set; }
        public bool ShowDiagnostics { get; set; }
        public string SpeakerName { get; set; }
        public bool SignalStrenghtIndicatorVisibility { get; set; }
        public int SignalStrength { get; set; }
        public bool AudioIndicatorVisibility { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
    }
}
