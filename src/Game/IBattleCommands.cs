/*
 * Exposes bounds, a position and two roles, strikes between two points in a scene, and executes
 * missions.
 */
using Microsoft.Xna.Framework;
using Geometry;

namespace Game
{
	public interface IBattleCommands
	{
		SceneManager Bounds { get; }
		Vector2 Position { get; }
		Binding Strike(SpatialScene scene, Binding binding, Vector2 from, Vector2 to);
		Role Technique { get; }
		Role Finisher { get; }
		void Execute(MissionDefinition mission);
	}
}
