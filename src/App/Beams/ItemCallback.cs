namespace App.Beams
{
    public delegate void ItemCallback(RenderItem item);

    /// <summary>
    /// Raised by OwnerNode.EndFrame for each node changed during the frame.
    /// </summary>
    public delegate void OwnerChangedHandler(OwnerNode node);
}
