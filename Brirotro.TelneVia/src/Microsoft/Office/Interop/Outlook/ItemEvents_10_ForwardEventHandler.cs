using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    // Summary:
    //     The event handler that runs when an Item is forwarded.
    //
    // Parameters:
    //   Forward:
    //     Required. Dispatch. The new item object that will be shown after the Forward()
    //     method is called.
    //
    //   Cancel:
    //     Required. Boolean. By default, set to False. Set to True to cancel the Forward()
    //     method.
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_ForwardEventHandler")]
    public delegate void ItemEvents_10_ForwardEventHandler([In][MarshalAs(UnmanagedType.IDispatch)] object Forward, [In][Out] ref bool Cancel);
}
