/*
 * Contract for any object that exposes a UiDispatchedSet through its Transform property.
 */
namespace App.Beams
{
    public interface ITransformSource
    {
        
        UiDispatchedSet Transform { get; }
    }
}
