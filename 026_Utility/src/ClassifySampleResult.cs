/*
 * Holds the outcome of classifying one sample: the coefficient-match and board-match lists with
 * their elapsed times, plus summary fields copied from the leading board match. Internal setters
 * fill it. SetBoardMatchResult replaces the board list and, when the list is not empty, copies
 * entry 0 into the summary properties and sets Success. An empty board list sets Success to false
 * and BoardMatch to 0, while the other summary properties keep whatever values they held before.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace Utility
{
    [DebuggerDisplay("{FullName} {BoardMatch} [{OutBoxAngle}]")]
    public class ClassifySampleResult
    {
        /// <summary>
        /// Both backing lists are exposed read-only; each Set method clears and then refills its
        /// list, so a second call replaces the entries rather than appending to them.
        /// </summary>
        private readonly List<CoefMatchResult> _coefMatchResult = new List<CoefMatchResult>();
        private readonly List<BoardMatchResult> _boardMatchResult = new List<BoardMatchResult>();

        public ClassifySampleResult()
        {
        }

        public int NumberOfItems2Adjust { get; internal set; }
        public int OutboxTuningAcc { get; internal set; }

        public int TotalLayers { get; internal set; }

        public int CoefIndex { get; internal set; }

        public TimeSpan CoefMatchTime { get; internal set; }

        public TimeSpan BoardMatchTime { get; internal set; }

        public IReadOnlyList<CoefMatchResult> CoefMatchResult => _coefMatchResult;

        public IReadOnlyList<BoardMatchResult> BoardMatchResult => _boardMatchResult;

        internal void SetCoefMatchResult(IEnumerable<CoefMatchResult> coefMatchResult,TimeSpan elapsed)
        {
            _coefMatchResult.Clear();
            _coefMatchResult.AddRange(coefMatchResult);
            CoefMatchTime = elapsed;
        }
        internal void SetBoardMatchResult(IEnumerable<BoardMatchResult> boardMatchResult, TimeSpan elapsed)
        {
            _boardMatchResult.Clear();
            _boardMatchResult.AddRange(boardMatchResult);
            BoardMatchTime = elapsed;
            // Zero entries means no board matched; otherwise entry 0 is taken as the result, in
            // whatever order the caller supplied the entries.
            if (_boardMatchResult.Count < 1)
            {
                this.BoardMatch = 0f;
                this.Success = false;
            }
            else
            {
                this.SetResult(_boardMatchResult[0]);
                this.Success = true;
            }
        }



        public bool Success { get; private set; }
        public string FullName { get; private set; }
        public string LayerName { get; private set; }
        public string MaterialName { get; private set; }
        public bool OcrMatched { get; private set; }
        public Rectangle OutBoxThumbnail { get; private set; }
        public float OutBoxAngle { get; private set; }
        public float LabelMatch { get; private set; }
        public float BoardMatch { get; private set; }
        public int BoardBrightness { get; internal set; }
        public int BoardDarkness { get; internal set; }

        /// <summary>
        /// Copies the chosen match's names, label score, OCR flag, out box, angle and board score
        /// into the public summary; BoardBrightness and BoardDarkness are not touched here.
        /// </summary>
        private void SetResult(BoardMatchResult boardMatch)
        {
            FullName = boardMatch.FullName;
            MaterialName = boardMatch.MaterialName;
            LayerName = boardMatch.LayerName;
            LabelMatch = boardMatch.LabelMatchRate;
            OcrMatched = boardMatch.OcrMatched;
            OutBoxThumbnail = boardMatch.OutBox;
            OutBoxAngle = boardMatch.OutBoxAngle;
            BoardMatch = boardMatch.BoardMatchRate;
        }

    }
}
