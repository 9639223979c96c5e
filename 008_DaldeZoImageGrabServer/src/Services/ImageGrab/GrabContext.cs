/*
 * Gathers one frame of multi-camera image strides and writes them to disk in two forms. In the
 * first, each camera image is cut into overlapping blocks, and worker tasks encode those blocks
 * into separate files. In the second, one task per camera shrinks the same strides into a
 * per-camera thumbnail and pastes it into a shared full-width thumbnail. StartAdd must run before
 * AddImages, which adds one row per call. Finish raises _isAddFinished so the polling tasks drain
 * their queues and exit, then writes the thumbnail and info.json and invokes the callback. The
 * block bag, the per-camera queues and the full thumbnail are shared by the caller thread and
 * these tasks.
 */
using SysaLix.Briterio;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Exceptions;
using SysaLix.Imaging.GDI;
using SysaLix.Imaging.OpenCvSharp;
using SysaLix.Imaging.Wic;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Utility;
using DaldeZo.Common;

namespace DaldeZo.ImageGrabServer.Services.ImageGrab
{
    internal class GrabContext : IBoardSideGrabContext
    {
        /// <summary>
        /// Row counter shared by every camera: one AddImages call advances it once, whatever the
        /// number of images.
        /// </summary>
        private int _curRowIndex;
        /// <summary>
        /// Stop signal polled by every background task; a task exits only once this is true and its
        /// own queue is empty.
        /// </summary>
        private bool _isAddFinished;
        private Task[] _blockTasks;
        private Task[] _thumbnailTasks;
        private bool _isThumbnailReady = false;

        /// <summary>
        /// Encoders take blocks in no fixed order, so a block's position is carried by its file
        /// name, not by the order of writing.
        /// </summary>
        private ConcurrentBag<BlockItem> _items;
        /// <summary>
        /// One queue per camera index, each read only by that camera's StitchThumbnail task.
        /// </summary>
        private ConcurrentQueue<Item>[] _strideItems;
        private readonly string _path;
        private readonly int _encodingThreads;
        private readonly int _maxHeight;

        private BitmapData _thumbFull;
        private BitmapData[] _thumbCam;
        private int[] _offsetX;
        private int _blockWidth;

        public string Id { get; }
        public long FrameIndex { get; }
        public GrabStatus GrabStatus { get; private set; }
        public int Height { get; private set; }
        public DateTime StartTime { get => GrabInfo.StartTime; set => GrabInfo.StartTime = value; }
        public DateTime EndTime { get => GrabInfo.EndTime; set => GrabInfo.EndTime = value; }
        public DateTime FinishedTime => GrabInfo.FinishedTime;

        private GrabInfo GrabInfo { get; }
        public GrabContextSettings Settings { get; }

        public GrabContext(int frameIndex, string id, string path, GrabContextSettings settings)
        {
            Id = id;
            Settings = settings;
            FrameIndex = frameIndex;
            GrabStatus = GrabStatus.Scaning;
            _encodingThreads = settings.EncodingThreads;
            GrabInfo = new GrabInfo()
            {
                CameraImageWidth = settings.CameraImageWidth,
                CameraLifts = settings.CameraLifts,
                CameraNum = settings.CameraNum,
                CameraOffsetY = settings.CameraOffsetY,
                CameraOverlaps = settings.CameraOverlaps,
                GridHerPerCam = settings.GridHerPerCam,
                ScaleRatioY = settings.ScaleRatioY,
                GridOverlap = settings.GridOverlap,
                PixelFormat = settings.PixelFormat,
                StrideHeight = settings.StrideHeight,
                ThumbnailScale = settings.ThumbnailScale,
                UseBic = settings.UseBic
            };
            _path = path;
            // Starts at -1 so the first AddImages call produces row 0.
            _curRowIndex = -1;
            _isAddFinished = false;
            _maxHeight = settings.MaxHeight;
        }

        public void StartAdd()
        {
            _blockWidth = GrabInfo.GetBlockWidth();
            int camNum = GrabInfo.CameraNum;
            int[] camOverlaps = GrabInfo.CameraOverlaps;
            int camWidth = GrabInfo.CameraImageWidth;
            int thumbScale = GrabInfo.ThumbnailScale;
            KnownFormat pixFormat = GrabInfo.PixelFormat;

            int thumbHeight = _maxHeight;

            // Offsets accumulate the negated overlaps: with three cameras and overlaps {100, 120},
            // _offsetX becomes {0, -100, -220}.
            _offsetX = new int[camNum];
            for (int i = 1; i < camNum; i++)
            {
                _offsetX[i] = _offsetX[i - 1];
                _offsetX[i] -= camOverlaps[i - 1];
            }

            Directory.CreateDirectory(_path);

            _items = new ConcurrentBag<BlockItem>();
            // A setting of zero or less still starts one encoder, so blocks are always drained.
            int threadCount = _encodingThreads;
            if (threadCount < 1)
                threadCount = 1;
            _blockTasks = new Task[threadCount];
            for (int i = 0; i < threadCount; i++)
            {
                _blockTasks[i] = Task.Run(SaveBlockJpeg);
            }

            // The full thumbnail is sized once from MaxHeight; strides falling below MaxHeight /
            // ThumbnailScale rows are clipped away in StitchThumbnail.
            _thumbFull = new BitmapData(camWidth * camNum / thumbScale, thumbHeight / thumbScale, pixFormat, true);

            _strideItems = new ConcurrentQueue<Item>[camNum];

            _thumbCam = new BitmapData[camNum];
            _thumbnailTasks = new Task[camNum];
            for (int i = 0; i < camNum; i++)
            {
                // A per-iteration copy gives each lambda its own camera index instead of the
                // shared loop variable.
                int camIndex = i;
                _strideItems[camIndex] = new ConcurrentQueue<Item>();

                _thumbCam[camIndex] = new BitmapData(camWidth / thumbScale, thumbHeight / thumbScale, pixFormat, true);
                _thumbnailTasks[camIndex] = Task.Run(() => StitchThumbnail(camIndex));
            }

            GrabStatus = GrabStatus.Scaning;
        }

        /// <summary>
        /// Array slot i is camera i and must be below CameraNum. A null slot skips that camera for
        /// this row, but the row number is still used.
        /// </summary>
        public void AddImages(IBitmapData[] images)
        {
            _curRowIndex++;
            for (int i = 0; i < images.Length; i++)
            {
                IBitmapData image = images[i];
                if (image == null)
                    continue;

                _strideItems[i].Enqueue(new Item(_curRowIndex, image));
                for (int j = 0; j < GrabInfo.GridHerPerCam; j++)
                {
                    // Block j starts at _blockWidth * j and is widened by GridOverlap so
                    // neighbouring blocks share columns.
                    Rect srcRect = new Rect(_blockWidth * j, 0, _blockWidth + GrabInfo.GridOverlap, image.Height);
                    // A block that would run past the camera width is moved left by the excess
                    // instead of being narrowed, so every block keeps the same width.
                    if (srcRect.R > GrabInfo.CameraImageWidth)
                        srcRect.X -= srcRect.R - GrabInfo.CameraImageWidth;

                    try
                    {
                        SubBitmapData subImg = image.CreateSubRef(srcRect);
                        _items.Add(new BlockItem(_curRowIndex, j, i, subImg));
                    }
                    catch (Exception ex)
                    {
                        // A failed cut is logged and only that block is lost; the remaining
                        // columns and cameras continue.
                        File.AppendAllText(Path.Combine(_path, "ex.log"),
                            $"\r\n{ex}\r\nFullRect:{image.GetRectangle()},Sub:{srcRect}");
                    }
                }
            }

            // Height counts full strides: after rows 0 to 2 with StrideHeight 5000, Height is
            // 15000.
            Height = (_curRowIndex + 1) * GrabInfo.StrideHeight;
        }

        /// <summary>
        /// Here lines is the frame's final height in source pixels and sizes the saved thumbnail.
        /// </summary>
        public ActionResultValue Finish(Action<GrabContext> finished, int lines, bool isCanceled)
        {
            try
            {
                GrabStatus = GrabStatus.WaitFinish;
                // The continuation runs only once every stitch task has finished, so _thumbFull
                // holds all cameras' strips.
                Task thumbnailTask = Task.WhenAll(_thumbnailTasks).ContinueWith(t =>
                {
                    Rectangle srcRect = new Rectangle(0, 0, _thumbFull.Width, lines / GrabInfo.ThumbnailScale);
                    srcRect.Intersect(_thumbFull.GetRectangle());

                    if (srcRect.Width > 0 && srcRect.Height > 0)
                    {
                        using (SubBitmapData thumbImg = _thumbFull.CreateSubRef(srcRect.ToRect()))
                        {
                            if (GrabInfo.UseBic)
                            {
                                using (var cryptoStream =
                                       CryptoStreamHelper.CreateFile(Path.Combine(_path, "thumbnail.bic"),
                                           CryptoTransform.Instance))
                                {
                                    thumbImg.WicSaveToJpegStream(cryptoStream);
                                }
                            }
                            else
                            {
                                thumbImg.WicSaveToJpegFile(Path.Combine(_path, "thumbnail.jpg"));
                            }

                            _isThumbnailReady = true;
                        }
                    }

                    // The per-camera bitmaps were already disposed by their stitch tasks; only the
                    // references are cleared here.
                    _thumbFull?.Dispose();
                    _thumbFull = null;
                    _thumbCam = null;
                    _thumbnailTasks = null;
                });

                // The flag is set after the continuation is registered but before the wait. The
                // stitch tasks exit only after seeing it, so waiting first would never return.
                _isAddFinished = true;
                thumbnailTask.Wait();
                GrabInfo.FinishedTime = DateTime.Now;
                GrabInfo.FullHeight = lines;
                GrabStatus = isCanceled ? GrabStatus.Cancelled : GrabStatus.Finish;

                try
                {
                    string jsonPath = Path.Combine(_path, "info.json");
                    File.WriteAllText(jsonPath, JsonConvert.SerializeObject(GrabInfo));
                    // info.json is written before the encoders are drained, so it can exist before
                    // every block file is on disk.
                    Task.WaitAll(_blockTasks);
                    finished(this);
                }
                catch (Exception ex)
                {
                    // A failure while saving info.json, draining the encoders or running the
                    // callback is logged here. The status stays Cancelled, and the OK below is
                    // still returned.
                    GrabStatus = GrabStatus.Cancelled;
                    File.AppendAllText(Path.Combine(_path, "ex.log"), $"{Environment.NewLine}{ex}");
                }

                return ActionResultValue.OK;
            }
            catch (Exception ex)
            {
                GrabStatus = GrabStatus.Cancelled;
                return new ActionResultValue(true, -1, ex.Message, ex);
            }
        }

        public bool IsThumbnailReady() => _isThumbnailReady;

        /// <summary>
        /// Runs as one task per camera. It copies each queued stride, scaled down, into its own
        /// camera's thumbnail. When adding is finished and the queue is empty, it pastes the filled
        /// part into _thumbFull at that camera's horizontal offset, then returns.
        /// </summary>
        private void StitchThumbnail(int camIndex)
        {
            int thumbWidth = GrabInfo.CameraImageWidth / GrabInfo.ThumbnailScale;
            int thumbBlockHeight = GrabInfo.StrideHeight / GrabInfo.ThumbnailScale;

            using (BitmapData thumbCam = _thumbCam[camIndex])
            {
                Rectangle camImgRect =
                    _thumbCam[camIndex].GetRectangle();
                int maxImgBottom = 0;
                float scale = GrabInfo.ThumbnailScale;
                while (true)
                {
                    if (_strideItems[camIndex].TryDequeue(out var item))
                    {
                        // Row r fills thumbnail rows r * StrideHeight / ThumbnailScale onward:
                        // with 5000 and 10, row 3 covers y 1500 to 2000.
                        Rectangle camStrideImgRect = new Rectangle(0, thumbBlockHeight * item.Row, thumbWidth, thumbBlockHeight);
                        if (!camImgRect.Contains(camStrideImgRect))
                        {
                            camStrideImgRect.Intersect(camImgRect);
                        }

                        // Strides lying wholly beyond the thumbnail height are dequeued and
                        // dropped.
                        if (camStrideImgRect.Width < 1 || camStrideImgRect.Height < 1)
                        {
                            continue;
                        }

                        // The lowest filled row bounds the later paste, so unfilled rows below it
                        // are not copied.
                        if (camStrideImgRect.Bottom > maxImgBottom)
                            maxImgBottom = camStrideImgRect.Bottom;

                        try
                        {
                            using (SubBitmapData dst = thumbCam.CreateSubRef(camStrideImgRect.ToRect()))
                            {
                                // The source is cut to at most StrideHeight rows, and whatever
                                // height remains is scaled into the fixed destination rectangle.
                                int itemHeight = Math.Min(item.Image.Height, GrabInfo.StrideHeight);
                                using (SubBitmapData src = item.Image.CreateSubRef(0, 0, GrabInfo.CameraImageWidth, itemHeight))
                                {
                                    dst.Clear();
                                    src.CvResizeTo(dst);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(Path.Combine(_path, "ex.log"), $"\r\n{ex}");
                        }
                    }
                    else
                    {
                        // An empty queue before Finish means the next stride has not arrived yet,
                        // so the task polls every 500 ms.
                        if (!_isAddFinished)
                        {
                            Thread.Sleep(500);
                            continue;
                        }

                        // A camera that never received a usable stride leaves its area of
                        // _thumbFull untouched.
                        if (maxImgBottom < 1)
                            return;

                        // Continuing the offset example with a thumbnail width of 409: camera 1
                        // lands at x = 409 - 100 / 10 = 399.
                        SysaLix.Imaging.Point srcPoint = new SysaLix.Imaging.Point(thumbWidth * camIndex + (int)(_offsetX[camIndex] / scale), 0);
                        Rect camCopyRect = Rect.FromLTRB(0, 0, thumbWidth, maxImgBottom);
                        Rect dstCopyRect = new Rect(srcPoint.X, 0, thumbWidth, _thumbFull.Height);
                        try
                        {
                            using (SubBitmapData src = thumbCam.CreateSubRef(camCopyRect))
                            using (SubBitmapData dst = _thumbFull.CreateSubRef(dstCopyRect))
                            {
                                // Lifts missing from the array count as zero. A nonzero lift is
                                // negated, divided by the scale and passed to
                                // Tools.skewVerticalDIB; otherwise pixels are copied unchanged.
                                if (camIndex < GrabInfo.CameraLifts.Length && GrabInfo.CameraLifts[camIndex] != 0)
                                    Tools.skewVerticalDIB(src.Scan0, src.Width, src.Stride,
                                        src.Height, 0, src.Height, -GrabInfo.CameraLifts[camIndex] / scale, dst.Scan0, dst.Width,dst.Stride, dst.Height, 0, false);
                                else
                                {
                                    src.CopyPixelsTo(dst);
                                }
                            }
                        }
                        catch (OutOfSizeException ex)
                        {
                            File.AppendAllText(Path.Combine(_path, "ex.log"), $"\r\n{ex}");
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(Path.Combine(_path, "ex.log"), $"\r\n{ex}");
                        }

                        // One paste attempt ends the task, whether it succeeded or was logged.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Encoder loop shared by all block tasks. Each block becomes a file named
        /// row-camera-column, either as a JPEG written through CryptoStreamHelper with a .bic
        /// extension or as a .jpg through OpenCV.
        /// </summary>
        private void SaveBlockJpeg()
        {
            while (true)
            {
                if (_items.TryTake(out var item))
                {
                    try
                    {
                        IBitmapData image = item.Image;
                        if (GrabInfo.UseBic)
                        {
                            using (var cryptoStream = CryptoStreamHelper.CreateFile(Path.Combine(_path,
                                       $"{item.Row}-{item.CamIndex}-{item.Col}.bic"),
                                       CryptoTransform.Instance))
                                image.WicSaveToJpegStream(cryptoStream);
                        }
                        else
                        {
                            image.CvImWrite(Path.Combine(_path, $"{item.Row}-{item.CamIndex}-{item.Col}.jpg"));
                        }
                    }
                    catch (Exception ex)
                    {
                        File.AppendAllText(Path.Combine(_path, "ex.log"), $"\r\n{ex}");
                    }
                }
                else
                {
                    // Checked only after TryTake fails, so a worker never stops while blocks
                    // remain in the bag.
                    if (_isAddFinished)
                        return;

                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// One camera's full stride image for one row, queued for thumbnail stitching.
        /// </summary>
        private sealed class Item : IDisposable
        {
            public IBitmapData Image { get; }
            public int Row { get; }

            public Item(int row, IBitmapData image)
            {
                Row = row;
                Image = image;
            }

            public void Dispose()
            {
                Image?.Dispose();
            }
        }

        /// <summary>
        /// One cut block; its Row, CamIndex and Col form its output file name.
        /// </summary>
        private sealed class BlockItem
        {
            public IBitmapData Image { get; }
            public int Row { get; }
            public int CamIndex { get; }
            public int Col { get; }

            public BlockItem(int row, int col, int camIndex, IBitmapData image)
            {
                Row = row;
                Col = col;
                CamIndex = camIndex;
                Image = image;
            }

            public void Dispose()
            {
                Image?.Dispose();
            }
        }
    }

    /// <summary>
    /// Values are copied into GrabInfo by the GrabContext constructor. CameraOverlaps needs at
    /// least CameraNum - 1 entries, and ThumbnailScale must be nonzero because several sizes are
    /// divided by it.
    /// </summary>
    public struct GrabContextSettings
    {
        public int CameraNum { get; set; }
        public int CameraImageWidth { get; set; }
        public int StrideHeight { get; set; }
        public int[] CameraLifts { get; set; }
        public int[] CameraOverlaps { get; set; }
        public int[] CameraOffsetY { get; set; }
        public int ThumbnailScale { get; set; }
        public int GridHerPerCam { get; set; }
        public int GridOverlap { get; set; }
        public KnownFormat PixelFormat { get; set; }
        public bool UseBic { get; set; }
        public float ScaleRatioY { get; set; }
        public int MaxHeight { get; set; }
        public int EncodingThreads { get; set; }
    }
}
