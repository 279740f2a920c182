using com.quaretra.project.client.model.type;
using Newtonsoft.Json;
using System;
namespace com.quaretra.project.client.model.account
{
    /// <summary>
    /// One mission entry for a music key, with its reward item and drop quantity.
    /// </summary>
    public class Challenge
    {
        public System.Int16		musicID;			// 예술: 이슈,   else:: 곡키

        /// <summary>
        /// Sign of the value splits missions (negative) from completion markers (0 and up).
        /// </summary>
        public System.Int16		missionType;		// 미션타입, 미션종류(-1~-N) / 성과보너스 완료(0) / 난이도 성과보너스 완료(1) / 이슈 완료(하드(10), 업(20), 프리라이드(30), 파워(40))

        public System.Int32		achieveReference;	// 성과기준,   0~: 카드장착(카드ID), -999~-1: 프리컨디션(카드강화단계), 

        public System.Int32		rewardItem;			// 보상아이템, 1~5: RP, 6~11:headphone, 12~13: diamond

        public System.Int16		quantity;			// 드롭수
    }
}
