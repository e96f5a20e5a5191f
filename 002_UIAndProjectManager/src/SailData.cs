using System;
using System.Collections.Generic;
using System.Linq;

namespace UIAndProjectManager
{
    /// <summary>
    /// The sail parameters by name, built from the list of numbers that _fastParamRead reads from the
    /// workbook's first sheet (326 numbers, in the order of its ranges). Each member gives a new list,
    /// so a consumer that changes it does not change the data.
    /// </summary>
    public class SailData
    {
        private readonly List<double> numbers;

        public SailData(List<double> parameters)
        {
            if (parameters == null || parameters.Count < 326)
            {
                throw new ArgumentException("SailData needs the 326 numbers read from the workbook.");
            }
            numbers = new List<double>(parameters);
        }

        public double LuffRotation => numbers[0];                       // B3
        public double BoomCutout => numbers[55];                        // F34
        public double BoomHeight => numbers[64];                        // G34
        public List<double> BendSock => Cells(65, 10);                  // H24:H33
        public List<double> SeamCurveAttributes => Cells(91, 10);       // K24:K31, K33:K34
        public List<double> SeamCurveCuttingYN => Cells(101, 10);       // L24:L31, L33:L34

        /// <summary>Seam k is column B+k, rows 38 to 47 (luff start, the 8 batten rows, luff end); seam 0
        /// (column B) is the luff seam. Rows 48 and 49 are read but go out on SailParameters only.</summary>
        public List<List<double>> VerticalSeams => Enumerable.Range(0, 10).Select(k => Cells(131 + 12 * k, 10)).ToList();
        public List<double> ProfileRotations => Cells(251, 8);          // M39:M46
        public List<double> ProfileTwists => Cells(259, 8);             // N39:N46
        public List<double> SeamStartTangents => Enumerable.Range(0, 10).Select(k => numbers[267 + 2 * k]).ToList();   // B50:K50
        public List<double> SeamEndTangents => Enumerable.Range(0, 10).Select(k => numbers[268 + 2 * k]).ToList();     // B51:K51
        public double BattenSeamOffset => numbers[287];                 // M48
        public double VerticalSeamOffset => numbers[288];               // M49
        public double OptionalOffset1 => numbers[289];                  // M50
        public double OptionalOffset2 => numbers[290];                  // M51
        public List<double> LuffEdgeFlatteners => Cells(291, 9);        // L38:L46
        public List<double> SeamOffsets => Cells(300, 10);              // B52:K52
        public List<double> LEPanelWidths => Cells(310, 9);             // O38:O46 (O47 read, not used)
        public List<double> LeachBattenLengths => Cells(320, 6);        // O25:O30

        private List<double> Cells(int first, int count) => numbers.GetRange(first, count);
    }
}
