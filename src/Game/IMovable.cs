/*
 * Internal movement contract whose overloads head toward either a binding or a fixed point.
 */
using Microsoft.Xna.Framework;

namespace Game
{
	internal interface IMovable
	{
		void Move(Movement movement, Binding target);
		void Move(Movement movement, Vector2 destination);
	}
}
