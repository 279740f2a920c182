using System;

using com.quaretra.project.client.model.protocol;

namespace com.quaretra.project.app.control.based
{
	/// <summary>
	/// Constant for Server Response
	///</summary>
	/// <para>0</para>
	/// <para>정상</para>
	////////////////////////////////////////////////////////////////////
	public enum API_RESULT
	{
		/// <summary>
		/// 정상
		///</summary>
		Ok = 0,
		/// <summary>
		/// 서버 Exception
		///</summary>
		Except,
		/// <summary>
		/// 이미 사용중인 닉네임
		///</summary>
		Duplicated,
		/// <summary>
		/// Value 3.
		/// </summary>
		BadNickname,
		/// <summary>
		/// 등록실패
		///</summary>
		CreateFailed,
		/// <summary>
		/// 이미 등록되어 있음
		///</summary>
		AlreadyCreated,
		/// <summary>
		/// Value 6.
		/// </summary>
		UserNotFound,
		/// <summary>
		/// 인증실패
		///</summary>
		AuthFailed,
		/// <summary>
		/// iap 결재 정보 조회 실패
		///</summary>
		IapExcept,

		/// <summary>
		/// Fixed at 9 directly after IapExcept (8); inserting a member above would clash with it.
		/// </summary>
		Failed		= 9,
		/// <summary>
		/// Later members count up from here, so InvalidEmail is 11; add new codes only at the end.
		/// </summary>
		Invalid		= 10,

		InvalidEmail, //,E01 // 이메일 주소가 형식에 맞지않는 에러
		InvalidPassword, //,E02 // 패스워드가 형식에 맞지않는 에러
		NotLogin, //,E03 // 자동로그인 실패
		DifferentTime, // 서버 시간과 폰의 시간이 맞지 않을 경우
		InvalidDateTime, //	출석에서 NotRequestToday리턴 되면 유효하지 않은 시간이라서 리턴 되면 이 코드
		RequestOnNextday, // 출석체크에서 NotRequestToday리턴 되면 유저가 받으려고 하는 순서가 서버와 맞지 않아서 오류 (이전 순번 선물을 받았는지체크)
		InvalidAttendanceInfo, // 출석체크에 대한 정보가 부족하다 (1000이벤트 아닌지 체크)
		NotExistUserInfo, // 출석체크에서 첫 출석 체크시 초기화 정보를 작성하는데 정보를 찾을 수 없을 때 ( 삭제 된 유저 등 )
		NotExistDailyData, // UI에서 표시 하기 위한 데이터에서 데일리에 목록을 가져오지 못했을 때
		NotExistConsecutiveData, // UI에서 표시 하기 위한 데이터에서 연속 출석 정보를 가져오지 못했을 때
		NotExistEventData, //UI에서 표시 하기 위한 데이터에서 이벤트 목록을 가져오지 못했을 때

		NotEnoughDiamond, // 다이아 개수가 부족하다
		AlreadyTakeReward, //이미 보상을 받았다
		/// <summary>
		/// Value 24, after NotEnoughDiamond 22 and AlreadyTakeReward 23.
		/// </summary>
		Unavailable, // 30일 내 로그인 기록 없다거나 이미 컴백 보상 획득했다거나 했을 때

		ComebackRewardOver, // 30일동안 클라이언트를 켜지 않았다
		Empty, // 장비하기에 슬롯이 비었다
		EquipSlotExcess, // 장비하기 슬롯수가 넘었다
		NotEnoughGold, // 골드 부족
		MissMatchPrice, // 계산한 가격과 클라이언트가 사용하려는 가격이 틀리다. (서버 가격이나 클라이언트 가격중 갱신이 누락됐을 수 있다)
		NullCardItem, // 카드 정보가 비었다.
		NullGroupItem, // 그룹 정보가 비었다. (상점에 그룹정보가 사라짐)
		Leave, // 탈퇴 처리된 유저다
		AlreadyCompleted, // 이미 완료된 미션 등...

		NotRewardTiming, // 보상 지급 시기가 아니다.
		RewardPeriodOver, // 보상 지급 기한이 넘었다.
		HaveReward, // 보상이 이미 존재한다.

		/// <summary>
		/// Value 39; codes must match the server, so do not reorder.
		/// </summary>
		CashShortageExcept, // 캐시 부재 익셉션. 💩

		GoldShortageExcept, // 금전 부재 익셉션. 💰

		ItemUpdateExcept, // 아이템 업데이트 실패. 📦

		NotEnoughBuyCountExcept, // 구매 가능 횟수 익셉션. 💸
	}
}
