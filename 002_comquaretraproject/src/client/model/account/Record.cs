/*
 * Per-music record model whose three difficulty grades are filled by write-only JSON setters. A
 * negative server value becomes null, so a missing grade stays distinct from grade zero.
 */
using System;

using Newtonsoft.Json;

using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account
{
    public class Record
    {
        public System.Int16		musicID;			// 예술: 이슈,   else:: 곡키

        public System.Int32		highscore;			// 최대 점수

        public ScoreGrade? easyScoreGrade;		// 쉬움난이도 최대 점수 등급

        public ScoreGrade? normalScoreGrade;		// 보통난이도 최대 점수 등급

        public ScoreGrade? hardScoreGrade;		// 어려움난이도 최대 점수 등급

        public long			updatedAt;			// 등록일시

        public bool			isForceUnlock;		// 강제해금여부

        [JsonProperty("EasyScoreGrade")]
        private System.Int32 EasyScoreGradeResponse
        {
            // Example: -1 leaves easyScoreGrade null, while 2 is cast to the ScoreGrade with value
            // 2, whether or not the enum names that value.
            set { easyScoreGrade = (value < 0) ? (ScoreGrade?)null : (ScoreGrade)value; }
        }

        [JsonProperty("NormalScoreGrade")]
        private System.Int32 NormalScoreGradeResponse
        {
            set { normalScoreGrade = (value < 0) ? (ScoreGrade?)null : (ScoreGrade)value; }
        }

        [JsonProperty("HardScoreGrade")]
        private System.Int32 HardScoreGradeResponse
        {
            set { hardScoreGrade = (value < 0) ? (ScoreGrade?)null : (ScoreGrade)value; }
        }
    }
}
