/*
 * Classifies one image file with a MaterialManager and caches the shown results as JSON beside the
 * image, using the same base name. LoadData fills the properties from that file when it exists.
 * Detect runs the classification and rewrites the file through OnFinished, and Clear deletes it.
 * ResultValue is marked JsonIgnore, so only the display properties survive a reload.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using SysaLix.Imaging.GDI;
using Newtonsoft.Json;
using Utility;
using static SysaLix.Briterio.TextHelper;

namespace TestTool.MaterialLibTest
{
    internal sealed class DetectionTask : INotifyPropertyChanged
    {
        private readonly MaterialManager _materialManager;
        private readonly string _imageFileName;

        public string FileFullName { get; }
        public string FileName { get; }
        private float _matchRate;
        private string _materialFullName;
        private string _statusText;
        private string _ocrText;
        private readonly FileInfo _imageFileInfo;

        public string StatusText
        {
            get => _statusText;
            set
            {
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
        /// Unlike the name, FileFullName keeps the full path as passed in, while FileName holds
        /// only the file name.
        /// </summary>
        public DetectionTask(MaterialManager materialManager, string imageFileName)
        {
            _materialManager = materialManager;
            _imageFileName = imageFileName;
            _imageFileInfo = new FileInfo(imageFileName);
            FileFullName = imageFileName;
            FileName = _imageFileInfo.Name;
        }

        /// <summary>
        /// The cache path swaps the extension for .json; for example, "D:\imgs\a.bmp" maps to
        /// "D:\imgs\a.json". PopulateObject writes through the public setters, so loaded values
        /// also raise PropertyChanged.
        /// </summary>
        public void LoadData()
        {
            if (_imageFileInfo.Directory == null) return; //目录不存在
            var jsonFileName = Path.Combine(_imageFileInfo.Directory.FullName,
                Path.GetFileNameWithoutExtension(_imageFileName) + ".json");
            if (File.Exists(jsonFileName))
                JsonConvert.PopulateObject(File.ReadAllText(jsonFileName), this);
        }

    // Not cached: only the displayed results are (a result's matches name their layers, which a
    // cache file cannot bring back).
    [JsonIgnore]
    public ClassifySampleResult ResultValue { get; set; }

    /// <summary>
    /// Runs synchronously on the calling thread. The bitmap and its CloneData(true) copy are both
    /// disposed when the using blocks end. On failure, ResultValue becomes null, but the other
    /// display properties keep their earlier values, and OnFinished still writes them to the cache.
    /// </summary>
    public void Detect(bool useOcr = true)
        {
            StatusText = "开始识别";
            var materialManager = _materialManager;
                using (var image = (Bitmap) Image.FromFile(_imageFileName))
                using (var image24 = image.CloneData(true))
                {
                    var ret = materialManager.ClassifySample(image24, null, useOcr:useOcr);
                    if (ret.Success)
                    {
                ResultValue = ret.Data;
                        MaterialFullName = ret.Data.FullName;
                        MatchRate = ret.Data.BoardMatch;
                        // "Yes" when the OCR matched, otherwise an empty string.
                        OcrText = ret.Data.OcrMatched?"Yes":"";
            }
            else
            {
                ResultValue = null;
                    }
            StatusText = "完成";
            OnFinished();
                    return;
                }
            }

        /// <summary>
        /// Serializes this instance's public properties, except ResultValue, and overwrites any
        /// existing cache file.
        /// </summary>
        private void OnFinished()
        {
            if (_imageFileInfo.Directory == null) return;
            var jsonFileName = Path.Combine(_imageFileInfo.Directory.FullName,
                Path.GetFileNameWithoutExtension(_imageFileName) + ".json");
            File.WriteAllText(jsonFileName, JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Only removes the cache file; the in-memory properties are left as they are.
        /// </summary>
        public void Clear()
        {
            if (_imageFileInfo.Directory == null) return;
            var jsonFileName = Path.Combine(_imageFileInfo.Directory.FullName,
               Path.GetFileNameWithoutExtension(_imageFileName) + ".json");
            if (File.Exists(jsonFileName))
                File.Delete(jsonFileName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
