/*
 * Compares the running assembly's product version with the latest version listed in a version.json
 * fetched from the update server, and downloads the setup program into the configured temporary
 * installer directory. CheckLatestVersionAsync downloads version.json there, deserializes it into
 * VersionFile and deletes the local copy. A failure during the fetch sets VersionFile to null,
 * which makes ExistNewVersion false. DownloadLatestVersionStart checks again, then starts an
 * asynchronous download into a "_tmp" file. The completion handler renames that file to the final
 * setup path only on success, clears IsDownloading and re-raises the event. When Prohibited is
 * set, no network work happens.
 */
using PAData;
using PAData.VersionUp;
using PAUIModule.Common;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using static System.Windows.Forms.DataFormats;

namespace PAUIModule.Version
{
    internal class VersionChecker
    {
        /// <summary>
        /// Read from the main window on each access, so the server choice and directories always
        /// come from the current configuration.
        /// </summary>
        private AppConfig AppConfig => MainWindow.Main.AppConfig;
        public System.Version CurrentVersion
        {
            get
            {
                // Uses the product version from the executable's file version resource, not the
                // assembly version.
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                System.Version tmpVer = new System.Version(versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart, versionInfo.ProductPrivatePart);

                return tmpVer;
            }
        }
        public string CurrentVersionStr => UILibrary.GetVersionString(CurrentVersion);
        public string CurrentVersionFullStr => UILibrary.GetVersionString(CurrentVersion, true);
        /// <summary>
        /// The version check and the setup download use separate clients, so the IsBusy test in
        /// CheckLatestVersionAsync is not affected by a running setup download.
        /// </summary>
        readonly WebClient WebClient_VersionCheck = new WebClient();
        //==============================================================================
        /// <summary>
        /// クラウドから取得した最新バージョンファイル情報
        /// </summary>
        public VersionFile VersionFile { get; private set; } = null;

        public System.Version LatestVersion => VersionFile?.LatestVersion;
        public string LatestVersionStr => UILibrary.GetVersionString(LatestVersion);
        public string LatestVersionFullStr => UILibrary.GetVersionString(LatestVersion, true);
        //==============================================================================
        public VersionFile.Setup LatestSetupInfo => VersionFile?.SetupList?.FirstOrDefault(e => e.Language == eLang.JP);
        /// <summary>
        /// Returns "" when there is no version file or setup entry, or when the combined path would
        /// fall outside the temp installer directory. A SetupName such as "..\x.exe" therefore
        /// yields "", and so does an absolute SetupName, because Path.Combine returns it unchanged.
        /// </summary>
        public string LatestSetupPath
        {
            get
            {
                if (VersionFile == null)
                {
                    return "";
                }
                if (LatestSetupInfo == null)
                {
                    return "";
                }

                string Dir = AppConfig.TmpInstallerDir;
                string Path = System.IO.Path.Combine(Dir, LatestSetupInfo.SetupName);
                if (IsInsideDirectory(Dir, Path) == false)
                {
                    return "";
                }

                return Path;
            }
        }
        /// <summary>
        /// An empty base means the current directory. A trailing separator is added so that base
        /// "Inst" does not match "Inst2\a.exe". The length test excludes the base directory itself.
        /// The comparison ignores case, and any exception from GetFullPath, such as invalid
        /// characters, gives false.
        /// </summary>
        private static bool IsInsideDirectory(string BaseDir, string TargetPath)
        {
            try
            {
                string BaseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(BaseDir) ? "." : BaseDir);
                if (BaseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
                {
                    BaseFull += System.IO.Path.DirectorySeparatorChar;
                }
                string TargetFull = System.IO.Path.GetFullPath(TargetPath);
                return TargetFull.Length > BaseFull.Length && TargetFull.StartsWith(BaseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        //==============================================================================
        public bool IsDownloading { get; private set; } = false;
        readonly WebClient WebClient_SetupDownload = new WebClient();

        /// <summary>
        /// 最新版があるか
        /// </summary>
        public bool ExistNewVersion
        {
            get
            {
                if (CurrentVersion == null || LatestVersion == null)
                {
                    return false;
                }

                return CurrentVersion < LatestVersion;
            }

        }
        public bool Prohibited { get; set; }
        //==============================================================================
        public event EventHandler SetupDownloadStarted;
        public event DownloadProgressChangedEventHandler SetupDownloadProgressChanged;
        public event AsyncCompletedEventHandler SetupDownloadCompleted;
        //==============================================================================
        public VersionChecker()
        {
            // Sample or portable editions, or a configuration whose HasMutex is false, block every
            // check and download. The setter lets other code change this later.
            Prohibited = Edition.IsSample || Edition.IsPortable || AppConfig.HasMutex == false;
            // Subscribed once here. Every download started by this instance reports through these
            // two handlers.
            WebClient_SetupDownload.DownloadProgressChanged += WebClient_SetupDownload_DownloadProgressChanged;
            WebClient_SetupDownload.DownloadFileCompleted += WebClient_SetupDownload_DownloadFileCompleted;
        }
        /// <summary>
        /// 更新サーバへの接続をチェック
        /// </summary>
        public bool CheckInternetConnection()
        {
            if (Prohibited)
            {
                return false;
            }
            try
            {
                // Probes version.json with a GET, bypassing any proxy, with a 1000 ms timeout.
                // GetResponse throws for error statuses and timeouts, so the catch turns all of
                // those into false.
                var request = WebRequest.Create(VersionUpDefine.GetServerURL_Cloud(AppConfig.VersionUpServer) + "/version.json") as HttpWebRequest;
                request.Method = "GET";
                request.Proxy = null;
                request.Timeout = 1000;

                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// 最新バージョン項目取得
        /// </summary>
        public async Task CheckLatestVersionAsync()
        {
            if (Prohibited)
            {
                return;
            }
            try
            {
                // Returning early from a busy, unreachable or prohibited state leaves any
                // previously loaded VersionFile in place.
                if (WebClient_VersionCheck.IsBusy)
                {
                    return;
                }
                if (CheckInternetConnection() == false)
                {
                    return;
                }

                string VserUpServerURL = VersionUpDefine.GetServerURL_Cloud(AppConfig.VersionUpServer);
                string VersionFileURL = VserUpServerURL + "/version.json";

                string TmpInstallerDir = AppConfig.TmpInstallerDir;
                string LocalVerFilePath = System.IO.Path.Combine(TmpInstallerDir, "version.json");  //AppConfigに指定されたディレクトリにダウンロードする
                if (Directory.Exists(TmpInstallerDir) == false)
                {
                    Directory.CreateDirectory(TmpInstallerDir);
                }
                // Downloads to a file rather than a string, then reads it back, so the temp
                // directory must exist first.
                await WebClient_VersionCheck.DownloadFileTaskAsync(VersionFileURL, LocalVerFilePath);

                if (File.Exists(LocalVerFilePath))
                {
                    string jsonStr = File.ReadAllText(LocalVerFilePath);
                    VersionFile versionFile = VersionFile.Deserialize(jsonStr);
                    this.VersionFile = versionFile;

                    // The local copy is removed once parsed. Only the deserialized VersionFile is
                    // kept.
                    File.Delete(LocalVerFilePath);
                }
                else
                {
                    this.VersionFile = null;
                }
            }
            catch (Exception Ex)
            {
                // Any failure in download, read or parse clears VersionFile, which hides a newer
                // version until the next successful check.
                this.VersionFile = null;
            }
        }
        /// <summary>
        /// 最新のセットアッププログラムのダウンロード開始
        /// </summary>
        public async Task<bool> DownloadLatestVersionStart()
        {
            // Returns false without side effects while prohibited or while a download is already
            // running.
            if (Prohibited)
            {
                return false;
            }
            if (IsDownloading)
            {
                return false;
            }

            try
            {
                // The flag is set before the awaited check, so a second call during that check is
                // rejected and the dialog's download command stays disabled.
                IsDownloading = true;
                // Fetches the list again so the setup name and path come from the server's current
                // list.
                await CheckLatestVersionAsync();

                if (VersionFile == null)
                {
                    IsDownloading = false;
                    return false;
                }
                if (LatestSetupInfo == null)
                {
                    IsDownloading = false;
                    return false;
                }
                // Empty when the setup name would place the file outside the temp installer
                // directory.
                if (string.IsNullOrEmpty(LatestSetupPath))
                {
                    IsDownloading = false;
                    return false;
                }

                string VserUpServerURL = VersionUpDefine.GetServerURL_Cloud(AppConfig.VersionUpServer);
                // For example, server base "S" and setup name "Setup.exe" give "S/Setup.exe".
                string SetupFileURL = VserUpServerURL + "/" + LatestSetupInfo.SetupName;  //ダウンロード先のURL

                string DownloadPath = LatestSetupPath + "_tmp";//ダウンロードファイルは一時ファイルに格納する

                //ダウンロード開始
                //既存のインストーラーの一時フォルダファイルは削除する
                PAData.Common.Library.DeleteInstallerDir(AppConfig);

                // The directory is created again if it is missing, so DownloadFileAsync has a
                // target folder.
                string DestDir = Path.GetDirectoryName(DownloadPath);
                if (Directory.Exists(DestDir) == false)
                {
                    Directory.CreateDirectory(DestDir);
                }

                if (Directory.Exists(DestDir))
                {
                    // DownloadFileAsync returns at once. The method can return true while the
                    // download is still running, and its end is reported only through the
                    // completion handler.
                    WebClient_SetupDownload.DownloadFileAsync(new Uri(SetupFileURL), DownloadPath);
                }
                else
                {
                    IsDownloading = false;
                    return false;
                }

                // Raised only after the download has been started. Every earlier exit returns
                // false without raising it.
                SetupDownloadStarted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception Ex)
            {
                // Any exception while preparing the download resets the flag so a later attempt is
                // allowed.
                IsDownloading = false;
                return false;
            }

            return true;
        }
        /// <summary>
        /// セットアッププログラムのダウンロードのキャンセル
        /// </summary>
        public void CanselDownloadingLatestVersion()
        {
            if (IsDownloading == true)
            {
                // Cancelling still runs the completion handler, with Cancelled set, which deletes
                // the partial "_tmp" file and clears IsDownloading.
                WebClient_SetupDownload.CancelAsync();
            }
        }
        /// <summary>
        /// 最新のセットアッププログラムのダウンロード進捗イベント
        /// </summary>
        private void WebClient_SetupDownload_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Forwarded with the WebClient as sender, so subscribers receive the original progress
            // arguments.
            SetupDownloadProgressChanged?.Invoke(sender, e);
        }
        /// <summary>
        /// 最新のセットアッププログラムのダウンロード完了イベント
        /// </summary>
        private void WebClient_SetupDownload_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            //ダウンロード結果を移動
            if (File.Exists(LatestSetupPath + "_tmp") == true)
            {
                // LatestSetupPath is recomputed here from the current VersionFile. Only an
                // uncancelled, error-free download is moved to the final name. Otherwise the
                // partial file is deleted, so the final path exists only for complete downloads.
                if (e.Cancelled == false && e.Error == null)
                {
                    File.Move(LatestSetupPath + "_tmp", LatestSetupPath);
                }
                else
                {
                    File.Delete(LatestSetupPath + "_tmp");
                }
            }

            // Cleared before raising the event, so subscribers such as the dialog's
            // UpdateVersionUpUI see the finished state.
            IsDownloading = false;
            SetupDownloadCompleted?.Invoke(sender, e);
        }
    }
}
