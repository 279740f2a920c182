namespace com.quaretra.project.client.model.type
{
    /// <summary>
    /// 단말액션 타입
    ///</summary>
    /// <para>0</para>
    /// <para>랭킹 보상 팝업 물어보기 로그를 위함...</para>
    ////////////////////////////////////////////////////////////////////
    public enum ActionType
    {
        // 0
        /// <summary>
        /// 랭킹 보상 팝업 물어보기 로그를 위함...
        /// </summary>
        ENTRY,

        // 1
        /// <summary>
        /// 게임내 헤드폰 부족
        /// 현재 HeadPhoneCharge -> RankingReward -> HeadPhone 구조
        ///</summary>
        /// <para>2</para>
        /// <para>실패했을 때 로그 : 좋아요 하트 숫자 확인</para>
        ////////////////////////////////////////////////////////////////////
        SHORTAGE_HEADPHONE,

        // 2
        /// <summary>
        /// 실패했을 때 로그 : 좋아요 하트 숫자 확인
        ///</summary>
        /// <para>3</para>
        /// <para>	클리어 했을 때 로그 :: 랭킹 갯수 확인</para>
        ////////////////////////////////////////////////////////////////////
        GAME_OVER,

        // 3
        /// <summary>
        /// 	클리어 했을 때 로그 :: 랭킹 갯수 확인
        ///</summary>
        /// <para>4</para>
        /// <para>	이슈 완료 버튼을 눌렀을 때 팝업 갯수 확인</para>
        ////////////////////////////////////////////////////////////////////
        GAME_CLEAR,

        // 4
        /// <summary>
        /// 	이슈 완료 버튼을 눌렀을 때 팝업 갯수 확인
        ///</summary>
        /// <para>5</para>
        /// <para>	현재 미사용(challengeComplete())</para>
        ////////////////////////////////////////////////////////////////////
        UNLOCK_MISSION,

        // 5
        /// <summary>
        /// 	현재 미사용(challengeComplete())
        ///</summary>
        /// <para>6</para>
        /// <para>	현재 미사용(preconditionFailPurchase())</para>
        ////////////////////////////////////////////////////////////////////
        CHALLENGE_SUCCEED,

        // 6
        /// <summary>
        /// 	현재 미사용(preconditionFailPurchase())
        ///</summary>
        /// <para>7</para>
        /// <para>	카드 하이퍼볼륨 합성 팝업 보기를 눌렀을 때 체크</para>
        ////////////////////////////////////////////////////////////////////
        CHALLENGE_FAILED,

        // 7
        /// <summary>
        /// 	카드 하이퍼볼륨 합성 팝업 보기를 눌렀을 때 체크
        ///</summary>
        /// <para>8</para>
        /// <para>	카드 3배 공명 합성 팝업 보기를 눌렀을 때 체크</para>
        ////////////////////////////////////////////////////////////////////
        CARD_INTENSIFY,

        // 8
        /// <summary>
        /// 	카드 3배 공명 합성 팝업 보기를 눌렀을 때 체크
        ///</summary>
        /// <para>9</para>
        /// <para>	카드북 달성 보상받기 눌렀을 때 체크</para>
        ////////////////////////////////////////////////////////////////////
        CARD_UPGRADE,

        // 9
        /// <summary>
        /// 	카드북 달성 보상받기 눌렀을 때 체크
        ///</summary>
        CARDBOOK_REWARD,
    }
}
