/*
 * Drives one IPluginThread the way the message server would. Start hands it a configuration packet
 * with its id and a temporary folder unique to this harness, and Post delivers packets to it.
 * WaitFor and WaitForTest poll its outgoing queues until a packet matches or the time runs out.
 * Every packet they take out is appended to Seen, so later waits and assertions can search what
 * earlier waits already consumed. Dispose stops the worker, polls its status for up to ten
 * seconds, and then unloads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WeldadorMessageServer;

namespace Backend.Tests
{
    /// <summary>Plays the message server's part for a plug-in's IPluginThread class in a test.</summary>
    internal sealed class PluginHarness : IDisposable
    {
        public readonly IPluginThread Thread;
        public readonly string Id;
        /// <summary>
        /// A new GUID per harness keeps parallel or repeated runs apart; the same folder is passed
        /// as both the log path and the data path.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
        /// <summary>Every packet peeked so far, in order.</summary>
        public readonly List<Hashtable> Seen = new List<Hashtable>();

        public PluginHarness(IPluginThread thread, string id = "test")
        {
            Thread = thread;
            Id = id;
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Scripting plug-ins look for PluginInterface.dll beside the entry assembly, which a test
        /// runner's AppDomain lacks. Running the host stand-in's Main there (it only prints its
        /// usage) makes PluginHost.exe, beside PluginInterface.dll, the entry assembly.
        /// </summary>
        public static void SetEntryAssembly()
        {
            // The null check means nothing runs when an entry assembly already exists, so later
            // calls do nothing.
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginHost.exe"));
        }

        /// <summary>A packet from key/value pairs: Packet("PacketName", "MessageOut", "To", "+1555" …).</summary>
        public static Hashtable Packet(params string[] pairs)
        {
            Hashtable packet = new Hashtable();
            // Values are read two at a time; an odd trailing key is dropped, and a repeated key
            // keeps its last value. For example, Packet("A", "1", "B") gives only A=1.
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                packet[pairs[i]] = pairs[i + 1];
            return packet;
        }

        /// <summary>Starts the worker with its configuration XML, as the host does.</summary>
        public void Start(string configurationXml, string nameKey = "GatewayName", Hashtable extra = null)
        {
            // Entries from extra are copied in afterwards, so they add keys and overwrite any with
            // the same name. The tests use this to pass the global options.
            Hashtable table = Packet("Configuration", configurationXml, nameKey, Id, "LogFolderPath", Folder,
                "pluginDataPath", Folder, "InstallationPath", AppDomain.CurrentDomain.BaseDirectory);
            if (extra != null)
                foreach (DictionaryEntry entry in extra)
                    table[entry.Key] = entry.Value;
            Thread.Start(Id, table);
        }

        public void Post(params Hashtable[] packets)
        {
            // All packets go to the thread in a single list call, in argument order.
            Thread.PostMessageList(Id, new ArrayList(packets));
        }

        /// <summary>Peeks until a packet matches, or fails after the timeout.</summary>
        public Hashtable WaitFor(Func<Hashtable, bool> match, int timeoutMs = 15000)
        {
            // Packets kept by an earlier wait are checked first, so a match that was already
            // peeked returns at once without polling.
            foreach (Hashtable old in Seen)
                if (match(old))
                    return old;
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                ArrayList list = Thread.PeekMessageList(Id, 100);
                if (list != null)
                {
                    // Every packet of the list is kept, also those after the match.
                    Hashtable found = null;
                    foreach (Hashtable packet in list)
                    {
                        // Each packet is shallow-cloned, so the copy kept in Seen is a different
                        // Hashtable from the one the thread handed out.
                        Hashtable copy = (Hashtable)packet.Clone();
                        Seen.Add(copy);
                        if (found == null && match(copy))
                            found = copy;
                    }
                    if (found != null)
                        return found;
                }
                else
                    System.Threading.Thread.Sleep(50);
            }
            // The message lists every packet seen so far, which shows what did arrive.
            throw new TimeoutException("no matching packet; seen: " + Describe());
        }

        public Hashtable WaitFor(string packetName, int timeoutMs = 15000)
        {
            return WaitFor(p => (p["PacketName"] as string) == packetName, timeoutMs);
        }

        /// <summary>Peeks the test run until a packet matches.</summary>
        public Hashtable WaitForTest(Func<Hashtable, bool> match, int timeoutMs = 15000)
        {
            // Unlike WaitFor, earlier entries in Seen are not searched and packets are kept
            // without cloning.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                ArrayList list = Thread.PeekTestMessageList(100);
                if (list == null)
                {
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                // first marks where this batch starts in Seen, so only new packets are matched. A
                // second wait therefore fails when the test run sends nothing further.
                int first = Seen.Count;
                foreach (Hashtable packet in list)
                    Seen.Add(packet);
                for (int i = first; i < Seen.Count; i++)
                    if (match(Seen[i]))
                        return Seen[i];
            }
            throw new TimeoutException("no matching test packet; seen: " + Describe());
        }

        /// <summary>
        /// Each packet becomes one line of key=value pairs joined by "; ", in the Hashtable's own
        /// enumeration order.
        /// </summary>
        public string Describe()
        {
            List<string> lines = new List<string>();
            foreach (Hashtable packet in Seen)
            {
                List<string> pairs = new List<string>();
                foreach (DictionaryEntry entry in packet)
                    pairs.Add(entry.Key + "=" + entry.Value);
                lines.Add(string.Join("; ", pairs));
            }
            return string.Join(Environment.NewLine, lines);
        }

        public void Dispose()
        {
            // A failing Stop is swallowed so that the status poll and Unload still run.
            try { Thread.Stop(Id); } catch (Exception) { }
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end)
            {
                Hashtable status = Thread.GetStatus(Id);
                // A null status, or any Status text containing "stop" in any letter case, ends the
                // wait. After ten seconds Unload is called anyway.
                if (status == null || ((status["Status"] as string) ?? "").ToLower().Contains("stop"))
                    break;
                System.Threading.Thread.Sleep(100);
            }
            try { Thread.Unload(Id); } catch (Exception) { }
        }
    }
}
