/*
 * An edge between two entities that carries optional collision callbacks. Notify passes each
 * callback the entity at the other end.
 */
using System;
namespace Geometry {
	public sealed class EntityLink:Edge<Entity> {
		public System.Action<Entity> SourceHandler;
		public System.Action<Entity> TargetHandler;
		internal EntityLink(Entity source,Entity target):base(source,target){}
		internal void Notify() {
			if(SourceHandler!=null){
				SourceHandler(Target);
			}
			if(TargetHandler!=null){
				TargetHandler(Source);
			}
		}
	}
}
