namespace tordabex.Models
{
    /// <summary>
    /// Protocol of a rule result; the monitoring code reads 1 as SNMP.
    /// </summary>
    public enum CommunicationProtocol
    {
        SNMP = 1
    }
}
