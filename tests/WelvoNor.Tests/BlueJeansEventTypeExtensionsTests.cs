/*
 * Checks that GetJavaScriptEventName gives each event type a JavaScript name that differs from the
 * member's own name. It also checks that an undefined enum value falls back to the same name as
 * Unknown.
 */
using Xunit;

namespace WelvoNor.Tests
{
    public class BlueJeansEventTypeExtensionsTests
    {
        /// <summary>
        /// The cast row passes a number that no member declares, so the mapping must have a default
        /// case rather than fail.
        /// </summary>
        [Theory]
        [InlineData(BlueJeansEventType.MediaSessionStateChanged, "bluejeansCallStateChanged")]
        [InlineData(BlueJeansEventType.ContentShareStarted, "bluejeansPresentationStarted")]
        [InlineData(BlueJeansEventType.ContentShareUpdated, "bluejeansPresentationUpdated")]
        [InlineData(BlueJeansEventType.ContentShareStartFailed, "bluejeansPresentationStartFailed")]
        [InlineData(BlueJeansEventType.ContentShareStopped, "bluejeansPresentationStopped")]
        [InlineData(BlueJeansEventType.Unknown, "bluejeansUnknown")]
        [InlineData((BlueJeansEventType)999, "bluejeansUnknown")]
        public void NamesThatDifferFromTheirMembers(BlueJeansEventType eventType, string name)
        {
            Assert.Equal(name, eventType.GetJavaScriptEventName());
        }
    }
}
