/*
 * Three inheritance modes; ParentOnly is 0 and the default, and the others take 1 and 2.
 */
namespace IxneVia.BL.Interfaces.ODKv2
{
    public enum DocumentationInheritenceMode
    {
        ParentOnly = 0,
        FlattenHierarchy,
        Inherit
    }
}
