// Stand-in for Grasshopper, written for the DORLATO and LanvaRio plug-ins: namespaces the plug-ins
// only import, each with one empty type named as Grasshopper names one there. (The namespaces
// Grasshopper and GH_IO, also only imported, exist through these.)
namespace Grasshopper.Kernel.Types
{
    public class GH_Number
    {
    }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    public class GH_AddObjectAction
    {
    }
}

namespace GH_IO.Serialization
{
    public class GH_Archive
    {
    }
}
