/*
 * Exposes one InputState, created with the dispatcher, as CurrentVisual; the handler and listener
 * registration methods have empty bodies and store nothing.
 */
namespace App.Beams
{
	public sealed class InputDispatcher : IVisualItem
	{
		protected readonly InputState StateStore = new InputState();

		public InputDispatcher() { }

		public void AddVisualChangedHandler(VisualChangedHandler handler) { }
		public void RemoveVisualChangedHandler(VisualChangedHandler handler) { }
		public InputState CurrentVisual
		{
			get { return StateStore; }
		}

		public void AddChangeListener(SceneNode node) { }

		public void RemoveChangeListener(SceneNode node) { }
	}
}
