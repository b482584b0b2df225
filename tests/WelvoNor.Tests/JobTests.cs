using System;
using System.IO;
using System.Linq;
using BlueJeans.MediaClient.Core;
using BlueJeans.MediaClient.DTOs;
using BlueJeans.MediaClient.Events;
using Newtonsoft.Json.Linq;
using WelvoNor.DTOs;
using WelvoNor.Modules;
using Xunit;

namespace WelvoNor.Tests
{
    /// <summary>
    /// One test a job, each through the package, the context and the module's methods.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Both the MediaLibraryConfiguration and the userAgent setting must reach the client's
        /// settings, and two state changes must come between initializing and initialized.
        /// </summary>
        [Fact]
        public void InitCreatesTheClientFromTheConfigurationAndEndsInitialized()
        {
            // A fresh folder for each run makes sure the log-file check sees a file written by
            // this run.
            var logs = Path.Combine(Path.GetTempPath(), "WelvoNor.Tests", Guid.NewGuid().ToString());
            var harness = new Harness(new MediaLibraryConfiguration
            {
                LoggingOutputDirectory = logs,
                LogPrefix = "app-",
                EnableCrashDumpGeneration = true,
                CrashDumpOutputDirectory = "dumps",
                EnableCrashReporter = true,
                CrashReporterAppPath = "reporter.exe"
            }).Init("{\"userAgent\":\"TestApp\"}");

            Assert.Equal(
                new[] { "bluejeansCreating", "bluejeansCreated", "bluejeansInitializing", "bluejeansStateChanged", "bluejeansStateChanged", "bluejeansInitialized" },
                harness.Names);
            // Json reads the last event of that name, so this checks the second state change ends
            // in Initialized.
            Assert.Equal("Initialized", harness.Json("bluejeansStateChanged")["newState"]);
            var settings = harness.Client.Settings;
            Assert.Equal(logs, settings.LogPath);
            Assert.Equal("app-", settings.LogPrefix);
            Assert.Equal("TestApp", settings.UserAgentMoniker);
            Assert.Equal(
                new object[] { "dumps", true, "reporter.exe", true },
                new object[] { settings.CrashHandlerSettings.CrashDumpLocation, settings.CrashHandlerSettings.EnableCrashDumpGeneration, settings.CrashHandlerSettings.CrashReporterAppPath, settings.CrashHandlerSettings.EnableCrashReporter });
            // The log file name is the prefix followed by MediaClient.log, for example
            // app-MediaClient.log.
            Assert.True(File.Exists(Path.Combine(logs, "app-MediaClient.log")));
            Assert.True(harness.Module.IsMediaControllerInitialized);
        }

        [Fact]
        public void InitWithoutConfigurationLogsToALogsFolderUnderLocalApplicationData()
        {
            // A null configuration and a padded userAgent must still give a folder named
            // WelvoNorTests under LocalApplicationData, ending in Logs.
            var harness = new Harness(null).Init("{\"userAgent\":\" WelvoNorTests \"}");

            var logPath = harness.Client.Settings.LogPath;
            Assert.StartsWith(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelvoNorTests"), logPath);
            Assert.EndsWith("Logs", logPath);
            Assert.True(Directory.Exists(logPath));
            // Crash handler settings are only set when a configuration supplies them.
            Assert.Null(harness.Client.Settings.CrashHandlerSettings);
            Assert.Equal("bluejeansInitialized", harness.Names.Last());
        }

        [Fact]
        public void DeinitReleasesTheClient()
        {
            var harness = new Harness().Init();
            harness.Take();

            harness.Module.Deinit();

            Assert.Equal(new[] { "bluejeansDeinitializing", "bluejeansStateChanged", "bluejeansDeinitialized" }, harness.Names);
            Assert.False(harness.Module.IsMediaControllerCreated);

            // A client whose deinitialization throws is still released, and Deinitialized carries the error.
            harness.Init().Client.DeinitializingEvent += (sender, e) => throw new InvalidOperationException("Device busy");
            // Take drops the events of the second Init so the next assertions see only the failing
            // Deinit.
            harness.Take();
            harness.Module.Deinit();

            // An empty Errors list shows the handler's exception did not escape through a posted
            // callback.
            Assert.Empty(harness.Errors);
            Assert.Equal("Device busy", Assert.IsType<InvalidOperationException>(harness.Data("bluejeansDeinitialized")).Message);
            Assert.False(harness.Module.IsMediaControllerCreated);
        }

        [Fact]
        public void ConnectJoinsAndDisconnectLeavesTheMeeting()
        {
            var harness = new Harness().Init();
            harness.Take();

            // The endpoint name and muted audio given here must come back in the Connected
            // payload.
            harness.Connect("{\"meetingNumericId\":\"123456789\",\"endpointName\":\"Tester\",\"outgoingAudioMuted\":true}");

            Assert.Equal(
                new[] { "bluejeansCallStateChanged", "bluejeansConnecting", "bluejeansCallStateChanged", "bluejeansConnected", "bluejeansStreamAttached" },
                harness.Names);
            var connected = harness.Json("bluejeansConnected");
            Assert.Equal("123456789", connected["meetingNumericId"]);
            Assert.Equal("Tester", connected["endpointName"]);
            Assert.True((bool)connected["outgoingAudioMuted"]);
            // The remote stream attached on connect has the key REMOTE.
            Assert.Equal("REMOTE", harness.Json("bluejeansStreamAttached")["Key"]);
            harness.Take();

            harness.Module.Disconnect();

            Assert.Equal(
                new[] { "bluejeansDisconnecting", "bluejeansCallStateChanged", "bluejeansStreamDetached", "bluejeansCallStateChanged", "bluejeansDisconnected" },
                harness.Names);
            // A disconnect the app asked for reports the direction Local.
            Assert.Equal("Local", harness.Json("bluejeansDisconnected")["direction"]);
        }

        [Fact]
        public void LocalVideoPreviewTurnsOnAndOff()
        {
            var harness = new Harness().Init();
            harness.Take();

            harness.Module.ShowLocalVideo();
            // The local preview attaches under the module's LocalVideoKey, and Take clears these
            // events so the hide step is checked alone.
            Assert.Equal(WelvoNorModule.LocalVideoKey, harness.Json("bluejeansStreamAttached")["Key"]);
            Assert.Equal(new[] { "bluejeansCaptureStarted", "bluejeansStreamAttached" }, harness.Take());

            harness.Module.HideLocalVideo();
            Assert.Equal(new[] { "bluejeansCaptureStopped", "bluejeansStreamDetached" }, harness.Names);
        }

        [Fact]
        public void MuteAndUnmuteAudioAndVideo()
        {
            var harness = new Harness().Init();
            harness.Take();

            harness.Module.MuteAudio();
            harness.Module.UnmuteAudio();
            harness.Module.MuteVideo();
            harness.Module.UnmuteVideo();

            // Each call gives exactly one event, in the order the calls were made.
            Assert.Equal(new[] { "bluejeansAudioMuted", "bluejeansAudioUnmuted", "bluejeansVideoMuted", "bluejeansVideoUnmuted" }, harness.Names);
        }

        [Fact]
        public void UpdateMediaStreamStateAppliesTheNewFlowStateAndResolvesWithIt()
        {
            var harness = new Harness().Init();
            harness.Take();
            var state = JObject.Parse("{\"isOutgoingAudioMuted\":true,\"isRemoteAudioEnabled\":false,\"isRemoteVideoEnabled\":true,\"isContentStreamEnabled\":true}");
            var promise = new Promise();

            harness.Module.UpdateMediaStreamState(state, promise);

            // Only the muted outgoing audio and the disabled remote audio give events; the flags
            // left enabled give none.
            Assert.Equal(new[] { "bluejeansAudioMuted", "bluejeansRemoteAudioDisabled" }, harness.Names);
            // DeepEquals compares structure, so the resolved state must equal the input whatever
            // its key order or spacing.
            Assert.True(JToken.DeepEquals(state, JObject.Parse((string)promise.Resolved)));
        }

        [Fact]
        public void StartPresentationSharesAndStopPresentationStops()
        {
            // Connect comes before sharing, since presentations run inside a meeting.
            var harness = new Harness().Init().Connect();
            harness.Take();
            var desktop = JObject.Parse("{\"contentShareType\":\"desktop\",\"monitorId\":\"DISPLAY1\"}");
            var started = new Promise();
            var updated = new Promise();
            var stopped = new Promise();

            harness.Module.StartPresentation(desktop, started);
            // A second StartPresentation while already sharing gives Updated rather than Started,
            // here switching to a window.
            harness.Module.StartPresentation(JObject.Parse("{\"contentShareType\":\"window\",\"windowHandle\":42}"), updated);
            harness.Module.StopPresentation(stopped);

            Assert.Equal(new[] { "bluejeansPresentationStarted", "bluejeansPresentationUpdated", "bluejeansPresentationStopped" }, harness.Names);
            // The monitorId sent in appears in the event payload as MonitorSlot.
            Assert.Equal("DISPLAY1", harness.Json("bluejeansPresentationStarted")["MonitorSlot"]);
            Assert.Equal(42, (int)harness.Json("bluejeansPresentationUpdated")["WindowHandle"]);
            // The stop reason arrives as a plain string, and StopPresentation resolves with an
            // empty string.
            Assert.Equal("Normal", harness.Data("bluejeansPresentationStopped"));
            Assert.True(JToken.DeepEquals(desktop, JObject.Parse((string)started.Resolved)));
            Assert.Equal(string.Empty, stopped.Resolved);
        }

        [Fact]
        public void EnumerateDevicesListsThemAndSelectDevicesSelects()
        {
            var harness = new Harness().Init();
            harness.Take();
            var listed = new Promise();
            var selected = new Promise();

            harness.Module.EnumerateDevices(listed);
            harness.Module.SelectDevices(JObject.Parse("{\"selection\":{\"cameraId\":\"camera-2\"}}"), selected);

            // Before selection, camera-1 is the selected camera in the listed devices.
            Assert.Equal("camera-1", JObject.Parse((string)listed.Resolved)["Cameras"].Single(c => (bool)c["IsSelected"])["Id"]);
            Assert.Equal(new[] { "bluejeansMediaDeviceUpdated" }, harness.Names);
            Assert.Equal("camera-2", harness.Json("bluejeansMediaDeviceUpdated")["Cameras"].Single(c => (bool)c["IsSelected"])["Id"]);
            // SelectDevices resolves by echoing the selection it was given.
            Assert.Equal("camera-2", JObject.Parse((string)selected.Resolved)["selection"]["cameraId"]);
        }

        [Fact]
        public void GetMicrophoneLevelResolvesWithTheLevel()
        {
            var harness = new Harness().Init();
            // The level is set on the client before the call and comes back as the string "37"
            // under microphoneLevel.
            harness.Client.MicrophoneInputLevel = 37;
            var promise = new Promise();

            harness.Module.GetMicrophoneLevel(promise);

            Assert.Equal("37", JObject.Parse((string)promise.Resolved)["microphoneLevel"]);
        }

        [Fact]
        public void DebugOptionsTurnAudioLoggingIntoTheClientsDebuggingOption()
        {
            var harness = new Harness().Init();

            harness.Module.DebugOptions(JObject.Parse("{\"audioLogging\":true}"));

            var option = harness.Client.DebuggingOptions.Single();
            // The single audioLogging flag becomes one option with group audio, name
            // enableAudioDebugging and value true.
            Assert.Equal(new object[] { "audio", "enableAudioDebugging", true }, new[] { option.Group, option.Name, option.Value });
        }

        [Fact]
        public void SendAudioDeviceStatisticsHandsThemToTheClient()
        {
            var harness = new Harness().Init();

            harness.Module.SendAudioDeviceStatistics(JObject.Parse("{\"microphoneName\":\"Mic\",\"captureGlitches\":3}"));

            Assert.Equal("Mic", harness.Client.AudioDeviceStatistics.MicrophoneName);
            // The parsed numeric count arrives as the integer 3, not the JSON text.
            Assert.Equal(3, harness.Client.AudioDeviceStatistics.CaptureGlitches);
        }

        [Fact]
        public void TheClientsOwnEventsAreForwarded()
        {
            var harness = new Harness().Init().Connect();
            harness.Take();
            // Each case holds the client event to raise, the expected JavaScript name, and the
            // expected data; null data skips the payload check.
            var cases = new (EventArgs Args, string Name, string Data)[]
            {
                (new MediaLostEventArgs { EventType = MediaEventType.Video }, "bluejeansMediaLost", "Video"),
                (new MediaRecoveredEventArgs { EventType = MediaEventType.Audio }, "bluejeansMediaRecovered", "Audio"),
                (new MediaDegradationEventArgs { Degradation = new MediaDegradation { Degradations = { "LowBandwidth" } } }, "bluejeansMediaDegradation", "{\"Degradations\":[\"LowBandwidth\"]}"),
                (new MediaStreamUpdateEventArgs { StreamInfo = new MediaStreamInfo { Key = "REMOTE", StreamType = MediaStreamType.Remote } }, "bluejeansStreamUpdated", null),
                (new MediaCaptureEventArgs { State = MediaCaptureState.InUse }, "bluejeansCaptureCameraInUse", "{}"),
                (new MediaCaptureEventArgs { State = MediaCaptureState.NotAvailable }, "bluejeansCaptureNotAvailable", "{}"),
                (new MediaCaptureEventArgs { State = MediaCaptureState.Failed }, "bluejeansCaptureError", "{}"),
                (new ContentShareEventArgs { EventType = ContentShareEventType.ReceiverStarted }, "bluejeansContentStarted", "{}"),
                (new ContentShareEventArgs { EventType = ContentShareEventType.ReceiverStopped }, "bluejeansContentStopped", "{}"),
                (new ContentShareEventArgs { EventType = ContentShareEventType.SenderStoppedHijacked }, "bluejeansPresentationStopped", "Hijacked"),
                (new ContentShareEventArgs { EventType = ContentShareEventType.SenderStartFailed }, "bluejeansPresentationStartFailed", "{}"),
                (new DesktopChangeEventArgs { LayoutChanged = true }, "bluejeansDesktopDeviceUpdated", "{\"layoutChanged\":true,\"endSharing\":false}"),
            };

            foreach (var item in cases)
            {
                harness.Client.RaiseOutsideWorldEvent(item.Args);
                // Single requires each raised event to give exactly one JavaScript event.
                var received = harness.Events.Single();
                Assert.Equal(item.Name, received.Key);
                if (item.Data != null)
                {
                    // String data is compared as is; other data is serialized first, so objects
                    // are compared by their JSON.
                    Assert.Equal(item.Data, received.Value as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(received.Value));
                }
                // Clearing after each case keeps the Single check true for the next one.
                harness.Take();
            }

            // A degradation with no entries does not reach the app.
            harness.Client.RaiseOutsideWorldEvent(new MediaDegradationEventArgs { Degradation = new MediaDegradation() });
            // The empty check runs right after the raise, with nothing left over from the cases.
            Assert.Empty(harness.Events);
        }

        [Fact]
        public void LifecycleExposesTheModuleAndReleasesTheClient()
        {
            var harness = new Harness();
            // The package exposes the module, and the module is the static instance, before any
            // client exists.
            Assert.Same(harness.Module, harness.Package.MediaControllerModule);
            Assert.Same(harness.Module, WelvoNorModule.GetInstance());
            Assert.False(harness.Module.IsMediaControllerCreated);
            Assert.Null(harness.Module.GetMediaControllerProxy());

            harness.Init();
            harness.Module.ShowLocalVideo();
            var proxy = harness.Module.GetMediaControllerProxy();
            // The keys are parsed from the module's constants, so FindStream shows the local
            // preview is present and no remote stream exists before a meeting.
            MediaStreamKey.TryParse(WelvoNorModule.LocalVideoKey, out var local);
            MediaStreamKey.TryParse(WelvoNorModule.RemoteVideoKey, out var remote);
            Assert.True(harness.Module.IsMediaControllerInitialized);
            Assert.NotNull(proxy.FindStream(local));
            Assert.Null(proxy.FindStream(remote));

            // Destroying the context releases the client, expires the proxy and makes the package
            // drop the module.
            harness.Context.OnDestroy();
            Assert.False(harness.Module.IsMediaControllerCreated);
            Assert.True(proxy.IsExpired);
            Assert.Null(harness.Package.MediaControllerModule);

            harness.Init();
            // Disposing the React instance releases a client the same way.
            harness.Module.OnReactInstanceDispose();
            Assert.False(harness.Module.IsMediaControllerCreated);

            // A separate harness covers package disposal without a prior destroy.
            var disposed = new Harness();
            disposed.Package.Dispose();
            Assert.Null(disposed.Package.MediaControllerModule);
        }
    }
}
