/*
 * Loads a block-data zip together with a hand-marked flaw list stored in the same archive, runs
 * the block inspection on a pool thread, and compares the detected flaws with the hand marks.
 * LoadData must run before Detect. It sets _blockContext, without which Detect stops after setting
 * the status, and it fills _handCheckAreaPoints, which Detect enumerates. Detect pairs each
 * non-ignored hand mark with at most one detected flaw closer than 10 units and tags both. It then
 * publishes loss and new counts, the match rate and the two leftover lists through
 * change-notifying properties meant for binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FlawInspector;
using DaldeZo.Common.Dto;
using SysaLix.Briterio.Utility;
using SysaLix.Briterio.WindowsForms;
using SysaLix.Common;
using SysaLix.EasyCanvas.Objects;
using SysaLix.Imaging;
using SysaLix.Imaging.OpenCvSharp;
using TestTool.MaterialLibTest;
using Utility;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;
using Color = System.Drawing.Color;
using static SysaLix.Briterio.TextHelper;

namespace TestTool.MaterialLibTest
{
    internal sealed class DetectionInspectTask : INotifyPropertyChanged
    {
        private readonly string _zipFileName;

        public string FileFullName { get; }
        public string FileName { get; }
        /// <summary>
        /// Hand-marked flaws read from handCheckAreaPoints.json in the zip, or an empty list when
        /// that entry cannot be read. Detect writes IgnoreTag onto these items, so each run
        /// overwrites the tags of every non-ignored mark.
        /// </summary>
        private List<FlawItem> _handCheckAreaPoints { get; set; }
        /// <summary>
        /// Non-ignored hand marks that no detected flaw matched in the last successful Detect.
        /// </summary>
        public List<FlawItem> LossCheckAreaPoints { get; set; }
        /// <summary>
        /// Detected flaws of the last successful Detect that no hand mark claimed.
        /// </summary>
        public List<Flaw> NewCheckAreaPoints { get; set; }
        private float _matchRate;
        private string _materialFullName;
        private string _statusText;
        private string _ocrText;
        private readonly FileInfo _zipFileInfo;
        private BlockData _blockData;
        private BlockContext _blockContext;
        private BlockContextViewModel _blockContextViewModel;

        public string StatusText
        {
            get => _statusText;
            set
            {
                // Each of these setters returns early on an unchanged value, so PropertyChanged
                // fires only on real changes.
                if (value == _statusText) return;
                _statusText = value;
                OnPropertyChanged();
            }
        }

        public string MaterialFullName
        {
            get => _materialFullName;
            set
            {
                if (value == _materialFullName) return;
                _materialFullName = value;
                OnPropertyChanged();
            }
        }

        public string OcrText
        {
            get => _ocrText;
            set
            {
                if (value == _ocrText) return;
                _ocrText = value;
                OnPropertyChanged();
            }
        }

        public float MatchRate
        {
            get => _matchRate;
            set
            {
                if (value.Equals(_matchRate)) return;
                _matchRate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Path.GetFileName and FileInfo.Name both drop the directory, so both names hold the same
        /// text; for example "D:\data\a.zip" gives "a.zip".
        /// </summary>
        public DetectionInspectTask(string zipFileName)
        {
            _zipFileName = zipFileName;
            _zipFileInfo = new FileInfo(zipFileName);
            FileFullName = Path.GetFileName(zipFileName);
            FileName = _zipFileInfo.Name;
            _blockContextViewModel = new BlockContextViewModel();
        }

        /// <summary>
        /// Returns silently when the path has no parent directory. If the block data cannot be
        /// read, it shows an alert and leaves any earlier state in place. A missing hand-mark entry
        /// is not an error: it becomes an empty list, so Detect still runs and reports a match rate
        /// of 0.
        /// </summary>
        public void LoadData()
        {
            if (_zipFileInfo.Directory == null) return; //目录不存在

            var ret = BlockData.FromFile(_zipFileName);
            if (!ret.Success)
            {
                DialogHelper.Alert(ret.Message, "注意");                 
            }                                             
            else 
            { 
                SetBlockData(ret.Data);
                var ret2 = ReadHandCheckAreaPoints(_zipFileName);
                if (!ret2.Success)
                {
                    _handCheckAreaPoints = new List<FlawItem>();
                }
                else
                {
                    _handCheckAreaPoints = ret2.Data;
                }
            }
        }

        /// <summary>
        /// Disposes the previously held block data before replacing it, so this task owns one
        /// BlockData at a time. It then builds a fresh context and reinitialises the view model
        /// with it.
        /// </summary>
        private void SetBlockData(BlockData data)
        {
            _blockData?.Dispose();
            _blockData = data;
            _blockContext = new BlockContext(_blockData);
            _blockContextViewModel.Init(_blockContext);
            var outbox = new OutBox
            {
                ROI = data.FullOutbox,
                Angle = data.OutboxAngle
            };
            // The board outbox has the outbox's size but sits at the origin. For example, an
            // outbox ROI of (100, 50, 800, 600) gives (0, 0, 800, 600). Each CAD polygon point is
            // converted into that frame in place.
            var boardOutbox = new OutBox
            {
                ROI = new Rectangle(0, 0, outbox.ROI.Width, outbox.ROI.Height)
            };
            foreach (var polygon in data.ParamSet.CheckAreaPoints)
            {
                var points = polygon.Select(d => (PointF) d).ToArray();
                for (var i = 0; i < points.Length; i++)
                    Algorithm.CadPoint2BoardOutbox(outbox, boardOutbox, ref points[i]);
                var obj = new PolygonObject(points)
                {
                    Disable = true,
                    Style =
                    {
                        Stroke =
                        {
                            Color = Color.LimeGreen,
                            StrokeWidth = 1.5f
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Opens the zip read-only with shared read access. When ReadObjectEntry reports false, it
        /// returns a failed result with code -1 instead of throwing.
        /// </summary>
        private  ActionResult<List<FlawItem>> ReadHandCheckAreaPoints(string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var zipArchive = new ZipArchive(file, ZipArchiveMode.Read))
            {
                if (!CompressHelper.ReadObjectEntry(zipArchive, "handCheckAreaPoints.json", out List<FlawItem> value)) return new ActionResult<List<FlawItem>>(-1, $"不包含handCheckAreaPoints.json文件");
                return new ActionResult<List<FlawItem>>(value);
            }
        }

        public BlockContext.BlockResult ResultValue { get; set; }

        /// <summary>
        /// The status is set before the context check, so without loaded data the status stays on
        /// the start text and OnFinished is not reached. The inspection runs on a pool thread, and
        /// the rest of the method resumes on the caller's captured synchronization context.
        /// </summary>
        public async void Detect(bool useOcr = true)
        {
            StatusText = "开始识别";
            if (_blockContext == null) return;

            var st = new Stopwatch();
            var ret = await Task.Run(() =>
            {
                st.Start();
                return _blockContext.Inspect();
            });
            st.Stop();
            if (ret.Success)
            {
                ResultValue = _blockContext.Result;
                int lossPoint = 0;
                int newPoint = 0;
                int matchPoint = 0;
                bool isMatch = false;
                // The ToList snapshot keeps the enumeration stable while IgnoreTag is written.
                // Matching is greedy in list order: each mark takes the first flaw not yet tagged
                // that lies within 10 units.
                foreach (var orig in _handCheckAreaPoints.Where(o => !o.IsIgnored).ToList())
                {
                    isMatch = false;
                    for (int i = 0; i < _blockContext.Result.FlawList.Length; i++)
                    {
                        // Skipping flaws already tagged "MatchPoint" keeps one detected flaw from
                        // satisfying two hand marks.
                        if (_blockContext.Result.FlawList[i].Tag != "MatchPoint" && isSamePoint(10,orig.SamplePos, new PointF(_blockContext.Result.FlawList[i].FlawX,
                        _blockContext.Result.FlawList[i].FlawY)))
                        {
                            matchPoint++;
                            isMatch = true;
                            orig.IgnoreTag = "MatchPoint";
                            _blockContext.Result.FlawList[i].Tag = "MatchPoint";
                            break;
                        }
                    }
                    if (!isMatch)
                    {
                        lossPoint++;
                        orig.IgnoreTag = "LossPoint";
                    }
                }
                // Example: 5 detected flaws, 4 non-ignored marks and 3 matches give lossPoint 1,
                // newPoint 5 - 3 = 2 and MatchRate 3 / 4 = 0.75.
                newPoint = _blockContext.Result.FlawList.Length - matchPoint;
                var markCount = _handCheckAreaPoints.Count(o => !o.IsIgnored);
                // With no non-ignored marks, the rate is set to 0 instead of dividing by zero.
                MatchRate = markCount == 0 ? 0f : ((float)matchPoint) / (float)markCount;
                // The loss count is shown through MaterialFullName and the new count through
                // OcrText, reusing the display properties.
                MaterialFullName = lossPoint.ToString();
                OcrText = newPoint.ToString();

                LossCheckAreaPoints = _handCheckAreaPoints.Where(o => !o.IsIgnored && o.IgnoreTag!= "MatchPoint").ToList();
                NewCheckAreaPoints = _blockContext.Result.FlawList.Where(o =>o.Tag != "MatchPoint").ToList();
            }
            else
            {
                // On failure, only ResultValue is replaced. The counts, rate and both lists keep
                // their values from the previous successful run.
                ResultValue = new BlockContext.BlockResult();
            }
            StatusText = "完成";
            OnFinished();
        }


        /// <summary>
        /// Uses Euclidean distance with a strict comparison. For example, (0,0) and (6,8) are
        /// exactly 10 apart, which is not a match at threshold 10.
        /// </summary>
        private bool isSamePoint(int threshold, PointF a, PointF b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            var d = Math.Sqrt(dx * dx + dy * dy);
            return d < threshold;

        }

        private void OnFinished()
        {
            if (_zipFileInfo.Directory == null) return;
        }

        public void Clear()
        {
            if (_zipFileInfo.Directory == null) return;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
