/*
 * Connects a WinForms control to a Direct2D render provider and routes the control's input through
 * the canvas, the selected tool and the ROI objects held in the layers. It can also paint the
 * viewport offscreen into GDI+ or WIC bitmaps. AttachRenderControl must run before painting or
 * input handling, because those steps read RenderControl and the bound Render. Each mouse or key
 * event is first raised as a public canvas event, and setting IsHandled there stops further
 * routing. Selection, hover and capture are not stored here but read back from flags on the
 * objects via GetAllObjects. Painting is guarded by an optional lock, and a resize is deferred
 * while the control is hidden or rendering is suspended.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SysaLix.EasyCanvas.Collections;
using SysaLix.EasyCanvas.Render;
using SysaLix.EasyCanvas.Tools;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using SharpDX.WIC;
using Bitmap = SharpDX.WIC.Bitmap;
using D2DBitmap = SharpDX.Direct2D1.Bitmap;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;

namespace SysaLix.EasyCanvas
{
    /// <summary>
    /// CanvasTool 采用 Direct2D 绘图.
    /// </summary>
    public class Canvas : CanvasBase
    {
        /// <summary>
        /// Set when the control resizes while rendering is suspended or hidden; Paint applies the
        /// resize before its next draw and then clears it.
        /// </summary>
        private bool _resizePending;

        private ToolBase _selectedTool;

        /// <summary>
        /// 获取或设置选中工具.
        /// </summary>
        public ToolBase SelectedTool
        {
            get { return _selectedTool; }
            set
            {
                // Assigning the tool that is already selected returns early, so
                // SelectedToolChanged and the cursor update run only on a real change.
                if (_selectedTool == value) return;
                _selectedTool = value;
                OnSelectedToolChanged();
            }
        }

        /// <summary>
        /// 绘图容器.
        /// </summary>
        public Control RenderControl { get; private set; }

        /// <summary>
        /// 是否暂停渲染, 在窗体不显示时可以设置以提升性能. 设置时, 如果窗体大小有变化, 会自动调整渲染器大小.
        /// </summary>
        public bool SuspendRender { get; set; } = false;

        /// <summary>
        /// 是否先传递消息到选中对象.
        /// </summary>
        public bool PassEventToSelectedObjectFirst { get; set; } = true;

        /// <summary>
        /// 是否先传递消息到当前选中图层.
        /// </summary>
        public bool PassEventToActiveLayerFirst { get; set; } = true;

        /// <summary>
        /// 鼠标移动到控件上是否自动获取焦点.
        /// </summary>
        public bool AutoFocusOnMouseEnter { get; set; } = true;

        /// <summary>
        /// 当选中后单击对象是否触发鼠标事件.
        /// </summary>
        public bool SelectedAndMouseDown { get; set; } = true;

        /// <summary>
        /// 仅在左键单击时设置选中对象.
        /// </summary>
        public bool LeftClickSelectionOnly { get; set; } = true;

        /// <summary>
        /// 获取选中对象.
        /// </summary>
        public RoiObject SelectedObject => GetAllObjects().FirstOrDefault(d => d.Selected);

        /// <summary>
        /// 获取鼠标指向的对象.
        /// </summary>
        public RoiObject MouseOverObject => GetAllObjects().FirstOrDefault(d => d.IsMouseHover);

        /// <summary>
        /// 获取捕获了鼠标事件的对象.
        /// </summary>
        public RoiObject CapturedObject => GetAllObjects().FirstOrDefault(d => d.Captured);

        /// <summary>
        /// Passed to every object's IsInRange call during hit testing in GetToolInRange.
        /// </summary>
        public Method InRangeMethod { get; set; } = Method.Fill;

        /// <summary>
        /// 工具集合.
        /// </summary>
        public CanvasToolCollection CanvasTools { get; }

        /// <summary>
        /// Chains to the parameterless constructor first, so Render and CanvasTools exist before
        /// the control is attached.
        /// </summary>
        public Canvas(Control ctrl) : this()
        {
            AttachRenderControl(ctrl);
        }

        public Canvas()
        {
            // The provider is chosen once here; attach, detach and the handle events only bind or
            // unbind this same instance.
            Render = GetRender();
            CanvasTools = new CanvasToolCollection(this);
            // Each added tool gets its cursor changes routed to the control; the removal handler
            // undoes that and clears the tool's Canvas.
            CanvasTools.CanvasToolAdded += (sender, args) => { args.Data.CursorChanged += CanvasToolCursorChanged; };
            CanvasTools.CanvasToolRemoved += (sender, args) =>
            {
                args.Data.Canvas = null;
                args.Data.CursorChanged -= CanvasToolCursorChanged;
            };
            // Every canvas starts with a PanTool in its collection, but no tool is selected until
            // SelectedTool or SelectTool is set.
            AddTool(new PanTool());
        }

        public void AttachRenderControl(Control ctrl)
        {
            // Detaching first keeps handlers from staying on a previous control when a canvas is
            // re-attached.
            DetachRenderControl();
            ViewPort.ViewPortSize = ctrl.ClientSize;
            RenderControl = ctrl;
            RenderControl.SetUserPaintStyle();
            // Reading Handle inside InitDevice creates the window handle if it does not exist yet;
            // the HandleCreated subscription below only covers later re-creations.
            InitDevice();
            RenderControl.MouseDown += RenderControlOnMouseDown;
            RenderControl.MouseUp += RenderControlOnMouseUp;
            RenderControl.MouseMove += RenderControlOnMouseMove;
            RenderControl.MouseWheel += RenderControlOnMouseWheel;
            RenderControl.Paint += RenderControlOnPaint;
            RenderControl.KeyDown += RenderControlOnKeyDown;
            RenderControl.KeyUp += RenderControlOnKeyUp;
            RenderControl.MouseEnter += RenderControlOnMouseEnter;
            RenderControl.Resize += RenderControlOnResize;
            RenderControl.HandleCreated += RenderControlOnHandleCreated;
            RenderControl.HandleDestroyed += RenderControlOnHandleDestroyed;
        }

        public void DetachRenderControl()
        {
            // Removes the same eleven handlers that AttachRenderControl added.
            if (RenderControl != null)
            {
                RenderControl.MouseDown -= RenderControlOnMouseDown;
                RenderControl.MouseUp -= RenderControlOnMouseUp;
                RenderControl.MouseMove -= RenderControlOnMouseMove;
                RenderControl.MouseWheel -= RenderControlOnMouseWheel;
                RenderControl.Paint -= RenderControlOnPaint;
                RenderControl.KeyDown -= RenderControlOnKeyDown;
                RenderControl.KeyUp -= RenderControlOnKeyUp;
                RenderControl.MouseEnter -= RenderControlOnMouseEnter;
                RenderControl.Resize -= RenderControlOnResize;
                RenderControl.HandleCreated -= RenderControlOnHandleCreated;
                RenderControl.HandleDestroyed -= RenderControlOnHandleDestroyed;
                RenderControl = null;
            }

            // Runs even when no control was attached.
            Render.Unbind();
        }

        /// <summary>
        /// Draws into a GDI+ bitmap through a render target bound to the bitmap's HDC; the caller
        /// owns the returned bitmap. Sizes are truncated here, so a width of 640.7 gives 640
        /// pixels, while RenderToWicBitmap rounds it to 641.
        /// </summary>
        public System.Drawing.Bitmap RenderToImage(IViewPort viewPort = null, Action<DeviceContextRenderTarget> cleanResource = null)
        {
            if (viewPort == null) viewPort = ViewPort;
            // Zero DPI lets Direct2D use its default; the premultiplied BGRA format is what a DC
            // render target needs to bind to a GDI device context.
            var rtp = new RenderTargetProperties
                      {
                          DpiX = 0.0f,
                          DpiY = 0.0f,
                          PixelFormat = new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                              AlphaMode.Premultiplied),
                          Type = RenderTargetType.Default,
                          MinLevel = FeatureLevel.Level_DEFAULT,
                          Usage = RenderTargetUsage.None
                      };
            using (var renderTarget = new DeviceContextRenderTarget(RenderFactory, rtp))
            {
                var bmp = new System.Drawing.Bitmap((int)viewPort.ViewPortSize.Width,
                    (int)viewPort.ViewPortSize.Height,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                using (var image = Graphics.FromImage(bmp))
                {
                    // EndDraw runs before ReleaseHdc so the drawing is flushed into the DC while
                    // the HDC is still valid; the bound area is the viewport's view rectangle.
                    var hdc = image.GetHdc();
                    renderTarget.BindDeviceContext(hdc, (RawRectangle)viewPort.GetViewRect().ToD2DRectF());
                    renderTarget.BeginDraw();
                    Paint(renderTarget, viewPort);
                    renderTarget.EndDraw();
                    image.ReleaseHdc(hdc);
                }

                // Runs after drawing but inside the using block, so the caller can still release
                // resources created against this render target.
                cleanResource?.Invoke(renderTarget);
                return bmp;
            }
        }

        public void RenderToBitmapFile(IViewPort viewPort, string filePath)
        {
            // A null viewport falls back to the canvas's own ViewPort; the temporary WIC bitmap is
            // disposed once it has been saved.
            if (viewPort == null) viewPort = ViewPort;
            using (var wicBitmap = RenderToWicBitmap(viewPort))
            {
                WICHelper.SaveBitmap(wicBitmap, filePath);
            }
        }

        public void RenderToJpgFile(IViewPort viewPort, string filePath)
        {
            // Same flow as RenderToBitmapFile, but saves as JPEG.
            if (viewPort == null) viewPort = ViewPort;
            using (var wicBitmap = RenderToWicBitmap(viewPort))
            {
                WICHelper.SaveJpeg(wicBitmap, filePath);
            }
        }

        /// <summary>
        /// 渲染到 WicBitmap.
        /// </summary>
        /// <param name="viewPort"></param>
        /// <returns></returns>
        public Bitmap RenderToWicBitmap(IViewPort viewPort)
        {
            if (viewPort == null) viewPort = ViewPort;
            // Math.Round uses banker's rounding, so 640.5 becomes 640 and 641.5 becomes 642.
            int w = (int)Math.Round(viewPort.ViewPortSize.Width);
            int h = (int)Math.Round(viewPort.ViewPortSize.Height);
            var wicBitmap = new Bitmap(WICHelper.DefaultImagingFactory, w, h, SharpDX.WIC.PixelFormat.Format32bppBGR,
                BitmapCreateCacheOption.CacheOnLoad);
            // On failure the new bitmap is disposed and the exception rethrown; on success the
            // caller owns the bitmap.
            try
            {
                RenderToWicBitmap(viewPort, wicBitmap);
            }
            catch (Exception)
            {
                wicBitmap.Dispose();
                throw;
            }

            return wicBitmap;
        }

        /// <summary>
        /// 渲染到 WicBitmap.
        /// </summary>
        /// <param name="viewPort"></param>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public Bitmap RenderToWicBitmap(IViewPort viewPort,
            Bitmap bmp)
        {
            if (viewPort == null) viewPort = ViewPort;
            // Draws into the caller's bitmap and returns that same instance; only the temporary
            // render target is disposed.
            using (var renderTarget = new WicRenderTarget(RenderFactory, bmp, new RenderTargetProperties()))
            {
                renderTarget.BeginDraw();
                Paint(renderTarget, viewPort);
                renderTarget.EndDraw();
                return bmp;
            }
        }

        /// <summary>
        /// 添加工具.
        /// </summary>
        /// <param name="tool"></param>
        public void AddTool(ToolBase tool)
        {
            CanvasTools.Add(tool);
        }

        /// <summary>
        /// 移除工具.
        /// </summary>
        /// <param name="tool"></param>
        public void RemoveTool(ToolBase tool)
        {
            CanvasTools.Remove(tool);
        }

        /// <summary>
        /// 根据工具 Code 选中工具.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public ToolBase SelectTool(string code)
        {
            // Matches tools on Name and takes the first match; when nothing matches, null is
            // assigned, which clears the current selection.
            var toolBase = CanvasTools.FirstOrDefault(d => d.Name == code);
            SelectedTool = toolBase;
            return toolBase;
        }

        /// <summary>
        /// 取消选中工具.
        /// </summary>
        public void CancelSelectTool()
        {
            // The cursor is reset here because OnSelectedToolChanged only sets a cursor for a
            // non-null tool; RenderControl must be attached.
            RenderControl.Cursor = Cursors.Default;
            SelectedTool = null;
        }

        /// <summary>
        /// 鼠标松开事件.
        /// </summary>
        public event EventHandler<CanvasMouseEventArgs> MouseUp;

        /// <summary>
        /// 滚动鼠标滚轮事件.
        /// </summary>
        public event EventHandler<CanvasMouseEventArgs> MouseWheel;

        /// <summary>
        /// 鼠标按下事件.
        /// </summary>
        public event EventHandler<CanvasMouseEventArgs> MouseDown;

        /// <summary>
        /// 鼠标移动事件.
        /// </summary>
        public event EventHandler<CanvasMouseEventArgs> MouseMove;

        /// <summary>
        /// 键盘按下事件.
        /// </summary>
        public event EventHandler<CanvasKeyEventArgs> KeyDown;

        /// <summary>
        /// 键盘松开事件.
        /// </summary>
        public event EventHandler<CanvasKeyEventArgs> KeyUp;

        /// <summary>
        /// 选中工具发生改变.
        /// </summary>
        public event EventHandler SelectedToolChanged;

        /// <summary>
        /// Each On* helper copies the input into a fresh args object, raises the public event and
        /// returns IsHandled; a true result makes the calling handler stop routing.
        /// </summary>
        private bool OnMouseWheel(MouseEventArgs e)
        {
            var canvasMouseEventArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            MouseWheel?.Invoke(this, canvasMouseEventArgs);
            return canvasMouseEventArgs.IsHandled;
        }

        private bool OnMouseDown(MouseEventArgs e)
        {
            var canvasMouseEventArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            MouseDown?.Invoke(this, canvasMouseEventArgs);
            return canvasMouseEventArgs.IsHandled;
        }

        private bool OnMouseMove(MouseEventArgs e)
        {
            var canvasMouseEventArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            MouseMove?.Invoke(this, canvasMouseEventArgs);
            return canvasMouseEventArgs.IsHandled;
        }

        private bool OnMouseUp(MouseEventArgs e)
        {
            var canvasMouseEventArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            MouseUp?.Invoke(this, canvasMouseEventArgs);
            return canvasMouseEventArgs.IsHandled;
        }

        /// <summary>
        /// KeyData carries the key code together with the modifier keys.
        /// </summary>
        private bool OnKeyDown(KeyEventArgs keyEventArgs)
        {
            var canvasKeyEventArgs = new CanvasKeyEventArgs(keyEventArgs.KeyData);
            KeyDown?.Invoke(this, canvasKeyEventArgs);
            return canvasKeyEventArgs.IsHandled;
        }

        private bool OnKeyUp(KeyEventArgs keyEventArgs)
        {
            var canvasKeyEventArgs = new CanvasKeyEventArgs(keyEventArgs.KeyData);
            KeyUp?.Invoke(this, canvasKeyEventArgs);
            return canvasKeyEventArgs.IsHandled;
        }

        private void RenderControlOnHandleCreated(object sender, EventArgs e)
        {
            // Skips binding while the render is still ready; after HandleDestroyed has unbound it,
            // a re-created handle is bound again here.
            if (Render.IsReady) return;
            Render.Bind(RenderControl.Handle);
        }

        private void RenderControlOnHandleDestroyed(object sender, EventArgs e)
        {
            Render.Unbind();
        }

        /// <summary>
        /// PaintEventArgs is ignored because all drawing goes through Direct2D.
        /// </summary>
        private void RenderControlOnPaint(object sender, PaintEventArgs e)
        {
            //绘图
            Paint();
        }

        private void RenderControlOnResize(object sender, EventArgs e)
        {
            // The viewport takes the new size even when rendering is suspended, so offscreen
            // renders and later paints use it.
            if (ViewPort.ViewPortSize == RenderControl.ClientSize) return;
            ViewPort.ViewPortSize = RenderControl.ClientSize;
            
            if (Render == null) return;
            // While hidden or suspended, only the flag is set; Paint performs the actual resize
            // later.
            if (SuspendRender || !RenderControl.Visible)
            {
                _resizePending = true;
                return;
            }

            ResizeRender();
            Invalidate();
        }


        /// <summary>
        /// Routing order: public event, selected tool, selected object when
        /// PassEventToSelectedObjectFirst allows it, then selection update and object MouseDown,
        /// and finally the tool again if nothing is under the cursor. Any step that consumes the
        /// event ends the chain.
        /// </summary>
        private void RenderControlOnMouseDown(object sender, MouseEventArgs args)
        {
            var e = new CanvasMouseEventArgs(args, ViewPort);
            if (OnMouseDown(e)) return;

            if (SelectedTool?.MouseDown(e) ?? false) return;

            if (PassEventToSelectedObjectFirst)
            {
                //允许选中对象优先处理事件
                if (SelectedObject?.CanHandleMouseDown(e) ?? false)
                {
                    SelectedObject.MouseDown(e);
                    return;
                }
            }

            // The hover flag was set by the last MouseMove, so selection follows the object under
            // the cursor at that time.
            var mouseOverObject = MouseOverObject;
            var selectedObjects = new List<RoiObject>();
            // Fills selectedObjects with the hovered object and clears Selected on all other
            // objects in visible, enabled layers; objects in other layers keep their state.
            NewMethod1(args, mouseOverObject, selectedObjects);

            NewMethod(selectedObjects, e);

            if (mouseOverObject == null)
            {
                SelectedTool?.MouseDown(e);
            }
        }

        private void NewMethod1(MouseEventArgs args, RoiObject mouseOverObject, List<RoiObject> selectedObjects)
        {
            // Layers and objects are walked in reverse so that upper layers and later objects come
            // first.
            foreach (var l in Layers.Where(d => d.Visible && !d.Disable).Reverse())
            {
                //这里反转，让上层图层的对象优先
                foreach (var o in l.Objects.Reverse())
                {
                    // With LeftClickSelectionOnly true, a right click collects nothing, so every
                    // object in the walked layers becomes deselected.
                    if (mouseOverObject != null && o == mouseOverObject &&
                        (args.Button == MouseButtons.Left || !LeftClickSelectionOnly))
                    {
                        selectedObjects.Add(o);
                    }
                    else
                    {
                        o.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// An object that was already selected always gets MouseDown; a newly selected one gets it
        /// only when SelectedAndMouseDown is true.
        /// </summary>
        private void NewMethod(List<RoiObject> selectedObjects, CanvasMouseEventArgs e)
        {
            foreach (var selObj in selectedObjects)
            {
                if (selObj.Selected)
                {
                    //对象已经被选中时不再触发选中事件. 
                    selObj.MouseDown(e);
                }
                else
                {
                    //设置对象选中.
                    selObj.Selected = true;
                    if (SelectedAndMouseDown)
                    {
                        selObj.MouseDown(e);
                    }
                }
            }
        }

        /// <summary>
        /// Unless a subscriber handles it, both the selected object and the tool receive the
        /// release; neither can stop the other.
        /// </summary>
        private void RenderControlOnMouseUp(object sender, MouseEventArgs args)
        {
            var e = new CanvasMouseEventArgs(args, ViewPort);
            if (OnMouseUp(e)) return;
            SelectedObject?.MouseUp(e);
            SelectedTool?.MouseUp(e);
        }

        private void RenderControlOnMouseMove(object sender, MouseEventArgs args)
        {
            var e = new CanvasMouseEventArgs(args, ViewPort);
            if (OnMouseMove(e)) return;
            // A right-button drag goes only to the tool, and hover flags stay as they were.
            if (e.Button == MouseButtons.Right)
            {
                //右键拖拽不计算命中.
                SelectedTool?.MouseMove(e);
                return;
            }

            var capObj = CapturedObject;
            // A captured object receives every move exclusively; hover is not recomputed and the
            // tool gets nothing.
            if (capObj != null)
            {
                capObj.MouseMove(e);
            }
            else
            {
                // A hit object in a read-only layer, or a disabled object, is never marked as
                // hovered; all other objects have their hover flag cleared.
                var roiObject = GetToolInRange(e.Location);
                IReadOnlyList<RoiObject> allRois = GetAllObjects();
                foreach (var o in allRois.Reverse())
                {
                    if (roiObject != null && o == roiObject && !o.LayerReadOnly && !o.Disable)
                    {
                        o.IsMouseHover = true;
                    }
                    else
                    {
                        o.IsMouseHover = false;
                    }
                }

                // Every object gets the move, not only the hovered one, followed by the selected
                // tool.
                foreach (var o in allRois)
                {
                    o.MouseMove(e);
                }

                SelectedTool?.MouseMove(e);
            }
        }

        private void RenderControlOnMouseWheel(object sender, MouseEventArgs e)
        {
            // The public event receives the raw control args, while the tool gets args built with
            // the viewport.
            if (OnMouseWheel(e)) return;
            SelectedTool?.MouseWheel(new CanvasMouseEventArgs(e, ViewPort));
        }

        private void RenderControlOnMouseEnter(object sender, EventArgs e)
        {
            if (AutoFocusOnMouseEnter)
            {
                // Focusing the control lets its KeyDown and KeyUp handlers receive keys without a
                // click first.
                RenderControl?.Focus();
            }
        }

        private void RenderControlOnKeyDown(object sender, KeyEventArgs e)
        {
            if (OnKeyDown(e)) return;
            // Keys go only to the tool; objects never receive key events here.
            SelectedTool?.KeyDown(e);
        }

        private void RenderControlOnKeyUp(object sender, KeyEventArgs e)
        {
            if (OnKeyUp(e)) return;
            // Key releases are passed to the tool's KeyUp.
            SelectedTool?.KeyUp(e);
        }

        /// <summary>
        /// EASY_CANVAS_RENDER set to "window" forces WindowRender. "device" gives
        /// DeviceContextRender only on OS version 6.2 or later; otherwise it falls through to the
        /// same version check, so it behaves the same as leaving the variable unset.
        /// </summary>
        private IRenderProvider GetRender()
        {
            // An unset variable becomes an empty string and falls to the default selection below.
            var render = Environment.GetEnvironmentVariable("EASY_CANVAS_RENDER")?.ToLower() ?? "";
            switch (render)
            {
                case "window":
                {
                    return new WindowRender();
                }
                case "device":
                {
                    if (Environment.OSVersion.Version >= new Version(6, 2))
                    {
                        return new DeviceContextRender();
                    }

                    break;
                }
            }

            if (Environment.OSVersion.Version >= new Version(6, 2))
            {
                return new DeviceContextRender();
            }
            else
            {
                return new WindowRender();
            }
        }


        private void InitDevice()
        {
            Render.Bind(RenderControl.Handle);
        }


        private void CanvasToolCursorChanged(object sender, EventArgs e)
        {
            // Cursor changes apply only when the sender is the selected tool, implements ICursor
            // and a control is attached; changes from other tools are ignored.
            if (sender is ICursor cursor && SelectedTool != null && SelectedTool == cursor &&
                RenderControl != null)
            {
                RenderControl.Cursor = cursor.Cursor;
            }
        }

        /// <summary>
        /// Returns the topmost hit object, or null. When PassEventToActiveLayerFirst is set, the
        /// visible active layer is searched first; then every visible layer is searched from top to
        /// bottom. Layers are filtered on Visible only here, not on Disable.
        /// </summary>
        private RoiObject GetToolInRange(Point point)
        {
            if (PassEventToActiveLayerFirst)
            {
                var activeLayer = Layers.ActiveLayer;
                if (activeLayer != null && activeLayer.Visible)
                {
                    // Objects are searched in reverse, so a later object counts as above an
                    // earlier one it overlaps.
                    var range = Layers.ActiveLayer.Objects.Reverse().FirstOrDefault(d => d.IsInRange(point, this.InRangeMethod));
                    if (range != null) return range;
                }
            }


            foreach (var canvasLayer in Layers.Reverse())
            {
                if (canvasLayer.Visible)
                {
                    var range = canvasLayer.Objects.Reverse().FirstOrDefault(d => d.IsInRange(point, this.InRangeMethod));
                    if (range != null) return range;
                }
            }

            return null;
        }

        #region Paint

        /// <summary>
        /// Returns at once if the render is not ready. With EnableLock set, it waits up to 1000 ms
        /// for LockObj and skips the frame on timeout. Drawing errors go to OnError instead of
        /// propagating.
        /// </summary>
        public override void Paint()
        {
            if (!Render.IsReady) return;
            try
            {
                if (!EnableLock || Monitor.TryEnter(LockObj, 1000))
                {
                    // While hidden or suspended, nothing is drawn and any pending resize stays
                    // pending.
                    if (RenderControl.Visible && !SuspendRender)
                    {
                        if(_resizePending)
                        {
                            ResizeRender();
                            _resizePending = false;
                        }
                        try
                        {
                            Render.RenderTarget.BeginDraw();
                            Paint(Render.RenderTarget, ViewPort);
                            Render.RenderTarget.EndDraw();
                            Render.Present();
                        }
                        catch (Exception ex)
                        {
                            OnError(ex);
                        }
                    }
                }
            }
            finally
            {
                // Monitor.IsEntered checks the calling thread, so the lock is released only when
                // this call took it.
                if (Monitor.IsEntered(LockObj))
                {
                    Monitor.Exit(LockObj);
                }
            }

        }


        /// <summary>
        /// Lets the selected tool draw its own visuals when it implements IPaint; other tools draw
        /// nothing here.
        /// </summary>
        protected override void PaintPostContent(PaintContext e)
        {
            if (SelectedTool is IPaint paintTool)
            {
                paintTool.Paint(e);
            }

        }

        #endregion


        private void ResizeRender()
        {
            // Uses the control's client size, which the Resize handler has already copied into the
            // viewport.
            Render.Resize(RenderControl.ClientSize.Width, RenderControl.ClientSize.Height);
        }

        private void OnSelectedToolChanged()
        {
            // Subscribers are notified before the cursor changes; a null selection leaves the
            // cursor as it was.
            SelectedToolChanged?.Invoke(this, EventArgs.Empty);
            if (SelectedTool != null)
            {
                RenderControl.Cursor = SelectedTool.Cursor;
            }
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // After the base cleanup, each tool that implements IDisposable is disposed; the tools
            // stay in CanvasTools.
            foreach (ToolBase canvasTool in CanvasTools)
            {
                if (canvasTool is IDisposable d)
                {
                    d.Dispose();
                }
            }
        }
    }
}
