using System;
using Microsoft.Xna.Framework;

namespace App.Beams
{
	/// <summary>A size on the screen in whole pixels.</summary>
	public struct ScreenSize
	{
		public readonly int Width;

		public readonly int Height;

		public ScreenSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Math.Round rounds halves to even by default: 2.5 gives 2, 3.5 gives 4.
		/// </summary>
		public static ScreenSize Convert(Vector2 size)
		{
			return new ScreenSize((int)Math.Round(size.X), (int)Math.Round(size.Y));
		}

		public static Vector2 Convert(ScreenSize size)
		{
			return new Vector2(size.Width, size.Height);
		}
	}
}
