/*
 * Arranges panel layouts and piece assemblers on the plane and turns their curves into a flat list
 * of tagged CurveItems, plus a second list of outline items. Build runs Prepare first, which sorts
 * the inputs, shifts them and spreads them out from an area-weighted centre. The CollectCurves
 * overloads then go through the panels, then the assemblers, down to each profile's curve items.
 * Flagged curves with a nonzero offset are grouped by offset value, joined and offset to both
 * sides. OffsetAndSort keeps one side as valid curves and sends the other side, with the joined
 * zero-offset curves, through CurveHelpers.ProcessCurves, where the results are tagged invalid.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace CurveTools {
   public class Unfolder
   {
      /// <summary>
      /// Set by the constructor and reordered in place by Prepare, so after Build it follows the
      /// elements' sort order.
      /// </summary>
      public System.Collections.Generic.List<PanelLayout> Panels;
      /// <summary>
      /// Replaced as a whole on each Build. Until Build runs it is an empty list.
      /// </summary>
      public System.Collections.Generic.List<CurveItem> Result = new System.Collections.Generic.List<CurveItem>();
      /// <summary>
      /// Null until Build runs. Build replaces it with the outline list gathered alongside Result,
      /// and Outlines returns it.
      /// </summary>
      System.Collections.Generic.List<CurveItem> outlines;

      private System.Collections.Generic.List<double> angles = new System.Collections.Generic.List<double>();

      public System.Collections.Generic.List<CurveItem> Outlines { get { return this.outlines; } }

      private void SetOutlines(System.Collections.Generic.List<CurveItem> _items) { this.outlines = _items; }

      public System.Collections.Generic.List<double> Angles() { return this.angles; }

      public void SetAngles(System.Collections.Generic.List<double> _values) { this.angles = _values; }

      /// <summary>
      /// Assemblers are handled after the panels in Prepare, ComputeCenter, Spread and curve
      /// collection.
      /// </summary>
      private System.Collections.Generic.List<PieceAssembler> pieces = new System.Collections.Generic.List<PieceAssembler>();

      /// <summary>
      /// Stays an empty list unless the constructor receives at least two values.
      /// </summary>
      public System.Collections.Generic.List<double> Size = new System.Collections.Generic.List<double>();
      private double sizeA;
      private double sizeB;



      /// <summary>
      /// The lists are kept by reference, not copied, so the sorting in Prepare also reorders the
      /// caller's panel and assembler lists.
      /// </summary>
      public Unfolder(System.Collections.Generic.List<PanelLayout> _panels, System.Collections.Generic.List<PieceAssembler> _pieces, System.Collections.Generic.List<double> _size)
      {
         // A null size list, or one with fewer than two values, is ignored, and sizeA and sizeB
         // stay 0.
         if (_size != null && _size.Count > 1)
         {
            Size = _size;
            sizeA = Size[0];
            sizeB = Size[1];
         }
         Panels = _panels;
         pieces = _pieces;
      }


      

      /// <summary>
      /// Order matters: Prepare moves the geometry before any curve is read, so the collected
      /// curves carry their final positions.
      /// </summary>
      public void Build()
      {
         Prepare();
         System.Collections.Generic.List<CurveItem> _outline;
         Result = this.CollectCurves(out _outline);
         this.SetOutlines(_outline);
      }



      /// <summary>
      /// Panels are collected before assemblers, so panel curves come first in both Result and the
      /// outline list.
      /// </summary>
      System.Collections.Generic.List<CurveItem> CollectCurves(out System.Collections.Generic.List<CurveItem> _outline)
      {
         System.Collections.Generic.List<CurveItem> _result = new System.Collections.Generic.List<CurveItem>();
         _outline = new System.Collections.Generic.List<CurveItem>();
         System.Collections.Generic.List<CurveItem> _panelCurves;
         _panelCurves = this.CollectCurves(this.Panels, out var _partOutline);
         _outline.AddRange(_partOutline);
         _result.AddRange(_panelCurves);

         System.Collections.Generic.List<CurveItem> _pieceCurves;
         _pieceCurves = this.CollectCurves(this.pieces, out _partOutline);
         _outline.AddRange(_partOutline);
         _result.AddRange(_pieceCurves);
         return _result;
      }

      /// <summary>
      /// Concatenates the curves of each assembler in list order, keeping the outline list in step.
      /// </summary>
      private System.Collections.Generic.List<CurveItem> CollectCurves(System.Collections.Generic.List<PieceAssembler> _assemblers, out System.Collections.Generic.List<CurveItem> _outline)
      {
         System.Collections.Generic.List<CurveItem> _result = new System.Collections.Generic.List<CurveItem>();
         _outline = new System.Collections.Generic.List<CurveItem>();
         for (int i = 0; i < _assemblers.Count; i++)
         {
            var _items = this.CollectCurves(_assemblers[i], out var _assemblerOutline);
            _outline.AddRange(_assemblerOutline);
            _result.AddRange(_items);
         }
         return _result;
      }

      /// <summary>
      /// Concatenates the curves of each panel in list order, keeping the outline list in step.
      /// </summary>
      private System.Collections.Generic.List<CurveItem> CollectCurves(System.Collections.Generic.List<PanelLayout> _panels, out System.Collections.Generic.List<CurveItem> _outline)
      {
         System.Collections.Generic.List<CurveItem> _result = new System.Collections.Generic.List<CurveItem>();
         _outline = new System.Collections.Generic.List<CurveItem>();
         for (int i = 0; i < _panels.Count; i++)
         {
            var _items = CollectCurves(_panels[i], out var _panelOutline);
            _result.AddRange(_items);
            _outline.AddRange(_panelOutline);
         }
         return _result;
      }



      /// <summary>
      /// Only the first joined brep is used. The brep's outer naked edges go to the outline only.
      /// Flagged curves are first snapped to those edges, then split by offset. The order of items
      /// in the result is: unflagged visible curves as ends, joined seams marked primary, processed
      /// curves marked invalid, outer offsets marked valid, profile outlines, then panel extras.
      /// </summary>
      static System.Collections.Generic.List<CurveItem> CollectCurves(PanelLayout _panel, out System.Collections.Generic.List<CurveItem> _outline)
      {
         Rhino.Geometry.Brep _brep = null;
         if (_panel.JoinedBreps.Count > 0)
            _brep = _panel.JoinedBreps[0];

         System.Collections.Generic.List<CurveItem> _result = new System.Collections.Generic.List<CurveItem>();
         _outline = new System.Collections.Generic.List<CurveItem>();
         System.Collections.Generic.List<ValuedCurve> _offsetItems = new System.Collections.Generic.List<ValuedCurve>();
         System.Collections.Generic.List<Rhino.Geometry.Curve> _plainCurves = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         System.Collections.Generic.List<Rhino.Geometry.Curve> _joined = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         System.Collections.Generic.List<double> _offsets = new System.Collections.Generic.List<double>();

         if (_brep != null)
         {
            // This runs before the curve items are read below, so any flagged curve that gets
            // matched is offset from the brep edge rather than from its own geometry.
            MatchNakedEdges(_panel.GetPieces(), _brep);

            // The arguments (true, false) ask for outer naked edges only, without inner holes.
            // Each edge goes into the outline list as a selected item and never into the result.
            var _edges = _brep.DuplicateNakedEdgeCurves(true, false);
            foreach (var _edge in _edges)
            {
               var _item = new CurveItem(_edge);
               _item.IsSelected(true); _outline.Add(_item);
            }
         }

         foreach (var _profile in _panel.GetPieces())
         {
            foreach (var _curveItem in _profile.CurveItems())
            {
               // This is a three-way split. Flagged curves with an offset are grouped. Flagged
               // curves with offset 0 are joined as plain curves. Unflagged curves that are not
               // hidden become end items in both lists, and hidden unflagged curves are dropped.
               if (_curveItem.IsFlagged())
               {
                  if (_curveItem.Offset() != 0)
                  {
                     _offsetItems.Add(_curveItem);
                     _offsets.Add(_curveItem.Offset());
                  }
                  else
                     _plainCurves.Add(_curveItem.Curve());
               }
               else if (!_curveItem.IsHidden)
               {
                  var _item = new CurveItem(_curveItem.Curve()); _item.IsEnd(true);
                  _result.Add(_item);
                  var _outlineItem = new CurveItem(_curveItem.Curve()); _outlineItem.IsSelected(true); _outlineItem.IsEnd(true);
                  _outline.Add(_outlineItem);
               }
            }
         }


         // Zero-offset flagged curves are joined with JoinCurves' default tolerance.
         _joined.AddRange(Curve.JoinCurves(_plainCurves));

         var _innerOffsets = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         var _outerOffsets = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         // Distinct compares doubles exactly. Offsets [3, 3, 5] make two groups, but 3.0 and
         // 3.0000001 would make separate groups.
         foreach (double _offset in _offsets.Distinct())
         {
            var _group = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
            foreach (ValuedCurve _candidate in _offsetItems)
            {
               if (_candidate.Offset() == _offset)
                  _group.Add(_candidate.Curve());
            }
            // Curves of one offset group are joined within 0.5. Each joined seam is kept as a
            // primary item before it is offset.
            foreach (var _seam in Curve.JoinCurves(_group, 0.5))
            {
               var _item = new CurveItem(_seam);
               _item.IsPrimary = true;
               _result.Add(_item);

               if (_offset != 0)
               {
                  // The first list is the side kept as valid output. The second list is merged
                  // with the plain joined curves for processing.
                  OffsetAndSort(_panel, _seam, _offset, out var _first, out var _second);
                  _outerOffsets.AddRange(_first);
                  _innerOffsets.AddRange(_second);
               }
            }

         }

         // The discarded offset side goes through processing together with the joined zero-offset
         // curves.
         _joined.AddRange(_innerOffsets);

         // Everything CurveHelpers.ProcessCurves returns is tagged invalid, whatever its source.
         var _processed = CurveHelpers.ProcessCurves(_joined, 400, true);
         for (var i = 0; i < _processed.Count; i++)
         {
            var _item = new CurveItem(_processed[i]); _item.IsInvalid = true;
            _result.Add(_item);
         }

         // The kept offset side is tagged valid and added after the processed curves.
         for (var i = 0; i < _outerOffsets.Count; i++)
         {
            var _item = new CurveItem(_outerOffsets[i]); _item.IsValid = true;
            _result.Add(_item);
         }

         // Profile outlines and panel extras are added to both lists as end items, and the outline
         // copies are also selected.
         foreach (var _profile in _panel.GetPieces())
         {
            foreach (var _curve in _profile.Outline)
            {
               var _item = new CurveItem(_curve); _item.IsEnd(true);
               _result.Add(_item);
               var _outlineItem = new CurveItem(_curve); _outlineItem.IsSelected(true); _outlineItem.IsEnd(true);
               _outline.Add(_outlineItem);
            }
         }

         foreach (var _curve in _panel.GetExtras())
         {
            var _outlineItem = new CurveItem(_curve); _outlineItem.IsSelected(true); _outlineItem.IsEnd(true);
            _outline.Add(_outlineItem);
            var _item = new CurveItem(_curve); _item.IsEnd(true);
            _result.Add(_item);
         }


         return _result;
      }


      /// <summary>
      /// Matches each flagged curve to the closest naked edge that has not been used yet and writes
      /// a copy of that edge back into the item. Polycurve edges are first split into segments.
      /// Matching happens only when the segment count equals the flagged count; otherwise nothing
      /// changes. The matching is greedy in flagged order, so earlier curves get first pick even
      /// when a later curve would fit that edge better.
      /// </summary>
      private static void MatchNakedEdges(System.Collections.Generic.List<BrepProfile> _profiles, Rhino.Geometry.Brep _brep)
      {
         var _edges = ExplodePolyCurves(new System.Collections.Generic.List<Rhino.Geometry.Curve>(_brep.DuplicateNakedEdgeCurves(true, false)));

         var _flagged = new System.Collections.Generic.List<ValuedCurve>();
         foreach (var _profile in _profiles)
         {
            foreach (var _curveItem in _profile.CurveItems())
            {
               if (_curveItem.IsFlagged())
               {
                  _flagged.Add(_curveItem);
               }
            }
         }

         if (_flagged.Count == _edges.Count)
         {
            // Marks edges already taken, so no edge is assigned to two flagged curves.
            var _used = new bool[_edges.Count];
            for (var i = 0; i < _flagged.Count; i++)
            {
               var _source = _flagged[i].Curve();
               var _bestIndex = -1;
               var _bestScore = double.MaxValue;
               for (var j = 0; j < _edges.Count; j++)
               {
                  if (_used[j])
                     continue;

                  var _edge = _edges[j];
                  // CurveDistance returns a lower score for closer curves. The smallest score
                  // found so far wins, and on a tie the earlier edge is kept.
                  var _score = CurveDistance(_source, _edge);
                  if (_score < _bestScore)
                  {
                     _bestScore = _score;
                     _bestIndex = j;
                  }
               }

               if (_bestIndex >= 0)
               {
                  // The Curve setter puts the duplicated edge into the flagged item, so the
                  // collection that follows sees the edge geometry.
                  _flagged[i].Curve(_edges[_bestIndex].DuplicateCurve());
                  _used[_bestIndex] = true;
               }


            }
         }
      }

      

      /// <summary>
      /// Builds a weighted dissimilarity score that is 0 for identical curves. It sums the endpoint
      /// distance ×2 (taking the better of the two orientations), the midpoint distance ×1.5, the
      /// length difference ×1 and the mean distance at interior samples ×0.5.
      /// </summary>
      private static double CurveDistance(Curve _first, Curve _second)
      {
         var _score = 0.0;

         var _endWeight = 2.0;
         var _midWeight = 1.5;
         var _lengthWeight = 1.0;
         var _sampleWeight = 0.5;

         
         var _firstStart = _first.PointAtStart;
         var _firstEnd = _first.PointAtEnd;
         var _secondStart = _second.PointAtStart;
         var _secondEnd = _second.PointAtEnd;

         // Both pairings are summed so that a reversed copy of a curve still scores 0 on the
         // endpoint term.
         var _sameDirection = _firstStart.DistanceTo(_secondStart) + _firstEnd.DistanceTo(_secondEnd);
         var _reversed = _firstStart.DistanceTo(_secondEnd) + _firstEnd.DistanceTo(_secondStart);

         var _endDistance = Math.Min(_sameDirection, _reversed);
         _score += _endDistance * _endWeight;

         
         var _firstMid = _first.PointAtNormalizedLength(0.5);
         var _secondMid = _second.PointAtNormalizedLength(0.5);
         _score += _firstMid.DistanceTo(_secondMid) * _midWeight;

         
         var _firstLength = _first.GetLength();
         var _secondLength = _second.GetLength();
         var _lengthDifference = Math.Abs(_firstLength - _secondLength);
         _score += _lengthDifference * _lengthWeight;

      
         // With 5 samples the loop visits t = 0.25, 0.5 and 0.75, and the sum is divided by 3.
         // Unlike the endpoint term, this term depends on direction. For example, a line of length
         // 10 against its reversal gives 5 + 0 + 5 = 10, a mean of 10/3, and about 1.67 after
         // weighting.
         var _samples = 5;
         var _sampleSum = 0.0;
         for (var i = 1; i < _samples - 1; i++)
         {
            var _t = (double)i / (_samples - 1);
            var _firstPoint = _first.PointAtNormalizedLength(_t);
            var _secondPoint = _second.PointAtNormalizedLength(_t);
            _sampleSum += _firstPoint.DistanceTo(_secondPoint);
         }
         _score += (_sampleSum / (_samples - 2)) * _sampleWeight;

         return _score;
      }

      /// <summary>
      /// Recursion flattens nested polycurves into their leaf segments. A curve that is not a
      /// polycurve is added as the same object, not a copy.
      /// </summary>
      static System.Collections.Generic.List<Rhino.Geometry.Curve> ExplodePolyCurves(
     System.Collections.Generic.List<Rhino.Geometry.Curve> _curves)
      {
         var _result = new System.Collections.Generic.List<Rhino.Geometry.Curve>();

         foreach (var _curve in _curves)
         {
            if (_curve is Rhino.Geometry.PolyCurve _polyCurve)
            {
               var _segments = ExplodePolyCurves(
                  new System.Collections.Generic.List<Rhino.Geometry.Curve>(_polyCurve.Explode())
               );
               _result.AddRange(_segments);
            }
            else
            {
               _result.Add(_curve);
            }
         }

         return _result;
      }

      /// <summary>
      /// Only the profiles from Pieces are gathered, each with its own outline.
      /// </summary>
      private System.Collections.Generic.List<CurveItem> CollectCurves(PieceAssembler _assembler, out System.Collections.Generic.List<CurveItem> _outline)
      {
         System.Collections.Generic.List<CurveItem> _result = new System.Collections.Generic.List<CurveItem>();
         _outline = new System.Collections.Generic.List<CurveItem>();
         // Each profile of the assembler is collected in the order returned by Pieces().
         foreach (var _profile in _assembler.Pieces())
         {
            var _items = this.CollectCurves(_profile, out var _profileOutline);
            _outline.AddRange(_profileOutline);
            _result.AddRange(_items);
         }
         return _result;
      }

      /// <summary>
      /// Unlike the panel overload, this one does no edge matching and has no hidden check, so
      /// every unflagged curve becomes an end item. Flagged curves also go into the outline as
      /// selected items without the end mark, and the joined seams are not marked primary. Offsets
      /// use the profile's body or centre.
      /// </summary>
      private System.Collections.Generic.List<CurveItem> CollectCurves(BrepProfile _profile, out System.Collections.Generic.List<CurveItem> _outline)
      {
         _outline = new System.Collections.Generic.List<CurveItem>();
         System.Collections.Generic.List<CurveItem> _result = new System.Collections.Generic.List<CurveItem>();
         System.Collections.Generic.List<ValuedCurve> _offsetItems = new System.Collections.Generic.List<ValuedCurve>();
         System.Collections.Generic.List<Rhino.Geometry.Curve> _plainCurves = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         System.Collections.Generic.List<Rhino.Geometry.Curve> _joined = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         System.Collections.Generic.List<double> _offsets = new System.Collections.Generic.List<double>();

         foreach (var _curveItem in _profile.CurveItems())
         {
            if (_curveItem.IsFlagged())
            {
               if (_curveItem.Offset() != 0)
               {
                  _offsetItems.Add(_curveItem);
                  _offsets.Add(_curveItem.Offset());
                  // Flagged curves stay visible in the outline as selected items, but they are not
                  // marked as ends.
                  var _outlineItem = new CurveItem(_curveItem.Curve()); _outlineItem.IsSelected(true);
                  _outline.Add(_outlineItem);
               }
               else
               {
                  _plainCurves.Add(_curveItem.Curve());
                  var _outlineItem = new CurveItem(_curveItem.Curve()); _outlineItem.IsSelected(true);
                  _outline.Add(_outlineItem);
               }
            }
            else
            {
               var _item = new CurveItem(_curveItem.Curve()); _item.IsEnd(true);
               _result.Add(_item);
               var _outlineItem = new CurveItem(_curveItem.Curve()); _outlineItem.IsSelected(true); _outlineItem.IsEnd(true);
               _outline.Add(_outlineItem);
            }
         }


         _joined.AddRange(Curve.JoinCurves(_plainCurves));


         var _innerOffsets = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         var _outerOffsets = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         foreach (double _offset in _offsets.Distinct())
         {
            var _group = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
            foreach (ValuedCurve _candidate in _offsetItems)
            {
               if (_candidate.Offset() == _offset)
                  _group.Add(_candidate.Curve());
            }
            foreach (var _seam in Curve.JoinCurves(_group, 0.5))
            {
               var _item = new CurveItem(_seam);
               _result.Add(_item);

               if (_offset != 0)
               {
                  // The instance overload decides which side to keep using the profile's body, or
                  // its centre when there is no body.
                  this.OffsetAndSort(_profile, _seam, _offset, out var _first, out var _second);
                  _outerOffsets.AddRange(_first);
                  _innerOffsets.AddRange(_second);
               }
            }
         }

         _joined.AddRange(_innerOffsets);

         // As in the panel overload, every processed curve is tagged invalid and the kept offsets
         // that follow are tagged valid.
         var _processed = CurveHelpers.ProcessCurves(_joined, 400, true);
         for (var i = 0; i < _processed.Count; i++)
         {
            var _item = new CurveItem(_processed[i]); _item.IsInvalid = true;
            _result.Add(_item);
         }

         for (var i = 0; i < _outerOffsets.Count; i++)
         {
            var _item = new CurveItem(_outerOffsets[i]); _item.IsValid = true;
            _result.Add(_item);
         }

         foreach (var _curve in _profile.Outline)
         {
            var _item = new CurveItem(_curve); _item.IsEnd(true);
            _result.Add(_item);
            var _outlineItem = new CurveItem(_curve); _outlineItem.IsSelected(true); _outlineItem.IsEnd(true);
            _outline.Add(_outlineItem);
         }

         return _result;
      }

      
      /// <summary>
      /// Offsets the seam by +distance and by −distance through UnrollApi with tolerance 0.5. With
      /// no body, the plus offsets become first when CurveHelpers.IsNearerToFirstGroup returns true
      /// for (plus, minus, profile centre). With a body, CurveHelpers.CompareCurveLengthsOnBrep
      /// makes the same choice against that body. Otherwise the minus offsets become first.
      /// </summary>
      void OffsetAndSort(BrepProfile _profile, Rhino.Geometry.Curve _seam, double _distance, out System.Collections.Generic.List<Rhino.Geometry.Curve> _first, out System.Collections.Generic.List<Rhino.Geometry.Curve> _second)
      {
         _first = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         _second = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         var _center = _profile.Center;
         UnrollApi.OffsetCurves(_seam, out var _plus, 0.5, _distance);
         UnrollApi.OffsetCurves(_seam, out var _minus, 0.5, -_distance);
         var _noBody = false;
         if (_profile.Body() == null) _noBody = true;

         if (_noBody)
         {
            if (CurveHelpers.IsNearerToFirstGroup(_plus, _minus, _center))
            {
               _first = _plus;
               _second = _minus;
            }
            else
            {
               _first = _minus;
               _second = _plus;
            }
         }
         else
         {
            if (CurveHelpers.CompareCurveLengthsOnBrep(_plus, _minus, _profile.Body()))
            {
               _first = _plus;
               _second = _minus;
            }
            else
            {
               _first = _minus;
               _second = _plus;
            }
         }
      }
      /// <summary>
      /// Works like the profile overload, but with tolerance 0.001, the panel's computed centroid
      /// as the centre, and the first joined brep as the body. The brep test falls back to the
      /// centroid when the list is null, empty or starts with null.
      /// </summary>
      static void OffsetAndSort(PanelLayout _panel, Rhino.Geometry.Curve _seam, double _distance, out System.Collections.Generic.List<Rhino.Geometry.Curve> _first, out System.Collections.Generic.List<Rhino.Geometry.Curve> _second)
      {
         var _center = _panel.ComputeCentroid();
         _second = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         _first = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
         UnrollApi.OffsetCurves(_seam, out var _plus, 0.001, _distance);
         UnrollApi.OffsetCurves(_seam, out var _minus, 0.001, -_distance);
         var _noBrep = false;
         if (_panel.JoinedBreps == null) _noBrep = true;
         else if (_panel.JoinedBreps.Count == 0) _noBrep = true;
         else if (_panel.JoinedBreps[0] == null) _noBrep = true;

         if (_noBrep)
         {
            if (CurveHelpers.IsNearerToFirstGroup(_plus, _minus, _center))
            {
               _first = _plus;
               _second = _minus;
            }
            else
            {
               _first = _minus;
               _second = _plus;
            }
         }
         else
         {
            if (CurveHelpers.CompareCurveLengthsOnBrep(_plus, _minus, _panel.JoinedBreps[0]))
            {
               _first = _plus;
               _second = _minus;
            }
            else
            {
               _first = _minus;
               _second = _plus;
            }
         }
      }







      /// <summary>
      /// The first panel after sorting gets the closure flag. Every panel and assembler is then
      /// moved −7000 in Y before the centre is computed, so the centre moves by the same amount.
      /// Spread then pushes each item away from that centre.
      /// </summary>
      public void Prepare()
      {
         this.Panels.Sort();
         if (this.pieces.Count != 0)
            this.pieces.Sort();

         if (this.Panels.Count >= 1)
            this.Panels[0].SetHasClosure(true);

         double _shift = -7000; 

         for (var i = 0; i < Panels.Count; i++)
         {
            Panels[i].TranslateAll(0, _shift);
         }

         for (var i = 0; i < pieces.Count; i++)
         {
            pieces[i].Translate(0, _shift);
         }

         // The centre is computed after the shift, from the moved anchors and origins.
         this.ComputeCenter(out var _centerX, out var _centerY);

         var _center = new Rhino.Geometry.Point3d(_centerX, _centerY, 0);
         var _pieceX = 1.01;
         var _panelY = 2.7;
         var _pieceY = 0.1;
         var _panelX = 0.1;
         this.Spread(_center, pieceScaleX: _pieceX, panelScaleY: _panelY, pieceScaleY: _pieceY, panelScaleX: _panelX);
      }


      /// <summary>
      /// Moving by unit direction × scale × distance is the same as scaling the offset from the
      /// centre per axis. A panel at (100, 200) from the centre moves by (0.1·100, 2.7·200) = (10,
      /// 540). An item exactly at the centre has distance 0 and stays put.
      /// </summary>
      private void Spread(Rhino.Geometry.Point3d _center, double pieceScaleX, double panelScaleY, double pieceScaleY, double panelScaleX)
      {
         for (var i = 0; i < Panels.Count; i++)
         {
            var _direction = new Rhino.Geometry.Vector3d(Panels[i].GetAnchor() - _center);
            var _distance = _direction.Length;
            _direction.Unitize();

            Panels[i].TranslateAll(_direction.X * panelScaleX * _distance, _direction.Y * panelScaleY * _distance);

         }
         // Assemblers use their own per-axis factors, 1.01 in X and 0.1 in Y, so they spread
         // mostly sideways while panels spread mostly vertically.
         for (var i = 0; i < pieces.Count; i++)
         {
            var _direction = new Rhino.Geometry.Vector3d(pieces[i].Origin() - _center);
            var _distance = _direction.Length;
            _direction.Unitize();

            pieces[i].Translate(_direction.X * pieceScaleX * _distance, _direction.Y * pieceScaleY * _distance);
         }
         // CenterPieces runs only after every assembler has been moved, in a separate pass.
         for (var i = 0; i < pieces.Count; i++)
         {
            pieces[i].CenterPieces();

         }
      }

      /// <summary>
      /// Blends the panel centre and the assembler centre, each weighted by its total area. Panels
      /// of area 30 centred at (0, 0) and assemblers of area 10 centred at (40, 0) give x = (0 +
      /// 400) / 40 = 10. If the combined weight is zero or negative, the centre is 0,0.
      /// </summary>
      void ComputeCenter(out double _centerX, out double _centerY)
      {
         var _panelWeight = this.WeightedCenter(out var _panelX, out var _panelY, Panels, null);
         var _pieceWeight = this.WeightedCenter(out var _pieceX, out var _pieceY, null, pieces);

         _centerX = 0; _centerY = 0;
         if (_pieceWeight + _panelWeight > 0)
         {
            _centerX = (_panelWeight * _panelX + _pieceWeight * _pieceX) / (_panelWeight + _pieceWeight);
            _centerY = (_panelWeight * _panelY + _pieceWeight * _pieceY) / (_panelWeight + _pieceWeight);
         }
      }


      /// <summary>
      /// Only the first non-null list is used. Each anchor is weighted by its area. If the
      /// list is empty or its weights sum to zero or less, the centre stays at 0,0, and the
      /// returned weight, which is zero or negative, then counts toward the caller's total.
      /// </summary>
      double WeightedCenter(out double _centerX, out double _centerY, System.Collections.Generic.List<PanelLayout> _panelList = null, System.Collections.Generic.List<PieceAssembler> _pieceList = null)
      {
         _centerX = 0; _centerY = 0;
         var _totalWeight = 0.0;
         if (_panelList != null)
         {
            double _sumX = 0; double _sumY = 0;
            _totalWeight = 0;
            if (_panelList.Count > 0)
            {
               for (var i = 0; i < _panelList.Count; i++)
               {
                  // Each anchor is weighted by its panel's area, so larger panels pull the centre
                  // toward themselves.
                  _sumX += _panelList[i].GetAnchor().X * _panelList[i].GetArea();
                  _sumY += _panelList[i].GetAnchor().Y * _panelList[i].GetArea();

                  _totalWeight += _panelList[i].GetArea();
               }
               if (_totalWeight > 0)
               {
                  _centerX = _sumX / _totalWeight;
                  _centerY = _sumY / _totalWeight;
               }
            }
         }
         else if (_pieceList != null)
         {
            double _sumX = 0; double _sumY = 0;
            _totalWeight = 0;
            if (_pieceList.Count > 0)
            {
               for (var i = 0; i < _pieceList.Count; i++)
               {
                  // Assemblers are weighted by Area() at their Origin(), the same way panels are
                  // weighted by GetArea() at GetAnchor().
                  _sumX += _pieceList[i].Origin().X * _pieceList[i].Area();
                  _sumY += _pieceList[i].Origin().Y * _pieceList[i].Area();
                  _totalWeight += _pieceList[i].Area();
               }
               if (_totalWeight > 0)
               {
                  _centerX = _sumX / _totalWeight;
                  _centerY = _sumY / _totalWeight;
               }
            }
         }

         return _totalWeight;
      }
   }
} 
