namespace Game
{
    /// <summary>
    /// A unit's role (its Binding.Sequence): the privileges it carries, which sensors and moving bodies check.
    /// </summary>
    public sealed class Role
    {
        /// <summary>
        /// Set once at construction. GetPrivileges returns this same instance.
        /// </summary>
        private readonly IOrderable privileges;

        public Role(IOrderable privileges)
        {
            this.privileges = privileges;
        }

        public IOrderable GetPrivileges()
        {
            return privileges;
        }
    }
}
