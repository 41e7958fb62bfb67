/*
 * Declares a dual COM interface, identified by its Guid attribute, whose read-only properties and
 * methods can be called through either the vtable or IDispatch; nothing here implements them.
 */
using System;
using System.Runtime.InteropServices;


namespace ElreVan.Policy.Utilities
{
    [Guid("5BB11929-AFD1-11d2-9CB9-0000F87A369E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IADsADSystemInfo
    {
        string UserName { get; }
        string ComputerName { get; }
        string SiteName { get; }
        string DomainShortName { get; }
        string DomainDNSName { get; }
        string ForestDNSName { get; }
        string PDCRoleOwner { get; }
        string SchemaRoleOwner { get; }
        bool IsNativeMode { get; }
        string GetAnyDCName();
        string GetDCSiteName(string szServer);
        object GetTrees();
        void RefreshSchemaCache();
    }
}
