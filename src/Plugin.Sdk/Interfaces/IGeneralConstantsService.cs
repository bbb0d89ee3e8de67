namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// AddIiko resolves this service to authenticate, so it must be registered before ICredentials
    /// is resolved.
    /// </summary>
    public interface IGeneralConstantsService
    {
        /// <summary>The PIN of the iiko user on whose behalf the plug-in changes orders.</summary>
        string IikoUserPin { get; }
    }
}
