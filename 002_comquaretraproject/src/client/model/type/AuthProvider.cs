namespace com.quaretra.project.client.model.type
{
    /// <summary>
    /// 디바이스 식별을 위한 login 정보 매핑 클래스 타입
    ///</summary>
    ////////////////////////////////////////////////////////////////////
    public enum AuthProvider
    {
        // 0
        TEMP = 0,

        // 1
        LOCAL = 1,

        // 2
        LEGACY = 2
    }
}
