/*
 * Converts Newtonsoft JSON objects into media client DTOs and turns connect settings back into
 * JSON. Most DTO parsers throw ArgumentNullException for a null argument before their try block
 * and wrap any other failure in DataSerializationException, keeping the original as the inner
 * exception. ParseMediaSessionConnectSettings reads its own fields and then hands the same object
 * to the media flow, meeting feature and TURN server parsers. ParseContentShareSettings picks a
 * per-type parser from the share type, and those parsers call the small field readers, which
 * return null or an empty string rather than throwing. The CODE_ANALYSIS symbol keeps the
 * SuppressMessage attribute in the build, since that attribute is conditional on this symbol.
 */
#define CODE_ANALYSIS

using System;
using BlueJeans.MediaClient.DTOs;
using BlueJeans.MediaClient.DTOs.Builders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelvoNor.Exceptions;
using System.Diagnostics.CodeAnalysis;

namespace WelvoNor.Utilities
{
    /// <summary>
    /// Provides a set of global functions to support serialization and deserialization routines.
    /// </summary>
    public static class SerializationHelpers
    {
        /// <summary>
        /// Parses a media client settings DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of MediaClientSettings</returns>
        public static MediaClientSettings ParseMediaClientSettings(JObject jsonSettings)
        {
            // The null check sits outside the try, so callers get a plain ArgumentNullException
            // rather than a DataSerializationException. The other guarded parsers follow the same
            // pattern.
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse media client settings");
            }

            try
            {
                // The user agent is the only field here with an explicit fallback value passed to
                // ValueOrDefault.
                var userAgent = jsonSettings.ValueOrDefault<string>("userAgent", "BlueJeans-Unknown");
                var appVersion = jsonSettings.ValueOrEmptyString("appVersion");
                var configPath = jsonSettings.ValueOrEmptyString("configPath");
                var logPath = jsonSettings.ValueOrEmptyString("logPath");
                var features = jsonSettings.ValueOrEmptyString("libraryFeatures");

                var builder = new MediaClientSettingsBuilder();

                // The platform type is fixed to WpfWebView and is never read from the JSON. The
                // builder chain sets each field before Build produces the DTO.
                var settings = builder
                    .WithPlatformType(MediaClientPlatformType.WpfWebView)
                    .WithUserAgent(userAgent)
                    .WithAppVersion(appVersion)
                    .WithConfigPath(configPath)
                    .WithLogPath(logPath)
                    .WithFeatures(features)
                    .Build();

                return settings;
            }
            catch (Exception ex)
            {
                // Any failure from the lookups or from Build is rethrown as
                // DataSerializationException with the original exception as its inner exception.
                throw new DataSerializationException("Failed to parse media client settings", ex);
            }
        }

        /// <summary>
        /// Parses a media client initialization settings DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of MediaClientInitializationSettings</returns>
        public static MediaClientInitializationSettings ParseMediaClientInitializationSettings(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse media client initialization settings");
            }

            try
            {
                var settings = new MediaClientInitializationSettings();
                return settings;
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse media client initialization settings", ex);
            }
        }

        /// <summary>
        /// Parses the connect settings DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of MediaSessionConnectSettings</returns>
        public static MediaSessionConnectSettings ParseMediaSessionConnectSettings(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse media session connect settings");
            }

            try
            {
                // The JSON keys do not match the DTO property names. For example, meetingNumericId
                // fills MeetingId and endpointName fills EndpointDisplayName.
                // SerializeMediaSessionConnectSettings writes the same keys, so a renamed key must
                // change in both places.
                var meetingId = jsonSettings.ValueOrEmptyString("meetingNumericId");
                var meetingGuid = jsonSettings.ValueOrEmptyString("meetingGuid");
                var pairingCode = jsonSettings.ValueOrEmptyString("pairingCode");
                var endpointName = jsonSettings.ValueOrEmptyString("endpointName");
                var endpointGuid = jsonSettings.ValueOrEmptyString("endpointGuid");
                var version = jsonSettings.ValueOrEmptyString("version");
                var configXml = jsonSettings.ValueOrEmptyString("overrideConfigXml");
                var userData = jsonSettings.ValueOrEmptyString("userData");
                // No fallback is passed for mediaArchitecture or enableRemoteDesktopControl.
                // maxBandwidth and enableAudioDebugging pass 0 and false explicitly.
                var mediaArchitecture = jsonSettings.ValueOrDefault<MediaArchitectureType>("mediaArchitecture");
                var enableDesktopControl = jsonSettings.ValueOrDefault<bool>("enableRemoteDesktopControl");
                var maxBandwidth = jsonSettings.ValueOrDefault<int>("maxBandwidth", 0);
                var enableAudioDebugging = jsonSettings.ValueOrDefault<bool>("enableAudioDebugging", false);

                // All three sub-parsers read keys from this same top-level object, not from nested
                // objects. If one throws DataSerializationException, the catch below wraps it
                // again, so the specific failure ends up as the inner exception.
                var mediaFlowState = ParseMediaFlowStateFromConnectSettings(jsonSettings);
                var meetingFeatures = ParseMeetingFeatureCollection(jsonSettings);

                // Item1 holds the forceTURN flag and Item2 holds the server list. Both are
                // unpacked into ForceTurn and TurnServers below.
                var turnServerSettings = ParseTurnServerCollection(jsonSettings);

                // MediaFlowProfile is always Recv, Send and Content combined, whatever the JSON
                // contains.
                var settings = new MediaSessionConnectSettings
                {
                    MediaArchitecture = mediaArchitecture,

                    MeetingId = meetingId,
                    MeetingGuid = meetingGuid,
                    PairingCode = pairingCode,
                    EndpointDisplayName = endpointName,
                    EndpointGuid = endpointGuid,
                    Version = version,
                    UserData = userData,
                    MeetingFeatures = meetingFeatures,

                    MediaFlowProfile = MediaFlowProfile.Recv | MediaFlowProfile.Send | MediaFlowProfile.Content,
                    MediaFlowState = mediaFlowState,

                    ForceTurn = turnServerSettings.Item1,
                    TurnServers = turnServerSettings.Item2,

                    OverrideConfigXml = configXml ?? string.Empty,
                    MaxBandwidth = maxBandwidth,
                    EnableAudioDebugging = enableAudioDebugging,
                    EnableRemoteDesktopControl = enableDesktopControl,
                };

                return settings;
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse media session connect settings", ex);
            }
        }

        /// <summary>
        /// Parses the turn server collection from a JToken
        /// </summary>
        /// <param name="jsonSettings">The JToken</param>
        /// <returns>An instance of TurnServerCollection</returns>
        public static Tuple<bool, TurnServerCollection> ParseTurnServerCollection(JToken jsonSettings)
        {
            // Unlike the other parsers, this one takes a JToken. The connect parser passes its
            // JObject directly.
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse turn server collection");
            }

            try
            {
                // Newtonsoft's Value with a key converts a missing token to the type's default, so
                // an absent forceTURN yields false. The key lookup is case-sensitive.
                var forceTurn = jsonSettings.Value<bool>("forceTURN");
                // If turnServers is absent, this is null and the loop is skipped, giving an empty
                // collection. A value that is not an array makes the cast throw, and the catch
                // wraps that failure.
                var jArrayValue = jsonSettings.Value<JArray>("turnServers");

                var turnServerCollection = new TurnServerCollection();

                if (jArrayValue != null)
                {
                    foreach (var turnSetting in jArrayValue)
                    {
                        // Each entry must carry all six keys. A missing key gives a null token,
                        // and calling Value on it throws, so one incomplete entry fails the whole
                        // collection.
                        var turnServer = new TurnServer
                        {
                            Address = turnSetting["address"].Value<string>(),
                            Protocol = turnSetting["protocol"].Value<string>(),
                            Port = turnSetting["port"].Value<int>(),
                            Username = turnSetting["username"].Value<string>(),
                            Password = turnSetting["password"].Value<string>(),
                            Hostname = turnSetting["hostname"].Value<string>()
                        };

                        turnServerCollection.AddTurnServer(turnServer);
                    }
                }

                // An empty collection is still returned when no servers are listed, so callers
                // never receive a null TurnServers.
                return new Tuple<bool, TurnServerCollection>(forceTurn, turnServerCollection);
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse the turn server collection", ex);
            }
        }

        /// <summary>
        /// Parses the meeting feature collection DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of MeetingFeatureCollecion</returns>
        public static MeetingFeatureCollection ParseMeetingFeatureCollection(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse meeting feature collection");
            }

            // The collection stays null on one path: a non-empty array whose joined text is
            // whitespace. For example, [" "] joins to " " and the method returns null. Two or more
            // elements always add a comma, so the joined text is never whitespace.
            MeetingFeatureCollection collection = null;
            try
            {
                var jsonFeatures = jsonSettings.Value<JArray>("enabledFeatures");
                // With the null-conditional operator, a missing enabledFeatures key gives null
                // features and takes the else branch. Elements that cannot convert to string make
                // ToObject throw, and the catch wraps that failure.
                var features = jsonFeatures?.ToObject<string[]>();

                if (features != null && features.Length > 0)
                {
                    // The features are joined with commas, so ["a","b"] becomes "a,b" before being
                    // passed to the collection constructor.
                    var featureString = string.Join(",", features);
                    if (!string.IsNullOrWhiteSpace(featureString))
                    {
                        collection = new MeetingFeatureCollection(featureString);
                    }
                }
                else
                {
                    // A missing or empty array yields an empty collection instead of null.
                    collection = new MeetingFeatureCollection();
                }
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse the media feature collection", ex);
            }

            // The return sits outside the try, so only the parsing steps above are wrapped.
            return collection;
        }

        /// <summary>
        /// Parses the media flow state DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of MediaFlowState</returns>
        public static MediaFlowState ParseMediaFlowStateFromConnectSettings(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse media flow state");
            }

            try
            {
                // These defaults apply when a key is absent: outgoing audio and video start
                // unmuted, and remote audio, remote video and content start enabled.
                var isOutgoingAudioMuted = false;
                var isOutgoingVideoMuted = false;
                var isRemoteAudioEnabled = true;
                var isRemoteVideoEnabled = true;
                var isContentStreamEnabled = true;

                // The case-insensitive presence check comes first, so the true defaults above
                // survive when a key is missing. The false passed to ValueOrDefault is a separate
                // fallback that applies only once the key is present.
                if (jsonSettings.TryGetValue("outgoingAudioMuted", StringComparison.OrdinalIgnoreCase, out JToken value))
                {
                    isOutgoingAudioMuted = jsonSettings.ValueOrDefault("outgoingAudioMuted", false);
                }

                if (jsonSettings.TryGetValue("outgoingVideoMuted", StringComparison.OrdinalIgnoreCase, out value))
                {
                    isOutgoingVideoMuted = jsonSettings.ValueOrDefault("outgoingVideoMuted", false);
                }

                if (jsonSettings.TryGetValue("remoteAudioEnabled", StringComparison.OrdinalIgnoreCase, out value))
                {
                    isRemoteAudioEnabled = jsonSettings.ValueOrDefault("remoteAudioEnabled", false);
                }

                if (jsonSettings.TryGetValue("remoteVideoEnabled", StringComparison.OrdinalIgnoreCase, out value))
                {
                    isRemoteVideoEnabled = jsonSettings.ValueOrDefault("remoteVideoEnabled", false);
                }

                if (jsonSettings.TryGetValue("contentStreamEnabled", StringComparison.OrdinalIgnoreCase, out value))
                {
                    isContentStreamEnabled = jsonSettings.ValueOrDefault("contentStreamEnabled", false);
                }

                // contentStreamEnabled is read here, but SerializeMediaSessionConnectSettings does
                // not write it back, so a round trip through both methods restores it as true.
                return new MediaFlowState
                {
                    IsOutgoingAudioMuted = isOutgoingAudioMuted,
                    IsOutgoingVideoMuted = isOutgoingVideoMuted,
                    IsRemoteAudioEnabled = isRemoteAudioEnabled,
                    IsRemoteVideoEnabled = isRemoteVideoEnabled,
                    IsContentStreamEnabled = isContentStreamEnabled
                };
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse the media flow state", ex);
            }
        }

        /// <summary>
        /// Parses the content share settings from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of ContentShareSettings</returns>
        public static ContentShareSettings ParseContentShareSettings(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse content share settings");
            }

            try
            {
                ContentShareSettings settings = null;
                // Upper-casing the type makes the match case-insensitive, so "desktop", "Desktop"
                // and "DESKTOP" all pick the desktop parser.
                var shareType = jsonSettings.ValueOrEmptyString("contentShareType").ToUpperInvariant();

                switch (shareType)
                {
                    case "DESKTOP":
                        settings = ParseAndValidateDesktopContentShareSettings(jsonSettings);
                        break;

                    case "APPLICATION":
                        settings = ParseAndValidateAplicationContentShareSettings(jsonSettings);
                        break;

                    case "WINDOW":
                        settings = ParseAndValidateWindowContentShareSettings(jsonSettings);
                        break;

                    // The whiteboard parser returns null for every input, so this case always
                    // reaches the final return null.
                    case "WHITEBOARD":
                        settings = ParseAndValidateWhitboardContentShareSettings(jsonSettings);
                        break;

                    // An unrecognized or missing type leaves settings null, and the method returns
                    // null without throwing.
                    default:
                        break;
                }

                // Border settings are attached only when a per-type parser accepted the input. A
                // parser that rejects its input returns null, which skips this block.
                if (settings != null)
                {
                    // A nested sharingBorderSettings object is deserialized as a whole when the
                    // key is present, matched without regard to case.
                    if (jsonSettings.TryGetValue("sharingBorderSettings", StringComparison.OrdinalIgnoreCase, out JToken value))
                    {
                        settings.SharingBorderSettings = value.ToObject<SharingBorderSettings>();
                    }

                    // If the nested object is absent or deserializes to null, the border settings
                    // are built from flat top-level keys instead. The share never ends up with
                    // null border settings.
                    if (settings.SharingBorderSettings == null)
                    {
                        settings.SharingBorderSettings = new SharingBorderSettings
                        {
                            DesktopSharingTitleFormat = jsonSettings.ValueOrEmptyString("desktopSharingTitleFormat"),
                            AppSharingTitleFormat = jsonSettings.ValueOrEmptyString("appSharingTitleFormat"),
                            WinSharingTitleFormat = jsonSettings.ValueOrEmptyString("winSharingTitleFormat"),
                            SharingBorderTitleText = jsonSettings.ValueOrEmptyString("sharingBorderTitleText"),
                            SharingBorderStopText = jsonSettings.ValueOrEmptyString("sharingBorderStopText")
                        };
                    }

                    return settings;
                }
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse the content share settings", ex);
            }

            // This is reached for an unknown type, for whiteboard, and when a per-type parser
            // rejected the input. In each case null means no share could be built.
            return null;
        }

        /// <summary>
        /// Parses and validates the desktop content share settings DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of ContentShareSettings that defines a desktop share</returns>
        public static ContentShareSettings ParseAndValidateDesktopContentShareSettings(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse desktop content share settings");
            }

            try
            {
                // A desktop share needs a non-empty monitorId. Without one, null is returned, and
                // ParseContentShareSettings passes that null on.
                var monitorId = ParseMonitorId(jsonSettings);
                if (string.IsNullOrEmpty(monitorId))
                {
                    return null;
                }

                var settings = new ContentShareSettings
                {
                    ShareType = ContentShareType.Desktop,
                    MonitorSlot = monitorId
                };

                return settings;
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse the desktop content share settings", ex);
            }
        }

        /// <summary>
        /// Parses and validates the application content share settings DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of ContentShareSettings that defines an application share</returns>
        public static ContentShareSettings ParseAndValidateAplicationContentShareSettings(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse application content share settings");
            }

            try
            {
                var monitorId = ParseMonitorId(jsonSettings);
                if (string.IsNullOrEmpty(monitorId))
                {
                    return null;
                }

                // An application share needs both a monitorId and a positive appId. A missing
                // appId, 0 or -1 each return null, while an empty appName is accepted.
                var appId = ParseAppId(jsonSettings);
                if (!appId.HasValue)
                {
                    return null;
                }

                if (appId <= 0)
                {
                    return null;
                }

                var appName = ParseAppName(jsonSettings);

                var settings = new ContentShareSettings
                {
                    ShareType = ContentShareType.Application,
                    MonitorSlot = monitorId,
                    AppSharing = new AppSharingParams
                    {
                        AppId = appId.Value,
                        ApplicationName = appName
                    }
                };

                return settings;
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse the desktop content share settings", ex);
            }
        }

        /// <summary>
        /// Parses and validates the window content share settings DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of ContentShareSettings that defines a window share</returns>
        public static ContentShareSettings ParseAndValidateWindowContentShareSettings(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                throw new ArgumentNullException("jsonSettings", "Failed to parse window content share settings");
            }

            try
            {
                // A window share needs a present, non-zero handle. Unlike the application share,
                // monitorId and appId are optional here.
                var windowHandle = ParseWindowHandle(jsonSettings);
                if (!windowHandle.HasValue)
                {
                    return null;
                }

                if (windowHandle == 0UL)
                {
                    return null;
                }

                var windowTitle = ParseWindowTitle(jsonSettings);
                var excludeTitleBar = ParseExcludeTitleBar(jsonSettings);
                var monitorId = ParseMonitorId(jsonSettings);
                // A missing appId becomes 0 and a missing excludeTitleBar becomes false when the
                // DTO is built below. A missing handle has already returned null above.
                var appId = ParseAppId(jsonSettings);
                var appName = ParseAppName(jsonSettings);

                var settings = new ContentShareSettings
                {
                    ShareType = ContentShareType.Window,
                    MonitorSlot = monitorId,
                    AppSharing = new AppSharingParams
                    {
                        AppId = appId.HasValue ? appId.Value : 0,
                        ApplicationName = appName
                    },
                    WinSharing = new WinSharingParams
                    {
                        WindowHandle = windowHandle.Value,
                        WindowTitle = windowTitle,
                        ExcludeTitleBarFromCapture = excludeTitleBar != null ? excludeTitleBar.Value : false
                    }
                };

                return settings;
            }
            catch (Exception ex)
            {
                throw new DataSerializationException("Failed to parse the window content share settings", ex);
            }
        }

        /// <summary>
        /// Parses and validates the whiteboard content share settings DTO from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>An instance of ContentShareSettings that defines a whiteboard session</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "jsonSettings", Justification = "For future use>")]
        public static ContentShareSettings ParseAndValidateWhitboardContentShareSettings(JObject jsonSettings)
        {
            return null;
        }

        /// <summary>
        /// Gets the Monitor Id string
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>The Monitor Id</returns>
        public static string ParseMonitorId(JObject jsonSettings)
        {
            // A null argument gives an empty string instead of an exception. The per-type parsers
            // treat an empty monitorId as a rejection.
            if (jsonSettings == null)
            {
                return string.Empty;
            }

            return jsonSettings.ValueOrEmptyString("monitorId");
        }

        /// <summary>
        /// Parses the monitor number from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>The Monitor Number</returns>
        public static int? ParseMonitorNumber(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                return null;
            }

            // Returning null when the key is absent lets callers tell a missing value apart from a
            // present one. The presence check ignores case.
            if (!jsonSettings.TryGetValue("monitorNumber", StringComparison.OrdinalIgnoreCase, out JToken value))
            {
                return null;
            }

            return jsonSettings.ValueOrDefault("monitorNumber", 0);
        }

        /// <summary>
        /// Parses the App Id from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>The App Id</returns>
        public static int? ParseAppId(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                return null;
            }

            // Null means the key is absent. A present key yields its value with 0 as the fallback,
            // and the application parser rejects both null and values of 0 or less.
            if (!jsonSettings.TryGetValue("appId", StringComparison.OrdinalIgnoreCase, out JToken value))
            {
                return null;
            }

            return jsonSettings.ValueOrDefault("appId", 0);
        }

        /// <summary>
        /// Parses the App name from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>The App name</returns>
        public static string ParseAppName(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                return string.Empty;
            }

            return jsonSettings.ValueOrEmptyString("appName");
        }

        /// <summary>
        /// Parses the window handle from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>The window handle</returns>
        public static ulong? ParseWindowHandle(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                return null;
            }

            // The handle is read as a ulong, which is wide enough for a 64-bit handle. Null means
            // the key is absent, and the window parser also rejects 0.
            if (!jsonSettings.TryGetValue("windowHandle", StringComparison.OrdinalIgnoreCase, out JToken value))
            {
                return null;
            }

            return jsonSettings.ValueOrDefault("windowHandle", 0UL);
        }

        /// <summary>
        /// Parses the window title from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>The window title</returns>
        public static string ParseWindowTitle(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                return string.Empty;
            }

            return jsonSettings.ValueOrEmptyString("windowTitle");
        }

        /// <summary>
        /// Parses the exclude title bar value from a JObject
        /// </summary>
        /// <param name="jsonSettings">The JObject</param>
        /// <returns>A value denoting whether to include or exclude the title bar from the share</returns>
        public static bool? ParseExcludeTitleBar(JObject jsonSettings)
        {
            if (jsonSettings == null)
            {
                return null;
            }

            // Null means the key is absent. The window parser turns that null into false.
            if (!jsonSettings.TryGetValue("excludeTitleBar", StringComparison.OrdinalIgnoreCase, out JToken value))
            {
                return null;
            }

            return jsonSettings.ValueOrDefault("excludeTitleBar", false);
        }

        /// <summary>
        /// Serializies the media session connect settings DTO to a JObject
        /// </summary>
        /// <param name="settings">The MediaSessionConnectSettings DTO</param>
        /// <returns>A JSerialized version of the DTO</returns>
        public static JObject SerializeMediaSessionConnectSettings(MediaSessionConnectSettings settings)
        {
            // There is no try block here, so a null argument is the only guarded failure.
            if (settings == null)
            {
                throw new ArgumentNullException("settings", "Failed to serialize media session settings");
            }

            // The keys written here match the ones ParseMediaSessionConnectSettings reads.
            // However, architecture, TURN servers, features, bandwidth, debugging, desktop control
            // and config XML are not written, so parsing this output back gives those fields their
            // defaults.
            JObject jsonSettings = new JObject()
            {
                ["meetingNumericId"] = settings.MeetingId,
                ["meetingGuid"] = settings.MeetingGuid,
                ["pairingCode"] = settings.PairingCode,
                ["endpointName"] = settings.EndpointDisplayName,
                ["endpointGuid"] = settings.EndpointGuid,
                ["version"] = settings.Version,
                ["userData"] = settings.UserData
            };

            // When MediaFlowState is null, the flow keys are omitted entirely, and a later parse
            // falls back to unmuted outgoing media and enabled remote media.
            if (settings.MediaFlowState != null)
            {
                jsonSettings["outgoingAudioMuted"] = settings.MediaFlowState.IsOutgoingAudioMuted;
                jsonSettings["outgoingVideoMuted"] = settings.MediaFlowState.IsOutgoingVideoMuted;
                jsonSettings["remoteAudioEnabled"] = settings.MediaFlowState.IsRemoteAudioEnabled;
                jsonSettings["remoteVideoEnabled"] = settings.MediaFlowState.IsRemoteVideoEnabled;
            }

            return jsonSettings;
        }

        /// <summary>
        /// Parses an AudioDeviceStats DTO from a JSON object
        /// </summary>
        /// <param name="value">The JObject</param>
        /// <returns>A mapped AudioDeviceStats DTO</returns>
        public static AudioDeviceStats ParseAudioDeviceStatistics(JObject value)
        {
            // Unlike the other DTO parsers, this one returns null for a null argument instead of
            // throwing.
            if (value == null)
            {
                return null;
            }

            try
            {
                // The object is turned back into JSON text and then deserialized, so the DTO's
                // property mapping decides which fields are filled.
                return JsonConvert.DeserializeObject<AudioDeviceStats>(value.ToString());
            }
            catch (Exception)
            {
                // Every deserialization failure is swallowed and returns null, so callers cannot
                // tell bad data apart from a null argument.
                return null;
            }
        }
    }
}
