using Newtonsoft.Json;
using System;


namespace tordabex.Models
{
    /// <summary>
    /// Command sent by the server. Public fields and properties are both bound by Newtonsoft.Json,
    /// so the mix here does not change the wire format. A value missing from the JSON stays at its
    /// default: 0 for ints, null for strings.
    /// </summary>
    public class CommandData
    {
        [JsonProperty("errCode")] public int ErrCode;                           //에러코드                                  
        [JsonProperty("rentalCompanyId")] public int RentalCompanyId { get; set; } //렌탈사 아이디
        /// <summary>
        /// Echo this value back in CommandResult.CommandId so the server can match a result to its
        /// command.
        /// </summary>
        [JsonProperty("cmdId")] public int CommandId;                           //명령어 아이디, 결과 보낼때 필요함
        /// <summary>
        /// An unknown code still deserializes as a plain int, so callers must check the range
        /// themselves.
        /// </summary>
        [JsonProperty("cmd")] public int CommandType;                           //명령어 (0 : 모니터링, 1 : FW업그레이드, 2 : 프린터 IP변경, 3 : 프린터 설정복사, 4 : 프린터 로그수집, 5 : GalroTix 로그수집, 6 : 원격접속)
        [JsonProperty("fwVer")] public int FirmwareVersion;                     //FW 버전
        [JsonProperty("fwSize")] public int FirmwareSize;                       //FW 사이즈
        [JsonProperty("fdVer")] public int FirmwareDeviceVersion;               //GalroTix FW버전
        [JsonProperty("prtSerial")] public string PrinterSerial;                //프린터 시리얼
        [JsonProperty("prtIp")] public string PrinterIp;                        //프린터 IP
        [JsonProperty("data")] public string Data;                              //프린터 설정 값(터미널 모드설정 값)
        [JsonProperty("fwUpgradeYn")] public string FirmwareUpgradeYn;          //(test) 펌웨어 업데이트 / 다운로드 구분 (Y/N)
        [JsonProperty("curDate")] public string CurDate;                        //서버 현재 시간
        /// <summary>
        /// The interval is an integer count. IntervalConstants treats command polling periods as
        /// minutes.
        /// </summary>
        [JsonProperty("reqInterval")] public int RequestInterval;               //명령어 요청주기 시간
        [JsonProperty("devSerial")] public string DevSerial;                    //GalroTix 시리얼
    }

    /// <summary>
    /// Poll request the box sends to fetch its pending command.
    /// </summary>
    public class CommandRequest
    {
        [JsonProperty("tnDeviceId")] public string TnDeviceId { get; set; }             //TnDeviceId                                                 
        [JsonProperty("deviceSerial")] public string DeviceSerial { get; set; }         //GalroTix Serial 
        [JsonProperty("deviceFwVersion")] public string DeviceFwVersion { get; set; }   //FW 버전 
        [JsonProperty("mpsVersion")] public string MpsVersion { get; set; }             //Mps_Monitoring Agent Version(현재 단말버전)
        /// <summary>
        /// Sent as a JSON number. CommandResult sends its "dumy" as a string, so the two types must
        /// not be swapped.
        /// </summary>
        [JsonProperty("dumy")] public double Dumy { get; set; }
    }

    public class CommandResponse
    {
        [JsonProperty("cmdData")] public CommandData CmdData { get; set; }  //결과
    }


    /// <summary>
    /// Result of a command, reported back to the server. A command can be reported more than once:
    /// first with Result -1 while it is in progress, then with 0 or 1.
    /// </summary>
    public class CommandResult
    {
        [JsonProperty("cmdId")] public int CommandId { get; set; }                              //Command ID
        [JsonProperty("prtSerial")] public string PrinterSerial { get; set; }                   //프린터 시리얼 (명령 프린터와 결과 프린터의 시리얼 일치여부 확인용)
        [JsonProperty("result")] public int Result { get; set; }                                //명령 처리 결과 ( -1 : 처리중, 0 : 실패, 1: 성공 )
        /// <summary>
        /// Defaults to empty, so an unset serial is sent as "" rather than null.
        /// </summary>
        [JsonProperty("deviceSerial")] public string DeviceSerial { get; set; } = string.Empty; //GalroTix 시리얼 
        [JsonProperty("dumy")] public string Dumy { get; set; }
        [JsonProperty("status")] public int Status { get; set; }                                //명령 상태 ( 0 : 등록, 1 : 대기, 2 : 수행, 3 : 완료)
        [JsonProperty("resultData")] public string ResultData { get; set; }                     //결과데이터 (노트패드에 설명 있음)
    }
}
