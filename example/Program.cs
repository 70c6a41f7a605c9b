// The host example: does Grasshopper's part for a plug-in. Loads the plug-in assembly, lists its
// assembly info and components, or places one component, feeds its inputs, solves it and prints
// its outputs, its message and what the solve added to the document.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace GrasshopperHost
{
    static class Program
    {
        /// <summary>
        /// Invariant culture keeps parsing and printing the same on every machine: "1.5" is read as
        /// one and a half even where the local decimal mark is a comma.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Exit codes: 2 when no arguments are given, 1 from Fail for any error, 0 otherwise,
        /// including a solve that only set a failure Message.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: GrasshopperHost PLUGIN [COMPONENT [INPUT=VALUE]...]");
                return 2;
            }
            try
            {
                // Like Grasshopper, find what the plug-in references next to it (e.g. its resource reader).
                string dir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                {
                    string file = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                    return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                };
                // Abstract types are skipped because Activator cannot create them. Every component
                // is then constructed, even when only one will be solved, and a component type
                // without a public parameterless constructor throws here and ends in Fail.
                Type[] types = Assembly.LoadFrom(args[0]).GetTypes().Where(t => !t.IsAbstract).ToArray();
                var components = types.Where(t => typeof(GH_Component).IsAssignableFrom(t))
                    .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
                // With only the plug-in path given, nothing is solved: assembly info, then each
                // component with its parameters, is printed.
                if (args.Length == 1)
                {
                    foreach (Type t in types.Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)))
                    {
                        var info = (GH_AssemblyInfo)Activator.CreateInstance(t);
                        Console.WriteLine("Assembly {0}, id {1}", info.Name, info.Id);
                        Console.WriteLine("  description: {0}", info.Description);
                        Console.WriteLine("  author: {0}", info.AuthorName);
                    }
                    foreach (GH_Component c in components)
                    {
                        List(c);
                    }
                    return 0;
                }
                // Matches the display name or the nickname; if several components share it, the
                // first in the assembly's type order wins.
                GH_Component component = components.FirstOrDefault(c => c.Name == args[1] || c.NickName == args[1]);
                if (component == null)
                {
                    return Fail("unknown component: " + args[1]);
                }
                // Each argument is split at its first '=', so "Text=a=b" gives key "Text" and
                // value "a=b". Naming the same input again adds a second item, which is how a list
                // input gets several values.
                foreach (string arg in args.Skip(2))
                {
                    int eq = arg.IndexOf('=');
                    string key = eq < 0 ? arg : arg.Substring(0, eq);
                    GH_Param input = component.Params.Input.FirstOrDefault(p => p.Name == key || p.NickName == key);
                    if (eq < 0 || input == null)
                    {
                        // A missing '=' is reported before an unknown name, since without '=' the
                        // whole argument is taken as the key.
                        return Fail(eq < 0 ? "expected INPUT=VALUE: " + arg : "unknown input of " + component.Name + ": " + key);
                    }
                    try
                    {
                        // Parse throws FormatException for badly written values, answered just
                        // below. Its ArgumentException for unsupported types, an OverflowException
                        // or a missing @file all go to the outer catch instead.
                        input.Data.Add(Parse(input.TypeName, arg.Substring(eq + 1)));
                    }
                    catch (FormatException)
                    {
                        return Fail("input " + key + " takes " + input.TypeName + ", not: " + arg.Substring(eq + 1));
                    }
                }
                // The count taken before solving lets the loop after it skip the objects already
                // present and print only those added by the solve; this relies on new objects
                // coming last when the document's objects are enumerated.
                int before = RhinoDoc.ActiveDoc.Objects.Count();
                component.Solve();
                // Outputs appear in registration order, one indented line per item.
                foreach (GH_Param output in component.Params.Output)
                {
                    Console.WriteLine("{0}:", output.Name);
                    foreach (object item in output.Data)
                    {
                        Console.WriteLine("  " + Show(item));
                    }
                }
                // A failed solve still reaches this point and exits with 0; the failure is seen
                // only in this Message line.
                if (!string.IsNullOrEmpty(component.Message))
                {
                    Console.WriteLine("Message: " + component.Message);
                }
                foreach (var obj in RhinoDoc.ActiveDoc.Objects.Skip(before))
                {
                    Console.WriteLine("Added to document: {0} \"{1}\" {2}", obj.Id, obj.Attributes.Name, Show(obj.Geometry));
                }
                return 0;
            }
            catch (Exception e)
            {
                // GetBaseException unwraps, for example, the TargetInvocationException that
                // Activator.CreateInstance wraps around an exception thrown by a component's
                // constructor, so the real cause is printed.
                return Fail(e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Writes to standard error with the program's name in front and gives the exit code 1 that
        /// Main returns.
        /// </summary>
        static int Fail(string message)
        {
            Console.Error.WriteLine("GrasshopperHost: " + message);
            return 1;
        }

        static void List(GH_Component c)
        {
            string icon;
            // Reading the icon can throw, e.g. when its embedded resource cannot be loaded; the
            // error is printed in place of a size so the listing goes on.
            try
            {
                icon = c.IconImage == null ? "none" : c.IconImage.Width + "x" + c.IconImage.Height;
            }
            catch (Exception e)
            {
                icon = "failed to load (" + e.GetBaseException().Message + ")";
            }
            Console.WriteLine("Component {0} ({1}): {2} > {3}, {4}, guid {5}, icon {6}",
                c.Name, c.NickName, c.Category, c.SubCategory, c.Exposure, c.ComponentGuid, icon);
            // The "in " label has a trailing space so input and output lines line up with "out".
            foreach (var (kind, list) in new[] { ("in ", c.Params.Input), ("out", c.Params.Output) })
            {
                foreach (GH_Param p in list)
                {
                    string line = string.Format("  {0} {1} ({2}): {3}, {4}", kind, p.Name, p.NickName, p.TypeName, p.Access);
                    if (p.Optional)
                    {
                        line += ", optional";
                    }
                    // Several defaults are joined with " | ", each shown the way output items are.
                    if (p.Default.Count > 0)
                    {
                        line += ", default " + string.Join(" | ", p.Default.Select(d => Show(d)));
                    }
                    Console.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Chooses by the parameter's type name. Text starting with "@" is the path of a file whose
        /// contents are used, so a text beginning with a literal "@" cannot be given. Boolean
        /// accepts "true" or "false" in any case. Types without a case here, such as Vector and
        /// Brep, throw ArgumentException.
        /// </summary>
        static object Parse(string type, string value)
        {
            switch (type)
            {
                case "Text": return value.StartsWith("@") ? File.ReadAllText(value.Substring(1)) : value;
                case "Number": return double.Parse(value, Inv);
                case "Integer": return int.Parse(value, Inv);
                case "Boolean": return bool.Parse(value);
                case "Point": return ParsePoint(value);
                // Split with a null separator splits on whitespace, so "0,0,0 1,0,0 1,1,0" gives
                // an open curve through three points.
                case "Curve": return new PolylineCurve(value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(ParsePoint));
                case "Surface":
                    // Four numbers x0,x1,y0,y1 on the world XY plane: "0,10,0,5" is a 10 by 5
                    // rectangle starting at the origin.
                    double[] e = Numbers(value, 4);
                    return new PlaneSurface(Plane.WorldXY, new Interval(e[0], e[1]), new Interval(e[2], e[3]));
                case "Mesh": return ReadObj(value);
            }
            throw new ArgumentException("inputs of type " + type + " can't be given here");
        }

        /// <summary>
        /// The count must match exactly: "1,2" where a point needs three numbers throws
        /// FormatException, which Main reports as a wrong input value.
        /// </summary>
        static double[] Numbers(string value, int count)
        {
            double[] n = value.Split(',').Select(s => double.Parse(s, Inv)).ToArray();
            if (n.Length != count)
            {
                throw new FormatException("expected " + count + " numbers: " + value);
            }
            return n;
        }

        static Point3d ParsePoint(string value)
        {
            double[] n = Numbers(value, 3);
            return new Point3d(n[0], n[1], n[2]);
        }

        // Wavefront OBJ: v lines, and f lines of 3 or 4 corners (an entry like 1/2/3 uses its first number).
        static Mesh ReadObj(string path)
        {
            // Lines other than "v" and "f" (normals, texture coordinates, comments) are skipped. A
            // "v" line is read only when it has exactly three numbers.
            var mesh = new Mesh();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 4 && w[0] == "v")
                {
                    mesh.Vertices.Add(double.Parse(w[1], Inv), double.Parse(w[2], Inv), double.Parse(w[3], Inv));
                }
                else if (w.Length > 0 && w[0] == "f")
                {
                    // OBJ indices start at 1 and mesh indices at 0: "f 1/4/1 2/5/2 3/6/3" becomes
                    // the face 0, 1, 2.
                    int[] f = w.Skip(1).Select(s => int.Parse(s.Split('/')[0], Inv) - 1).ToArray();
                    if (f.Length == 3)
                    {
                        mesh.Faces.AddFace(f[0], f[1], f[2]);
                    }
                    else if (f.Length == 4)
                    {
                        mesh.Faces.AddFace(f[0], f[1], f[2], f[3]);
                    }
                    else
                    {
                        throw new FormatException("faces need 3 or 4 corners: " + line);
                    }
                }
            }
            return mesh;
        }

        /// <summary>
        /// Points print in the same comma form that ParsePoint reads, so a printed point can be
        /// passed back as an input.
        /// </summary>
        static string Xyz(double x, double y, double z)
        {
            return string.Format(Inv, "{0},{1},{2}", x, y, z);
        }

        static string Box(BoundingBox b)
        {
            return "box " + Xyz(b.Min.X, b.Min.Y, b.Min.Z) + " to " + Xyz(b.Max.X, b.Max.Y, b.Max.Z);
        }

        static string ShowPolyline(Polyline pl)
        {
            return (pl.IsClosed ? "closed" : "open") + " polyline " + string.Join(" ", pl.Select(p => Xyz(p.X, p.Y, p.Z)));
        }

        /// <summary>
        /// Case order matters: null is caught first, Polyline before Curve, and anything unmatched
        /// falls back to ToString, e.g. a bool prints as "True".
        /// </summary>
        static string Show(object item)
        {
            switch (item)
            {
                case null: return "(null)";
                case string s: return s;
                // Many types implement IFormattable, so the guard limits invariant formatting to
                // double and int; 2.5 prints as "2.5" on every machine.
                case IFormattable f when item is double || item is int: return f.ToString(null, Inv);
                case Point3d p: return Xyz(p.X, p.Y, p.Z);
                case Vector3d v: return Xyz(v.X, v.Y, v.Z);
                case Polyline pl: return ShowPolyline(pl);
                // A curve that yields no polyline is only named, without points.
                case Curve c: return c.TryGetPolyline(out Polyline cp) ? ShowPolyline(cp) : "curve (not a polyline)";
                case Mesh m: return string.Format("mesh, {0} vertices, {1} faces, {2}", m.Vertices.Count, m.Faces.Count, Box(m.GetBoundingBox(true)));
                case Brep b: return string.Format("brep, {0} faces, {1}", b.Faces.Count, Box(b.GetBoundingBox(true)));
            }
            return item.ToString();
        }
    }
}
