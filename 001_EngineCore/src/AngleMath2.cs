namespace Geometry
{
	public static class AngleMath2
	{
		public static float ToRadians(float degrees)
		{
			return degrees * 3.1415927f / 180f;
		}

        public static void ToRadians(ref float angle)
        {
            angle = angle * 0.017453292f;
        }

		public static float ToDegrees(float radians)
		{
			return radians * 180f / 3.1415927f;
		}

        public static void ToDegrees(ref float angle)
        {
            angle = angle * 57.295776f;
        }
	}
}
