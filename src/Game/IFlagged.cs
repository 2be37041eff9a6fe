/*
 * Internal set of three settable flags: active, visible and locked.
 */
namespace Game
{
	internal interface IFlagged
	{
		bool IsActive { get; set; }
		bool IsVisible { get; set; }
		bool IsLocked { get; set; }
	}
}
