/*
 * Mutable state of one inspection: grid data and an observable flaw list, both starting empty,
 * plus result, status, progress, cancellation flag, debug switch, last error, optional finish time
 * and a confirmation flag. ParamSet and LocalConfigData are marked obsolete.
 */
using System;
using System.Collections.Generic;
using DaldeZo.Common.Dto;
using DaldeZo.Core.Dto;
using DaldeZo.Core.Inspector;
using DaldeZo.Common.Material;

namespace DaldeZo.Core;

/// <summary>
/// 视觉检测复杂
/// </summary>

public class InspectionData
{
	public List<GridData2> GridDataList { get; set; } = new List<GridData2>();
	
	public SysaLix.Briterio.Collections.ObservableList<FlawItem> Flaws { get; set; }=new();
	
	
	
	[Obsolete]//检测参数
	public ParamSet ParamSet { get; set; }

	[Obsolete]
	public MaterialConfigData LocalConfigData { get; set; }
	/// <summary>
	/// 检测结果
	/// </summary>
	public InspectionResult InspectionResult { get; set; }

	public InspectionStatus InspectionStatus { get; set; }

	public float InspectionProgress { get; set; }
	/// <summary>
	/// true 代表被取消
	/// </summary>
	public bool IsNotFinished { get; set; }

	public bool EnableDebug { get; set; }

	public string LastError { get; set; }
	public DateTime? FinishedTime { get; set; }


    /// <summary>
    /// 确认标记
    /// </summary>
	public bool Confirmed { get; set; }
}
