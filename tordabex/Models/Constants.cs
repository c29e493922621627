namespace tordabex.Models
{
    //매직넘버(상수) 정리
    public class Constants
    {
        /// <summary>
        /// Version of this program as a dotted string.
        /// </summary>
        public const string Pgversion = "3.0.0.9";
        public const string Devicetype = "PS";              //Printer Monitoring Serve에서 디바이스 등록시 사용하는 디바이스 타입
        public const string Register = "OZ";                //패킷 헤더
    }

    /// <summary>
    /// This class mixes two kinds of value: periods in minutes and timer IDs. The timer IDs 100 to
    /// 104 must stay distinct from each other.
    /// </summary>
    public class IntervalConstants
    {
        /// <summary>
        /// This is 1 minute, while the default polling period is 5. A timer that ticks every minute
        /// can then count up to the configured period.
        /// </summary>
        public const int CmdGet = 1;                        //커맨드 명령 요청 기본 시간(1분)
        public const int SettingTimer = 100;                //환경설정 정보 요청 타이머 ID
        public const int MonitoringTimer = 101;             //모니터링 이벤트 타이머 ID
        public const int UpdateTimer = 102;                 //PG 자동업데이트 타이머 ID
        public const int RulesTimer = 103;                  //SNMP룰 정보 요청 타이머 ID
        public const int ActiveServiceTimer = 104;          //Wifi서비스 활성제크 타이머 ID

        public const int DefaultIntervalCmdGet = 5;         //명령 요청 주기 기본값(5분)
        public const int DefaultIntervalMonitoring = 10;    //모니터링 주기 기본값(10분)
        public const int DefaultIntervalGetSettings = 10;	//환경설정 정보 주기 기본값(10분)
    }
}
