// Stand-in for the SnmpSharpNet library (not served by NuGet here), written from its callers in
// this repository only: SimpleSnmp Get, GetNext and Walk over SNMPv1, SnmpVersion, SnmpException
// and IpAddress. Keys and values come back as text; a missing OID or no answer gives null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using StandInLibraries;

namespace SnmpSharpNet
{
    public enum SnmpVersion
    {
        Ver1 = 0
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An IP address value; SnmpService only tests a walked value against this type.
    /// </summary>
    public class IpAddress
    {
    }

    public class SimpleSnmp
    {
        private readonly IPEndPoint _peer;
        private readonly string _community;
        private readonly int _timeout;
        private readonly int _retry;

        public SimpleSnmp(string peerName, int peerPort, string community, int timeout, int retry)
        {
            if (IPAddress.TryParse(peerName, out var address))
            {
                _peer = new IPEndPoint(address, peerPort);
            }
            _community = community;
            _timeout = timeout;
            _retry = retry;
        }

        public bool Valid => _peer != null && !string.IsNullOrEmpty(_community);

        public Dictionary<string, string> Get(SnmpVersion version, string[] oids)
        {
            return ToDictionary(SnmpV1.Request(_peer, _community, SnmpV1.GetRequest, oids, _timeout, _retry));
        }

        public Dictionary<string, string> GetNext(SnmpVersion version, string[] oids)
        {
            return ToDictionary(SnmpV1.Request(_peer, _community, SnmpV1.GetNextRequest, oids, _timeout, _retry));
        }

        public Dictionary<string, string> Walk(SnmpVersion version, string rootOid)
        {
            return ToDictionary(SnmpV1.Walk(_peer, _community, rootOid, _timeout, _retry));
        }

        private static Dictionary<string, string> ToDictionary(List<SnmpVarBind> varBinds)
        {
            return varBinds?.ToDictionary(v => v.Oid, v => v.Text());
        }
    }
}
