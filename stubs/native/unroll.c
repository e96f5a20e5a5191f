/* Stand-in for the native unroll library that the plug-in imports (nativeUnrollRh.dll), written from the
   plug-in's calls in 001_CurveTools/src/UnrollApi.cs (NativeUnroller, UnrollApi). It works on the buffers of
   interop.h: a curve is its dense polyline, a brep face its point grid and trimmed region. Loft, UnrollSurfaceAIO and
   OffsetCurves are the functions the plug-in reaches; UnrollSurface and UnrollSurfaceWithCurves are not. */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "interop.h"

void UnrollerPrint(const uint16_t *str)
{
    if (!str)
        return;
    for (; *str; str++)
        putchar(*str < 128 ? *str : '?');
    putchar('\n');
    fflush(stdout);
}

static double dist3(const double *a, const double *b)
{
    return sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]));
}

static void push(simple_array *a, void *item)
{
    if (a->count == a->capacity)
    {
        a->capacity = a->capacity ? 2 * a->capacity : 4;
        a->items = realloc(a->items, sizeof(void *) * a->capacity);
    }
    a->items[a->count++] = item;
}

static geom_curve *new_curve(int count)
{
    geom_curve *c = malloc(sizeof(geom_curve) + 24 * (size_t)count);
    c->kind = GEOM_CURVE;
    c->count = count;
    return c;
}

static geom_brep *new_brep(int faces)
{
    geom_brep *b = malloc(sizeof(geom_brep) + sizeof(geom_face *) * faces);
    b->kind = GEOM_BREP;
    b->count = faces;
    return b;
}

static geom_face *new_face(int rows, int cols, int tris)
{
    geom_face *f = malloc(sizeof(geom_face) + 24 * ((size_t)rows * cols + 3 * (size_t)tris));
    f->kind = GEOM_FACE;
    f->rows = rows;
    f->cols = cols;
    f->tris = tris;
    return f;
}

/* m points at equal arc length along the polyline p (n points), as Curve.PointAtNormalizedLength. */
static void resample(const double *p, int n, int m, double *out)
{
    double total = 0, run = 0;
    for (int k = 0; k + 1 < n; k++)
        total += dist3(p + 3 * k, p + 3 * k + 3);
    for (int j = 0, k = 0; j < m; j++)
    {
        double s = total * j / (m - 1);
        while (k < n - 2 && run + dist3(p + 3 * k, p + 3 * k + 3) < s)
            run += dist3(p + 3 * k, p + 3 * k + 3), k++;
        double seg = dist3(p + 3 * k, p + 3 * k + 3), f = seg > 0 ? (s - run) / seg : 0;
        f = f < 0 ? 0 : f > 1 ? 1 : f;
        for (int d = 0; d < 3; d++)
            out[3 * j + d] = p[3 * k + d] + (p[3 * k + 3 + d] - p[3 * k + d]) * f;
    }
}

/* One brep through all curves (callers hand in two): one face, one grid column per curve, each curve resampled
   by arc length to a common row count, so the curves run along v (North/South at their ends), as the managed
   Brep.CreateFromLoft; columns joined straight. */
int Loft(simple_array *curves, simple_array *breps)
{
    int n = 0, cols = 2;
    for (int i = 0; i < curves->count; i++)
    {
        geom_curve *c = curves->items[i];
        if (c && c->count >= 2)
            n++, cols = c->count > cols ? c->count : cols;
    }
    if (n < 2)
        return 0;
    int rows = cols > 256 ? 256 : cols;
    geom_face *f = new_face(rows, n, 0);
    double *p = malloc(24 * (size_t)rows);
    for (int i = 0, k = 0; i < curves->count; i++)
    {
        geom_curve *c = curves->items[i];
        if (!c || c->count < 2)
            continue;
        resample(c->xyz, c->count, rows, p);
        for (int j = 0; j < rows; j++)
            memcpy(f->xyz + 3 * ((size_t)j * n + k), p + 3 * j, 24);
        k++;
    }
    free(p);
    geom_brep *b = new_brep(1);
    b->faces[0] = f;
    push(breps, b);
    return 1;
}

/* The flat image X (2D) of a triangle p, q, x: |PX| = |pq|, |QX| = |qx| in 3D, on the left of P->Q (side 1)
   or on its right (side -1). An edge shorter than tol is degenerate: X goes off P along +y. */
static void place(const double *P, const double *Q, const double *p, const double *q, const double *x, int side, double tol, double *X)
{
    double ex = Q[0] - P[0], ey = Q[1] - P[1], d = sqrt(ex * ex + ey * ey), a = dist3(p, x), b = dist3(q, x);
    if (d < tol)
    {
        X[0] = P[0];
        X[1] = P[1] + a;
        return;
    }
    ex /= d, ey /= d;
    double along = (a * a - b * b + d * d) / (2 * d), h = a * a - along * along;
    h = h > 0 ? side * sqrt(h) : 0;
    X[0] = P[0] + ex * along - ey * h;
    X[1] = P[1] + ey * along + ex * h;
}

/* Lays a face grid flat (2D, rows x cols) strip by strip, on the triangles of the managed Surface: in the
   strip between rows a and b, (a_j, a_j+1, b_j+1) and (a_j, b_j+1, b_j). The first strip is laid triangle
   by triangle, keeping every side length; in a later strip row a is already fixed, so b_j is the mean of
   its images from the triangles on a_j-1 a_j and on a_j-1 b_j-1. A two-row (lofted) face is thus
   flattened exactly; a doubly curved one stretches towards its last row and column. */
static void flatten(const geom_face *f, double tol, double *F)
{
    int C = f->cols;
    const double *g = f->xyz;
#define G(i, j) (g + 3 * ((size_t)(i) * C + (j)))
#define FL(i, j) (F + 2 * ((size_t)(i) * C + (j)))
    FL(0, 0)[0] = FL(0, 0)[1] = 0;
    FL(0, 1)[0] = dist3(G(0, 0), G(0, 1));
    FL(0, 1)[1] = 0;
    for (int i = 0; i + 1 < f->rows; i++)
        for (int j = 1; j < C; j++)
        {
            double A[2], B[2];
            if (i == 0 && j > 1)
            {
                place(FL(0, j - 1), FL(1, j - 1), G(0, j - 1), G(1, j - 1), G(1, j), -1, tol, FL(1, j));
                place(FL(0, j - 1), FL(1, j), G(0, j - 1), G(1, j), G(0, j), -1, tol, FL(0, j));
                continue;
            }
            place(FL(i, j - 1), FL(i, j), G(i, j - 1), G(i, j), G(i + 1, j), 1, tol, A);
            if (j > 1)
            {
                place(FL(i, j - 1), FL(i + 1, j - 1), G(i, j - 1), G(i + 1, j - 1), G(i + 1, j), -1, tol, B);
                A[0] = (A[0] + B[0]) / 2, A[1] = (A[1] + B[1]) / 2;
            }
            memcpy(FL(i + 1, j), A, sizeof A);
            if (j == 1)
                place(FL(i, 0), FL(i + 1, 1), G(i, 0), G(i + 1, 1), G(i + 1, 0), 1, tol, FL(i + 1, 0));
        }
}

/* Closest point to x on the triangle a, b, c: its barycentric weights w (for a, b, c); returns the squared
   distance. Inside the triangle's prism it is the projection, else the nearest point on an edge. */
static double closest(const double *x, const double *a, const double *b, const double *c, double *w)
{
    double e1[3], e2[3], v[3];
    for (int d = 0; d < 3; d++)
        e1[d] = b[d] - a[d], e2[d] = c[d] - a[d], v[d] = x[d] - a[d];
    double d11 = 0, d12 = 0, d22 = 0, v1 = 0, v2 = 0;
    for (int d = 0; d < 3; d++)
        d11 += e1[d] * e1[d], d12 += e1[d] * e2[d], d22 += e2[d] * e2[d], v1 += v[d] * e1[d], v2 += v[d] * e2[d];
    double den = d11 * d22 - d12 * d12, s = -1, t = -1;
    if (den > 1e-300)
        s = (d22 * v1 - d12 * v2) / den, t = (d11 * v2 - d12 * v1) / den;
    if (s < 0 || t < 0 || s + t > 1)
    {
        const double *P[3] = { a, b, c };
        double best = INFINITY;
        for (int k = 0; k < 3; k++)
        {
            const double *p = P[k], *q = P[(k + 1) % 3];
            double l = 0, u = 0;
            for (int d = 0; d < 3; d++)
                l += (q[d] - p[d]) * (q[d] - p[d]), u += (x[d] - p[d]) * (q[d] - p[d]);
            u = l > 0 ? u / l : 0;
            u = u < 0 ? 0 : u > 1 ? 1 : u;
            double y[3] = { p[0] + (q[0] - p[0]) * u, p[1] + (q[1] - p[1]) * u, p[2] + (q[2] - p[2]) * u }, dd = dist3(x, y);
            if (dd < best)
            {
                best = dd;
                w[k] = 1 - u, w[(k + 1) % 3] = u, w[(k + 2) % 3] = 0;
            }
        }
        return best * best;
    }
    w[0] = 1 - s - t, w[1] = s, w[2] = t;
    double y[3] = { a[0] + e1[0] * s + e2[0] * t, a[1] + e1[1] * s + e2[1] * t, a[2] + e1[2] * s + e2[2] * t }, dd = dist3(x, y);
    return dd * dd;
}

/* Maps a 3D point onto a flat face when a triangle of its grid is closer than *best: the same barycentric
   weights in the flat image fl (its 2D grid). */
static void map_on_face(const geom_face *f, const double *fl, const double *x, double *out, double *best)
{
    int C = f->cols;
    for (int i = 0; i + 1 < f->rows; i++)
        for (int j = 0; j + 1 < C; j++)
            for (int t = 0; t < 2; t++)
            {
                size_t v[3] = { (size_t)i * C + j, t ? (size_t)(i + 1) * C + j + 1 : (size_t)i * C + j + 1, t ? (size_t)(i + 1) * C + j : (size_t)(i + 1) * C + j + 1 };
                double w[3], d = closest(x, f->xyz + 3 * v[0], f->xyz + 3 * v[1], f->xyz + 3 * v[2], w);
                if (d < *best)
                {
                    *best = d;
                    for (int c = 0; c < 2; c++)
                        out[c] = w[0] * fl[2 * v[0] + c] + w[1] * fl[2 * v[1] + c] + w[2] * fl[2 * v[2] + c];
                }
            }
}

/* Maps a 3D point onto the flat faces: the closest triangle of any face grid. flat[k] holds face k's 2D grid. */
static void map_point(const geom_brep *b, double **flat, const double *x, double *out)
{
    double best = INFINITY;
    out[0] = out[1] = out[2] = 0;
    for (int k = 0; k < b->count; k++)
        map_on_face(b->faces[k], flat[k], x, out, &best);
}

/* The brep laid flat on XY (each face flattened by its grid, its trimmed region mapped onto that; further
   faces placed side by side along +x), each curve of pi and each of the count points sPoints mapped onto it,
   one out per in and in order.
   fat: callers pass the model's absolute tolerance; it is used as the length below which a flat edge is
   degenerate. */
geom_brep *UnrollSurfaceAIO(const geom_brep *brep, const simple_array *pi, const double *sPoints, int count, double fat, simple_array *curves, simple_array_point3d *points)
{
    if (!brep || brep->kind != GEOM_BREP || brep->count < 1)
        return NULL;
    double tol = fat > 0 ? fat : 1e-9, shift = 0;
    double **flat = malloc(sizeof(double *) * brep->count);
    geom_brep *out = new_brep(brep->count);
    for (int k = 0; k < brep->count; k++)
    {
        const geom_face *f = brep->faces[k];
        size_t n = (size_t)f->rows * f->cols;
        flat[k] = malloc(16 * n);
        if (f->rows >= 2 && f->cols >= 2)
            flatten(f, tol, flat[k]);
        else
            memset(flat[k], 0, 16 * n);
        double lo = INFINITY, hi = -INFINITY;
        for (size_t v = 0; v < n; v++)
            lo = fmin(lo, flat[k][2 * v]), hi = fmax(hi, flat[k][2 * v]);
        for (size_t v = 0; v < n && k > 0; v++)
            flat[k][2 * v] += shift - lo;
        shift += (k > 0 ? hi - lo : hi) + 10 * tol;
        out->faces[k] = new_face(f->rows, f->cols, f->tris);
        for (size_t v = 0; v < n; v++)
        {
            out->faces[k]->xyz[3 * v] = flat[k][2 * v];
            out->faces[k]->xyz[3 * v + 1] = flat[k][2 * v + 1];
            out->faces[k]->xyz[3 * v + 2] = 0;
        }
        for (size_t v = n; v < n + 3 * (size_t)f->tris; v++)
        {
            double best = INFINITY, *o = out->faces[k]->xyz + 3 * v;
            o[0] = o[1] = o[2] = 0;
            map_on_face(f, flat[k], f->xyz + 3 * v, o, &best);
        }
    }
    for (int i = 0; pi && i < pi->count; i++)
    {
        const geom_curve *c = pi->items[i];
        geom_curve *m = new_curve(c ? c->count : 0);
        for (int v = 0; v < m->count; v++)
            map_point(brep, flat, c->xyz + 3 * v, m->xyz + 3 * v);
        push(curves, m);
    }
    points->xyz = realloc(points->xyz, 24 * (size_t)(points->count + count));
    for (int i = 0; i < count; i++)
        map_point(brep, flat, sPoints + 3 * i, points->xyz + 3 * (size_t)points->count++);
    points->capacity = points->count;
    for (int k = 0; k < brep->count; k++)
        free(flat[k]);
    free(flat);
    return out;
}

/* The curve's best-fit plane (least squares through its points): origin, axes x, y and normal z. The
   normal is the eigenvector of the smallest eigenvalue of the points' covariance, turned so that its first
   clear component of (z, y, x) is positive (XY curves: +Z). A straight curve takes the plane through it
   whose normal is nearest +Z. */
static void fit_plane(const double *p, int n, double *o, double *x, double *y, double *z)
{
    double A[3][3] = { { 0 } };
    o[0] = o[1] = o[2] = 0;
    for (int k = 0; k < n; k++)
        for (int d = 0; d < 3; d++)
            o[d] += p[3 * k + d] / n;
    for (int k = 0; k < n; k++)
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                A[r][c] += (p[3 * k + r] - o[r]) * (p[3 * k + c] - o[c]);
    double q = (A[0][0] + A[1][1] + A[2][2]) / 3, p1 = A[0][1] * A[0][1] + A[0][2] * A[0][2] + A[1][2] * A[1][2];
    double p2 = (A[0][0] - q) * (A[0][0] - q) + (A[1][1] - q) * (A[1][1] - q) + (A[2][2] - q) * (A[2][2] - q) + 2 * p1;
    double pp = sqrt(p2 / 6), B[3][3], best = 0;
    for (int r = 0; r < 3; r++)
        for (int c = 0; c < 3; c++)
            B[r][c] = pp > 0 ? (A[r][c] - (r == c ? q : 0)) / pp : 0;
    double det = B[0][0] * (B[1][1] * B[2][2] - B[1][2] * B[2][1]) - B[0][1] * (B[1][0] * B[2][2] - B[1][2] * B[2][0]) + B[0][2] * (B[1][0] * B[2][1] - B[1][1] * B[2][0]);
    double phi = acos(fmax(-1, fmin(1, det / 2))) / 3, l1 = q + 2 * pp * cos(phi), l3 = q + 2 * pp * cos(phi + 2.0943951023931953), l2 = 3 * q - l1 - l3;
    z[0] = z[1] = 0, z[2] = 1;
    if (l2 - l3 > 1e-9 * l1)
        for (int r = 0; r < 3; r++)
        {
            double *u = A[r], *v = A[(r + 1) % 3], c[3];
            u[r] -= l3, v[(r + 1) % 3] -= l3;
            c[0] = u[1] * v[2] - u[2] * v[1], c[1] = u[2] * v[0] - u[0] * v[2], c[2] = u[0] * v[1] - u[1] * v[0];
            u[r] += l3, v[(r + 1) % 3] += l3;
            double len = sqrt(c[0] * c[0] + c[1] * c[1] + c[2] * c[2]);
            if (len > best)
                best = len, z[0] = c[0] / len, z[1] = c[1] / len, z[2] = c[2] / len;
        }
    else if (n >= 2)
    {
        double t[3], len = dist3(p, p + 3 * (n - 1)), dot;
        for (int d = 0; d < 3; d++)
            t[d] = len > 0 ? (p[3 * (n - 1) + d] - p[d]) / len : 0;
        dot = t[2];
        if (fabs(dot) > 0.999999)
            z[0] = 1, z[1] = z[2] = 0, dot = t[0];
        for (int d = 0; d < 3; d++)
            z[d] -= dot * t[d];
        len = sqrt(z[0] * z[0] + z[1] * z[1] + z[2] * z[2]);
        for (int d = 0; d < 3; d++)
            z[d] /= len;
    }
    for (int d = 2; d >= 0; d--)
        if (fabs(z[d]) > 1e-9)
        {
            if (z[d] < 0)
                z[0] = -z[0], z[1] = -z[1], z[2] = -z[2];
            break;
        }
    double a[3] = { fabs(z[0]) < 0.9, fabs(z[0]) >= 0.9, 0 }, dot = a[0] * z[0] + a[1] * z[1], len = 0;
    for (int d = 0; d < 3; d++)
        x[d] = a[d] - dot * z[d], len += x[d] * x[d];
    for (int d = 0; d < 3; d++)
        x[d] /= sqrt(len);
    y[0] = z[1] * x[2] - z[2] * x[1], y[1] = z[2] * x[0] - z[0] * x[2], y[2] = z[0] * x[1] - z[1] * x[0];
}

/* Cuts the loops out of a 2D polyline u (x, y, height per point, n points): where segment i crosses a later
   segment j, the points between go and the crossing takes their place. A closed polyline (last point = first)
   keeps its longer side. Returns the new count. */
static int unloop(double *u, int n, int closed)
{
    for (int i = 0; i + 1 < n; i++)
        for (int j = n - 2; j > i + 1; j--)
        {
            if (closed && (j - i > (n - 1) / 2))
                continue;
            double *a = u + 3 * i, *b = a + 3, *c = u + 3 * j, *d = c + 3;
            double rx = b[0] - a[0], ry = b[1] - a[1], sx = d[0] - c[0], sy = d[1] - c[1], den = rx * sy - ry * sx;
            if (fabs(den) < 1e-300)
                continue;
            double t = ((c[0] - a[0]) * sy - (c[1] - a[1]) * sx) / den, s = ((c[0] - a[0]) * ry - (c[1] - a[1]) * rx) / den;
            if (t < 0 || t > 1 || s < 0 || s > 1)
                continue;
            double X[3] = { a[0] + rx * t, a[1] + ry * t, a[2] + (b[2] - a[2]) * t };
            memcpy(b, X, sizeof X);
            memmove(u + 3 * (i + 2), u + 3 * (j + 1), sizeof(double) * 3 * (n - j - 1));
            n -= j - i - 1;
            j = n - 1;
        }
    return n;
}

/* Each curve offset in its best-fit plane by the signed distance: positive to the right of the curve's
   direction seen from the plane normal (tangent x normal; for an XY curve, outward of a counter-clockwise
   loop), corners mitred, loops cut out. A curve whose ends lie within tolerance is closed. The off-plane
   height of each point is kept. One curve out per curve in; returns true when every curve gave one. */
int OffsetCurves(const simple_array *in, simple_array *out, double tolerance, double distance)
{
    int ok = 1;
    for (int ci = 0; ci < in->count; ci++)
    {
        const geom_curve *c = in->items[ci];
        int n = 0;
        double *u = malloc(24 * (size_t)(c ? c->count + 1 : 1)), o[3], x[3], y[3], z[3];
        if (c && c->count >= 2)
            fit_plane(c->xyz, c->count, o, x, y, z);
        for (int k = 0; c && k < c->count; k++)
        {
            const double *p = c->xyz + 3 * k;
            double v[3] = { p[0] - o[0], p[1] - o[1], p[2] - o[2] };
            double w[3] = { v[0] * x[0] + v[1] * x[1] + v[2] * x[2], v[0] * y[0] + v[1] * y[1] + v[2] * y[2], v[0] * z[0] + v[1] * z[1] + v[2] * z[2] };
            if (n == 0 || hypot(w[0] - u[3 * n - 3], w[1] - u[3 * n - 2]) > 1e-12)
                memcpy(u + 3 * n++, w, sizeof w);
        }
        if (n < 2)
        {
            free(u);
            ok = 0;
            continue;
        }
        int closed = n >= 4 && hypot(u[0] - u[3 * n - 3], u[1] - u[3 * n - 2]) <= tolerance;
        if (closed)
            memcpy(u + 3 * (n - 1), u, 24);
        double *r = malloc(16 * (size_t)n), *w = malloc(24 * (size_t)n);
        for (int k = 0; k + 1 < n; k++)
        {
            double tx = u[3 * k + 3] - u[3 * k], ty = u[3 * k + 4] - u[3 * k + 1], l = hypot(tx, ty);
            r[2 * k] = ty / l, r[2 * k + 1] = -tx / l;
        }
        for (int k = 0; k < n; k++)
        {
            int a = k > 0 ? k - 1 : closed ? n - 2 : 0, b = k < n - 1 ? k : closed ? 0 : n - 2;
            double mx = r[2 * a] + r[2 * b], my = r[2 * a + 1] + r[2 * b + 1], den = 1 + r[2 * a] * r[2 * b] + r[2 * a + 1] * r[2 * b + 1];
            if (den < 1e-6)
                mx = r[2 * b], my = r[2 * b + 1], den = 1;
            w[3 * k] = u[3 * k] + distance * mx / den;
            w[3 * k + 1] = u[3 * k + 1] + distance * my / den;
            w[3 * k + 2] = u[3 * k + 2];
        }
        n = unloop(w, n, closed);
        geom_curve *g = new_curve(n);
        for (int k = 0; k < n; k++)
            for (int d = 0; d < 3; d++)
                g->xyz[3 * k + d] = o[d] + w[3 * k] * x[d] + w[3 * k + 1] * y[d] + w[3 * k + 2] * z[d];
        push(out, g);
        free(u), free(r), free(w);
    }
    return ok;
}
