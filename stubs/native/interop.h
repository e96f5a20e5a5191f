/* Layout of the native buffers that the CAD stand-in's Rhino.Runtime.Interop and InteropWrappers
   (stubs/RhinoCommon/Runtime/Interop.cs) make from managed geometry and read back. Every block is
   malloc'd (Marshal.AllocHGlobal is malloc under Mono), so either side may free it. A block handed
   back as a result, or put into an array, is owned by the managed side, which frees it. */
#ifndef INTEROP_H
#define INTEROP_H

enum { GEOM_CURVE = 1, GEOM_BREP = 2, GEOM_FACE = 3 };

/* A curve: its dense polyline, count points x, y, z. */
typedef struct { int kind; int count; double xyz[]; } geom_curve;

/* A brep face: its point grid, rows (along v) of cols points (along u), row by row, xyz at offset 16;
   then its trimmed region, tris triangles of three points each (9 doubles), at xyz + 3 * rows * cols.
   tris 0: no region of its own, the face is its whole grid. */
typedef struct { int kind; int rows; int cols; int tris; double xyz[]; } geom_face;

/* A brep: its faces. */
typedef struct { int kind; int count; geom_face *faces[]; } geom_brep;

/* SimpleArrayCurvePointer, SimpleArrayBrepPointer: items are geometry blocks (geom_curve*, geom_brep*).
   An empty array has count 0, capacity 0, items NULL; the native side fills it with malloc / realloc. */
typedef struct { int count; int capacity; void **items; } simple_array;

/* SimpleArrayPoint3d: count points x, y, z in one block of capacity * 3 doubles. */
typedef struct { int count; int capacity; double *xyz; } simple_array_point3d;

#endif
