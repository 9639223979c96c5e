/*
 * A test window with two tabs. The material tab loads a MaterialManager's library, lists a
 * folder's images as DetectionTasks in a grid, and runs detection on the chosen tasks; load
 * progress arrives through ProgressChanged and is drawn by a polling timer. The block tab opens a
 * zip of BlockData and wraps it in a BlockContext bound to a BlockContextViewModel. It draws the
 * sample image on a canvas with flaw markers filtered by type, and a summary label that follows
 * FlawCategorySummary. Markers are rebuilt whenever the model raises UpdateImages or ClearResult,
 * the filter or coordinate mode changes, or a hand point comparison completes. The internal
 * members expose this state and these actions to other code in the assembly.
 */
using DaldeZo.Common.Dto;
using SysaLix.Briterio.Threading;
using SysaLix.Briterio.WindowsForms;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.WindowsForms;
using SysaLix.Imaging.EasyCanvas;
using SysaLix.Imaging.GDI;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using TestTool.MaterialLibTest;
using Canvas = SysaLix.EasyCanvas.Canvas;
using ImageDisplay = SysaLix.EasyCanvas.Overlays.ImageDisplay;

namespace TestTool
{
    /// <summary>
    /// 主窗口：资料识别测试（资料库加载、样本图片识别与结果缓存）与分块检测测试（打开检测节点保存的分块数据，
    /// 重新检测、按类型筛选缺陷、与人工点对比），并打开阈值设计与 VRS 数据查看。
    /// </summary>
    internal class FormMain : Form
    {
        /// <summary>
        /// Lower case, because file extensions are lowered before they are compared, so ".PNG" also
        /// matches.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".bmp", ".jpg", ".jpeg", ".png" };

        private readonly MaterialManager _materialManager = new MaterialManager();
        private readonly BindingList<DetectionTask> _detectionTasks = new BindingList<DetectionTask>();
        private readonly DataGridView _gridDetection = new DataGridView();
        private readonly ToolStripLabel _labelMaterial = new ToolStripLabel("资料：未加载");
        /// <summary>
        /// A Windows Forms timer, so ticks run on the form's thread; it polls the latest progress
        /// view every 200 ms.
        /// </summary>
        private readonly Timer _progressTimer = new Timer { Interval = 200 };
        /// <summary>
        /// The last progress view reported by the manager; null until the first report.
        /// </summary>
        private IProgressView _loadProgress;

        private readonly BlockContextViewModel _blockViewModel;
        private readonly FlawCategorySummary _flawSummary = new FlawCategorySummary();
        private readonly CanvasPanel _canvasPanel = new CanvasPanel { Dock = DockStyle.Fill, ChangeScaleOnMouseWheel = true, InvalidateOnMouseMoving = true, ScaleLevel = new DefaultScaleLevel() };
        private readonly Canvas _canvas;
        private readonly ImageDisplay _blockImage = new ImageDisplay();
        private readonly DataGridView _gridFlaws = new DataGridView();
        private readonly Label _labelSummary = new Label { Dock = DockStyle.Top, Height = 60 };
        private readonly ToolStripComboBox _comboFlawType = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ToolStripButton _buttonGlobal = new ToolStripButton("全局坐标") { CheckOnClick = true };
        private readonly ToolStripLabel _labelBlock = new ToolStripLabel("未打开分块数据");
        /// <summary>
        /// Owned by the form: disposed when another block replaces it and when the form closes.
        /// </summary>
        private BlockData _blockData;
        private BlockContext _blockContext;
        private string _blockFileName;
        /// <summary>
        /// Unkown means no filter, and every flaw is drawn.
        /// </summary>
        private FlawType _flawTypeFilter = FlawType.Unkown;

        public FormMain()
        {
            Text = "算法测试工具";
            ClientSize = new Size(1280, 800);
            StartPosition = FormStartPosition.CenterScreen;

            // Made once the form's controls exist: the model keeps the UI thread's synchronization
            // context, which the first control installs.
            _blockViewModel = new BlockContextViewModel();
            // The tool strip is added after the tabs, so it docks first at the top and the tabs
            // fill the rest.
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(CreateMaterialPage());
            tabs.TabPages.Add(CreateBlockPage());
            var mainTools = new ToolStrip();
            mainTools.Items.Add(new ToolStripButton("VRS数据查看", null, (_, _) => OpenVrs()));
            Controls.Add(tabs);
            Controls.Add(mainTools);

            _canvas = _canvasPanel.Canvas;
            // The sample image sits in the background; flaw markers go to layer 0, which
            // ShowFlawMarkers rebuilds.
            _canvas.Background.Add(_blockImage);

            _progressTimer.Tick += (_, _) => ShowLoadProgress();
            // Each report replaces the stored view and starts the timer; the label is only updated
            // on ticks, and the timer stops once the view is completed.
            _materialManager.ProgressChanged += (_, view) =>
            {
                _loadProgress = view;
                _progressTimer.Start();
            };

            // The summary counts all flaw items, not only the filtered ones shown in the grid.
            _flawSummary.Bind(_blockViewModel.FlawItems);
            _flawSummary.ValueChanged += (_, _) => ShowSummary();
            _blockViewModel.UpdateImages += (_, _) => ShowFlawMarkers();
            _blockViewModel.ClearResult += (_, _) => ShowFlawMarkers();
        }

        #region 资料识别

        private TabPage CreateMaterialPage()
        {
            var page = new TabPage("资料识别");
            var tools = new ToolStrip();
            tools.Items.Add(new ToolStripButton("加载资料", null, (_, _) => LoadMaterials()));
            tools.Items.Add(new ToolStripButton("设置", null, (_, _) => _materialManager.ShowConfig()));
            tools.Items.Add(new ToolStripSeparator());
            // Any image of the folder opens the folder (the file dialog takes a typed path).
            tools.Items.Add(new ToolStripButton("打开图片目录", null, (_, _) =>
            {
                // Only the chosen file's folder is used.
                if (this.OpenFileDialog(Environment.CurrentDirectory, out var file, d => d.Filter = "图片|*.bmp;*.jpg;*.jpeg;*.png"))
                    OpenImageFolder(Path.GetDirectoryName(file));
            }));
            tools.Items.Add(new ToolStripButton("识别", null, (_, _) => DetectImages(false)));
            tools.Items.Add(new ToolStripButton("识别(OCR)", null, (_, _) => DetectImages(true)));
            tools.Items.Add(new ToolStripButton("清除结果", null, (_, _) => ClearResults()));
            tools.Items.Add(new ToolStripSeparator());
            tools.Items.Add(_labelMaterial);

            _gridDetection.Dock = DockStyle.Fill;
            // Columns are not generated, so the grid shows only the columns added below.
            _gridDetection.AutoGenerateColumns = false;
            _gridDetection.ReadOnly = true;
            _gridDetection.AllowUserToAddRows = false;
            _gridDetection.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AddColumn(_gridDetection, nameof(DetectionTask.FileName), "文件", 240);
            AddColumn(_gridDetection, nameof(DetectionTask.StatusText), "状态", 120);
            AddColumn(_gridDetection, nameof(DetectionTask.MaterialFullName), "资料", 240);
            // F3 shows three decimals, for example 0.87654 is shown as 0.877.
            AddColumn(_gridDetection, nameof(DetectionTask.MatchRate), "匹配率", 100).DefaultCellStyle.Format = "F3";
            AddColumn(_gridDetection, nameof(DetectionTask.OcrText), "OCR", 100);
            _gridDetection.DataSource = _detectionTasks;

            page.Controls.Add(_gridDetection);
            page.Controls.Add(tools);
            return page;
        }

        private static DataGridViewColumn AddColumn(DataGridView grid, string property, string header, int width)
        {
            var column = new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = header, Width = width };
            grid.Columns.Add(column);
            return column;
        }

        /// <summary>
        /// 加载程序目录下 MaterialLib/&lt;料号&gt;/&lt;资料&gt; 的资料；进度显示在工具栏上。
        /// </summary>
        internal void LoadMaterials()
        {
            if (!_materialManager.MaterialFolder.Exists)
            {
                DialogHelper.Alert($"资料目录不存在：{_materialManager.MaterialFolder.FullName}");
                return;
            }

            // Progress is reported through ProgressChanged, not returned here.
            _materialManager.Load();
        }

        internal MaterialManager MaterialManager => _materialManager;

        internal IProgressView LoadProgress => _loadProgress;

        private void ShowLoadProgress()
        {
            if (_loadProgress == null) return;
            // While loading, for example "资料加载中 3/10"; when done, the count of MaterialLib
            // entries.
            _labelMaterial.Text = _loadProgress.IsCompleted
                ? $"资料：{_materialManager.MaterialLib.Count} 层"
                : $"资料加载中 {_loadProgress.Completed}/{_loadProgress.Total}";
            if (_loadProgress.IsCompleted) _progressTimer.Stop();
        }

        /// <summary>
        /// 列出目录中的图片，各带上次识别的缓存结果。
        /// </summary>
        internal void OpenImageFolder(string folder)
        {
            // Opening a folder discards the previous list and its results.
            _detectionTasks.Clear();
            // Files are sorted by path and filtered by extension only.
            foreach (var file in Directory.GetFiles(folder).OrderBy(d => d)
                         .Where(d => ImageExtensions.Contains(Path.GetExtension(d).ToLowerInvariant())))
            {
                var task = new DetectionTask(_materialManager, file);
                // Each task is loaded before it is listed, so the grid starts with its cached
                // result.
                task.LoadData();
                _detectionTasks.Add(task);
            }
        }

        internal BindingList<DetectionTask> DetectionTasks => _detectionTasks;

        private IEnumerable<DetectionTask> SelectedTasks()
        {
            // With a single selected row, or none, all tasks are returned; a full row is always
            // selected when the grid has a current row.
            var selected = _gridDetection.SelectedRows.Cast<DataGridViewRow>().Select(d => (DetectionTask)d.DataBoundItem).ToList();
            return selected.Count > 1 ? selected : _detectionTasks.ToList();
        }

        /// <summary>
        /// 识别选中的图片（未选或只选一行时为全部）；未匹配任何资料的在状态中注明。
        /// </summary>
        internal void DetectImages(bool useOcr)
        {
            // Detection needs at least one loaded material.
            if (_materialManager.MaterialLib.Count < 1)
            {
                DialogHelper.Alert("未加载资料");
                return;
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                foreach (var task in SelectedTasks())
                {
                    // Detection runs on the form's thread; DoEvents lets the grid repaint each
                    // status between images.
                    task.Detect(useOcr);
                    // The status is replaced when no material matched.
                    if (task.ResultValue == null) task.StatusText = "未匹配资料";
                    Application.DoEvents();
                }
            }
            finally
            {
                // The cursor is restored even when a detection throws.
                Cursor = Cursors.Default;
            }
        }

        private void ClearResults()
        {
            // Clears the same set that detection would use.
            foreach (var task in SelectedTasks()) task.Clear();
        }

        #endregion

        #region 分块检测

        private TabPage CreateBlockPage()
        {
            var page = new TabPage("分块检测");
            var tools = new ToolStrip();
            tools.Items.Add(new ToolStripButton("打开分块数据", null, (_, _) =>
            {
                if (this.OpenFileDialog(out var file, d => d.Filter = "分块数据|*.zip")) OpenBlock(file);
            }));
            tools.Items.Add(new ToolStripButton("检测", null, async (_, _) => await InspectAsync()));
            // Does nothing while no block is open.
            tools.Items.Add(new ToolStripButton("还原参数", null, (_, _) => _blockContext?.RestoreParamSet()));
            tools.Items.Add(new ToolStripButton("阈值设计", null, (_, _) => ShowThreshDesigner()));
            tools.Items.Add(new ToolStripButton("人工点对比", null, (_, _) => CompareHandCheckPoints()));
            tools.Items.Add(new ToolStripSeparator());
            tools.Items.Add(new ToolStripLabel("缺陷类型"));
            // Item 0 stands for all types; the following items follow FlawTypes' order, so item n
            // maps to the key at n-1, for example item 3 to the third key.
            _comboFlawType.Items.Add(FlawTypeHelper.GetDesc(FlawType.Unkown) + "（全部）");
            foreach (var flawType in FlawTypeHelper.FlawTypes) _comboFlawType.Items.Add(flawType.Value);
            _comboFlawType.SelectedIndex = 0;
            _comboFlawType.SelectedIndexChanged += (_, _) => SetFlawTypeFilter(_comboFlawType.SelectedIndex == 0
                ? FlawType.Unkown
                : FlawTypeHelper.FlawTypes.Keys.ElementAt(_comboFlawType.SelectedIndex - 1));
            tools.Items.Add(_comboFlawType);
            // Switching coordinates reloads the image range and the markers.
            _buttonGlobal.CheckedChanged += (_, _) => ShowBlockImage();
            tools.Items.Add(_buttonGlobal);
            tools.Items.Add(new ToolStripSeparator());
            tools.Items.Add(_labelBlock);

            _gridFlaws.Dock = DockStyle.Fill;
            _gridFlaws.AutoGenerateColumns = false;
            _gridFlaws.ReadOnly = true;
            _gridFlaws.AllowUserToAddRows = false;
            _gridFlaws.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AddColumn(_gridFlaws, nameof(FlawItem.FlawType), "类型", 90);
            AddColumn(_gridFlaws, nameof(FlawItem.FlawValue), "值", 70).DefaultCellStyle.Format = "F1";
            AddColumn(_gridFlaws, nameof(FlawItem.SamplePos), "位置", 140);
            // The grid shows the model's filtered DisplayFlawItems.
            _gridFlaws.DataSource = _blockViewModel.DisplayFlawItems;

            // Within the panel the label, added last, docks at the top and the grid fills below
            // it; on the page the tool strip docks first, then the panel and splitter on the
            // right, and the canvas takes the rest.
            var flawPanel = new Panel { Dock = DockStyle.Right, Width = 380 };
            flawPanel.Controls.Add(_gridFlaws);
            flawPanel.Controls.Add(_labelSummary);
            page.Controls.Add(_canvasPanel);
            page.Controls.Add(new Splitter { Dock = DockStyle.Right });
            page.Controls.Add(flawPanel);
            page.Controls.Add(tools);
            return page;
        }

        /// <summary>
        /// 打开检测节点保存的分块数据（zip），显示其样本图。
        /// </summary>
        internal bool OpenBlock(string fileName)
        {
            var ret = BlockData.FromFile(fileName);
            // On failure the previously opened block stays as it was.
            if (!ret.Success)
            {
                DialogHelper.Alert(ret.Message, "注意");
                return false;
            }

            // The old data is disposed only after the new file has loaded.
            _blockData?.Dispose();
            _blockData = ret.Data;
            _blockFileName = fileName;
            _blockContext = new BlockContext(_blockData);
            _blockViewModel.Init(_blockContext);
            _labelBlock.Text = $"{_blockData.BoardId}  {Path.GetFileName(fileName)}";
            ShowBlockImage();
            _canvas.ViewPort.FitContentView(_blockImage.DisplayRange, 0, 0);
            return true;
        }

        internal BlockData BlockData => _blockData;

        internal BlockContextViewModel BlockViewModel => _blockViewModel;

        internal FlawCategorySummary FlawSummary => _flawSummary;

        internal Canvas BlockCanvas => _canvas;

        /// <summary>
        /// 重新检测当前分块；缺陷列表、统计与标记随检测结果更新。
        /// </summary>
        internal async Task<SysaLix.Common.ActionResultValue> InspectAsync()
        {
            // Returns a fault with code -1 instead of throwing.
            if (_blockContext == null) return SysaLix.Common.ActionResultValue.CreateFault(-1, "未打开分块数据");
            // Captured so that opening another block during the inspection does not change which
            // context is inspected.
            var context = _blockContext;
            SysaLix.Common.ActionResultValue ret;
            try
            {
                // Runs off the form's thread; the await resumes on it, so the alert below shows
                // from there.
                ret = await Task.Run(() => context.Inspect());
            }
            catch (Exception e)
            {
                // For example a block saved without its sample image (its tile could not be read).
                ret = SysaLix.Common.ActionResultValue.CreateFault(-1, e.Message, e);
            }

            if (!ret.Success) DialogHelper.Alert(ret.Message, "检测失败");
            return ret;
        }

        internal void SetFlawTypeFilter(FlawType flawType)
        {
            _flawTypeFilter = flawType;
            // The model filters the grid; the field filters the markers.
            _blockViewModel.SetFlawTypeFilter(flawType);
            ShowFlawMarkers();
        }

        /// <summary>
        /// 样本图放在分块坐标（原点在左上角）或整板坐标（分块在板上的位置）上。
        /// </summary>
        private void ShowBlockImage()
        {
            // Without a sample image nothing changes.
            if (_blockData?.DIBSampleBlock == null) return;
            using (var adp = _blockData.DIBSampleBlock.CreateAdapter())
                _blockImage.LoadImage(_canvas.RenderTarget, adp, false);
            var size = _blockData.DIBSampleBlock.Size;
            // In global mode the range starts at the block's ROI location, for example ROI at
            // (1000, 2000) with a 512×512 image gives (1000, 2000, 512, 512).
            _blockImage.DisplayRange = _buttonGlobal.Checked
                ? new RectangleF(_blockData.SampleBlockROI.Location, size)
                : new RectangleF(PointF.Empty, size);
            _canvas.ViewPort.FitContentView(_blockImage.DisplayRange, 0, 0);
            ShowFlawMarkers();
        }

        private void ShowFlawMarkers()
        {
            // Layer 0 is cleared and refilled on every call; the background image is untouched.
            var objects = _canvas.Layers[0].Objects;
            objects.Clear();
            // With no block open there are no flaws, only loss points.
            var flaws = _blockContext?.Result.FlawList ?? Array.Empty<FlawInspector.Flaw>();
            foreach (var flaw in flaws.Where(d => _flawTypeFilter == FlawType.Unkown || (FlawType)d.Type == _flawTypeFilter))
                objects.Add(_buttonGlobal.Checked ? new GlobalBlockFlawObject(flaw) : new BlockFlawObject(flaw));
            // Loss points are in block coordinates and are shifted by the ROI in global mode, for
            // example (10, 20) with ROI at (1000, 2000) becomes (1010, 2020).
            foreach (var point in _lossPoints)
            {
                var location = _buttonGlobal.Checked
                    ? new PointF(point.X + _blockData.SampleBlockROI.X, point.Y + _blockData.SampleBlockROI.Y)
                    : point;
                objects.Add(new CrossPointObject { Location = location });
            }

            _canvas.Invalidate();
        }

        private void ShowSummary()
        {
            // Only categories and types with a nonzero count are listed.
            var categories = FlawTypeHelper.Category.Keys.Where(d => _flawSummary.GetCount(d) > 0)
                .Select(d => $"{d} {_flawSummary.GetCount(d)}");
            var types = FlawTypeHelper.FlawTypes.Where(d => _flawSummary.GetCount(d.Key) > 0)
                .Select(d => $"{d.Value} {_flawSummary.GetCount(d.Key)}");
            // Three lines: total flaw count, category counts, type counts.
            _labelSummary.Text = $"缺陷 {_blockViewModel.FlawItems.Count}\r\n分类：{string.Join("  ", categories)}\r\n类型：{string.Join("  ", types)}";
        }

        internal string SummaryText => _labelSummary.Text;

        /// <summary>
        /// 在当前分块的样本图与 CAD 遮罩上设计阈值；“确定”写回分块的参数，“取消”不改变。
        /// </summary>
        internal void ShowThreshDesigner()
        {
            if (_blockData?.DIBSampleBlock == null)
            {
                DialogHelper.Alert("未打开分块数据");
                return;
            }

            FormThresh form;
            // Both clones are disposed once the designer's constructor returns; a block without a
            // CAD mask passes null.
            using (var image24 = _blockData.DIBSampleBlock.CloneData(true))
            using (var cadMask = _blockData.CadMaskBlock?.CloneData(true))
                form = new FormThresh(image24, cadMask, _blockData.ParamSet.ThreshParam);
            using (form)
            {
                // ThreshParam is a value: the designer works on its own copy until it is kept.
                if (form.ShowDialog(this) == DialogResult.OK) _blockData.ParamSet.ThreshParam = form.ThreshParam;
            }
        }

        /// <summary>
        /// Filled only when a hand point comparison completes, and kept until the next one
        /// completes.
        /// </summary>
        private readonly List<PointF> _lossPoints = new List<PointF>();

        internal DetectionInspectTask InspectTask { get; private set; }

        internal string CompareText { get; private set; }

        /// <summary>
        /// 对当前分块数据重新检测，与其中的人工点（handCheckAreaPoints.json）对比：漏检的人工点以十字标出。
        /// </summary>
        internal void CompareHandCheckPoints()
        {
            if (_blockFileName == null)
            {
                DialogHelper.Alert("未打开分块数据");
                return;
            }

            // The comparison works from the zip file again, apart from the open BlockContext.
            var task = new DetectionInspectTask(_blockFileName);
            InspectTask = task;
            // Attached before Detect so the completion status is seen; any other property change
            // or status is ignored.
            task.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(DetectionInspectTask.StatusText) || task.StatusText != "完成") return;
                _lossPoints.Clear();
                _lossPoints.AddRange((task.LossCheckAreaPoints ?? new List<FlawItem>()).Select(d => d.SamplePos));
                // MatchRate is shown as a percentage with one decimal, for example 0.953 as 95.3%,
                // followed by the values of MaterialFullName and OcrText.
                CompareText = $"匹配率 {task.MatchRate:P1}  漏检 {task.MaterialFullName}  新增 {task.OcrText}";
                _labelBlock.Text = $"{_blockData?.BoardId}  {CompareText}";
                ShowFlawMarkers();
            };
            task.LoadData();
            task.Detect(false);
        }

        #endregion

        internal void OpenVrs()
        {
            // A cancelled dialog opens nothing.
            if (!this.OpenFileDialog(out var file, d =>
                {
                    d.DefaultExt = ".vrs";
                    d.Filter = "*.vrs|*.vrs";
                }))
                return;
            // The viewer is modeless and owned by this form.
            new FormVrsDataViewer(file).Show(this);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            _progressTimer.Dispose();
            _blockViewModel.Dispose();
            _blockData?.Dispose();
            // Only the library is disposed; the manager itself is not.
            _materialManager.MaterialLib.Dispose();
        }
    }
}
