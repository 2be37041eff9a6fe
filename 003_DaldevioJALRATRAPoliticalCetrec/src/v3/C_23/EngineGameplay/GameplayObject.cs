namespace Game
{
    public abstract class TimedBody
    {
        private IQueryFilter time;
        public Dimensions state;

        protected TimedBody(long ticks, ref Dimensions state)
        {
            this.time = new IQueryFilter(ticks);
            this.state = state;
        }

        public IQueryFilter GetTime()
        {
            return this.time;
        }
    }
}
