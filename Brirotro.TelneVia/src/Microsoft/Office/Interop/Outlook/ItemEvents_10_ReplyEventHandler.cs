using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    // Summary:
    //     The event handler that runs when an Item is replied to.
    //
    // Parameters:
    //   Response:
    //     Required. Dispatch. The new item object that will be shown right after the
    //     Reply() method is called.
    //
    //   Cancel:
    //     Required. Boolean. By default, set to False. Set to True to cancel the Reply()
    //     method.
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_ReplyEventHandler")]
    public delegate void ItemEvents_10_ReplyEventHandler([In][MarshalAs(UnmanagedType.IDispatch)] object Response, [In][Out] ref bool Cancel);
}
