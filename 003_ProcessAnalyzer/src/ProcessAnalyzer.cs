using System;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Resources;
using System.Globalization;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PAData;
using PAUIModule;
using PAUIModule.DebugTools;
using ProcessAnalyzer.Properties;
namespace ProcessAnalyzer {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Application_Startup イベント。
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e) {
            var param = ReadArgs(e.Args);

            //ミューテックスを利用して、すでにプロセスが起動しているかを確認。
            var allowMultipleStart=RegistryConfig.AllowMultipleStart;
            if(!this.mutex.WaitOne(0, false)) {
                this.mutex.Close();
                this.mutex=null;
                if(!allowMultipleStart) {
                    this.Shutdown();
                    if(param != null) {
                        await ArgsTransferHelper.SendAsync(e.Args);
                    } else {
                        MessageBox.Show("Process Analyzer is already running.\r\nProcess Analyzer は既に起動しています。",
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                    }
                    return;
                }
            } else {
                AppConfig.HasMutex=true;
            }

            //ライセンス確認
            Edition.CheckEdition(this);

            //SplashWindowを表示
            var splashWindow = new Splash();
            splashWindow.WindowStartupLocation=WindowStartupLocation.Manual;
            splashWindow.Left=(SystemParameters.WorkArea.Width  - splashWindow.Width)/2;
            splashWindow.Top=(SystemParameters.WorkArea.Height - splashWindow.Height)/2;
            splashWindow.Show();

            //最低でも1秒間はSplashWindowを表示する。
            var sw=new Stopwatch();
            sw.Start();
            var Main = new MainWindow();
            MainWindow = Main;
            Main.WindowStartupLocation=WindowStartupLocation.Manual;
            Main.Height=Math.Min(Main.Height, SystemParameters.WorkArea.Height);
            Main.Width=Math.Min(Main.Width, SystemParameters.WorkArea.Width);
            Main.Left=(SystemParameters.WorkArea.Width  - Main.Width)/2;
            Main.Top=(SystemParameters.WorkArea.Height - Main.Height)/2;

            //無効な引数が渡された時にエラーメッセージを表示
            if(e.Args.Any() && param == null) {
                MessageBox.Show(ProcessAnalyzer.Properties.Resources.App_InvalidArgs, PAUIModule.Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            var SleepTime=Math.Max(1000 - (int)sw.ElapsedMilliseconds, 0);
            await Task.Run(() => {
                Thread.Sleep(SleepTime);
            });
            Main.Show();
            splashWindow.Close();

            //コマンドライン引数が渡されていたら、解析を行う。
            if(param != null) {
                this.StartupWithParam(Main, param, true);
            }
            //多重起動を許可していない場合、新しいインスタンスが立ち上がったかどうかを監視
            if(!allowMultipleStart) {
                await Task.Run(async () => {
                    for(; ; ) {
                        StartupParam newParam=null;
                        while(newParam == null) {
                            var args=await ArgsTransferHelper.RecieveAsync();
                            newParam=this.ReadArgs(args);
                        }
                        this.StartupWithParam(Main, newParam, false);
                    }
                });
            }
        }
        /// <summary>
        /// Application_Exit イベント
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e) {
            if(mutex != null) {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
        /// <summary>
        /// Application内のハンドルされない例外をキャッチするイベント
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            DebugTextViewer.ShowDialog(e.Exception);
        }
        private void StartupWithParam(MainWindow Main, StartupParam param, bool SkipCloseCheck) {
            Main?.Dispatcher.Invoke(() => {
                bool topMost=MainWindow.Topmost;
                MainWindow.Topmost=true;
                MainWindow.Activate();
                MainWindow.Topmost=topMost;
                switch(param?.Mode) {
                    case StartupParam.eMode.ReadHPA:
                        Main.ViewModel.OpenExistFile(param.HPADataPath, SkipCloseCheck);
                        break;
                    case StartupParam.eMode.ReadTestData:
                        Main.ViewModel.OpenNewFile(param.TestDataPath_F, param.TestDataPath_B, param.ResultDataDir_F, param.ResultDataDir_B, true, true, true, param.AutoRead);
                        break;
                }
            });

        }
        /// <summary>
        /// 引数を1つのクラスに集約する。これのインスタンスがnullでなかったら解析開始。
        /// </summary>
        private StartupParam ReadArgs(string[] Args) {
            eArgLoadState state=eArgLoadState.Opt;
            StartupParam param=new StartupParam();
            if(Args == null || !Args.Any()) {
                return null;
            }
            try {
                foreach(var item in Args) {
                    var type=GetType(item);
                    if(type != eArgType.Other) {
                        //DまたはDBに結果フォルダの引数が続かなかった場合はリセットする
                        if(state==eArgLoadState.D || state==eArgLoadState.DB) {
                            state=eArgLoadState.Opt;
                        }
                    }

                    switch(state) {
                        case eArgLoadState.Opt:
                            switch(type) {
                                case eArgType.A:
                                    param.AutoRead=true;
                                    break;
                                case eArgType.HPA:
                                    param.HPADataPath=item;
                                    param.Mode=StartupParam.eMode.ReadHPA;
                                    break;
                                case eArgType.F:
                                    state=eArgLoadState.F;
                                    param.Mode=StartupParam.eMode.ReadTestData;
                                    break;
                                case eArgType.FB:
                                    state=eArgLoadState.FB;
                                    param.Mode=StartupParam.eMode.ReadTestData;
                                    break;
                                case eArgType.D:
                                    state=eArgLoadState.D;
                                    param.Mode=StartupParam.eMode.ReadTestData;
                                    break;
                                case eArgType.DB:
                                    state=eArgLoadState.DB;
                                    param.Mode=StartupParam.eMode.ReadTestData;
                                    break;
                                default:
                                    return null;
                            }
                            break;
                        case eArgLoadState.F:
                            if(type == eArgType.Other) {
                                param.TestDataPath_F=Path.GetFullPath(item);
                            } else {
                                return null;
                            }
                            state=eArgLoadState.Opt;
                            break;
                        case eArgLoadState.FB:
                            if(type == eArgType.Other) {
                                param.TestDataPath_B=Path.GetFullPath(item);
                            } else {
                                return null;
                            }
                            state=eArgLoadState.Opt;
                            break;
                        case eArgLoadState.D:
                            if(type == eArgType.Other) {
                                param.ResultDataDir_F.Add(Path.GetFullPath(item));
                            } else {
                                return null;
                            }
                            break;
                        case eArgLoadState.DB:
                            if(type == eArgType.Other) {
                                param.ResultDataDir_B.Add(Path.GetFullPath(item));
                            } else {
                                return null;
                            }
                            break;
                        default:
                            return null;
                    }
                }

                if(state == eArgLoadState.D || state == eArgLoadState.DB) {
                    state=eArgLoadState.Opt;
                }
                if(state != eArgLoadState.Opt) {
                    return null;
                }
            } catch {
                return null;
            }
            return param;
        }
        private eArgType GetType(string arg) {
            switch(arg) {
                case "-a":
                    return eArgType.A;
                case "-f":
                    return eArgType.F;
                case "-fb":
                    return eArgType.FB;
                case "-d":
                    return eArgType.D;
                case "-db":
                    return eArgType.DB;
                default:
                    if(arg.EndsWith(".hpa", StringComparison.InvariantCultureIgnoreCase)) {
                        return eArgType.HPA;
                    }
                    break;
            }
            return eArgType.Other;
        }
        /// <summary>
        /// 起動時に渡される引数
        /// </summary>
        public class StartupParam : MarshalByRefObject {
            public enum eMode {
                NoMode,
                ReadHPA,
                ReadTestData,
                Error
            }
            private eMode _Mode;
            public eMode Mode {
                get {
                    return this._Mode;
                }
                set {
                    switch(this._Mode) {
                        case eMode.NoMode:
                            this._Mode=value;
                            break;
                        default:
                            if(this._Mode!=value) {
                                this._Mode=eMode.Error;
                            }
                            break;
                    }
                }
            }
            public bool AutoRead { get; set; }
            public List<string> ResultDataDir_F { get; set; } = new List<string>();
            public List<string> ResultDataDir_B { get; set; } = new List<string>();
            public string HPADataPath { get; set; }
            public string TestDataPath_F { get; set; }
            public string TestDataPath_B { get; set; }
        }
        private enum eArgLoadState {
            Opt,
            F,
            FB,
            D,
            DB
        }
        private enum eArgType {
            A,
            F,
            D,
            FB,
            DB,
            HPA,
            Other
        }
        private const string localIP="127.0.0.1";
        private const int localPort = 41801;

        ///<summary>
        ///プロダクト名。Mutexの名前に使用する。
        ///</summary>
        private const string ProductName="Brilavel Process Analyzer";

        ///<summary>
        ///多重起動防止用のMutexを作成。
        ///</summary>
        private System.Threading.Mutex mutex=new System.Threading.Mutex(false, ProductName);
        /// <summary>
        /// ソフトウエアが多重起動を検出した場合に、起動している方に引数を送る。
        /// </summary>
        private static class ArgsTransferHelper {
            public static async Task SendAsync(string[] Args) {
                string serialized=String.Join("|", Args);
                using(var udp=new UdpClient()) {
                    var binary=Encoding.UTF8.GetBytes(serialized);
                    await udp.SendAsync(binary, binary.Length, localIP, localPort);
                }
            }
            private static UdpClient receiver;
            public static async Task<string[]> RecieveAsync() {
                if(receiver == null) {
                    var localEndPoint=new IPEndPoint(IPAddress.Parse(localIP), localPort);
                    receiver=new UdpClient(localEndPoint);
                }
                var result=await receiver.ReceiveAsync();
                var binary=result.Buffer;
                var serialized=Encoding.UTF8.GetString(binary);
                return serialized.Split('|');
            }

        }
    }
}
namespace ProcessAnalyzer.Properties {

    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode()]
    public class Resources {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   このクラスが使用するキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if((object.ReferenceEquals(resourceMan, null))) {
                    var temp=new System.Resources.ResourceManager("ProcessAnalyzer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan=temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、現在のスレッドのすべてのリソース ルックアップを
        ///   オーバーライドします。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture=value;
            }
        }

        /// <summary>
        ///    無効な引数が渡された時に表示されるエラーメッセージを取得します。
        /// </summary>
        public static string App_InvalidArgs {
            get {
                return ResourceManager.GetString("App_InvalidArgs", resourceCulture);
            }
        }
    }
}

namespace ProcessAnalyzer.Properties {


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
