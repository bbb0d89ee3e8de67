/*
 * Two values: no process attaching, or attaching to iikoFront.
 */
namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType
    {
        None,
        ToIikoFront
    }
}
