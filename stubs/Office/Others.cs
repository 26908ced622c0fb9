// Stand-in for the Excel, PowerPoint and Access object models (Microsoft.Office.Interop.Excel,
// .PowerPoint, .Access): the open document of each host, as far as the Office add-in uses it.
namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Workbook ActiveWorkbook { get; }
    }

    public interface Workbook
    {
        string FullName { get; }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface _Application
    {
        Presentation ActivePresentation { get; }
    }

    public interface Presentation
    {
        string FullName { get; }
    }
}

namespace Microsoft.Office.Interop.Access
{
    public interface _Application
    {
        CurrentProject CurrentProject { get; }
    }

    public interface CurrentProject
    {
        string FullName { get; }
    }
}
