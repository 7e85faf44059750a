/*
 * Extracts downloaded zip archives into the application's base folder, overwriting existing files.
 * After each successful archive it bumps a counter and queues a progress update through the
 * window's Dispatcher, so it can be called off the UI thread.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Threading;

namespace VLauncher
{
    /// <summary>
    /// 받은 패치 파일(zip)을 런처 폴더에 풀고 진행 상황을 메인 창에 보여준다.
    /// </summary>
    public class PatchUnpacking
    {
        private MainWindow _main;
        /// <summary>
        /// Nothing resets it, so it counts archives across the instance's lifetime and is shown
        /// against OverlapCheckList.Count.
        /// </summary>
        private int nUncompressCount;

        public PatchUnpacking(MainWindow mainWindow)
        {
            _main = mainWindow;
        }

        public bool Uncompress(string strZipFile)
        {
            string strTargetPath = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(strZipFile))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string strFilePath = Path.Combine(strTargetPath, entry.FullName);
                        // For a folder entry whose path ends in a slash, GetDirectoryName returns
                        // the folder itself, so empty folders are created too.
                        Directory.CreateDirectory(Path.GetDirectoryName(strFilePath));

                        // 폴더 항목은 Name 이 비어 있다. 있는 파일은 덮어쓴다
                        if (entry.Name != "")
                        {
                            entry.ExtractToFile(strFilePath, true);
                        }
                    }
                }
            }
            catch
            {
                // A failed archive is not counted.
                return false;
            }

            nUncompressCount++;
            // Copied into locals so the queued callback shows this call's count, not a later
            // increment.
            int nCount = nUncompressCount;
            int nTotal = _main._patchDownload.OverlapCheckList.Count;
            _main.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // The per-file bar fills proportionally only if its Maximum is set to the archive
                // count.
                _main.PatchNowDownload_ProgressBar.SetValue(nCount);
                _main.DownloadFileName_TextBlock.Text = "(" + nCount.ToString() + "/" + nTotal.ToString() + ")";
            }));

            return true;
        }
    }
}
