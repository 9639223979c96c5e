namespace DaldeZo.Common.Material
{
    /// <summary>
    /// 检测参数: the thresholds of a layer's flaw inspection, handed to the flaw inspector in its
    /// parameter block (FlawInspector.InspectParams) by the inspection server and the test tool.
    /// </summary>
    public class InspectionParams
    {
        public float LineConvexRatio { get; set; } // 线路凸起比例
        public float LineConcaveRatio { get; set; } // 线路凹陷比例
        public float LineConvexPix { get; set; } // 线路凸起像素
        public float LineConcavePix { get; set; } // 线路凹陷像素
        public float LineHoleRatio { get; set; } // 线路针孔比例
        public float LineWidthLargeRatio { get; set; } // 线路毛刺比例
        public float LineWidthSmallRatio { get; set; } // 线路划伤比例
        public float LineDistanceSmallRatio { get; set; } // 最小线距比例

        public float ResidualLength { get; set; } // 残铜长度
        public float CirclesCenDistanceRatio { get; set; } // 圆心距比例

        public float PadConvex { get; set; } // 焊盘凸铜
        public float PadConcave { get; set; } // 焊盘凹陷
        public float PadRadius { get; set; } // 焊盘半径
        public float PadRadiusRatio { get; set; } // 焊盘半径比例

        public float LargeAreaConvex { get; set; } // 独立铜面凸铜
        public float LargeAreaConcave { get; set; } // 独立铜面凹陷
        public float LargeAreaHole { get; set; } // 独立铜面孔洞
        public float LargeAreaConvexIsolate { get; set; } // 独立铜面凸铜_分离判断
        public float LargeAreaConcaveIsolate { get; set; } // 独立铜面凹陷_分离判断

        public float DrillHoleOffset { get; set; } // 钻孔偏移
        public float DrillHoleDamageAngle { get; set; } // 钻孔破损角度

        public float IsoStallConvex { get; set; } // 隔离圈凸铜
        public float IsoStallConcave { get; set; } // 隔离圈缺口
        public float IsoStallLargeRatio { get; set; } // 隔离圈比例大
        public float IsoStallSmallRatio { get; set; } // 隔离圈比例小
        public float IsoStallLargePix { get; set; } // 隔离圈像素大
        public float IsoStallSmallPix { get; set; } // 隔离圈像素小
        public float RingConvex { get; set; } // 孔环凸铜
        public float RingConcave { get; set; } // 孔环凹陷

        public float BaseResidualLength { get; set; } // 基板残铜长度

        public float SmtPadConvex { get; set; } // SMT凸铜像素
        public float SmtPadConcave { get; set; } // SMT缺口像素
        public float SmtPadHoleLength { get; set; } // SMT针孔长度
        public float SmtPadRadius { get; set; } // SMT过孔半径
        public float SmtPadRadiusRatio { get; set; } // SMT过孔半径比例

        public float AlmostShortDis { get; set; } // 微短距离

        /// <summary>
        /// 按线宽设定的线路参数; each entry applies to lines of its width.
        /// </summary>
        public InspectionLineParams[] LineParamsExt { get; set; }
    }

    /// <summary>
    /// 线路参数 for lines of one width (mil).
    /// </summary>
    public class InspectionLineParams
    {
        public float LineWidth { get; set; }
        public float LineConvexRatio { get; set; }
        public float LineConcaveRatio { get; set; }
        public float LineConvexPix { get; set; }
        public float LineConcavePix { get; set; }
        public float LineHoleRatio { get; set; }
        public float LineWidthLargeRatio { get; set; }
        public float LineWidthSmallRatio { get; set; }
        public float LineDistanceSmallRatio { get; set; }
    }
}
