/*
 * Interface to the input source: an implementer refreshes its state in update once a frame, told
 * whether the menu is showing, and every query after that answers from that state.
 */
namespace ANovel
{
    /// <summary>
    /// 入力のインターフェース、updateを毎フレーム呼んでから問い合わせる
    /// </summary>
    public interface ANInputManager
    {
        void update(bool menuVisible);
        bool next();
        bool allSkip();
        float wheelDelta();
        bool onMenuMode();
        bool returnMenu();
        bool onLogMode();
        bool onSaveMode();
        bool onLoadMode();
        bool onConfigMode();
        bool onSkipMode();
        bool onAutoMode();
    }
}
