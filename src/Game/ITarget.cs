/*
 * Describable target that matches events to a unit pair and looks up locators by name.
 */
using Daldevio.Engine.Resources;

namespace Game
{
	public interface ITarget : IDescribable
	{
		IUnitPair Match(EntityEvents events);
		void Locate(string name, out Locator locator);
	}
}
