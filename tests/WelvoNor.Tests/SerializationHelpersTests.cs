/*
 * Checks how SerializationHelpers turns the app's JSON settings into media client DTOs and back.
 * It covers fallbacks for absent keys, validation that rejects incomplete input by returning null
 * or throwing, and which keys serialization writes. Each test feeds small JObjects and gathers
 * several DTO fields into one array, so one assertion covers them all.
 */
using System.Linq;
using BlueJeans.MediaClient.DTOs;
using Newtonsoft.Json.Linq;
using WelvoNor.Exceptions;
using WelvoNor.Utilities;
using Xunit;

namespace WelvoNor.Tests
{
    public class SerializationHelpersTests
    {
        [Fact]
        public void TheUserAgentFallsBackWhenAbsent()
        {
            Assert.Equal("BlueJeans-Unknown", SerializationHelpers.ParseMediaClientSettings(new JObject()).UserAgentMoniker);

            var given = SerializationHelpers.ParseMediaClientSettings(JObject.Parse("{\"userAgent\":\"App\",\"configPath\":\"c.xml\",\"logPath\":\"logs\"}"));
            Assert.Equal(new[] { "App", "c.xml", "logs" }, new[] { given.UserAgentMoniker, given.ConfigPath, given.LogPath });
            // With these inputs the platform type is WpfWebView, although no key in them sets it.
            Assert.Equal(MediaClientPlatformType.WpfWebView, given.PlatformType);
        }

        [Fact]
        public void TheFlowStateDefaultsToUnmutedAndEnabledAndTakesGivenValues()
        {
            var defaults = SerializationHelpers.ParseMediaFlowStateFromConnectSettings(new JObject());
            var given = SerializationHelpers.ParseMediaFlowStateFromConnectSettings(JObject.Parse(
                "{\"outgoingAudioMuted\":true,\"outgoingVideoMuted\":true,\"remoteAudioEnabled\":false,\"remoteVideoEnabled\":false,\"contentStreamEnabled\":false}"));

            // Flags keeps a fixed order: outgoing audio muted, outgoing video muted, remote audio,
            // remote video and content enabled.
            Assert.Equal(new[] { false, false, true, true, true }, Flags(defaults));
            Assert.Equal(new[] { true, true, false, false, false }, Flags(given));
        }

        [Fact]
        public void TurnServersAreReadWholeOrFailTheParse()
        {
            var absent = SerializationHelpers.ParseMediaSessionConnectSettings(new JObject());
            Assert.False(absent.ForceTurn);
            // With no turnServers key the list is empty rather than null, and forceTURN defaults
            // to false.
            Assert.Empty(absent.TurnServers);

            var complete = SerializationHelpers.ParseMediaSessionConnectSettings(JObject.Parse(
                "{\"forceTURN\":true,\"turnServers\":[{\"address\":\"relay.local\",\"protocol\":\"udp\",\"port\":3478,\"username\":\"u\",\"password\":\"p\",\"hostname\":\"turn.local\"}]}"));
            var server = complete.TurnServers.Single();
            Assert.True(complete.ForceTurn);
            // Every field of the server entry, including the numeric port, is copied across
            // unchanged.
            Assert.Equal(new object[] { "relay.local", "udp", 3478, "u", "p", "turn.local" }, new object[] { server.Address, server.Protocol, server.Port, server.Username, server.Password, server.Hostname });

            // This entry lacks username, password and hostname, so the whole parse throws instead
            // of keeping a partial server.
            Assert.Throws<DataSerializationException>(() => SerializationHelpers.ParseMediaSessionConnectSettings(JObject.Parse(
                "{\"turnServers\":[{\"address\":\"relay.local\",\"protocol\":\"udp\",\"port\":3478}]}")));
        }

        [Fact]
        public void EnabledFeaturesAreJoinedIntoTheCollection()
        {
            Assert.Equal(new[] { "chat", "share" }, SerializationHelpers.ParseMeetingFeatureCollection(JObject.Parse("{\"enabledFeatures\":[\"chat\",\"share\"]}")));
            Assert.Empty(SerializationHelpers.ParseMeetingFeatureCollection(new JObject()));
            // A list whose only entry is whitespace gives null, whereas an absent key gives an
            // empty collection.
            Assert.Null(SerializationHelpers.ParseMeetingFeatureCollection(JObject.Parse("{\"enabledFeatures\":[\" \"]}")));
        }

        /// <summary>
        /// Desktop needs monitorId, application needs monitorId and a non-zero appId, and window
        /// needs a non-zero windowHandle. The type name matches in any case, and names outside the
        /// three give null.
        /// </summary>
        [Theory]
        [InlineData("{\"contentShareType\":\"desktop\"}", null)]
        [InlineData("{\"contentShareType\":\"Desktop\",\"monitorId\":\"1\"}", ContentShareType.Desktop)]
        [InlineData("{\"contentShareType\":\"application\",\"monitorId\":\"1\",\"appId\":0}", null)]
        [InlineData("{\"contentShareType\":\"application\",\"appId\":7}", null)]
        [InlineData("{\"contentShareType\":\"application\",\"monitorId\":\"1\",\"appId\":7}", ContentShareType.Application)]
        [InlineData("{\"contentShareType\":\"window\",\"windowHandle\":0}", null)]
        [InlineData("{\"contentShareType\":\"window\",\"windowHandle\":42}", ContentShareType.Window)]
        [InlineData("{\"contentShareType\":\"whiteboard\"}", null)]
        [InlineData("{\"contentShareType\":\"screen\",\"monitorId\":\"1\"}", null)]
        public void EachContentShareTypeNeedsItsField(string json, ContentShareType? expected)
        {
            // The null-conditional lets a rejected input compare as null against the expected
            // value.
            Assert.Equal(expected, SerializationHelpers.ParseContentShareSettings(JObject.Parse(json))?.ShareType);
        }

        [Fact]
        public void SharingBorderSettingsTakePrecedenceOverTheFlatKeys()
        {
            var nested = SerializationHelpers.ParseContentShareSettings(JObject.Parse(
                "{\"contentShareType\":\"desktop\",\"monitorId\":\"1\",\"sharingBorderSettings\":{\"sharingBorderTitleText\":\"Nested\"},\"sharingBorderTitleText\":\"Flat\"}"));
            var flat = SerializationHelpers.ParseContentShareSettings(JObject.Parse(
                "{\"contentShareType\":\"desktop\",\"monitorId\":\"1\",\"sharingBorderSettings\":null,\"sharingBorderTitleText\":\"Flat\"}"));

            // A sharingBorderSettings object wins over the flat key of the same name.
            Assert.Equal("Nested", nested.SharingBorderSettings.SharingBorderTitleText);
            // When sharingBorderSettings is JSON null, the flat key is used instead.
            Assert.Equal("Flat", flat.SharingBorderSettings.SharingBorderTitleText);
        }

        [Fact]
        public void SerializedConnectSettingsCarryTheIdentityAndFourFlowFlags()
        {
            var settings = SerializationHelpers.ParseMediaSessionConnectSettings(JObject.Parse(
                "{\"meetingNumericId\":\"1\",\"meetingGuid\":\"g\",\"pairingCode\":\"p\",\"endpointName\":\"n\",\"endpointGuid\":\"e\",\"version\":\"v\",\"userData\":\"u\",\"maxBandwidth\":5,\"remoteVideoEnabled\":false}"));

            var json = SerializationHelpers.SerializeMediaSessionConnectSettings(settings);

            // maxBandwidth and contentStreamEnabled are not written; the output is the seven
            // identity keys followed by four flow flags.
            Assert.Equal(
                new[] { "meetingNumericId", "meetingGuid", "pairingCode", "endpointName", "endpointGuid", "version", "userData", "outgoingAudioMuted", "outgoingVideoMuted", "remoteAudioEnabled", "remoteVideoEnabled" },
                json.Properties().Select(p => p.Name));
            Assert.False((bool)json["remoteVideoEnabled"]);

            settings.MediaFlowState = null;
            // Without a flow state only the seven identity keys remain.
            Assert.Equal(7, SerializationHelpers.SerializeMediaSessionConnectSettings(settings).Count);
        }

        [Fact]
        public void AudioDeviceStatisticsThatDoNotParseGiveNull()
        {
            // A count that does not parse makes the whole result null, as does a null object.
            Assert.Null(SerializationHelpers.ParseAudioDeviceStatistics(JObject.Parse("{\"captureGlitches\":\"many\"}")));
            Assert.Null(SerializationHelpers.ParseAudioDeviceStatistics(null));
        }

        /// <summary>
        /// The shared order lets defaults and given values be compared as whole arrays.
        /// </summary>
        private static bool[] Flags(MediaFlowState state) => new[]
        {
            state.IsOutgoingAudioMuted, state.IsOutgoingVideoMuted, state.IsRemoteAudioEnabled, state.IsRemoteVideoEnabled, state.IsContentStreamEnabled
        };
    }
}
