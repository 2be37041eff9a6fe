/*
 * Queue item that builds a PhysicsGoal toward a destination when it is activated, and triggers
 * once the owner's collider body state satisfies that goal. The goal's settings depend on whether
 * the sequence's second item is also a SeekingItem.
 */
using Microsoft.Xna.Framework;
using Game;

namespace Game {

  public sealed class SeekingItem : TargetSource {
    private PhysicsGoal
        steering;
    private IVector2Source
        destination;
    private bool arrived;
    private ZeroBasedRange
        nearRange = new ZeroBasedRange() {
            Min = 0f,
            Max = 5f
        };
    private ZeroBasedRange
        farRange = new ZeroBasedRange() {
          Min = 0f,
          Max = 15f
        };

    public SeekingItem(IVector2Source target) {
      destination = target;
    }

    /// <summary>
    /// Null until the first activation builds the goal.
    /// </summary>
    public IBattleRecord Steering() {
      return steering;
    }

    public IVector2Source Destination() {
      return destination;
    }

    /// <summary>
    /// Built from the destination's X and Y members rather than from GetPosition.
    /// </summary>
    public Vector2 Size() {
      return new Vector2(destination.X,
          destination.Y);
    }

    public Vector2 Position() {
      return destination.GetPosition();
    }

    public bool IsArrived() {
      return arrived;
    }

    /// <summary>
    /// Rebuilds the goal on every activation and reaches the collider through the sequence's owner
    /// binding, so the item must sit in an owned sequence.
    /// </summary>
    protected override void OnActivate() {
      CreateSteering();
      var collider = Owner().Owner()
          .Collider;
      var state = collider.GetBodyState();
      arrived =
          steering.TryEvaluate(ref state);
      if (arrived) {
        RaiseTriggered();
      }
    }

    private void CreateSteering() {
      var position = destination.GetPosition();
      // A missing owner counts as having no second SeekingItem.
      SeekingItem previous = Owner() == null ?
          null
          : (Owner().Second() as SeekingItem);
      if (previous == null) {
        var body = new Body(position, Size());
        var goal = new PhysicsGoal(ref body);
        goal.Target = nearRange;
        goal.Alignment =
            new ModedRange(
            0.97f, 1f,
              ModedRange.RangeMode.Inclusive
              );
        goal.MaxSpeed =
            new BoundedRange(
            0f, 1f);
        var facing = new FloatPair();
        facing.X = 30f;
        facing.Y = 0.1f;
        goal.MaxFacing = facing;
        steering = goal;
      } else {
        var body = new Body(position, Size());
        var goal = new PhysicsGoal(ref body);
        goal.Target = farRange;
        steering = goal;
      }
    }
  }
}
