namespace com.quaretra.project.client.model.type
{
    /// <summary>
    /// CARD is 0 by default; add new kinds at the end.
    /// </summary>
    public enum MessageType
    {
        //응원메세지
        CARD,

        //공지사항 메세지
        NOTICE,

        //이벤트 메세지
        EVENT,

        //선물 메세지
        GIFT,
    }
}
