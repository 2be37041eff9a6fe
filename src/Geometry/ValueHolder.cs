namespace Geometry {
    /// <summary>
    /// A reference wrapper around a value.
    /// </summary>
    public sealed class ValueHolder <A> {
        /// <summary>
        /// Holds default(A) until assigned; as a field, it can be passed by ref.
        /// </summary>
        public A Value;
    }
}
