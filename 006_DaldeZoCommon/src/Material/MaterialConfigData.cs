/*
 * Inspection configuration for one material and layer, persisted as JSON with Newtonsoft.
 * FromJsonFile and SaveToJsonFile read or write a whole file, and JsonClone copies the object
 * through JsonHelper. FullName and MergeMaskPointDistance carry JsonIgnore, so they are computed
 * or fixed in code and never stored. Validate checks only that an outer box is set.
 */
using DaldeZo.Common.Dto;
using SysaLix.Briterio.Utility;
using SysaLix.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace DaldeZo.Common.Material
{
    public class MaterialConfigData : IReadOnlyMaterialConfigData
    {
        public string OriginalFullName { get; set; }
        public string MaterialName { get; set; }

        public string LayerName { get; set; }

        /// <summary>
        /// For example, MaterialName "A1" and LayerName "L2" give "A1/L2". It is rebuilt from the
        /// two parts after loading rather than stored.
        /// </summary>
        [JsonIgnore]
        public string FullName => MaterialName + "/" + LayerName;
        /// <summary>
        /// 资料最后修改时间
        /// </summary>
        public DateTime LastModifyTime { get; set; }
        /// <summary>
        /// 是否以AOI图像为准
        /// </summary>
        public int PromotePrecise { get; set; }
        /// <summary>
        /// 资料是否使用板面
        /// </summary>
        public bool UseBoardSide { get; set; }
        /// <summary>
        /// 识别失败时是否使用备用识别
        /// </summary>
        public bool UseFallbackDetection { get; set; }
        /// <summary>
        /// 原点坐标
        /// </summary>
        public PointF OriginPoint { get; set; }
        /// <summary>
        /// 料号编号区
        /// </summary>
        public RoiArea MaterialNoArea { get; set; }
        /// <summary>
        /// AI扫描区
        /// </summary>
        public RoiArea ScanArea { get; set; }
        /// <summary>
        /// 常规忽略区
        /// </summary>
        public List<RoiArea> MaskAreas { get; set; }
        /// <summary>
        /// 屏蔽掉的异形区域点集合
        /// </summary>
        public List<PointF[]> PolyMaskAreas { get; set; }

        /// <summary>
        /// 外包框
        /// </summary>
        public Rectangle Outbox { get; set; }
        /// <summary>
        /// Each field is divided by 10 with integer division, which truncates. Outbox (105, 47,
        /// 1003, 999) gives (10, 4, 100, 99). It has no setter, so after deserialization it always
        /// reflects the loaded Outbox.
        /// </summary>
        public Rectangle ThumbnailOutbox => new Rectangle(
            Outbox.X / 10,
            Outbox.Y / 10,
            Outbox.Width / 10,
            Outbox.Height / 10);
        /// <summary>
        /// 外包框角度
        /// </summary>
        public float OutboxAngle { get; set; }
        /// <summary>
        /// 检测参数
        /// </summary>
        public InspectionParams Params { get; set; }

        /// <summary>
        /// There is no initializer, so like Params and ColorExtractParam this is null after
        /// construction unless it is set or present in the JSON.
        /// </summary>
        public PerCheckParams PreCheckParams { get; set; }

        public float EtchFactor { get; set; }
        /// <summary>
        /// 层别类型
        /// </summary>
        public LayerType LayerType { get; set; }
        /// <summary>
        /// 绑定模板名
        /// </summary>
        public string TemplateName { get; set; }

        public bool IsFlipX { get; set; }
        public bool IsFlipY { get; set; }

        public float ImageWidth { get; set; }
        public float ImageHeight { get; set; }

        public ColorExtractParam ColorExtractParam { get; set; }

        /// <summary>
        /// 标记 不显示已检查的异形遮罩坐标
        /// </summary>
        public List<PointF[][]> CheckAreaPoints { get; set; } = new List<PointF[][]>();
        /// <summary>
        /// CAD 与 扫描图片的最大偏移
        /// 用于处理 CAD缺连 不能生成轮廓的问题
        /// </summary>
        public int MaxOffsetOfCADAndSample { get; set; } = 100;
        /// <summary>
        /// 半径掩码忽略 R值 提高检测速度
        /// </summary>
        public int IgnoreRadius { get; set; } = 50;

        /// <summary>
        /// 替换旧的AreaPoints，改用更高验证数据的IrregularFigureItem.
        /// </summary>
        public List<IrregularFigureItem> AllAreaItems { get; set; } = new List<IrregularFigureItem>();
        public float PixelSize { get; set; } = 1f;

        /// <summary>
        /// Being get-only and ignored by JSON, it stays 10 and is never written to or read from a
        /// file.
        /// </summary>
        [JsonIgnore]
        public float MergeMaskPointDistance { get;} = 10f;

        public bool DisableBrokenShortAtHole { get; set; } = true;

        public bool EnableDrillDetect { get; set; } = true;

        public int EdgeExtendContrast { get; set; } = 0;

        /// <summary>
        /// The whole file is read, then deserialized. A missing file or malformed JSON throws from
        /// File or JsonConvert. Properties absent from the JSON keep their initializer values, for
        /// example MaxOffsetOfCADAndSample 100.
        /// </summary>
        public static MaterialConfigData FromJsonFile(string file)
        {
            var fileContent = File.ReadAllText(file);
            var data = JsonConvert.DeserializeObject<MaterialConfigData>(fileContent);
            return data;
        }

        public void SaveToJsonFile(string file)
        {
            // Default Newtonsoft settings are used, and the whole file is overwritten. In this
            // class only FullName and MergeMaskPointDistance are left out, so the computed
            // ThumbnailOutbox is written too.
            var fileContent = JsonConvert.SerializeObject(this);
            File.WriteAllText(file, fileContent);
        }

        public MaterialConfigData JsonClone()
        {
            return JsonHelper.JsonClone(this);
        }

        public ActionResult Validate()
        {
            // Rectangle.IsEmpty is true only when X, Y, Width and Height are all zero. So (0, 0,
            // 0, 0) fails with code -1, while (5, 0, 0, 0) passes.
            if (Outbox.IsEmpty)
                return new ActionResult(-1, "资料不包含外包框");
            return ActionResult.OK;
        }
    }
}
