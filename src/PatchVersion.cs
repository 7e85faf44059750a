/*
 * Loads and rewrites the launcher's patch settings for a MainWindow. Values from the [patch]
 * section of PatchInfo\Patch.ini are read into the window's PATCH_DATA dictionary through the
 * Win32 profile API. Single keys are rewritten in place by plain text editing, and the banner
 * browser is pointed at URLs taken from that dictionary. LanguageSetting fills the language combo
 * box from a tab-separated file, and DeleteFile removes listed paths. PATCH_DATA must already hold
 * every key to be read, including langcode and bannerurl.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace VLauncher
{
    public class PatchVersion
    {
        #region property

        // 메인
        private MainWindow _main;

        /** 패치정보 파일 */
        public string _PatchConfigFilePath;
        public string _PatchLauncherConfig;
        public string _PatchLanguageConfig;

        /// <summary>
        /// Filled by LanguageSetting: index i holds the second tab column of line i, and the
        /// matching _BannerDataList entry holds the third, both aligned with the i-th combo item
        /// added in that call.
        /// </summary>
        public string[] _LanguageDataList;
        public string[] _BannerDataList;
        #endregion property

        #region method
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public PatchVersion(MainWindow mainWindow)
        {
            _main = mainWindow;
            // All paths hang off the executable's base directory, not the current working
            // directory.
            _PatchConfigFilePath = AppDomain.CurrentDomain.BaseDirectory + "PatchInfo\\Patch.ini";
            _PatchLauncherConfig = AppDomain.CurrentDomain.BaseDirectory + "PatchInfo\\Launcher.dat";
            _PatchLanguageConfig = AppDomain.CurrentDomain.BaseDirectory + "PatchInfo\\Language.dat";
        }

        /**
	 	 * 패치 설정 파일에서 패치 정보를 읽어온다.
	 	 *
	 	 * @return
	 	*/
        public bool CurClientVersionCheck()
        {
            // The key list is copied first because assigning into PATCH_DATA while enumerating it
            // would throw InvalidOperationException. Only existing keys are read, and none are
            // added.
            foreach (KeyValuePair<string,string> x in new List<KeyValuePair<string,string>>(_main.PATCH_DATA)) {

                // A 32-character buffer holds at most 31 characters, so longer values come back
                // cut short. A missing key yields the empty default.
                StringBuilder Res = new StringBuilder(32);
                GetPrivateProfileString("patch", x.Key, "", Res, 32, _PatchConfigFilePath);

                _main.PATCH_DATA[x.Key] = Res.ToString();
            }

            // An empty langcode falls back to the lower-cased culture name, so ko-KR becomes
            // ko-kr.
            if (_main.PATCH_DATA["langcode"] == "") {
                _main.PATCH_DATA["langcode"] = CultureInfo.CurrentCulture.Name.ToLower();
            }

            return true;
        }

        /**
	 	 * Patch.info Data Value Update
	 	 *	@param data Update Data Present Attribute
	 	 *	@param value update Data Attribute Value
	 	 * 
	 	 * @return Result
	 	*/
        public bool PatchDataUpdate(string data, string value)
        {
			// Each line is split on '=' and compared to data exactly, with no trimming, so "key =
			// v" does not match "key". Only the first match is replaced. With no match, the file
			// is rewritten unchanged and true is still returned.
			string[] str = File.ReadAllLines(_PatchConfigFilePath);
			if( str.Length == 0 ) {
				return false;
			}

			for( int i=0; i<str.Length; i++ ) {
				Regex key = new Regex("=");
				string[] lineData = key.Split(str[i]);

				if( lineData[0] == data ) {
					lineData[1] = value;
					str[i] = lineData[0] + "=" + lineData[1];
					break;
				}
			}
            // Write Patch Config File
            File.WriteAllLines(_PatchConfigFilePath, str);
            return true;
        }

        public bool LauncherSetting()
        {

            // Keys are gathered first so the dictionary can be written inside the loop. The one
            // 1024-character buffer is refilled by each call.
            List<string> SetKey = new List<string>();
            foreach (KeyValuePair<string, string> x in _main.PATCH_DATA) {
                SetKey.Add(x.Key);
            }

            StringBuilder Res = new StringBuilder(1024);
            for (int i = 0; i < SetKey.Count; i++) {
                GetPrivateProfileString("patch", SetKey[i], "", Res, 1024, _PatchConfigFilePath);
                _main.PATCH_DATA[SetKey[i]] = Res.ToString();
            }

            System.Windows.Forms.WebBrowser objWeb = _main.EventWebView.WebBrowser;
            objWeb.Navigate(new Uri(_main.PATCH_DATA["bannerurl"]));

            if (_main.PATCH_DATA["langcode"] == "") {
                _main.PATCH_DATA["langcode"] = CultureInfo.CurrentCulture.Name.ToLower();
            }

            return true;

        }

        public bool BannerSetting(string _ch)
        {
            System.Windows.Forms.WebBrowser objWeb = _main.EventWebView.WebBrowser;
            // The key is bannerurl plus the suffix, so _ch "2" reads bannerurl2, and that key must
            // exist. An empty value leaves the current page shown.
            if (_main.PATCH_DATA["bannerurl" + _ch] != "") {
                objWeb.Navigate(new Uri(_main.PATCH_DATA["bannerurl" + _ch]));
            }
            return true;
        }

        /** 언어 설정 */
        public bool LanguageSetting()
        {

            try {
                string[] _PatchLanguageData = File.ReadAllLines(_PatchLanguageConfig);
                int _PatchLanguageLength = _PatchLanguageData.Length;

                if (_PatchLanguageLength == 0) {
                    _PatchLanguageData[1] = "";
                }

                _LanguageDataList = new string[_PatchLanguageLength];
                _BannerDataList = new string[_PatchLanguageLength];

                /** 설정에 따라 처리 */
                for (int i = 0; i < _PatchLanguageLength; i++) {

                    // Each line A<tab>B<tab>C yields combo item A, language entry B and banner
                    // entry C at the same index.
                    Regex key = new Regex("\t");
                    string[] lineData = key.Split(_PatchLanguageData[i]);

                    /** 언어 코드 콤보 박스 목록에 넣기 */
                    _main.Language_ComboBox.Items.Add(lineData[0]);

                    _LanguageDataList[i] = lineData[1];
                    _BannerDataList[i] = lineData[2];

                }
            } catch {
                // A missing file or a line with fewer than three columns lands here: the language
                // controls are hidden and both arrays emptied, but combo items already added stay.
                _main.Language_Text.Visibility = Visibility.Hidden;
                _main.Language_ComboBox.Visibility = Visibility.Hidden;
                _LanguageDataList = new string[0];
                _BannerDataList = new string[0];

                return false;
            }

            return true;

        }

        /**
         * 글로벌 버젼을 위한 파일 삭제
         * @section 2013.10.16
        */
        public void DeleteFile()
        {
            try {

                // Each line is a path, tried as a directory first and then as a file. Relative
                // paths resolve against the current working directory.
                string[] String_Data = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + "PatchInfo\\DeleteFileList.dat");
                int PatchLength = String_Data.Length;

                if (PatchLength == 0) {
                    String_Data[1] = "";
                }

                /** 설정에 따라 처리 */
                for (int i = 0; i < PatchLength; i++) {

                    FileSystemInfo fileEntry = new DirectoryInfo(String_Data[i]);
                    if (!fileEntry.Exists)
                        fileEntry = new FileInfo(String_Data[i]);

                    // DirectoryInfo.Delete() removes only empty directories. Any exception jumps
                    // to the empty catch and silently skips the remaining lines.
                    if (fileEntry.Exists)
                            fileEntry.Delete();
                    
                }

            } catch {
            }
        }
        #endregion method

    }
}
