/*
 * Callback signature that receives an OrbitCamera, passed as the controller parameter.
 */
namespace App.Beams
{
    public delegate void ControllerCallback(OrbitCamera controller);
}
