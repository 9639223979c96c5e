/*
 * Groups the acquisition settings for one board as a mutable value type: image size and buffer
 * count, trigger behaviour, PCIe kernel block size and optional caller-supplied buffer addresses.
 * The parameterless constructor fills in only the trigger-related defaults and the block size.
 * Width, Height and BufferCount stay zero until the caller sets them. Because it is a struct, each
 * assignment or argument pass works on a separate copy.
 */
using SysaLix.IKapBoard.ClassLibrary;
using System;
namespace SysaLix.IKapBoard
{
    public struct CameraConfiguration
    {
        private int _width = 0;
        private int _height = 0;
        private int _frameBufferCount = 0;
        private BoardTriggerMode _boardTriggerMode;
        private TriggerFrameActiveMode _triggerFrameActiveMode;
        private int _integrationTriggerFrequency;
        private IntegrationTriggerSource _integrationTriggerSource;
        private int _pcieKernalBlockSize;
        /// <summary>
        /// Null until addresses are supplied; UseExternalBuffer is a separate flag, so setting one
        /// leaves the other unchanged.
        /// </summary>
        private IntPtr[]? _bufferAddress = null;
        private bool _useExternalBuffer = false;

        /// <summary>
        /// Only an explicit new CameraConfiguration() runs this. default(CameraConfiguration) or
        /// array elements skip it and keep every field zero, so the trigger mode is then the inner
        /// value 0, the frequency is 0 and the block size is 0.
        /// </summary>
        public CameraConfiguration()
        {
            _pcieKernalBlockSize = 4;
            _ = BoardTriggerMode = BoardTriggerMode.IKP_BOARD_TRIGGER_MODE_VAL_OUTTER;
            _ = TriggerFrameActiveMode = TriggerFrameActiveMode.ON;
            IntegrationTriggerFrequency = 5000;
            IntegrationTriggerSource = IntegrationTriggerSource.IKP_INTEGRATION_TRIGGER_SOURCE_VAL_SHAFT_ENCODER1;
        }

        /// <summary>
        /// The readonly getters let the struct be read through readonly references without a
        /// defensive copy.
        /// </summary>
        public int Width { readonly get => _width; set => _width = value; }
        public int Height { readonly get => _height; set => _height = value; }
        public int BufferCount { readonly get => _frameBufferCount; set => _frameBufferCount = value; }
        public BoardTriggerMode BoardTriggerMode { readonly get => _boardTriggerMode; set => _boardTriggerMode = value; }
        public TriggerFrameActiveMode TriggerFrameActiveMode { readonly get => _triggerFrameActiveMode; set => _triggerFrameActiveMode = value; }
        public int IntegrationTriggerFrequency { readonly get => _integrationTriggerFrequency; set => _integrationTriggerFrequency = value; }
        public IntegrationTriggerSource IntegrationTriggerSource { readonly get => _integrationTriggerSource; set => _integrationTriggerSource = value; }
        public int PcieKernalBlockSize { readonly get => _pcieKernalBlockSize; set => _pcieKernalBlockSize = value; }
        public IntPtr[]? BufferAddress { readonly get => _bufferAddress; set => _bufferAddress = value; }
        public bool UseExternalBuffer { readonly get => _useExternalBuffer; set => _useExternalBuffer = value; }
    }
}
