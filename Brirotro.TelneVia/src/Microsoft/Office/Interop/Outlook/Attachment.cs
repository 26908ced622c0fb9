using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    //
    // Summary:
    //     An Attachment object represents the data attached to a mail item.
    //
    // Remarks:
    //     You can create instances of Attachment through interaction with the Attachments
    //     collection.
    [TypeIdentifier]
    [ComImport]
    [Guid("00063007-0000-0000-C000-000000000046")]
    public interface Attachment
    {
        //
        // Summary:
        //     Description Returns or sets a String that represents the display name for the
        //     attachment.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     An error was returned by Outlook. Errors returned by Outlook when a user performs
        //     operations in the Outlook user interface are listed in http://msdn2.microsoft.com/en-us/library/bb176413.aspx.
        //     Errors returned by Outlook when producing solutions through the Microsoft Outlook
        //     object model are listed in http://msdn2.microsoft.com/en-us/library/bb267944.aspx.
        [DispId(12289)]
        string DisplayName
        {
            // DisplayName is read and written as a BSTR. It is a separate property from FileName
            // below, with its own DispId.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12289)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // Writes go back to Outlook under the same DispId 12289 as the getter, and [In]
            // marshals the value one way only.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12289)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        // Summary:
        //     Returns a String that represents the base file name, not including any path.
        //     Read-only.
        [DispId(14084)]
        string FileName
        {
            // FileName has only a getter, so code cannot change the base file name through this
            // interface.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14084)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        //
        // Summary:
        //     Returns an OlAttachmentType value that represents the attachment type.
        [DispId(14085)]
        OlAttachmentType Type
        {
            // The enum comes back as its integer value, so it needs no MarshalAs.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14085)]
            get;
        }

        // Summary:
        //     Deletes the attachment.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     An error was returned by Outlook. Errors returned by Outlook when a user performs
        //     operations in the Outlook user interface are listed in http://msdn2.microsoft.com/en-us/library/bb176413.aspx.
        //     Errors returned by Outlook when producing solutions through the Microsoft Outlook
        //     object model are listed in http://msdn2.microsoft.com/en-us/library/bb267944.aspx.
        [DispId(105)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();
        //
        // Summary:
        //     Saves the attachment to a file location.
        //
        // Parameters:
        //   Path:
        //     Required.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     An error was returned by Outlook. Errors returned by Outlook when a user performs
        //     operations in the Outlook user interface are listed in http://msdn2.microsoft.com/en-us/library/bb176413.aspx.
        //     Errors returned by Outlook when producing solutions through the Microsoft Outlook
        //     object model are listed in http://msdn2.microsoft.com/en-us/library/bb267944.aspx.
        [DispId(104)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SaveAsFile([In][MarshalAs(UnmanagedType.BStr)] string Path);
        //
        // Summary:
        //     Returns the property accessor of the attachment.
        [DispId(64253)]
        PropertyAccessor PropertyAccessor
        {
            // The return is marshalled as a COM interface, so callers get an Outlook object and
            // not plain managed data.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64253)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        //
        // Summary:
        //     Returns the size of the attachment.
        [DispId(64489)]
        int Size
        {
            // Size is a 32-bit int, so the largest value it can report is 2,147,483,647.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64489)]
            get;
        }
    }
}
