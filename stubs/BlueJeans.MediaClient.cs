// Stand-in for the BlueJeans media client library, which drives cameras, microphones and a
// meeting server: a client that keeps its state, streams, devices and share in memory and raises
// each event from the call that causes it, before that call's Task completes (no background
// threads). It writes one line a call to a log file in the settings' LogPath.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BlueJeans.Logging.Interfaces;
using BlueJeans.MediaClient.Core;
using BlueJeans.MediaClient.DTOs;
using BlueJeans.MediaClient.Events;
using BlueJeans.MediaClient.Interfaces;

namespace BlueJeans.MediaClient
{
    public static class MediaClientService
    {
        /// <summary>
        /// Creates a media client; the stand-in writes its own log file and does not use the facade.
        /// </summary>
        public static IMediaClient CreateMediaClient(MediaClientSettings settings, ILoggerFacade loggerFacade) =>
            new StandInMediaClient(settings);
    }
}

namespace BlueJeans.MediaClient.Core
{
    public sealed class StandInMediaClient : IMediaClient, IDisposable
    {
        private readonly Dictionary<MediaStreamType, MediaStreamInfo> streams = new Dictionary<MediaStreamType, MediaStreamInfo>();
        private readonly StandInContentShareManager contentShareManager;
        private readonly StandInDeviceManager deviceManager;
        private readonly string logFile;
        private MediaFlowState flowState = new MediaFlowState { IsRemoteAudioEnabled = true, IsRemoteVideoEnabled = true, IsContentStreamEnabled = true };
        private StandInMediaSession session;
        private bool previewShown;

        internal StandInMediaClient(MediaClientSettings settings)
        {
            this.Settings = settings;
            this.contentShareManager = new StandInContentShareManager(this);
            this.deviceManager = new StandInDeviceManager(this);
            if (!string.IsNullOrWhiteSpace(settings.LogPath))
            {
                Directory.CreateDirectory(settings.LogPath);
                this.logFile = Path.Combine(settings.LogPath, $"{settings.LogPrefix}MediaClient.log");
            }
            this.Log($"Created [UserAgent={settings.UserAgentMoniker}]");
        }

        public event EventHandler<MediaClientStateChangedEventArgs> StateChangedEvent;
        public event EventHandler<MediaClientInitializingEventArgs> InitializingEvent;
        public event EventHandler<MediaClientInitializedEventArgs> InitializedEvent;
        public event EventHandler<MediaClientDeinitializingEventArgs> DeinitializingEvent;
        public event EventHandler<MediaClientDeinitializedEventArgs> DeinitializedEvent;
        public event EventHandler<MediaCaptureEventArgs> CaptureEvent;
        public event EventHandler<LocalAudioEventArgs> LocalAudioEvent;
        public event EventHandler<LocalVideoEventArgs> LocalVideoEvent;
        public event EventHandler<MediaStreamAttachEventArgs> StreamAttachEvent;
        public event EventHandler<MediaStreamUpdateEventArgs> StreamUpdateEvent;
        public event EventHandler<MediaStreamDetachEventArgs> StreamDetachEvent;
        public event EventHandler<MediaSessionStateChangedEventArgs> MediaSessionStateChangedEvent;
        public event EventHandler<MediaSessionConnectingEventArgs> ConnectingEvent;
        public event EventHandler<MediaSessionConnectedEventArgs> ConnectedEvent;
        public event EventHandler<MediaSessionDisconnectingEventArgs> DisconnectingEvent;
        public event EventHandler<MediaSessionDisconnectedEventArgs> DisconnectedEvent;
        public event EventHandler<RemoteAudioEventArgs> RemoteAudioEvent;
        public event EventHandler<RemoteVideoEventArgs> RemoteVideoEvent;
        public event EventHandler<ContentStreamEventArgs> ContentStreamEvent;
        public event EventHandler<MediaLostEventArgs> MediaLostEvent;
        public event EventHandler<MediaRecoveredEventArgs> MediaRecoveredEvent;
        public event EventHandler<MediaDegradationEventArgs> MediaDegradationEvent;

        /// <summary>
        /// The settings the client was created with.
        /// </summary>
        public MediaClientSettings Settings { get; }

        public MediaClientState State { get; private set; } = MediaClientState.Created;

        /// <summary>
        /// What the stand-in microphone reads; it is heard only while outgoing audio is unmuted.
        /// </summary>
        public int MicrophoneInputLevel { get; set; }

        public int MicrophoneLevel => this.flowState.IsOutgoingAudioMuted ? 0 : this.MicrophoneInputLevel;

        public MediaClientDebuggingCollection DebuggingOptions { get; private set; }

        public AudioDeviceStats AudioDeviceStatistics { get; private set; }

        public IContentShareManager ContentShareManager => this.contentShareManager;

        public IDeviceManager DeviceManager => this.deviceManager;

        internal bool IsDisposed { get; private set; }

        public IMediaClientProxy GetMediaClientProxy() => new StandInMediaClientProxy(this);

        public Task InitializeAsync(MediaClientInitializationSettings settings)
        {
            this.Log("InitializeAsync");
            this.Raise(this.InitializingEvent, new MediaClientInitializingEventArgs());
            this.ChangeState(MediaClientState.Initializing);
            var configPath = this.Settings.ConfigPath;
            var error = string.IsNullOrEmpty(configPath) || File.Exists(configPath)
                ? null
                : new FileNotFoundException("The media client configuration file does not exist", configPath);
            this.ChangeState(error == null ? MediaClientState.Initialized : MediaClientState.Created);
            this.Raise(this.InitializedEvent, new MediaClientInitializedEventArgs { IsSuccessful = error == null, Error = error });
            return Task.CompletedTask;
        }

        public Task DeinitializeAsync()
        {
            this.Log("DeinitializeAsync");
            this.Raise(this.DeinitializingEvent, new MediaClientDeinitializingEventArgs());
            this.ChangeState(MediaClientState.Deinitialized);
            this.Raise(this.DeinitializedEvent, new MediaClientDeinitializedEventArgs { IsSuccessful = true });
            return Task.CompletedTask;
        }

        public Task<IMediaSession> ConnectAsync(MediaSessionConnectSettings settings)
        {
            this.Log($"ConnectAsync [{settings.MeetingId}]");
            this.session = new StandInMediaSession();
            this.ChangeSessionState(MediaSessionState.Connecting);
            this.Raise(this.ConnectingEvent, new MediaSessionConnectingEventArgs { Params = settings });
            if (string.IsNullOrEmpty(settings.MeetingId) && string.IsNullOrEmpty(settings.MeetingGuid) && string.IsNullOrEmpty(settings.PairingCode))
            {
                this.ChangeSessionState(MediaSessionState.Disconnected);
                this.session = null;
                var error = new ArgumentException("No meeting was named: a meeting id, meeting guid or pairing code is required");
                this.Raise(this.ConnectedEvent, new MediaSessionConnectedEventArgs { IsSuccessful = false, Params = settings, Error = error });
                return Task.FromResult<IMediaSession>(null);
            }

            var connected = this.session;
            this.flowState = settings.MediaFlowState ?? this.flowState;
            this.ChangeSessionState(MediaSessionState.Connected);
            this.Raise(this.ConnectedEvent, new MediaSessionConnectedEventArgs { IsSuccessful = true, Params = settings });
            this.AttachStream(MediaStreamType.Remote);
            return Task.FromResult<IMediaSession>(connected);
        }

        public Task DisconnectAsync()
        {
            this.Log("DisconnectAsync");
            if (this.session == null)
            {
                throw new InvalidOperationException("There is no meeting to disconnect from");
            }

            this.Raise(this.DisconnectingEvent, new MediaSessionDisconnectingEventArgs());
            this.ChangeSessionState(MediaSessionState.Disconnecting);
            this.DetachStream(MediaStreamType.Remote);
            this.DetachStream(MediaStreamType.Content);
            this.ChangeSessionState(MediaSessionState.Disconnected);
            this.session = null;
            this.Raise(this.DisconnectedEvent, new MediaSessionDisconnectedEventArgs
            {
                IsSuccessful = true, Direction = DisconnectDirection.Local, Reason = DisconnectReason.Requested
            });
            return Task.CompletedTask;
        }

        public Task ToggleVideoPreviewAsync(bool showVideoPreview)
        {
            this.Log($"ToggleVideoPreviewAsync [{showVideoPreview}]");
            if (showVideoPreview != this.previewShown)
            {
                this.previewShown = showVideoPreview;
                this.Raise(this.CaptureEvent, new MediaCaptureEventArgs { State = showVideoPreview ? MediaCaptureState.Started : MediaCaptureState.Stopped });
                if (showVideoPreview)
                {
                    this.AttachStream(MediaStreamType.Local);
                }
                else
                {
                    this.DetachStream(MediaStreamType.Local);
                }
            }
            return Task.CompletedTask;
        }

        public Task MuteAudioAsync(bool mute)
        {
            this.Log($"MuteAudioAsync [{mute}]");
            this.flowState.IsOutgoingAudioMuted = mute;
            this.Raise(this.LocalAudioEvent, new LocalAudioEventArgs { IsMuted = mute });
            return Task.CompletedTask;
        }

        public Task MuteVideoAsync(bool mute)
        {
            this.Log($"MuteVideoAsync [{mute}]");
            this.flowState.IsOutgoingVideoMuted = mute;
            this.Raise(this.LocalVideoEvent, new LocalVideoEventArgs { IsMuted = mute });
            return Task.CompletedTask;
        }

        public Task UpdateMediaFlowStateAsync(MediaFlowState newState)
        {
            this.Log("UpdateMediaFlowStateAsync");
            var old = this.flowState;
            this.flowState = newState;
            if (old.IsOutgoingAudioMuted != newState.IsOutgoingAudioMuted)
            {
                this.Raise(this.LocalAudioEvent, new LocalAudioEventArgs { IsMuted = newState.IsOutgoingAudioMuted });
            }
            if (old.IsOutgoingVideoMuted != newState.IsOutgoingVideoMuted)
            {
                this.Raise(this.LocalVideoEvent, new LocalVideoEventArgs { IsMuted = newState.IsOutgoingVideoMuted });
            }
            if (old.IsRemoteAudioEnabled != newState.IsRemoteAudioEnabled)
            {
                this.Raise(this.RemoteAudioEvent, new RemoteAudioEventArgs { Enabled = newState.IsRemoteAudioEnabled });
            }
            if (old.IsRemoteVideoEnabled != newState.IsRemoteVideoEnabled)
            {
                this.Raise(this.RemoteVideoEvent, new RemoteVideoEventArgs { Show = newState.IsRemoteVideoEnabled });
            }
            if (old.IsContentStreamEnabled != newState.IsContentStreamEnabled)
            {
                this.Raise(this.ContentStreamEvent, new ContentStreamEventArgs { Enabled = newState.IsContentStreamEnabled });
            }
            return Task.CompletedTask;
        }

        public Task SetDebuggingOptionsAsync(MediaClientDebuggingCollection debuggingOptions)
        {
            this.Log($"SetDebuggingOptionsAsync [{debuggingOptions.Count}]");
            this.DebuggingOptions = debuggingOptions;
            return Task.CompletedTask;
        }

        public Task SendAudioDeviceStatisticsAsync(AudioDeviceStats statistics)
        {
            this.Log("SendAudioDeviceStatisticsAsync");
            this.AudioDeviceStatistics = statistics;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises an event that only the outside world causes: media lost or recovered, a
        /// degradation, a stream update, a camera in use or missing, a remote presenter starting
        /// or stopping, a share taken over, a desktop layout change.
        /// </summary>
        public void RaiseOutsideWorldEvent(EventArgs args)
        {
            switch (args)
            {
                case MediaLostEventArgs e: this.Raise(this.MediaLostEvent, e); break;
                case MediaRecoveredEventArgs e: this.Raise(this.MediaRecoveredEvent, e); break;
                case MediaDegradationEventArgs e: this.Raise(this.MediaDegradationEvent, e); break;
                case MediaStreamUpdateEventArgs e: this.Raise(this.StreamUpdateEvent, e); break;
                case MediaCaptureEventArgs e: this.Raise(this.CaptureEvent, e); break;
                case ContentShareEventArgs e: this.contentShareManager.Raise(e); break;
                case DesktopChangeEventArgs e: this.contentShareManager.Raise(e); break;
                default: throw new ArgumentException($"{args?.GetType().Name} is not an event of the outside world", nameof(args));
            }
        }

        public void Dispose()
        {
            this.Log("Dispose");
            this.IsDisposed = true;
        }

        internal void Raise<T>(EventHandler<T> handler, T args)
        {
            if (!this.IsDisposed)
            {
                handler?.Invoke(this, args);
            }
        }

        internal void Log(string line)
        {
            if (this.logFile != null)
            {
                File.AppendAllText(this.logFile, $"{DateTime.Now:O} {line}{Environment.NewLine}");
            }
        }

        internal IMediaStream FindStream(MediaStreamKey key) =>
            !this.IsDisposed && this.streams.TryGetValue(key.StreamType, out var info) ? new StandInMediaStream(info) : null;

        private void ChangeState(MediaClientState newState)
        {
            var oldState = this.State;
            this.State = newState;
            this.Raise(this.StateChangedEvent, new MediaClientStateChangedEventArgs { OldValue = oldState, NewValue = newState });
        }

        private void ChangeSessionState(MediaSessionState newState)
        {
            var oldState = this.session.State;
            this.session.State = newState;
            this.Raise(this.MediaSessionStateChangedEvent, new MediaSessionStateChangedEventArgs { OldValue = oldState, NewValue = newState });
        }

        private void AttachStream(MediaStreamType streamType)
        {
            var info = new MediaStreamInfo
            {
                Key = new MediaStreamKey(streamType).ToString(),
                StreamType = streamType,
                VideoFrameFormat = new VideoFrameFormat { Width = 1280, Height = 720 }
            };
            this.streams[streamType] = info;
            this.Raise(this.StreamAttachEvent, new MediaStreamAttachEventArgs { StreamInfo = info });
        }

        private void DetachStream(MediaStreamType streamType)
        {
            if (this.streams.TryGetValue(streamType, out var info))
            {
                this.streams.Remove(streamType);
                this.Raise(this.StreamDetachEvent, new MediaStreamDetachEventArgs { StreamInfo = info });
            }
        }
    }

    internal sealed class StandInMediaSession : IMediaSession
    {
        public MediaSessionState State { get; set; }
    }

    internal sealed class StandInMediaClientProxy : IMediaClientProxy
    {
        private readonly StandInMediaClient client;

        public StandInMediaClientProxy(StandInMediaClient client)
        {
            this.client = client;
        }

        public bool IsExpired => this.client.IsDisposed;

        public IMediaStream FindStream(MediaStreamKey key) => this.client.FindStream(key);
    }

    internal sealed class StandInMediaStream : IMediaStream
    {
        private readonly MediaStreamInfo info;

        public StandInMediaStream(MediaStreamInfo info)
        {
            this.info = info;
        }

        public IMediaFrameSource CreateMediaFrameSource() => new StandInMediaFrameSource(this.info);
    }

    /// <summary>
    /// The frames of one stream; the renderer that would draw them is not rebuilt.
    /// </summary>
    internal sealed class StandInMediaFrameSource : IMediaFrameSource
    {
        private readonly MediaStreamInfo info;

        public StandInMediaFrameSource(MediaStreamInfo info)
        {
            this.info = info;
        }

        public bool IsStarted { get; private set; }

        public void Start() => this.IsStarted = true;

        public void Dispose() => this.IsStarted = false;

        public override string ToString() => $"{this.info.Key} {this.info.VideoFrameFormat.Width}x{this.info.VideoFrameFormat.Height}";
    }

    internal sealed class StandInContentShareManager : IContentShareManager
    {
        private readonly StandInMediaClient client;
        private ContentShareInfo current;
        private int sequenceNumber;

        public StandInContentShareManager(StandInMediaClient client)
        {
            this.client = client;
        }

        public event EventHandler<ContentShareEventArgs> ContentShareEvent;
        public event EventHandler<DesktopChangeEventArgs> DesktopChangeEvent;

        public Task<ContentShareInfo> StartContentShareAsync(ContentShareSettings settings)
        {
            this.client.Log($"StartContentShareAsync [{settings.ShareType}]");
            // An application share names a running process by its id; no other can be captured.
            if (settings.ShareType == ContentShareType.Application && !IsRunning(settings.AppSharing.AppId))
            {
                return Task.FromResult<ContentShareInfo>(null);
            }

            var eventType = this.current == null ? ContentShareEventType.SenderStarted : ContentShareEventType.SenderUpdated;
            var info = new ContentShareInfo
            {
                ShareType = settings.ShareType,
                MonitorSlot = settings.MonitorSlot,
                AppId = settings.AppSharing?.AppId ?? 0,
                WindowHandle = settings.WinSharing?.WindowHandle ?? 0,
                Title = settings.SharingBorderSettings?.SharingBorderTitleText
            };
            this.current = info;
            this.Raise(new ContentShareEventArgs { EventType = eventType, ContentShareInfo = info });
            return Task.FromResult(info);
        }

        public Task StopContentShareAsync()
        {
            this.client.Log("StopContentShareAsync");
            if (this.current != null)
            {
                this.Raise(new ContentShareEventArgs { EventType = ContentShareEventType.SenderStopped });
            }
            return Task.CompletedTask;
        }

        internal void Raise(ContentShareEventArgs args)
        {
            if (args.EventType == ContentShareEventType.SenderStopped || args.EventType == ContentShareEventType.SenderStoppedHijacked)
            {
                this.current = null;
            }
            args.SequenceNumber = ++this.sequenceNumber;
            this.client.Raise(this.ContentShareEvent, args);
        }

        internal void Raise(DesktopChangeEventArgs args) => this.client.Raise(this.DesktopChangeEvent, args);

        private static bool IsRunning(int processId)
        {
            try
            {
                Process.GetProcessById(processId).Dispose();
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    internal sealed class StandInDeviceManager : IDeviceManager
    {
        private readonly StandInMediaClient client;
        private readonly MediaDeviceList devices = new MediaDeviceList
        {
            Cameras = { Device("camera-1", "Stand-in camera 1", true), Device("camera-2", "Stand-in camera 2", false) },
            Microphones = { Device("microphone-1", "Stand-in microphone 1", true), Device("microphone-2", "Stand-in microphone 2", false) },
            Speakers = { Device("speaker-1", "Stand-in speaker 1", true), Device("speaker-2", "Stand-in speaker 2", false) }
        };

        public StandInDeviceManager(StandInMediaClient client)
        {
            this.client = client;
        }

        public event EventHandler<DeviceChangeEventArgs> DeviceChangeEvent;

        public Task<MediaDeviceList> GetDeviceListAsync()
        {
            this.client.Log("GetDeviceListAsync");
            return Task.FromResult(this.devices);
        }

        public Task SelectDeviceAsync(MediaDeviceSelectionData selectionData)
        {
            var selection = selectionData.Selection;
            this.client.Log($"SelectDeviceAsync [{selection.CameraId}, {selection.MicrophoneId}, {selection.SpeakerId}]");
            // Every id is checked before any selection changes.
            var chosen = new[]
            {
                Find(this.devices.Cameras, selection.CameraId),
                Find(this.devices.Microphones, selection.MicrophoneId),
                Find(this.devices.Speakers, selection.SpeakerId)
            };
            var kinds = new[] { this.devices.Cameras, this.devices.Microphones, this.devices.Speakers };
            for (var i = 0; i < kinds.Length; i++)
            {
                kinds[i].ForEach(device => device.IsSelected = chosen[i] == null ? device.IsSelected : device == chosen[i]);
            }
            this.client.Raise(this.DeviceChangeEvent, new DeviceChangeEventArgs { Data = this.devices });
            return Task.CompletedTask;
        }

        private static MediaDevice Device(string id, string name, bool isSelected) =>
            new MediaDevice { Id = id, Name = name, IsSelected = isSelected };

        private static MediaDevice Find(List<MediaDevice> kind, string id) =>
            id == null ? null : kind.FirstOrDefault(device => device.Id == id) ?? throw new ArgumentException($"No such device: {id}");
    }
}
