// Part of the stand-in for the Office interop assemblies, written for this project: the one shared
// Office type the commands use (Microsoft.Office.Core).
namespace Microsoft.Office.Core
{
    /// <summary>Office's three-state flag, as PowerPoint takes it.</summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }
}
