/*
 * Wraps a C1 FlexGrid Column so that callers configure it through plain properties. Most of those
 * properties read and write straight through to that column, while the header-text dictionaries,
 * group IDs, filter and reference settings live only in this object. Every constructor first
 * builds a fresh Column with read-only, centred, fixed-size, non-draggable, non-mergeable
 * defaults, and a one-way binding when a binding path is given. The SetHeader overloads keep the
 * visible header and the key-0 upper and lower header strings in step. The SetWidth methods turn
 * GridDef constants into clamped pixel widths.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using C1.WPF.FlexGrid;
using System.Windows.Data;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// グリッドの列情報データ
    /// </summary>
    public class ColInfoData
    {
        /// <summary>
        /// 列オブジェクト
        /// </summary>
        public Column ColItem { get; set; }
        /// <summary>
        /// 列幅
        /// </summary>
        public double WidthValue
        {
            get
            {
                // GridLength.Value returns the bare number whatever the unit, so a width set
                // elsewhere in star units comes back as the star factor, not as pixels.
                return ColItem.Width.Value;
            }
            set
            {
                // Always stores a pixel width. Each += in the SetWidth methods reads the current
                // width back through the getter and writes a new GridLength.
                ColItem.Width = new GridLength(value, GridUnitType.Pixel);
            }
        }

        ///<summary>
        /// Column作成時に設定されるBidding情報から、C#定義時にBindingパスを取得する
        /// </summary>
        public string BindName
        {
            get
            {
                // InitializeColItem creates a Binding only for a non-empty name, so this getter
                // relies on the column having been built with one.
                return ColItem.Binding.Path.Path;
            }
        }

        /// <summary>
        /// ヘッダー文字列(お客様から提示された文字列を指定する
        /// </summary>
        public string Header
        {
            get
            {
                // The as cast gives null when the header has been set to a non-string object.
                return ColItem.Header as string;
            }
            set
            {
                ColItem.Header = value;
            }
        }

        /// <summary>
        /// ヘッダー文字列に対するツールチップ文字列を指定する
        /// </summary>
        public string ToolTip
        {
            get
            {
                return ColItem.ToolTip as string;
            }
            set
            {
                ColItem.ToolTip = value;
            }
        }

        /// <summary>
        /// グリッドにセットされている列情報を取得する
        /// </summary>
        public int Index
        {
            get
            {
                return ColItem.Index;
            }
        }

        /// <summary>
        /// ドラッグを許可するか否かを判別する
        /// </summary>
        public bool AllowDragging
        {
            get
            {
                // Column derives from RowCol, so this as cast, like the matching ones below, gives
                // a non-null RowCol whenever ColItem is set.
                return (ColItem as RowCol).AllowDragging;
            }
            set
            {
                (ColItem as RowCol).AllowDragging = value;
            }
        }
        /// <summary>
        /// マージを許可するか否かを判別する
        /// </summary>
        public bool AllowMerging
        {
            get
            {
                return (ColItem as RowCol).AllowMerging;
            }
            set
            {
                (ColItem as RowCol).AllowMerging = value;
            }
        }
        /// <summary>
        /// リサイズを許可するか否かを判別する
        /// </summary>
        public bool AllowResizing
        {
            get
            {
                return (ColItem as RowCol).AllowResizing;
            }
            set
            {
                (ColItem as RowCol).AllowResizing = value;
            }
        }
        /// <summary>
        /// リードオンリー監修こを設定する
        /// trueの場合、セルの値を変更はできない
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return (ColItem as RowCol).IsReadOnly;
            }
            set
            {
                (ColItem as RowCol).IsReadOnly = value;
            }
        }
        /// <summary>
        /// 列が表示か非表示かを設定する
        /// </summary>
        public bool Visible
        {
            get
            {
                return (ColItem as RowCol).Visible;
            }
            set
            {
                (ColItem as RowCol).Visible = value;
            }
        }
        /// <summary>
        /// int型など、タイプの異なるデータをバインド先とする必要がある場合に時限する。
        /// </summary>
        public System.Windows.Data.IValueConverter ValueConverter
        {
            get
            {
                return ColItem.ValueConverter;
            }
            set
            {
                ColItem.ValueConverter = value;
            }
        }

        /// <summary>
        /// 横方向プレースメント(水平方向配置)を指定する
        /// </summary>
        public System.Windows.HorizontalAlignment? HorizAlignment
        {
            get
            {
                return (ColItem as RowCol).HorizontalAlignment;
            }
            set
            {
                (ColItem as RowCol).HorizontalAlignment = value;
            }
        }

        /// <summary>   
        /// 小数点等の書式指定を行う
        /// </summary>
        public string Format
        {
            get
            {
                return ColItem.Format;
            }
            set
            {
                // A .NET format string applied to cell values; for example, GridDef.FORMAT_COORD
                // shows 1.5 as 1.5000.
                ColItem.Format = value;
            }
        }

        /// <summary>
        /// ヘッダー扱いのカラムかどうかを設定する
        /// </summary>
        public bool IsHeaderCol { get; set; }
        /// <summary>
        /// 列グループID1
        /// </summary>
        public int ColGroupID1 { get; private set; }
        /// <summary>
        /// 列グループID2
        /// </summary>
        public int ColGroupID2 { get; private set; }
        /// <summary>
        /// 上段ヘッダー文字列
        /// </summary>
        public Dictionary<int, string> HeaderStringDict1 { get; private set; }
        /// <summary>
        /// 下段ヘッダー文字列
        /// </summary>
        public Dictionary<int, string> HeaderStringDict2 { get; private set; }
        /// <summary>
        /// フィルタリングの型
        /// </summary>
        public enFilterWindowType Filter { get; set; }

        /// <summary>
        /// データバインド名
        /// </summary>
        public string RefDataName { get; set; }
        /// <summary>
        /// 参照用データ名ののデータインデックス
        /// </summary>
        public int RefDataIndex { get; set; }
        /// <summary>
        /// この列を元に作成された参照用の列
        /// </summary>
        public ColInfoData RefCol { get; private set; }
        /// <summary>
        /// 参照先行の親に属する場合の表示出力順序
        /// </summary>
        public int SortParents { get; set; } = -1;
        public ColInfoData()
        {
            // No binding is created, so BindName cannot be read on a column built this way.
            InitializeColItem(null);
        }

        public ColInfoData(String bindname)
        {
            InitializeColItem(bindname);
        }
        /// <summary>
        /// The new column binds to OrgCol's RefDataName, not to OrgCol's own binding path. When
        /// that name is null or empty, as InitializeColItem leaves it, the new column gets no
        /// binding at all.
        /// </summary>
        public ColInfoData(ColInfoData OrgCol)
        {
            // ★列情報は自分で作成し、バインド名だけは引き継ぐ
            InitializeColItem(OrgCol.RefDataName);

            //参照用の情報は、参照元と紐づけ
            OrgCol.RefCol = this;
        }
        /// <summary>
        /// カラムオブジェクトを初期化する
        /// </summary>
        private void InitializeColItem(string bindname = null)
        {
            // ColItem must exist before the settings below, because each of those properties
            // writes through to it. Calling this again discards every earlier column setting.
            ColItem = new Column();
            if (!string.IsNullOrEmpty(bindname))
            {
                ColItem.Binding = new Binding(bindname);
                // OneWay means grid edits are not pushed back to the source, which matches the
                // IsReadOnly default set below.
                ColItem.Binding.Mode = BindingMode.OneWay;
            }
            (ColItem as RowCol).HeaderHorizontalAlignment = HorizontalAlignment.Center;
            // Sets the alignment of the cell content; the header alignment is set separately on
            // the line above.
            HorizAlignment = HorizontalAlignment.Center;
            AllowDragging = false;
            AllowMerging = false;
            AllowResizing = false;
            IsReadOnly = true;
            Visible = true;
            IsHeaderCol = false;
            ColGroupID1 = -1;
            ColGroupID2 = -1;           //-1=設定なし
            // Both dictionaries start empty, so until a SetHeader call GetHeaderString1 returns ""
            // and GetHeaderString2 falls back to that.
            HeaderStringDict1 = new Dictionary<int, string>();
            HeaderStringDict2 = new Dictionary<int, string>();
            Filter = enFilterWindowType.None;
            RefDataName = null;
            RefDataIndex = -1;
        }

        /// <summary>
        /// ヘッダーと検索フィルタの表示文字列辞書に値をセットする
        /// </summary>
        public void SetHeader(string header)
        {
            // Null or empty becomes a single space, so neither the header cell nor the dictionary
            // holds an empty string; SetHeader("") stores " ".
            if (string.IsNullOrEmpty(header))
            {
                header = " ";
            }
            Header = header;

            // Remove followed by Add replaces any existing entry, whereas Add alone would throw
            // ArgumentException on a duplicate key. Key 0 is the only key any method here uses.
            if (HeaderStringDict1.ContainsKey(0))
            {
                HeaderStringDict1.Remove(0);
            }
            HeaderStringDict1.Add(0, header);
        }
        /// <summary>
        /// Sets the upper header as above, then deletes the lower entry, so GetHeaderString2
        /// afterwards returns the upper string.
        /// </summary>
        public void SetHeader(string header, bool Head2Remove)
        {
            SetHeader(header);
            if (HeaderStringDict2.ContainsKey(0))
            {
                HeaderStringDict2.Remove(0);
            }
        }
        /// <summary>
        /// Changes only the lower string; the column's visible Header and both group IDs keep their
        /// values.
        /// </summary>
        public void SetHeader2(string header2)
        {
            if (string.IsNullOrEmpty(header2))
            {
                header2 = " ";
            }
            if (HeaderStringDict2.ContainsKey(0))
            {
                HeaderStringDict2.Remove(0);
            }
            HeaderStringDict2.Add(0, header2);
        }
        /// <summary>
        /// 列のヘッダー部分に表示する文字列辞書をセットする
        /// </summary>
        public void SetHeader(int grpID1, string header1, string header2)
        {
            if (string.IsNullOrEmpty(header1))
            {
                header1 = " ";
            }
            if (string.IsNullOrEmpty(header2))
            {
                header2 = " ";
            }

            // Only ColGroupID1 changes here; ColGroupID2 keeps its previous value, which is -1
            // unless set before.
            ColGroupID1 = grpID1;

            // 代表文字列をセット
            Header = header1;

            if (HeaderStringDict1.ContainsKey(0))
            {
                HeaderStringDict1.Remove(0);
            }
            if (HeaderStringDict2.ContainsKey(0))
            {
                HeaderStringDict2.Remove(0);
            }

            // Both entries were removed just above, so neither Add can hit a duplicate key.
            HeaderStringDict1.Add(0, header1);
            HeaderStringDict2.Add(0, header2);

            (ColItem as RowCol).AllowMerging = true;
        }
        /// <summary>
        /// 列のヘッダー部分に表示する文字列辞書をセットする
        /// </summary>
        public void SetHeader(int GrpID1, string Header1, int GrpID2, string Header2)
        {
            if (string.IsNullOrEmpty(Header1))
            {
                Header1 = " ";
            }
            if (string.IsNullOrEmpty(Header2))
            {
                Header2 = " ";
            }

            ColGroupID1 = GrpID1;

            // 代表文字列をセット
            Header = Header1;

            if (HeaderStringDict1.ContainsKey(0))
            {
                HeaderStringDict1.Remove(0);
            }
            HeaderStringDict1.Add(0, Header1);

            // Unlike the three-argument overload, this one sets both group IDs. Both grouped
            // overloads end by turning merging on, overriding the false default from
            // InitializeColItem.
            ColGroupID2 = GrpID2;

            if (HeaderStringDict2.ContainsKey(0))
            {
                HeaderStringDict2.Remove(0);
            }
            HeaderStringDict2.Add(0, Header2);

            (ColItem as RowCol).AllowMerging = true;
        }

        /// <summary>
        /// ヘッダー部分に表示する文字列を取得する
        /// </summary>
        public string GetHeaderString1()
        {
            // A missing key 0 means no SetHeader overload has run yet.
            if (HeaderStringDict1.ContainsKey(0))
            {
                return HeaderStringDict1[0];
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 下段のヘッダー部分に表示する文字列を取得する
        /// </summary>
        public string GetHeaderString2()
        {
            if (HeaderStringDict2.ContainsKey(0))
            {
                return HeaderStringDict2[0];
            }
            else
            {
                // Falls back to the upper string. After SetHeader("Name") alone, both getters
                // return "Name"; before any SetHeader call, both return "".
                return GetHeaderString1();
            }
        }



        //*** 幅をセットするだけのメソッド
        /// <summary>
        /// チェックボックスの列幅設定
        /// </summary>
        public void SetWidth_CheckBox()
        {
            // Every width method follows the same three steps: a base width in pixels, plus the
            // 6-pixel margin, then a clamp to the 36-pixel minimum. Here 30 + 6 = 36, which equals
            // the minimum and is kept.
            WidthValue = GridDef.COL_WIDTH_CHECK_BOX;
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;
        }
        /// <summary>
        /// 数値幅の設定
        /// </summary>
        /// <param name="Count">文字数</param>
        public void SetWidth_Num(int Count)
        {
            // Width grows with the character count. Count 3 gives 7.9 × 3 = 23.7, plus 6 = 29.7,
            // which is raised to 36. Count 5 gives 39.5 + 6 = 45.5. A zero or negative count
            // always ends at 36.
            WidthValue = GridDef.COL_WIDTH_NUM_ONE * Count;
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;
        }
        /// <summary>
        /// 半角英数字幅の設定
        /// </summary>
        /// <param name="Count">文字数</param>
        public void SetWidh_HalfAlphameric(int Count)
        {
            // Count 2 gives 24 + 6 = 30, which is raised to 36; Count 4 gives 48 + 6 = 54.
            WidthValue = GridDef.COL_WIDTH_HALF_ALPH_ONE * Count;
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;
        }

        /// <summary>
        /// 判定用列の列幅設定
        /// </summary>
        public void SetWidth_Judge()
        {
            // 59 + 6 = 65, which is above the minimum and kept.
            WidthValue = GridDef.COL_WIDTH_JUDGE;
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;
        }

        /// <summary>
        /// 測定ﾓｰﾄﾞ列の列幅設定
        /// </summary>
        public void SetWidth_Mode()
        {
            // 84 + 6 = 90.
            WidthValue = GridDef.COL_WIDTH_MEAS_MODE;
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;
        }

        /// <summary>
        /// 数値に単位を含む場合の列幅設定
        /// </summary>
        public void SetWidth_ValueWithUnit()
        {
            // 64 + 6 = 70.
            WidthValue = GridDef.COL_WIDTH_VALUE_WITH_UNIT;
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;
        }

        /// <summary>
        /// 測定区分をカラムの値とする場合の列幅設定
        /// </summary>
        public void SetWidth_MeasCategory(PAData.eLocalize Localize)
        {
            // Jpn selects the 90-pixel constant, giving 96 after the margin. Every other Localize
            // value selects 72, giving 78.
            if (Localize == PAData.eLocalize.Jpn)
            {
                WidthValue = GridDef.COL_WIDTH_MEAS_CATEGORY_zh;
            }
            else
            {
                WidthValue = GridDef.COL_WIDTH_MEAS_CATEGORY;
            }
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;
        }

        /// <summary>
        /// シートセットIDをカラムの値とする場合の列幅設定
        /// </summary>
        public void SetWidth_SheetSetID()
        {
            // 100 + 6 = 106.
            WidthValue = GridDef.COL_WIDTH_SHEET_SET_ID;
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;

        }
        /// <summary>
        /// 日時表示の場合の列幅設定
        /// </summary>
        public void SetWidth_DateTime()
        {
            // 136 + 6 = 142.
            WidthValue = GridDef.COL_WIDTH_DATE_TIME;
            WidthValue += GridDef.COL_WIDTH_MARGINE;
            if (WidthValue < GridDef.COL_WIDTH_MIN) WidthValue = GridDef.COL_WIDTH_MIN;
        }

    }


    /// <summary>
    /// グリッドで使用する文字列を定義
    /// </summary>
    public class GridDef
    {
        /// <summary>
        /// 並び替え順序（データ順・判定順・条件順・ユーザー定義）
        /// </summary>
        public enum enOrderType
        {
            /// <summary>
            /// The enumerators take the default values 0 through 3 in declaration order.
            /// </summary>
            DataNum,
            ResultID,
            StatRangeID,
            Custom
        }
        // 列幅
        public const double COL_WIDTH_CHECK_BOX = 30.0;
        /// <summary>
        /// Pixels per digit, multiplied by the character count in SetWidth_Num.
        /// </summary>
        public const double COL_WIDTH_NUM_ONE = 7.9;

        /// <summary>
        /// Pixels per half-width character, multiplied by the count in SetWidh_HalfAlphameric.
        /// </summary>
        public const double COL_WIDTH_HALF_ALPH_ONE = 12.0;
        /// <summary>
        /// Lower bound applied after the margin by every SetWidth method.
        /// </summary>
        public const double COL_WIDTH_MIN = 36;
        /// <summary>
        /// Added once to each base width before the minimum check.
        /// </summary>
        public const double COL_WIDTH_MARGINE = 6;
        public const double COL_WIDTH_JUDGE = 59;
        public const double COL_WIDTH_MEAS_MODE = 84;
        public const double COL_WIDTH_VALUE_WITH_UNIT = 64;
        public const double COL_WIDTH_MEAS_CATEGORY = 72;
        /// <summary>
        /// Used by SetWidth_MeasCategory when the language is Jpn.
        /// </summary>
        public const double COL_WIDTH_MEAS_CATEGORY_zh = 90;
        public const double COL_WIDTH_SHEET_SET_ID = 100;
        public const double COL_WIDTH_DATE_TIME = 136;

        // 前景色
        public static SolidColorBrush FORE_COLOR_PASS = Brushes.Blue;
        /// <summary>
        /// Brushes from System.Windows.Media.Brushes are shared, frozen instances, so these cannot
        /// be recoloured in place; only a different brush can be assigned to the field.
        /// </summary>
        public static SolidColorBrush FORE_COLOR_FAIL = Brushes.Red;
        public static SolidColorBrush FORE_COLOR_JUMP = Brushes.Green;
        public static SolidColorBrush FORE_COLOR_DEF = Brushes.Black;
        /// <summary>
        /// A background brush, unlike the foreground ones above it.
        /// </summary>
        public static SolidColorBrush BACK_COLOR_SELECT_ROW = Brushes.PaleGreen;

        // データフォーマット
        public const string FORMAT_COORD = "0.0000";

        // 拡張プロパティを追加する場合はこちらを継承する
        public const string DynaminPropertyHeader = "DynamicProperty";

        // 参照先を持つ拡張プロパティを追加する場合はこちらを継承する
        public const string DynaminRefPropertyHeader = "DynamicRefValueProperty";
    }

}
