namespace aries.core
{
    /// <summary>
    /// AGENT_DEPLOY_EVENT의 EVENT_TYPEOnService 컬럼에 설정될 값의 정의
    /// </summary>
    public enum DeployEventTypeDef : byte
    {
        /// <summary>
        /// 일반적 WAS의 경우 기동 시점 스캔에 의한 배포
        /// </summary>
        DEPLOY_BY_GENERAL_WAS = 1,

        /// <summary>
        /// 웹서버의 경우, 요청에 의한 배포 및 TOMCAT 설정 탐지를 통한 배포
        /// </summary>
        DIRECTORY_MODIFICATION = 2,

        /// <summary>
        /// 웹스피어의 경우 Tranceformer에 의한 탐지
        /// </summary>
        DEPLOY_BY_WEBSPHERE = 3,
    }
}
