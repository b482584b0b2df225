namespace WelvoNor.Interfaces
{
    /// <summary>
    /// Defines the interface of a React Native Media Controller Package
    /// </summary>
    public interface IWelvoNorPackage
    {
        /// <summary>
        /// Gets the media controller react native module
        /// </summary>
        IWelvoNorModule MediaControllerModule { get; }
    }
}
