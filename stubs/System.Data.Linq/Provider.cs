/*
 * Part of the LINQ to SQL stand-in (System.Data.Linq): the namespace System.Data.Linq.Provider, which
 * 004's Application.cs names in a using directive and uses nothing from. It holds no public types.
 */
namespace System.Data.Linq.Provider
{
    internal static class ProviderNamespace
    {
    }
}
