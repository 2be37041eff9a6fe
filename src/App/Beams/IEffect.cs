namespace App.Beams
{
    /// <summary>
    /// A size: the screen's in the scene view, the tile counts of a clipmap's effect.
    /// </summary>
    public interface IEffect
    {
        /// <summary>
        /// ClipmapTile divides the parent transform's width by this to get its snap step.
        /// </summary>
        float Width { get; }

        float Height { get; }
    }
}
