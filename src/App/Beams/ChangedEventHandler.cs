/*
 * Event handler signature that pairs a sender with KeyLocationEventArgs in the usual .NET event
 * shape.
 */
namespace App.Beams
{
    public delegate void ChangedEventHandler(object sender, KeyLocationEventArgs e);
}
