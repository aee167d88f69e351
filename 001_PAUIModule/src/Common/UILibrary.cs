/*
 * Static helpers for the WPF views. They cover pumping the dispatcher during long work, building
 * two fixed colour palettes, computing colour brightness, converting and capturing bitmaps,
 * preparing folder and CSV save dialogs, turning categories, versions and result groups into
 * display text, and testing keyboard state. The methods hold no shared state and do not call one
 * another. Each palette property builds a new ColorPalette on every read.
 */
using System;
using System.Windows;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using C1.WPF.Extended;

namespace PAUIModule.Common
{
    public static class UILibrary
    {
        /// <summary>
        /// 이 메소드가 호출되는 동안 CPU 시간을 다른 UI 쓰레드가 사용할 수 있도록 넘김.
        /// </summary>
        public static void DoEvents()
        {
            // A nested frame is pushed, and a callback that ends it is queued at Background
            // priority. Because Background is below input and render priorities, any more urgent
            // work already waiting is processed before the frame exits.
            var Frame = new System.Windows.Threading.DispatcherFrame();
            var Callback_MakeFrameExit = new System.Windows.Threading.DispatcherOperationCallback(obj =>
            {
                ((System.Windows.Threading.DispatcherFrame)obj).Continue = false;
                return null;
            });
            System.Windows.Threading.Dispatcher
                                   .CurrentDispatcher.BeginInvoke(
                                                                  System.Windows.Threading.DispatcherPriority.Background,
                                                                  Callback_MakeFrameExit, Frame);
            // PushFrame runs a nested message loop on the calling thread's dispatcher until the
            // queued callback sets Continue to false. The call therefore returns only after the
            // pending higher-priority work has run.
            System.Windows.Threading.Dispatcher.PushFrame(Frame);
        }

        /// <summary>
        /// 1행 Standard 컬러 팔레트
        /// </summary>
        public static ColorPalette ColorPalette_Standard
        {
            get
            {
                // Twelve fully opaque colours are added in this order. Callers get a fresh
                // instance on each read, so changes to it do not affect later reads.
                var _ColorPalette_Standard = new ColorPalette("Standard");
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0xC0, 0x00, 0x00));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0xFF, 0x00, 0x00));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0xFF, 0xC0, 0x00));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0x92, 0xD0, 0x50));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0x00, 0xB0, 0x50));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0x00, 0xB0, 0xF0));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0x00, 0x70, 0xC0));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0x00, 0x20, 0x60));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0x70, 0x30, 0xA0));
                _ColorPalette_Standard.Add(Color.FromArgb(0xFF, 0x00, 0x00, 0x00));

                return _ColorPalette_Standard;
            }
        }

        /// <summary>
        /// 2행 Vivid 컬러 팔레트
        /// </summary>
        public static ColorPalette ColorPalette_Vivid
        {
            get
            {
                // Ten fully opaque colours, built anew on every read.
                var _ColorPalette_Vivid = new ColorPalette("Vivid");
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0xFF, 0x00, 0x00));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0xFF, 0x7F, 0x00));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0x00, 0xFF, 0x00));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0x00, 0x00, 0xFF));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0x7F, 0x00, 0xFF));
                _ColorPalette_Vivid.Add(Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF));

                return _ColorPalette_Vivid;
            }
        }

        public static byte GetBrightness(Color color)
        {
            //R * 0.299 + G * 0.587 + B * 0.114
            var BrightVal = (byte)Math.Max(Math.Min(0.299 * color.R + 0.587 * color.G + 0.114 * color.B, 255), 0);

            return BrightVal;
        }

        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap bmp)
        {
            // GetHbitmap creates a GDI handle that is released once the bitmap source is built.
            var bits = bmp.GetHbitmap();

            try
            {
                // Int32Rect.Empty converts the whole bitmap. The finally block still deletes the
                // handle when the conversion throws.
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bits, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(bits);
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static RenderTargetBitmap Capture(System.Windows.Media.Visual visual)
        {
            // Uses the bounds of the visual and all its descendants, so the bitmap size follows
            // the drawn content at 96 DPI, truncated to whole pixels. For example, bounds of 100.7
            // x 50.2 give a 100 x 50 bitmap.
            var descendantBounds = VisualTreeHelper.GetDescendantBounds(visual);

            var _RenderTargetBitmap = new RenderTargetBitmap(
                (int)descendantBounds.Width, (int)descendantBounds.Height,
                96d, 96d, PixelFormats.Pbgra32);
            var _DrawingVisual = new DrawingVisual();

            using (var drawingContext = _DrawingVisual.RenderOpen())
            {
                var _Rect = descendantBounds;
                _Rect.Location = new Point(0, 0);
                // A white rectangle is painted first so that transparent parts of the visual come
                // out white in the Pbgra32 bitmap instead of transparent.
                drawingContext.DrawRectangle(Brushes.White, null, _Rect);

                // Capture the visual and save the contents of the visual to _DrawingContext.
                var _VisualBrush = new VisualBrush(visual);
                // The visual is drawn at 0,0 with its bounds' size, so the whole content fits
                // inside the bitmap.
                drawingContext.DrawRectangle(_VisualBrush, null, _Rect);
            }

            _RenderTargetBitmap.Render(_DrawingVisual);
            // Freezing makes the bitmap read-only and usable from other threads.
            _RenderTargetBitmap.Freeze();

            return _RenderTargetBitmap;
        }


        /// <summary>
        /// 폴더 선택 다이얼로그를 구해옵니다.
        /// </summary>
        public static Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog GetOpenFolderDialog(string DefaultFolder)
        {
            // The dialog is only configured here, not shown; the caller shows it and disposes of
            // it. It picks a single existing file-system folder, starts in DefaultFolder and keeps
            // the choice out of the recently used list.
            var _OpenFolderDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog()
            {
                IsFolderPicker = true,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true,
                InitialDirectory = DefaultFolder
            };

            return _OpenFolderDialog;
        }

        /// <summary>
        /// 열거체의 ToString을 리스트박스의 2번째 열의 문자열에 출력되는 형태로 리턴함.
        /// </summary>
        public static string GetString(PAData.eMeasCategory MeasCategory)
        {
            // Maps each category to a localized resource string. A category without a case yields
            // an empty string rather than an exception.
            switch (MeasCategory)
            {
                case PAData.eMeasCategory.Cont: return Properties.Resources.StepDataGrid_Cont;
                case PAData.eMeasCategory.Ins: return Properties.Resources.StepDataGrid_Ins;
                case PAData.eMeasCategory.Capa: return Properties.Resources.StepDataGrid_Capa;
                case PAData.eMeasCategory.BatchCapa: return Properties.Resources.StepDataGrid_BatchCapa;
                case PAData.eMeasCategory.P4WCont: return Properties.Resources.StepDataGrid_4WCont;
                case PAData.eMeasCategory.Component: return Properties.Resources.StepDataGrid_Component;
                case PAData.eMeasCategory.Cont2: return Properties.Resources.StepDataGrid_Cont2;
                case PAData.eMeasCategory.Ins2: return Properties.Resources.StepDataGrid_Ins2;
                case PAData.eMeasCategory.BatchCont: return Properties.Resources.StepDataGrid_BatchCont;
                case PAData.eMeasCategory.Visual: return Properties.Resources.StepDataGrid_Visual;
                case PAData.eMeasCategory.Function: return Properties.Resources.StepDataGrid_Function;
                case PAData.eMeasCategory.EAD: return Properties.Resources.StepDataGrid_EAD;
                default: return "";
            }
        }

        /// <summary>
        /// 버전 문자열을 가져옵니다.
        /// </summary>
        /// <param name="ShowPrivateVersion">Release 버전인 경우, Private Version을 포함하여 표시 여부</param>
        public static string GetVersionString(System.Version Ver, bool ShowPrivateVersion = false)
        {
            if (Ver == null)
            {
                return "-.--.-";
            }
            else
            {
                if (ShowPrivateVersion)
                {
                    return Ver.Major.ToString() + "." + Ver.Minor.ToString("D2") + "." + Ver.Build.ToString() + "." + Ver.Revision.ToString();
                }
                else
                {
                    return Ver.Major.ToString() + "." + Ver.Minor.ToString("D2") + "." + Ver.Build.ToString();
                }
            }
        }

        /// <summary>
        /// 결과 컨테이너의 타입에 따른 컨테이너의 문자열을 표시합니다.
        /// </summary>
        public enum ResultIDContainerNameType { Normal, Multiline, Short }
        /// <summary>
        /// 결과 컨테이너의 타입에 따른 문자열을 표시합니다.
        /// </summary>
        public static string GetString(PAData.IResultGroup Container, ResultIDContainerNameType NameType)
        {
            // A null container returns an empty string before the switch is reached.
            if (Container?.StatRange == null)
            {
                return "";
            }

            // Only the SheetSet, Period and Lot ranges produce text; any other range returns an
            // empty string.
            switch (Container.StatRange)
            {
                case PAData.eStatRange.SheetSet:
                    {
                        return Properties.Resources.SheetSet_All;
                    }

                case PAData.eStatRange.Period:
                    {
                        // Returns empty text, not a title, when the range says Period but the
                        // container is not a SheetSet_Period. The same happens when From or To
                        // still holds default(DateTime).
                        var _Container = Container as PAData.SheetSet_Period;
                        if (_Container == null)
                        {
                            return "";
                        }
                        if (_Container.From == default(DateTime) || _Container.To == default(DateTime))
                        {
                            return "";
                        }

                        //Normal, Detail
                        var str = new System.Text.StringBuilder();
                        var Title = $"[{Properties.Resources.SheetSet_Period} {_Container.SheetSetID.ToString()}]";
                        // Normal puts the title, start and end on one line. Multiline splits them
                        // over three lines with the end line indented. Short returns only the
                        // bracketed title, for example the period label followed by 3 for
                        // SheetSetID 3. The dates use the UI date format and the short time
                        // format.
                        switch (NameType)
                        {
                            case ResultIDContainerNameType.Normal:
                                str.Append(Title);
                                str.Append($" {_Container.From.ToString(PAData.Common.Library.DateFormat_UI)} {_Container.From.ToString(PAData.Common.Library.ShortTimeFormat)}");
                                str.Append($" - {_Container.To.ToString(PAData.Common.Library.DateFormat_UI)} {_Container.To.ToString(PAData.Common.Library.ShortTimeFormat)}");

                                return str.ToString();

                            case ResultIDContainerNameType.Multiline:
                                str.AppendLine(Title);
                                str.AppendLine($" {_Container.From.ToString(PAData.Common.Library.DateFormat_UI)} {_Container.From.ToString(PAData.Common.Library.ShortTimeFormat)}");
                                str.Append($"  - {_Container.To.ToString(PAData.Common.Library.DateFormat_UI)} {_Container.To.ToString(PAData.Common.Library.ShortTimeFormat)}");

                                return str.ToString();

                            case ResultIDContainerNameType.Short:
                                return Title;

                            default:
                                // Reached only by a value cast to ResultIDContainerNameType that
                                // matches none of its three members.
                                throw new NotImplementedException();
                        }
                    }

                case PAData.eStatRange.Lot:
                    {
                        var _Container = Container as PAData.SheetSet_Lot;
                        if (_Container == null)
                        {
                            return "";
                        }

                        var Title = $"[{Properties.Resources.SheetSet_Lot} {_Container.SheetSetID.ToString()}]";
                        switch (NameType)
                        {
                            case ResultIDContainerNameType.Normal:
                                // Lot titles are followed by LotName, separated by a space for
                                // Normal and by CRLF for Multiline.
                                return Title + " " + _Container.LotName;

                            case ResultIDContainerNameType.Multiline:
                                return Title + "\r\n" + _Container.LotName;

                            case ResultIDContainerNameType.Short:
                                return Title;

                            default:
                                throw new NotImplementedException();
                        }
                    }

                default:
                    return "";
            }
        }

        /// <summary>
        /// 그리드 내용을 CSV파일로 저장
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="DefaultFileName"></param>
        public static void SaveCSV(C1.WPF.FlexGrid.C1FlexGrid grid, string DefaultFileName = "data.csv", C1.WPF.FlexGrid.SaveOptions Options = C1.WPF.FlexGrid.SaveOptions.FilteredAsDisplayed | C1.WPF.FlexGrid.SaveOptions.AlwaysQuote | C1.WPF.FlexGrid.SaveOptions.SelectedColumns)
        {
            // A null grid, or dismissing the save dialog, returns without writing anything.
            if (grid == null)
            {
                return;
            }

            // The dialog starts on the desktop with a CSV filter and the suggested file name. By
            // default the grid is written as filtered and displayed, with every field quoted and
            // the SelectedColumns flag set.
            var _SaveFileDialog = new Microsoft.Win32.SaveFileDialog();
            _SaveFileDialog.Filter = "CSV(*.csv)|*.csv";
            _SaveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            _SaveFileDialog.FileName = DefaultFileName;

            //아니오 또는 취소 버튼을 누르면 닫음.
            if (_SaveFileDialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                // Any exception from writing, such as a locked or read-only file, is caught and
                // shown as a localized error message box. Nothing is rethrown, so the caller
                // cannot tell success from failure.
                grid.Save(_SaveFileDialog.FileName, C1.WPF.FlexGrid.FileFormat.Csv, Options);
            }
            catch
            {
                MessageBox.Show(Properties.Resources.Message_FailedSaving,
                                Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public static bool IsKeyDown(params System.Windows.Input.Key[] Key)
        {
            // True when at least one of the given keys is currently down. Only the Down flag is
            // tested, so the toggled state of keys like Caps Lock does not matter. Calling with no
            // keys returns false.
            return Key.Any(e => (System.Windows.Input.Keyboard.GetKeyStates(e) & System.Windows.Input.KeyStates.Down) == System.Windows.Input.KeyStates.Down);
        }

    }
}
