/*
 * Messages and settings sent to an inspection node. InspectionCommand bundles what one inspection
 * run needs: board identity, image server address, material, parameter set, board outline and
 * angle, and result path. Create stamps each command with a new TaskId. ExportFlawCadImageCommand
 * names a material, a rectangle and an output file. InspectionInfo holds a task's progress
 * counters, and ParamSet gathers the thresholds, areas and switches of the inspection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;

namespace DaldeZo.Core.Inspector
{
    public struct ExportFlawCadImageCommand
    {
        public MaterialNameItem MaterialNameItem { get; set; }
        public Rectangle Rectangle { get; set; }
        public string ExportFileName { get; set; }
    }

    /// <summary>
    /// As a struct it is copied on assignment, but ParamSet is a class, so copies of a command
    /// share the same ParamSet object.
    /// </summary>
    public struct InspectionCommand
    {
        public Guid TaskId { get; set; }
        public string BoardId { get; set; }
        public string BoardNO { get; set; }
        public string ImageServerUri { get; set; }
        public MaterialNameItem MaterialNameItem { get; set; }
        public ParamSet ParamSet { get; set; }
        public Rectangle FullOutbox { get; set; }
        public float OutboxAngle { get; set; }

        public string ResultPath { get; set; }

        /// <summary>
        /// Each call draws a fresh Guid, so two commands for the same board still get different
        /// task ids. All other fields are stored as passed.
        /// </summary>
        public static InspectionCommand Create(string boardId, string boardNO, string imageServerUri, MaterialNameItem materialName, ParamSet paramSet, Rectangle fullOutbox, float outboxAngle, string resultPath)
        {
            return new InspectionCommand()
            {
                TaskId = Guid.NewGuid(),
                BoardNO = boardNO,
                BoardId = boardId,
                ImageServerUri = imageServerUri,
                MaterialNameItem = materialName,
                ParamSet = paramSet,
                FullOutbox = fullOutbox,
                OutboxAngle = outboxAngle,
                ResultPath = resultPath
            };
        }
    }
	/// <summary>
	/// Progress counters for one task, as returned through GetTaskStatus.
	/// </summary>
	public class InspectionInfo
	{
		public int BlockPulledCount
		{
			get;
            set;
		}
		public int BlocksProcessed
		{
			get;
            set;
		}
		public int ResultPopped
		{
			get;
            set;
		}
    }

    public class ParamSet
    {
        /// <summary>
        /// Leaves lists null, numbers zero and ThreshParam at its default. DisableBrokenShortAtHole
        /// and EnableDrillDetect still start true from their initialisers.
        /// </summary>
        public ParamSet()
        {
        }

        /// <summary>
        /// Stores both polygon lists by reference, so later edits to the caller's lists show up
        /// here. ThreshParam, CornerLeniencyRatio, IsolateSurfaceJudgeDis, ThinLineCAD, ThinLineMin
        /// and EnableDistortionCorrection are not parameters and keep their defaults.
        /// </summary>
        public ParamSet(PerCheckParams preCheckParams,
            InspectionParams inspectionParams,
            ColorExtractParam colorExtractParam,
            int sampleBoardDarkness,
            int sampleBoardBrightness,
            float pixelSize,
            int maxOffset,
            float etchFactor,
            int ignoreRadius,
            float mergeMaskPointDistance,
            bool disableBrokenShortAtHole,
            List<Point[]> checkAreas, List<Point[]> maskPolyAreas, bool enableDrillDetect,
            bool enableDebug, int edgeExtendContrast)
        {
            PreCheckParams = preCheckParams;
            InspectionParams = inspectionParams;
            ColorExtractParam = colorExtractParam;
            MaxOffset = maxOffset;
            EtchFactor = etchFactor;
            CheckAreaPoints = checkAreas;
            IgnoreRadius = ignoreRadius;
            MergeMaskPointDistance = mergeMaskPointDistance;
            MaskPolyAreas = maskPolyAreas;
            DisableBrokenShortAtHole = disableBrokenShortAtHole;
            EdgeExtendContrast = edgeExtendContrast;

            PixelSize = pixelSize;

            // Property initialisers run before this body, so the passed values replace the default
            // true of both switches.
            EnableDrillDetect = enableDrillDetect;

            SampleBoardDarkness = sampleBoardDarkness;
            SampleBoardBrightness = sampleBoardBrightness;

            EnableDebug = enableDebug;
        }

        public int SampleBoardBrightness { get; set; }
        public int SampleBoardDarkness { get; set; }
        public float PixelSize { get; set; }
        public PerCheckParams PreCheckParams { get; set; }
        public InspectionParams InspectionParams { get; set; }
        public ColorExtractParam ColorExtractParam { get; set; }
        public int MaxOffset { get; set; }
        public float EtchFactor { get; set; }

        public int IgnoreRadius { get; set; }
        public float MergeMaskPointDistance { get; set; }
        public List<Point[]> CheckAreaPoints { get; set; }
        public List<Point[]> MaskPolyAreas { get; set; }

        /// <summary>
        /// 启用调试信息
        /// </summary>
        public bool EnableDebug { get; set; }
        /// <summary>
        /// Fixed at 50 with no setter, so it cannot be configured per parameter set.
        /// </summary>
        public int MaxLineWidth { get => 50; }
        public int EdgeExtendContrast { get; set; }
        public bool DisableBrokenShortAtHole { get; set; } = true;
        public bool EnableDrillDetect { get; set; } = true;

        /// <summary>
        /// Sample binarisation thresholds; an empty one (IsEmpty) is filled from a default
        /// ColorExtractParam by the inspection.
        /// </summary>
        public ThreshParam ThreshParam { get; set; }

        /// <summary>
        /// Block limits passed on to the flaw inspector (its blockParams, in the order the
        /// inspection lists them).
        /// </summary>
        public int CornerLeniencyRatio { get; set; }
        public int IsolateSurfaceJudgeDis { get; set; }
        public int ThinLineCAD { get; set; }
        public int ThinLineMin { get; set; }
        public bool EnableDistortionCorrection { get; set; }
    }
}
