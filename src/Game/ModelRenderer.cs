/*
 * Keeps a Model plus two textures: the primary texture is exposed as Diffuse and the secondary as
 * Normal. Render wraps the renderer in a RenderProxy, which reports its enabled state when asked.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public sealed class ModelRenderer : IRenderable
    {
        [EditorOnly]
        public bool IsEnabled = false;
        public Texture PrimaryTexture;
        public Texture SecondaryTexture;
        private Model model;
        public ModelRenderer(bool isEnabled, Model model)
        {
            this.IsEnabled = isEnabled;
            this.model = model;
        }
        public Texture Diffuse
        {
            get
            {
                return PrimaryTexture;
            }
        }
        public void SetPrimaryTexture(Texture texture)
        {
            this.PrimaryTexture = texture;
        }
        public Texture Normal
        {
            get
            {
                return SecondaryTexture;
            }
        }
        public void SetSecondaryTexture(Texture texture)
        {
            this.SecondaryTexture = texture;
        }

        /// <summary>
        /// Each call allocates a new proxy that holds this renderer by reference, so later texture
        /// or IsEnabled changes show through it.
        /// </summary>
        public IActivatable Render(EntityEvents events)
        {
            return new RenderProxy(this, events);
        }

        public Model Mesh => model;

    }
}
