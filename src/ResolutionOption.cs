/*
 * Wraps the Win32 EnumDisplaySettingsW call so callers get a display mode filled into a managed
 * DEVMODE. The struct's field order and sizes mirror the native DEVMODEW layout, and the wrapper
 * sets dmSize before each call.
 */
using System.Runtime.InteropServices;

namespace VLauncher
{
    /// <summary>
    /// 모니터 해상도 목록 (user32 EnumDisplaySettings)
    /// </summary>
    public class ResolutionOption
    {
        // Windows 의 DEVMODEW 와 같은 배치
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            /// <summary>
            /// Fixed 32-character inline buffers, matching the native fixed-length name arrays.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            /// <summary>
            /// These four fields take the display side of the native printer/display union, so the
            /// layout matches for display queries.
            /// </summary>
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            /// <summary>
            /// Width, height, colour depth and refresh rate are the values a resolution list reads.
            /// </summary>
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// CharSet.Unicode with the W entry point marshals strings as UTF-16 to match the struct.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplaySettingsW")]
        private static extern bool EnumDisplaySettingsW(string deviceName, int modeNum, ref DEVMODE devMode);

        public static bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode)
        {
            // EnumDisplaySettings 는 dmSize 에 구조체 크기가 들어 있어야 한다
            devMode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            // Returns false once modeNum passes the last mode, so callers can loop from 0 until
            // false; a null deviceName means the current display.
            return EnumDisplaySettingsW(deviceName, modeNum, ref devMode);
        }
    }
}
