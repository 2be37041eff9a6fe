/*
 * Pairs an ActionSequence with a T3 value that cannot be changed after construction, and Scope and
 * Value return both exactly as passed, without checks.
 */
namespace Geometry
{
    public class ScopedPair<A, T1, T2, T3>
    {
        private ActionSequence<A, T1, T2> sequence;
        private T3 value;



        public ScopedPair(ActionSequence<A, T1, T2> sequence,
            T3 value)
        {
            this.sequence = sequence;
            this.value = value;
        }



        public ActionSequence<A, T1, T2> Scope()
        {
            return sequence;
        }

        public T3 Value()
        {
            return value;
        }
    }
}
