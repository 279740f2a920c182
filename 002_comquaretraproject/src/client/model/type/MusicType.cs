/*
 * Card and game enums. CardGrade starts at EMPTY = -1, so C is 0, and Channel numbers UNITY3D, IOS
 * and ANDROID as 0, 1 and 2.
 */
namespace com.quaretra.project.client.model.type
{
    public enum CardGrade
    {
        EMPTY = -1,
        C = 0,
        B,
        A,
        S,
        R,
        NON
    }

    public enum CardIntensifyResult
    {
        SUCCESS,
        FAILED,
        ABORT
    }

    public enum Channel
    {
        /// 윈도우/웹
        UNITY3D,
        IOS,
        ANDROID
    }

    public enum Difficult
    {
        EASY,
        NORMAL,
        HARD
    }
}
