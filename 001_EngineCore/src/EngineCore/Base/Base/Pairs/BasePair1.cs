namespace Geometry
{
    public class ScopedPair<A, T1, T2, T3>
    {
        private ActionSequence<A, T1, T2> property1;
        private T3 property2;



        public ScopedPair(ActionSequence<A, T1, T2> property1,
            T3 property2)
        {
            this.property1 = property1;
            this.property2 = property2;
        }



        public ActionSequence<A, T1, T2> Scope()
        {
            return property1;
        }

        public T3 Value()
        {
            return property2;
        }
    }
}
