/*
 * Serves as a view model for tuning a threshold parameter set against a sample image. The sample
 * and an optional CAD mask are cropped to a common height. One colour channel is extracted as
 * grayscale, and from it two images are rebuilt: a mask of pixels below MaskThresh, and a
 * binarised image produced with two thresholds derived from the board, copper and ratio values.
 * Property setters write straight into the held ThreshParam, and OnPropertyChanged triggers the
 * matching rebuild before notifying. Each rebuild raises its own update event. UpdateThresh
 * estimates the copper and board values from a mask and feeds them through the same path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using SysaLix.Imaging;
using SysaLix.Imaging.OpenCvSharp;
using Utility;

namespace TestTool
{
    public sealed class ThreshDesignerViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IBitmapData _image24;
        private readonly IBitmapData _cadMask;
        private Color _maskColor = Color.Aqua;
        private ThreshParam _threshParam;

        private BitmapData _imageGray1;
        /// <summary>
        /// These start at -1 and null so that the first UpdateThreshImage always rebuilds: a
        /// nullable bool holding null never equals the current bool.
        /// </summary>
        private int _lastEdgeWidth = -1;
        private readonly BitmapData _imageMask;
        private readonly BitmapData _imageThresh;

        private bool? _lastKeepWeekResidual;
        private bool _lastRemoveResidualAtExtendBorder;
        /// <summary>
        /// These record the channel of the current gray image and the channel of the last built
        /// threshold image; both start at -1.
        /// </summary>
        private ColorChannel _colorChannel = (ColorChannel) (-1);
        private ColorChannel _lastThreshChannel = (ColorChannel) (-1);

        public IBitmapData SampleImage => _image24;

        public IBitmapData MaskImage => _imageMask;

        public IBitmapData ThreshImage => _imageThresh;

        public IBitmapData ChannelImage => _imageGray1;

        public Color MaskColor
        {
            get => _maskColor;
            set
            {
                if (value.Equals(_maskColor)) return;
                _maskColor = value;
                OnPropertyChanged();
            }
        }

        public int MaskThresh
        {
            get => _threshParam.MaskThresh;
            set
            {
                if (value == _threshParam.MaskThresh) return;
                _threshParam.MaskThresh = value;
                OnPropertyChanged();
            }
        }

        public int BlackValue
        {
            get => _threshParam.BlackValue;
            set
            {
                if (value == _threshParam.BlackValue) return;
                _threshParam.BlackValue = value;
                OnPropertyChanged();
            }
        }

        public int BoardValue
        {
            get => _threshParam.BoardValue;
            set
            {
                if (value == _threshParam.BoardValue) return;
                _threshParam.BoardValue = value;
                OnPropertyChanged();
            }
        }

        public int CopperValue
        {
            get => _threshParam.CopperValue;
            set
            {
                if (value == _threshParam.CopperValue) return;
                _threshParam.CopperValue = value;
                OnPropertyChanged();
            }
        }

        public float ThreshRatio1
        {
            get => _threshParam.ThreshRatio1;
            set
            {
                if (value == _threshParam.ThreshRatio1) return;
                _threshParam.ThreshRatio1 = value;
                OnPropertyChanged();
            }
        }

        public float ThreshRatio2
        {
            get => _threshParam.ThreshRatio2;
            set
            {
                if (value == _threshParam.ThreshRatio2) return;
                _threshParam.ThreshRatio2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Thresh1 and Thresh2 are set only by UpdateThreshImage and record the values of the last
        /// build. Their names match no case in OnPropertyChanged, so setting them only notifies.
        /// </summary>
        public int Thresh1
        {
            get => _threshParam.Thresh1;
            private set
            {
                if (value == _threshParam.Thresh1) return;
                _threshParam.Thresh1 = value;
                OnPropertyChanged();
            }
        }

        public int Thresh2
        {
            get => _threshParam.Thresh2;
            private set
            {
                if (value == _threshParam.Thresh2) return;
                _threshParam.Thresh2 = value;
                OnPropertyChanged();
            }
        }

        public int EdgeWidth
        {
            get => _threshParam.EdgeWidth;
            set
            {
                if (value == _threshParam.EdgeWidth) return;
                _threshParam.EdgeWidth = value;
                OnPropertyChanged();
            }
        }

        public bool KeepWeekResidual
        {
            get => _threshParam.KeepWeekResidual;
            set
            {
                if (value == _threshParam.KeepWeekResidual) return;
                _threshParam.KeepWeekResidual = value;
                OnPropertyChanged();
            }
        }

        public bool RemoveResidualAtExtendBorder
        {
            get => _threshParam.RemoveResidualAtExtendBorder;
            set
            {
                if (value == _threshParam.RemoveResidualAtExtendBorder) return;
                _threshParam.RemoveResidualAtExtendBorder = value;
                OnPropertyChanged();
            }
        }

        public ColorChannel ColorChannel
        {
            get => _threshParam.ColorChannel;
            set
            {
                if (value == _threshParam.ColorChannel) return;
                _threshParam.ColorChannel = value;
                OnPropertyChanged();
            }
        }

        public ThreshParam ThreshParam => _threshParam;

        /// <summary>
        /// Both images are cropped to the smaller height. For example, a 1000-row image with a
        /// 980-row mask gives 980 rows for both; a null mask keeps the image height. The view model
        /// owns these clones and the two Gray_8U buffers and disposes them, not the caller's
        /// images.
        /// </summary>
        public ThreshDesignerViewModel(IBitmapData image24, IBitmapData cadMask, ThreshParam threshParam)
        {
            var height = Math.Min(image24.Height, cadMask?.Height ?? image24.Height);

            _image24 = image24.CloneData(0, 0, image24.Width, height, true);
            _cadMask = cadMask?.CloneData(0, 0, cadMask.Width, height, true);
            _threshParam = threshParam;

            _imageMask = new BitmapData(_image24.Width, _image24.Height, PixelFormatInfo.Gray_8U, true);
            _imageThresh = new BitmapData(_image24.Width, _image24.Height, PixelFormatInfo.Gray_8U, true);
        }

        /// <summary>
        /// Re-extracts the channel only when ColorChannel has changed or no gray image exists yet.
        /// </summary>
        public IBitmapData GetSampleGrayImage()
        {
            UpdateChannelImage();
            return _imageGray1;
        }

        /// <summary>
        /// 亮度灰度图更新事件
        /// </summary>
        public event EventHandler ChannelImageUpdated;
        public event EventHandler MaskImageUpdated;
        public event EventHandler ThreshImageUpdated;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The rebuild runs before PropertyChanged is raised, so handlers already see the updated
        /// image. Edge width and the two residual flags trigger a rebuild only while ThreshRatio2
        /// &lt; 1; otherwise they just notify.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            switch (propertyName)
            {
                case nameof(MaskThresh):
                    UpdateMaskImage();
                    break;
                case nameof(EdgeWidth) when ThreshRatio2 < 1:
                case nameof(KeepWeekResidual) when ThreshRatio2 < 1:
                case nameof(RemoveResidualAtExtendBorder) when ThreshRatio2 < 1:
                case nameof(BlackValue):
                case nameof(CopperValue):
                case nameof(BoardValue):
                case nameof(ThreshRatio1):
                case nameof(ThreshRatio2):
                case nameof(ColorChannel):
                    UpdateThreshImage();
                    break;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void UpdateThreshImage()
        {
            var gray = GetSampleGrayImage();
            if (gray == null) return;

            // Example: CopperValue 200, BoardValue 50 and ThreshRatio1 0.5 give thresh1 = 150 *
            // 0.5 + 50 = 125. ThreshRatio2 0.4 then gives thresh2 = 75 * 0.4 + 50 = 80. The int
            // casts truncate toward zero.
            var thresh1 = (int) ((_threshParam.CopperValue - _threshParam.BoardValue) * ThreshRatio1 +
                                 _threshParam.BoardValue);
            var thresh2 = (int) ((thresh1 - _threshParam.BoardValue) * ThreshRatio2 +
                                 _threshParam.BoardValue);
            // Skips the rebuild when every input equals its value at the last build. The
            // comparison relies on Thresh1 and Thresh2 holding the previously built thresholds.
            if (thresh1 == _threshParam.Thresh1 && thresh2 == _threshParam.Thresh2 &&
                _lastEdgeWidth == _threshParam.EdgeWidth &&
                _threshParam.KeepWeekResidual == _lastKeepWeekResidual &&
                _threshParam.RemoveResidualAtExtendBorder == _lastRemoveResidualAtExtendBorder &&
                _colorChannel == _lastThreshChannel)
                return;

            // The gray image is copied first because Gray2MonoRemoveWeekEdge works on _imageThresh
            // in place, which leaves the channel image intact.
            gray.CopyPixelsTo(_imageThresh);
            Tools.Gray2MonoRemoveWeekEdge(_imageThresh, thresh1, thresh2, _threshParam.EdgeWidth,
                _threshParam.KeepWeekResidual, _threshParam.RemoveResidualAtExtendBorder);
            Thresh1 = thresh1;
            Thresh2 = thresh2;
            _lastEdgeWidth = _threshParam.EdgeWidth;
            _lastKeepWeekResidual = _threshParam.KeepWeekResidual;
            _lastRemoveResidualAtExtendBorder = _threshParam.RemoveResidualAtExtendBorder;
            _lastThreshChannel = _colorChannel;

            ThreshImageUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gray values below MaskThresh map to 255 and the rest to 0. For example, MaskThresh 60
        /// whitens 0–59; a value of 0 or less gives an all-black mask, and 256 or more gives an
        /// all-white one.
        /// </summary>
        private void UpdateMaskImage()
        {
            var gray = GetSampleGrayImage();
            var lut = new byte[256];
            for (var i = 0; i < lut.Length; i++)
            {
                if (i < MaskThresh)
                    lut[i] = 255;
                else
                    lut[i] = 0;
            }

            gray.CvLutTo(_imageMask, lut);
            MaskImageUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes the cropped clones and every derived image this instance created.
        /// </summary>
        public void Dispose()
        {
            _imageMask?.Dispose();
            _imageThresh?.Dispose();
            _image24?.Dispose();
            _cadMask?.Dispose();
            _imageGray1?.Dispose();
        }

        /// <summary>
        /// In manual mode, the estimate uses _imageMask as last built by UpdateMaskImage. Otherwise
        /// it needs a non-null CAD mask, which is cloned, inverted and eroded once so the original
        /// stays unchanged. Only CopperValue and BoardValue are kept; the other outputs are
        /// discarded. The two manual notifications then drive a threshold rebuild through
        /// OnPropertyChanged.
        /// </summary>
        public void UpdateThresh(bool manualMask)
        {
            var gray = GetSampleGrayImage();

            float factor, blackValue;
            if (manualMask)
            {
                Tools.GetDarkBrightnessManual(gray,_imageMask, BlackValue, out _threshParam.CopperValue, out factor,
                    out _threshParam.BoardValue, out blackValue);
            }
            else
            {
                using (var cadMask = _cadMask.CloneData(true))
                {
                    Tools.inverseGray(cadMask.Scan0, cadMask.Width, cadMask.Stride, cadMask.Height);
                    Tools.erode(cadMask.Scan0, cadMask.Width, cadMask.Stride, cadMask.Height, 1);
                    Tools.GetDarkBrightnessManual(gray,cadMask, BlackValue,
                        out _threshParam.CopperValue, out blackValue, out _threshParam.BoardValue, out factor);
                }
            }

            OnPropertyChanged(nameof(CopperValue));
            OnPropertyChanged(nameof(BoardValue));
        }

        /// <summary>
        /// Builds the channel image and the first threshold image; the mask image is built only
        /// once MaskThresh changes.
        /// </summary>
        public void Init()
        {
            UpdateChannelImage();
            UpdateThreshImage();
        }

        /// <summary>
        /// Disposes the previous gray image before extracting the new channel, passing the channel
        /// as a byte, and then raises ChannelImageUpdated.
        /// </summary>
        private void UpdateChannelImage()
        {
            if (_imageGray1 != null && _threshParam.ColorChannel == _colorChannel) return;

            _imageGray1?.Dispose();
            _imageGray1 = null;
            _colorChannel = _threshParam.ColorChannel;
            _imageGray1 = Tools.ExtractChannel(_image24, (byte) _colorChannel);

            OnChannelImageUpdated();
        }

        private void OnChannelImageUpdated()
        {
            ChannelImageUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
