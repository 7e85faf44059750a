/*
 * Numbers entries 0 through 7; the END members hold the count before them.
 */
namespace VLauncher
{
    public enum PATCH_DATA
    {
        FILENAME = 0,
        PREPROCESS = 1,
        PATH = 2,
        VERSION = 3,
        LANGCODE = 4,
        PATCH_DATA_END = 5,
        /// <summary>
        /// ENV shares value 5 with PATCH_DATA_END.
        /// </summary>
        ENV = PATCH_DATA_END,
        PATCHURL = 6,
        BANNERURL = 7,
        LAUNCHER_DATA_END = 8
    }
}
