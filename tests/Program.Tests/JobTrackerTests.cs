using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ralvirix.Pslib.PrintUtil;
using Ralvirix.Pslib.Util;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// JobTracker against an SNMP v1 agent on 127.0.0.1 UDP 161 that answers from a Job Monitoring MIB job table.
    /// </summary>
    public class JobTrackerTests
    {
        /// <summary>
        /// Columns of the job table. The two JobId ones are indexed by the submission ID, one arc
        /// per character. JobState is indexed by job set 1 and the job index.
        /// </summary>
        private static readonly uint[] JobIdJobSetIndex = { 1, 3, 6, 1, 4, 1, 2699, 1, 1, 1, 2, 1, 1, 2 };
        private static readonly uint[] JobIdJobIndex = { 1, 3, 6, 1, 4, 1, 2699, 1, 1, 1, 2, 1, 1, 3 };
        private static readonly uint[] JobState = { 1, 3, 6, 1, 4, 1, 2699, 1, 1, 1, 3, 1, 1, 2 };

        private const string TrackId = "TRK0123456789ABCDEF";

        [Fact]
        public void TrackingEndsWhenTheJobFoundByItsTrackIdIsCompleted()
        {
            string log = StartLog();
            using (var agent = new Agent())
            {
                // The submission ID is 1 + 39 + 8 = 48 characters, which makes 48 index arcs.
                AddJob(agent, "8" + "OTHERJOB".PadRight(39) + "00000011", 11, () => 5);
                int stateReads = 0;
                // The first read gives 5 and every later read gives 9. Exactly two reads are
                // expected, so polling must go on after 5 and stop at 9.
                AddJob(agent, "8" + TrackId.PadRight(39) + "00000012", 12, () => ++stateReads < 2 ? 5 : 9);

                var watch = Stopwatch.StartNew();
                // Blocks until tracking ends, which is what the stopwatch measures.
                JobTracker.Start("-1", TrackId, "127.0.0.1", "Printer1", "Document1", 1, 10, "public");
                watch.Stop();

                // Well under the 10 passed above, so tracking ended on the job state and not by
                // waiting out.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "ended after " + watch.Elapsed);
                Assert.Equal(2, stateReads);
                Assert.Contains("public", agent.Communities);
            }
            Assert.Contains("\"Document1\" has been printed on \"Printer1\".", File.ReadAllText(log));
        }

        [Fact]
        public void TrackingEndsAtTheTimeoutWhenTheJobIsNeverFound()
        {
            string log = StartLog();
            using (var agent = new Agent())
            {
                AddJob(agent, "8" + "OTHERJOB".PadRight(39) + "00000011", 11, () => 5);

                var watch = Stopwatch.StartNew();
                // With 2 in place of 10, the wait is expected to last about two seconds (see the
                // range below).
                JobTracker.Start("-1", TrackId, "127.0.0.1", "Printer1", "Document1", 1, 2, "public");
                watch.Stop();

                Assert.InRange(watch.Elapsed, TimeSpan.FromSeconds(1.9), TimeSpan.FromSeconds(5));
                // Two or more requests show the agent was polled repeatedly, not asked once.
                Assert.True(agent.Communities.Count >= 2);
            }
            Assert.Contains("could not be confirmed", File.ReadAllText(log));
        }

        private static string StartLog()
        {
            string folder = TestEnvironment.NewFolder();
            Logger.SetLogfileName(folder);
            Logger.SetLogLevel(Logger.LogLevel.DEBUG, Logger.LogLevel.FATAL);
            // The test reads the log from this folder under the process name.
            return Path.Combine(folder, Process.GetCurrentProcess().ProcessName + ".log");
        }

        private static void AddJob(Agent agent, string submissionId, int jobIndex, Func<object> state)
        {
            // Each character becomes its own arc by character code; 'T' becomes 84.
            uint[] index = submissionId.Select(c => (uint)c).ToArray();
            // Job set index 1 matches the leading 1 of the JobState index below.
            agent.Objects[JobIdJobSetIndex.Concat(index).ToArray()] = () => 1;
            agent.Objects[JobIdJobIndex.Concat(index).ToArray()] = () => jobIndex;
            agent.Objects[JobState.Concat(new uint[] { 1, (uint)jobIndex }).ToArray()] = state;
        }

        /// <summary>
        /// SNMP v1 agent answering GetRequest and GetNextRequest with INTEGER values, noSuchName(2) for a missing object.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            /// <summary>
            /// Sorted by OidComparer so Keys run in OID order. GetNext relies on that order to find
            /// the first key greater than the one asked for.
            /// </summary>
            internal readonly SortedDictionary<uint[], Func<object>> Objects = new SortedDictionary<uint[], Func<object>>(new OidComparer());
            internal readonly List<string> Communities = new List<string>();
            /// <summary>
            /// Binding fails with a SocketException if something else already holds UDP 161 on
            /// loopback.
            /// </summary>
            private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 161));
            private readonly Thread _thread;

            internal Agent()
            {
                _thread = new Thread(Serve) { IsBackground = true };
                _thread.Start();
            }

            public void Dispose()
            {
                // Closing the socket makes the blocked Receive throw, which ends Serve. Join waits
                // at most one second.
                _udp.Close();
                _thread.Join(1000);
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint remote = null;
                        byte[] request = _udp.Receive(ref remote);
                        byte[] response = Answer(request);
                        _udp.Send(response, response.Length, remote);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (SocketException)
                {
                }
            }

            private byte[] Answer(byte[] request)
            {
                int p = 0;
                byte tag;
                // The outer SEQUENCE holds version, community and PDU in that order. Tag 0xA1 is
                // GetNextRequest.
                byte[] message = Read(request, ref p, out tag);
                p = 0;
                Read(message, ref p, out tag);                          // version
                byte[] community = Read(message, ref p, out tag);
                byte[] pdu = Read(message, ref p, out tag);
                bool next = tag == 0xA1;
                lock (Communities)
                {
                    Communities.Add(System.Text.Encoding.ASCII.GetString(community));
                }

                p = 0;
                // The PDU fields are request-id, error-status, error-index and then the
                // variable-binding list.
                byte[] requestId = Read(pdu, ref p, out tag);
                Read(pdu, ref p, out tag);
                Read(pdu, ref p, out tag);
                byte[] bindings = Read(pdu, ref p, out tag);

                var answers = new List<byte[]>();
                int errorIndex = 0;
                p = 0;
                while (p < bindings.Length)
                {
                    int q = 0;
                    byte[] binding = Read(bindings, ref p, out tag);
                    uint[] oid = DecodeOid(Read(binding, ref q, out tag));
                    // GetNext answers with the first key strictly greater than the OID asked for.
                    // Get needs an exact match, and the comparer compares contents rather than
                    // array references.
                    uint[] found = next
                        ? Objects.Keys.FirstOrDefault(k => new OidComparer().Compare(k, oid) > 0)
                        : (Objects.ContainsKey(oid) ? oid : null);
                    if (found == null)
                    {
                        // The error index is the 1-based position of the first binding that was
                        // not found. Bindings after it are not looked at.
                        errorIndex = answers.Count + 1;
                        break;
                    }
                    // GetNext replies name the OID that was found, not the one requested.
                    answers.Add(Tlv(0x30, Tlv(0x06, EncodeOid(found)).Concat(Tlv(0x02, Integer(Convert.ToInt32(Objects[found]())))).ToArray()));
                }

                byte[] body = errorIndex == 0
                    ? Tlv(0x02, requestId).Concat(Tlv(0x02, Integer(0))).Concat(Tlv(0x02, Integer(0))).Concat(Tlv(0x30, answers.SelectMany(a => a).ToArray())).ToArray()
                    : Tlv(0x02, requestId).Concat(Tlv(0x02, Integer(2))).Concat(Tlv(0x02, Integer(errorIndex))).Concat(Tlv(0x30, bindings)).ToArray();
                // Version 0 is SNMP v1, and tag 0xA2 is GetResponse.
                return Tlv(0x30, Tlv(0x02, Integer(0)).Concat(Tlv(0x04, community)).Concat(Tlv(0xA2, body)).ToArray());
            }

            /// <summary>
            /// BER length: below 0x80 it is the length itself. Otherwise the low 7 bits count the
            /// length bytes that follow, so 0x82 0x01 0x2C means 300.
            /// </summary>
            private static byte[] Read(byte[] data, ref int p, out byte tag)
            {
                tag = data[p++];
                int length = data[p++];
                if (length >= 0x80)
                {
                    int count = length & 0x7F;
                    length = 0;
                    for (int i = 0; i < count; i++)
                    {
                        length = (length << 8) | data[p++];
                    }
                }
                byte[] contents = data.Skip(p).Take(length).ToArray();
                p += length;
                return contents;
            }

            private static byte[] Tlv(byte tag, byte[] contents)
            {
                var header = new List<byte> { tag };
                // The long form always uses two length bytes, so contents are limited to 65535
                // bytes.
                if (contents.Length < 0x80)
                {
                    header.Add((byte)contents.Length);
                }
                else
                {
                    header.Add(0x82);
                    header.Add((byte)(contents.Length >> 8));
                    header.Add((byte)contents.Length);
                }
                return header.Concat(contents).ToArray();
            }

            private static byte[] Integer(int value)
            {
                // Reversed into the most-significant-first order BER uses.
                byte[] bytes = BitConverter.GetBytes(value).Reverse().ToArray();
                int skip = 0;
                // Leading 0x00 or 0xFF bytes that only repeat the sign are dropped, and at least
                // one byte is kept. 5 becomes 05, 200 becomes 00 C8, and -1 becomes FF.
                while (skip < 3 && ((bytes[skip] == 0 && bytes[skip + 1] < 0x80) || (bytes[skip] == 0xFF && bytes[skip + 1] >= 0x80)))
                {
                    skip++;
                }
                return bytes.Skip(skip).ToArray();
            }

            private static uint[] DecodeOid(byte[] contents)
            {
                var arcs = new List<uint>();
                uint value = 0;
                foreach (byte b in contents)
                {
                    // Arcs are base-128 groups, and a set high bit means more bytes follow. The
                    // first value packs two arcs as 40*x+y, so 43 becomes 1.3.
                    value = (value << 7) | (uint)(b & 0x7F);
                    if (b < 0x80)
                    {
                        if (arcs.Count == 0)
                        {
                            arcs.Add(value / 40);
                            arcs.Add(value % 40);
                        }
                        else
                        {
                            arcs.Add(value);
                        }
                        value = 0;
                    }
                }
                return arcs.ToArray();
            }

            private static byte[] EncodeOid(uint[] oid)
            {
                var bytes = new List<byte>();
                // 2699 is 21*128 + 11, which encodes as 0x95 0x0B.
                foreach (uint arc in new[] { oid[0] * 40 + oid[1] }.Concat(oid.Skip(2)))
                {
                    var group = new List<byte> { (byte)(arc & 0x7F) };
                    for (uint rest = arc >> 7; rest > 0; rest >>= 7)
                    {
                        group.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                    }
                    bytes.AddRange(group);
                }
                return bytes.ToArray();
            }
        }

        private sealed class OidComparer : IComparer<uint[]>
        {
            public int Compare(uint[] x, uint[] y)
            {
                for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
                {
                    if (x[i] != y[i])
                    {
                        return x[i].CompareTo(y[i]);
                    }
                }
                // On an equal prefix the shorter OID sorts first, so 1.3.6 comes before 1.3.6.1.
                return x.Length.CompareTo(y.Length);
            }
        }
    }
}
