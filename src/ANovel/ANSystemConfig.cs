/*
 * Engine-wide settings held in static fields that other classes read and change at run time, such
 * as screen size, streaming limits and sound volumes.
 */
namespace ANovel
{
    /// <summary>
    /// システム設定
    /// </summary>
    public static class ANSystemConfig
    {
        //画面サイズ
        public static int scWidth = 1280;
        public static int scHeight = 720;

        /// <summary>
        /// The controller's Update does nothing until this becomes true.
        /// </summary>
        public static bool SplashEnd = false;
        public static string exePath = string.Empty;

        //ストリーミングデータの上限(MB)
        public static float maxSize = 100;
        //空ならApplication.streamingAssetsPathを使う
        public static string StreamingPath = string.Empty;
        //エディタでは暗号化していないファイルを読む
        public static bool EditerNoDecryptResource = true;
        public static bool StreamingInitialize = false;

        //音量 0-1
        public static float bgmVolume = 1;
        public static float seVolume = 1;
        public static bool mute = false;
    }
}
