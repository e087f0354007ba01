/*
 * A module initializer registers two lookups with the WinRT COM wrapping support, and both key on
 * the managed type. The first maps the type to the COM interface entries (an IID and a vtable
 * pointer) that the object exposes when handed to native code. The second maps the same type to
 * the WinRT runtime class name reported for it. Both match on Type.ToString(), so each case string
 * must equal the runtime type name exactly, generic arguments in backtick-and-bracket form
 * included, and any other type gets null.
 */
namespace WinRT.ZalsaNoGenericHelpers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;

    internal static class GlobalVtableLookup
    {
        /// <summary>
        /// Runs once, before other code in this module uses its types, so both lookups are
        /// registered before any later call can depend on them.
        /// </summary>
        [ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }
	    
	    /// <summary>
	    /// A null result means this lookup has no entries for the type. The cases here must stay in
	    /// step with LookupRuntimeClassName below.
	    /// </summary>
	    private static ComWrappers.ComInterfaceEntry[] LookupVtableEntries(Type type)
        {
	        var typeName = type.ToString();

            switch(typeName)
            {
                case "System.Text.Json.Nodes.JsonArray":
                    // Reading Initialized forces the static field of IEnumerable_object, and with
                    // it that class's Init(), to run before these entries are handed out. The
                    // discard variable exists only for this side effect.
                    var _1 = IEnumerable_object.Initialized;

                    // The generic IEnumerable<object> entry comes first and the non-generic
                    // IEnumerable entry follows it.
                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.Collections.Generic.IEnumerableMethods<object>.IID, Vtable = ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.Collections.IEnumerableMethods.IID, Vtable = ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                // The collection holds JsonNode items but is exposed with object as its element
                // type. It needs both the read-only list helper and the enumerable helper
                // initialized, because it reports four interfaces.
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Text.Json.Nodes.JsonNode]":
                    var _2 = IReadOnlyList_object.Initialized;

                    var _3 = IEnumerable_object.Initialized;

                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID, Vtable = ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.Collections.Generic.IEnumerableMethods<object>.IID, Vtable = ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.Collections.IListMethods.IID, Vtable = ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.Collections.IEnumerableMethods.IID, Vtable = ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr }
                    };
                // The enumerator adapter is exposed as the generic enumerator plus IDisposable,
                // after the enumerator helper has been forced to initialize.
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Object]":
                    var _4 = IEnumerator_object.Initialized;

                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID, Vtable = ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.IDisposableMethods.IID, Vtable = ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                // A MemoryStream is exposed only through IDisposable, which pairs with the
                // IClosable class name returned for it below.
                case "System.IO.MemoryStream":
                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.IDisposableMethods.IID, Vtable = ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                // The service provider reports both IServiceProvider and IDisposable, and neither
                // of them needs a helper initialized first.
                case "Microsoft.Extensions.DependencyInjection.ServiceProvider":
                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.IServiceProviderMethods.IID, Vtable = ABI.System.IServiceProviderMethods.AbiToProjectionVftablePtr },
                        new ComWrappers.ComInterfaceEntry { IID = ABI.System.IDisposableMethods.IID, Vtable = ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };

                default:
                    return null;
            }
        }
	    
	    /// <summary>
	    /// Names use WinRT angle-bracket syntax, while the case labels use the .NET type-name
	    /// syntax, so the same generic appears in two forms.
	    /// </summary>
	    private static string LookupRuntimeClassName(Type type)
        {
	        var typeName = type.ToString();

            switch(typeName)
            {
                case "System.Text.Json.Nodes.JsonArray":
                    // A JsonArray reports IIterable`1<Object>, which matches the generic
                    // IEnumerable<object> entry listed first for it above.
                    return "Windows.Foundation.Collections.IIterable`1<Object>";
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Text.Json.Nodes.JsonNode]":
                    return "Windows.Foundation.Collections.IVectorView`1<Object>";
                case "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Object]":
                    return "Windows.Foundation.Collections.IIterator`1<Object>";
                case "System.IO.MemoryStream":
                    return "Windows.Foundation.IClosable";
                case "Microsoft.Extensions.DependencyInjection.ServiceProvider":
                    return "Microsoft.UI.Xaml.IXamlServiceProvider";

                default:
                    return null;
            }
        }
    }
}
