using System;

using Newtonsoft.Json;

using com.quaretra.project.client.itf;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account
{
    /// <summary>
    /// Account state for the signed-in player; totals include the matching free amounts.
    /// </summary>
    public class Player : User
    {
		/// <summary>
		/// Serialized as "device" although the field is named channel.
		/// </summary>
		[JsonProperty("device")]
        public Channel				channel; 			// 디바이스 타입(0: Unity, 1: iOS, 2: Android)

        public Language				language;			// VELRANEX 지원 언어 타입

        public TutorialStep			tutorialStep; 		// 튜터리얼 단계

        public System.Int32			cardInvenExpandCount; 	// 카드 인베토리 구매 개수

        public System.Int32			maxCardInvenCount; 	// 최대 카드 보유수량

        public System.Int32			diamond; 			// 보유 다이아몬드 전체 수량

        /// <summary>
        /// Free part of the diamond total; paid part is diamond minus freeDiamond, e.g. 120 - 20 =
        /// 100.
        /// </summary>
        public System.Int32			freeDiamond;		// 보유 다이아몬드 무료 수량

        public System.Int32			rhythmPoint;		// 보유 리듬 포인트 전체 수량

        public System.Int32			freeRhythmPoint;	// 보유 리듬 포인트 무료 수량

        public System.Int32			headphone; 			// 보유 헤드폰 전체 개수

        public System.Int32			freeHeadphone; 		// 보유 헤드폰 무료 개수

        public System.Int32			nicknameChanger; 	// 닉네임 변경권 보유 수량

        /// <summary>
        /// Kept as a long like the other timestamps, with no unit fixed here.
        /// </summary>
        public long					lastHeadphoneCharge;// 마지막으로 충전된 헤드폰 시간

        public long					lastLogin; 			// 마지막으로 고객 로그인한 일시
   
	}
}
