using System;

namespace Game
{
    // Marker attributes on the gameplay's component members (read by no code yet).
    public sealed class RenderPropertyAttribute : Attribute { }
    /// <summary>
    /// None of these has members, so only its presence on a member carries meaning.
    /// </summary>
    public sealed class TextPropertyAttribute : Attribute { }
    public sealed class ExposedAttribute : Attribute { }
    public sealed class TransientAttribute : Attribute { }
    public sealed class EditorOnlyAttribute : Attribute { }
    public sealed class InspectableAttribute : Attribute { }
    public sealed class PhysicsPropertyAttribute : Attribute { }
    public sealed class TunableAttribute : Attribute { }

    // Types the gameplay names without calling any member of them.
    public interface IObjectPool<T> { }
    public interface IHost<T> { }
    public sealed class Movement { }
    public sealed class MoverEntry { }
    public sealed class UnitList { }
}
