using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>A registered class with this attribute is created as soon as the plug-in's container is built.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
