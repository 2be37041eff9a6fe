/*
 * Callback that reports an item's current and previous InputState, plus an expired flag.
 */
namespace App.Beams
{
    public delegate void VisualChangedHandler(
                IVisualItem item, 
                InputState currentVisual, 
                InputState previousVisual, 
                bool expired);
}
