namespace com.quaretra.project.client.model.type
{
    /// <summary>
    /// 튜토리얼 진행 단계유형
    /// </summary>
    public enum TutorialStep
    {
        /// <summary>
        /// 초기값
        /// </summary>
        NONE                        = -1,

        /// <summary>
        /// 자동 싱크노트 플레이
        /// </summary>
        AUTOSYNC_PLAY                = 0,

        /// <summary>
        /// 프로필 세팅
        /// </summary>
        PROFILE_SETTING              = 1,

        /// <summary>
        /// 튜토리얼 카드 획득
        /// </summary>
        TUTORIAL_CARD_GET            = 2,

        /// <summary>
        /// 강화시도
        /// </summary>
        INTENSIFY_TRY                = 3,

        /// <summary>
        /// 스타트팩30 지급
        /// </summary>
        TUTORIAL_NORMAL_CARD_PACK30  = 99,


    }
}
