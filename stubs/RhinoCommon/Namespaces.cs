// Stand-in for Rhino's RhinoCommon, written for these plug-ins: the namespaces the files only import.
namespace Rhino.Display
{
    public class DisplayPipeline
    {
    }
}

namespace Rhino.Commands
{
    public class Command
    {
    }
}
