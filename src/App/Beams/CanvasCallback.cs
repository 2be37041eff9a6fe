/*
 * Callback signature that receives a CommandMap, passed as the canvas parameter.
 */
namespace App.Beams
{
    public delegate void CanvasCallback(CommandMap canvas);
}
