/*
 * Maps each BlueJeans event type to the string name under which it is emitted to JavaScript.
 * WelvoNorEvent reads this name in its EventName property and passes it to
 * RCTDeviceEventEmitter.emit when it dispatches an event. Most names are the enum member name with
 * a "bluejeans" prefix, but a few members are renamed. Any value without a case falls back to
 * "bluejeansUnknown". JavaScript listeners subscribe by these exact strings, so changing a
 * returned string changes the event name they must register for.
 */
using BlueJeans.MediaClient;
using System.Diagnostics.CodeAnalysis;

namespace WelvoNor
{
    /// <summary>
    /// Extensions for mapping BlueJeans event types to JavaScript event names.
    /// </summary>
    internal static class BlueJeansEventTypeExtensions
    {
        /// <summary>
        /// Gets the JavaScript event name that corresponds to the given event type.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Ignoring switch")]
        public static string GetJavaScriptEventName(this BlueJeansEventType eventType)
        {
            // Each case returns directly with no fall-through, so no two cases share a branch and
            // the order of the cases does not affect the result.
            switch (eventType)
            {
                // Most cases follow one naming rule: the prefix plus the member name, so Creating
                // gives bluejeansCreating and CaptureCameraInUse gives
                // bluejeansCaptureCameraInUse.
                case BlueJeansEventType.Creating:
                    return "bluejeansCreating";
                case BlueJeansEventType.Created:
                    return "bluejeansCreated";
                case BlueJeansEventType.CreatedFailed:
                    return "bluejeansCreatedFailed";
                case BlueJeansEventType.Initializing:
                    return "bluejeansInitializing";
                // This general StateChanged event is separate from MediaSessionStateChanged
                // further down, which maps to a different name.
                case BlueJeansEventType.StateChanged:
                    return "bluejeansStateChanged";
                case BlueJeansEventType.Initialized:
                    return "bluejeansInitialized";
                case BlueJeansEventType.InitializationFailed:
                    return "bluejeansInitializationFailed";
                case BlueJeansEventType.Deinitializing:
                    return "bluejeansDeinitializing";
                case BlueJeansEventType.Deinitialized:
                    return "bluejeansDeinitialized";
                // This case breaks the prefix-plus-member-name pattern: the media session state
                // event is emitted as a call state change, so listeners must use
                // bluejeansCallStateChanged, not bluejeansMediaSessionStateChanged.
                case BlueJeansEventType.MediaSessionStateChanged:
                    return "bluejeansCallStateChanged";
                case BlueJeansEventType.Connecting:
                    return "bluejeansConnecting";
                case BlueJeansEventType.Connected:
                    return "bluejeansConnected";
                case BlueJeansEventType.ConnectionFailed:
                    return "bluejeansConnectionFailed";
                case BlueJeansEventType.Disconnecting:
                    return "bluejeansDisconnecting";
                case BlueJeansEventType.Disconnected:
                    return "bluejeansDisconnected";
                case BlueJeansEventType.DisconnectFailed:
                    return "bluejeansDisconnectFailed";
                case BlueJeansEventType.MediaLost:
                    return "bluejeansMediaLost";
                case BlueJeansEventType.MediaRecovered:
                    return "bluejeansMediaRecovered";
                case BlueJeansEventType.MediaDegradation:
                    return "bluejeansMediaDegradation";
                case BlueJeansEventType.CaptureStarted:
                    return "bluejeansCaptureStarted";
                case BlueJeansEventType.CaptureStopped:
                    return "bluejeansCaptureStopped";
                case BlueJeansEventType.CaptureError:
                    return "bluejeansCaptureError";
                case BlueJeansEventType.CaptureCameraInUse:
                    return "bluejeansCaptureCameraInUse";
                case BlueJeansEventType.CaptureNotAvailable:
                    return "bluejeansCaptureNotAvailable";
                case BlueJeansEventType.RemoteAudioEnabled:
                    return "bluejeansRemoteAudioEnabled";
                case BlueJeansEventType.RemoteAudioDisabled:
                    return "bluejeansRemoteAudioDisabled";
                case BlueJeansEventType.RemoteVideoEnabled:
                    return "bluejeansRemoteVideoEnabled";
                case BlueJeansEventType.RemoteVideoDisabled:
                    return "bluejeansRemoteVideoDisabled";
                // The content stream events keep their member names and are separate from the
                // ContentStarted, ContentStopped and ContentShare events below.
                case BlueJeansEventType.ContentStreamEnabled:
                    return "bluejeansContentStreamEnabled";
                case BlueJeansEventType.ContentStreamDisabled:
                    return "bluejeansContentStreamDisabled";
                case BlueJeansEventType.StreamAttached:
                    return "bluejeansStreamAttached";
                case BlueJeansEventType.StreamUpdated:
                    return "bluejeansStreamUpdated";
                case BlueJeansEventType.StreamDetached:
                    return "bluejeansStreamDetached";
                // ContentStarted and ContentStopped keep their own names and stay separate from
                // the ContentShare events that follow, which are emitted under Presentation names.
                case BlueJeansEventType.ContentStarted:
                    return "bluejeansContentStarted";
                case BlueJeansEventType.ContentStopped:
                    return "bluejeansContentStopped";
                // All four ContentShare events swap "ContentShare" for "Presentation" in the
                // emitted name. For example, ContentShareStartFailed gives
                // bluejeansPresentationStartFailed.
                case BlueJeansEventType.ContentShareStarted:
                    return "bluejeansPresentationStarted";
                case BlueJeansEventType.ContentShareUpdated:
                    return "bluejeansPresentationUpdated";
                case BlueJeansEventType.ContentShareStartFailed:
                    return "bluejeansPresentationStartFailed";
                case BlueJeansEventType.ContentShareStopped:
                    return "bluejeansPresentationStopped";
                case BlueJeansEventType.VideoMuted:
                    return "bluejeansVideoMuted";
                case BlueJeansEventType.VideoUnmuted:
                    return "bluejeansVideoUnmuted";
                case BlueJeansEventType.AudioMuted:
                    return "bluejeansAudioMuted";
                case BlueJeansEventType.AudioUnmuted:
                    return "bluejeansAudioUnmuted";
                case BlueJeansEventType.MediaDeviceUpdated:
                    return "bluejeansMediaDeviceUpdated";
                case BlueJeansEventType.DesktopDeviceUpdated:
                    return "bluejeansDesktopDeviceUpdated";
                case BlueJeansEventType.Error:
                    return "bluejeansError";
                // This branch is reached for any value without a case above, such as an integer
                // cast to BlueJeansEventType that matches none of the listed members. The event is
                // then emitted under this one generic name instead of throwing, so listeners
                // cannot tell such values apart.
                default:
                    return "bluejeansUnknown";
            }
        }
    }
}
