/*
 * Cleans up a Rhino boundary curve by cutting out self-intersecting loops and sharp fold-backs,
 * and finds kink points for inspection. Simplify runs RemoveSelfIntersections first, then
 * SimplifyPolyCurve when the result is a PolyCurve. If the result still fails
 * HasSelfIntersectionIssues and fallback is allowed, it rebuilds the original boundary from 101
 * evenly spaced parameter samples filtered by SimplifyPoints, and uses that rebuild only when it
 * passes the same check. All methods are static and share no state, and tolerance is the one
 * distance passed through every step. SimplifyPolyCurve writes the index of each dropped segment
 * to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;


namespace CurveTools
{
    /// <summary>
    /// 曲线简化工具类，用于清理边界曲线
    /// </summary>
    public static class CurveSimplifier
    {
        /// <summary>
        /// 优化剪切边界，去除自相交线段
        /// </summary>
        /// <param name="boundary">原始剪切边界</param>
        /// <param name="tolerance">容差值</param>
        /// <param name="allowFallback">是否允许回退到采样重建</param>
        /// <returns>优化后的边界曲线</returns>
        public static Curve Simplify(Curve boundary, double tolerance, bool allowFallback = true)
        {
            // 一次优化
            if (boundary == null) return null;
            
            // 简化边界曲线，去除自相交线段
            Curve simplified = RemoveSelfIntersections(boundary, tolerance);

            // 二次优化专门针对PolyCurve类型
            if (simplified is PolyCurve polyCurve)
            {
                simplified = SimplifyPolyCurve(polyCurve, tolerance);
            }

            // 检查优化后的曲线是否仍有问题，如果有问题且允许回退
            if (allowFallback && HasSelfIntersectionIssues(simplified, tolerance))
            {
                // 尝试使用备用方法优化曲线
                Curve fallbackCurve = RebuildFromSamples(boundary, 100, tolerance);
                // The rebuild samples the original boundary rather than the simplified curve, and
                // is used only when it passes the same check; a null rebuild, or one that still
                // has issues, leaves simplified as the result even though it may still fail the
                // check.
                if (fallbackCurve != null && !HasSelfIntersectionIssues(fallbackCurve, tolerance))
                {
                    return fallbackCurve; // 如果备用方法更好，则使用备用方法的结果
                }
            }
            
            return simplified;
        }

        /// <summary>
        /// 简化边界曲线，去除自相交线段
        /// </summary>
        /// <param name="boundary">原始边界曲线</param>
        /// <param name="tolerance">处理容差</param>
        /// <returns>简化后的边界曲线</returns>
        private static Curve RemoveSelfIntersections(Curve boundary, double tolerance)
        {
            if (boundary == null)
                return null;

            // Each event gives two parameters on the same curve; for a crossing, ParameterA and
            // ParameterB are the two places where the curve passes through one point, so splitting
            // at both cuts the loop off as its own piece.
            CurveIntersections intersections = Intersection.CurveSelf(boundary, tolerance);
            // Without any self-intersection the input object itself is returned unchanged.
            if (intersections == null || intersections.Count == 0)
                return boundary;
                
            List<double> parameters = new List<double>();
            foreach (var intersection in intersections)
            {
                parameters.Add(intersection.ParameterA);
                parameters.Add(intersection.ParameterB);
            }
            
            // Distinct removes only exactly equal parameters; two nearly equal ones both stay as
            // split points.
            parameters = parameters.Distinct().OrderBy(t => t).ToList();
            
            var segments = boundary.Split(parameters);
            
            if (segments == null || segments.Length == 0)
                return boundary;
                
            // 寻找最长的子曲线
            var longest = segments.OrderByDescending(s => s.GetLength()).First();
            
            // 如果原始曲线是闭合的且被分割为多段，尝试保持闭合性
            if (boundary.IsClosed && segments.Length > 1)
            {
                // 按长度降序挑选端点互不重合的线段
                List<Curve> kept = new List<Curve>();
                // These are the ends of every kept piece, and a later piece is kept only if both
                // its ends lie at least tolerance away from all of them. A piece that sat next to
                // a kept piece on the original curve shares an end with it and is therefore
                // rejected.
                var endpoints = new HashSet<Point3d>();
                
                // 按长度从大到小排序
                foreach (var segment in segments.OrderByDescending(s => s.GetLength()))
                {
                    var pts = new {
                        start = segment.PointAtStart,
                        end = segment.PointAtEnd
                    };
                    
                    if (!endpoints.Any(p => p.DistanceTo(pts.start) < tolerance) && 
                        !endpoints.Any(p => p.DistanceTo(pts.end) < tolerance))
                    {
                        kept.Add(segment);
                        endpoints.Add(pts.start);
                        endpoints.Add(pts.end);
                    }
                }
                
                // The set starts empty, so the longest piece is always kept first. A closed input
                // split into several pieces therefore always gets its result from JoinCurves, and
                // only the first joined curve is returned; any other joined curves are dropped.
                if (kept.Count > 0)
                {
                    // 尝试重新连接成闭合曲线
                    return Curve.JoinCurves(kept, tolerance)[0];
                }
            }
            
            // Reached for an open input, or a closed one that split into a single piece; only the
            // longest piece between intersection points survives.
            return longest;
        }

        /// <summary>
        /// 简化多段线曲线，优化线段连接
        /// </summary>
        /// <param name="boundary">原始多段线曲线</param>
        /// <param name="tolerance">处理容差</param>
        /// <returns>简化后的多段线曲线</returns>
        private static Curve SimplifyPolyCurve(PolyCurve boundary, double tolerance)
        {
            // The tests below work on chords, the straight line from a segment's start to its end,
            // and ignore the segments' shapes.
            Curve[] segments = boundary.Explode();
            if (segments == null || segments.Length <= 1)
                return boundary;
                
            List<Curve> kept = new List<Curve>();
            // prevEnd is set once and never moved, so the fold-back test below measures from the
            // start of the whole curve.
            Point3d prevEnd = segments[0].PointAtStart;

            for (int i = 0; i < segments.Length; i++)
            {
                Curve current = segments[i];
                bool shouldKeep = true;
                
                // Only interior segments face this turn test, and the first and last always pass
                // it. Neighbours are taken from the exploded list, so a neighbour that was dropped
                // earlier still counts.
                if (i > 0 && i < segments.Length - 1)
                {
                    Point3d prevPoint = segments[i - 1].PointAtEnd;
                    Point3d currentStart = current.PointAtStart;
                    Point3d currentEnd = current.PointAtEnd;
                    Point3d nextStart = segments[i + 1].PointAtStart;
                    
                    Vector3d v1 = prevPoint - segments[i - 1].PointAtStart;
                    Vector3d v2 = currentEnd - currentStart;
                    Vector3d v3 = segments[i + 1].PointAtEnd - nextStart;
                    
                    v1.Unitize();
                    v2.Unitize();
                    v3.Unitize();
                    
                    double angle1 = v1 * v2;
                    double angle2 = v2 * v3;
                    
                    // Unit chords with a dot product below -0.866 meet at more than about 150
                    // degrees, so the path nearly reverses, and a reversal at either end of this
                    // segment drops it. For example, chords (1,0,0) and then (-1,0.1,0) give about
                    // -0.995.
                    if (angle1 < -0.866 || angle2 < -0.866)
                    {
                        shouldKeep = false;
                        Console.WriteLine($"{StringTable.GetCachedString468()}{i}{StringTable.GetCachedString469()}");
                    }
                }
                
                if (shouldKeep && kept.Count > 2 && !boundary.IsClosed)
                {
                    double distToPrev = current.PointAtEnd.DistanceTo(prevEnd);
                    // The fold-back test compares the end of the current segment with the start of
                    // the first segment against 10% of the kept length plus this segment. For
                    // example, kept plus current of 50 units and an end within 5 units of the
                    // start drops the segment. The final segment is exempt so that a loop can
                    // still return to its start; a closed boundary, whose last segments all come
                    // back near its start, skips this test.
                    double totalDist = kept.Sum(c => c.GetLength()) + current.GetLength();
                    
                    if (distToPrev < totalDist * 0.1 && i < segments.Length - 1)
                    {
                        shouldKeep = false;
                        Console.WriteLine($"{StringTable.GetCachedString468()}{i}{StringTable.GetCachedString470()}");
                    }
                }
                
                if (shouldKeep && kept.Count > 0 && !boundary.IsClosed)
                {
                    // The reference direction runs from the start of the first kept segment to the
                    // end of the last kept one. The candidate chord runs from that end to this
                    // segment's end, so a gap left by a dropped segment is bridged in the test.
                    Point3d start = kept[0].PointAtStart;
                    Point3d end = kept[kept.Count - 1].PointAtEnd;
                    Point3d newEnd = current.PointAtEnd;
                    
                    Vector3d dir1 = end - start;
                    Vector3d dir2 = newEnd - end;
                    
                    if (dir1.Length > tolerance && dir2.Length > tolerance)
                    {
                        dir1.Unitize();
                        dir2.Unitize();
                        
                        // -0.5 is cos 120°. A segment is rejected when its chord runs more than
                        // 120° against the overall start-to-end direction of what is already kept.
                        // A closed boundary turns all the way round, so it skips this test.
                        // Chords no longer than tolerance are skipped, so Unitize never sees a
                        // near-zero vector.
                        if (dir1 * dir2 < -0.5)
                        {
                            shouldKeep = false;
                            Console.WriteLine($"{StringTable.GetCachedString468()}{i}{StringTable.GetCachedString471()}");
                        }
                    }
                }
                
                if (shouldKeep)
                {
                    kept.Add(current);
                }
            }
            
            // Dropped segments leave gaps between their neighbours, and JoinCurves only bridges
            // gaps within tolerance, so it may return several curves, of which only the first is
            // used.
            if (kept.Count > 0)
            {
                if (kept.Count == 1)
                    return kept[0];
                    
                Curve[] joined = Curve.JoinCurves(kept, tolerance);
                if (joined != null && joined.Length > 0)
                    return joined[0];
            }
            
            // The first segment passes every test, so kept is never empty here. This line is
            // reached only when joining gives no curve, and then the input PolyCurve is returned
            // unchanged.
            return boundary;
        }

        /// <summary>
        /// 通过采样点创建优化的曲线
        /// </summary>
        /// <param name="originalCurve">原始曲线</param>
        /// <param name="sampleCount">采样点数量</param>
        /// <param name="tolerance">处理容差</param>
        /// <returns>优化后的曲线</returns>
        private static Curve RebuildFromSamples(Curve originalCurve, int sampleCount, double tolerance)
        {
            if (originalCurve == null) return null;
            
            var samples = new List<Point3d>();
            Interval domain = originalCurve.Domain;
            
            // Builds sampleCount + 1 points at equal parameter steps, with both ends of the domain
            // included; with 100, i = 50 gives the normalized parameter 0.5, the middle of the
            // domain. Equal parameter steps need not be equal arc-length steps.
            for (int i = 0; i <= sampleCount; i++)
            {
                double parameter = domain.ParameterAt(i / (double)sampleCount);
                samples.Add(originalCurve.PointAt(parameter));
            }
            
            var simplified = SimplifyPoints(samples, tolerance);
            
            // Fewer than two surviving points cannot form a curve, so the original curve is
            // returned.
            if (simplified.Count < 2) return originalCurve;
            
            Curve rebuilt = null;
            // A degree-1 input is rebuilt as a polyline and a degree-2 input as a degree-2
            // interpolation; any other degree is interpolated with degree 3.
            if (originalCurve.Degree == 1)
                rebuilt = new PolylineCurve(simplified);
            else if (originalCurve.Degree == 2)
                rebuilt = Curve.CreateInterpolatedCurve(simplified, 2);
            else
                rebuilt = Curve.CreateInterpolatedCurve(simplified, 3);
                
            // A closed input whose rebuild ends within ten tolerances of its start is closed with
            // MakeClosed, for example a gap of 0.08 with tolerance 0.01. Larger gaps leave the
            // rebuild open.
            if (originalCurve.IsClosed && rebuilt != null && !rebuilt.IsClosed)
            {
                var start = rebuilt.PointAtStart;
                var end = rebuilt.PointAtEnd;
                
                if (start.DistanceTo(end) < tolerance * 10)
                {
                    rebuilt.MakeClosed(tolerance);
                }
            }
            
            // A null rebuild falls back to the original curve.
            return rebuilt ?? originalCurve;
        }

        /// <summary>
        /// 简化点列表，去除非必要顶点
        /// </summary>
        /// <param name="points">原始点列表</param>
        /// <param name="tolerance">简化容差</param>
        /// <returns>简化后的点列表</returns>
        private static List<Point3d> SimplifyPoints(List<Point3d> points, double tolerance)
        {
            // Two points or fewer come back as the same list instance, not a copy.
            if (points.Count <= 2)
                return points;
                
            // The first point is always kept. Each interior point is compared with the last kept
            // point rather than the last input point, so after a run of skipped points the next
            // point is judged against the point before the run.
            var result = new List<Point3d> { points[0] };
            var startPoint = points[0];

            for (int i = 1; i < points.Count - 1; i++)
            {
                Point3d prevPoint = result[result.Count - 1];
                Point3d currentPoint = points[i];
                Point3d nextPoint = points[i + 1];
                
                Vector3d v1 = currentPoint - prevPoint;
                Vector3d v2 = nextPoint - currentPoint;
                
                // The turn test is applied only when both legs are longer than tolerance, so no
                // near-zero vector is unitized. A dot product below -0.707 means a turn of more
                // than about 135 degrees, and the point is skipped.
                if (v1.Length > tolerance && v2.Length > tolerance)
                {
                    v1.Unitize();
                    v2.Unitize();
                    
                    if (v1 * v2 < -0.707)
                        continue;
                }
                
                // Once more than 10 points are kept, the length of the kept polyline is recomputed
                // for every candidate, and a point closer to the first point than 20% of that
                // length is skipped. For example, with a kept path of 50 units, any point within
                // 10 units of the start is dropped, so the path cannot come back near its start.
                if (result.Count > 10)
                {
                    double distToStart = currentPoint.DistanceTo(startPoint);
                    double pathLength = 0;
                    for (int j = 1; j < result.Count; j++)
                        pathLength += result[j].DistanceTo(result[j - 1]);
                        
                    if (distToStart < pathLength * 0.2)
                        continue;
                }
                
                result.Add(currentPoint);
            }
            
            // The last input point is added when it lies more than tolerance from the last kept
            // point. If only the first point was kept, it is added regardless, so an input of
            // three or more points always yields at least two.
            Point3d lastPoint = points[points.Count - 1];
            if (result.Count > 1)
            {
                Point3d lastKeptPoint = result[result.Count - 1];
                if ((lastPoint - lastKeptPoint).Length > tolerance)
                    result.Add(lastPoint);
            }
            else
            {
                result.Add(lastPoint);
            }
                
            return result;
        }

        /// <summary>
        /// 判断曲线是否可能包含自相交
        /// </summary>
        /// <param name="curve">要检查的曲线</param>
        /// <param name="tolerance">相交检测容差</param>
        /// <returns>如果曲线可能包含自相交则返回true</returns>
        private static bool HasSelfIntersectionIssues(Curve curve, double tolerance)
        {
            // A null curve counts as having issues.
            if (curve == null)
                return true;
                
            CurveIntersections selfIntersections = Intersection.CurveSelf(curve, tolerance);
            if (selfIntersections != null && selfIntersections.Count > 0)
                return true;
                
            // An open curve whose ends lie closer than a tenth of its length counts as a
            // near-loop; a 40-unit curve with its ends 3 units apart returns true. Closed curves
            // are judged by intersections alone.
            if (!curve.IsClosed)
            {
                Point3d start = curve.PointAtStart;
                Point3d end = curve.PointAtEnd;
                
                double length = curve.GetLength();
                if (start.DistanceTo(end) < length * 0.1)
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// 分析曲线并返回潜在的问题点
        /// </summary>
        /// <param name="curve">要分析的曲线</param>
        /// <param name="tolerance">分析容差</param>
        /// <returns>关键点列表</returns>
        public static List<Point3d> FindKinkPoints(Curve curve, double tolerance)
        {
            // Points are gathered in two passes, so the same point may appear more than once.
            var points = new List<Point3d>();
            
            var selfIntersections = Intersection.CurveSelf(curve, tolerance);
            if (selfIntersections != null)
            {
                foreach (var intersection in selfIntersections)
                {
                    // Only ParameterA of each event is evaluated, which gives one point per
                    // intersection.
                    points.Add(curve.PointAt(intersection.ParameterA));
                }
            }
            
            if (curve is PolyCurve polyCurve)
            {
                var segments = polyCurve.Explode();
                // Consecutive exploded segments are compared by chord direction, and a reversal
                // past about 150 degrees records their shared joint. The pair formed by the last
                // and first segments of a closed curve is not compared.
                for (int i = 0; i < segments.Length - 1; i++)
                {
                    Point3d segmentEnd = segments[i].PointAtEnd;
                    Point3d nextStart = segments[i + 1].PointAtStart;
                    Point3d nextEnd = segments[i + 1].PointAtEnd;
                    
                    Vector3d v1 = segmentEnd - segments[i].PointAtStart;
                    Vector3d v2 = nextEnd - nextStart;
                    
                    v1.Unitize();
                    v2.Unitize();
                    
                    if (v1 * v2 < -0.866)
                    {
                        points.Add(segmentEnd);
                    }
                }
            }
            
            return points;
        }
    }
}
