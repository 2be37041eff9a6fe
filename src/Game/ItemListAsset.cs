/*
 * Root asset that LoadItemDefinitions reads; its Items array is registered one by one.
 */
namespace Game
{
    public sealed class ItemListAsset
    {
        public ItemDefinition[] Items;
    }
}
