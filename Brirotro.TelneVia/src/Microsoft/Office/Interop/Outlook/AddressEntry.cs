using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    // Summary:
    //     Represents an address book or an alias for an Outlook item.
    [TypeIdentifier]
    [ComImport]
    [Guid("0006304B-0000-0000-C000-000000000046")]
    public interface AddressEntry
    {
        // Summary:
        //     Returns a string that represents an e-mail address or other identifying string
        //     for the address book entry.
        [DispId(12291)]
        string Address
        {
            // InternalCall means the runtime supplies the body through COM. The Guid on the
            // interface, not its name, lets [TypeIdentifier] match it to Outlook's own type. BStr
            // makes the string cross as a COM BSTR.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12291)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter carries the same DispId as the getter because both belong to one COM
            // property. [In] marshals the value one way only.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12291)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        //
        // Summary:
        //     Returns an Outlook Address List.
        [DispId(772)]
        AddressEntries Members
        {
            // Members has no setter, so assigning it does not compile.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(772)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        //
        // Summary:
        //     Returns or sets a String that indicates the alias for the owner of the address
        //     book. Read/write.
        [DispId(12289)]
        string Name
        {
            // Name follows the same BSTR get and set pattern as Address, under DispId 12289.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12289)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12289)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        //
        // Summary:
        //     Returns a string that represents an Outlook object type.
        [DispId(12290)]
        string Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12290)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12290)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        // Summary:
        //     Returns the Exchange user that belongs to this address entry.
        [DispId(64241)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ExchangeUser GetExchangeUser();

        // Summary:
        //     Returns the address entry’s user type. Read-only.
        [DispId(64242)]
        OlAddressEntryUserType AddressEntryUserType
        {
            // There is no MarshalAs here because the enum crosses as its integer value.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64242)]
            get;
        }
        //
        // Summary:
        //     Returns the property accessor of the address entry.
        [DispId(64253)]
        PropertyAccessor PropertyAccessor
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64253)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
