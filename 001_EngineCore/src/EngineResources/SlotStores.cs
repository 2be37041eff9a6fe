namespace Geometry {
	public sealed class ClassSlotStore <T> : ObjectPool<T> where T : class{
		public ClassSlotStore(ushort capacity): base(capacity){}
		public void Release(ushort index){
			base.Release(index);
			Items [index] = default (T);
		}
	}
}
namespace Geometry {
	public sealed class StructSlotStore <T>:ObjectPool<T> where T : struct{
		public StructSlotStore(ushort capacity): base(capacity){}
		public ushort Add(ref T item){
			ushort slot = Acquire();
			Items [slot] = item;
			return slot;
		}
	}
}
namespace Geometry {
	public sealed class SlotItemStore <T>:ObjectPool<T> where T : ICategory{
		public SlotItemStore(ushort capacity): base(capacity){}
		public ushort Add2(T item){
			ushort slot = Acquire();
			Items [slot] = item;
			item.SetCategory(slot);
			return slot;
		}
		public void Remove(T item){
			ushort slot = item.GetCategory();
			Items [slot] = default (T);
			this.Release(slot);
			item.SetCategory(65535);
		}
		internal void Remove(ushort slot){
			Items [slot].SetCategory(65535);
			Items [slot] = default (T);
			this.Release(slot);
		}
	}
}
