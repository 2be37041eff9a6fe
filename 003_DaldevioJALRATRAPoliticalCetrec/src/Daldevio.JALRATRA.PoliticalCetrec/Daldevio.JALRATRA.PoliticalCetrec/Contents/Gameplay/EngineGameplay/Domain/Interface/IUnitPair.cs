namespace Game
{
	public interface IUnitPair
	{
		ITarget First { get; }
		SceneTransform Second { get; }
	}
}
