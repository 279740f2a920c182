namespace com.quaretra.project.Const
{
	/// <summary>
	/// 부가가치세. 원화 가격에 더하는 비율.
	/// </summary>
	public static class VAT
	{
		public const double RATE = 0.1;
	}

	/// <summary>
	/// 코드에서 쓰는 로케일 문자열 키.
	/// </summary>
	public static class STRING
	{
		/// <summary>
		/// 스토어 가격을 알 수 없을 때 가격 앞에 붙이는 통화 기호.
		/// </summary>
		public const int GAMESTORE001 = 9001;
		/// <summary>
		/// 난이도 이름. 여기에 Difficult 값을 더한다.
		/// </summary>
		public const int DIFFICULT = 9101;
	}
}
