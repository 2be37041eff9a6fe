/*
 * Interfaces to read and write a uint id and a ushort category.
 */
namespace Geometry
{
    public interface IEntityId
    {
        uint GetId();
        
        void SetId(uint id);
    }

    public interface ICategory
    {
        ushort GetCategory();

        void SetCategory(ushort category);
    }
}
