/*
 * Fetches patch metadata and files from the web server at strPatchAddress and reports progress on
 * MainWindow controls. PatchListSetting loads the version list, FinalDownloadListSetting keeps the
 * versions after the client's, PatchDownload_ListAsync fills _patchFileList for each of them, and
 * PatchFileOverlapCheckSet maps every file to one version. SetProgressBarInfo,
 * PatchDownload_FilesAsync, PatchUncompress and DiffUncompressVersions then read those shared
 * collections, so they index missing keys if that order is skipped. Most methods catch exceptions
 * and report failure as false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace VLauncher
{
    /// <summary>
    /// 패치 서버(strPatchAddress, Patch.ini 의 patchurl)에서 점검 설정, 버전 목록, 파일 목록, 패치 파일을 받는다.
    /// 서버 파일: MasterIP.txt, Setting.txt, PatchList.txt, [버전]/FileList.txt, [버전]/[파일]
    /// </summary>
    public class PatchDownload
    {
        private MainWindow _main;

        public string strPatchAddress;
        public string strDownloadPath;

        public bool bMasterVersion;
        public bool bIsMaintenance;
        /// <summary>
        /// Kept at 5000 ms unless Setting.txt supplies an interval line.
        /// </summary>
        public int nInterval = 5000;

        // 서버의 버전 목록 (오래된 것부터)
        private List<string> _patchList = new List<string>();
        // 클라이언트 버전 이후의 버전들
        public List<string> FinalDownloadPatchList = new List<string>();
        // 버전별 파일 목록 (파일 경로, 크기)
        private Dictionary<string, Dictionary<string, long>> _patchFileList = new Dictionary<string, Dictionary<string, long>>();
        // 파일마다 받을 버전 (그 파일이 있는 가장 최신 버전)
        public Dictionary<string, string> OverlapCheckList = new Dictionary<string, string>();

        public PatchDownload(MainWindow mainWindow)
        {
            _main = mainWindow;
        }

        // 빈 줄과 # 으로 시작하는 줄(설명)은 건너뛴다
        private string[] SplitLines(string strText)
        {
            // Splitting on both '\r' and '\n' turns each CRLF into an extra empty piece; trimming
            // and the empty check drop it, so "a\r\n\r\n#x\r\nb" yields only a and b.
            return strText.Split(new char[] { '\r', '\n' }).Select(x => x.Trim()).Where(x => x != "" && !x.StartsWith("#")).ToArray();
        }

        private string[] ReadServerLines(string strFile)
        {
            using (WebClient client = new WebClient())
            {
                // No separator is added, so strPatchAddress needs its own trailing slash for the
                // file name to land under it.
                return SplitLines(client.DownloadString(strPatchAddress + strFile));
            }
        }

        #region 점검
        /** 이 PC 의 IP 가 마스터 목록에 있으면 점검을 기다리지 않는다 */
        public void SetMasterIP()
        {
            try
            {
                string[] masterList = ReadServerLines("MasterIP.txt");
                // Each local address's string form must equal a line exactly; any lookup or
                // download failure leaves bMasterVersion false.
                bMasterVersion = Dns.GetHostAddresses(Dns.GetHostName()).Any(ip => masterList.Contains(ip.ToString()));
            }
            catch
            {
                bMasterVersion = false;
            }
        }

        /** 점검 여부(maintenance=1)와 확인 간격(interval, ms) */
        public void CheckSetting()
        {
            try
            {
                foreach (string line in ReadServerLines("Setting.txt"))
                {
                    string[] lineData = line.Split('=');
                    // A line without '=' for a known key, or a non-numeric interval, throws and
                    // ends the loop, keeping values set by earlier lines.
                    if (lineData[0] == "maintenance")
                    {
                        // Only the text "1" turns maintenance on; any other value turns it off.
                        bIsMaintenance = lineData[1] == "1";
                    }
                    else if (lineData[0] == "interval")
                    {
                        nInterval = int.Parse(lineData[1]);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 목록
        public bool PatchListSetting()
        {
            try
            {
                // On failure the previous list is kept and false is returned.
                _patchList = ReadServerLines("PatchList.txt").ToList();
            }
            catch
            {
                return false;
            }
            return _patchList.Count > 0;
        }

        /** 목록에 없는 버전이면 모든 버전을 받는다 */
        public bool FinalDownloadListSetting(string version)
        {
            // An unknown version gives IndexOf -1, so Skip(0) keeps every version. With [v1,v2,v3]
            // and client v1, Skip(1) gives [v2,v3]; a client on v3 gets an empty list and false.
            FinalDownloadPatchList = _patchList.Skip(_patchList.IndexOf(version) + 1).ToList();
            return FinalDownloadPatchList.Count > 0;
        }

        /** [버전]/FileList.txt: 한 줄에 "경로<탭>크기" */
        public async Task<bool> PatchDownload_ListAsync(string version)
        {
            try
            {
                Dictionary<string, long> fileList = new Dictionary<string, long>();
                using (WebClient client = new WebClient())
                {
                    string strText = await client.DownloadStringTaskAsync(strPatchAddress + version + "/FileList.txt");
                    foreach (string line in SplitLines(strText))
                    {
                        string[] lineData = line.Split('\t');
                        // A repeated path keeps its last size; a line without a tab or with a bad
                        // size fails the whole version.
                        fileList[lineData[0]] = long.Parse(lineData[1]);
                    }
                }
                // Stored only after the whole file parsed, so a failed version leaves no entry and
                // PatchFileOverlapCheckSet later returns false.
                _patchFileList[version] = fileList;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool PatchFileOverlapCheckSet()
        {
            OverlapCheckList.Clear();
            foreach (string version in FinalDownloadPatchList)
            {
                if (!_patchFileList.ContainsKey(version))
                {
                    // Returning here leaves OverlapCheckList partly filled.
                    return false;
                }

                // 뒤의(최신) 버전이 앞 버전의 같은 파일을 덮어쓴다
                foreach (string strFile in _patchFileList[version].Keys)
                {
                    // With a.zip in v1 and v3 and b.zip in v2, the result is a.zip→v3 and
                    // b.zip→v2, so each file is fetched once.
                    OverlapCheckList[strFile] = version;
                }
            }
            return true;
        }
        #endregion

        #region 다운로드
        public bool SetProgressBarInfo()
        {
            long nTotalSize = 0;
            foreach (KeyValuePair<string, string> file in OverlapCheckList)
            {
                // Each file is counted once, with its size from the version it is mapped to.
                nTotalSize += _patchFileList[file.Value][file.Key];
            }

            // Running byte total of finished files, added to the current file's received bytes in
            // the progress handler.
            _main.TotalDownloadProgressBarTemp = 0;
            _main.PatchTotalDownload_ProgressBar.Maximum = nTotalSize;
            _main.PatchTotalDownload_ProgressBar.SetValue(0);

            _main.DownloadTotalByte_TextBlock.Text = "0 / " + nTotalSize.ToString() + " Byte";
            // Last() needs at least one version, which a true result from FinalDownloadListSetting
            // ensures.
            _main.LatestVersion_TextBlock.Text = "[" + FinalDownloadPatchList.Last() + "]";
            _main.CurrentVersion_TextBlock.Text = "[" + _main.PATCH_DATA["version"] + "]";
            return true;
        }

        public async Task<bool> PatchDownload_FilesAsync(string version)
        {
            try
            {
                // Files that a later version also contains are skipped here and fetched with that
                // version.
                foreach (KeyValuePair<string, string> file in OverlapCheckList.Where(x => x.Value == version))
                {
                    long nFileSize = _patchFileList[version][file.Key];
                    string strFilePath = strDownloadPath + file.Key;
                    Directory.CreateDirectory(Path.GetDirectoryName(strFilePath));

                    _main.DownloadFileName_TextBlock.Text = file.Key;
                    _main.PatchNowDownload_ProgressBar.Maximum = nFileSize;
                    _main.PatchNowDownload_ProgressBar.SetValue(0);

                    using (WebClient client = new WebClient())
                    {
                        client.DownloadProgressChanged += (sender, e) =>
                        {
                            // Finished bytes plus the current file's received bytes: 300 done and
                            // 50 received show 350.
                            double dTotal = _main.TotalDownloadProgressBarTemp + e.BytesReceived;
                            _main.PatchNowDownload_ProgressBar.SetValue(e.BytesReceived);
                            _main.PatchTotalDownload_ProgressBar.SetValue(dTotal);
                            _main.DownloadNowFileByte_TextBlock.Text = e.BytesReceived.ToString() + " / " + nFileSize.ToString() + " Byte";
                            _main.DownloadTotalByte_TextBlock.Text = dTotal.ToString() + " / " + _main.PatchTotalDownload_ProgressBar.Maximum.ToString() + " Byte";
                        };
                        // A new client per file keeps the progress handler bound to this file's
                        // size.
                        await client.DownloadFileTaskAsync(strPatchAddress + version + "/" + file.Key, strFilePath);
                    }

                    // Advanced by the listed size, not by the bytes actually received.
                    _main.TotalDownloadProgressBarTemp += nFileSize;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 압축 해제
        /** BackgroundWorker 에서 이 버전에서 받은 파일들을 런처 폴더에 푼다 */
        public bool PatchUncompress(string version, object sender, DoWorkEventArgs e)
        {
            foreach (KeyValuePair<string, string> file in OverlapCheckList.Where(x => x.Value == version))
            {
                // Stops at the first archive that fails to extract, leaving later ones
                // unextracted.
                if (!_main._patchUnpacking.Uncompress(strDownloadPath + file.Key))
                {
                    return false;
                }
            }
            return true;
        }

        /** 버전 하나를 다 풀면 Patch.ini 에 기록한다 (중간에 끊겨도 그 버전부터 이어서 받는다) */
        public void DiffUncompressVersions(string version)
        {
            // Recording each version as soon as it is unpacked keeps the stored value at the last
            // fully unpacked version.
            _main._patchVersion.PatchDataUpdate("version", version);
        }
        #endregion
    }
}
