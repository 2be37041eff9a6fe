/*
 * Adapts a ModelRenderer to IActivatable, exposing the renderer as Status and reading its
 * IsEnabled flag at each call.
 */
namespace Game
{
    public sealed class RenderProxy : IActivatable
    {
        public readonly ModelRenderer owner;
        public RenderProxy(ModelRenderer owner, EntityEvents events)
        {
            this.owner = owner;
        }
        [RenderProperty]
        public IRenderable Status
        {
            get
            {
                return owner;
            }
        }
        public bool IsEnabled()
        {
            return owner.IsEnabled;
        }
    }
}
