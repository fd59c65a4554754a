/*
 * Starts looping playback of the track named by titleBGM on ANovelController.main's BGM player.
 */
using UnityEngine;

namespace ANovel
{
    /// <summary>
    /// タイトルメニュー
    /// </summary>
    public class MenuManager : MonoBehaviour
    {
        public string titleBGM = "title";

        /// <summary>
        /// タイトル曲をループ再生
        /// </summary>
        public void PlayTitleBGM()
        {
            BGM bgm = ANovelController.main.sound.bgm;
            bgm.loop = true;
            bgm.play( titleBGM );
        }
    }
}
