/*
 * Holds the CAD images and reference outbox for one material and layer, and cuts the CAD region
 * that matches a sample block. The constructor builds the Id and the outbox from the config.
 * GetCadBlock turns the parameter set's check-area and mask point lists into polygons and passes
 * them to Algorithm.GetBlockFromCad. Its outputs come back wrapped in CadBlockData. The context
 * owns both images and releases them in Dispose.
 */
using FlawInspector;
using GDICpp;
using DaldeZo.Common.Material;
using DaldeZo.Core.Inspector;
using SysaLix.Common;
using SysaLix.Imaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DaldeZo.InspectorServer.Services.InspectorServer;

namespace DaldeZo.InspectorServer.Services.MaterialLib
{
    /// <summary>
    /// CAD图像
    /// </summary>
    public sealed class MaterialContext : IDisposable
    {
        public Common.Material.MaterialConfigData ConfigData { get; }

        public MaterialContext(Common.Material.MaterialConfigData configData, IBitmapData cadThumbnail, IBitmapData cadRaw, DateTime dataTime)
        {
            // For example, MaterialName "A" and LayerName "Top" give the Id "A/Top".
            Id = configData.MaterialName + "/" + configData.LayerName;
            ConfigData = configData;
            CadThumbnail = cadThumbnail;
            CadRaw = cadRaw;
            DataTime = dataTime;

            // The outbox is built once from the config and reused by every GetCadBlock call.
            CadRawOutbox = new Utility.OutBox
            {
                ROI = configData.Outbox,
                Angle = configData.OutboxAngle,
            };
        }

        [Newtonsoft.Json.JsonIgnore]
        public DateTime DataTime { get; }

        public IBitmapData CadThumbnail { get; }

        /// <summary>
        /// 完整CAD原始图像，用于提取每个Block相应的参考区域
        /// </summary>
        public IBitmapData CadRaw { get; }

        /// <summary>
        /// 完整CAD参考区域
        /// </summary>
        public Utility.OutBox CadRawOutbox { get; }

        /// <summary>
        /// 材料库编码（材料名称和层名称组合）
        /// </summary>
        public string Id { get; }

        #region 钻孔检测辅助计算参数

        /// <summary>
        /// 钻孔参数的缓存值，用于缓解同类问题的重复计算
        /// </summary>
        public int[] DrillParam { get; set; }

        /// <summary>
        /// CAD中的钻孔数量
        /// </summary>
        public int DrillCount { get; set; }

        #endregion

        /// <summary>
        /// Disposes the images passed to the constructor, so callers must not keep using them after
        /// the context is disposed.
        /// </summary>
        public void Dispose()
        {
            CadThumbnail?.Dispose();
            CadRaw?.Dispose();
        }

        /// <summary>
        /// Returns OK with the cut data, or fault code -99 carrying the exception; on failure
        /// cadBlockData is left at its default value.
        /// </summary>
        public ActionResultValue GetCadBlock(Utility.OutBox sampleOutbox, ParamSet paramSet, Common.Dto.ImageServerBlock sampleBlock, out CadBlockData cadBlockData)
        {
            try
            {
                var checkAreaPoints = paramSet.CheckAreaPoints;
                var maskPolyAreas = paramSet.MaskPolyAreas;

                // With no check area given, the whole CAD outbox becomes one polygon, corners in
                // y-down order; for example a rect at (10,20) sized 100x50 gives (10,20),
                // (110,20), (110,70), (10,70).
                if (checkAreaPoints == null || checkAreaPoints.Count < 1)
                {
                    //传入Block区域
                    var rect = CadRawOutbox.ROI;
                    checkAreaPoints = new List<Point[]>
                        {
                            new Point[]
                            {
                                rect.Location,
                                new Point(rect.Right, rect.Top),
                                new Point(rect.Right, rect.Bottom),
                                new Point(rect.Left, rect.Bottom)
                            }
                        };
                }
                // Each mask polygon is simplified with mergePoints only when
                // MergeMaskPointDistance is positive; a null mask list becomes an empty array.
                var mask = maskPolyAreas?.Select(points => new Poly
                {
                    Verts = paramSet.MergeMaskPointDistance > 0 ? Caller.mergePoints(points, paramSet.MergeMaskPointDistance) : points
                })?.ToArray();
                if (mask == null) mask = Array.Empty<Poly>();

                // The allowed areas use the same merge distance as the masks.
                var allowArea = checkAreaPoints?.Select(points => new Poly
                {
                    Verts = paramSet.MergeMaskPointDistance > 0 ? Caller.mergePoints(points, paramSet.MergeMaskPointDistance) : points
                })?.ToArray();

                BitmapData samplePolyRef = null;
                BitmapData sampleRef = null;
                BitmapData sampleImage = null;
                PointF offset = default;
                float angle = 0;

                // The search tolerance is MaxOffset plus the absolute block Y offset: for example
                // MaxOffset 20 and BlockOffsetY -15 give 35.
                Algorithm.GetBlockFromCad(sampleOutbox,
                    new Rectangle(sampleBlock.GlobalX, sampleBlock.GlobalY, sampleBlock.Width, sampleBlock.Height),
                    CadRaw, CadRawOutbox, allowArea, mask, paramSet.MaxOffset + Math.Abs(sampleBlock.BlockOffsetY),
                    ref samplePolyRef, ref sampleRef, ref sampleImage, ref offset, ref angle);

                cadBlockData = new CadBlockData(samplePolyRef, sampleRef, sampleImage, offset, angle);
                return ActionResultValue.OK;
            }
            catch (Exception ex)
            {
                cadBlockData = default;
                return ActionResultValue.CreateFault(-99, ex.Message, ex);
            }
        }
    }
}
