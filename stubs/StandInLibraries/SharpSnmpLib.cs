// Stand-in for Lextm.SharpSnmpLib (not served by NuGet here), written from its callers in this
// repository only: Messenger.WalkAsync over SNMPv1, Variable, ObjectIdentifier, OctetString,
// ISnmpData, VersionCode and WalkMode.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using StandInLibraries;

namespace Lextm.SharpSnmpLib
{
    public enum VersionCode
    {
        V1 = 0
    }

    public interface ISnmpData
    {
    }

    public class ObjectIdentifier
    {
        private readonly string _oid;

        public ObjectIdentifier(string oid)
        {
            _oid = oid.Trim('.');
        }

        public override string ToString()
        {
            return _oid;
        }
    }

    public class OctetString : ISnmpData
    {
        private readonly byte[] _raw;

        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        internal OctetString(byte[] raw)
        {
            _raw = raw;
        }

        public byte[] GetRaw()
        {
            return _raw;
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(_raw);
        }
    }

    /// <summary>
    /// Any value other than an octet string, shown as its text.
    /// </summary>
    internal class SnmpValue : ISnmpData
    {
        private readonly string _text;

        public SnmpValue(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class Variable
    {
        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    public enum WalkMode
    {
        WithinSubtree
    }

    public static class Messenger
    {
        private const int Timeout = 5000;
        private const int Retries = 1;

        /// <summary>
        /// Adds each variable of the subtree to the list as it arrives and returns their count.
        /// </summary>
        public static Task<int> WalkAsync(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, WalkMode mode)
        {
            return Task.Run(() => SnmpV1.Walk(endpoint, community.ToString(), table.ToString(), Timeout, Retries, varBind =>
            {
                ISnmpData data = varBind.Tag == 0x04 ? new OctetString(varBind.Value) : new SnmpValue(varBind.Text());
                list.Add(new Variable(new ObjectIdentifier(varBind.Oid), data));
            })?.Count ?? 0);
        }
    }
}
