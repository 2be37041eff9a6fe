/*
 * Concrete ProxyItem with no added behavior; it only forwards the target list.
 */
using Game;

namespace Game {

  public sealed class ProxyItemTwo : ProxyItem {
    public ProxyItemTwo(ObservedTargetList targets) : base(targets) {
    }
  }
}
