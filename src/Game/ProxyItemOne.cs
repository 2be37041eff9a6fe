/*
 * Concrete ProxyItem that adds nothing beyond the base constructor.
 */
using Game;

namespace Game {

  public sealed class ProxyItemOne : ProxyItem {
    public ProxyItemOne(ObservedTargetList targets) : base(targets) {
    }
  }
}
