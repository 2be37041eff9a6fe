/*
 * Static registries used to assemble unit definitions. Component types are bucketed into 13
 * dictionaries by the integer value of their Category and keyed by Label. Item definitions are
 * keyed by Key, and templates by name. Component types and item definitions must be registered
 * before BuildUnitDefinition runs, or its lookups throw. Every lookup uses a dictionary indexer,
 * so an unknown name throws KeyNotFoundException.
 */
using System.Collections.Generic;
using Geometry;

namespace Game
{
    public static class UnitFactory
    {
        /// <summary>
        /// Category values cast to int must fall in 0..12; anything else throws
        /// IndexOutOfRangeException in RegisterComponentType.
        /// </summary>
        private const int NumUnitComponentTypes = 13;
        private static Dictionary<string, IDescribable>[] UnitComponentTypes = new Dictionary<string, IDescribable>[NumUnitComponentTypes];
        private static Dictionary<string, ItemDefinition> itemDefinitions = new Dictionary<string, ItemDefinition>();
        private static Dictionary<string, FilterSet<Binding>> templates = new Dictionary<string, FilterSet<Binding>>();
        static UnitFactory()
        {
            for (int i = 0; i < NumUnitComponentTypes; i++)
            {
                UnitComponentTypes[i] = new Dictionary<string, IDescribable>();
            }
        }

        public static void RegisterComponentType(IDescribable componentType)
        {
            // Dictionary.Add throws on a second component with the same label in the same
            // category; equal labels in different categories are fine.
            UnitComponentTypes[(int)componentType.Category()].Add(componentType.Label(), componentType);
        }

        public static void RegisterTemplate(
            string name,
            ref FilterSet<Binding> template)
        {
            // The ref parameter is only read; a duplicate name throws ArgumentException.
            templates.Add(name, template);
        }

        public static void LoadItemDefinitions(ContentContext context, string assetName)
        {
            ItemListAsset asset = context.Content.Load<ItemListAsset>(assetName);
            ItemDefinition[] items = asset.Items;
            for (int i = 0; i < items.Length; i++)
            {
                ItemDefinition item = items[i];
                // A second item with the same Key throws ArgumentException, leaving the items
                // before it registered.
                itemDefinitions.Add(item.Key, item);
            }
        }

        public static ITarget GetModel(string name)
        {
            // Each getter reads one fixed AbilityKind bucket, so a component is found only if its
            // Category matches; a wrong runtime type throws InvalidCastException.
            return (ITarget)UnitComponentTypes[(int)AbilityKind.Ice][name];
        }

        public static ICaster GetVehicle(string name)
        {
            return (ICaster)UnitComponentTypes[(int)AbilityKind.Lightning][name];
        }

        public static IDamageable GetHealth(string name)
        {
            return (IDamageable)UnitComponentTypes[(int)AbilityKind.Wind][name];
        }

        public static FilterSet<Binding> GetTemplate(string name)
        {
            return templates[name];
        }

        public static IItemSource GetAttacks(string name)
        {
            return (IItemSource)UnitComponentTypes[(int)AbilityKind.Arcane][name];
        }

        public static MoverFactory GetMover(string name)
        {
            return (MoverFactory)UnitComponentTypes[(int)AbilityKind.Magic][name];
        }

        public static Interaction GetBody(string name)
        {
            return (Interaction)UnitComponentTypes[(int)AbilityKind.Heal][name];
        }

        /// <summary>
        /// For example, an item with only SpriteKey set yields a scene whose Model comes from
        /// GetModel(SpriteKey), while Damage, Mover, Vehicle, Motion and Attacks are all null.
        /// </summary>
        public static SpatialScene BuildUnitDefinition(string name)
        {
            SpatialScene scene = new SpatialScene();
            ItemDefinition item = itemDefinitions[name];
            scene.Model = item.SpriteKey != null ? GetModel(item.SpriteKey) : null;
            scene.Damage = item.AnimationKey != null ? GetHealth(item.AnimationKey) : null;
            scene.SetMover(item.ParticleKey != null ? GetMover(item.ParticleKey) : null);
            scene.Vehicle = item.SoundKey != null ? GetVehicle(item.SoundKey) : null;
            scene.Motion = item.ShaderKey != null ? GetBody(item.ShaderKey) : null;
            scene.Attacks = item.ScriptKey != null ? GetAttacks(item.ScriptKey) : null;
            return scene;
        }
    }
}
