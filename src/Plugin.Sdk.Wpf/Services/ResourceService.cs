namespace Plugin.Sdk.Wpf.Services
{
    // ReSharper disable once UnusedMember.Global
    public class ResourceService: BaseResourceService
    {
        /// <summary>
        /// Load is virtual and runs before any further subclass constructor body.
        /// </summary>
        public ResourceService() => Load();
    }
}
