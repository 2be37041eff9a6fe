namespace App.Beams
{
    public delegate void TransformUpdateHandler(ref NodeState matrix);
}
