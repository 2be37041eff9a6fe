/*
 * Declares Launcher, an internal sealed class that has no members.
 */
namespace Game
{
    internal sealed class Launcher
    {
    }
}
