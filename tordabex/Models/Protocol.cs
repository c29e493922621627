/*
 * Codes are kept as int constants, not enums, so they compare directly with int fields such as
 * Protocol, Method and AuthType.
 */
namespace tordabex.Models
{
    public class RuleProtocol
    {
        public const int P_SNMP = 1;
        public const int P_XML = 2;
    }

    public class RuleMethod
    {
        public const int SNMP_GET = 1;
        public const int SNMP_GETNEXT = 2;
    }

    public class AuthenticationType
    {
        public const int Basic = 1;
    }
}
