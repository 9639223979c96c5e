/*
 * Reads a saved board's images back from a folder. Init fills GrabInfo from the folder's
 * info.json, and the other methods take their layout values from it. Images are stored per block
 * as row-camera-column files, either JPEG or .bic files read through CryptoStreamHelper.
 * GetStrideImage joins one camera's blocks for one row into a strip, GetBlocks places every block
 * in global board coordinates and keeps those meeting a region, and StitchFull draws all blocks
 * into one full image after straightening each block's skew.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using DaldeZo.Common.Dto;
using SysaLix.Briterio;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using Newtonsoft.Json;
using Utility;

namespace DaldeZo.ImageGrabServer.Services.ImageGrab
{
    public class LocalLoadContext
    {
        private readonly string _boardPath;
        /// <summary>
        /// Records the result of the last Init call.
        /// </summary>
        private bool _isInit;

        public GrabInfo GrabInfo { get; } = new GrabInfo();


        public LocalLoadContext(string folderPath)
        {
            _boardPath = folderPath;
            _isInit = false;
        }

        /// <summary>
        ///     产品路径
        /// </summary>
        public string BoardPath => _boardPath;

        public string LastError { get; set; }

        /// <summary>
        /// Can be called again; each call overlays info.json onto the same GrabInfo, so properties
        /// the file omits keep their earlier values.
        /// </summary>
        public bool Init()
        {
            _isInit = GetInfo();

            return _isInit;
        }

        /// <summary>
        ///     获取条带图像
        /// </summary>
        /// <param name="cameraPos"></param>
        /// <param name="row"></param>
        /// <param name="bitmapData"></param>
        /// <returns></returns>
        public bool GetStrideImage(int cameraPos, int row, out IBitmapData bitmapData)
        {
            var productPath=_boardPath;
            var gridHerPerCam = GrabInfo.GridHerPerCam;
            var blockWidth = GrabInfo.GetBlockWidth();

            var cameraSkews = GrabInfo.CameraOffsetY;
            // The strip is CameraImageWidth by StrideHeight in BGR, and block col is placed at x =
            // blockWidth × col.
            bitmapData = new BitmapData(GrabInfo.CameraImageWidth, GrabInfo.StrideHeight, PixelFormatInfo.BGR_8U);

            if (GrabInfo.UseBic)
            {
                for (var col = 0; col < gridHerPerCam; col++)
                {
                    if (row > 0 && cameraSkews[cameraPos] > 0)
                    {
                        var prevPath = Path.Combine(productPath, string.Format("{0}-{1}-{2}.bic", row - 1, cameraPos, col));
                        if (File.Exists(prevPath))
                        {
                            using var srcStream = CryptoStreamHelper.OpenFile(prevPath, CryptoTransform.Instance);
                            using var content = (System.Drawing.Bitmap) System.Drawing.Image.FromStream(srcStream);
                            using var bitmap = content.CreateAdapter();
                            using var subImage = bitmap.CreateSubRef(0, GrabInfo.StrideHeight - cameraSkews[cameraPos],
                                bitmap.Width, cameraSkews[cameraPos]);
                            subImage.CopyPixelsTo(bitmapData, blockWidth * col, 0);
                        }
                    }

                    var srcPath = Path.Combine(productPath, string.Format("{0}-{1}-{2}.bic", row, cameraPos, col));
                    // A missing block file leaves its part of the strip unfilled; the method
                    // returns true either way.
                    if (!File.Exists(srcPath))
                        continue;
                    using (var srcStream = CryptoStreamHelper.OpenFile(srcPath, CryptoTransform.Instance))
                    using (var content = (System.Drawing.Bitmap) System.Drawing.Image.FromStream(srcStream))
                    using (var bitmap = content.CreateAdapter())
                    using (var subImage = bitmap.CreateSubRef(0, 0, bitmap.Width,
                               Math.Min(bitmap.Height, GrabInfo.StrideHeight) - cameraSkews[cameraPos]))
                        subImage.CopyPixelsTo(bitmapData, blockWidth * col, cameraSkews[cameraPos]);
                }

                return true;
            }
            else
            {
                // Same steps as the .bic branch, for JPEG files opened straight from disk.
                for (var col = 0; col < gridHerPerCam; col++)
                {
                    if (row > 0 && cameraSkews[cameraPos] > 0)
                    {
                        var prevPath = Path.Combine(productPath, string.Format("{0}-{1}-{2}.jpg", row - 1, cameraPos, col));
                        if (File.Exists(prevPath))
                        {
                            using var content = (System.Drawing.Bitmap) System.Drawing.Image.FromFile(prevPath);
                            using var bitmap = content.CreateAdapter();
                            using var subImage = bitmap.CreateSubRef(0, GrabInfo.StrideHeight - cameraSkews[cameraPos],
                                bitmap.Width, cameraSkews[cameraPos]);
                            subImage.CopyPixelsTo(bitmapData, blockWidth * col, 0);
                        }
                    }

                    var srcPath = Path.Combine(productPath, string.Format("{0}-{1}-{2}.jpg", row, cameraPos, col));
                    if (!File.Exists(srcPath))
                        continue;
                    using (var content = (System.Drawing.Bitmap) System.Drawing.Image.FromFile(srcPath))
                    using (var bitmap = content.CreateAdapter())
                    using (var subImage = bitmap.CreateSubRef(0, 0, bitmap.Width,
                               Math.Min(bitmap.Height, GrabInfo.StrideHeight) - cameraSkews[cameraPos]))
                        subImage.CopyPixelsTo(bitmapData, blockWidth * col, cameraSkews[cameraPos]);
                }
                return true;
            }
        }

        /// <summary>
        /// Returns false with LastError set when info.json is missing or cannot be parsed; any
        /// exception while reading or parsing counts as a parse error.
        /// </summary>
        private bool GetInfo()
        {
            var infoFilePath = Path.Combine(_boardPath, "info.json");
            if (!File.Exists(infoFilePath))
            {
                LastError = "板子信息文件不存在";
                return false;
            }

            try
            {
                JsonConvert.PopulateObject(File.ReadAllText(infoFilePath), GrabInfo);
            }
            catch
            {
                LastError = "板子信息解析错误";
                return false;
            }

            return true;
        }


        public IReadOnlyList<ImageServerBlock> GetBlocks(System.Drawing.Rectangle outbox, float angle)
        {
            // The region is first widened to the upright box around it turned by angle, so a
            // turned region still selects every block it touches.
            outbox = GetMinOutbox(outbox, angle);
            var cameraNum = GrabInfo.CameraNum;
            var camImageWidth = GrabInfo.CameraImageWidth;
            var imageNumPerCamera = GrabInfo.GetImageNumPerCamera();
            var gridHerPerCam = GrabInfo.GridHerPerCam;
            var blockWidth = GrabInfo.GetBlockWidth();
            var imageHeight = GrabInfo.StrideHeight;
            var overLap = GrabInfo.GridOverlap;
            var cameraSkews = GrabInfo.GetCameraLifts();
            var width = blockWidth + overLap;
            var cameraOffsetXs = GrabInfo.GetCameraOffsetX();
            var useBic = GrabInfo.UseBic;
            var list = new List<ImageServerBlock>();
            for (var cameraIndex = 0; cameraIndex < cameraNum; cameraIndex++)
            {
                // The camera's lift is spread over its blocks and rounded: a lift of 40 over 4
                // blocks gives 10, and its absolute value is added to each block's height.
                var skewLift = (int) (Math.Round((((float) cameraSkews[cameraIndex] / (float) gridHerPerCam))));
                var height = imageHeight + overLap + Math.Abs(skewLift);
                for (var j = 0; j < imageNumPerCamera; j++)
                {
                    for (var blockIndex = 0; blockIndex < gridHerPerCam; blockIndex++)
                    {
                        // Worked case: camera image width 8192, block width 2048, lift 40 and
                        // block 2 give x0 4096 and offsetY0 20; in row 1 with StrideHeight 1000
                        // globalY is 980, and for camera 1 with X offset 5 globalX is 12293.
                        var x0 = blockIndex * blockWidth;
                        var offsetY0 = (int) ((float) x0 / camImageWidth * cameraSkews[cameraIndex]);
                        var globalX = cameraIndex * camImageWidth + x0+cameraOffsetXs[cameraIndex];
                        var globalY = imageHeight * j - offsetY0;
                        var rect = new System.Drawing.Rectangle(globalX, globalY, width, height);
                        // The test uses the block rectangle including overlap; blocks that miss
                        // the region are skipped.
                        if (!outbox.IntersectsWith(rect))
                            continue;
                        // The file path is set whether or not the file exists; StitchFull checks
                        // for it before reading.
                        list.Add(new ImageServerBlock()
                        {
                            Row = j,
                            Camera = cameraIndex,
                            Col = blockIndex,
                            BlockOffsetY = offsetY0,
                            GlobalX = globalX,
                            GlobalY = globalY,
                            Width = width,
                            Height = height,
                            SkewLift = skewLift,
                            UseBic = useBic,
                            ImageFilePath = useBic
                                ? Path.Combine(_boardPath, $"{j}-{cameraIndex}-{blockIndex}.bic")
                                : Path.Combine(_boardPath, $"{j}-{cameraIndex}-{blockIndex}.jpg")
                        });
                    }
                }
            }

            return list;
        }

        private static System.Drawing.Rectangle GetMinOutbox(System.Drawing.Rectangle outbox, float outboxAngle)
        {
            // An empty or negative-sized region is returned as it is.
            if (outbox.Width <= 0 || outbox.Height <= 0)
                return outbox;
            // The four slots hold max Y, min Y, min X and max X, in that order.
            int[] vs = new int[] {0, 999999, 999999, 0};
            System.Drawing.Point[] vs3 = new System.Drawing.Point[]
            {
                new System.Drawing.Point(outbox.X, outbox.Y),
                new System.Drawing.Point(outbox.X, outbox.Y + outbox.Height),
                new System.Drawing.Point(outbox.X + outbox.Width, outbox.Y + outbox.Height),
                new System.Drawing.Point(outbox.X + outbox.Width, outbox.Y)
            };

            // Corners turn about the box center; with angle 0 Calc leaves them as they are, and a
            // 100 × 50 box at the origin comes back 101 × 51, because each size is max minus min
            // plus one.
            var x0 = outbox.X + outbox.Width / 2;
            var y0 = outbox.Y + outbox.Height / 2;
            foreach (var point in vs3)
            {
                int x = point.X - x0;
                int y = point.Y - y0;
                Calc(ref x, ref y, outboxAngle);
                x += x0;
                y += y0;
                if (x < vs[2])
                    vs[2] = x;
                if (x > vs[3])
                    vs[3] = x;
                if (y > vs[0])
                    vs[0] = y;
                if (y < vs[1])
                    vs[1] = y;
            }

            outbox.X = vs[2];
            outbox.Y = vs[1];
            outbox.Width = vs[3] - vs[2] + 1;
            outbox.Height = vs[0] - vs[1] + 1;
            return outbox;
        }

        public ActionResultValue StitchFull(IBitmapData fullImage)
        {
            var imageFullRect = fullImage.GetRectangle();

            // Angle 0 selects every block that touches the full image.
            var blocks = GetBlocks(imageFullRect, 0);
            foreach (var block in blocks)
            {
                // Blocks without a file leave their area of fullImage untouched; the method
                // returns OK regardless.
                if (!File.Exists(block.ImageFilePath))
                    continue;
                using var srcStream = block.UseBic ? CryptoStreamHelper.OpenFile(block.ImageFilePath, CryptoTransform.Instance) : null;
                using var blockImage = (System.Drawing.Bitmap) (block.UseBic
                    ? System.Drawing.Image.FromStream(srcStream)
                    : System.Drawing.Image.FromFile(block.ImageFilePath));
                var srcAdapter = blockImage.CreateAdapter();
                // Each block is straightened into a same-size copy: skewVerticalDIB gets the
                // block's BlockOffsetY and a shift of minus the camera lift divided by
                // ThumbnailScale, and the copy is then placed at the block's global position.
                using var buff = srcAdapter.EmptyClone(true);
                Utility.Tools.skewVerticalDIB(srcAdapter.Scan0, srcAdapter.Width, srcAdapter.Stride, srcAdapter.Height,
                    block.BlockOffsetY, srcAdapter.Height,
                    -(float) GrabInfo.GetCameraLifts()[block.Camera] / (float) GrabInfo.ThumbnailScale, buff.Scan0, buff.Width,
                    buff.Stride, buff.Height);
                buff.CopyPixelsTo(fullImage, block.GlobalX, block.GlobalY);

            }

            return ActionResultValue.OK;
        }


        /// <summary>
        /// Rotates (x, y) about the origin by angle degrees with the standard rotation matrix and
        /// truncates toward zero; angles within 0.001 of zero leave the point unchanged.
        /// </summary>
        internal static void Calc(ref int x, ref int y, float angle)
        {
            if (!(Math.Abs(angle) > 0.001f))
                return;

            double radians = angle / 180f * Math.PI;
            int srcX = x;
            int srcY = y;
            double sin = Math.Sin(radians);
            double cos = Math.Cos(radians);
            x = (int) (cos * srcX - sin * srcY);
            y = (int) (sin * srcX + cos * srcY);
        }
    }
}
