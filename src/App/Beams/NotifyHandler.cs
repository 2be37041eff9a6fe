/*
 * Callback signature that receives only the sender and carries no event data.
 */
namespace App.Beams
{
    public delegate void NotifyHandler(object sender);
}
