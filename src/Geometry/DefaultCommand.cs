/*
 * Internal, sealed pool item that adds nothing to PoolItemBase.
 */
namespace Geometry
{
	internal sealed class DefaultCommand : PoolItemBase
	{
	}
}
