namespace com.quaretra.project.client.model.type
{
    /// <summary>
    /// Screens where a notice can show, valued 0 to 5 in order; appending new screens keeps
    /// existing values unchanged.
    /// </summary>
    public enum PrintSight
    {
        /// <summary>
        /// 로비
        /// </summary>
        LOBBY,
        /// <summary>
        /// 선곡
        /// </summary>
        SELECT_MUSIC,
        /// <summary>
        /// 인게임
        /// </summary>
        INGAME,
        /// <summary>
        /// 결과
        /// </summary>
        RESULT,
        /// <summary>
        /// 인벤토리 강화
        /// </summary>
        INVENTORY,
        /// <summary>
        /// 카드 도감
        /// </summary>
        CARD_BOOK
    }
}
