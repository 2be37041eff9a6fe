/*
 * Manages one layer of entities. A sweep-and-prune broad phase reports overlapping pairs, and a
 * pair becomes an EntityLink edge in the relation graph when both entities accept each other and
 * at least one supplies a handler. On each physics update of the owned scene node, the broad phase
 * first processes its pending updates and then every stored link is notified. Each instance
 * registers itself in a shared pool, so a layer can be referred to by a ushort slot.
 */
using System;
namespace Geometry {
	public sealed class EntityLinks {
		public static ClassSlotStore<EntityLinks> Pool=new ClassSlotStore<EntityLinks>(1);
		private ushort slot;
		private SweepAndPrune broadPhase;
		private SceneNode node;
		private RelationGraph<Entity> links;
		public EntityLinks(UpdateScheduler scheduler) {
			this.node=new SceneNode (scheduler);
			this.broadPhase=new SweepAndPrune();
			this.links=new RelationGraph<Entity>();
			this.node.PhysicsUpdate+=new SceneNode .NodeHandler(this.OnPhysicsUpdate);
			this.broadPhase.PairAdded+=new System.Action<Entity,Entity>(this.OnPairAdded);
			this.broadPhase.PairRemoved+=new System.Action<Entity,Entity>(this.OnPairRemoved);
			this.slot=Pool .Add(this);
		}
		/// <summary>
		/// Maps null to the invalid index, and FromSlot maps that index back to null.
		/// </summary>
		internal static ushort SlotOf(EntityLinks layer){
			if(layer!=null){
				return layer.slot;
			}
			return IndexPool2.InvalidIndex;
		}
		internal static EntityLinks FromSlot(ushort slot){
			if(slot==IndexPool2.InvalidIndex){
				return null;
			}
			return Pool .items [slot];
		}
		private void OnPairRemoved(Entity first,Entity second){
			this.links.TryRemoveEdge(first,second);
		}
		private void OnPairAdded(Entity first,Entity second){
			this.TryLink(first,second);
		}
		private void OnPhysicsUpdate(SceneNode sender){
			this.broadPhase.ProcessPendingUpdates();
			this.NotifyLinks();
		}
		public void Link(Entity entity){
			// Only an entity with no layer key can be linked.
			Guard.ThrowIfNotNull (entity.LayerKey);
			entity.LayerKey=this;
			entity.RaiseLayerKeyChanged();
			this.broadPhase.AddProxy(entity);
		}
		public void Unlink(Entity entity){
			Guard.Require (this.Equals(entity.LayerKey));
			entity.LayerKey=null;
			entity.RaiseLayerKeyChanged();
			this.broadPhase.QueueProxyRemoval(entity);
		}
		private void TryLink(Entity first,Entity second){
			if(first.CanCollideWith (second)){
				if(second.CanCollideWith (first)){
					System.Action<Entity> firstHandler=first.GetCollisionHandler (second,null);
					// The second entity is asked for its handler while given the first entity's
					// handler. No link is made if both handlers are null.
					System.Action<Entity> secondHandler=second.GetCollisionHandler (first,firstHandler);
					if(firstHandler!=null||secondHandler!=null){
						EntityLink link=new EntityLink(first,second);
						link.SourceHandler=first.GetCollisionHandler (second,null);
						link.TargetHandler=second.GetCollisionHandler (first,link.SourceHandler);
						this.links.AddEdge(link);
					}
				}
			}
		}
		private void NotifyLinks(){
			foreach(Edge<Entity> edge in this.links.Edges){
				EntityLink link=(EntityLink)edge;
				link.Notify();
			}
		}
	}
}
