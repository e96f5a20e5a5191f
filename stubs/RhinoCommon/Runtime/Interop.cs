// Stand-in for the CAD program's native interop (Rhino.Runtime.Interop, Rhino.Runtime.InteropWrappers),
// written from the plug-in's calls: geometry goes to native code as plain malloc'd buffers, laid out as
// in stubs/native/interop.h:
//   curve  {int kind = 1; int count; double xyz[count * 3]}          its dense polyline
//   brep   {int kind = 2; int count; face* faces[count]}
//   face   {int kind = 3; int rows; int cols; int tris; double xyz[] at 16}
//          its point grid, row by row, then its trimmed region: tris triangles, three points each
//          (tris 0: no region of its own, the whole grid)
//   arrays {int count; int capacity; void** items} (points: double* xyz)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Rhino.Geometry;

namespace Rhino.Runtime
{
    public static partial class Interop
    {
        internal const int CurveKind = 1, BrepKind = 2, FaceKind = 3;

        private sealed class Block
        {
            public IntPtr Pointer;
            ~Block() { Free(Pointer); }
        }

        private static readonly ConditionalWeakTable<GeometryBase, Block> constBlocks = new ConditionalWeakTable<GeometryBase, Block>();

        // A buffer of the geometry as it is now, kept (and freed) with the object.
        public static IntPtr NativeGeometryConstPointer(GeometryBase geometry)
        {
            if (geometry == null)
                return IntPtr.Zero;
            constBlocks.Remove(geometry);
            var block = new Block { Pointer = Write(geometry) };
            constBlocks.Add(geometry, block);
            return block.Pointer;
        }

        // Reads the buffer back into managed geometry and frees it; null for a zero pointer.
        public static GeometryBase CreateFromNativePointer(IntPtr pGeometry)
        {
            GeometryBase g = Read(pGeometry);
            Free(pGeometry);
            return g;
        }

        internal static IntPtr Write(GeometryBase geometry)
        {
            if (geometry is Curve curve)
                return WriteBlock(CurveKind, curve.PolylinePoints.Count, 0, curve.PolylinePoints, 8);
            if (geometry is Brep brep)
            {
                IntPtr p = Marshal.AllocHGlobal(8 + IntPtr.Size * brep.faces.Count);
                Marshal.WriteInt32(p, BrepKind);
                Marshal.WriteInt32(p, 4, brep.faces.Count);
                for (int i = 0; i < brep.faces.Count; i++)
                {
                    BrepFace f = brep.faces[i];
                    var pts = f.grid.Cast<Point3d>().Concat(f.region?.SelectMany(t => new[] { t.A, t.B, t.C }) ?? new Point3d[0]).ToList();
                    IntPtr fp = WriteBlock(FaceKind, f.Rows, f.Cols, pts, 16);
                    Marshal.WriteInt32(fp, 12, f.region?.Count ?? 0);
                    Marshal.WriteIntPtr(p, 8 + IntPtr.Size * i, fp);
                }
                return p;
            }
            throw new ArgumentException("No native layout for " + geometry.GetType().Name);
        }

        private static IntPtr WriteBlock(int kind, int n0, int n1, List<Point3d> points, int offset)
        {
            IntPtr p = Marshal.AllocHGlobal(offset + 24 * points.Count);
            Marshal.WriteInt32(p, kind);
            Marshal.WriteInt32(p, 4, n0);
            if (kind == FaceKind)
                Marshal.WriteInt32(p, 8, n1);
            WritePoints(p + offset, points);
            return p;
        }

        internal static void WritePoints(IntPtr p, IList<Point3d> points)
        {
            double[] xyz = points.SelectMany(q => new[] { q.X, q.Y, q.Z }).ToArray();
            Marshal.Copy(xyz, 0, p, xyz.Length);
        }

        internal static Point3d[] ReadPoints(IntPtr p, int count)
        {
            var xyz = new double[count * 3];
            if (count > 0)
                Marshal.Copy(p, xyz, 0, xyz.Length);
            return Enumerable.Range(0, count).Select(i => new Point3d(xyz[3 * i], xyz[3 * i + 1], xyz[3 * i + 2])).ToArray();
        }

        internal static GeometryBase Read(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return null;
            int kind = Marshal.ReadInt32(p), count = Marshal.ReadInt32(p, 4);
            if (kind == CurveKind)
                return new NurbsCurve(ReadPoints(p + 8, count));
            if (kind != BrepKind)
                throw new ArgumentException("Unknown native geometry kind " + kind);
            var brep = new Brep();
            for (int i = 0; i < count; i++)
            {
                IntPtr f = Marshal.ReadIntPtr(p, 8 + IntPtr.Size * i);
                int rows = Marshal.ReadInt32(f, 4), cols = Marshal.ReadInt32(f, 8), tris = Marshal.ReadInt32(f, 12), n = rows * cols;
                Point3d[] pts = ReadPoints(f + 16, n + 3 * tris);
                var g = new Point3d[rows, cols];
                for (int k = 0; k < n; k++)
                    g[k / cols, k % cols] = pts[k];
                brep.AddFace(new BrepFace(g, tris == 0 ? null : Enumerable.Range(0, tris).Select(t => new Tri(pts[n + 3 * t], pts[n + 3 * t + 1], pts[n + 3 * t + 2])).ToList()));
            }
            return brep;
        }

        internal static void Free(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return;
            if (Marshal.ReadInt32(p) == BrepKind)
                for (int i = 0; i < Marshal.ReadInt32(p, 4); i++)
                    Marshal.FreeHGlobal(Marshal.ReadIntPtr(p, 8 + IntPtr.Size * i));
            Marshal.FreeHGlobal(p);
        }
    }
}

namespace Rhino.Runtime.InteropWrappers
{
    // {int count; int capacity; void** items}: items at offset 8.
    public abstract partial class SimpleArrayGeometryPointer : IDisposable
    {
        private IntPtr ptr;

        internal SimpleArrayGeometryPointer(IEnumerable<GeometryBase> items)
        {
            List<GeometryBase> list = items?.ToList() ?? new List<GeometryBase>();
            ptr = Marshal.AllocHGlobal(16);
            Marshal.WriteInt32(ptr, list.Count);
            Marshal.WriteInt32(ptr, 4, list.Count);
            IntPtr p = list.Count == 0 ? IntPtr.Zero : Marshal.AllocHGlobal(IntPtr.Size * list.Count);
            for (int i = 0; i < list.Count; i++)
                Marshal.WriteIntPtr(p, IntPtr.Size * i, Interop.Write(list[i]));
            Marshal.WriteIntPtr(ptr, 8, p);
        }

        public IntPtr ConstPointer() => ptr;
        public IntPtr NonConstPointer() => ptr;

        internal IEnumerable<GeometryBase> Items()
        {
            int count = Marshal.ReadInt32(ptr);
            IntPtr p = Marshal.ReadIntPtr(ptr, 8);
            return Enumerable.Range(0, count).Select(i => Interop.Read(Marshal.ReadIntPtr(p, IntPtr.Size * i))).ToList();
        }

        public void Dispose()
        {
            if (ptr == IntPtr.Zero)
                return;
            IntPtr p = Marshal.ReadIntPtr(ptr, 8);
            for (int i = 0; i < Marshal.ReadInt32(ptr); i++)
                Interop.Free(Marshal.ReadIntPtr(p, IntPtr.Size * i));
            Marshal.FreeHGlobal(p);
            Marshal.FreeHGlobal(ptr);
            ptr = IntPtr.Zero;
        }
    }

    public partial class SimpleArrayCurvePointer : SimpleArrayGeometryPointer
    {
        public SimpleArrayCurvePointer() : base(null) { }
        public SimpleArrayCurvePointer(IEnumerable<Curve> curves) : base(curves) { }

        public Curve[] ToNonConstArray() => Items().Cast<Curve>().ToArray();
    }

    public partial class SimpleArrayBrepPointer : SimpleArrayGeometryPointer
    {
        public SimpleArrayBrepPointer() : base(null) { }

        public Brep[] ToNonConstArray() => Items().Cast<Brep>().ToArray();
    }

    // {int count; int capacity; double* xyz}: xyz at offset 8.
    public partial class SimpleArrayPoint3d : IDisposable
    {
        private IntPtr ptr;

        public SimpleArrayPoint3d()
        {
            ptr = Marshal.AllocHGlobal(16);
            Marshal.WriteInt64(ptr, 0);
            Marshal.WriteIntPtr(ptr, 8, IntPtr.Zero);
        }

        public IntPtr NonConstPointer() => ptr;

        public Point3d[] ToArray() => Interop.ReadPoints(Marshal.ReadIntPtr(ptr, 8), Marshal.ReadInt32(ptr));

        public void Dispose()
        {
            if (ptr == IntPtr.Zero)
                return;
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(ptr, 8));
            Marshal.FreeHGlobal(ptr);
            ptr = IntPtr.Zero;
        }
    }
}
