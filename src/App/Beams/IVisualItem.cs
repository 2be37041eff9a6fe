/*
 * Contract for an item that exposes its current InputState, with paired add and remove methods for
 * VisualChangedHandler callbacks and SceneNode change listeners.
 */
namespace App.Beams
{
    public interface IVisualItem
    {
        
        void AddVisualChangedHandler(VisualChangedHandler handler);
        
        void RemoveVisualChangedHandler(VisualChangedHandler handler);
        
        InputState CurrentVisual { get; }
        
        void AddChangeListener(SceneNode node);
        
        void RemoveChangeListener(SceneNode node);
    }
}
