/*
 * Abstract pairing of a source and a target Binding, each held through an Attachment; LinkRegistry
 * tracks its registration through RegistrySlot.
 */
namespace Game
{
    public abstract class EntityLink
    {
        public Attachment SourceRef;

        public Attachment TargetRef;

        public ushort SlotIndex;

        /// <summary>
        /// ushort.MaxValue marks a link that LinkRegistry does not currently hold; Link and Unlink
        /// and the sweep keep this field in step.
        /// </summary>
        public ushort RegistrySlot = ushort.MaxValue;

        public EntityLink(Binding source, Binding target)
        {
            this.SourceRef = new Attachment(source);
            this.TargetRef = new Attachment(target);
        }

        public virtual bool IsLinked()
        {
            return this.SourceRef.Target != null && 
                this.TargetRef.Target != null;
        }
    }
}
