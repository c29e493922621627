/*
 * Shared constants: integer slots for values read from a printer, fixed-size ranges for alerts and
 * supplies, and the names and paths of the agent and its services. Consecutive supply bases differ
 * by 20, which equals MAX_SUPPLY.
 */
namespace tordabex.Models
{
    public class MpsConstants
    {
        public const int SN_MODEL = 1;
        public const int SN_SERIAL = 2;
        public const int SN_DESC = 3;
        public const int SN_MANUFACTURER = 4;
        public const int SN_FW_VER = 5;
        public const int SN_FW_DT = 6;
        public const int SN_TOTAL_PAGE = 7;
        public const int SN_COLOR_PAGE = 8;
        public const int SN_MONO_PAGE = 9;
        public const int SN_TECH = 10;
        public const int SN_USB_MODEL = 11;
        public const int SN_USB_SERIAL = 12;

        public const int SN_DEV_STAT = 20;
        public const int SN_PRT_STAT = 21;
        public const int SN_ERR_STAT = 22;

        /// <summary>
        /// SN_ALERT plus SNALERT_CNT equals SN_ALERT_XML (100 + 50 = 150), so a 50-slot alert range
        /// ends exactly where the XML alert slots begin.
        /// </summary>
        public const int SN_ALERT = 100;
        public const int SN_ALERT_XML = 150;

        public const int SNALERT_CNT = 50;
        /// <summary>
        /// Evaluates to 200 at compile time and follows SNALERT_CNT if that count changes.
        /// </summary>
        public const int SNALERT_MAX = SNALERT_CNT * 4;

        /// <summary>
        /// A spacing of 20 leaves room for MAX_SUPPLY values per base: 220 + 19 = 239 is the last
        /// value before SN_SUP_UNIT at 240.
        /// </summary>
        public const int SN_SUP_YIELD = 220;
        public const int SN_SUP_UNIT = 240;
        public const int SN_SUP_LEVEL = 260;
        public const int SN_SUP_TYPE = 280;
        public const int SN_SUP_COLOR = 300;
        public const int SN_SUP_MODEL = 320;
        public const int SN_SUP_SN = 340;
        public const int SN_SUP_INST = 360;
        public const int SN_SUP_DESC = 380;
        public const int MAX_SUPPLY = 20;

        public const int BROTHER_MAINTENANCE_INFO = 600;

        public const string PC_AGENT_APP_NAME = "TalraVia";
        public const string MONITORING_SVC_NAME = "GalrotixMpsMonitoringService";
        public const string UPDATE_SVC_NAME = "GalrotixMpsUpdateService";
        public const string UPDATE_CORE_SVC_NAME = "GalrotixMpsCoreUpdateService";

        public const string LINUX_DOMAIN_SOCKET_PATH = "/root/GalrotixMpsServicesLinux/";
        public const string LINUX_MONITORING_PROCESS_NAME = "GalrotixMpsMonitoringWorkerService";
        public const string LINUX_UPDATE_PROCESS_NAME = "GalrotixMpsUpdateWorkerService";
        /// <summary>
        /// Each executable path is LINUX_DOMAIN_SOCKET_PATH followed by the matching process name,
        /// written out in full rather than concatenated, so moving the directory means editing all
        /// three strings.
        /// </summary>
        public const string LINUX_MONITORING_EXEC_PATH = "/root/GalrotixMpsServicesLinux/GalrotixMpsMonitoringWorkerService";
        public const string LINUX_UPDATE_EXEC_PATH = "/root/GalrotixMpsServicesLinux/GalrotixMpsUpdateWorkerService";
    }
}
