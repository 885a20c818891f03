// Stand-in for the message server that loads the plug-ins. The server is not in the repository, and
// 001_A's loader runs on hidden strings, so this plain host plays its part and no more: it loads each
// plug-in assembly from its own folder, starts its IPluginThread class with the keys the plug-ins read,
// prints every packet and relays messages between connectors and gateways. It passes no licence.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using WeldadorMessageServer;

namespace PluginHost
{
    internal static class Program
    {
        /// <summary>One started gateway or connector.</summary>
        internal sealed class Instance
        {
            public string Id, Kind, Folder, Configuration;
            public IPluginThread Plugin;
        }

        /// <summary>A connector's message handed to a gateway, kept to route its results back.</summary>
        private sealed class Record
        {
            public string ConnectorId;
            public Hashtable MessageOut;
        }

        private static readonly string binFolder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly Dictionary<string, IPluginThread> threads = new Dictionary<string, IPluginThread>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<Instance> instances = new List<Instance>();
        private static readonly Dictionary<string, Record> records = new Dictionary<string, Record>();
        private static readonly Dictionary<string, Record> recordsByMessageId = new Dictionary<string, Record>();
        private static readonly Queue<string> input = new Queue<string>();
        /// <summary>The server's global options ("--option Key=Value", never LicenseInfo), handed to every plug-in started after them.</summary>
        private static readonly Hashtable globalOptions = new Hashtable();
        private static int lastRecordId;
        private static IPluginThread testPlugin;
        private static Action<Hashtable> testReply;
        private static UserInterfaceWindow window;
        private static bool quit;

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: PluginHost.exe [--option <Key>=<Value>] ... <Assembly>.dll=<id>[:<configuration.xml>] ... [--ui <Assembly>.dll]");
                Console.WriteLine(Help);
                return 1;
            }
            string userInterfaceAssembly = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--ui" && i + 1 < args.Length)
                    userInterfaceAssembly = args[++i];
                else if (args[i] == "--option" && i + 1 < args.Length && args[i + 1].IndexOf('=') > 0)
                {
                    string option = args[++i];
                    string key = option.Substring(0, option.IndexOf('='));
                    if (string.Equals(key.Trim(), "LicenseInfo", StringComparison.OrdinalIgnoreCase))
                        Console.Error.WriteLine("PluginHost hands no licence: --option " + key + " is left out");
                    else
                        globalOptions[key] = option.Substring(option.IndexOf('=') + 1);
                }
                else
                    StartInstance(args[i]);
            }
            new Thread(ReadInput) { IsBackground = true }.Start();
            if (userInterfaceAssembly != null)
            {
                window = new UserInterfaceWindow((IPluginUserInterface)Create(userInterfaceAssembly, typeof(IPluginUserInterface)), GetThread(userInterfaceAssembly));
                Application.Run(window);
            }
            else
            {
                while (!quit)
                {
                    Tick();
                    Thread.Sleep(100);
                }
            }
            foreach (Instance instance in instances)
                instance.Plugin.Unload(instance.Id);
            return 0;
        }

        private const string Help = "commands: post <id> key=value;... | status <id> | test <Assembly>.dll key=value;... | stop <id> | quit";

        private static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lock (input)
                    input.Enqueue(line);
        }

        /// <summary>Creates the assembly's public class that implements the interface, as the server's loader does.</summary>
        private static object Create(string assemblyName, Type interfaceType)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(binFolder, assemblyName));
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex)
            {
                List<string> messages = new List<string>();
                foreach (Exception loaderException in ex.LoaderExceptions)
                    messages.Add(loaderException.Message);
                throw new InvalidOperationException(assemblyName + ": " + string.Join(" ", messages));
            }
            foreach (Type type in types)
                if (type.IsPublic && !type.IsAbstract && type.GetInterface(interfaceType.Name, true) != null)
                    return assembly.CreateInstance(type.FullName);
            throw new InvalidOperationException(assemblyName + " has no public " + interfaceType.Name + " class");
        }

        /// <summary>One IPluginThread object per assembly; it keeps a worker per id.</summary>
        private static IPluginThread GetThread(string assemblyName)
        {
            IPluginThread plugin;
            if (!threads.TryGetValue(assemblyName, out plugin))
            {
                plugin = (IPluginThread)Create(assemblyName, typeof(IPluginThread));
                threads[assemblyName] = plugin;
            }
            return plugin;
        }

        /// <summary>Starts "Assembly.dll=id[:configuration.xml]" with the keys the plug-ins read from the server.</summary>
        private static void StartInstance(string argument)
        {
            int equals = argument.IndexOf('=');
            if (equals < 0)
                throw new ArgumentException("expected <Assembly>.dll=<id>[:<configuration.xml>], got " + argument);
            string assemblyName = argument.Substring(0, equals);
            string rest = argument.Substring(equals + 1);
            int colon = rest.IndexOf(':');
            Instance instance = new Instance();
            instance.Id = colon < 0 ? rest : rest.Substring(0, colon);
            instance.Configuration = colon < 0 ? "" : File.ReadAllText(rest.Substring(colon + 1));
            instance.Plugin = GetThread(assemblyName);
            XmlDocument manifest = new XmlDocument();
            manifest.LoadXml(instance.Plugin.Manifest);
            instance.Kind = manifest.SelectSingleNode("//PluginType").InnerText;
            instance.Folder = Path.Combine(Path.GetTempPath(), "PluginHost", instance.Id);
            Directory.CreateDirectory(Path.Combine(instance.Folder, "Logs"));

            Hashtable configuration = (Hashtable)globalOptions.Clone();
            configuration["Configuration"] = instance.Configuration;
            configuration[instance.Kind + "Name"] = instance.Id;
            configuration["LogFolderPath"] = Path.Combine(instance.Folder, "Logs");
            configuration["pluginDataPath"] = instance.Folder;
            configuration["InstallationPath"] = binFolder;
            Console.WriteLine(instance.Id + " starting " + assemblyName + " (" + instance.Kind + "), data in " + instance.Folder);
            instances.Add(instance);
            instance.Plugin.Start(instance.Id, configuration);
        }

        internal static Instance Find(string id)
        {
            Instance instance = instances.Find(i => i.Id == id);
            if (instance == null)
                throw new ArgumentException("no instance " + id);
            return instance;
        }

        /// <summary>Reads one standard-input line's commands and peeks every instance; called every 100 ms.</summary>
        internal static void Tick()
        {
            while (true)
            {
                string line;
                lock (input)
                {
                    if (input.Count == 0)
                        break;
                    line = input.Dequeue();
                }
                try { Command(line); }
                catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
            }
            foreach (Instance instance in instances.ToArray())
            {
                try
                {
                    ArrayList list = instance.Plugin.PeekMessageList(instance.Id, 100);
                    if (list != null)
                        foreach (Hashtable packet in list)
                        {
                            Print(instance.Id, packet);
                            Relay(instance, (Hashtable)packet.Clone());
                        }
                }
                catch (Exception ex) { Console.WriteLine(instance.Id + " error: " + ex); }
            }
            if (testPlugin != null)
            {
                ArrayList list = testPlugin.PeekTestMessageList(100);
                if (list != null)
                    foreach (Hashtable packet in list)
                    {
                        Print("test", packet);
                        if (testReply != null)
                            testReply(packet);
                        if (packet.ContainsKey("CommandResult"))
                        {
                            testPlugin.UnloadTest();
                            testPlugin = null;
                            break;
                        }
                    }
            }
        }

        private static void Command(string line)
        {
            string[] words = line.Trim().Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "";
            if (verb == "post" && words.Length == 3)
            {
                Instance instance = Find(words[1]);
                instance.Plugin.PostMessageList(instance.Id, new ArrayList { Parse(words[2]) });
            }
            else if (verb == "status" && words.Length == 2)
                Print(words[1] + " status", Find(words[1]).Plugin.GetStatus(words[1]));
            else if (verb == "test" && words.Length >= 2)
                StartTest(GetThread(words[1]), Parse(words.Length == 3 ? words[2] : ""), null);
            else if (verb == "stop" && words.Length == 2)
                Find(words[1]).Plugin.Stop(words[1]);
            else if (verb == "quit")
            {
                quit = true;
                if (window != null)
                    window.Close();
            }
            else if (verb != "")
                Console.WriteLine(Help);
        }

        /// <summary>"key=value;key=value" as a packet.</summary>
        private static Hashtable Parse(string text)
        {
            Hashtable packet = new Hashtable();
            foreach (string pair in text.Split(';'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                    packet[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1);
            }
            return packet;
        }

        /// <summary>Runs one test; its packets are printed and handed to reply.</summary>
        internal static void StartTest(IPluginThread plugin, Hashtable command, Action<Hashtable> reply)
        {
            if (testPlugin != null)
                testPlugin.UnloadTest();
            plugin.UnloadTest();
            testPlugin = plugin;
            testReply = reply;
            plugin.StartTest(command);
        }

        /// <summary>Prints a packet on one line: "id PacketName=…; key=value; …".</summary>
        internal static void Print(string id, Hashtable packet)
        {
            if (packet == null)
            {
                Console.WriteLine(id + " (none)");
                return;
            }
            List<string> keys = new List<string>();
            foreach (object key in packet.Keys)
                keys.Add(key.ToString());
            keys.Sort((a, b) => a == b ? 0 : a == "PacketName" ? -1 : b == "PacketName" ? 1 : string.CompareOrdinal(a, b));
            List<string> pairs = new List<string>();
            foreach (string key in keys)
                pairs.Add(key + "=" + Convert.ToString(packet[key]).Replace("\r", "").Replace("\n", "\\n"));
            Console.WriteLine(id + " " + string.Join("; ", pairs));
        }

        private static string Value(Hashtable packet, string key)
        {
            return (packet[key] as string) ?? "";
        }

        /// <summary>Routes a packet as the server does.</summary>
        private static void Relay(Instance source, Hashtable packet)
        {
            string name = Value(packet, "PacketName");
            if (source.Kind == "Connector" && name == "MessageOut")
            {
                if (Value(packet, "Accounting") == "execute-server-command")
                    Console.WriteLine(source.Id + " server command, routed nowhere");
                else
                    SendToGateway(instances.Find(i => i.Kind == "Gateway"), packet, source.Id);
            }
            else if (source.Kind == "Gateway" && (name == "MessageOutResult" || name == "MessageOutResultUpdate"))
            {
                Record record;
                if (!records.TryGetValue(Value(packet, "RecordId"), out record))
                    recordsByMessageId.TryGetValue(Value(packet, "MessageId"), out record);
                if (record != null && name == "MessageOutResult" && Value(packet, "MessageId") != "")
                    recordsByMessageId[Value(packet, "MessageId")] = record;
                string connectorId = Value(packet, "ConnectorId") != "" ? Value(packet, "ConnectorId") : record == null ? "" : record.ConnectorId;
                Instance connector = instances.Find(i => i.Kind == "Connector" && i.Id == connectorId);
                if (connector == null)
                    return;
                packet["GatewayId"] = source.Id;
                packet["GatewayName"] = source.Id;
                packet["ConnectorId"] = connectorId;
                if (record != null)
                    foreach (string key in new string[] { "To", "From", "Message", "MessageGuid", "MessageInfo", "UserId", "UserInfo", "Accounting" })
                        if (Value(packet, key) == "")
                            packet[key] = Value(record.MessageOut, key);
                connector.Plugin.PostMessageList(connector.Id, new ArrayList { packet });
            }
            else if (source.Kind == "Gateway" && name == "MessageIn")
            {
                packet["GatewayId"] = source.Id;
                packet["GatewayName"] = source.Id;
                foreach (Instance connector in instances.FindAll(i => i.Kind == "Connector"))
                    connector.Plugin.PostMessageList(connector.Id, new ArrayList { packet.Clone() });
            }
            if (window != null)
                window.Show(source, packet);
        }

        /// <summary>Hands a message to a gateway under a new record id, remembering the connector it came from.</summary>
        internal static void SendToGateway(Instance gateway, Hashtable message, string connectorId)
        {
            if (gateway == null)
            {
                Console.WriteLine("no gateway started: message not sent");
                return;
            }
            string recordId = (++lastRecordId).ToString();
            records[recordId] = new Record { ConnectorId = connectorId, MessageOut = message };
            Hashtable packet = (Hashtable)message.Clone();
            packet["PacketName"] = "MessageOut";
            packet["RecordId"] = recordId;
            packet["ConnectorName"] = connectorId;
            gateway.Plugin.PostMessageList(gateway.Id, new ArrayList { packet });
        }
    }
}
