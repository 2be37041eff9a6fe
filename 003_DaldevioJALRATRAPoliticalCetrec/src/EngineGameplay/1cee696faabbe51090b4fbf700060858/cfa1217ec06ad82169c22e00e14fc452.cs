using System.Collections.Generic;
using Geometry;

namespace Game
{
    public static class UnitFactory
    {
        private const int NumUnitComponentTypes = 13;
        private static Dictionary<string, IDescribable>[] UnitComponentTypes = new Dictionary<string, IDescribable>[NumUnitComponentTypes];
        private static Dictionary<string, ItemDefinition> itemDefinitions = new Dictionary<string, ItemDefinition>();
        private static Dictionary<string, FilterSet<Binding>> templates = new Dictionary<string, FilterSet<Binding>>();
        static UnitFactory()
        {
            for (int i = 0; i < NumUnitComponentTypes; i++)
            {
                Dictionary<string, IDescribable> types = new Dictionary<string, IDescribable>();
                UnitComponentTypes[i] = types;
            }
        }

        public static void RegisterComponentType(IDescribable componentType)
        {
            UnitComponentTypes[(int)componentType.Category()].Add(componentType.Label(), componentType);
        }

        public static void RegisterTemplate(
            string name,
            ref FilterSet<Binding> template)
        {
            templates.Add(name, template);
        }

        public static void LoadItemDefinitions(ContentContext context, string assetName)
        {
            ItemListAsset asset = context.Content.Load<ItemListAsset>(assetName);
            ItemDefinition[] items = asset.Items;
            for (int i = 0; i < items.Length; i++)
            {
                ItemDefinition item = items[i];
                itemDefinitions.Add(item.Key, item);
            }
        }

        public static ITarget GetSprite(string name)
        {
            return (ITarget)UnitComponentTypes[1][name];
        }

        public static ICaster GetSound(string name)
        {
            return (ICaster)UnitComponentTypes[2][name];
        }

        public static IDamageable GetAnimation(string name)
        {
            return (IDamageable)UnitComponentTypes[6][name];
        }

        public static FilterSet<Binding> GetTemplate(string name)
        {
            return templates[name];
        }

        public static IItemSource GetScript(string name)
        {
            return (IItemSource)UnitComponentTypes[9][name];
        }

        public static MoverFactory GetParticle(string name)
        {
            return (MoverFactory)UnitComponentTypes[10][name];
        }

        public static Interaction GetShader(string name)
        {
            return (Interaction)UnitComponentTypes[11][name];
        }

        public static SpatialScene BuildUnitDefinition(string name)
        {
            SpatialScene scene = new SpatialScene();
            ItemDefinition item = itemDefinitions[name];
            scene.Owner = item.SpriteKey != null ? GetSprite(item.SpriteKey) : null;
            scene.Damage = item.AnimationKey != null ? GetAnimation(item.AnimationKey) : null;
            scene.SetFilter(item.ParticleKey != null ? GetParticle(item.ParticleKey) : null);
            scene.NarrowPhase = item.SoundKey != null ? GetSound(item.SoundKey) : null;
            scene.Motion = item.ShaderKey != null ? GetShader(item.ShaderKey) : null;
            scene.Cooldown = item.ScriptKey != null ? GetScript(item.ScriptKey) : null;
            return scene;
        }
    }
}
