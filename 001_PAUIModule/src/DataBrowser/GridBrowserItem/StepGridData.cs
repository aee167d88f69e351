/*
 * Wraps one step's definition, result and statistics as one data-grid row, exposing each value
 * both as a number and as a display string. SetData copies everything from a StepDataSet and
 * MainData; the constructor and both Update overloads go through it, and missing result or
 * statistics objects are replaced by empty ones. Most string properties return "----" when the
 * step's measurement-mode info says the value is not shown. Extra judgment-count columns are
 * registered once, statically, in DynamicPropertyDict, and read per row through TryGetMember or
 * GetValue. Refresh raises PropertyChanged so the grid re-reads the changed columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Text;
using PAUIModule.DataGrid;
using PAUIModule.Common;
using PAData.Common;
using PAData;
using System.Windows.Media;
using System.Globalization;

namespace PAUIModule.DataBrowser.GridBrowserItem
{
	/// <summary>
	/// データグリッドに表示するStepのデータを格納したクラスです
	/// </summary>
	public class StepGridData : DynamicObject, IGridData, INotifyPropertyChanged
	{
		//-5から20を-10から100にした
		public const float PER_MIN = -10;
		/// <summary>
		/// PER_MAX is the scale between stored percentages and ratios. A limit of 5 means 5%, that
		/// is 0.05, in GetLimAbs, GetLimPer and the Per strings.
		/// </summary>
		public const float PER_MAX = 100;

		private PAData.eStatRange _StatRange;
		private uint _StatRangeIDNum;
		private string _StatRangeOutLine;
		private GridDef.enOrderType _OrderType;
		/// <summary>
		/// Row number used when the order type is Custom; it is taken from the data set in SetData.
		/// </summary>
		private uint _CustomDataNum;

		private StepData _StepData;
		private Dictionary<ePot, PointData> _StepPoints;

		private StepResult _StepResult;
		private StepStat _StepStat;

		private StepMeasStat _StepMeasStat;
		private StepResultIDStat _StepResultIDStat;

		/// <summary>
		/// Step測定値に加算するデバッグ用の補正値
		/// </summary>
		public float _MeasDebugValue;

		private static CultureInfo DefaultCulture => CultureInfo.DefaultThreadCurrentCulture;

		public uint DataNum
		{
			get
			{
				// Any order type that is not listed falls through the default label to the DataNum
				// case, which returns the step's absolute number.
				switch (_OrderType)
				{
				case GridDef.enOrderType.ResultID:
					return _StepResult.ResultNum;
				case GridDef.enOrderType.StatRangeID:
					return _StatRangeIDNum;
				case GridDef.enOrderType.Custom:
					return this._CustomDataNum;
				default:
				case GridDef.enOrderType.DataNum:
					return _StepData.StepNum_AllAbs;
				}
			}
		}

		public Brush RowForeground
		{
			get
			{
				// After SetData this is never null, because SetData substitutes an empty
				// StepResult. Rows with no judgment (No) use the jump colour for jump steps and
				// the default colour otherwise; Pass is green-coded and every other code uses the
				// fail colour.
				if (_StepResult == null)
				{
					return (Jump) ? GridDef.FORE_COLOR_JUMP : GridDef.FORE_COLOR_DEF;
				}
				switch (_StepResult.JudgmentCode)
				{
				case eJudgmentCodeStep.No:
					return (Jump) ? GridDef.FORE_COLOR_JUMP : GridDef.FORE_COLOR_DEF;
				case eJudgmentCodeStep.Pass:
					return GridDef.FORE_COLOR_PASS;
				default:
					return GridDef.FORE_COLOR_FAIL;
				}
			}
		}

		public Type DataType
		{
			get
			{
				return typeof(StepGridData);
			}
		}

		/// <summary>
		/// 動的にプロパティを追加して利用する場合は、このメソッドでプロパティアクセスほしてください。StepGridData型のTipes」はGetする際にReflectionを利用するので、内容的にはCloneを利用する場合のように、速度的にはDynamicObjectを使うのと同じぐらいの効率となります
		/// </summary>
		/// <remarks>また、動的プロパティを追加する場合には、staticに RegDynamicProp メソッドで型プロパティを保存する必要があります</remarks>
		/// <param name="BindName"></param>
		/// <returns></returns>
		public object GetValue(string BindName)
		{
			object value;
			// BindName must either be registered in DynamicPropertyDict or name a public property
			// of this type. Registered names are computed by the private TryGetMember; all other
			// names are read by reflection.
			if (!DynamicPropertyDict.ContainsKey(BindName))
			{
				value = this.DataType.GetProperty(BindName).GetValue(this);
			}
			else
			{
				this.TryGetMember(BindName, out value);
			}
			return value;
		}
		#region Step使用データ部分
		private eACPhaseUnit _ACPhaseUnit;
		public eACPhaseUnit ACPhaseUnit
		{
			get { return _ACPhaseUnit; }
			// Only ACPhaseStr is notified, because the unit changes only how the phase is
			// formatted, not the stored phase.
			set { _ACPhaseUnit = value; OnPropertyChanged(new PropertyChangedEventArgs("ACPhaseStr")); }
		}

		public uint StepNum_AllAbs { get { return _StepData.StepNum_AllAbs; } }

		public uint StepNum_AllRel { get { return _StepData.StepNum_AllRel; } }

		public uint StepNum_AllPcRel { get { return _StepData.StepNum_AllPcRel; } }

		public uint StepNum_CateAbs { get { return _StepData.StepNum_CateAbs; } }

		public eMeasCategory MeasCategory { get { return _StepData.MeasCategory; } }

		public string MeasCategoryStr { get { return UILibrary.GetString(this.MeasCategory); } }

		public uint AssignedPieceNum_Abs { get { return _StepData.AssignedPieceNum_Abs; } }

		public uint AssignedBlockNum { get { return _StepData.AssignedBlockNum; } }

		public uint AssignedPieceClassNum { get { return _StepData.AssignedPieceClassNum; } }

		public string StepName { get { return _StepData.StepName; } }

		public float ActValue { get { return _StepData.ActValue; } }

		public string ActValueStr
		{
			get
			{
				if (MeasModeInfo.DispAct)
				{
					return Library.GetValueString(_StepData.ActValue, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float RefValue { get { return _StepData.RefValue; } }

		public string RefValueStr
		{
			get
			{
				if (MeasModeInfo.DispRef)
				{
					return Library.GetValueString(_StepData.RefValue, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float UppLimAbs
		{
			get
			{
				// In Per mode the absolute limit is derived from the reference value; in Abs mode
				// the stored absolute limit is used (see GetLimAbs).
				return GetLimAbs(_StepData.UppLimAbs, _StepData.UppLimPer, _StepData.RefValue, _StepData.UppAbsPer);
			}
		}

		public string UppLimAbsStr
		{
			get
			{
				if (MeasModeInfo.DispLim)
				{
					return Library.GetValueString(UppLimAbs, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float UppLimPer { get { return GetLimPer(_StepData.UppLimAbs, _StepData.UppLimPer, _StepData.RefValue, _StepData.UppAbsPer); } }

		public string UppLimPerStr
		{
			get
			{
				if (MeasModeInfo.DispLim)
				{
					float Per = this.UppLimPer;
					// Example: a percentage of 5 becomes 0.05 and is formatted with one decimal as
					// a percent in the default thread culture. A positive value gets an explicit
					// "+"; zero stays unsigned and negatives already carry their own sign.
					string Str = (Per / PER_MAX).ToString("P1", DefaultCulture);
					if (Per > 0) { Str = "+" + Str; }
					return Str;
				}
				else
				{
					return "----";
				}
			}
		}

		public float LowLimAbs
		{
			get
			{
				return GetLimAbs(_StepData.LowLimAbs, _StepData.LowLimPer, _StepData.RefValue, _StepData.LowAbsPer);
			}
		}

		public string LowLimAbsStr
		{
			get
			{
				if (MeasModeInfo.DispLim)
				{
					return Library.GetValueString(LowLimAbs, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float LowLimPer { get { return GetLimPer(_StepData.LowLimAbs, _StepData.LowLimPer, _StepData.RefValue, _StepData.LowAbsPer); } }

		public string LowLimPerStr
		{
			get
			{
				if (MeasModeInfo.DispLim)
				{
					float Per = this.LowLimPer;
					string Str = (Per / PER_MAX).ToString("P1", DefaultCulture);
					if (Per > 0) { Str = "+" + Str; }
					return Str;
				}
				else
				{
					return "----";
				}
			}
		}

		public string MeasMode { get { return MeasModeInfo.ModeString; } }

		public byte MeasRange { get { return _StepData.MeasRange; } }

		public string MeasRangeStr
		{
			get
			{
				if (MeasModeInfo.DispRange)
				{
					return MeasRange.ToString(DefaultCulture);
				}
				else
				{
					return "-"; 
				}
			}
		}

		public bool Jump { get { return _StepData.Jump; } }

		public uint HPointNum_Rel
		{
			get
			{
				// Returns 0 when the step has no Hi point, so 0 is the "no point" value that
				// HPointNum_Rel_Str shows as "----".
				if (GetPoint(ePot.Hi) == null) { return 0; }
				return this.GetPoint(ePot.Hi).PointNum_Rel;
			}
		}

		public string HPointNum_Rel_Str
		{
			get
			{
				// The value is unsigned, so this test is true only for 0.
				if (HPointNum_Rel <= 0) { return "----"; }
				return HPointNum_Rel.ToString();
			}
		}

		public uint LPointNum_Rel
		{
			get
			{
				if (GetPoint(ePot.Lo) == null) { return 0; }
				return this.GetPoint(ePot.Lo).PointNum_Rel;
			}
		}

		public string LPointNum_Rel_Str
		{
			get
			{
				if (LPointNum_Rel <= 0) { return "----"; }
				return LPointNum_Rel.ToString();
			}
		}

		public uint HNetNum
		{
			get
			{
				if (GetPoint(ePot.Hi) == null) { return 0; }
				return GetPoint(ePot.Hi).NetNum;
			}
		}

		public string HNetNum_Str
		{
			get
			{
				if (HNetNum <= 0) { return "----"; }
				return HNetNum.ToString();
			}
		}

		public uint LNetNum
		{
			get
			{
				if (GetPoint(ePot.Lo) == null) { return 0; }
				return GetPoint(ePot.Lo).NetNum;
			}
		}

		public string LNetNum_Str
		{
			get
			{
				if (LNetNum <= 0) { return "----"; }
				return LNetNum.ToString();
			}
		}
		#endregion
		#region StepResult使用データ部分
		/// <summary>
		/// 測定値
		/// </summary>
		public float MeasValue
		{
			get
			{
				if (this._StepResult == null) { return float.NaN; }
				// Returns NaN when there is no result. Otherwise it returns the filtered
				// measurement under the current app and data configuration, plus the debug offset,
				// which is 0 unless set.
				return this._StepResult.GetMeasValue_Filtered(ViewModelBase.AppConfig, PAUIModule.Common.ViewModelBase.MainData.DataConfig) + this._MeasDebugValue;
			}
		}

		public string MeasValueStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValueString(MeasValue, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float MeasByRef
		{
			get
			{
				// A reference of 0 gives NaN instead of dividing. Example: measured 10.5 against
				// reference 10 gives 1.05, which is passed with the PER_MIN and PER_MAX bounds to
				// the percent formatter.
				if (RefValue == 0) { return float.NaN; }
				return MeasValue / RefValue;
			}
		}

		public string MeasByRefStr
		{
			get
			{
				float Value = MeasByRef;
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValuePercentString(Value, 1, PER_MIN, PER_MAX);
				}
				else
				{
					return "----";
				}
			}
		}

		public float MeasByMean
		{
			get
			{
				if (Mean == 0) { return float.NaN; }
				return MeasValue / Mean;
			}
		}

		public string MeasByMeanStr
		{
			get
			{
				float Value = MeasByMean;
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValuePercentString(Value, 1, PER_MIN, PER_MAX);
				}
				else
				{
					return "----";
				}
			}
		}

		public float MeasByMedian
		{
			get
			{
				if (Median == 0) { return float.NaN; }
				return MeasValue / Median;
			}
		}

		public string MeasByMedianStr
		{
			get
			{
				float Value = MeasByMedian;
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValuePercentString(Value, 1, PER_MIN, PER_MAX);
				}
				else
				{
					return "----";
				}
			}
		}

		public float z_Score
		{
			get
			{
				if (StDev == 0) { return float.NaN; }
				// Example: measured 12, mean 10 and standard deviation 1 give 2, shown by
				// z_ScoreStr as "2.000". A standard deviation of 0 gives NaN.
				return (MeasValue - Mean) / StDev;
			}
		}

		public string z_ScoreStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					return z_Score.ToString("F3", DefaultCulture);
				}
				else
				{
					return "----";
				}
			}
		}

		public float SingularityDegree
		{
			get
			{
				if (this._StepResultIDStat == null) { return float.NaN; }
				return this._StepResultIDStat.SingularityDegree;
			}
		}

		public string SingularityDegreeStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					if (this._StepResultIDStat != null)
					{
						return this.SingularityDegree.ToString("F3", DefaultCulture);
					}
					else
					{
						return "----";
					}
				}
				else
				{
					return "----";
				}
			}
		}

		public float ACPhase
		{
			get { return _StepResult.ACPhase; }
		}

		public string ACPhaseStr
		{
			get
			{
				if (MeasModeInfo.AcDc == eAcDc.Ac)
				{
					// The converted value depends on the chosen unit and the step's measurement
					// mode. The Time unit has no matching display unit, so the value is formatted
					// as Undef.
					float NewValue = MathLibrary.ACPhaseConvert(this.ACPhase, this.ACPhaseUnit, _StepData.MeasMode);
					eUnit acPhaseUnit = eUnit.Undef;
					switch (this.ACPhaseUnit)
					{
						case eACPhaseUnit.Deg:
							acPhaseUnit = eUnit.Deg;
							break;
						case eACPhaseUnit.Rad:
							acPhaseUnit = eUnit.Rad;
							break;
						case eACPhaseUnit.Time:
							acPhaseUnit = eUnit.Undef;
							break;
					}
					return Library.GetValueString(NewValue, DataDefine.GridDigit, acPhaseUnit);
				}
				else
				{
					return "----";
				}
			}
		}

		public eJudgmentCodeStep JudgmentCode { 
			get
			{
				if (MeasModeInfo.DispJudg && _StepResult != null)
				{
					return _StepResult.JudgmentCode;
				}
				// Returns 0 when judgments are not displayed or there is no result, so the
				// judgment string and the judgment count use code 0 in that case.
				return 0;
			} 
		}

		public string JudgmentCodeStr { get { return DataDefine.GetStringFromJudg(this.JudgmentCode); } }

		/// <summary>
		/// 測定値の判定ではなく、統計値の判定を行います。
		/// </summary>
		public eJudgmentCodeStep StatJudgmentCode
		{
			get 
			{
				if (MeasModeInfo.DispJudg && this._StepResult != null)
				{
					return this._StepResult.StatJudgmentCode;	
				}
				else
				{
					return 0; 
				}
			}
		}

		public string StatJudgmentCodeStr { get { return DataDefine.GetStringFromJudg(this.StatJudgmentCode); } }

		public string OJudgment { get; private set; }

		public string OJudgmentStr { get { return DataDefine.GetStringFromJudg(this.OJudgment); } }

		public uint ResultID { get { return _StepResult.ResultID; } }

		public uint ResultNum { get { return _StepResult.ResultNum; } }

		public string MachineID { get { return this._MachineID; } }

		/// <summary>
		/// 試験日・試験時刻
		/// </summary>
		public string WorkDate { get { return this._TestStart.ToString(Library.DateFormat_UI); } }

		public string WorkTime { get { return this._TestStart.ToString(Library.ShortTimeFormat); } }
		#endregion

		#region StepStat使用データ部分
		/// <summary>
		/// 最小値
		/// </summary>
		public float Min
		{
			get
			{
				if (this._StepMeasStat == null) { return float.NaN; }
				return (float)this._StepMeasStat.Min;
			}
		}

		public string MinStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValueString(Min, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		/// <summary>
		/// 最大値
		/// </summary>
		public float Max
		{
			get
			{
				if (this._StepMeasStat == null) { return float.NaN; }
				return (float)this._StepMeasStat.Max;
			}
		}

		public string MaxStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValueString(Max, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float Mean
		{
			get
			{
				if (this._StepMeasStat == null) { return float.NaN; }
				return (float)this._StepMeasStat.Mean;
			}
		}

		public string MeanStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValueString(Mean, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float StDev
		{
			get
			{
				if (this._StepMeasStat == null) { return float.NaN; }
				// The statistics store the variance, so the standard deviation is its square root.
				// Example: a variance of 4 gives 2.
				return (float)Math.Sqrt(this._StepMeasStat.Var);
			}
		}

		public string StDevStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValueString(StDev, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float StDevByMean
		{
			get
			{
				// Coefficient of variation. Example: a standard deviation of 2 and a mean of 10
				// give 0.2. There is no guard against a zero mean here.
				return StDev / Mean;
			}
		}

		public string StDevByMeanStr
		{
			get
			{
				float Value = StDevByMean;
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValuePercentString(Value, 1, PER_MIN, PER_MAX);
				}
				else
				{
					return "----";
				}
			}
		}

		public float Median {
			get
			{
				if (this._StepMeasStat == null) { return float.NaN; }
				return this._StepMeasStat.Median;
			}
		}

		public string MedianStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValueString(Median, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		/// <summary>
		/// 中央値絶対偏差
		/// </summary>
		public float MAD
		{
			get
			{
				if (this._StepMeasStat == null) { return float.NaN; }
				return this._StepMeasStat.MAD;
			}
		}

		public string MADStr
		{
			get
			{
				if (MeasModeInfo.DispMeas)
				{
					return Library.GetValueString(MAD, DataDefine.GridDigit, MeasModeInfo.UnitKind);
				}
				else
				{
					return "----";
				}
			}
		}

		public float Cp
		{
			get
			{
				// Uses the derived absolute limits, so Per-mode limits are first turned into
				// absolute values by GetLimAbs.
				return MathLibrary.Cp(this.UppLimAbs, this.LowLimAbs, this.StDev);
			}
		}

		public string CpStr
		{
			get
			{
				float Value = Cp;
				// The index needs both the measurements and the limits, so it is hidden unless
				// both are displayed.
				if (MeasModeInfo.DispMeas && MeasModeInfo.DispLim)
				{
					return Value.ToString("F1", DefaultCulture);
				}
				else
				{
					return "----";
				}
			}
		}

		public float Cpk
		{
			get
			{
				return MathLibrary.Cpk(this.UppLimAbs, this.LowLimAbs, this.Mean, this.StDev);
			}
		}
		public string CpkStr
		{
			get
			{
				float Value = Cpk;
				if (MeasModeInfo.DispMeas && MeasModeInfo.DispLim)
				{
					return Value.ToString("F1", DefaultCulture);
				}
				else
				{
					return "----";
				}
			}
		}

		/// <summary>
		/// 測定値の範囲 (Max - Min)
		/// </summary>
		public float Range { get { return Max - Min; } }

		public string RangeStr { get { return this.GetMeasString(this.Range, false); } }

		/// <summary>
		/// 平均値の基準値からのずれ (Mean - RefValue)
		/// </summary>
		public float Offset { get { return Mean - RefValue; } }

		public string OffsetStr { get { return this.GetMeasString(this.Offset, false); } }

		/// <summary>
		/// 範囲の中央の基準値からのずれ ((Max + Min) / 2 - RefValue)
		/// </summary>
		public float RangeOffset { get { return (Max + Min) / 2 - RefValue; } }

		public string RangeOffsetStr { get { return this.GetMeasString(this.RangeOffset, false); } }

		/// <summary>
		/// 上限規格までの余裕 (UppLimAbs - Max)
		/// </summary>
		public float ClearanceUpp { get { return UppLimAbs - Max; } }

		/// <summary>
		/// Clearance values depend on the limits, so they pass UseLim = true. Example: an upper
		/// limit of 10.5 and a maximum of 10.2 give an upper clearance of 0.3.
		/// </summary>
		public string ClearanceUppStr { get { return this.GetMeasString(this.ClearanceUpp, true); } }

		/// <summary>
		/// 下限規格までの余裕 (Min - LowLimAbs)
		/// </summary>
		public float ClearanceLow { get { return Min - LowLimAbs; } }

		public string ClearanceLowStr { get { return this.GetMeasString(this.ClearanceLow, true); } }

		/// <summary>
		/// 規格幅の余裕 (ClearanceUpp + ClearanceLow)
		/// </summary>
		public float ClearanceTotal { get { return ClearanceUpp + ClearanceLow; } }

		public string ClearanceTotalStr { get { return this.GetMeasString(this.ClearanceTotal, true); } }

		/// <summary>
		/// 測定値の表示文字列 (単位付き)。測定値を表示しないモード、または規格を使う値で規格を表示しないモードでは "----"
		/// </summary>
		private string GetMeasString(float Value, bool UseLim)
		{
			// Hidden when measurements are hidden. When UseLim is true, it is also hidden when
			// limits are hidden.
			if (MeasModeInfo.DispMeas && (!UseLim || MeasModeInfo.DispLim))
			{
				return Library.GetValueString(Value, DataDefine.GridDigit, MeasModeInfo.UnitKind);
			}
			else
			{
				return "----";
			}
		}
		#endregion

		public string SheetSetID { get { return this._StatRangeOutLine; } }

		#region 特異度一覧用データ部分
		/// <summary>
		/// シート配置での個片の行・列 (未配置は-1)
		/// </summary>
		public int PieceRow { get { return this._PieceLocation.Y; } }

		public int PieceColumn { get { return this._PieceLocation.X; } }

		/// <summary>
		/// 統計の対象となった数
		/// </summary>
		public uint ElementCount { get { return this._StepStat.TotalCount; } }

		/// <summary>
		/// ステップの測定点数 (全体・表面・裏面)
		/// </summary>
		public int PointCount { get { return this._StepPoints.Count; } }

		/// <summary>
		/// Counts only the points that SetData actually found, split by surface. Points on neither
		/// the front nor the back are counted only in PointCount.
		/// </summary>
		public int TopPointCount { get { return this._StepPoints.Values.Count(e => e.Surface == eSurface.Front); } }

		public int BottomPointCount { get { return this._StepPoints.Values.Count(e => e.Surface == eSurface.Back); } }

		/// <summary>
		/// 統計範囲でこの行と同じ判定・出力判定になった数
		/// </summary>
		public uint JudgeCount { get { return this._StepStat.GetJudgmentCodeCount(this.JudgmentCode); } }

		/// <summary>
		/// Uses this row's OJudgmentID, which after SetData comes from either the real or the empty
		/// StepResult.
		/// </summary>
		public uint OJudgeCount { get { return this._StepStat.GetOJudgmentIDCount(this._StepResult.OJudgmentID); } }

		/// <summary>
		/// 値の無い項目
		/// </summary>
		public string NoValue { get { return "----"; } }
		#endregion

		/// <summary>
		/// 動的プロパティへのアクセスをするためのオーバーライド
		/// </summary>
		/// <param name="binder"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			// Only registered dynamic names are handled here. Every other name goes to the base
			// DynamicObject, so that lookup fails.
			if (DynamicPropertyDict.ContainsKey(binder.Name))
			{
				return TryGetMember(binder.Name, out result);
			}

			return base.TryGetMember(binder, out result);
		}

		/// <summary>
		/// 動的プロパティへのアクセスをするメソッド
		/// </summary>
		private bool TryGetMember(string BindName, out object result)
		{
			// The default result is the string "0". It is returned for any column type the switch
			// does not handle.
			result = 0.ToString(DefaultCulture);

			// Throws if BindName is not registered, so both callers check the dictionary first.
			GridJudgeCountColParam gridColParam = DynamicPropertyDict[BindName];
			switch (gridColParam.GridColType)
			{
				case GridJudgeCountColParam.enGridColType.Step_JudgeCode_Count:
					result = this._StepStat.GetJudgmentCodeCount((eJudgmentCodeStep)gridColParam.Code);
					break;
				case GridJudgeCountColParam.enGridColType.Step_JudgeCode_Ratio:
					// Ratio of matching judgments to all counted elements. Example: 3 of 40 gives
					// 0.075, shown as 7.5% with one decimal. With a TotalCount of 0 the double
					// division gives NaN or infinity.
					double RateJudge = ((double)_StepStat.GetJudgmentCodeCount((eJudgmentCodeStep)gridColParam.Code) / (double)_StepStat.TotalCount);
					//15-10-29 reftargetのgetbindingのときはDoubleで返す
					if (BindName.Contains("DynamicRefValueProperty"))
					{ result = RateJudge; }
					else
					{ result = RateJudge.ToString("P1", DefaultCulture); }
					break;
				case GridJudgeCountColParam.enGridColType.Step_OJudge_Count:
					result = this._StepStat.GetOJudgmentIDCount((uint)gridColParam.Code);
					break;
				case GridJudgeCountColParam.enGridColType.Step_OJudge_Ratio:
					double RateOJudge = (double)_StepStat.GetOJudgmentIDCount((uint)gridColParam.Code) / (double)_StepStat.TotalCount;
					//15-10-29 reftargetのgetbindingのときはDoubleで返す
					if (BindName.Contains("DynamicRefValueProperty")) { result = RateOJudge; }
					else { result = RateOJudge.ToString("P1", DefaultCulture); }
					break;
				default:
					break;
			}
			// Always reports success, even for column types the switch does not handle.
			return true;
		}

		/// <summary>
		/// 動的プロパティへのアクセスをするためのメソッド
		/// </summary>
		public static bool RegDynamicProp(GridJudgeCountColParam param, out string BindName)
		{
			// The name is built from the column type and the code, for example
			// "DynamicPropertyStep_JudgeCode_Count3" for code 3. So each pair maps to one key, and
			// the out name is set even when the key already exists.
			BindName = "DynamicProperty" + param.GridColType.ToString() + param.Code;
			// A duplicate returns false and keeps the existing entry. The dictionary is static and
			// shared by every row.
			if (DynamicPropertyDict.ContainsKey(BindName)) { return false; }
			DynamicPropertyDict.Add(BindName, param);
			return true;
		}

        /// <summary>
        /// 15-10-29 参照列表示用のプロパティ名登録を行います
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static bool RegDynamicPropRefBind(GridJudgeCountColParam param, out string RefBindName)
        {
            //refball探し用のID作成（<-Propertyを取得するため,Member利用のTryGetMemberで開く必要がある特徴があるため
            RefBindName = "DynamicRefValueProperty" + param.GridColType.ToString() + param.Code;
            //名称重複で登録できない場合はfalse
            if (DynamicPropertyDict.ContainsKey(RefBindName)) { return false; }
            //Dictinallyへの登録.←この作業はほんと冗長だとおもうのだが…。Bindnameを貰えば良いので…。改修するなら他のところからだね
            DynamicPropertyDict.Add(RefBindName, param);
            // Names with this prefix make the private TryGetMember return the ratio as a raw
            // double instead of a formatted percent string.
            return true;
        }

		private PAData.Common.MeasModeInfo MeasModeInfo
		{
			get
			{
				// Looked up again on every access from the step's measurement mode. Each Disp
				// flag, the unit kind and AC/DC used by the getters come from here.
				return Library.GetMeasModeInfo(this._StepData.MeasMode);
			}
		}
		//2015/30/27 MachineID 加えました…。getresuldataで当て込んでいるもので、DataGridのオブジェクトは
		//こことあといくつかのXamlに、ポインタ特異ポインタに似たバインディングコードを書いているはず。
		private string _MachineID = "";
		private DateTime _TestStart;
		private IntPoint _PieceLocation;

		#region DataGrid Method
		/// <summary>
		/// 元のHEWシナリオDataGridブラウザのファイルにクラスを新規とインプット情報の更新のみ
		/// </summary>
		/// <param name="OrderType"></param>
		/// <param name="StepDataSet"></param>
		/// <param name="MainData"></param>
		public StepGridData(GridDef.enOrderType OrderType, StepDataSet StepDataSet, PAData.MainData MainData)
		{
			this.SetData(OrderType, StepDataSet, MainData);
		}

		public void Update(GridDef.enOrderType OrderType, StepDataSet StepDataSet, MainData MainData)
		{
			this.SetData(OrderType, StepDataSet, MainData);
		}

		public void Update(GridDef.enOrderType OrderType, StepDataSet StepDataSet, MainData MainData, bool withResresh, HashSet<string> PropName)
		{
			// The data is replaced first so that the notifications raised by Refresh make the grid
			// read the new values.
			this.Update(OrderType, StepDataSet, MainData);//ピグった分、処理を二つのメソッドにしたもの

			//引数が指示する場合は、DataGridを更新する(その前にGetMembetTryでデータを取得しないと、DataGridにデータが表示されない)
			if (withResresh) { this.Refresh(PropName); }
		}

		public void Refresh(HashSet<string> PropName)
		{
			foreach (string Prop in PropName)
			{
				// Each name in PropName is raised as given; no name is checked against the real
				// properties.
				this.OnPropertyChanged(new PropertyChangedEventArgs(Prop));
			}
		}

		/// <summary>
		/// 初期化と更新をする内部メソッド
		/// </summary>
		/// <param name="OrderType"></param>
		/// <param name="StepDataSet"></param>
		/// <param name="MainData"></param>
		private void SetData(GridDef.enOrderType OrderType, StepDataSet StepDataSet, MainData MainData)
		{
			//null以外が入力信仰受けているか確認
			if (StepDataSet == null || StepDataSet.StepData == null || MainData == null)
			{
				// Only the data set, its StepData and MainData are required; every other part may
				// be null.
				throw new ArgumentNullException();
			}

			this._OrderType = OrderType;

			this._StepData = StepDataSet.StepData;
			// Empty result, statistics and measurement statistics objects stand in for missing
			// ones, so the getters that use them directly do not get null. _StepResultIDStat is
			// kept as given, and when it is null SingularityDegree shows NaN.
			this._StepResult = StepDataSet.StepResult ?? new StepResult();
			this._StepStat = StepDataSet.StepStat ?? new StepStat();
			this._StepMeasStat = StepDataSet.StepMeasStat ?? new StepMeasStat();
			this._StepResultIDStat = StepDataSet.StepResultIDStat;
			this._StatRange = StepDataSet.StatRange;
			this._StatRangeIDNum = StepDataSet.StatRangeIDNum;
			this._StatRangeOutLine = StepDataSet.StatRangeOutLine;
			this._MachineID = StepDataSet.MachineID;
			this._TestStart = StepDataSet.TestStart;
			AllDataSet DataSet = MainData.GetAllDataSet(StepDataSet.Surface);
			// The row and column come from the step's assigned piece, looked up in the data set
			// for the data set's surface.
			this._PieceLocation = DataSet.GetPieceLocation_Abs(DataSet.GetPieceData(this._StepData.AssignedPieceNum_Abs));
			this._CustomDataNum = StepDataSet.CustomDataNum;
			//ステップに登録しているポイントをデータを取得登録する
			this._StepPoints = new Dictionary<ePot, PointData>();
			foreach (ePot Pot in this._StepData.GetPointPotAll())
			{
				PointData Point = MainData.GetAllDataSet(StepDataSet.Surface).GetPointData(this._StepData.GetPointNum_Abs(Pot));
				// Pots whose point number is not found are left out, so GetPoint returns null for
				// them and the point-number columns show "----".
				if (Point != null) { this._StepPoints.Add(Pot, Point); }
			}
			if (this._StepResult != null)
			{
				// The output-judgment name is looked up by the result's ID and is empty when the
				// ID has no element. The null test always passes, since _StepResult was replaced
				// above when it was null.
				this.OJudgment = MainData.DataConfig.OJudgementID.StepOutputJudgmentID.GetElement((int)this._StepResult.OJudgmentID, "");
			}
		}

		/// <summary>
		/// DataChangeからの引っ越しメソッド
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, e);
			}
		}
		#endregion

		#region private method
		/// <summary>
		/// 規格値
		/// </summary>
		/// <param name="Abs"></param>
		/// <param name="Per"></param>
		/// <param name="Ref"></param>
		/// <param name="AbsPer"></param>
		/// <returns></returns>
		private static float GetLimAbs(float Abs, float Per, float Ref, StepData.eAbsPer AbsPer)
		{
		    float retAbs;
			if (AbsPer == StepData.eAbsPer.Abs)
			{
				retAbs = Abs;
			}
			else
			{
				if (float.IsNaN(Per) || float.IsNaN(Ref))
				{
					retAbs = float.NaN;
				}
				else
				{
					// Example: a reference of 10 and a percentage of 5 give 10 × (0.05 + 1) =
					// 10.5. A NaN percentage or reference gives NaN.
					retAbs = Ref * ((Per / PER_MAX) + 1);
				}
			}
		    return retAbs;
		}

		private static float GetLimPer(float Abs, float Per, float Ref, StepData.eAbsPer AbsPer)
		{
		    float retPer;
			if (AbsPer == StepData.eAbsPer.Abs)
			{
				if (Ref == 0 || float.IsNaN(Ref) || float.IsNaN(Abs))
				{
					retPer = float.NaN;
				}
				else
				{
					// The inverse of GetLimAbs. Example: an absolute limit of 10.5 and a reference
					// of 10 give (1.05 − 1) × 100 = 5. A reference of 0 or NaN, or a NaN limit,
					// gives NaN.
					retPer = ((Abs / Ref) - 1) * PER_MAX;
				}
			}
			else
			{
				retPer = Per;
			}
			return retPer;
		}

		private PointData GetPoint(ePot Pot)
		{
			if (_StepPoints.ContainsKey(Pot))
			{
				return _StepPoints[Pot];
			}
			else
			{
				return null;
			}
		}
		#endregion

		/// <summary>
		/// 動的プロパティへのアクセスをするためのディクショナリ
		/// </summary>
		static private Dictionary<string, GridJudgeCountColParam> DynamicPropertyDict = new Dictionary<string, GridJudgeCountColParam>();	
	}
}
