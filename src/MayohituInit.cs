/*
 * Holds game-specific settings: two shaders found when the class loads, the left and right stand
 * positions, and helpers that turn character file names into layer numbers and log names, and
 * stand names into screen offsets.
 */
using UnityEngine;

/// <summary>
/// ゲーム固有の設定
/// キャラクター画像のファイル名は"ch<レイヤー番号1-7>_..."、名前はその"ch<番号>"
/// </summary>
public static class MayohituInit
{
    public static Shader normal = Shader.Find("ANovel/MainImage");
    public static Shader chara = Shader.Find("ANovel/CharaImage");

    //左右の立ち位置(画面左端から)
    public static float left_center = 320;
    public static float right_center = 960;

    /// <summary>
    /// ファイル名からキャラクターのレイヤー番号(1-7)
    /// </summary>
    public static int strageLayerConvert(string storage)
    {
        int num;
        // Only the one character after "ch" is read, so "ch3_smile" gives 3, while "ch0_a" or
        // "bg_1" fall back to 1, and a bare "ch" throws in Substring.
        if (storage.StartsWith("ch") && int.TryParse(storage.Substring(2, 1), out num) && num >= 1 && num <= 7)
        {
            return num;
        }
        return 1;
    }

    /// <summary>
    /// 立ち位置の画面中央からのx
    /// </summary>
    public static int getPos(string pos)
    {
        switch (pos)
        {
            case "l":
            case "left":
                // Turns a left-edge x into a centre-based one: if scWidth is 1280, left gives 320
                // - 640 = -320. Unknown names give 0, the centre.
                return (int)left_center - ANovel.ANSystemConfig.scWidth / 2;
            case "r":
            case "right":
                return (int)right_center - ANovel.ANSystemConfig.scWidth / 2;
        }
        return 0;
    }

    /// <summary>
    /// ログに表示する名前
    /// </summary>
    public static string getName(string storage)
    {
        int n = storage.IndexOf("_");
        // "ch2_smile" gives "ch2"; a name with no underscore is returned whole.
        return n == -1 ? storage : storage.Substring(0, n);
    }
}
