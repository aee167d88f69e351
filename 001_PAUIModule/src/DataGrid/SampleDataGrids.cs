/*
 * Wraps one measurement step as a grid row and builds a sample sheet-by-piece judgement grid.
 * SampleStepGridData reads from the StepData and MainData that SetData stores, so SetData must run
 * before any property that uses them is read. SampleUBStepGridManager.UpdateData builds random
 * judgements for 100 sheets of 20 pieces each. It clears the column definitions and
 * GridItemSource, then refills them with one row per piece and one column per sheet. UbData and
 * UbRowData hold grid contents keyed by 1-based row and column numbers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// Gridデータ項目名定義
    /// </summary>
    internal class SampleStepGridData : IGridData
    {
        /// <summary>
        /// Used only to look up the H point coordinates on the PatTop surface. Both fields stay
        /// null until SetData is called.
        /// </summary>
        private PAData.MainData data;
        private PAData.StepData m_SData;

        /// <summary>
        /// Reads the step's own number, whereas the StepNum_AllAbs property below returns a fixed
        /// value.
        /// </summary>
        public uint DataNum
        {
            get
            {
                return m_SData.StepNum_AllAbs;
            }
        }
        /// <summary>
        /// Jumped steps get the jump foreground brush; every other row gets null.
        /// </summary>
        public System.Windows.Media.Brush RowForeground
        {
            get
            {
                if (Jump)
                {
                    return GridDef.FORE_COLOR_JUMP;
                }
                else
                {
                    return null;
                }
            }
        }
        public System.Type DataType { get { return typeof(SampleStepGridData); } }
        /// <summary>
        /// Ignores BindName and always returns null.
        /// </summary>
        public object GetValue(string BindName){ return null; }

        public uint StepNum_AllAbs
        {
            get 
            {
                uint ret = 55;
                return ret;
            }
        }
        public string StepName
        {
            get
            {
                System.String ret = "NoCategory";
                return ret;
            }
        }
        public PAData.eMeasMode MeasMode
        {
            get
            {
                return m_SData.MeasMode;
            }
        }
        public uint HPointNum_Abs
        {
            get
            {
                return m_SData.HPointNum_Abs;
            }
        }
        public string RefValue
        {
            get
            {
                float temp = RefValue_Raw;
                int index = 0;

                // Values below 1 are scaled up by 1000 until temp*1000 reaches 1, then one more
                // step, so 0.0047 becomes 4.7 with index -1 ("m"). Zero or a negative value is
                // shown unscaled.
                if (temp > 0 && temp < 1)
                {
                    while (temp * 1000.0f < 1)
                    {
                        temp *= 1000.0f;
                        index--;
                    }

                    temp *= 1000.0f;
                    index--;
                }
                else
                {
                    // Values of 999 or more are divided by 1000 per step, so 4700 becomes 4.7 with
                    // index 1, shown as "4.7 kΩ", and 47000000 becomes 47 with index 2, shown as
                    // "47 MΩ".
                    while (temp / 1000.0f >= 0.999f)
                    {
                        temp /= 1000.0f;
                        index++;
                    }
                }

                // Maps the exponent index to its SI prefix. Index 0 is a space, so plain values
                // get two spaces before Ω. An index outside -6..4 makes the lookup throw
                // KeyNotFoundException.
                System.Collections.Generic.Dictionary<int, string> unit = new System.Collections.Generic.Dictionary<int, string>();

                unit.Add(-6, "a");
                unit.Add(-5, "f");
                unit.Add(-4, "p");
                unit.Add(-3, "n");
                unit.Add(-2, "μ");
                unit.Add(-1, "m");
                unit.Add(0, " ");
                unit.Add(1, "k");
                unit.Add(2, "M");
                unit.Add(3, "G");
                unit.Add(4, "T");


                string str = temp.ToString() + " " + unit[index] + "Ω";

                return str;
            }
        }
        public float RefValue_Raw
        {
            get
            {
                return m_SData.RefValue;
            }
        }
        public double HPointCoordX
        {
            get
            {
                // Finds the step's H point in the PatTop data set and returns 0.0 if either the
                // set or the point is missing. HPointCoordY below works the same way for Y.
                PAData.AllDataSet ads = data.GetAllDataSet(PAData.eSurface.PatTop);
                if (ads != null)
                {
                    PAData.PointData pd = ads.GetPointData(m_SData.HPointNum_Abs);
                    if (pd != null)
                    {
                        return pd.X_Abs;
                    }
                }
                return 0.0;
            }
        }
        public double HPointCoordY
        {
            get
            {
                PAData.AllDataSet ads = data.GetAllDataSet(PAData.eSurface.PatTop);
                if (ads != null)
                {
                    PAData.PointData pd = ads.GetPointData(m_SData.HPointNum_Abs);
                    if (pd != null)
                    {
                        return pd.Y_Abs;
                    }
                }
                return 0.0;
            }
        }
        public double[] HPointCoordXY
        {
            get
            {
                // Holds [X, Y]. Each element comes from its own lookup through the two properties
                // above.
                const int arrayNum = 2;
                double[] Ret = new double[arrayNum];
                Ret[0] = HPointCoordX;
                Ret[1] = HPointCoordY;
                return Ret;
            }
        }
        public bool Jump
        {
            get
            {
                return m_SData.Jump;
            }
        }

        public PAData.StepData GetData()
        {
            return m_SData;
        }

        /// <summary>
        /// Stores only the references, so later property reads reflect any changes made to these
        /// objects.
        /// </summary>
        public void SetData(PAData.MainData dt, PAData.StepData step)
        {
            data = dt;
            m_SData = step;
        }
    }


    /// <summary>
    /// UBGridDataトップ判定デーテー
    /// </summary>
    public class SampleUBStepGridManager : UbGridManagerBase
    {
        /// <summary>
        /// One sheet number paired with one judgement per piece, in piece order.
        /// </summary>
        private class SheetJudgeSample
        {
            public uint ShNum { get; set; }
            public List<PAData.eJudge> PiJudge { get; set; } = new List<PAData.eJudge>();
        }

        protected override int FixedRowNum => 1;

        protected override void InitializeColData()
        {
        }

        protected override List<object> GetGridDataList()
        {
            return new List<object>();
        }

        /// <summary>
        /// UbGridのデータを更新する
        /// </summary>
        /// <param name="UpType">UpdateType</param>
        /// <returns></returns>
        public override bool UpdateData(UpdateType UpType)
        {
            //// 要素追加

            //---------------------------------
            // 判定設定用サンプル
            //---------------------------------
            var rnd = new System.Random();
            // Sheet numbers run from 1 to 100. rnd.Next(3) yields 0, 1 or 2, and each value is
            // cast to eJudge.
            List < SheetJudgeSample > tempJdg = new List<SheetJudgeSample>();
            
            for (int colI = 0; colI < 100; ++colI)
            {
                var sj = new SheetJudgeSample();
                sj.ShNum = (uint)(colI + 1);
                // Piece分
                for (int i = 0; i < 20; ++i)
                {
                    sj.PiJudge.Add((PAData.eJudge)rnd.Next(3));
                }
                tempJdg.Add(sj);
            }
            //---------------------------------

            ColDefDict.Clear();
            GridItemSource.ClearRowHeader();
            GridItemSource.ClearGridDataList();

            // Pice num
            for (int Pn = 0; Pn < tempJdg[0].PiJudge.Count; ++Pn)
            {
                GridItemSource.AddRowHeader(Pn + 1, string.Format("Piece{0}", (Pn + 1).ToString()));

                List<object> values = new List<object>();
                
                foreach (var j in tempJdg)
                {
                    values.Add(j.PiJudge[Pn]);
                    // Columns are defined only during the first piece's pass, so ColDefDict gets
                    // one entry per sheet, keyed 1, 2, … via Count()+1.
                    if(0 == Pn)
                    {
                        var col = new ColInfoData();
                        col.WidthValue = 100;
                        col.SetHeader(string.Format("Sheet{0}", j.ShNum));
                        col.HorizAlignment = HorizontalAlignment.Center;
                        col.Filter = enFilterWindowType.Values;

                        ColDefDict.Add(ColDefDict.Count() + 1, col);
                    }
                }
                GridItemSource.AddOneRowData(values);
            }

            // Runs only after all rows and columns are in place.
            UpdateDisplay(true);

            return true;
        }

        /// <summary>
        /// フッタ項目を設定する
        /// </summary>
        public void SetFooterRows()
        {
            // Passes the entry stored under 1 in GridItemSource.GridDataList.
            SetFooterRows(GridItemSource.GridDataList[1]);
        }
    }

    /// <summary>
    /// Maps a 1-based column number to the cell value.
    /// </summary>
    public class UbRowData
    {
        public Dictionary<int, object> DataValue { get; set; } = new Dictionary<int, object>();
    }

    public class UbData
    {
        public Dictionary<int, UbRowData> GridDataList = new Dictionary<int, UbRowData>();
        /// <summary>
        /// Maps a row number to its header text.
        /// </summary>
        private Dictionary<int, string> RowHeaderList = new Dictionary<int, string>();

        /// <summary>
        /// Keys already present keep their existing header, so the first header added for a row
        /// wins.
        /// </summary>
        public void AddRowHeader(Dictionary<int, string> RowHeader)
        {
            foreach (var rh in RowHeader)
            {
                if (!RowHeaderList.ContainsKey(rh.Key))
                {
                    RowHeaderList.Add(rh.Key, rh.Value);
                }
            }
        }

        public void AddRowHeader(int RowNum, string RowHeader)
        {
            if (!RowHeaderList.ContainsKey(RowNum))
            {
                RowHeaderList.Add(RowNum, RowHeader);
            }
        }

        public void ClearRowHeader()
        {
            RowHeaderList.Clear();
        }

        public void ClearGridDataList()
        {
            GridDataList.Clear();
        }

        /// <summary>
        /// Appends a row numbered Count+1, with its columns numbered from 1. The ContainsKey check
        /// fails only if GridDataList, being public, was filled with keys that are not consecutive
        /// from 1. An empty list adds a row with no cells.
        /// </summary>
        public bool AddOneRowData(List<object> value)
        {
            int RowNum = GridDataList.Count + 1;
            if (GridDataList.ContainsKey(RowNum))
            {
                return false;
            }

            var RowData = new UbRowData();
            // 何列目か
            for (int ColCount = 0; ColCount < value.Count; ++ColCount)
            {
                RowData.DataValue.Add(ColCount + 1, value[ColCount]);
            }
            GridDataList.Add(RowNum, RowData);

            return true;
        }
    }
}
