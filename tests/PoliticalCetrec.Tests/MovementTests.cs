using Game;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace PoliticalCetrec.Tests
{
    // Movement and steering (issue 8). The unit-body, thrust, steering, planner, turret, wiring and query tests
    // join with the gameplay's unit files (Binding), which are still off the build.
    public class MovementTests
    {
        [Fact]
        public void AimControllerSetsItsModeAndTurnsAMatrix()
        {
            var unit = new SceneNode(new UpdateScheduler());
            var aim = new AimController(unit);
            var matrix = Matrix.Identity;

            aim.ApplyRotation(ref matrix);
            Assert.Equal(Matrix.Identity, matrix);
            unit.Find(AimController.AimTransition).Raise(unit, null);
            unit.Find(AimController.LockTransition).Raise(unit, null);
            aim.ApplyRotation(ref matrix);
            Assert.Equal(AimController.AimInfo.AimMode.Aiming, aim.state.Mode);
            Assert.True(aim.state.IsLocked);
            Assert.Equal(Matrix.CreateRotationY(0.06f).M13, matrix.M13, 5);
            unit.Find(AimController.FireTransition).Raise(unit, null);
            aim.ApplyRotation(ref matrix);
            Assert.Equal(0f, matrix.M13, 5);
        }
    }
}
