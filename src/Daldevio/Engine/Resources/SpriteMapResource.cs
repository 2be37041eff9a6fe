/*
 * Holds a loaded sprite map as plain public fields: two textures, raw bytes, and arrays of items,
 * fonts, locators and regions, with name and group lookups. Only locators have behavior.
 * FindLocator scans the array for an exact name, and GetOffset uses it to measure the distance
 * between the first points of two locators.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
namespace Daldevio.Engine.Resources {
	public sealed class SpriteMapResource {
		public Texture2D PrimaryTexture;
		public Texture2D SecondaryTexture;
		public byte[] Data;
		public SpriteItemResource[] Items;
		public Dictionary<string, int> IndexByName;
		public SpriteFontResource[] Fonts;
		public SpriteLocatorResource[] Locators;
		public SpriteRegionResource[] Regions;
		public Dictionary<int, int[]> Groups;
		/// <summary>
		/// Searches linearly and returns the first locator whose CompareTo result is zero. It
		/// throws ArgumentException when nothing matches, including when Locators is empty.
		/// </summary>
		public SpriteLocatorResource FindLocator(string name){
			for (int i = 0; i < Locators.Length; i++)
			if (Locators [i].Name.CompareTo(name)==0)
				return Locators [i];
			throw new ArgumentException();
		}
		/// <summary>
		/// Subtracts the named locator's first point from the given locator's first point, so
		/// (10,5) minus (4,2) gives (6,3). Both locators need at least one point.
		/// </summary>
		public Microsoft.Xna.Framework.Vector2 GetOffset(string name,SpriteLocatorResource locator){
			return  locator.Points [0] -FindLocator (name).Points [0];
		}
	}
}
namespace Daldevio.Engine.Resources {
	public sealed class SpriteFontResource {
		public string Name;
		public byte FirstChar;
		public byte LastChar;
		public int Baseline;
		public float Spacing;
		public bool IsDefault;
		public float LineHeight;
		public int[] Glyphs;
	}
}
namespace Daldevio.Engine.Resources {
	public sealed class SpriteItemResource {
		public Microsoft.Xna.Framework.Rectangle[] Bounds;
		public Microsoft.Xna.Framework.Point[] Offsets;
		public float FrameTime;
		public int Index;
		public bool Looping;
		public bool Flipped;
		public bool Visible;
	}
}
namespace Daldevio.Engine.Resources {
	public sealed class SpriteLocatorResource {
		public string Name;
		public int Index;
		public string Tag;
		public Microsoft.Xna.Framework.Vector2[] Points;
	}
}
namespace Daldevio.Engine.Resources {
	public sealed class SpriteRegionResource {
		public string Name;
		public int Index;
		public string Category;
		public  Microsoft.Xna.Framework.Rectangle Bounds;
	}
}
