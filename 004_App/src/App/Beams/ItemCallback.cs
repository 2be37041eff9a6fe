namespace App.Beams
{
    public delegate void ItemCallback(KeyCombo2 item);

    public delegate void OwnerChangedHandler(OwnerNode node);
}
