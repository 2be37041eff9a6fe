namespace Geometry
{
    /// <summary>
    /// Tag of the clip an <see cref="ActionNode"/> belongs to: used only as <c>Id&lt;ClipData&gt;</c>.
    /// </summary>
    public sealed class ClipData
    {
    }
}
