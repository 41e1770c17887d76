// Stand-in for the outside sprite-sheet runtime library (no registry serves it):
// a sheet of named source rectangles, with the members the project calls.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SpriteSheetRuntime
{
	public class SpriteSheet
	{
		private readonly Dictionary<string, Rectangle> sourceRectangles;

		public SpriteSheet(IDictionary<string, Rectangle> sourceRectangles)
		{
			this.sourceRectangles = new Dictionary<string, Rectangle>(sourceRectangles);
		}

		public bool ContainsTexture(string name)
		{
			return sourceRectangles.ContainsKey(name);
		}

		public Rectangle SourceRectangle(string name)
		{
			return sourceRectangles[name];
		}
	}
}
