using System;
namespace Geometry {
	public sealed class EntityLink:Edge<Entity> {
		public System.Action<Entity> Linked;
		public System.Action<Entity> Unlinked;
		internal EntityLink(Entity source,Entity target):base(source,target){}
		internal void Notify() {
			if(Linked!=null){
				Linked(Target);
			}
			if(Unlinked!=null){
				Unlinked(Source);
			}
		}
	}
}
