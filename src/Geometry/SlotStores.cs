/*
 * Provides three pools over IndexedPool2 that hand out ushort slots. One holds classes and doubles
 * its arrays when full, one stores structs by copy, and one holds items that record their own slot
 * through SetCategory.
 */
namespace Geometry {
	public sealed class ClassSlotStore <T> : IndexedPool2<T> where T : class{
		public ClassSlotStore(ushort capacity): base(capacity){}
		// Grows when full (EntityLinks makes its pool of layers with capacity 1 and takes more layers).
		public new ushort Add(T item){
			if (freeCount == items.Length){
				int length = items.Length, grown = length * 2;
				System.Array.Resize(ref items, grown);
				System.Array.Resize(ref freeIndices, grown);
				System.Array.Resize(ref SlotIndices, grown);
				System.Array.Resize(ref slotByIndex, grown);
				// When growing, for example from 1 to 2, each new slot from the old length upward
				// is listed as free and its mappings are set to InvalidIndex.
				for (int i = length; i < grown; ++i){
					freeIndices[i] = (ushort)i;
					SlotIndices[i] = slotByIndex[i] = InvalidIndex;
				}
			}
			return base.Add(item);
		}
		public void Release(ushort index){
			base.Release(index);
			// Clears the slot after release so the pool no longer holds a reference to the item.
			items [index] = default (T);
		}
	}
}
namespace Geometry {
	public sealed class StructSlotStore <T>:IndexedPool2<T> where T : struct{
		public StructSlotStore(ushort capacity): base(capacity){}
		public ushort Add(ref T item){
			ushort slot = Acquire();
			items [slot] = item;
			return slot;
		}
	}
}
namespace Geometry {
	public sealed class SlotItemStore <T>:IndexedPool2<T> where T : ICategory{
		public SlotItemStore(ushort capacity): base(capacity){}
		public new ushort Add(T item){
			ushort slot = Acquire();
			items [slot] = item;
			item.SetCategory(slot);
			return slot;
		}
		/// <summary>
		/// Reads the slot the item stored, then resets the item's slot to InvalidIndex.
		/// </summary>
		public void Remove(T item){
			ushort slot = item.GetCategory();
			items [slot] = default (T);
			this.Release(slot);
			item.SetCategory(InvalidIndex);
		}
		internal void Remove(ushort slot){
			items [slot].SetCategory(InvalidIndex);
			items [slot] = default (T);
			this.Release(slot);
		}
	}
}
