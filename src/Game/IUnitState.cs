/*
 * Read-only unit state: active skill, faction, morale, and bindings for leader, target, allies,
 * enemies and other roles.
 */
namespace Game
{
	internal interface IUnitState
	{
		Role ActiveSkill { get; }
		AssetRecord Faction { get; }
		Binding Leader { get; }
		Binding Target { get; }
		Binding Attacker { get; }
		Binding Defender { get; }
		Binding Ally { get; }
		Binding Enemy { get; }
		/// <summary>
		/// Morale is the only double member here.
		/// </summary>
		double Morale { get; }
		Binding Support { get; }
		Binding Rival { get; }
		Binding Summoner { get; }
		Binding Escort { get; }
		Binding Guard { get; }
		Binding Scout { get; }
		Binding Reserve { get; }
	}
}
