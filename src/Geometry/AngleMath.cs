/*
 * Wraps degree angles into 0..360 by remainder, adding 360 to negatives (-30 becomes 330), and
 * compares angles after wrapping.
 */
namespace Geometry
{
    public static class AngleMath
    {
        public static void Normalize(ref double angle) { angle = angle % 360; if(angle< 0){ angle += 360; } }
        public static double Normalize(double angle) { Normalize(ref angle); return angle; }
        public static bool AreAnglesEqual(double a, double b) { return Normalize(a) == Normalize(b); }
    }
}
