/*
 * Renderable asset supplying a mesh, diffuse and normal textures, and activation from events.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
	public interface IRenderable
	{
		IActivatable Render(EntityEvents events);
		Model Mesh { get; }
		Texture Diffuse { get; }
		Texture Normal { get; }
	}
}
