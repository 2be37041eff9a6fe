/*
 * Callback signatures for game events: orders, agent phase changes, destruction, damage with
 * current and previous health, attacks, and unit target lists.
 */
using Daldevio.Engine.Resources;
using Geometry;

namespace Game
{
	public delegate void OrderHandler(TargetSource order);

	public delegate void AgentStateHandler(SceneNode agent, Phase state);

	public delegate void DestroyedHandler(Throttle destructible);

	public delegate void UnitTargetHandler(Binding unit, ObservedTargetList targets);

	public delegate void SimpleHandler();

	public delegate void DamageHandler(Throttle destructible, float CurrentHealth, float PreviousHealth);

	/// <summary>
	/// The locator is passed by ref, so a handler can replace the caller's value.
	/// </summary>
	public delegate void AttackHandler(Binding attacker, Binding target, IAttack attack, ref Locator locator);

	public delegate IBoundsSource ContextProvider();
}
