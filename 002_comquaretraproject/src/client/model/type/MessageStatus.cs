namespace com.quaretra.project.client.model.type
{
    /// <summary>
    /// Implicit values start at 0; reordering shifts later members' values.
    /// </summary>
    public enum MessageStatus
    {
        //미확인 상태
        UNCONFIRMED,
        //확인 상태
        OPENED,
        //삭제된[지워진] 상태.
        DELETED,
        //만료된[기간이 지난] 상태
        EXPIRED,
    }
}
