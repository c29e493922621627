/*
 * Queries devices over SNMPv1 with the community "public" on port 161. It uses SnmpSharpNet's
 * SimpleSnmp for single GET, GET-NEXT and whole-tree walks, and Lextm.SharpSnmpLib for a streaming
 * walk that fills a WPF ListView. The rule-data methods loop over the OID dictionaries, keep their
 * keys as rule codes, and pass values through ConvertHexToAscii, which turns space-separated hex
 * byte text into readable strings. Column reads step with GET-NEXT recursively until the reply
 * leaves the starting OID. Each request builds its own SimpleSnmp, so no connection state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using SnmpSharpNet;
using tordabex.Models;
using VersionCode = Lextm.SharpSnmpLib.VersionCode;
using OctetString = Lextm.SharpSnmpLib.OctetString;

namespace tordabex
{
    /// <summary>
    /// Every Add and Insert goes through the callback before the item is stored, so a consumer that
    /// fills this list, as Messenger.WalkAsync does in GetLexTmSnmpWalk, reports each variable as
    /// it arrives. If the callback throws, the item is not stored. The indexer setter, Remove and
    /// Clear never invoke the callback.
    /// </summary>
    public class VariableCallbackList : IList<Variable>
    {
        private readonly Action<Variable> _onVariable;
        private readonly List<Variable> _inner = new List<Variable>();

        public VariableCallbackList(Action<Variable> onVariable)
        {
            _onVariable = onVariable;
        }

        public Variable this[int index] { get => _inner[index]; set => _inner[index] = value; }

        public int Count => _inner.Count;

        public bool IsReadOnly => false;

        public void Add(Variable item)
        {
            _onVariable(item);
            _inner.Add(item);
        }

        public void Clear()
        {
            _inner.Clear();
        }

        public bool Contains(Variable v)
        {
            return _inner.Contains(v);
        }

        public void CopyTo(Variable[] a, int i)
        {
            _inner.CopyTo(a, i);
        }

        public IEnumerator<Variable> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        public int IndexOf(Variable v)
        {
            return _inner.IndexOf(v);
        }

        public void Insert(int i, Variable v)
        {
            _onVariable(v);
            _inner.Insert(i, v);
        }

        public bool Remove(Variable v)
        {
            return _inner.Remove(v);
        }

        public void RemoveAt(int i)
        {
            _inner.RemoveAt(i);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _inner.GetEnumerator();
        }
    }

    public class SnmpService
    {
        /// <summary>
        /// SnmpRetry and SnmpTimeOut go to every SimpleSnmp except the one in GetSnmpWalk, which
        /// passes its own timeout.
        /// </summary>
        private const int SnmpRetry = 3;
        private const int SnmpTimeOut = 10000;
        private const int SnmpPeerPort = 161;
        public Dictionary<int, string> findOids = new Dictionary<int, string>() { { MpsConstants.SN_DESC, "1.3.6.1.2.1.1.1.0" }, { MpsConstants.SN_MANUFACTURER, "1.3.6.1.2.1.43.8.2.1.14.1.1" } };
        /// <summary>
        /// Keys become PrinterRuleInfo.RuleCd in the results. CommonOids entries are read with one
        /// GET each, while SupplyOids values are column prefixes walked with GET-NEXT.
        /// </summary>
        public Dictionary<int, string> CommonOids = new Dictionary<int, string>() { { MpsConstants.SN_TECH, "1.3.6.1.2.1.43.10.2.1.2.1.1" }, { MpsConstants.SN_DEV_STAT, "1.3.6.1.2.1.25.3.2.1.5.1" }, { MpsConstants.SN_PRT_STAT, "1.3.6.1.2.1.25.3.5.1.1.1" }, { MpsConstants.SN_ERR_STAT, "1.3.6.1.2.1.25.3.5.1.2.1" } };
        public Dictionary<int, string> SupplyOids = new Dictionary<int, string>() { { MpsConstants.SN_SUP_COLOR, "1.3.6.1.2.1.43.12.1.1.4" }, { MpsConstants.SN_SUP_TYPE, "1.3.6.1.2.1.43.11.1.1.5" }, { MpsConstants.SN_SUP_DESC, "1.3.6.1.2.1.43.11.1.1.6" }, { MpsConstants.SN_SUP_YIELD, "1.3.6.1.2.1.43.11.1.1.8" }, { MpsConstants.SN_SUP_LEVEL, "1.3.6.1.2.1.43.11.1.1.9" } };
        /// <summary>
        /// Key 0 is only probed with a single GET-NEXT to see whether the agent answers anything
        /// after it. Key 1 is the column that GetAlertSnmpData walks when the probe answers.
        /// </summary>
        public Dictionary<int, string> ErrorOids = new Dictionary<int, string>() { { 0, "1.3.6.1.2.1.43" }, { 1, "1.3.6.1.2.1.43.18.1.1.8" } };

        public List<KeyValuePair<string, string>> GetFromOids(string ipAddress, string[] oids)
        {
            // Returns null when SimpleSnmp is not Valid or the GET returns null, and otherwise one
            // pair per returned variable, mapping OID text to value text. The next three methods
            // follow the same pattern.
            var snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", SnmpTimeOut, SnmpRetry);

            if (!snmp.Valid)
            {
                Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            var result = snmp.Get(SnmpVersion.Ver1, oids);
            if (result == null)
                return null;

            return result.Select(r => new KeyValuePair<string, string>(r.Key.ToString(), r.Value.ToString())).ToList();
        }

        public List<KeyValuePair<string, string>> GetConvertHexToASCIIFromOids(string ipAddress, string[] oids)
        {
            var snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", SnmpTimeOut, SnmpRetry);

            if (!snmp.Valid)
            {
                Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            var result = snmp.Get(SnmpVersion.Ver1, oids);
            if (result == null)
                return null;

            return result.Select(r => new KeyValuePair<string, string>(r.Key.ToString(), ConvertHexToAscii(r.Value.ToString()))).ToList();
        }

        public List<KeyValuePair<string, string>> GetNextFromOids(string ipAddress, string[] oids)
        {
            var snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", SnmpTimeOut, SnmpRetry);

            if (!snmp.Valid)
            {
                Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            // GET-NEXT returns the variable that follows each given OID in the agent's order,
            // which lets GetNextSnmpDataLoop step through a column one row at a time.
            var result = snmp.GetNext(SnmpVersion.Ver1, oids);
            if (result == null)
                return null;

            return result.Select(r => new KeyValuePair<string, string>(r.Key.ToString(), r.Value.ToString())).ToList();
        }

        public List<KeyValuePair<string, string>> GetSnmpWalk(string ipAddress)
        {
            var snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", 2000000, SnmpRetry);

            if (!snmp.Valid)
            {
                Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            var result = snmp.Walk(SnmpVersion.Ver1, "1.3.6.1");
            if (result == null)
                return null;

            return result.Select(r => new KeyValuePair<string, string>(r.Key.ToString(), r.Value.ToString())).ToList();
        }

        /// <summary>
        /// An OctetString is tried as printable ASCII, then as strict UTF-8, and is otherwise shown
        /// as hex; other value types use their own ToString.
        /// </summary>
        private string FormatSnmpData(ISnmpData data)
        {
            //// IP address
            if (data is IpAddress ipAddr)
            {
                return ipAddr.ToString();
            }

            //// MAC address
            if (data is PhysicalAddress mac)
            {
                return mac.ToString();
            }

            //// OctetString: could be printable or hex
            if (data is OctetString str)
            {
                byte[] rawBytes = str.GetRaw();

                // All bytes printable?
                if (rawBytes.All(b => b >= 0x20 && b <= 0x7E))
                {
                    return Encoding.ASCII.GetString(rawBytes);
                }

                // Try UTF-8
                try
                {
                    // With throwOnInvalid set, bytes such as {0xFF, 0x01} throw
                    // DecoderFallbackException, which the empty catch swallows, instead of
                    // decoding to replacement characters. Valid input such as {0xC3, 0xA9} gives
                    // "é".
                    UTF8Encoding utf8 = new UTF8Encoding(false, true); // Throw on invalid
                    string converted = utf8.GetString(rawBytes);

                    // Re-encode to check if result matches original bytes
                    if (!converted.Contains("�"))
                    {
                        byte[] roundTrip = utf8.GetBytes(converted);
                        if (rawBytes.SequenceEqual(roundTrip))
                        {
                            return converted;
                        }
                    }
                }
                catch { }

                // Fallback: hex string
                return BitConverter.ToString(rawBytes).Replace("-", ""); // e.g., 0xEC6C65636F63
            }

            //// Fallback
            return data.ToString();
        }


        /// <summary>
        /// The callback runs on whatever thread delivers the variable, so the ListView change is
        /// marshalled to the WPF dispatcher. Invoke waits until the UI thread has added and
        /// scrolled to the item before the walk continues.
        /// </summary>
        private void HandleSingleResult(string oid, string value, ListView mibListView)
        {
            Console.WriteLine($"{oid} = {value}");

            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                var item = new KeyValuePair<string, string>(oid, value);
                mibListView.Items.Add(item); // ListView item
                mibListView.ScrollIntoView(item); // ListView item
            }));
        }

        public async Task<List<KeyValuePair<string, string>>> GetLexTmSnmpWalk(string ipAddress, ListView mibListView)
        {
            var versionCode = VersionCode.V1; // SNMP v1
            var mode = WalkMode.WithinSubtree;
            var rootOid = new ObjectIdentifier("1.3.6.1"); // root OID to walk
            var community = new OctetString("public");

            var target = new IPEndPoint(IPAddress.Parse(ipAddress), SnmpPeerPort);

            var consumer = new VariableCallbackList(v =>
            {
                string oid = v.Id.ToString();
                string value = FormatSnmpData(v.Data);
                HandleSingleResult(oid, value, mibListView);
            });

            await Messenger.WalkAsync(versionCode, target, community, rootOid, consumer, mode);
            return null;
        }

        public string GetStringFromOid(string ipAddress, string oid)
        {
            var snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", SnmpTimeOut, SnmpRetry);

            if (!snmp.Valid)
            {
                Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            var result = snmp.Get(SnmpVersion.Ver1, new[] { oid });
            if (result == null)
                return null;

            return result.FirstOrDefault().Value.ToString();
        }

        public List<PrinterRuleResult> GetCommonSnmpData(string ipAddress)
        {
            var result = new List<PrinterRuleResult>();

            // Sends one GET per entry, four requests in all. An entry whose GET returns null is
            // left out, so the list can be shorter than CommonOids. Each Result maps OID text to
            // the decoded value.
            foreach (var oid in CommonOids)
            {
                var values = GetFromOids(ipAddress, new[] { oid.Value });
                if (values != null)
                {
                    result.Add(new PrinterRuleResult()
                    {
                        PrinterRuleInfo = new PrinterRuleInfo()
                        {
                            RuleCd = oid.Key,
                            Protocol = RuleProtocol.P_SNMP
                        },
                        Result = values?.ToDictionary(rr => rr.Key, rr => ConvertHexToAscii(rr.Value))
                    });
                }
            }
            return result;
        }

        public List<PrinterRuleResult> GetSupplySnmpData(string ipAddress)
        {
            var result = new List<PrinterRuleResult>();
            var nextResults = new List<KeyValuePair<string, string>>();
            foreach (var oid in SupplyOids)
            {
                // Fills nextResults with every row under this column prefix. Because the list is
                // shared across iterations, ToDictionary must copy it before the Clear below. A
                // column with no rows still adds a result, with an empty Result.
                GetNextSnmpDataLoop(ipAddress, oid.Value, oid.Value, nextResults);
                result.Add(new PrinterRuleResult()
                {
                    PrinterRuleInfo = new PrinterRuleInfo()
                    {
                        RuleCd = oid.Key,
                        Protocol = RuleProtocol.P_SNMP
                    },
                    Result = nextResults.ToDictionary(rr => rr.Key, rr => ConvertHexToAscii(rr.Value))
                });
                nextResults.Clear();
            }
            return result;
        }

        /// <summary>
        /// Recurses once per row, each step one GET-NEXT round trip. It stops on a null or empty
        /// reply, or when the returned OID no longer contains firstOid as a substring. For example,
        /// from "1.3.6.1.2.1.43.11.1.1.5", the reply "1.3.6.1.2.1.43.11.1.1.5.1.1" is kept and
        /// queried next, while "1.3.6.1.2.1.43.11.1.1.6.1.1" ends the loop.
        /// </summary>
        private void GetNextSnmpDataLoop(string ipAddress, string firstOid, string oid, List<KeyValuePair<string, string>> results)
        {
            var nextResult = GetNextFromOids(ipAddress, new[] { oid });
            if (nextResult != null && nextResult.Count > 0)
            {
                var nextKey = nextResult.First().Key;
                if (nextKey.Contains(firstOid))
                {
                    results.AddRange(nextResult);
                    GetNextSnmpDataLoop(ipAddress, firstOid, nextKey, results);
                }
            }
        }

        public List<PrinterRuleResult> GetAlertSnmpData(string ipAddress)
        {
            var result = new List<PrinterRuleResult>();

            // If the probe under ErrorOids[0] returns nothing, the method returns an empty list.
            // Otherwise every ErrorOids[1] row is gathered into one SN_ALERT result, which may
            // have an empty Result.
            var alertCheckResult = GetNextFromOids(ipAddress, new[] { ErrorOids[0] });
            if (alertCheckResult != null && alertCheckResult.Any())
            {
                var values = new List<KeyValuePair<string, string>>();
                GetNextSnmpDataLoop(ipAddress, ErrorOids[1], ErrorOids[1], values);
                result.Add(new PrinterRuleResult()
                {
                    PrinterRuleInfo = new PrinterRuleInfo()
                    {
                        RuleCd = MpsConstants.SN_ALERT,
                        Protocol = RuleProtocol.P_SNMP
                    },
                    Result = values?.ToDictionary(rr => rr.Key, rr => ConvertHexToAscii(rr.Value))
                });
            }
            return result;
        }

        public string GetSysDesc(string ipAddress)
        {
            return ConvertHexToAscii(GetStringFromOid(ipAddress, "1.3.6.1.2.1.1.1.0"));
        }

        public string GetVendorName(string ipAddress)
        {
            return ConvertHexToAscii(GetStringFromOid(ipAddress, "1.3.6.1.2.1.1.5.0"));
        }

        /// <summary>
        /// Tries the OIDs in order and stops at the first non-empty value. If none qualifies, the
        /// last value read, null or "", is decoded, and an empty array gives null. GetSerialNumber
        /// works the same way.
        /// </summary>
        public string GetModelName(string ipAddress, string[] modelNameOids)
        {
            string result = null;
            foreach (var oid in modelNameOids)
            {
                result = GetStringFromOid(ipAddress, oid);
                if (result?.Length > 0)
                {
                    break;
                }
            }

            return ConvertHexToAscii(result);
        }

        public string GetSerialNumber(string ipAddress, string[] serialNumberOids)
        {
            string result = null;
            foreach (var oid in serialNumberOids)
            {
                result = GetStringFromOid(ipAddress, oid);
                if (result?.Length > 0)
                {
                    break;
                }
            }
            return ConvertHexToAscii(result);
        }

        /// <summary>
        /// Null comes back as null. A single token with no space comes back unchanged through
        /// DecodeUtf8, so "ABC" stays "ABC". Space-separated two-digit hex such as "48 69" becomes
        /// "Hi", while text such as "Hello world" is not all hex pairs and is returned as is.
        /// </summary>
        public string ConvertHexToAscii(string hexString)
        {
            if (hexString == null)
            {
                return hexString;
            }
            var array = hexString.Split(' ');
            if (array.Length == 1)
            {
                return DecodeUtf8(hexString);
            }
            // Only a reply that starts with both "FD" and "E8" takes the FD E8 path.
            if (array[0].Equals("FD") == false || array[1].Equals("E8") == false)
            {
                return DecodeUtf8(hexString);
            }

            var decoded = string.Empty;
            // Skips the two marker tokens and turns each remaining token into the character with
            // that code, so "FD E8 48 69" yields "Hi". A token that is not hex, or that is above
            // 0xFFFF for ToChar, throws, is logged and is dropped.
            for (int i = 2; i < array.Length; i++)
            {
                try
                {
                    string token = array[i];
                    System.Convert.ToUInt64(token, 16);
                    decoded += System.Convert.ToChar(System.Convert.ToInt64(token, 16));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            // The joined text goes through DecodeUtf8 once more. "Hi" is a single token there, so
            // it comes back unchanged.
            return DecodeUtf8(decoded);
        }

        /// <summary>
        /// Encoding.UTF8 turns invalid byte sequences into U+FFFD rather than throwing. Input that
        /// HexStringToBytes rejects is returned untouched.
        /// </summary>
        private string DecodeUtf8(string str)
        {
            var bytes = HexStringToBytes(str);
            if (bytes != null)
            {
                str = Encoding.UTF8.GetString(bytes);
            }
            return str;
        }

        /// <summary>
        /// Returns null unless the string splits on single spaces into at least two tokens, each of
        /// exactly two hex digits. "0A FF" gives {0x0A, 0xFF}. "", "0AFF" and "0A  FF" all give
        /// null, the last because its double space leaves an empty token.
        /// </summary>
        public static byte[] HexStringToBytes(string hexString)
        {
            var array = hexString.Split(' ');
            if (array.Length == 1)
            {
                return null;
            }
            int index = 0;
            var bytes = new byte[array.Length];
            foreach (var s in array)
            {
                if (s.Length != 2)
                {
                    return null;
                }
                try
                {
                    bytes[index] = System.Convert.ToByte(s, 16);
                    index++;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}
