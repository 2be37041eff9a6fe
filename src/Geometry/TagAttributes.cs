/*
 * Declares empty marker attributes that carry no data. All of them derive from TagAttribute, so a
 * search for that base type finds every one.
 */
#region Using Statements

using System;

#endregion

namespace Geometry
{
    /// <summary>
    /// Base class of all tag attributes.
    /// </summary>
    public class TagAttribute : Attribute
    {
    }

    public sealed class ServiceTagAttribute : TagAttribute
    {
    }

    public sealed class ModuleTagAttribute : TagAttribute
    {
    }

    public sealed class HandlerTagAttribute : TagAttribute
    {
    }

    public sealed class ProviderTagAttribute : TagAttribute
    {
    }

    public sealed class ValidatorTagAttribute : TagAttribute
    {
    }

    public sealed class ExporterTagAttribute : TagAttribute
    {
    }

    /// <summary>
    /// Left unsealed so the fast and safe loader tags derive from it; an attribute lookup by type
    /// for LoaderTagAttribute also matches both of them.
    /// </summary>
    public class LoaderTagAttribute : TagAttribute
    {
    }

    public sealed class FastLoaderTagAttribute : LoaderTagAttribute
    {
    }

    public sealed class SafeLoaderTagAttribute : LoaderTagAttribute
    {
    }

    public sealed class ListenerTagAttribute : TagAttribute
    {
    }

    public sealed class ObserverTagAttribute : TagAttribute
    {
    }

    public sealed class InjectableTagAttribute : TagAttribute
    {
    }
}
