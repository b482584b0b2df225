using BlueJeans.MediaClient.Interfaces;

namespace WelvoNor.Interfaces
{
    /// <summary>
    /// Defines the interface of a React Native Media Controller Module
    /// </summary>
    public interface IWelvoNorModule
    {
        /// <summary>
        /// Gets a value indicating whether the media controller library is created or not
        /// </summary>
        bool IsMediaControllerCreated { get; }

        /// <summary>
        /// Gets a value indicating whether the media controller library is initialized or not
        /// </summary>
        bool IsMediaControllerInitialized { get; }

        /// <summary>
        /// Gets the Media Client library.
        /// </summary>
        /// <returns>The Media Client library</returns>
        IMediaClientProxy GetMediaControllerProxy();
    }
}
