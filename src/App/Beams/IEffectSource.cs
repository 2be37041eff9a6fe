/*
 * Transform source that also exposes an effect and can configure a ClipmapTile with it.
 */
namespace App.Beams
{
    public interface IEffectSource : ITransformSource
    {
        
        IEffect Effect { get; }
        
        void Configure(ClipmapTile tile);
    }
}
