/*
 * Byte codes for deployed resource kinds, 1 to 14 in sequence, with NOT_COLLECT at 20 and 15–19
 * unassigned.
 */
namespace aries.core
{
    /// <summary>
    /// AGENT_DEPLOY_RESOURCE의 DATA 컬럼에 설정될 값의 정의
    /// </summary>
    public enum DeployResourceTypeDef : byte
    {
        CLASS = 1,
        INTERFACE = 2,
        JAR = 3,
        JSP = 4,
        XML = 5,
        DIRECTORY = 6,
        JS = 7,
        WAR = 8,
        JAVA = 9,
        CSS = 10,
        ASPX = 11,
        CSHTML = 12,
        DLL = 13,
        CONFIG = 14,
        NOT_COLLECT = 20,
    }
}
