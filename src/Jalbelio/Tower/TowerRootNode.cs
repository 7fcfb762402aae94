/*
 * Tower root navigation node, inheriting all behaviour from ApplicationRootNode.
 */
using Jalbelio.Navigation;

namespace Jalbelio.Tower {
    public class TowerRootNode : ApplicationRootNode {
        public TowerRootNode() { }
    }
}
