/*
 * Plain value types: a float rectangle by position and size, and six ushort slots plus a byte.
 */
namespace Geometry
{
    public struct BoundsRect
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;
    }

    public struct PackedState
    {
        public ushort Slot0;
        public ushort Slot1;
        public ushort Slot2;
        public ushort Slot3;
        public ushort Slot4;
        public ushort Slot5;
        public byte Extra;
    }
}
