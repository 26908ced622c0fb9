using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    // Summary:
    //     The event handler that runs when an Item is replied to all.
    //
    // Parameters:
    //   Response:
    //     Required. Dispatch. Represents a new Item. It represents the item that will
    //     be shown right after the Reply All() method is called.
    //
    //   Cancel:
    //     Required. Boolean. By default, set to False. Set to True to cancel the Reply
    //     All() method.
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_ReplyAllEventHandler")]
    public delegate void ItemEvents_10_ReplyAllEventHandler([In][MarshalAs(UnmanagedType.IDispatch)] object Response, [In][Out] ref bool Cancel);
}
