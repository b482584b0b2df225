/*
 * Checks that WelvoNorModule reports failures through recorded events and promise rejection codes
 * rather than by throwing to the caller. Each test builds a Harness, usually calls Init first,
 * drives one or more module methods, then inspects the recorded event names, each event's data,
 * the promise code and the Errors list. Order matters: Connect only succeeds after Init, and
 * presentation calls need a connected session.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using WelvoNor.Exceptions;
using WelvoNor.Modules;
using Xunit;

namespace WelvoNor.Tests
{
    public class WelvoNorModuleErrorTests
    {
        [Fact]
        public void ConnectFailsBeforeInitAndOnSettingsThatDoNotParse()
        {
            var harness = new Harness();

            // Without a prior Init, Connect still records a failure event whose data is a plain
            // message string, not an exception.
            harness.Connect();
            Assert.Equal("Media is not initialized", harness.Data("bluejeansConnectionFailed"));

            harness.Init().Take();
            // Settings that fail to deserialize make the failure data a
            // DataSerializationException, and no other event follows the failed connect.
            harness.Connect("{\"meetingNumericId\":\"1\",\"turnServers\":[{\"address\":\"turn.example\"}]}");
            Assert.Equal(new[] { "bluejeansConnectionFailed" }, harness.Names);
            Assert.IsType<DataSerializationException>(harness.Data("bluejeansConnectionFailed"));
        }

        [Fact]
        public void AMeetingThatCannotBeJoinedLeavesNoSession()
        {
            var harness = new Harness().Init();
            harness.Take();
            var promise = new Promise();

            // An empty settings object gives no meeting to join, so the failure message mentions
            // the meeting, and StartPresentation then rejects with ErrorInvalidOperation because
            // no session exists.
            harness.Connect("{}");
            harness.Module.StartPresentation(JObject.Parse("{\"contentShareType\":\"desktop\",\"monitorId\":\"1\"}"), promise);

            Assert.Contains("meeting", (string)harness.Data("bluejeansConnectionFailed"));
            Assert.DoesNotContain("bluejeansConnected", harness.Names);
            Assert.Equal(WelvoNorModule.ErrorInvalidOperation, promise.Code);
        }

        [Fact]
        public void ASecondInitWhileAClientExistsIsIgnored()
        {
            var harness = new Harness().Init();
            var client = harness.Client;

            // While a client exists, a repeated Init emits no second creating event and keeps the
            // same client instance.
            harness.Init();

            Assert.Single(harness.Names, "bluejeansCreating");
            Assert.Same(client, harness.Client);
        }

        [Fact]
        public void InitializationFailedTearsTheClientDownSoALaterInitStartsFresh()
        {
            // A config path that does not exist fails initialization, and the media controller is
            // not left created, which lets the next Init reach the initialized event.
            var harness = new Harness().Init("{\"configPath\":\"/no/such/config.xml\"}");

            Assert.Equal("bluejeansInitializationFailed", harness.Names.Last());
            Assert.Contains("does not exist", (string)harness.Data("bluejeansInitializationFailed"));
            Assert.False(harness.Module.IsMediaControllerCreated);

            harness.Init();
            Assert.Equal("bluejeansInitialized", harness.Names.Last());
        }

        [Fact]
        public void CallsWithoutAClientOrSessionDoNotThrowAndStillSendTheirCompletionEvent()
        {
            var harness = new Harness();

            // None of these calls is preceded by Init. They record no errors, and only Disconnect
            // and Deinit emit events, in call order.
            harness.Module.DebugOptions(JObject.Parse("{\"audioLogging\":true}"));
            harness.Module.SendAudioDeviceStatistics(JObject.Parse("{\"microphoneName\":\"Mic\"}"));
            harness.Module.Disconnect();
            harness.Module.Deinit();

            Assert.Empty(harness.Errors);
            Assert.Equal(new[] { "bluejeansDisconnected", "bluejeansDeinitialized" }, harness.Names);
        }

        [Fact]
        public void StartPresentationRejectsWithEachCode()
        {
            var harness = new Harness().Init();
            // The cases run in order on one harness. The last one needs a session, so the earlier
            // ones are checked before any connect.
            var cases = new (string Settings, string Code)[]
            {
                (null, WelvoNorModule.ErrorNullArgument),
                ("{\"contentShareType\":\"whiteboard\"}", WelvoNorModule.ErrorInvalidArgument),
                ("{\"contentShareType\":\"desktop\",\"monitorId\":\"1\"}", WelvoNorModule.ErrorInvalidOperation),
                // From here on in a meeting: an application share of a process that is not running.
                ("{\"contentShareType\":\"application\",\"monitorId\":\"1\",\"appId\":2147483647}", WelvoNorModule.ErrorOperationFailed),
            };

            foreach (var item in cases)
            {
                // Connecting only here keeps the earlier cases failing for their own reason and
                // not because of a session.
                if (item.Code == WelvoNorModule.ErrorOperationFailed)
                {
                    harness.Connect();
                }
                harness.Take();
                var promise = new Promise();

                harness.Module.StartPresentation(item.Settings == null ? null : JObject.Parse(item.Settings), promise);

                Assert.Equal(item.Code, promise.Code);
                // Each call settles its promise exactly once, and the failure event carries the
                // same code as its data.
                Assert.Equal(1, promise.Settled);
                Assert.Equal(item.Code, harness.Data("bluejeansPresentationStartFailed"));
            }

            // With the id of the current, running process, the same kind of application share
            // resolves. So the previous failure depends only on the process not running.
            var running = new Promise();
            harness.Module.StartPresentation(JObject.Parse($"{{\"contentShareType\":\"application\",\"monitorId\":\"1\",\"appId\":{Process.GetCurrentProcess().Id}}}"), running);
            Assert.NotNull(running.Resolved);
        }

        [Fact]
        public void PromiseMethodsRejectWithTheCodeTheyChose()
        {
            var harness = new Harness().Init();
            var nullState = new Promise();
            var emptySelection = new Promise();
            var unknownDevice = new Promise();

            // Each kind of bad input maps to its own code. A null state gives ErrorNullArgument,
            // settings without a selection give ErrorInvalidArgument, and an unknown camera id
            // gives ErrorException.
            harness.Module.UpdateMediaStreamState(null, nullState);
            harness.Module.SelectDevices(new JObject(), emptySelection);
            harness.Module.SelectDevices(JObject.Parse("{\"selection\":{\"cameraId\":\"no-such-camera\"}}"), unknownDevice);

            Assert.Equal(WelvoNorModule.ErrorNullArgument, nullState.Code);
            Assert.Equal(WelvoNorModule.ErrorInvalidArgument, emptySelection.Code);
            Assert.Equal(WelvoNorModule.ErrorException, unknownDevice.Code);
        }

        [Fact]
        public void APromiseMethodCalledWithANullPromiseThrows()
        {
            var harness = new Harness().Init();

            // A null promise reaches the caller differently here. EnumerateDevices returns without
            // throwing, GetMicrophoneLevel throws, and Errors ends up holding exactly one
            // ArgumentNullException.
            harness.Module.EnumerateDevices(null);
            Assert.Throws<ArgumentNullException>(() => harness.Module.GetMicrophoneLevel(null));

            Assert.IsType<ArgumentNullException>(harness.Errors.Single());
        }

        [Fact]
        public void DebugOptionsWithoutAudioLoggingDoNothing()
        {
            var harness = new Harness().Init();

            // Only the audioLogging key has an effect, so other keys or an empty object leave
            // DebuggingOptions null and record no errors.
            harness.Module.DebugOptions(JObject.Parse("{\"videoLogging\":true}"));
            harness.Module.DebugOptions(new JObject());

            Assert.Empty(harness.Errors);
            Assert.Null(harness.Client.DebuggingOptions);
        }
    }
}
