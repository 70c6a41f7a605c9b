// Stand-in for Rhino's RhinoCommon, written for these plug-ins: RhinoApp and the one RhinoDoc of the process,
// which keeps what is added to it.
using System;
using Rhino.DocObjects;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public double ModelAbsoluteTolerance => 0.001;
        public ObjectTable Objects { get; } = new ObjectTable();
        public LayerTable Layers { get; } = new LayerTable();
    }
}
