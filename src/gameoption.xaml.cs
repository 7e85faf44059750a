/*
 * Options dialog that edits a "key: value" text file beside the launcher, named by the optionfile
 * entry in Patch.ini. The constructor fills the resolution combo box from the display modes
 * Windows reports and the quality combo box with five fixed levels, then disables both. Load
 * copies known keys from the file into the string fields and the controls. Write reads the file
 * again and replaces those keys' values from the controls, changing only lines already present.
 * Save and Cancel re-enable the main window and hide the dialog rather than close it, so the same
 * instance can be shown again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace VLauncher
{
    /// <summary>
    /// gameoption.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GameOption : Window
    {
        private MainWindow _main;
        public string _OptionFile;

        /// <summary>
        /// These hold raw text as read by Load and stay null for keys the file lacks. Write
        /// refreshes _resolution and _graphiclevel and writes _selectGameserver back unchanged.
        /// </summary>
        public string _effectsound;
        public string _backgroundsound;
        public string _fullscreenmode;
        public string _resolution;
        public string _graphiclevel;
        public string _selectLanguage;
        public string _selectGameserver;

        public GameOption(MainWindow mainWindow)
        {
            this._main = mainWindow;

            // 옵션 파일명이 존재할경우 치환한다
            StringBuilder Res = new StringBuilder(128);
            // _main._patchVersion must already exist. The default covers only a missing key: an
            // optionfile key with an empty value returns an empty string, which the check below
            // replaces with Option.dat.
            PatchVersion.GetPrivateProfileString("patch", "optionfile", "Option.dat", Res, 128, _main._patchVersion._PatchConfigFilePath);
            string optionFileText = Res.ToString();
            if (optionFileText.Length == 0) {
                optionFileText = "Option.dat";
            }

            _OptionFile = AppDomain.CurrentDomain.BaseDirectory + optionFileText;

            // InitializeComponent must run first because InitPosition and the combo box setup use
            // the XAML-defined size and controls.
            InitializeComponent();
            InitPosition();

            ResolutionComboBoxInit();
            GraphicsQualityComboBoxInit();

            Resolution_ComboBox.IsEnabled = false;
            GraphicsQuality_ComboBox.IsEnabled = false;
        }
        public void InitPosition()
        {
            // Centres the dialog over the main window. With the main window at Left 100 and Width
            // 800, and a dialog Width of 400, this gives 100 + 400 - 200 = 300.
            this.Left = _main.Left + (_main.Width / 2) - (this.Width / 2);
            this.Top = _main.Top + (_main.Height / 2) - (this.Height / 2);
        }


        /** 해상도 콤보박스 초기화 */
        public bool ResolutionComboBoxInit()
        {
            ResolutionOption.DEVMODE dM = new ResolutionOption.DEVMODE();

            int i = 0;
            List<string> listResolutionForHz = new List<string>();

            // Mode indexes 0, 1, 2 … are queried until EnumDisplaySettings returns false. Modes
            // narrower than 1024 or shorter than 768 are skipped. The index must advance in both
            // branches or the loop never ends.
            while (ResolutionOption.EnumDisplaySettings(null, i, ref dM)) {
                if (1024 > dM.dmPelsWidth || 768 > dM.dmPelsHeight) {
                    i++;
                    continue;
                } else {
                    string StrResolution = dM.dmPelsWidth.ToString() + " x " + dM.dmPelsHeight.ToString();
                    listResolutionForHz.Add(StrResolution);
                    i++;
                }
            }

            // A size repeats for each refresh rate and colour depth, so 1920 x 1080 at 60 and 144
            // Hz becomes one entry. Items keep first-seen order.
            foreach (string item in listResolutionForHz.Distinct()) {
                Resolution_ComboBox.Items.Add(item);
            }

            return true;
        }

        /** 해상도 콤보박스 설정 */
        public bool ResolutionComboBoxUISet(string strResolution)
        {
            // Matches exact text such as "1920 x 1080". With no match, the selection stays as it
            // was and false is returned.
            for (int i = 0; i < Resolution_ComboBox.Items.Count; i++) {
                if (strResolution == Resolution_ComboBox.Items.GetItemAt(i).ToString()) {
                    Resolution_ComboBox.SelectedIndex = i;
                    return true;
                }
            }
            return false;
        }
        /** 그래픽 퀄리티 콤보박스 초기화 */
        public bool GraphicsQualityComboBoxInit()
        {

            // The item index is the number saved as graphiclevel, so VeryLow is 0 and Ultra is 4.
            // Reordering these lines changes what saved files mean.
            GraphicsQuality_ComboBox.Items.Add("VeryLow");
            GraphicsQuality_ComboBox.Items.Add("Low");
            GraphicsQuality_ComboBox.Items.Add("Medium");
            GraphicsQuality_ComboBox.Items.Add("High");
            GraphicsQuality_ComboBox.Items.Add("Ultra");

            return true;
        }
        /** 그래픽 퀄리티 콤보박스 설정 */
        public bool GraphicsQualityComboBoxUISet(int nIndex)
        {
            // -1 clears the selection; Load passes it when graphiclevel is missing or not a
            // number.
            GraphicsQuality_ComboBox.SelectedIndex = nIndex;

            return true;
        }

        /** 옵션 파일 불러오기 */
        public bool Load()
        {
            // 파일이 없을 경우 실패
            if (!File.Exists(_OptionFile)) {
                return false;
            }

            // 옵션 파일 불러오기
            string[] str = File.ReadAllLines(_OptionFile);
            for (int i = 0; i < str.Length; i++) {
                // Key names compare case-insensitively. A later duplicate overwrites an earlier
                // one, and unknown keys are ignored.
                Regex _key = new Regex(": ");
                string[] lineData = _key.Split(str[i]);
                if (lineData[0].ToLower() == "effectsound") {
                    _effectsound = lineData[1];
                } else if (lineData[0].ToLower() == "backgroundsound") {
                    _backgroundsound = lineData[1];
                } else if (lineData[0].ToLower() == "fullscreenmode") {
                    _fullscreenmode = lineData[1];
                } else if (lineData[0].ToLower() == "resolution") {
                    _resolution = lineData[1];
                } else if (lineData[0].ToLower() == "graphiclevel") {
                    _graphiclevel = lineData[1];
                } else if (lineData[0].ToLower() == "gameserver") {
                    _selectGameserver = lineData[1];
                }
            }

            // UI 업데이트

            /// 이펙트사운드
            if ("1" == _effectsound) {
                UseFX_CheckBox.IsChecked = true;
            } else {
                UseFX_CheckBox.IsChecked = false;
            }

            /// BGM
            if ("1" == _backgroundsound) {
                UseBGM_CheckBox.IsChecked = true;
            } else {
                UseBGM_CheckBox.IsChecked = false;
            }

            /// 윈도우모드
            if ("1" == _fullscreenmode) {
                // The file stores full-screen mode but the checkbox shows window mode, so "1"
                // unchecks it and any other value, including a missing key, checks it.
                WindowMode_CheckBox.IsChecked = false;
            } else {
                WindowMode_CheckBox.IsChecked = true;
            }

            /// 해상도
            if (_resolution != null) {
                // The file stores "1920 1080", so the space is widened to " x " to match the combo
                // text.
                ResolutionComboBoxUISet(_resolution.Replace(" ", " x "));
            }

            /// 그래픽 품질
            int nGraphicLevel;
            GraphicsQualityComboBoxUISet(int.TryParse(_graphiclevel, out nGraphicLevel) ? nGraphicLevel : -1);

            return true;
        }
        /**
         *	UI에서 적용시 파일에 옵션 저장
        */
        public bool Write()
        {

            // A missing file returns false without creating one, so nothing is saved.
            if (!File.Exists(_OptionFile)) {
                return false;
            }


            // 옵션 파일 변경하기
            string[] str = File.ReadAllLines(_OptionFile);
            for (int i = 0; i < str.Length; i++) {
                // Op.ToString() returns the pattern ": ", so concatenating Op rebuilds each line
                // as "key: value" with the key's original casing.
                Regex Op = new Regex(": ");
                string[] lineData = Op.Split(str[i]);
                if (lineData[0].ToLower() == "effectsound") {
                    if (true == UseFX_CheckBox.IsChecked)
                        lineData[1] = "1";
                    else
                        lineData[1] = "0";
                    str[i] = lineData[0] + Op + lineData[1];
                } else if (lineData[0].ToLower() == "backgroundsound") {
                    if (true == UseBGM_CheckBox.IsChecked)
                        lineData[1] = "1";
                    else
                        lineData[1] = "0";
                    str[i] = lineData[0] + Op + lineData[1];
                } else if (lineData[0].ToLower() == "fullscreenmode") {
                    // Inverted again: a checked window-mode box is written as fullscreenmode 0,
                    // and the main window's checkbox is synced to it.
                    if (true == WindowMode_CheckBox.IsChecked)
                        lineData[1] = "0";
                    else
                        lineData[1] = "1";
                    str[i] = lineData[0] + Op + lineData[1];

                    // 메인 윈도우의 창모드 체크와 맞춰서 변경한다.
                    _main.WindowMode_CheckBox.IsChecked = WindowMode_CheckBox.IsChecked;
                } else if (lineData[0].ToLower() == "resolution") {
                    // With nothing selected, the resolution line keeps its old value.
                    if (Resolution_ComboBox.SelectedItem != null) {
                        _resolution = Resolution_ComboBox.SelectedItem.ToString().Replace(" x ", " ");
                        str[i] = lineData[0] + Op + _resolution;
                    }
                } else if (lineData[0].ToLower() == "graphiclevel") {
                    // SelectedIndex is written as-is, so no selection writes -1.
                    _graphiclevel = GraphicsQuality_ComboBox.SelectedIndex.ToString();
                    str[i] = lineData[0] + Op + _graphiclevel;
                } else if (lineData[0].ToLower() == "gameserver") {
                    // Echoes the value from the last Load; without one, the null field
                    // concatenates as empty text.
                    str[i] = lineData[0] + Op + _selectGameserver;
                }

            }

            File.WriteAllLines(_OptionFile, str);
            return true;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps this instance and its filled combo boxes for reuse.
            _main.IsEnabled = true;
            this.Hide();
        }

        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {

            // Write's result is ignored, so with a missing option file nothing is saved, yet the
            // dialog still hides.
            Write();
            _main.IsEnabled = true;
            this.Hide();
        }
    }
}
