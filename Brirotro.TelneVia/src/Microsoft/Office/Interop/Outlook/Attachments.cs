using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    // Summary:
    //     An Attachments object represents the collection of Attachment objects associated
    //     with an item.
    [TypeIdentifier]
    [ComImport]
    [Guid("0006303C-0000-0000-C000-000000000046")]
    public interface Attachments : IEnumerable
    {
        //
        // Summary:
        //     Returns a Long value representing the number of objects in the collection.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     An error was returned by Microsoft Office Outlook. Errors returned by Outlook
        //     when a user performs operations in the Outlook user interface are listed in
        //     http://msdn2.microsoft.com/en-us/library/bb176413.aspx. Errors returned by
        //     Outlook when producing solutions through the Microsoft Outlook object model
        //     are listed in http://msdn2.microsoft.com/en-us/library/bb267944.aspx.
        [DispId(80)]
        int Count
        {
            // Outlook collections are indexed from 1, so Count is also the last valid index. With
            // Count 3, the valid indexes are 1, 2 and 3. Count 0 means the item has no
            // attachments, and then there is no valid index.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(80)]
            get;
        }
        //
        // Summary:
        //     Required. Long.
        [DispId(0)]
        Attachment this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
        {
            // DispId 0 makes this the default member of the collection. Index is an object
            // marshalled as a VARIANT, so an int position can be passed as it is. Positions start
            // at 1, not 0, and must not go past Count.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        // Summary:
        //     Adds an attachment to an Item or Recipient object.
        //
        // Parameters:
        //   Source:
        //     Required. An object that represents the source of the new Attachment object.
        //     This can be either a String specifying the pathname of the file to be attached
        //     to the item, or an Item object that specifies the item to be embedded in the
        //     item.
        //
        //   Type:
        //     Optional. Specifies the type of attachment represented by the Attachment object.
        //
        //   Position:
        //     Optional. A Long value specifying the position in the text of the message where
        //     the attachment appears.
        //
        //   DisplayName:
        //     Optional. The display name of the attachment.
        //
        // Returns:
        //     An Attachment object.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     An error was returned by Microsoft Office Outlook. Errors returned by Outlook
        //     when a user performs operations in the Outlook user interface are listed in
        //     http://msdn2.microsoft.com/en-us/library/bb176413.aspx. Errors returned by
        //     Outlook when producing solutions through the Microsoft Outlook object model
        //     are listed in http://msdn2.microsoft.com/en-us/library/bb267944.aspx.
        [DispId(101)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Attachment Add([In][MarshalAs(UnmanagedType.Struct)] object Source, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Position, [In][Optional][MarshalAs(UnmanagedType.Struct)] object DisplayName);
    }
}
