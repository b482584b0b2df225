using ReactNative.Bridge;
using ReactNative.Modules.Core;

namespace WelvoNor
{
    /// <summary>
    /// Class that represents an event to be emitted to React Native.
    /// </summary>
    internal class WelvoNorEvent 
    {
        /// <summary>
        /// The type is kept instead of a string so the name is looked up through the mapping each
        /// time it is read.
        /// </summary>
        private readonly BlueJeansEventType eventType;

        /// <summary>
        /// Instantiates the <see cref="WelvoNorEvent"/>.
        /// </summary>
        /// <param name="eventType">The event name.</param>
        public WelvoNorEvent(BlueJeansEventType eventType)
        {
            this.eventType = eventType;
        }

        /// <summary>
        /// Gets the event name.
        /// </summary>
        public string EventName
        {
            get
            {
                return eventType.GetJavaScriptEventName();
            }
        }

        /// <summary>
        /// Dispatches the event to the JavaScript listeners.
        /// </summary>
        /// <param name="data">The event data.</param>
        public void Dispatch(ReactContext context, object data = null)
        {
           // Emits through the device event emitter, so data reaches every JavaScript listener
           // registered under this name; the context must be non-null.
           context
               .GetJavaScriptModule<RCTDeviceEventEmitter>()
               .emit(this.EventName, data);
        }        
    }
}
