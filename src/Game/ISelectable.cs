/*
 * Selection state with a reset, a highlight query and an activation event.
 */
namespace Game
{
	internal interface ISelectable
	{
		bool IsSelected { get; set; }
		void Reset();
		bool IsHighlighted { get; }
		event SimpleHandler Activated;
	}
}
