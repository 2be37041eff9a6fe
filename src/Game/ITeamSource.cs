/*
 * Internal source that enumerates a team's selectable members.
 */
using System.Collections.Generic;

namespace Game
{
	internal interface ITeamSource
	{
		IEnumerable<ISelectable> Members { get; }
	}
}
