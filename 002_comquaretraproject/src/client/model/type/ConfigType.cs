/*
 * Declares integer-backed enums that name numeric codes: configuration keys, game result states,
 * icon kinds, item categories, languages and weekly league classes. No methods or fields are
 * declared, and none of the enums refers to another, so each name's meaning lies entirely in the
 * integer it carries.
 */
namespace com.quaretra.project.client.model.type
{
	/// <summary>
	/// Values are explicit and sparse, grouped into numeric blocks such as 10101–10103 for level
	/// caps, so casting an unlisted int like 12 gives an unnamed value and the enum cannot index a
	/// dense array. Changing a number changes which key a stored or received integer maps to.
	/// </summary>
	public enum GameConfig : int
	{
		HEADPHONE_RECHARGE_PERIOD = 3,
		INIT_MAX_CARD_INVENTORY = 4,
		MAX_EXPAND_CARD_INVENTORY = 5,
		MAX_RECHARGABBLE_HEADPHONE = 6,
		NICKNAME_CHANGE_DIAMOND_COST = 7,
		LEAGUE_WEEKLY_MAX_MEMBER_COUNT = 17,

		MAX_CARD_LEVEL = 10101,
		MAX_R_CARD_LEVEL = 10102,
		MAX_THEME_LEVEL = 10103,

		NICKNAME_MINIMUM_LENGTH = 10201,
		NICKNAME_MAXIMUM_LENGTH = 10202,

		MIN_PASSWORD_COUNT = 10301,
		MAX_PASSWORD_COUNT = 10302,

		MUSIC_RANKING_DISPLAY = 10401,
		MUSIC_RANKING_REFRESH_SUMMARY_SECONDS = 10403,
		MUSIC_RANKING_REFRESH_VIEW_SECONDS = 10404,

		MAX_CARD_SCORE_VALUE = 10801,
		MAX_CARD_ENERGY_VALUE = 10802,

		MIN_R_CARD_SCORE_VALUE = 10901,
		MAX_R_CARD_SCORE_VALUE = 10902,
		MAX_R_CARD_TIER_RANGE = 10903,

		MAX_MATERIAL_CARD = 11001,

		TIMER_TIME_SYNC = 11201,
		TIMER_RESTART = 11202,

		NEWS_REFRESH_TIME = 11501,

		LEAGUE_WEEKLY_FORCED_PROMOTE = 12009,

		JUDGEMENT_SCORE_MISS = 15001,
		JUDGEMENT_SCORE_GOOD = 15002,
		JUDGEMENT_SCORE_PERFECT = 15003,
		JUDGEMENT_SCORE_SPERFECT = 15004,

		CARD_BALANCE_VALUE = 15101,
		NOTE_BALANCE_VALUE = 15102,

		DIFFICULT_BONUS_EASY = 15103,
		DIFFICULT_BONUS_NORMAL = 15104,
		DIFFICULT_BONUS_HARD = 15105,

		FEVER_LEVEL_SCORE_1 = 15201,
		FEVER_LEVEL_SCORE_2 = 15202,
		FEVER_LEVEL_SCORE_3 = 15203,
		FEVER_LEVEL_SCORE_4 = 15204,

		FEVER_LEVEL_ENTER_COUNT = 15301,
		FEVER_LEVEL_ENTER_1 = 15302,
		FEVER_LEVEL_ENTER_2 = 15303,
		FEVER_LEVEL_ENTER_3 = 15304,
		FEVER_LEVEL_ENTER_4 = 15305,
		FEVER_LEVEL_ENTER_5 = 15306,

		RP_BONUS = 15401,
		RP_BONUS_REVISION = 15402,
		RP_BONUS_EASY = 15403,
		RP_BONUS_NORMAL = 15404,
		RP_BONUS_HARD = 15405,

		/// <summary>
		/// Life values follow a digit pattern: the tens digit picks difficulty (15601 easy, 15611
		/// normal, 15621 hard), and the units digit 1–4 picks penalty, recover, card penalty or
		/// card recover.
		/// </summary>
		LIFE_GAUGE = 15501,
		LIFE_EASY_PENALTY = 15601,
		LIFE_EASY_RECOVER = 15602,
		LIFE_EASY_CARD_PENALTY = 15603,
		LIFE_EASY_CARD_RECOVER = 15604,
		LIFE_NORMAL_PENALTY = 15611,
		LIFE_NORMAL_RECOVER = 15612,
		LIFE_NORMAL_CARD_PENALTY = 15613,
		LIFE_NORMAL_CARD_RECOVER = 15614,
		LIFE_HARD_PENALTY = 15621,
		LIFE_HARD_RECOVER = 15622,
		LIFE_HARD_CARD_PENALTY = 15623,
		LIFE_HARD_CARD_RECOVER = 15624,
		LIFE_JUDGEMENT_GOOD = 15701,
		LIFE_JUDGEMENT_PERFECT = 15702,
		LIFE_JUDGEMENT_SPERFECT = 15703,

		THEME_ABILITY_VALUE_FIRST = 15801,
		THEME_ABILITY_VALUE_SECOND = 15802,
		THEME_ABILITY_VALUE_THIRD = 15803,

		CARD_BOOK_UPATE_NOTICE = 17001,

		INTENSIFY_PERCENT_1 = 19001,
		INTENSIFY_PERCENT_2 = 19002,
		INTENSIFY_PERCENT_3 = 19003,
		INTENSIFY_PERCENT_4 = 19004,

		MESSAGE_REFRESH_TIME = 21001,

		COUPON_CHAR_LENGTH = 22001,
		COUPON_VISIBLE = 22002,

		ICON_GIFT_BOX_CODE = 23001,

		CUTLINE_VERSION_IOS = 25001,
		CUTLINE_VERSION_ANDROID = 25002,

		LOADING_TIP_COUNT = 27001,
		LOADING_TIP_TERM = 27002,

		READ_PRODUCT_TIMEOUT = 29001,

		UPDATE_NOTICE_REFRESH_TIME = 30001,

		ADFULLY_STAGE_COMPLETE_AD_REWARD_RATE = 30004,
		ADFULLY_CONTINUE_RECOVERY_ENERGY_RATE = 30005,
	}
	/// <summary>
	/// Values 0, 1 and 2 are fixed explicitly, so reordering the members keeps their integers.
	/// </summary>
	public enum GameStatus : int
	{
		START = 0,
		FAILED = 1,
		COMPLETE = 2,
	}
	public enum IconType : int
	{
		NORMAL = 0,
		CARD = 1,
		CARD_PACK = 2,
		GIFT_BOX = 3,
		BIRTH_DAY = 4,
	}
	/// <summary>
	/// Codes run without gaps from 0 to 11, so any int in that range converts to a named member.
	/// </summary>
	public enum ItemCategory : int
	{
		CARD_PACK_NORMAL = 0,
		CARD_PACK_PREMIUM = 1,
		CARD_PACK_SPECIAL = 2,
		CARD_INVENTORY_EXPAND = 3,
		DIAMOND = 4,
		RHYTHM_POINT = 5,
		HEADPHONE = 6,
		NICKNAME_CHANGER = 7,
		CARD_PACK_EVENT = 8,
		FREE_DIAMOND = 9,
		FREE_RHYTHM_POINT = 10,
		FREE_HEADPHONE = 11,
	}
	/// <summary>
	/// No values are given, so they come from declaration order: jaJP is 0, enUS is 1 and koKR is
	/// 2. Inserting a member before koKR would shift its integer.
	/// </summary>
	public enum Language : int
	{
		jaJP,
		enUS,
		koKR
	}
	/// <summary>
	/// Only CLASS_A is set to 0; each later member adds one, so CLASS_B is 1 and CLASS_L is 11, and
	/// reordering renumbers them.
	/// </summary>
	public enum LeagueWeeklyClass : int
	{
		CLASS_A = 0,
		CLASS_B,
		CLASS_C,
		CLASS_D,
		CLASS_E,
		CLASS_F,
		CLASS_G,
		CLASS_H,
		CLASS_I,
		CLASS_J,
		CLASS_K,
		CLASS_L,
	}
}
