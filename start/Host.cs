// The start: a short example program that does the host's part and no more. It loads both plug-in
// assemblies, prints the plug-in's information and its components, and solves the components that a
// definition file asks for (see README for the definition format).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using UIAndProjectManager;

namespace Start
{
    public class Host
    {
        public static readonly string[] PluginFiles = { "UIAndProjectManager.dll", "CurveTools.dll" };

        private readonly TextWriter output;
        public readonly List<Assembly> Plugins = new List<Assembly>();
        public readonly List<Type> ComponentTypes = new List<Type>();
        public readonly Dictionary<string, GH_Component> Components = new Dictionary<string, GH_Component>();
        public readonly Dictionary<string, Guid> Objects = new Dictionary<string, Guid>();

        public Host(TextWriter output)
        {
            this.output = output;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in PluginFiles)
            {
                Assembly plugin = Assembly.LoadFrom(Path.Combine(folder, file));
                Plugins.Add(plugin);
                ComponentTypes.AddRange(plugin.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract));
            }
        }

        public GH_AssemblyInfo Info => Plugins.SelectMany(p => p.GetTypes())
            .Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (GH_AssemblyInfo)Activator.CreateInstance(t)).First();

        public void PrintInfo()
        {
            GH_AssemblyInfo info = Info;
            output.WriteLine($"Plug-in: name '{info.Name}', description '{info.Description}', author '{info.AuthorName}', id {info.Id}");
        }

        public void PrintComponents()
        {
            foreach (Type type in ComponentTypes)
            {
                GH_Component component = (GH_Component)Activator.CreateInstance(type);
                var icon = type.GetProperty("Icon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(component) as System.Drawing.Bitmap;
                output.WriteLine($"Component {type.Name}: name '{component.Name}', nickname '{component.NickName}', description '{component.Description}', " +
                    $"category '{component.Category}', subcategory '{component.SubCategory}', guid {component.ComponentGuid}, icon {(icon == null ? "none" : icon.Width + "x" + icon.Height)}");
                foreach (GH_Param p in component.Params.Input) output.WriteLine($"  in  {p.Name} ({p.Kind}, {p.Access})");
                foreach (GH_Param p in component.Params.Output) output.WriteLine($"  out {p.Name} ({p.Kind}, {p.Access})");
            }
        }

        /// <summary>Runs a definition: one command a line, words separated by blanks, '#' starts a comment.</summary>
        public void Run(IEnumerable<string> lines)
        {
            foreach (string raw in lines)
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                switch (w[0])
                {
                    case "component":
                        Type type = ComponentTypes.First(t => t.Name == w[2]);
                        Components[w[1]] = (GH_Component)Activator.CreateInstance(type);
                        break;
                    case "set":
                    case "add":
                        GH_Param input = Param(Components[w[1]].Params.Input, w[2]);
                        input.Sources.Clear();
                        if (w[0] == "set") input.VolatileData.Clear();
                        input.VolatileData.AddRange(Values(w[3], w.Skip(4).ToArray()));
                        break;
                    case "object":
                        Objects[w[1]] = RhinoDoc.ActiveDoc.Objects.Add((GeometryBase)Values(w[2], w.Skip(3).ToArray()).Single(), new ObjectAttributes());
                        break;
                    case "model":
                        RhinoDoc.ActiveDoc.Path = Path.GetFullPath(w[1]);
                        RhinoDoc.ActiveDoc.Name = Path.GetFileName(w[1]);
                        break;
                    case "document":
                        PrintDocument();
                        break;
                    case "preview":
                        var args = new GH_PreviewArgs();
                        Components[w[1]].DrawViewportMeshes(args);
                        output.WriteLine($"{w[1]} preview:");
                        foreach (var text in args.Display.Texts) output.WriteLine("  " + text);
                        break;
                    case "wire":
                        GH_Param target = Param(Components[w[3]].Params.Input, w[4]);
                        target.Sources.Clear();
                        target.AddSource(Param(Components[w[1]].Params.Output, w[2]));
                        break;
                    case "solve":
                        Components[w[1]].ComputeData();
                        break;
                    case "print":
                        Print(w[1]);
                        break;
                    default:
                        throw new FormatException("Unknown command: " + line);
                }
            }
        }

        private static GH_Param Param(List<GH_Param> list, string key)
        {
            return int.TryParse(key, out int index) && list.All(p => p.Name != key) ? list[index] : list.First(p => p.Name == key);
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        private static Point3d Point(string text)
        {
            double[] c = text.Split(',').Select(Number).ToArray();
            return new Point3d(c[0], c[1], c[2]);
        }

        /// <summary>The data of one input, from the kind named in the definition and its values.</summary>
        private IEnumerable<object> Values(string kind, string[] values)
        {
            switch (kind)
            {
                case "number": return values.Select(v => (object)Number(v));
                case "integer": return values.Select(v => (object)int.Parse(v, CultureInfo.InvariantCulture));
                case "bool": return values.Select(v => (object)bool.Parse(v));
                case "text": return values.Select(v => (object)(v == "\"\"" ? "" : v));
                case "point": return values.Select(v => (object)Point(v));
                case "vector": return values.Select(v => (object)new Vector3d(Point(v)));
                case "id": return values.Select(v => (object)(Objects.TryGetValue(v, out Guid id) ? id.ToString() : v));
                case "entry": return values.Select(v => (object)RhinoDoc.ActiveDoc.Strings.GetValue(v.Split('/')[0], v.Split('/')[1]));
                case "sail": return new object[] { new SailData(values.Select(Number).ToList()) };
                case "curve":
                case "polyline":
                case "brep":
                    Curve curve = Curve.CreateInterpolatedCurve(values.Where(v => !v.Contains('=')).Select(Point), kind == "curve" ? 3 : 1);
                    foreach (string pair in values.Where(v => v.Contains('='))) curve.SetUserString(pair.Split('=')[0], pair.Split('=')[1]);
                    return new object[] { kind == "brep" ? (object)Brep.CreatePlanarBreps(curve, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)[0] : curve };
                default: throw new FormatException("Unknown kind: " + kind);
            }
        }

        private void Print(string id)
        {
            GH_Component component = Components[id];
            output.WriteLine($"{id} ({component.GetType().Name}):");
            foreach (var message in component.RuntimeMessages) output.WriteLine($"  {message.Key}: {message.Value}");
            foreach (GH_Param p in component.Params.Output)
            {
                output.WriteLine($"  {p.Name}: {p.VolatileData.Count} item(s)");
                foreach (object item in p.VolatileData) output.WriteLine("    " + Describe(item));
            }
        }

        private void PrintDocument()
        {
            output.WriteLine("document objects:");
            foreach (RhinoObject o in RhinoDoc.ActiveDoc.Objects) output.WriteLine($"  {o} {Describe(o.Geometry)}");
            output.WriteLine("document strings:");
            foreach (var entry in RhinoDoc.ActiveDoc.Strings) output.WriteLine($"  {entry.Key} = {entry.Value}");
        }

        public static string Describe(object item)
        {
            switch (item)
            {
                case null: return "null";
                case double d: return d.ToString("0.####", CultureInfo.InvariantCulture);
                case Point3d p: return $"({Describe(p.X)}, {Describe(p.Y)}, {Describe(p.Z)})";
                case Vector3d v: return $"<{Describe(v.X)}, {Describe(v.Y)}, {Describe(v.Z)}>";
                case Curve c: return $"curve {Describe(c.PointAtStart)} to {Describe(c.PointAtEnd)}, length {Describe(c.GetLength())}";
                case Brep b: return $"brep, {b.Faces.Count} face(s), area {Describe(AreaMassProperties.Compute(b).Area)}";
                case Surface s: return $"surface, area {Describe(AreaMassProperties.Compute(s).Area)}";
                case Rhino.Geometry.Point p: return "point " + Describe(p.Location);
                case Circle c: return $"circle at {Describe(c.Center)}, radius {Describe(c.Radius)}";
                case Line l: return $"line {Describe(l.From)} to {Describe(l.To)}";
                case CurveTools.CurveSampler cs: return $"sampler on {Describe(cs.Curve)}, sample lengths {Describe(cs.Lengths)}";
                case CurveTools.UnrollInput u: return $"unroll input on {Describe(u.SourceCurve)}, divisions {u.Divisions}, tangents {Describe(u.StartParameter)}/{Describe(u.EndParameter)}, reversed {u.Reversed}, planar {u.IsPlanar}, keep ends {u.KeepEnds}, extend {u.Extend}, offset {Describe(u.Tolerance)}";
                case GH_ObjectWrapper w: return Describe(w.Value);
                case string s: return s;
                case IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(Describe)) + "]";
                default: return Convert.ToString(item, CultureInfo.InvariantCulture);
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Host host = new Host(Console.Out);
            host.PrintInfo();
            host.PrintComponents();
            if (args.Length > 0) host.Run(File.ReadAllLines(args[0]));
            return 0;
        }
    }
}
