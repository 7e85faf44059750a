/*
 * Runs a game launcher window that checks machine prerequisites, waits out server maintenance,
 * downloads and unpacks patches, and then starts the game. The constructor checks the Visual C++
 * runtime and the .NET Framework, builds the progress bars, banner browser and option window,
 * shows the controls for a fixed game code, and loads patch settings. A BackgroundWorker polls
 * maintenance status, and its completion runs DoPatch on the UI thread. DoPatch downloads patch
 * lists and files in order and hands unpacking to a second worker. After unpacking, PreProcess
 * runs a helper executable if one is configured, and PatchEnd either swaps in a newer launcher and
 * restarts, or starts the game and closes. PATCH_DATA is the shared state that settings, arguments
 * and launch parameters all read.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media;

namespace VLauncher
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Mutex handed in by the caller. Only ChangeNewLauncher uses it, releasing it just before
        /// it starts the replaced launcher.
        /// </summary>
        Mutex _mtx;
        public PatchVersion _patchVersion;
        public PatchDownload _patchDownload;
        public PatchUnpacking _patchUnpacking;
        public CustomProgressBar PatchNowDownload_ProgressBar;
        public CustomProgressBar PatchTotalDownload_ProgressBar;
        public double    TotalDownloadProgressBarTemp;

        #region 운영서버
        /// <summary>
        /// Every key is present and empty at construction, and the rest of the window reads these
        /// entries by name. Renaming or dropping a key makes those lookups throw
        /// KeyNotFoundException. The patchurl entry is read by PatchSetting right after the
        /// _patchVersion setting calls, and the param entries shape the game's command line in
        /// RunProcess.
        /// </summary>
        public Dictionary<string, string> PATCH_DATA = new Dictionary<string, string>
        {
            { "filename", "" },
            { "preprocess", "" },
            { "path", "" },
            { "version", "" },
            { "langcode", "" },
            { "env", "" },
            { "patchurl", "" },
            { "bannerurl", "" },
            { "bannerurl19", "" },
            { "paramfront", "" },
            { "paramback", "" },
            { "newparam", "" },
            { "showparam", "" },
            { "loginurl", "" },
            { "downloadpage", "" }
        };
        #endregion

        /// <summary>
        /// Holds the URL-decoded launch arguments joined by spaces. It is reset to empty in the
        /// constructor, filled by SetArgs, passed to the game, and passed to a restarted launcher.
        /// </summary>
        public string _cmdline;
        /// <summary>
        /// Set by DoPatch to the base directory plus PATCH_DATA filename, and stays null until
        /// DoPatch reaches that assignment.
        /// </summary>
        public string _gameFileName;
        public WebBrowserOverlayWF EventWebView;
        public GameOption optionWin;

        #region init
        public MainWindow(System.Threading.Mutex mtx)
        {
            _mtx = mtx;
            // InitializeComponent has to come first because every later step reads named XAML
            // controls.
            InitializeComponent();
            // Both prerequisite checks can block here on an installer process before anything else
            // in the window is built.
            CheckRedistributable();
            CheckFrameWork();
            // The patch helpers receive this window, and PatchSetting further down depends on all
            // three existing.
            _patchVersion = new PatchVersion(this);

            _patchDownload = new PatchDownload(this);
            _patchUnpacking = new PatchUnpacking(this);

            _cmdline = "";

            PatchNowDownload_ProgressBar = new CustomProgressBar(Now_ProgressBarBack, Now_ProgressBarLoading);
            PatchTotalDownload_ProgressBar = new CustomProgressBar(Total_ProgressBarBack, Total_ProgressBarLoading);

            // Both bars start on a 0 to 1 scale. ProgressBarSetUncompress and PatchEnd rescale
            // them later.
            this.PatchNowDownload_ProgressBar.Minimum = 0;
            this.PatchNowDownload_ProgressBar.Maximum = 1;
            this.PatchTotalDownload_ProgressBar.Minimum = 0;
            this.PatchTotalDownload_ProgressBar.Maximum = 1;

            this.PatchNowDownload_ProgressBar.SetValue(0);
            this.PatchTotalDownload_ProgressBar.SetValue(0);

            this.EventWebView = new WebBrowserOverlayWF(_webBrowserPlacementTarget);
            // Must follow the EventWebView assignment, since it reads that control's browser
            // version.
            CheckWebBrowser();

            this.optionWin = new GameOption(this);
            this.optionWin.Load();

            var gamecode = "mstar";

            // These main-window controls are hidden for every game code.
            WindowMode_CheckBox.Visibility = Visibility.Hidden;
            Language_ComboBox.Visibility = Visibility.Hidden;
            Language_Text.Visibility = Visibility.Hidden;

            //닫기 버튼
            this.CloseButton.Visibility = (gamecode == "ca" || gamecode == "at" || gamecode == "atcn" || gamecode == "ica") ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_SP.Visibility = gamecode == "sp" ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_CAR.Visibility = gamecode == "car" ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_GZ.Visibility = gamecode == "gz" ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_MUL.Visibility = (gamecode == "mul" || gamecode == "mulcn") ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_NAGE.Visibility = (gamecode == "nage" || gamecode == "nagecn" || gamecode == "nagetw") ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_BS.Visibility = (gamecode == "bs" || gamecode == "bstw") ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_WFFM.Visibility = gamecode == "wffm" ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_R2B.Visibility = gamecode == "r2b" ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_LUNIAZ.Visibility = gamecode == "luniaz" ? Visibility.Visible : Visibility.Hidden;
            this.CloseButton_MSTAR.Visibility = gamecode == "mstar" ? Visibility.Visible : Visibility.Hidden;

            //옵션 버튼
            this.GameOptionButton.Visibility = (gamecode == "ca" || gamecode == "sp" || gamecode == "at" || gamecode == "ica") ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_CAR.Visibility = gamecode == "car" ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_GZ.Visibility = gamecode == "gz" ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_MUL.Visibility = gamecode == "mul" ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_ATCN.Visibility = (gamecode == "atcn" || gamecode == "mulcn") ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_NAGE.Visibility = gamecode == "nage" ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_NAGECN.Visibility = gamecode == "nagecn" ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_NAGETW.Visibility = gamecode == "nagetw" ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_BS.Visibility = (gamecode == "bs" || gamecode == "bstw") ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_WFFM.Visibility = gamecode == "wffm" ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_R2B.Visibility = gamecode == "r2b" ? Visibility.Visible : Visibility.Hidden;
            this.GameOptionButton_LUNIAZ.Visibility = Visibility.Hidden;

            //게임시작 버튼
            this.GameStartButton.Visibility = (gamecode == "ca" || gamecode == "sp" || gamecode == "at" || gamecode == "ica") ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_CAR.Visibility = gamecode == "car" ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_GZ.Visibility = gamecode == "gz" ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_MUL.Visibility = gamecode == "mul" ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_ATCN.Visibility = (gamecode == "atcn" || gamecode == "mulcn") ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_NAGE.Visibility = gamecode == "nage" ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_NAGECN.Visibility = gamecode == "nagecn" ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_NAGETW.Visibility = gamecode == "nagetw" ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_BS.Visibility = (gamecode == "bs" || gamecode == "bstw") ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_WFFM.Visibility = gamecode == "wffm" ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_R2B.Visibility = gamecode == "r2b" ? Visibility.Visible : Visibility.Hidden;

            this.GameStartButton_LUNIAZ.Visibility = gamecode == "luniaz" ? Visibility.Visible : Visibility.Hidden;
            this.GameStartButton_MSTAR.Visibility = gamecode == "mstar" ? Visibility.Visible : Visibility.Hidden;


            this.CopyRight.Visibility = (gamecode == "gz" || gamecode == "mul") ? Visibility.Visible : Visibility.Hidden;

            if (gamecode == "mul")
            {
                this.CopyRight.Content = "© 2019 Brisavio Corporation Public Company Limited.All Rights Reserved.";
            }

            // Background images are chosen by game code from the application's pack resources, for
            // example Resource/mstar/background.png and Resource/mstar/optionBackground.png.
            this.LauncherBackGround.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/" + gamecode + "/background.png"));
            this.optionWin.optionImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/" + gamecode + "/optionBackground.png"));

            // Runs before the worker starts because DoPatch reads the download path and patch
            // address set up here.
            PatchSetting();

            // BackgroundWorker raises RunWorkerCompleted on the thread that started it, here the
            // UI thread. That lets EndMaintenance run DoPatch, which touches controls directly.
            BackgroundWorker getMasterWorker = new BackgroundWorker();
            getMasterWorker.DoWork += CheckMaintenance;
            getMasterWorker.RunWorkerCompleted += EndMaintenance;
            getMasterWorker.RunWorkerAsync();
        }
        #endregion

        #region Maintenance(점검)
        /// <summary>
        /// Fires once the maintenance worker ends, whether CheckMaintenance returned early or broke
        /// out of its polling loop.
        /// </summary>
        private async void EndMaintenance(object sender, RunWorkerCompletedEventArgs e)
        {
            await DoPatch();
        }

        /// <summary>
        /// Runs on the worker thread and does not return until _patchDownload.bIsMaintenance is
        /// false. It refreshes that flag through CheckSetting about once per nInterval milliseconds
        /// and animates a dotted "Maintenance" label every 100 ms in between.
        /// </summary>
        private void CheckMaintenance(object sender, DoWorkEventArgs e)
        {
            // Master-version mode skips the wait entirely, so the completion handler starts
            // DoPatch at once.
            if (_patchDownload.bMasterVersion) return;

            int count = 0;
            int WaitTime = 100;
            int MaxDotCount = 10;

            // Label updates go through the dispatcher because this method is not on the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                DownloadFileName_TextBlock.Text = "Maintenance";
            }));

            while (true)
            {
                // A count of zero starts a polling cycle: the status is refreshed, then count
                // becomes 1 and the loop sleeps once before testing the flag.
                if ( count == 0 )
                {
                    _patchDownload.CheckSetting();
                    count++;
                    Thread.Sleep(WaitTime);
                }
                if (_patchDownload.bIsMaintenance == false)
                {
                    break;
                }

                // The label shows count modulo 10 dots; for example, a count of 23 gives
                // "Maintenance...".
                var sDot = "";
                for (int cou = 0; cou < count % MaxDotCount; cou++)
                {
                    sDot += ".";
                }

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    DownloadFileName_TextBlock.Text = "Maintenance" + sDot;
                }));

                // The cycle length comes from integer division. With nInterval 5000 the bound is
                // 50, so count climbs from 1 to 51 before resetting and CheckSetting is called
                // again after roughly 5.2 seconds. An nInterval below 100 gives a bound of 0, so
                // the check repeats on every pass.
                if (count > _patchDownload.nInterval / WaitTime)
                {
                    count = 0;
                }
                else
                {
                    count++;
                }

                Thread.Sleep(WaitTime);
            }
        }
        #endregion

        #region VisualC++ Redistributable Check
        /// <summary>
        /// Treats a missing or unreadable vcruntime140.dll in System32 as a missing runtime and
        /// runs the bundled vc_redist.x86.exe.
        /// </summary>
        private void CheckRedistributable()
        {
            try
            {
                // FileVersionInfo.GetVersionInfo throws FileNotFoundException for a missing file,
                // so the catch branch below is the usual path when the runtime is absent.
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo("C:\\Windows\\System32\\vcruntime140.dll");

                if (fileVersion == null)
                {
                    System.Windows.MessageBox.Show("Microsoft Visual C++ 2017 Redistributable(x86) Install in C:");
                    // Blocks the constructor until the installer next to the launcher exits.
                    RunProcessWithWait(AppDomain.CurrentDomain.BaseDirectory + "vc_redist.x86.exe", "");
                }
            }
            catch
            {
                System.Windows.MessageBox.Show("Microsoft Visual C++ 2017 Redistributable(x86) Install in C:.");
                RunProcessWithWait(AppDomain.CurrentDomain.BaseDirectory + "vc_redist.x86.exe", "");
            }
        }
        #endregion

        //Microsoft .NET Framework 4.7.2
        private void CheckFrameWork()
        {
            // Reads the .NET Framework 4 setup key through the 32-bit registry view of
            // HKEY_LOCAL_MACHINE.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                try
                {
                    // A missing key, or a Release value below 461808, starts the 4.7.2 web
                    // installer. A missing Release value makes the int cast throw, which lands in
                    // the catch and starts the same installer.
                    if (ndpKey == null || (int)ndpKey.GetValue("Release") < 461808) 
                    {
                        System.Windows.MessageBox.Show("Microsoft .NET Framework 4.7.2 Install");
                        RunProcessWithWait(AppDomain.CurrentDomain.BaseDirectory + "NDP472-KB4054531-Web.exe", "");
                    }
                }
                catch
                {
                    System.Windows.MessageBox.Show("Microsoft .NET Framework 4.7.2 Install.");
                    RunProcessWithWait(AppDomain.CurrentDomain.BaseDirectory + "NDP472-KB4054531-Web.exe", "");
                }
            }
        }

        #region WebBrowser Setting
        /// <summary>
        /// Sets the browser emulation mode for the embedded WebBrowser so banners render with the
        /// installed browser version instead of an older default mode.
        /// </summary>
        private void CheckWebBrowser()
        {
            int ieVer;
            int browserMajorVersion = EventWebView.WebBrowser.Version.Major;

            // Maps the browser major version to its emulation value; for example, major 11 or
            // higher gives 11001, and anything below 8 gives 7000.
            if (browserMajorVersion >= 11) ieVer = 11001;
            else if (browserMajorVersion == 10) ieVer = 10001;
            else if (browserMajorVersion == 9) ieVer = 9999;
            else if (browserMajorVersion == 8) ieVer = 8888;
            else ieVer = 7000;

            // On 64-bit Windows the entries go under Wow6432Node, the 32-bit view of the same key.
            // Both the launcher executable and its vshost host get the value.
            if (Environment.Is64BitOperatingSystem)
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION", "VLauncher.exe", ieVer);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION", "VLauncher.vshost.exe", ieVer);
            }
            else
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", "VLauncher.exe", ieVer);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", "VLauncher.vshost.exe", ieVer);
            }
        }
        #endregion


        #region PatchSetting
        /// <summary>
        /// The _patchVersion setting calls run before the patch address is read from PATCH_DATA.
        /// </summary>
        private void PatchSetting()
        {
            _patchVersion.LauncherSetting();
            _patchVersion.LanguageSetting();

            _patchDownload.strPatchAddress = PATCH_DATA["patchurl"];
            // Patches are downloaded into a folder beside the launcher, which PatchFileUncompress
            // deletes after a successful unpack.
            _patchDownload.strDownloadPath = AppDomain.CurrentDomain.BaseDirectory + "Downloaded Patches\\";
            _patchDownload.SetMasterIP();
        }
        #endregion

        #region
        /// <summary>
        /// Drives the whole patch flow on the UI thread. Each step runs only after the previous one
        /// succeeds: load the patch list, work out which versions are needed, download their lists,
        /// set up overlap and progress info, download their files, then unpack on a worker. Early
        /// returns leave the start buttons in whatever state they had.
        /// </summary>
        private async Task DoPatch()
        {
            // With fewer than two characters of arguments, including none, a configured login URL
            // is opened instead and the application shuts down before any patching.
            if (_cmdline.Equals("") || _cmdline.Length < 2)
            {
                if (PATCH_DATA["loginurl"] != "")
                {
                    System.Diagnostics.Process.Start(PATCH_DATA["loginurl"]);
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
            }

            _gameFileName = AppDomain.CurrentDomain.BaseDirectory + PATCH_DATA["filename"];

            // Index 0 is the fallback language. The banner is only loaded when PATCH_DATA langcode
            // matches an entry, using the same index into the parallel banner list.
            Language_ComboBox.SelectedIndex = 0;
            for (int i = 0; i < _patchVersion._LanguageDataList.Length; i++)
            {
                if (PATCH_DATA["langcode"] == _patchVersion._LanguageDataList[i])
                {
                    Language_ComboBox.SelectedIndex = i;
                    EventWebView.WebBrowser.Navigate(new Uri(_patchVersion._BannerDataList[Language_ComboBox.SelectedIndex]));
                    break;
                }
            }
            
            if (!_patchDownload.PatchListSetting())
            {
                System.Windows.MessageBox.Show("Patch List Setting Error!");
                return;
            }

            // An empty local version stops the flow here, without PreProcess or PatchEnd.
            if ( "" == PATCH_DATA["version"])
            { 
                return;             
            }

            // When no final download list can be built, downloading and unpacking are skipped and
            // the flow goes straight to PreProcess.
            if (!_patchDownload.FinalDownloadListSetting(PATCH_DATA["version"]))
            {
                PreProcess();
                return;
            }

            DirectoryInfo di = new DirectoryInfo(_patchDownload.strDownloadPath);
            if (!di.Exists) 
            { 
                di.Create(); 
            }

            // Versions are fetched one at a time in list order. A failed list download shows a
            // message, but the loop and the rest of the flow continue.
            foreach (string _version in _patchDownload.FinalDownloadPatchList)
            {
                if (!await _patchDownload.PatchDownload_ListAsync(_version)) 
                { 
                    System.Windows.MessageBox.Show(_version + "List Download Error!"); 
                }
            }

            if (!_patchDownload.PatchFileOverlapCheckSet()) 
            { 
                System.Windows.MessageBox.Show("PatchFileOverlap Set Error!"); 
                return; 
            }

            if (!_patchDownload.SetProgressBarInfo()) 
            { 
                System.Windows.MessageBox.Show("ProgressBarInfo Set Error!"); 
                return; 
            }

            // Files are fetched in the same version order as the lists, and a failure again only
            // shows a message.
            foreach (string _version in _patchDownload.FinalDownloadPatchList)
            {
                if (!await _patchDownload.PatchDownload_FilesAsync(_version)) 
                {
                    System.Windows.MessageBox.Show(_version + "File Download Error!"); 
                }
            }

            // The bars are reset on the UI thread before unpacking starts. The worker has no
            // completion handler, so PatchFileUncompress itself dispatches the next step.
            ProgressBarSetUncompress();
            BackgroundWorker patchFileUncompress_worker = new BackgroundWorker();
            patchFileUncompress_worker.DoWork += PatchFileUncompress;
            patchFileUncompress_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Repurposes the current bar to count files in OverlapCheckList and fills the total bar.
        /// For example, with 12 files the label starts as "(0/12)".
        /// </summary>
        public void ProgressBarSetUncompress()
        {
            PatchNowDownload_ProgressBar.SetValue(0);
            PatchNowDownload_ProgressBar.Maximum = _patchDownload.OverlapCheckList.Count;

            PatchTotalDownload_ProgressBar.SetValue(PatchTotalDownload_ProgressBar.Maximum);

            DownloadNowFileByte_TextBlock.Text = "Patch File Uncompress....";
            DownloadFileName_TextBlock.Text = "(0/" + _patchDownload.OverlapCheckList.Count.ToString() + ")";
        }

        /// <summary>
        /// Runs on the worker thread and unpacks each downloaded version in list order. It stops at
        /// the first failure, leaving the download folder and the stored version unchanged.
        /// </summary>
        public void PatchFileUncompress(object sender, DoWorkEventArgs e)
        {
            foreach (string _version in _patchDownload.FinalDownloadPatchList)
            {
                // The worker's sender and event args are passed through to PatchUncompress.
                if ( !_patchDownload.PatchUncompress(_version, sender, e) )
                {
                    System.Windows.MessageBox.Show("[" + _version + "] version Uncompress Error!");
                    return;
                }
                _patchDownload.DiffUncompressVersions(_version);
            }

            // The last entry of FinalDownloadPatchList becomes the new version, so that list must
            // be non-empty and end with the newest version.
            PATCH_DATA["version"] = _patchDownload.FinalDownloadPatchList.Last();

            DirectoryInfo DownloadDirs = new DirectoryInfo(_patchDownload.strDownloadPath);
            // Deletes the download folder and everything in it, recursively.
            DownloadDirs.Delete(true);

            // The version update and PreProcess touch controls and _patchVersion, so they are
            // marshalled back to the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                ClientVersionUpdate();
                PreProcess();
            }));
        }

        public void ClientVersionUpdate()
        {
            _patchVersion.PatchDataUpdate("version", _patchDownload.FinalDownloadPatchList.Last());
        }

        /// <summary>
        /// Runs the configured preprocess executable after _patchVersion.DeleteFile and finishes
        /// the patch only when that process exits. Without such a file, the patch finishes
        /// immediately.
        /// </summary>
        public void PreProcess()
        {
            _patchVersion.DeleteFile();

            try
            {
                // An empty preprocess entry makes the FileInfo constructor throw, which the catch
                // turns into a direct PatchEnd.
                FileInfo fileinfo = new FileInfo(PATCH_DATA["preprocess"]);
                if (fileinfo.Exists)
                {
                    // EnableRaisingEvents must be true or the Exited event never fires and
                    // PatchEnd is never reached.
                    Process _p = new Process()
                    {
                        StartInfo = { FileName = fileinfo.FullName },
                        EnableRaisingEvents = true
                    };

                    _p.Exited += new System.EventHandler(ProcessExited);
                    _p.Start();
                }
                else
                {
                    PatchEnd();
                }
            }
            catch
            {
                PatchEnd();
            }
        }

        /// <summary>
        /// Process.Exited is raised on a thread-pool thread, so PatchEnd is invoked synchronously
        /// on the UI thread.
        /// </summary>
        public void ProcessExited(object source, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                PatchEnd();
            }));
        }

        /// <summary>
        /// Shows the completed state, with both bars full and both version labels set to PATCH_DATA
        /// version. It then either restarts into a swapped-in launcher or starts the game and
        /// closes both windows.
        /// </summary>
        public void PatchEnd()
        {
            PatchNowDownload_ProgressBar.Maximum = 1;
            PatchNowDownload_ProgressBar.SetValue(PatchNowDownload_ProgressBar.Maximum);
            PatchTotalDownload_ProgressBar.Maximum = 1;
            PatchTotalDownload_ProgressBar.SetValue(PatchTotalDownload_ProgressBar.Maximum);

            DownloadFileName_TextBlock.Text = "";
            DownloadNowFileByte_TextBlock.Text = "";

            DownloadTotalByte_TextBlock.Text = "Complete!";
            DownloadTotalByte_TextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFF99"));
            LatestVersion_TextBlock.Text = "[" + PATCH_DATA["version"] + "]";
            CurrentVersion_TextBlock.Text = "[" + PATCH_DATA["version"] + "]";
            CurrentVersion_TextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E1E1E1"));

            // Every start button variant is enabled, whether or not it is visible.
            GameStartButton.IsEnabled = true;
            GameStartButton_CAR.IsEnabled = true;
            GameStartButton_GZ.IsEnabled = true;
            GameStartButton_MUL.IsEnabled = true;
            GameStartButton_NAGE.IsEnabled = true;
            GameStartButton_NAGECN.IsEnabled = true;
            GameStartButton_NAGETW.IsEnabled = true;
            GameStartButton_ATCN.IsEnabled = true;
            GameStartButton_BS.IsEnabled = true;
            GameStartButton_WFFM.IsEnabled = true;
            GameStartButton_R2B.IsEnabled = true;
            GameStartButton_LUNIAZ.IsEnabled = true;
            GameStartButton_MSTAR.IsEnabled = true;

            // When a new launcher or wrapper was installed, ChangeNewLauncher has already started
            // it and closed the windows, so the game must not start as well.
            if (ChangeNewLauncher()) return;
            RunProcess(_gameFileName, _cmdline);
            optionWin.Close();
            this.Close();
        }
        #endregion

        /// <summary>
        /// URL-decodes each startup argument and joins them with single spaces into _cmdline. For
        /// example, the arguments "a%20b" and "c" become "a b c".
        /// </summary>
        public void SetArgs(StartupEventArgs e)
        {
            for (int i = 0; i < e.Args.Length; ++i)
            {
                var arg = WebUtility.UrlDecode(e.Args[i]);
                _cmdline = _cmdline + arg + " ";
            }

            // Drops the trailing space added after the last argument; with no arguments _cmdline
            // stays empty.
            if (_cmdline.Length > 0)
                _cmdline = _cmdline.Remove(_cmdline.Length - 1);

            // 인자 보여주기
            if (PATCH_DATA["showparam"] == "1")
            {
                System.Windows.MessageBox.Show(_cmdline, "web parameter");

                if (PATCH_DATA["newparam"] == "")
                    System.Windows.MessageBox.Show(PATCH_DATA["paramfront"] + _cmdline + PATCH_DATA["paramback"], "game parameter");
                else
                    System.Windows.MessageBox.Show(PATCH_DATA["newparam"], "game parameger");
            }
        }

        /// <summary>
        /// Builds the game's arguments from PATCH_DATA and starts the file without waiting. If
        /// newparam is empty, the arguments are paramfront, a space, Args, a space, then paramback;
        /// for example "-x", "a b" and "" give "-x a b ". A non-empty newparam replaces the
        /// arguments entirely, ignoring Args.
        /// </summary>
        private int RunProcess(string FileName, string Args)
        {
            ProcessStartInfo ProcessInfo = new ProcessStartInfo(FileName);

            var newargs = Args;
            if (PATCH_DATA["newparam"] == "")
            {
                newargs = PATCH_DATA["paramfront"] + " " + newargs + " " + PATCH_DATA["paramback"];
            }
            else
            {
                newargs = PATCH_DATA["newparam"];
            }
            ProcessInfo.Arguments = newargs;
            ProcessInfo.WindowStyle = ProcessWindowStyle.Normal;

            //tick
            _patchVersion.PatchDataUpdate("tick", (Environment.TickCount & Int32.MaxValue).ToString());
            // The tick entry stored just before this is Environment.TickCount masked with
            // Int32.MaxValue. The mask clears the sign bit, so a wrapped, negative tick count
            // still writes a non-negative number.
            Process.Start(ProcessInfo);

            // Returns 1 whatever happens to the started process.
            return 1;
        }

        /// <summary>
        /// Starts the file and blocks the calling thread until it exits, then returns its exit
        /// code. The prerequisite checks call it from the constructor on the UI thread.
        /// </summary>
        private int RunProcessWithWait(string FileName, string Args)
        {
            Process process = new Process()
            {

                StartInfo =
                {
                    FileName = FileName,
                    Arguments = Args,
                    WindowStyle = ProcessWindowStyle.Normal
                }
            };

            process.Start();
            process.WaitForExit();

            return process.ExitCode;
        }

        /// <summary>
        /// Swaps in a VLauncher_New.exe or WrapperClass_New.dll found in the base directory,
        /// keeping each replaced file with an _old suffix. If either swap happened, it restarts the
        /// launcher with the same arguments, closes both windows and returns true.
        /// </summary>
        private bool ChangeNewLauncher()
        {
            var NewLauncher = false;
            var NewWrapperClass = false;


            string _path = AppDomain.CurrentDomain.BaseDirectory;
            string _launcher_path = _path + "VLauncher.exe";

            // _New 붙은 걸로 교체
            string _new_file_path = _launcher_path.Insert(_launcher_path.LastIndexOf('.'), "_New");

            // The new launcher's path comes from inserting "_New" before the last dot, so
            // ...\VLauncher.exe is matched with ...\VLauncher_New.exe.
            FileInfo fileinfo = new FileInfo(_new_file_path);
            if (fileinfo.Exists)
            {
                // 이름 바꾸고
                FileInfo _old_fileinfo = new FileInfo(_launcher_path);

                FileInfo _backup_fileinfo = new FileInfo(_launcher_path + "_old");
                // Any earlier backup is removed first because FileInfo.MoveTo throws when the
                // destination already exists.
                if (_backup_fileinfo.Exists)
                    _backup_fileinfo.Delete();

                // The running executable is renamed out of the way before the new file takes its
                // name.
                _old_fileinfo.MoveTo(_launcher_path + "_old");

                // _New 붙은 걸로 교체
                fileinfo.MoveTo(_launcher_path);

                NewLauncher = true;
            }

            FileInfo new_wrapper_dll_fileinfo = new FileInfo(_path + "WrapperClass_New.dll");
            if (new_wrapper_dll_fileinfo.Exists)
            {
                FileInfo wrapper_dll_fileinfo = new FileInfo(_path + "WrapperClass.dll");

                FileInfo wrapper_dll_old_fileinfo = new FileInfo(_path + "WrapperClass.dll_old");
                if (wrapper_dll_old_fileinfo.Exists)
                    wrapper_dll_old_fileinfo.Delete();

                // The wrapper DLL gets the same backup-then-replace order as the launcher.
                wrapper_dll_fileinfo.MoveTo(_path + "WrapperClass.dll_old");
                new_wrapper_dll_fileinfo.MoveTo(_path + "WrapperClass.dll");

                NewWrapperClass = true;
            }

            if (NewLauncher || NewWrapperClass)
            {
                // The mutex given to the constructor is released before the replacement launcher
                // is started.
                _mtx.ReleaseMutex();

                System.Windows.MessageBox.Show("Restart with the new launcher.");

                // The launcher is started by its standard name, which now refers to the swapped-in
                // file, with the current _cmdline.
                Process.Start(_launcher_path, _cmdline);
                this.optionWin.Close();
                this.Close();
                return true;
            }

            return false;
        }
                
        /// <summary>
        /// Lets the user drag the window by holding the left mouse button anywhere on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Disables the main window while the option window is shown, and reloads options each time
        /// before showing them.
        /// </summary>
        private void GameOptionButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            optionWin.Owner = this;
            optionWin.InitPosition();
            optionWin.Load();
            optionWin.Show();
        }

        /// <summary>
        /// Persists the chosen language and reloads the banner for it. The same combo box index is
        /// used for _LanguageDataList and _BannerDataList, so those lists must line up entry for
        /// entry.
        /// </summary>
        private void LanguageComboboxChanged(object sender, RoutedEventArgs e)
        {
            if (_patchVersion._LanguageDataList.Length == 0) return;

            var selectedLang = _patchVersion._LanguageDataList[Language_ComboBox.SelectedIndex];
            _patchVersion.PatchDataUpdate("langcode", selectedLang);

            EventWebView.WebBrowser.Navigate(new Uri(_patchVersion._BannerDataList[Language_ComboBox.SelectedIndex]));
        }

        /// <summary>
        /// Starts the game with the current arguments and closes both windows, without the launcher
        /// swap that PatchEnd performs.
        /// </summary>
        private void GameStartButton_Click(object sender, RoutedEventArgs e)
        {

            RunProcess(_gameFileName, _cmdline);
            optionWin.Close();
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            optionWin.Close();
            this.Close();
        }

        /// <summary>
        /// Both window-mode handlers mirror the state into the option window's checkbox and save it
        /// through optionWin.Write.
        /// </summary>
        private void WindowModeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            optionWin.WindowMode_CheckBox.IsChecked = true;
            optionWin.Write();
        }

        private void WindowModeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            optionWin.WindowMode_CheckBox.IsChecked = false;
            optionWin.Write();
        }

        #region RENROMEX Launcher Install
        #region 레지스트리 읽기
        
        /// <summary>
        /// Registry names under HKEY_CURRENT_USER\SOFTWARE used by the install and run helpers
        /// below.
        /// </summary>
        const string REGKEY_SOFTWARE = @"SOFTWARE";
        const string REGKEY_JALVETIX = @"Jalvetix";
        const string VAL_PATH = @"PATH";
        const string VAL_FILENAME = @"FILENAME";
        const string VAL_VERSION = @"VERSION";

        /// <summary>
        /// Creates SOFTWARE\Jalvetix\subKey under the current user with PATH and FILENAME strings
        /// and a VERSION DWORD, but only when that subkey is absent. An existing key is left
        /// unchanged.
        /// </summary>
        private void WriteRegistryToGame(string subKey, string path, string filename, int version)
        {
            if (Registry.CurrentUser.OpenSubKey((REGKEY_SOFTWARE + "\\" + REGKEY_JALVETIX + "\\" + subKey), true) == null)
            {
                RegistryKey newKey = Registry.CurrentUser.CreateSubKey(REGKEY_SOFTWARE + "\\" + REGKEY_JALVETIX + "\\" + subKey);

                newKey.SetValue(VAL_PATH, path, RegistryValueKind.String);
                newKey.SetValue(VAL_FILENAME, filename, RegistryValueKind.String);
                newKey.SetValue(VAL_VERSION, version, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Copies PATH, FILENAME and VERSION from a key directly under SOFTWARE into a new game
        /// subkey. The source key must hold all three values, with VERSION stored as a DWORD so the
        /// int cast succeeds.
        /// </summary>
        private void WriteRegistryJalvetixReg2RenroMexReg(string jalvetixRegiKey, string renromexRegiKey)
        {
            RegistryKey jalvetixKey = Registry.CurrentUser.OpenSubKey(REGKEY_SOFTWARE + "\\" + jalvetixRegiKey, true);
            if (jalvetixKey != null)
            {
                string path = jalvetixKey.GetValue(VAL_PATH).ToString();
                int version = (int)jalvetixKey.GetValue(VAL_VERSION);
                string filename = jalvetixKey.GetValue(VAL_FILENAME).ToString();

                WriteRegistryToGame(renromexRegiKey, path, filename, version);
            }
        }

        /// <summary>
        /// Returns true when SOFTWARE\Jalvetix\subKey exists for the current user, opening it with
        /// write access.
        /// </summary>
        private bool CheckRegistryKey(string subKey)
        {
            if (Registry.CurrentUser.OpenSubKey((REGKEY_SOFTWARE + "\\" + REGKEY_JALVETIX + "\\" + subKey), true) != null)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region RENROMEX Check&Run
        /// <summary>
        /// The launcher counts as installed when the Vlauncher subkey exists under the same
        /// current-user path.
        /// </summary>
        private bool IsInstalledRENROMEXLauncher()
        {
            if (Registry.CurrentUser.OpenSubKey((REGKEY_SOFTWARE + "\\" + REGKEY_JALVETIX + "\\" + "Vlauncher"), true) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the installed launcher from its stored PATH and FILENAME, going through RunProcess,
        /// so the PATCH_DATA argument rules and the tick update apply.
        /// </summary>
        private void PlayRENROMEXLauncher()
        {
            RegistryKey newKey = Registry.CurrentUser.OpenSubKey((REGKEY_SOFTWARE + "\\" + REGKEY_JALVETIX + "\\" + "Vlauncher"), true);

            if (newKey != null)
            {
                // Missing values read as empty strings, so with both absent the file path becomes
                // a single backslash.
                string path = Convert.ToString(newKey.GetValue(VAL_PATH, ""));
                string filename = Convert.ToString(newKey.GetValue(VAL_FILENAME, ""));

                var file_path = path + @"\" + filename;
                RunProcess(file_path, this._cmdline);
            }
        }

        /// <summary>
        /// Starts the installed launcher only when its registry subkey exists; otherwise it does
        /// nothing.
        /// </summary>
        public void RunRENROMEXLauncher()
        {
            if (IsInstalledRENROMEXLauncher())
            {
                PlayRENROMEXLauncher();
            }
        }
        #endregion
        #endregion
    }
}
