/*
 * Keeps the server's in-memory model of gateways, connectors and their routes, and converts it,
 * the general settings, the license and the status to and from XML. It also drives the plugins
 * that run each item. Plugin assemblies load in the constructor and are then filtered by the
 * license into thread plugins and user-interface plugins. StartGateways and StartConnectors pair
 * each enabled item with the thread plugin whose code equals its type and record it in a running
 * list; every later command, setting, message fetch and stop reaches only items in those lists, so
 * the license and plugin lists must be loaded before anything starts. Messages from connectors
 * pass through RouteMessage, which picks primary and backup gateways from the connector's routes,
 * filters and alarm state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace A {
/// <summary>
/// Gateways and Connectors hold the configured items, in name order after SetConfigurationXml. The
/// private running lists hold only items that were started and not yet stopped, and most plugin
/// calls search those running lists by id.
/// </summary>
public class CD {
	/// <summary>
	/// Receives errors through host.A and plugin events through host.B. Many methods test it for
	/// null and call Q.A instead; some call it directly.
	/// </summary>
	private TD host;
	/// <summary>
	/// Highest gateway id handed out so far. It is read from and written to the configuration XML,
	/// so GenerateGatewayId never returns an id used before, even after that gateway was deleted.
	/// </summary>
	public int LastGatewayId;
	/// <summary>
	/// Same role as LastGatewayId, kept by GenerateConnectorId.
	/// </summary>
	public int LastConnectorId;
	/// <summary>
	/// Type code of the plugin whose record read is open, or null when none is open. The gateway
	/// and connector read sequences share this one field, so only one read of either kind can be
	/// open at a time.
	/// </summary>
	private string readId;
	private string startupPath = "";
	private string pluginPath = "";
	private string dataPath = "";
	private string userDataPath = "";
	private string logPath = "";
	private string serverName = "";
	/// <summary>
	/// Thread plugins of each kind, after license filtering. StartConnectors and StartGateways look
	/// up an item's type here by Code.
	/// </summary>
	private ArrayList connectorThreads = new ArrayList();
	private ArrayList gatewayThreads = new ArrayList();
	/// <summary>
	/// User-interface plugins, held apart from the thread plugins. CreateInstances makes new
	/// objects on each call, so a type's user-interface object is never its thread object.
	/// </summary>
	private ArrayList connectorInterfaces = new ArrayList();
	private ArrayList gatewayInterfaces = new ArrayList();
	/// <summary>
	/// Configured connectors. Each one carries its own route list of Gateway entries that hold only
	/// routing fields.
	/// </summary>
	public ArrayList Connectors = new ArrayList();
	public ArrayList Gateways = new ArrayList();
	/// <summary>
	/// Last XML given to SetConfigurationXml. It is resent to each connector when it starts.
	/// </summary>
	private string gatewaysXml = "";
	public GeneralSettings Settings = new GeneralSettings();
	/// <summary>
	/// Trimmed settings XML from SetSettingsXml, resent to each connector when it starts.
	/// </summary>
	public string SettingsXml = "";
	public CounterArrays Counters = new CounterArrays();
	/// <summary>
	/// Handed to plugins both in their start settings and as a setting command.
	/// </summary>
	private string connectionString = "";
	public ServerStatus Status = new ServerStatus();
	/// <summary>
	/// One GatewayInstance per started gateway. SendMessageToGateway rotates the order, and only
	/// StopGateways removes entries.
	/// </summary>
	private ArrayList runningGateways = new ArrayList();
	/// <summary>
	/// Gateway ids that have received a control from GetGatewayUserInterface, with at most one
	/// entry per id.
	/// </summary>
	private ArrayList gatewayInterfaceInstances = new ArrayList();
	/// <summary>
	/// Messages fetched from gateway plugins but not yet handed out. StopGateways drains stopping
	/// gateways into it, so GetGatewayMessages still returns those messages later.
	/// </summary>
	private ArrayList gatewayMessages = new ArrayList();
	/// <summary>
	/// Last alarm state reported per gateway id by CheckGatewayAlarms, so each change is reported
	/// once. Entries are added when a gateway is first seen and never removed.
	/// </summary>
	private Dictionary<string, bool> gatewayAlarms = new Dictionary<string, bool>();
	private ArrayList runningConnectors = new ArrayList();
	private ArrayList connectorInterfaceInstances = new ArrayList();
	/// <summary>
	/// Same role as gatewayMessages, for connectors.
	/// </summary>
	private ArrayList connectorMessages = new ArrayList();
	public LicenseInfo License = new LicenseInfo();
	/// <summary>
	/// Loaded plugin assemblies keyed by lower-case file name. A name already loaded from disk
	/// stops the embedded resource of the same name from loading.
	/// </summary>
	private Dictionary<string, Assembly> pluginAssemblies = new Dictionary<string, Assembly>();
	/// <summary>
	/// Last message shown through Q.A by CreateUserInterfacePlugins when there is no host, so the
	/// same error is not shown twice in a row.
	/// </summary>
	private string lastPluginError = "";

	/// <summary>
	/// Stores the paths and loads every plugin assembly at once; the plugins themselves are only
	/// instantiated later by the Load methods. LoadPluginAssemblies does not catch an error that
	/// occurs while listing pluginPath, so such an error leaves this constructor.
	/// </summary>
	public CD(TD host, string serverName, string startupPath, string pluginPath, string dataPath, string userDataPath, string logPath) {
		this.host = host;
		this.startupPath = startupPath;
		this.serverName = serverName;
		this.pluginPath = pluginPath;
		this.dataPath = dataPath;
		this.userDataPath = userDataPath;
		this.logPath = logPath;
		Settings.DataPath = dataPath;
		LoadPluginAssemblies();
	}

	/// <summary>
	/// The console's form: the program's folder is taken from its version information.
	/// </summary>
	public CD(TD host, string serverName, System.Diagnostics.FileVersionInfo version, string pluginPath, string dataPath, string userDataPath, string logPath)
		: this(host, serverName, Path.GetDirectoryName(version.FileName), pluginPath, dataPath, userDataPath, logPath) {
	}

	/// <summary>
	/// Every XML string in this class is read through this helper. With XmlResolver set to null,
	/// the reader does not fetch external entities or DTDs named in the text.
	/// </summary>
	private static XmlTextReader CreateXmlReader(string xml) {
		XmlTextReader reader = new XmlTextReader(new StringReader(xml));
		reader.XmlResolver = null;
		return reader;
	}

	/// <summary>
	/// Returns true when more than timeout has passed since lastTime; the comparison is strict.
	/// Example: with lastTime 10:00 and a 5-minute timeout, 10:06 gives true and exactly 10:05
	/// gives false. A lastTime in the future gives a negative span, so the result is false and
	/// lastTime is reset to now through ref. The callers here pass a local copy, so the reset
	/// reaches no further than their variable.
	/// </summary>
	protected bool IsTimedOut(ref DateTime lastTime, TimeSpan timeout) {
		bool timedOut = false;
		DateTime now = DateTime.Now;
		if (now.Subtract(lastTime) > timeout) {
			timedOut = true;
		}
		DateTime current = DateTime.Now;
		if (current.Subtract(lastTime) < new TimeSpan(0, 0, 0)) {
			lastTime = DateTime.Now;
		}
		return timedOut;
	}

	public string GetConfigurationXml() {
		StringWriter stringWriter;
		XmlTextWriter writer;
		XmlReader reader;
		Connector connector;
		Gateway gateway;
		long ticks;
		int index, routeIndex;
		// ticks starts at the current time, so if License.Expiry cannot be parsed below, the date
		// written is today's.
		DateTime now = DateTime.Now;
		ticks = now.Ticks;
		stringWriter = new StringWriter();
		writer = new XmlTextWriter(stringWriter);
		writer.Formatting = Formatting.Indented;
		// Every XML document this class writes opens with the same processing instruction.
		writer.WriteProcessingInstruction(IG.A(2020), IG.A(2027));
		writer.WriteComment(IG.A(50695));
		writer.WriteStartElement(IG.A(50845));
		writer.WriteElementString(IG.A(50878), License.ProductName);
		writer.WriteElementString(IG.A(50899), Status.Title);
		writer.WriteElementString(IG.A(50926), Status.Text);
		writer.WriteElementString(IG.A(50955), Status.ErrorTitle);
		writer.WriteElementString(IG.A(50984), Status.ErrorText);
		writer.WriteElementString(IG.A(51011), Status.ErrorDetails);
		// One element per plugin file, as LoadPluginAssemblies recorded it.
		foreach (string pluginVersion in Status.PluginVersions) {
			writer.WriteElementString(IG.A(51042), pluginVersion);
		}
		writer.WriteElementString(IG.A(51055), License.Edition);
		writer.WriteElementString(IG.A(51094), License.Organization);
		writer.WriteElementString(IG.A(51117), License.Name);
		writer.WriteElementString(IG.A(51154), License.Email);
		// The maximum is written in three forms. Exactly 1 becomes the IG.A(45242) text, and
		// int.MaxValue (stored by SetLicenseXml for -1) becomes the IG.A(51238) text. Any other
		// value is written as its number, so 5 becomes "5" and an unset 0 becomes "0".
		if (License.MaxGateways == 1) {
			writer.WriteElementString(IG.A(51193), IG.A(45242));
		} else if (License.MaxGateways != int.MaxValue) {
			writer.WriteElementString(IG.A(51193), License.MaxGateways.ToString());
		} else {
			writer.WriteElementString(IG.A(51193), IG.A(51238));
		}
		if (License.MaxConnectors == 1) {
			writer.WriteElementString(IG.A(51257), IG.A(45242));
		} else if (License.MaxConnectors != int.MaxValue) {
			writer.WriteElementString(IG.A(51257), License.MaxConnectors.ToString());
		} else {
			writer.WriteElementString(IG.A(51257), IG.A(51238));
		}
		// An evaluation license writes a fixed text in place of the edition.
		if (License.Type == LicenseType.Evaluation) {
			writer.WriteElementString(IG.A(51306), IG.A(51341));
		} else {
			writer.WriteElementString(IG.A(51306), License.Edition);
		}
		string expiry = License.Expiry;
		DateTime maxDate = DateTime.MaxValue;
		long maxTicks = maxDate.Ticks;
		// The LicenseInfo constructor sets Expiry to the tick count of DateTime.MaxValue as text,
		// so an untouched expiry takes this branch.
		if (expiry == maxTicks.ToString()) {
			writer.WriteElementString(IG.A(51410), IG.A(51439));
		} else {
			DateTime current = DateTime.Now;
			long currentTicks = current.Ticks;
			// The tick counts are compared as text. For two 18-digit counts, which present-day
			// dates give, that matches numeric order: a later expiry writes its formatted date and
			// an earlier one writes the IG.A(51505) text.
			if (string.Compare(currentTicks.ToString(), License.Expiry) < 0) {
				try {
					ticks = long.Parse(License.Expiry);
				} catch {
				}
				DateTime expiryDate = new DateTime(ticks);
				writer.WriteElementString(IG.A(51410), IG.A(51478) + expiryDate.ToString(Settings.DateFormat));
			} else {
				writer.WriteElementString(IG.A(51410), IG.A(51505));
			}
		}
		writer.WriteElementString(IG.A(51592), LastGatewayId.ToString());
		writer.WriteElementString(IG.A(51619), LastConnectorId.ToString());
		// Each gateway has its name, type and id as attributes and its flags and description as
		// child elements, the layout SetConfigurationXml parses.
		writer.WriteStartElement(IG.A(51650));
		index = 0;
		while (index < Gateways.Count) {
			gateway = (Gateway)Gateways[index];
			writer.WriteStartElement(IG.A(51667));
			writer.WriteAttributeString(IG.A(3531), gateway.Name);
			writer.WriteAttributeString(IG.A(51682), gateway.Type);
			writer.WriteAttributeString(IG.A(3526), gateway.Id);
			writer.WriteElementString(IG.A(51703), gateway.Enabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(51718), gateway.SendEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(51741), gateway.ReceiveEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(51770), gateway.Description);
			// gateway.Settings must be well-formed XML. WriteNode copies its nodes into the
			// output, and malformed text makes the reader throw out of this method.
			reader = CreateXmlReader(gateway.Settings);
			writer.WriteNode(reader, false);
			writer.WriteEndElement();
			index++;
		}
		writer.WriteEndElement();
		writer.WriteStartElement(IG.A(51793));
		index = 0;
		while (index < Connectors.Count) {
			connector = (Connector)Connectors[index];
			writer.WriteStartElement(IG.A(51814));
			writer.WriteAttributeString(IG.A(3531), connector.Name);
			writer.WriteAttributeString(IG.A(51682), connector.Type);
			writer.WriteAttributeString(IG.A(3526), connector.Id);
			writer.WriteElementString(IG.A(51703), connector.Enabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(51718), connector.SendEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(51741), connector.ReceiveEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(51770), connector.Description);
			writer.WriteElementString(IG.A(30439), connector.DefaultValidity.ToString());
			writer.WriteElementString(IG.A(30478), connector.DefaultPriority.ToString());
			// Route list: one element per entry in connector.Gateways. It reuses the gateway
			// element name but holds only the id and routing attributes; Usage and FilterType are
			// written as ints, so Backup becomes 2 and FromAddress becomes 3.
			writer.WriteStartElement(IG.A(12947));
			routeIndex = 0;
			while (routeIndex < connector.Gateways.Count) {
				gateway = (Gateway)connector.Gateways[routeIndex];
				writer.WriteStartElement(IG.A(51667));
				writer.WriteAttributeString(IG.A(3526), gateway.Id);
				writer.WriteAttributeString(IG.A(51833), gateway.SendEnabled ? IG.A(45242) : IG.A(21908));
				writer.WriteAttributeString(IG.A(51842), gateway.ReceiveEnabled ? IG.A(45242) : IG.A(21908));
				int usage = (int)gateway.Usage;
				writer.WriteAttributeString(IG.A(51857), usage.ToString());
				writer.WriteAttributeString(IG.A(51876), gateway.Priority.ToString());
				writer.WriteAttributeString(IG.A(51907), gateway.FilterEnabled ? IG.A(45242) : IG.A(21908));
				writer.WriteAttributeString(IG.A(51956), gateway.Filter);
				int filterType = (int)gateway.FilterType;
				writer.WriteAttributeString(IG.A(51991), filterType.ToString());
				writer.WriteEndElement();
				routeIndex++;
			}
			writer.WriteEndElement();
			reader = CreateXmlReader(connector.Settings);
			writer.WriteNode(reader, false);
			writer.WriteEndElement();
			index++;
		}
		writer.WriteEndElement();
		writer.Close();
		return stringWriter.ToString();
	}

	/// <summary>
	/// Replaces Gateways and Connectors with the items in xml and restores the two id counters. The
	/// raw xml is stored and sent to running connectors before any parsing, so they receive it even
	/// if parsing fails. Each item element is cut out with ReadOuterXml and parsed by a second
	/// reader. ReadOuterXml also moves the outer reader past the whole element, so route entries
	/// inside a connector never look like top-level gateways. Any exception ends the parse and goes
	/// to host.A.
	/// </summary>
	public void SetConfigurationXml(string xml) {
		try {
			gatewaysXml = xml;
			SendSettingToConnectors(IG.A(52026), gatewaysXml);
			// Cleared before parsing, so if parsing fails the lists hold only the items added
			// before the error.
			Gateways.Clear();
			Connectors.Clear();
			Gateway gateway;
			Connector connector;
			XmlTextReader reader = CreateXmlReader(xml);
			while (reader.Read()) {
				if (reader.Name == IG.A(51592)) {
					try {
						// Counter text that cannot be parsed leaves the previous value.
						LastGatewayId = int.Parse(reader.ReadString());
					} catch {
					}
				}
				if (reader.Name == IG.A(51619)) {
					try {
						LastConnectorId = int.Parse(reader.ReadString());
					} catch {
					}
				}
				XmlTextReader itemReader;
				int depth;
				// Top-level gateway element. The route entries inside a connector use the same
				// name but are consumed by the connector's ReadOuterXml.
				if (reader.Name == IG.A(51667)) {
					gateway = new Gateway();
					gateway.Xml = reader.ReadOuterXml();
					itemReader = CreateXmlReader(gateway.Xml);
					while (itemReader.Read()) {
						if (itemReader.Name == IG.A(51667)) {
							gateway.Name = itemReader.GetAttribute(IG.A(3531));
							gateway.Type = itemReader.GetAttribute(IG.A(51682));
							gateway.Id = itemReader.GetAttribute(IG.A(3526));
							// depth marks the gateway element. Reading continues until a node at
							// that depth appears again, which is the element's end tag.
							depth = itemReader.Depth;
							itemReader.Read();
							while (itemReader.Depth != depth) {
								if (itemReader.Name == IG.A(51770)) {
									gateway.Description = itemReader.ReadString();
								}
								if (itemReader.Name == IG.A(51703)) {
									gateway.Enabled = itemReader.ReadString() == IG.A(45242);
								}
								if (itemReader.Name == IG.A(51718)) {
									gateway.SendEnabled = itemReader.ReadString() == IG.A(45242);
								}
								if (itemReader.Name == IG.A(51741)) {
									gateway.ReceiveEnabled = itemReader.ReadString() == IG.A(45242);
								}
								// The settings element can have one of three names. Two of them
								// also set the gateway type to that name, overriding the type
								// attribute read above.
								if (itemReader.Name == IG.A(52067) || (itemReader.Name == IG.A(52090) || itemReader.Name == IG.A(52119))) {
									if (itemReader.Name == IG.A(52090)) {
										gateway.Type = IG.A(52090);
									}
									if (itemReader.Name == IG.A(52119)) {
										gateway.Type = IG.A(52119);
									}
									gateway.Settings = itemReader.ReadOuterXml();
								}
								itemReader.Read();
							}
						}
					}
					Gateways.Add(gateway);
				}
				// Connector elements are parsed the same way, adding default validity, default
				// priority and a nested route list.
				if (reader.Name == IG.A(51814)) {
					connector = new Connector();
					connector.Xml = reader.ReadOuterXml();
					itemReader = CreateXmlReader(connector.Xml);
					while (itemReader.Read()) {
						if (itemReader.Name == IG.A(51814)) {
							connector.Name = itemReader.GetAttribute(IG.A(3531));
							connector.Type = itemReader.GetAttribute(IG.A(51682));
							connector.Id = itemReader.GetAttribute(IG.A(3526));
							depth = itemReader.Depth;
							itemReader.Read();
							while (itemReader.Depth != depth) {
								if (itemReader.Name == IG.A(51703)) {
									connector.Enabled = itemReader.ReadString() == IG.A(45242);
								}
								if (itemReader.Name == IG.A(51718)) {
									connector.SendEnabled = itemReader.ReadString() == IG.A(45242);
								}
								if (itemReader.Name == IG.A(51741)) {
									connector.ReceiveEnabled = itemReader.ReadString() == IG.A(45242);
								}
								if (itemReader.Name == IG.A(51770)) {
									connector.Description = itemReader.ReadString();
								}
								if (itemReader.Name == IG.A(30439)) {
									// ReadElementContentAsLong throws on non-numeric text, which
									// ends the whole parse through the outer catch.
									connector.DefaultValidity = itemReader.ReadElementContentAsLong();
								}
								if (itemReader.Name == IG.A(30478)) {
									connector.DefaultPriority = itemReader.ReadElementContentAsLong();
								}
								if (itemReader.Name == IG.A(12947)) {
									// Each route element becomes a Gateway that holds only routing
									// fields; its name, type and Enabled keep their defaults.
									connector.Gateways.Clear();
									int routesDepth = itemReader.Depth;
									itemReader.Read();
									while (itemReader.Depth != routesDepth) {
										if (itemReader.Name == IG.A(51667)) {
											gateway = new Gateway();
											gateway.Id = itemReader.GetAttribute(IG.A(3526));
											gateway.SendEnabled = itemReader.GetAttribute(IG.A(51833)) == IG.A(45242);
											gateway.ReceiveEnabled = itemReader.GetAttribute(IG.A(51842)) == IG.A(45242);
											gateway.FilterEnabled = itemReader.GetAttribute(IG.A(51907)) == IG.A(45242);
											gateway.Filter = itemReader.GetAttribute(IG.A(51956));
											string filterType = itemReader.GetAttribute(IG.A(51991));
											// A missing filter type attribute means MessageType.
											// An unparsable one keeps the field default,
											// ToAddress.
											if (filterType == null) {
												gateway.FilterType = GatewayFilterType.MessageType;
											} else {
												try {
													gateway.FilterType = (GatewayFilterType)Enum.ToObject(typeof(GatewayFilterType), long.Parse(itemReader.GetAttribute(IG.A(51991))));
												} catch {
												}
											}
											// A missing or bad usage or priority is passed to
											// host.A and falls back to Primary and 3, so the route
											// still loads.
											try {
												gateway.Usage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), long.Parse(itemReader.GetAttribute(IG.A(51857))));
											} catch (Exception ex) {
												host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
												gateway.Usage = GatewaySendUsage.Primary;
											}
											try {
												gateway.Priority = long.Parse(itemReader.GetAttribute(IG.A(51876)));
											} catch (Exception ex) {
												host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
												gateway.Priority = 3L;
											}
											connector.Gateways.Add(gateway);
										}
										itemReader.Read();
									}
								}
								// As with gateways, one of the two settings names also becomes the
								// connector type.
								if (itemReader.Name == IG.A(52154) || itemReader.Name == IG.A(52181)) {
									if (itemReader.Name == IG.A(52181)) {
										connector.Type = IG.A(52181);
									}
									connector.Settings = itemReader.ReadOuterXml();
								}
								itemReader.Read();
							}
						}
					}
					Connectors.Add(connector);
				}
			}
			reader.Close();
			// Both lists are sorted by Name through CompareTo, which uses culture-sensitive
			// string.Compare. Code that indexes these lists therefore sees name order, not file
			// order.
			Gateways.Sort();
			Connectors.Sort();
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
	}

	/// <summary>
	/// Adds gateway and gives every existing connector a route entry to it, with usage Primary and
	/// priority 3 by default. Only connectors whose id is in connectorIds get send and receive
	/// switched on. Example: with connectors 1, 2 and 3 and connectorIds {"2"}, connector 2 gets an
	/// enabled route and 1 and 3 get disabled ones. An empty array adds disabled routes everywhere.
	/// Gateways is not re-sorted.
	/// </summary>
	public void AddGateway(Gateway gateway, string[] connectorIds) {
		Gateways.Add(gateway);
		int index = 0;
		while (index < Connectors.Count) {
			int idIndex;
			Connector connector = (Connector)Connectors[index];
			Gateway route = new Gateway();
			route.Name = gateway.Name;
			route.Description = gateway.Description;
			route.Id = gateway.Id;
			bool selected = false;
			for (idIndex = 0; idIndex < connectorIds.Length; idIndex++) {
				if (connectorIds[idIndex] == connector.Id) {
					selected = true;
				}
			}
			route.SendEnabled = selected;
			route.ReceiveEnabled = selected;
			connector.Gateways.Add(route);
			index++;
		}
	}

	/// <summary>
	/// Removes every route to gatewayId from every connector, then every gateway with that id.
	/// DeleteGatewayUserInterface runs first because it finds the gateway's type through
	/// GetGatewayById, which would return null once the gateway is gone. The index advances only
	/// when nothing was removed, so adjacent duplicates are all deleted. Running instances are not
	/// touched.
	/// </summary>
	public void DeleteGateway(string gatewayId) {
		DeleteGatewayUserInterface(gatewayId);
		int index = 0;
		while (index < Connectors.Count) {
			int routeIndex;
			Connector connector = (Connector)Connectors[index];
			routeIndex = 0;
			while (routeIndex < connector.Gateways.Count) {
				if (((Gateway)connector.Gateways[routeIndex]).Id == gatewayId) {
					connector.Gateways.RemoveAt(routeIndex);
				} else {
					routeIndex++;
				}
			}
			index++;
		}
		index = 0;
		while (index < Gateways.Count) {
			if (((Gateway)Gateways[index]).Id == gatewayId) {
				Gateways.RemoveAt(index);
			} else {
				index++;
			}
		}
	}

	/// <summary>
	/// Returns one more than the largest numeric gateway id, but never less than LastGatewayId + 1,
	/// and stores the result in LastGatewayId. Example: ids "1" and "4" with LastGatewayId 6 give
	/// 5, which is raised to 7; with LastGatewayId 2 they give 5. A non-numeric id makes int.Parse
	/// throw; the error goes to host.A and that id is skipped.
	/// </summary>
	public string GenerateGatewayId() {
		Gateway gateway;
		int nextId = 1;
		int index = 0;
		while (index < Gateways.Count) {
			gateway = (Gateway)Gateways[index];
			try {
				if (int.Parse(gateway.Id) >= nextId) {
					nextId = int.Parse(gateway.Id) + 1;
				}
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				}
			}
			index++;
		}
		if (nextId <= LastGatewayId) {
			nextId = LastGatewayId + 1;
		}
		LastGatewayId = nextId;
		return nextId.ToString();
	}

	/// <summary>
	/// Strips three separator strings from name, then tries the stripped name, then the name with a
	/// counter wrapped in IG.A(52212) and IG.A(8923), counting 1, 2, 3 and up, until no other
	/// gateway has the candidate. Names are compared ignoring case, and a gateway whose id equals
	/// gatewayId does not count, so a gateway keeps its own name. Two stripped strings are the
	/// separators SendGatewayStatusToConnectors puts around gateway names; the third joins
	/// RouteMessage's gateway lists.
	/// </summary>
	public string CreateUniqueGatewayName(string gatewayId, string name) {
		Gateway gateway;
		string candidate = name;
		int counter, index;
		bool unique = false;
		name = name.Replace(IG.A(52206), "");
		name = name.Replace(IG.A(52209), "");
		name = name.Replace(IG.A(21878), "");
		counter = 0;
		while (!unique) {
			unique = true;
			if (counter == 0) {
				candidate = name;
			} else {
				// Example: if the stripped name and its counter-1 form are both used by other
				// gateways, the loop ends with the counter-2 form.
				candidate = name + IG.A(52212) + counter.ToString() + IG.A(8923);
			}
			index = 0;
			while (index < Gateways.Count) {
				gateway = (Gateway)Gateways[index];
				if (gateway.Name.ToLower() == candidate.ToLower()) {
					if (gateway.Id != gatewayId) {
						unique = false;
					}
				}
				index++;
			}
			counter++;
		}
		return candidate;
	}

	/// <summary>
	/// Returns the first gateway with the id, or null.
	/// </summary>
	public Gateway GetGatewayById(string gatewayId) {
		Gateway result = null;
		foreach (Gateway gateway in Gateways) {
			if (gateway.Id == gatewayId) {
				result = gateway;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Falls back to the id itself when no gateway has it.
	/// </summary>
	public string GetGatewayName(string gatewayId) {
		string result = gatewayId;
		foreach (Gateway gateway in Gateways) {
			if (gateway.Id == gatewayId) {
				result = gateway.Name;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Matches ignoring case and returns the name unchanged when no gateway has it. GetRouteValue
	/// relies on this: a list item holding an id that no gateway uses as a name still compares
	/// equal to that id.
	/// </summary>
	public string GetGatewayIdByName(string name) {
		string result = name;
		foreach (Gateway gateway in Gateways) {
			if (gateway.Name.ToLower() == name.ToLower()) {
				result = gateway.Id;
				break;
			}
		}
		return result;
	}

	public string[] GetGatewayNames() {
		List<string> names = new List<string>();
		foreach (Gateway gateway in Gateways) {
			names.Add(gateway.Name);
		}
		return names.ToArray();
	}

	/// <summary>
	/// Same rule as GenerateGatewayId, except that a non-numeric id counts as 0 without a call to
	/// host.A. Example: ids "2" and "x" with LastConnectorId 0 give 3.
	/// </summary>
	public string GenerateConnectorId() {
		Connector connector;
		int id;
		int nextId = 1;
		int index = 0;
		while (index < Connectors.Count) {
			connector = (Connector)Connectors[index];
			try {
				id = int.Parse(connector.Id);
			} catch {
				id = 0;
			}
			if (id >= nextId) {
				nextId = id + 1;
			}
			index++;
		}
		if (nextId <= LastConnectorId) {
			nextId = LastConnectorId + 1;
		}
		LastConnectorId = nextId;
		return nextId.ToString();
	}

	/// <summary>
	/// Appends without sorting and without creating route entries, unlike AddGateway.
	/// </summary>
	public void AddConnector(Connector connector) {
		Connectors.Add(connector);
	}

	/// <summary>
	/// Same stripping and counter rule as CreateUniqueGatewayName, checked against connector names.
	/// </summary>
	public string CreateUniqueConnectorName(string connectorId, string name) {
		Connector connector;
		string candidate = name;
		int counter, index;
		bool unique = false;
		name = name.Replace(IG.A(52206), "");
		name = name.Replace(IG.A(52209), "");
		name = name.Replace(IG.A(21878), "");
		counter = 0;
		while (!unique) {
			unique = true;
			if (counter == 0) {
				candidate = name;
			} else {
				candidate = name + IG.A(52212) + counter.ToString() + IG.A(8923);
			}
			index = 0;
			while (index < Connectors.Count) {
				connector = (Connector)Connectors[index];
				if (connector.Name.ToLower() == candidate.ToLower()) {
					if (connector.Id != connectorId) {
						unique = false;
					}
				}
				index++;
			}
			counter++;
		}
		return candidate;
	}

	/// <summary>
	/// result is reset to null at the end because the loop leaves the last connector it looked at
	/// in it.
	/// </summary>
	public Connector GetConnectorById(string connectorId) {
		bool found = false;
		Connector result = null;
		int index = 0;
		while (!found && index < Connectors.Count) {
			result = (Connector)Connectors[index];
			if (result.Id == connectorId) {
				found = true;
			}
			index++;
		}
		if (!found) {
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Falls back to the id. The loop stops at the first non-empty name, so a matching connector
	/// with an empty name also yields the id.
	/// </summary>
	public string GetConnectorName(string connectorId) {
		Connector connector;
		string result = "";
		int index = 0;
		while (result == "" && index < Connectors.Count) {
			connector = (Connector)Connectors[index];
			if (connector.Id == connectorId) {
				result = connector.Name;
			}
			index++;
		}
		if (result == "") {
			result = connectorId;
		}
		return result;
	}

	/// <summary>
	/// Matches ignoring case; returns the name itself when no connector has it.
	/// </summary>
	public string GetConnectorIdByName(string name) {
		string result = name;
		foreach (Connector connector in Connectors) {
			if (connector.Name.ToLower() == name.ToLower()) {
				result = connector.Id;
				break;
			}
		}
		return result;
	}

	public string[] GetConnectorNames() {
		List<string> names = new List<string>();
		foreach (Connector connector in Connectors) {
			names.Add(connector.Name);
		}
		return names.ToArray();
	}

	/// <summary>
	/// Write-only. Unlike SetSettingsXml, this sends nothing to running plugins, so only plugins
	/// started afterwards get the new value.
	/// </summary>
	public string ConnectionString {
		set {
			connectionString = value;
		}
	}

	/// <summary>
	/// Stores the settings XML and connection string and pushes both to running plugins before
	/// parsing, so plugins get the raw text even if parsing fails. The parse sits in one try with
	/// an empty catch. A non-numeric value for any field read with ReadElementContentAsInt or an
	/// unguarded long.Parse ends it, keeping the fields already read and skipping every step after
	/// the loop. Call SetLicenseXml first, because the load-balancing limit and the placeholder
	/// replacement read License.
	/// </summary>
	public void SetSettingsXml(string xml, string connectionString) {
		XmlTextReader reader;
		ArrayList gatewayTypes = new ArrayList();
		ArrayList connectorTypes = new ArrayList();
		SettingsXml = xml.Trim();
		this.connectionString = connectionString;
		SendSettingToConnectors(IG.A(52217), connectionString);
		SendSettingToGateways(IG.A(52217), connectionString);
		SendSettingToConnectors(IG.A(52268), SettingsXml);
		if (xml.Trim() != "") {
			try {
				// Cleared so that XML without an installation id element gets one derived from the
				// license key after the loop.
				Settings.InstallationId = "";
				reader = CreateXmlReader(xml);
				while (reader.Read()) {
					if (reader.Name == IG.A(52299)) {
						Settings.NotificationsEnabled = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(52332)) {
						Settings.NotificationSender = reader.ReadString();
					}
					if (reader.Name == IG.A(52379)) {
						Settings.NotificationRecipient = reader.ReadString();
					}
					// Refresh interval, alarm repeat interval and log retention tolerate bad text
					// and keep their old values; the other numeric fields do not.
					if (reader.Name == IG.A(52432)) {
						try {
							Settings.RefreshInterval = int.Parse(reader.ReadString());
						} catch {
						}
					}
					if (reader.Name == IG.A(52493)) {
						Settings.RemoteAccessEnabled = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(52542)) {
						Settings.ForwardingEnabled = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(52587)) {
						Settings.MailServer = reader.ReadString();
					}
					if (reader.Name == IG.A(52636)) {
						Settings.MailAccount = reader.ReadString();
					}
					if (reader.Name == IG.A(52685)) {
						try {
							// Stored as ticks: 36,000,000,000 ticks is the default of one hour.
							Settings.AlarmRepeatInterval = new TimeSpan(long.Parse(reader.ReadString()));
						} catch {
						}
					}
					if (reader.Name == IG.A(52744)) {
						Settings.AlertRecipient = reader.ReadString();
					}
					if (reader.Name == IG.A(52815)) {
						Settings.AlertSubject = reader.ReadString();
					}
					if (reader.Name == IG.A(52880)) {
						Settings.AlertText = reader.ReadString();
					}
					if (reader.Name == IG.A(52943)) {
						Settings.AlertMessage = reader.ReadString();
					}
					if (reader.Name == IG.A(53006)) {
						// Enum.ToObject accepts any number, so a value outside EventTypeOptions is
						// stored as given without error.
						Settings.EventTypeFilter = (EventTypeOptions)Enum.ToObject(typeof(EventTypeOptions), long.Parse(reader.ReadString()));
					}
					if (reader.Name == IG.A(53059)) {
						Settings.SeverityFilter = reader.ReadString();
					}
					if (reader.Name == IG.A(53114)) {
						Settings.ClientFilter = reader.ReadString();
					}
					// Older boolean form of the log maintenance option: the IG.A(45242) text maps
					// to 1 (Remove) and anything else to 0 (None). The numeric element below
					// overrides it when it comes later in the XML; GetSettingsXml writes only the
					// numeric form.
					if (reader.Name == IG.A(53171)) {
						Settings.LogMaintenance = (LogMaintenanceOptions)(reader.ReadString() == IG.A(45242) ? 1 : 0);
					}
					if (reader.Name == IG.A(53218)) {
						Settings.LogMaintenance = (LogMaintenanceOptions)Enum.ToObject(typeof(LogMaintenanceOptions), long.Parse(reader.ReadString()));
					}
					if (reader.Name == IG.A(53255)) {
						try {
							// Ticks again; the default of 184 days is 158,976,000,000,000,000
							// ticks.
							Settings.LogRetention = new TimeSpan(long.Parse(reader.ReadString()));
						} catch {
						}
					}
					if (reader.Name == IG.A(53294)) {
						Settings.ErrorAlertsEnabled = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(53333)) {
						Settings.MaxMessageLog = reader.ReadElementContentAsInt();
					}
					if (reader.Name == IG.A(53372)) {
						Settings.MaxEventLog = reader.ReadElementContentAsInt();
					}
					if (reader.Name == IG.A(53425)) {
						Settings.MaxTraceLog = reader.ReadElementContentAsInt();
					}
					if (reader.Name == IG.A(53474)) {
						Settings.Password = reader.ReadString();
					}
					if (reader.Name == IG.A(53509)) {
						Settings.UserName = reader.ReadString();
					}
					if (reader.Name == IG.A(53552)) {
						Settings.LicenseKey = reader.ReadString();
					}
					if (reader.Name == IG.A(53595)) {
						Settings.InstallationId = reader.ReadString();
					}
					if (reader.Name == IG.A(53630)) {
						Settings.DateFormat = reader.ReadString();
					}
					if (reader.Name == IG.A(53651)) {
						Settings.TimeFormat = reader.ReadString();
					}
					if (reader.Name == IG.A(53672)) {
						Settings.DateTimeFormat = reader.ReadString();
					}
					// Each type element appends one entry, and the lists replace Settings' arrays
					// whole after the loop. When no type elements are present, the defaults below
					// apply.
					if (reader.Name == IG.A(53701)) {
						gatewayTypes.Add(reader.ReadString());
					}
					if (reader.Name == IG.A(53742)) {
						connectorTypes.Add(reader.ReadString());
					}
					if (reader.Name == IG.A(53787)) {
						Settings.RetryCount = reader.ReadElementContentAsInt();
					}
					if (reader.Name == IG.A(53836)) {
						Settings.RetryEnabled = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(53911)) {
						Settings.AlarmMinutes = reader.ReadElementContentAsInt();
					}
					if (reader.Name == IG.A(53948)) {
						Settings.PluginLogging = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(53999)) {
						Settings.WorkingFolder = reader.ReadString();
					}
					if (reader.Name == IG.A(54040)) {
						Settings.WebServerEnabled = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54097)) {
						Settings.WebServerSsl = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54138)) {
						Settings.WebServerPort = reader.ReadElementContentAsInt();
					}
					if (reader.Name == IG.A(54195)) {
						Settings.WebServerAuthentication = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54270)) {
						Settings.WebServerTimeout = reader.ReadElementContentAsInt();
					}
					if (reader.Name == IG.A(54309)) {
						Settings.LoadBalancing = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54350)) {
						Settings.MessageFormat = reader.ReadString();
					}
					if (reader.Name == IG.A(54391)) {
						Settings.AutoReconnect = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54444)) {
						Settings.RetryFailed = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54503)) {
						Settings.StoreSent = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54558)) {
						Settings.StoreReceived = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54613)) {
						Settings.ConvertCharacters = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54666)) {
						Settings.EnableTrace = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54713)) {
						Settings.GatewayTimeout = reader.ReadElementContentAsInt();
					}
					if (reader.Name == IG.A(54754)) {
						Settings.SplitLongMessages = reader.ReadString() == IG.A(45242);
					}
					if (reader.Name == IG.A(54817)) {
						Settings.RequestReports = reader.ReadString() == IG.A(45242);
					}
				}
				reader.Close();
				// Derived from the license key only when the XML gave no installation id.
				if (Settings.InstallationId == "") {
					Settings.InstallationId = CreateHash(Settings.LicenseKey);
				}
				// Load balancing is forced off when the license allows at most one gateway,
				// including the 0 left by a license that failed to load.
				if (License.MaxGateways <= 1) {
					Settings.LoadBalancing = false;
				}
				// The XML goes to running plugins a second time under another key, and only after
				// a complete parse.
				SendSettingToConnectors(IG.A(54878), xml);
				SendSettingToGateways(IG.A(54878), xml);
				Settings.GatewayTypes = (string[])gatewayTypes.ToArray(typeof(string));
				Settings.ConnectorTypes = (string[])connectorTypes.ToArray(typeof(string));
				// The IG.A(54905) placeholder, which is also the default AlertSubject, is replaced
				// by the license short name. SetLicenseXml does the same, so whichever of the two
				// runs later while the placeholder is still present fills it in.
				if (Settings.AlertSubject.Contains(IG.A(54905))) {
					Settings.AlertSubject = Settings.AlertSubject.Replace(IG.A(54905), License.ShortName);
				}
				if (Settings.AlertText.Contains(IG.A(54905))) {
					Settings.AlertText = Settings.AlertText.Replace(IG.A(54905), License.ShortName);
				}
				if (Settings.AlertMessage.Contains(IG.A(54905))) {
					Settings.AlertMessage = Settings.AlertMessage.Replace(IG.A(54905), License.ShortName);
				}
			} catch (Exception) {
			}
		} else {
			// With blank XML only the installation id changes, derived from an empty key; every
			// other field keeps its value.
			Settings.InstallationId = CreateHash("");
		}
		// Fallback type lists for when the XML named none, or when a failed first parse left the
		// arrays empty.
		if (Settings.GatewayTypes.Length == 0) {
			Settings.GatewayTypes = new string[] { IG.A(52090), IG.A(54944), IG.A(54967), IG.A(52119), IG.A(54990) };
		}
		if (Settings.ConnectorTypes.Length == 0) {
			Settings.ConnectorTypes = new string[] { IG.A(55021), IG.A(52181), IG.A(55046), IG.A(55073) };
		}
	}

	/// <summary>
	/// Writes Settings using the element names SetSettingsXml reads. Booleans become the
	/// IG.A(45242) or IG.A(21908) text, time spans become ticks and enums become ints. The license
	/// key and the older boolean log maintenance element are not written, and SetSettingsXml leaves
	/// LicenseKey unchanged when its element is missing.
	/// </summary>
	public string GetSettingsXml() {
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.Formatting = Formatting.Indented;
		writer.WriteProcessingInstruction(IG.A(2020), IG.A(2027));
		writer.WriteComment(IG.A(50695));
		writer.WriteStartElement(IG.A(55102));
		writer.WriteElementString(IG.A(52299), Settings.NotificationsEnabled ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(52332), Settings.NotificationSender);
		writer.WriteElementString(IG.A(52379), Settings.NotificationRecipient);
		writer.WriteElementString(IG.A(52432), Settings.RefreshInterval.ToString());
		writer.WriteElementString(IG.A(52493), Settings.RemoteAccessEnabled ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(52542), Settings.ForwardingEnabled ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(52587), Settings.MailServer);
		writer.WriteElementString(IG.A(52636), Settings.MailAccount);
		long alarmRepeatTicks = Settings.AlarmRepeatInterval.Ticks;
		writer.WriteElementString(IG.A(52685), alarmRepeatTicks.ToString());
		writer.WriteElementString(IG.A(52744), Settings.AlertRecipient);
		writer.WriteElementString(IG.A(52815), Settings.AlertSubject);
		writer.WriteElementString(IG.A(52880), Settings.AlertText);
		writer.WriteElementString(IG.A(52943), Settings.AlertMessage);
		int eventType = (int)Settings.EventTypeFilter;
		writer.WriteElementString(IG.A(53006), eventType.ToString());
		writer.WriteElementString(IG.A(53059), Settings.SeverityFilter);
		writer.WriteElementString(IG.A(53114), Settings.ClientFilter);
		int logMaintenance = (int)Settings.LogMaintenance;
		writer.WriteElementString(IG.A(53218), logMaintenance.ToString());
		long logRetentionTicks = Settings.LogRetention.Ticks;
		writer.WriteElementString(IG.A(53255), logRetentionTicks.ToString());
		writer.WriteElementString(IG.A(53294), Settings.ErrorAlertsEnabled ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(53333), Settings.MaxMessageLog.ToString());
		writer.WriteElementString(IG.A(53372), Settings.MaxEventLog.ToString());
		writer.WriteElementString(IG.A(53425), Settings.MaxTraceLog.ToString());
		writer.WriteElementString(IG.A(53474), Settings.Password);
		writer.WriteElementString(IG.A(53509), Settings.UserName);
		writer.WriteElementString(IG.A(53595), Settings.InstallationId);
		writer.WriteElementString(IG.A(53630), Settings.DateFormat);
		writer.WriteElementString(IG.A(53651), Settings.TimeFormat);
		writer.WriteElementString(IG.A(53672), Settings.DateTimeFormat);
		foreach (string gatewayType in Settings.GatewayTypes) {
			writer.WriteElementString(IG.A(53701), gatewayType);
		}
		foreach (string connectorType in Settings.ConnectorTypes) {
			writer.WriteElementString(IG.A(53742), connectorType);
		}
		writer.WriteElementString(IG.A(53787), Settings.RetryCount.ToString());
		writer.WriteElementString(IG.A(53836), Settings.RetryEnabled ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(53911), Settings.AlarmMinutes.ToString());
		writer.WriteElementString(IG.A(53948), Settings.PluginLogging ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(53999), Settings.WorkingFolder);
		writer.WriteElementString(IG.A(54040), Settings.WebServerEnabled ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54097), Settings.WebServerSsl ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54138), Settings.WebServerPort.ToString());
		writer.WriteElementString(IG.A(54195), Settings.WebServerAuthentication ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54270), Settings.WebServerTimeout.ToString());
		writer.WriteElementString(IG.A(54309), Settings.LoadBalancing ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54350), Settings.MessageFormat);
		writer.WriteElementString(IG.A(54391), Settings.AutoReconnect ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54444), Settings.RetryFailed ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54503), Settings.StoreSent ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54558), Settings.StoreReceived ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54613), Settings.ConvertCharacters ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54666), Settings.EnableTrace ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54754), Settings.SplitLongMessages ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54817), Settings.RequestReports ? IG.A(45242) : IG.A(21908));
		writer.WriteElementString(IG.A(54713), Settings.GatewayTimeout.ToString());
		writer.WriteEndElement();
		writer.Close();
		return stringWriter.ToString();
	}

	/// <summary>
	/// Small XML holding only the password and license key; it goes into the start settings of
	/// every gateway and connector.
	/// </summary>
	public string GetPluginSettingsXml() {
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.Formatting = Formatting.Indented;
		writer.WriteProcessingInstruction(IG.A(2020), IG.A(2027));
		writer.WriteStartElement(IG.A(55119));
		writer.WriteElementString(IG.A(53474), Settings.Password);
		writer.WriteElementString(IG.A(53552), Settings.LicenseKey);
		writer.WriteEndElement();
		writer.Close();
		return stringWriter.ToString();
	}

	/// <summary>
	/// Appends a fixed suffix to value and passes it to A.A.B with 10. SetSettingsXml uses it to
	/// fill the installation id.
	/// </summary>
	public string CreateHash(string value) {
		return global::A.A.B(value + IG.A(55130), 10);
	}

	/// <summary>
	/// Reads the XML that GetStatisticsXml writes back into Status, rebuilding both status arrays
	/// from their sections; times are tick counts. Status.Names is rebuilt as the concatenation of
	/// every name, id and connected attribute in document order. Healthy is computed here from
	/// IsGatewayInAlarm instead of being read from the XML, so it reflects only gateways running in
	/// this instance. Each connector's count element is not read back. Errors go to host.A, keeping
	/// the fields read so far.
	/// </summary>
	public void SetStatisticsXml(string xml) {
		XmlTextReader reader;
		int depth, itemDepth;
		ConnectionStatus status;
		ArrayList statuses = new ArrayList();
		try {
			Status.Names = "";
			reader = CreateXmlReader(xml);
			while (reader.Read()) {
				if (reader.Name == IG.A(50899)) {
					Status.Title = reader.ReadString();
				}
				if (reader.Name == IG.A(50926)) {
					Status.Text = reader.ReadString();
				}
				if (reader.Name == IG.A(50955)) {
					Status.ErrorTitle = reader.ReadString();
				}
				if (reader.Name == IG.A(50984)) {
					Status.ErrorText = reader.ReadString();
				}
				if (reader.Name == IG.A(51011)) {
					Status.ErrorDetails = reader.ReadString();
				}
				if (reader.Name == IG.A(55171)) {
					Status.StartTime = new DateTime(reader.ReadElementContentAsLong());
				}
				if (reader.Name == IG.A(55204)) {
					Status.ResetTime = new DateTime(reader.ReadElementContentAsLong());
				}
				if (reader.Name == IG.A(55233)) {
					Status.LastStatusTime = new DateTime(reader.ReadElementContentAsLong());
				}
				if (reader.Name == IG.A(55274)) {
					Status.LastSentTime = new DateTime(reader.ReadElementContentAsLong());
				}
				if (reader.Name == IG.A(55321)) {
					Status.LastReceivedTime = new DateTime(reader.ReadElementContentAsLong());
				}
				if (reader.Name == IG.A(55358)) {
					Status.Sent = reader.ReadElementContentAsLong();
				}
				if (reader.Name == IG.A(55397)) {
					Status.Failed = reader.ReadElementContentAsLong();
				}
				if (reader.Name == IG.A(55436)) {
					Status.Received = reader.ReadElementContentAsLong();
				}
				if (reader.Name == IG.A(55473)) {
					Status.Queued = reader.ReadElementContentAsLong();
				}
				if (reader.Name == IG.A(55508)) {
					Status.Deleted = reader.ReadElementContentAsLong();
				}
				if (reader.Name == IG.A(55541)) {
					// statuses serves both sections. It is cleared at the start of each and copied
					// by ToArray, so the two resulting arrays are independent.
					statuses.Clear();
					depth = reader.Depth;
					reader.Read();
					// Reads children until the reader returns to the section's depth at its end
					// tag; each item's own children are scanned the same way for the text element.
					while (reader.Depth != depth) {
						if (reader.Name == IG.A(51667)) {
							status = new ConnectionStatus();
							status.Name = reader.GetAttribute(IG.A(3531));
							Status.Names = Status.Names + status.Name;
							status.Id = reader.GetAttribute(IG.A(3526));
							status.Connected = reader.GetAttribute(IG.A(55576)) == IG.A(45242);
							status.Healthy = !IsGatewayInAlarm(status.Id);
							status.SendEnabled = reader.GetAttribute(IG.A(51718)) == IG.A(45242);
							status.ReceiveEnabled = reader.GetAttribute(IG.A(51741)) == IG.A(45242);
							Status.Names = Status.Names + reader.GetAttribute(IG.A(3526)) + reader.GetAttribute(IG.A(55576));
							itemDepth = reader.Depth;
							reader.Read();
							while (reader.Depth != itemDepth) {
								if (reader.Name == IG.A(55589)) {
									status.Text = reader.ReadString();
								}
								reader.Read();
							}
							statuses.Add(status);
						}
						reader.Read();
					}
					Status.GatewayStatus = (ConnectionStatus[])statuses.ToArray(typeof(ConnectionStatus));
				}
				if (reader.Name == IG.A(55602)) {
					statuses.Clear();
					depth = reader.Depth;
					reader.Read();
					while (reader.Depth != depth) {
						if (reader.Name == IG.A(51814)) {
							status = new ConnectionStatus();
							status.Name = reader.GetAttribute(IG.A(3531));
							Status.Names = Status.Names + status.Name;
							status.Id = reader.GetAttribute(IG.A(3526));
							status.Connected = reader.GetAttribute(IG.A(55576)) == IG.A(45242);
							status.SendEnabled = reader.GetAttribute(IG.A(51718)) == IG.A(45242);
							status.ReceiveEnabled = reader.GetAttribute(IG.A(51741)) == IG.A(45242);
							Status.Names = Status.Names + reader.GetAttribute(IG.A(3526)) + reader.GetAttribute(IG.A(55576));
							itemDepth = reader.Depth;
							reader.Read();
							while (reader.Depth != itemDepth) {
								if (reader.Name == IG.A(55589)) {
									status.Text = reader.ReadString();
								}
								reader.Read();
							}
							statuses.Add(status);
						}
						reader.Read();
					}
					Status.ConnectorStatus = (ConnectionStatus[])statuses.ToArray(typeof(ConnectionStatus));
				}
			}
			reader.Close();
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
	}

	/// <summary>
	/// Writes Status in the layout SetStatisticsXml reads: counters, times as ticks, and one
	/// element per gateway and connector status. Gateway health is computed at write time from
	/// IsGatewayInAlarm, and each connector entry also carries its Count.
	/// </summary>
	public string GetStatisticsXml() {
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.Formatting = Formatting.Indented;
		writer.WriteProcessingInstruction(IG.A(2020), IG.A(2027));
		writer.WriteStartElement(IG.A(55102));
		writer.WriteElementString(IG.A(50899), Status.Title);
		writer.WriteElementString(IG.A(50926), Status.Text);
		writer.WriteElementString(IG.A(50984), Status.ErrorText);
		writer.WriteElementString(IG.A(50955), Status.ErrorTitle);
		writer.WriteElementString(IG.A(51011), Status.ErrorDetails);
		foreach (string pluginVersion in Status.PluginVersions) {
			writer.WriteElementString(IG.A(51042), pluginVersion);
		}
		long startTicks = Status.StartTime.Ticks;
		writer.WriteElementString(IG.A(55171), startTicks.ToString());
		long resetTicks = Status.ResetTime.Ticks;
		writer.WriteElementString(IG.A(55204), resetTicks.ToString());
		long statusTicks = Status.LastStatusTime.Ticks;
		writer.WriteElementString(IG.A(55233), statusTicks.ToString());
		long sentTicks = Status.LastSentTime.Ticks;
		writer.WriteElementString(IG.A(55274), sentTicks.ToString());
		long receivedTicks = Status.LastReceivedTime.Ticks;
		writer.WriteElementString(IG.A(55321), receivedTicks.ToString());
		writer.WriteElementString(IG.A(55358), Status.Sent.ToString());
		writer.WriteElementString(IG.A(55397), Status.Failed.ToString());
		writer.WriteElementString(IG.A(55436), Status.Received.ToString());
		writer.WriteElementString(IG.A(55473), Status.Queued.ToString());
		writer.WriteElementString(IG.A(55508), Status.Deleted.ToString());
		writer.WriteStartElement(IG.A(55541));
		foreach (ConnectionStatus status in Status.GatewayStatus) {
			writer.WriteStartElement(IG.A(51667));
			writer.WriteAttributeString(IG.A(3531), status.Name);
			writer.WriteAttributeString(IG.A(3526), status.Id);
			writer.WriteAttributeString(IG.A(55576), status.Connected ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(55641), !IsGatewayInAlarm(status.Id) ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(51718), status.SendEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(51741), status.ReceiveEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(55589), status.Text);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteStartElement(IG.A(55602));
		foreach (ConnectionStatus status in Status.ConnectorStatus) {
			writer.WriteStartElement(IG.A(51814));
			writer.WriteAttributeString(IG.A(3531), status.Name);
			writer.WriteAttributeString(IG.A(3526), status.Id);
			writer.WriteAttributeString(IG.A(55576), status.Connected ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(51718), status.SendEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(51741), status.ReceiveEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(55589), status.Text);
			writer.WriteElementString(IG.A(55358), status.Count.ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.Close();
		return stringWriter.ToString();
	}

	/// <summary>
	/// Builds the status document for the web view. The license and counters come first, with times
	/// formatted by Settings.DateTimeFormat rather than ticks. Then each gateway and connector
	/// status follows, with extra values from the two tables. Each table entry is keyed by a prefix
	/// for its kind, the item id and a fixed suffix, and holds XML whose root's direct children are
	/// copied as flat elements. Example:
	/// "&lt;v&gt;&lt;a&gt;1&lt;/a&gt;&lt;b&gt;2&lt;/b&gt;&lt;/v&gt;" adds elements a and b with
	/// texts 1 and 2. A missing or empty entry adds nothing.
	/// </summary>
	public string GetWebStatusXml(Hashtable gatewayValues, Hashtable connectorValues) {
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.Formatting = Formatting.Indented;
		writer.WriteProcessingInstruction(IG.A(2020), IG.A(2027));
		writer.WriteStartElement(IG.A(55660));
		// Result of BT.A() as lower-case text.
		writer.WriteElementString(IG.A(55685), BT.A().ToString().ToLower());
		writer.WriteStartElement(IG.A(55718));
		writer.WriteAttributeString(IG.A(3531), License.ProductName);
		writer.WriteElementString(IG.A(55731), Status.Title);
		// Uses the organization when set, otherwise the licensee's name.
		if (License.Organization != "") {
			writer.WriteElementString(IG.A(55746), License.Organization);
		} else {
			writer.WriteElementString(IG.A(55746), License.Name);
		}
		writer.WriteElementString(IG.A(55767), License.Edition);
		writer.WriteStartElement(IG.A(55792));
		writer.WriteElementString(IG.A(55171), Status.StartTime.ToString(Settings.DateTimeFormat));
		writer.WriteElementString(IG.A(55813), Status.ResetTime.ToString(Settings.DateTimeFormat));
		writer.WriteElementString(IG.A(55358), Status.Sent.ToString());
		writer.WriteElementString(IG.A(55397), Status.Failed.ToString());
		writer.WriteElementString(IG.A(55436), Status.Received.ToString());
		writer.WriteElementString(IG.A(55473), Status.Queued.ToString());
		writer.WriteElementString(IG.A(55508), Status.Deleted.ToString());
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteStartElement(IG.A(55541));
		XmlTextReader reader;
		string values;
		int depth;
		foreach (ConnectionStatus status in Status.GatewayStatus) {
			writer.WriteStartElement(IG.A(51667));
			writer.WriteAttributeString(IG.A(3531), status.Name);
			writer.WriteAttributeString(IG.A(3526), status.Id);
			writer.WriteAttributeString(IG.A(55576), status.Connected ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(55641), !IsGatewayInAlarm(status.Id) ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(51718), status.SendEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(51741), status.ReceiveEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(55589), status.Text);
			writer.WriteStartElement(IG.A(55792));
			values = (string)gatewayValues[IG.A(55852) + status.Id + IG.A(55869)];
			if (values != null) {
				if (values != "") {
					reader = CreateXmlReader(values);
					// depth is 0 before the first Read, so the outer loop skips nodes at that
					// depth, such as the root's start tag. At the first deeper node, the inner
					// loop copies each named node with ReadString until the root's end tag brings
					// the depth back to 0, then stops. Whitespace nodes have an empty name and are
					// skipped.
					depth = reader.Depth;
					while (reader.Read()) {
						if (depth != reader.Depth) {
							while (depth != reader.Depth) {
								if (reader.Name != "") {
									writer.WriteElementString(reader.Name, reader.ReadString());
								}
								reader.Read();
							}
							break;
						}
					}
				}
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteStartElement(IG.A(55602));
		foreach (ConnectionStatus status in Status.ConnectorStatus) {
			writer.WriteStartElement(IG.A(51814));
			writer.WriteAttributeString(IG.A(3531), status.Name);
			writer.WriteAttributeString(IG.A(3526), status.Id);
			writer.WriteAttributeString(IG.A(55576), status.Connected ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(51718), status.SendEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteAttributeString(IG.A(51741), status.ReceiveEnabled ? IG.A(45242) : IG.A(21908));
			writer.WriteElementString(IG.A(55589), status.Text);
			writer.WriteStartElement(IG.A(55792));
			writer.WriteElementString(IG.A(55358), status.Count.ToString());
			values = (string)connectorValues[IG.A(55892) + status.Id + IG.A(55869)];
			if (values != null) {
				if (values != "") {
					reader = CreateXmlReader(values);
					depth = reader.Depth;
					while (reader.Read()) {
						if (depth != reader.Depth) {
							while (depth != reader.Depth) {
								if (reader.Name != "") {
									writer.WriteElementString(reader.Name, reader.ReadString());
								}
								reader.Read();
							}
							break;
						}
					}
				}
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.Close();
		return stringWriter.ToString();
	}

	/// <summary>
	/// Lists the enabled connectors of type IG.A(55021) with name, id and folder; the list goes
	/// into every connector's start settings. The folder is dataPath joined with IG.A(55892) plus
	/// the id, then IG.A(56003). Example: id 4 gives a folder named by the prefix followed by 4
	/// under dataPath, with IG.A(56003) inside it.
	/// </summary>
	public string GetConnectorFoldersXml() {
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.Formatting = Formatting.Indented;
		writer.WriteProcessingInstruction(IG.A(2020), IG.A(2027));
		writer.WriteStartElement(IG.A(55913));
		string folder;
		foreach (Connector connector in Connectors) {
			if (connector.Type == IG.A(55021)) {
				if (connector.Enabled) {
					writer.WriteStartElement(IG.A(55962));
					writer.WriteElementString(IG.A(3531), connector.Name);
					writer.WriteElementString(IG.A(12487), connector.Id);
					folder = Path.Combine(dataPath, IG.A(55892) + connector.Id);
					folder = Path.Combine(folder, IG.A(56003));
					writer.WriteElementString(IG.A(56028), folder);
					writer.WriteEndElement();
				}
			}
		}
		writer.WriteEndElement();
		writer.Close();
		return stringWriter.ToString();
	}

	/// <summary>
	/// Zeroes the five server counters and sets the reset time to now. Per-item counts and the
	/// last-activity times are kept.
	/// </summary>
	public void ResetCounters() {
		Status.ResetTime = DateTime.Now;
		Status.Sent = 0L;
		Status.Failed = 0L;
		Status.Received = 0L;
		Status.Queued = 0L;
		Status.Deleted = 0L;
	}

	/// <summary>
	/// Starts every configured gateway as a first start, not a restart.
	/// </summary>
	public void StartAllGateways(string reason) {
		StartGateways((string)null, reason, false);
	}

	/// <summary>
	/// Starts gatewayId, or every gateway when null, and rebuilds Status.GatewayStatus with one
	/// entry per configured gateway in list order. An existing status with the same id is reused,
	/// so gateways not being started keep their text, while statuses of gateways no longer
	/// configured are dropped. A gateway starts only when all four conditions hold: the license
	/// allows it, it is enabled, send or receive is on, and a thread plugin with that type code
	/// exists. Each failed condition sets its own status text. Nothing checks whether the gateway
	/// already runs, so a second start adds a second instance.
	/// </summary>
	public void StartGateways(string gatewayId, string reason, bool restart) {
		int index, threadIndex;
		Gateway gateway;
		PluginThread pluginThread;
		GatewayInstance instance;
		bool active, started;
		Hashtable settings;
		ConnectionStatus[] statuses = new ConnectionStatus[Gateways.Count];
		index = 0;
		while (index < Gateways.Count) {
			gateway = (Gateway)Gateways[index];
			bool found = false;
			foreach (ConnectionStatus status in Status.GatewayStatus) {
				if (status.Id == gateway.Id) {
					statuses[index] = status;
					found = true;
				}
			}
			if (!found) {
				statuses[index] = new ConnectionStatus();
				statuses[index].Name = gateway.Name;
				statuses[index].Id = gateway.Id;
			}
			if (gatewayId == null || gateway.Id == gatewayId) {
				// int.MaxValue, stored by SetLicenseXml for -1, passes the count test. A license
				// that failed to load has type None and 0 here, so nothing starts. Example: with
				// MaxGateways 2 and two gateways running, a third is refused.
				if (License.Type != LicenseType.None && (License.MaxGateways == -1 || runningGateways.Count < License.MaxGateways)) {
					try {
						active = gateway.Enabled && (gateway.SendEnabled || gateway.ReceiveEnabled);
						if (active) {
							started = false;
							threadIndex = 0;
							while (threadIndex < gatewayThreads.Count) {
								pluginThread = (PluginThread)gatewayThreads[threadIndex];
								if (pluginThread.Code == gateway.Type) {
									// Start settings for the plugin. gateway.Status is cleared
									// below once the loop reaches it, so a stored status reaches
									// only the next start.
									settings = new Hashtable();
									settings[IG.A(12510)] = gateway.Id;
									settings[IG.A(12529)] = gateway.Name;
									settings[IG.A(56037)] = gateway.Xml;
									settings[IG.A(55792)] = gateway.Status;
									settings[IG.A(56064)] = License.ShortName;
									settings[IG.A(56095)] = Status.Title;
									settings[IG.A(56124)] = startupPath;
									settings[IG.A(56157)] = pluginPath;
									settings[IG.A(56190)] = dataPath;
									settings[IG.A(56219)] = userDataPath;
									settings[IG.A(56246)] = restart ? IG.A(45242) : IG.A(21908);
									settings[IG.A(56289)] = GetPluginSettingsXml();
									settings[IG.A(54309)] = Settings.LoadBalancing.ToString();
									settings[IG.A(56306)] = Settings.MessageFormat;
									settings[IG.A(54391)] = Settings.AutoReconnect.ToString();
									settings[IG.A(54444)] = Settings.RetryFailed.ToString();
									settings[IG.A(54503)] = Settings.StoreSent.ToString();
									settings[IG.A(54558)] = Settings.StoreReceived.ToString();
									settings[IG.A(54613)] = Settings.ConvertCharacters.ToString();
									settings[IG.A(54754)] = Settings.SplitLongMessages.ToString();
									settings[IG.A(54817)] = Settings.RequestReports.ToString();
									settings[IG.A(54713)] = Settings.GatewayTimeout.ToString();
									settings[IG.A(52217)] = connectionString;
									UZ.A(pluginThread.Plugin, gateway.Id, settings);
									instance = new GatewayInstance();
									instance.Id = gateway.Id;
									instance.Source = pluginThread;
									runningGateways.Add(instance);
									started = true;
									// The formats are sent only after the instance is in
									// runningGateways, because SendSettingToGateway reaches only
									// running instances.
									SendSettingToGateway(gateway.Id, IG.A(53630), Settings.DateFormat);
									SendSettingToGateway(gateway.Id, IG.A(53651), Settings.TimeFormat);
									SendSettingToGateway(gateway.Id, IG.A(53672), Settings.DateTimeFormat);
									statuses[index].Name = gateway.Name;
									statuses[index].Connected = false;
									statuses[index].Text = Localizer.GetString(IG.A(56347));
								}
								threadIndex++;
							}
							// No thread plugin has this type code, so the status text names the
							// missing type.
							if (!started) {
								statuses[index].Connected = false;
								statuses[index].Text = string.Format(Localizer.GetString(IG.A(56398)), gateway.Type);
							}
						} else {
							statuses[index].Connected = false;
							statuses[index].Text = Localizer.GetString(IG.A(56465));
						}
					} catch (Exception ex) {
						statuses[index].Connected = false;
						statuses[index].Text = Localizer.GetString(IG.A(56465));
						host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
					}
				} else {
					statuses[index].Connected = false;
					statuses[index].Text = Localizer.GetString(IG.A(56522));
				}
			}
			// Cleared for every configured gateway on each call, including those not selected by
			// gatewayId.
			gateway.Status = null;
			index++;
		}
		Status.GatewayStatus = statuses;
	}

	/// <summary>
	/// Stops every running gateway, waiting at most timeout.
	/// </summary>
	public void StopGateways(TimeSpan timeout) {
		StopGateways((string)null, timeout);
	}

	/// <summary>
	/// Stops gatewayId, or every running gateway when null, in four passes. First, a stop call and
	/// a status text for each. Second, polling until all report the stopped text or the timeout
	/// passes. Third, draining their pending messages into gatewayMessages. Fourth, a last call
	/// before removal from runningGateways. Draining keeps messages received before the stop
	/// available to GetGatewayMessages. A zero timeout skips the polling pass.
	/// </summary>
	public void StopGateways(string gatewayId, TimeSpan timeout) {
		int index;
		GatewayInstance instance;
		DateTime deadline;
		ArrayList messages;
		bool stopped;
		Hashtable values;
		DateTime now = DateTime.Now;
		deadline = now.Add(timeout);
		stopped = false;
		index = 0;
		while (index < runningGateways.Count) {
			instance = (GatewayInstance)runningGateways[index];
			if (gatewayId == null || instance.Id == gatewayId) {
				try {
					CAB.A(instance.Source.Plugin, instance.Id);
					foreach (ConnectionStatus status in Status.GatewayStatus) {
						if (status.Id == instance.Id) {
							status.Connected = false;
							status.Text = Localizer.GetString(IG.A(56577));
						}
					}
				} catch (Exception ex) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				}
			}
			index++;
		}
		// Polls every 50 ms. stopped stays true only if every selected instance returned
		// IG.A(56618) under the text key; an instance whose call throws does not reset it, so it
		// does not hold up the wait.
		while (!stopped && DateTime.Now < deadline) {
			stopped = true;
			index = 0;
			while (index < runningGateways.Count) {
				instance = (GatewayInstance)runningGateways[index];
				if (gatewayId == null || instance.Id == gatewayId) {
					try {
						values = BAB.A(instance.Source.Plugin, instance.Id);
						if (global::A.D.C(values, IG.A(55589), "") != IG.A(56618)) {
							stopped = false;
						}
					} catch (Exception ex) {
						if (host != null) {
							host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
						}
					}
				}
				index++;
			}
			System.Threading.Thread.Sleep(50);
		}
		index = 0;
		while (index < runningGateways.Count) {
			instance = (GatewayInstance)runningGateways[index];
			if (gatewayId == null || gatewayId == instance.Id) {
				// Fetched 100 at a time until the plugin returns null or an empty list.
				messages = YZ.A(instance.Source.Plugin, instance.Id, 100);
				while (messages != null && messages.Count > 0) {
					gatewayMessages.AddRange(messages);
					messages = YZ.A(instance.Source.Plugin, instance.Id, 100);
				}
			}
			index++;
		}
		index = 0;
		while (index < runningGateways.Count) {
			instance = (GatewayInstance)runningGateways[index];
			if (gatewayId == null || gatewayId == instance.Id) {
				XZ.A(instance.Source.Plugin, instance.Id);
				// The index is stepped back after RemoveAt so the element that shifted into this
				// slot is checked next.
				runningGateways[index] = null;
				runningGateways.RemoveAt(index);
				index--;
			}
			index++;
		}
	}

	/// <summary>
	/// Updates every status entry with the id in place. An id with no entry, such as before the
	/// first StartGateways, changes nothing.
	/// </summary>
	public void SetGatewayStatus(string gatewayId, string text, bool connected, bool sendEnabled, bool receiveEnabled) {
		foreach (ConnectionStatus status in Status.GatewayStatus) {
			if (status.Id == gatewayId) {
				status.Text = text;
				status.Connected = connected;
				status.SendEnabled = sendEnabled;
				status.ReceiveEnabled = receiveEnabled;
			}
		}
	}

	/// <summary>
	/// Returns the value stored under the received or sent key in a gateway's status table, or 0.
	/// With a null id every running gateway is read and the last one wins; an exception from one
	/// gateway keeps the previous result.
	/// </summary>
	public long GetGatewayLastRead(string gatewayId, GatewayCounter counter) {
		long result = 0L;
		int index = 0;
		while (index < runningGateways.Count) {
			GatewayInstance instance = (GatewayInstance)runningGateways[index];
			if (gatewayId == null || instance.Id == gatewayId) {
				try {
					Hashtable values = BAB.A(instance.Source.Plugin, instance.Id);
					if (counter == GatewayCounter.Received) {
						result = global::A.D.o(values, IG.A(56633), 0L);
					} else if (counter == GatewayCounter.Sent) {
						result = global::A.D.o(values, IG.A(56670), 0L);
					}
				} catch (Exception ex) {
					if (host != null) {
						host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
					}
				}
			}
			index++;
		}
		return result;
	}

	/// <summary>
	/// Ids of running gateways that are not in alarm, in runningGateways order, which
	/// SendMessageToGateway rotates.
	/// </summary>
	public string[] GetGatewayIdsWithoutAlarm() {
		ArrayList ids = new ArrayList();
		foreach (GatewayInstance instance in runningGateways) {
			if (!IsGatewayInAlarm(instance.Id)) {
				ids.Add(instance.Id);
			}
		}
		return (string[])ids.ToArray(typeof(string));
	}

	/// <summary>
	/// Only instances started and not yet stopped count.
	/// </summary>
	public bool IsGatewayRunning(string gatewayId) {
		bool running = false;
		foreach (GatewayInstance instance in runningGateways) {
			if (instance.Id == gatewayId) {
				running = true;
				break;
			}
		}
		return running;
	}

	/// <summary>
	/// A gateway is in alarm only when three things hold: it is running, D.F reads false for
	/// IG.A(55576) (the key the status XML uses for the connected attribute), and the tick time
	/// under IG.A(56725) is more than AlarmMinutes old. Example: with AlarmMinutes 5, a time 7
	/// minutes ago gives true and 3 minutes gives false. A gateway not in runningGateways always
	/// gives false, and AlarmMinutes 0 flags any time in the past. gatewayAlarms plays no part
	/// here.
	/// </summary>
	public bool IsGatewayInAlarm(string gatewayId) {
		bool alarm = false;
		Hashtable values;
		DateTime lastTime;
		TimeSpan timeout = new TimeSpan(0, Settings.AlarmMinutes, 0);
		try {
			foreach (GatewayInstance instance in runningGateways) {
				if (instance.Id == gatewayId) {
					values = BAB.A(instance.Source.Plugin, gatewayId);
					if (global::A.D.F(values, IG.A(55576), false)) {
						break;
					}
					lastTime = new DateTime(global::A.D.o(values, IG.A(56725), 0L));
					if (!IsTimedOut(ref lastTime, timeout)) {
						break;
					}
					alarm = true;
					break;
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return alarm;
	}

	/// <summary>
	/// Reports alarm changes for running gateways through host.A with TD.D, at most once per
	/// change, using gatewayAlarms as the last reported state. A not-connected gateway with a time
	/// older than AlarmMinutes is reported and marked true if it was false. A connected gateway
	/// with a recent time is reported clear and marked false if it was true. No other combination
	/// changes anything; for example, a connected gateway with an old time stays marked.
	/// </summary>
	public void CheckGatewayAlarms() {
		Hashtable values;
		bool timedOut;
		string gatewayId;
		DateTime lastTime;
		TimeSpan timeout = new TimeSpan(0, Settings.AlarmMinutes, 0);
		try {
			foreach (GatewayInstance instance in runningGateways) {
				gatewayId = instance.Id;
				if (!gatewayAlarms.ContainsKey(gatewayId)) {
					gatewayAlarms.Add(gatewayId, false);
				}
				values = BAB.A(instance.Source.Plugin, gatewayId);
				lastTime = new DateTime(global::A.D.o(values, IG.A(56725), 0L));
				timedOut = IsTimedOut(ref lastTime, timeout);
				if (!global::A.D.F(values, IG.A(55576), false)) {
					if (timedOut) {
						// Example with AlarmMinutes 5: a gateway disconnected 6 minutes ago is
						// reported on the first call, then stays quiet until it is connected with
						// a fresh time.
						if (timedOut != gatewayAlarms[gatewayId]) {
							if (timedOut && host != null) {
								host.A(DateTime.Now, TD.D, string.Format(IG.A(56758), GetGatewayName(gatewayId), (object)timeout.TotalMinutes), "");
							}
							gatewayAlarms[instance.Id] = timedOut;
						}
					}
				} else if (!timedOut) {
					if (timedOut != gatewayAlarms[gatewayId]) {
						if (host != null) {
							host.A(DateTime.Now, TD.D, string.Format(IG.A(56916), GetGatewayName(gatewayId)), "");
						}
						gatewayAlarms[instance.Id] = timedOut;
					}
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
	}

	/// <summary>
	/// Packs the message into one command table and hands it to the first running instance with the
	/// id. Returns false when the gateway is not running or the hand-over throws. The instance then
	/// moves to the end of runningGateways, so lists built from it put the least recently used
	/// gateways first. The break right after the move is required: changing the list otherwise
	/// makes the foreach enumerator throw.
	/// </summary>
	public bool SendMessageToGateway(string gatewayId, JB.EB message) {
		Hashtable values = new Hashtable();
		ArrayList commands = new ArrayList();
		bool sent = false;
		try {
			foreach (GatewayInstance instance in runningGateways) {
				if (gatewayId == instance.Id) {
					values[IG.A(56989)] = IG.A(12999);
					values[IG.A(57010)] = IG.A(57027);
					values[IG.A(57036)] = message.et.ToString();
					values[IG.A(57053)] = message.B;
					values[IG.A(57058)] = message.el;
					values[IG.A(2953)] = message.C;
					values[IG.A(12657)] = message.D;
					values[IG.A(12611)] = message.T;
					values[IG.A(12634)] = message.U;
					values[IG.A(12718)] = message.G;
					values[IG.A(12705)] = message.F;
					values[IG.A(12859)] = message.W;
					values[IG.A(14830)] = message.Y;
					values[IG.A(12970)] = message.ey.ToString();
					values[IG.A(30373)] = message.N;
					commands.Add(values);
					FAB.A(instance.Source.Plugin, gatewayId, commands);
					sent = true;
					runningGateways.Remove(instance);
					runningGateways.Add(instance);
					break;
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return sent;
	}

	/// <summary>
	/// Sends an update command with a smaller set of fields. Unlike SendMessageToGateway, it leaves
	/// the running order unchanged.
	/// </summary>
	public bool UpdateMessageOnGateway(string gatewayId, JB.EB message) {
		Hashtable values = new Hashtable();
		ArrayList commands = new ArrayList();
		bool sent = false;
		try {
			foreach (GatewayInstance instance in runningGateways) {
				if (gatewayId == instance.Id) {
					values[IG.A(56989)] = IG.A(57067);
					values[IG.A(57010)] = IG.A(57027);
					values[IG.A(57036)] = message.et.ToString();
					values[IG.A(12611)] = message.G;
					values[IG.A(12705)] = message.F;
					values[IG.A(12735)] = (object)message.er;
					values[IG.A(12756)] = message.P;
					commands.Add(values);
					FAB.A(instance.Source.Plugin, gatewayId, commands);
					sent = true;
					break;
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return sent;
	}

	/// <summary>
	/// Sends the delete command to every running instance with the id; nothing happens when none is
	/// running.
	/// </summary>
	public void DeleteMessageOnGateway(string gatewayId, JB.GB message) {
		GatewayInstance instance;
		Hashtable values = new Hashtable();
		ArrayList commands = new ArrayList();
		try {
			int index = 0;
			while (index < runningGateways.Count) {
				instance = (GatewayInstance)runningGateways[index];
				if (gatewayId == instance.Id) {
					values[IG.A(56989)] = IG.A(57098);
					values[IG.A(57010)] = IG.A(57027);
					values[IG.A(12592)] = message.fm;
					commands.Add(values);
					FAB.A(instance.Source.Plugin, gatewayId, commands);
				}
				index++;
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
	}

	/// <summary>
	/// Broadcasts the setting to every running gateway.
	/// </summary>
	public void SendSettingToGateways(string key, string value) {
		SendSettingToGateway((string)null, key, value);
	}

	/// <summary>
	/// Sends a setting command with key and value to gatewayId, or to every running gateway when
	/// null, and returns true if at least one instance got it. The same command list goes to each
	/// instance, and one failing instance does not stop the rest. Gateways that are not running get
	/// nothing and nothing is kept for later; StartGateways passes settings at start instead.
	/// </summary>
	public bool SendSettingToGateway(string gatewayId, string key, string value) {
		bool sent = false;
		GatewayInstance instance;
		Hashtable values = new Hashtable();
		ArrayList commands = new ArrayList();
		values[IG.A(56989)] = IG.A(57137);
		values[IG.A(57010)] = IG.A(57027);
		values[IG.A(57166)] = key;
		values[IG.A(3774)] = value;
		commands.Add(values);
		int index = 0;
		while (index < runningGateways.Count) {
			try {
				instance = (GatewayInstance)runningGateways[index];
				if (gatewayId == null || gatewayId == instance.Id) {
					FAB.A(instance.Source.Plugin, instance.Id, commands);
					sent = true;
				}
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				}
			}
			index++;
		}
		return sent;
	}

	public ArrayList GetGatewayMessages(int maxMessages) {
		return GetGatewayMessages((string)null, maxMessages);
	}

	/// <summary>
	/// Returns up to maxMessages buffered messages, oldest first, or null when there are none.
	/// Plugins are polled only while the buffer holds fewer than maxMessages, and each may be asked
	/// for maxMessages, so the buffer can overfill and keep the surplus. Example: with a max of
	/// 100, a buffer of 30 and two gateways returning 80 and 50, the buffer reaches 160, 100 are
	/// returned and 60 stay. Buffered messages from other gateways are returned even when gatewayId
	/// is given.
	/// </summary>
	public ArrayList GetGatewayMessages(string gatewayId, int maxMessages) {
		int index;
		GatewayInstance instance;
		ArrayList messages;
		ArrayList result = null;
		if (gatewayMessages.Count < maxMessages) {
			index = 0;
			while (index < runningGateways.Count) {
				instance = (GatewayInstance)runningGateways[index];
				if (gatewayId == null || instance.Id == gatewayId) {
					messages = YZ.A(instance.Source.Plugin, instance.Id, maxMessages);
					if (messages != null) {
						if (messages.Count > 0) {
							gatewayMessages.AddRange(messages);
						}
					}
				}
				index++;
			}
		}
		if (gatewayMessages.Count > 0) {
			int count = gatewayMessages.Count;
			if (count > maxMessages) {
				count = maxMessages;
			}
			result = new ArrayList(gatewayMessages.GetRange(0, count));
			gatewayMessages.RemoveRange(0, count);
		}
		return result;
	}

	/// <summary>
	/// Passes a plugin event to host.B with the gateway id as the sixth argument and an empty
	/// fifth; AddConnectorLogEvent puts its id in the fifth instead.
	/// </summary>
	public void AddGatewayLogEvent(Hashtable values) {
		string id = "";
		DateTime time;
		string severity, message, details;
		string client = "";
		try {
			id = global::A.D.C(values, IG.A(57010), "");
			time = global::A.D.E(values, IG.A(57183), DateTime.Now);
			severity = global::A.D.C(values, IG.A(15833), "");
			message = global::A.D.C(values, IG.A(57202), "");
			details = global::A.D.C(values, IG.A(15877), "");
			client = global::A.D.C(values, IG.A(15898), "");
			host.B(time, severity, message, details, "", id, client);
		} catch (Exception ex) {
			host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
		}
	}

	/// <summary>
	/// Copies a gateway's message table into a new message. On an exception, the fields read so far
	/// are kept and the message is still returned.
	/// </summary>
	public JB.EB ReadGatewayMessage(Hashtable values) {
		JB.EB message = new JB.EB();
		try {
			message.et = global::A.D.o(values, IG.A(57036), -1L);
			message.B = global::A.D.C(values, IG.A(57053), "");
			message.el = global::A.D.C(values, IG.A(57058), "");
			message.C = global::A.D.C(values, IG.A(2953), "");
			message.D = global::A.D.C(values, IG.A(12657), "");
			message.L = global::A.D.C(values, IG.A(51667), "");
			message.I = global::A.D.C(values, IG.A(57225), "");
		} catch (Exception ex) {
			host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
		}
		return message;
	}

	/// <summary>
	/// Builds a message from a gateway's update table: ids, status fields, flags and two times. An
	/// exception keeps the fields read so far.
	/// </summary>
	public JB.EB ReadGatewayMessageUpdate(Hashtable values) {
		JB.EB message = new JB.EB();
		try {
			message.J = global::A.D.C(values, IG.A(57010), "");
			message.K = global::A.D.C(values, IG.A(57252), "");
			message.et = global::A.D.o(values, IG.A(57036), -1L);
			message.E = global::A.D.C(values, IG.A(57273), "");
			message.O = global::A.D.C(values, IG.A(12592), "");
			message.D = global::A.D.C(values, IG.A(12657), "");
			message.em = global::A.D.o(values, IG.A(12680), 1L);
			message.er = global::A.D.o(values, IG.A(12735), -1L);
			message.P = global::A.D.C(values, IG.A(12756), "");
			message.Q = global::A.D.C(values, IG.A(12800), "");
			message.R = global::A.D.C(values, IG.A(12819), "");
			message.Q = global::A.D.C(values, IG.A(12800), "");
			message.es = global::A.D.F(values, IG.A(57280), false);
			message.ep = global::A.D.E(values, IG.A(12552), DateTime.Now);
			message.eq = global::A.D.E(values, IG.A(12569), DateTime.MaxValue);
			message.ev = global::A.D.F(values, IG.A(57309), false);
			message.W = global::A.D.C(values, IG.A(12859), "");
			message.X = global::A.D.C(values, IG.A(12880), "");
			message.Z = global::A.D.C(values, IG.A(14830), "");
			message.M = global::A.D.C(values, IG.A(12487), "");
			message.N = global::A.D.C(values, IG.A(30373), "");
			message.fb = global::A.D.F(values, IG.A(57344), true);
			message.fc = global::A.D.F(values, IG.A(57371), false);
		} catch (Exception ex) {
			host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
		}
		return message;
	}

	/// <summary>
	/// Builds a message from a gateway's status table; it covers fewer fields than
	/// ReadGatewayMessageUpdate.
	/// </summary>
	public JB.EB ReadGatewayMessageStatus(Hashtable values) {
		JB.EB message = new JB.EB();
		try {
			message.J = global::A.D.C(values, IG.A(57010), "");
			message.K = global::A.D.C(values, IG.A(57252), "");
			message.O = global::A.D.C(values, IG.A(12592), "");
			message.er = global::A.D.o(values, IG.A(12735), -1L);
			message.P = global::A.D.C(values, IG.A(12756), "");
			message.Q = global::A.D.C(values, IG.A(12800), "");
			message.R = global::A.D.C(values, IG.A(12819), "");
			message.eq = global::A.D.E(values, IG.A(12569), DateTime.MaxValue);
			message.ev = global::A.D.F(values, IG.A(57309), false);
			message.W = global::A.D.C(values, IG.A(12859), "");
			message.X = global::A.D.C(values, IG.A(12880), "");
			message.Z = global::A.D.C(values, IG.A(14830), "");
		} catch (Exception ex) {
			host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
		}
		return message;
	}

	/// <summary>
	/// Builds a query from a gateway's table. The text keeps only characters at or above a space,
	/// plus carriage return and line feed; for example, "a\tb\r\n" becomes "ab\r\n". The boolean
	/// read under IG.A(57404) is true when the stored text equals IG.A(45242), which is also the
	/// third argument used for a missing key.
	/// </summary>
	public JB.FB ReadGatewayQuery(Hashtable values) {
		JB.FB query = new JB.FB();
		string text = "";
		try {
			query.I = global::A.D.C(values, IG.A(57010), "");
			query.J = global::A.D.C(values, IG.A(57252), "");
			query.fi = global::A.D.E(values, IG.A(12569), DateTime.Now);
			query.fh = global::A.D.E(values, IG.A(12552), DateTime.Now);
			query.B = global::A.D.C(values, IG.A(57053), "");
			query.A = global::A.D.C(values, IG.A(57058), "");
			text = global::A.D.C(values, IG.A(2953), "");
			query.C = "";
			char character;
			string source = text;
			int index = 0;
			while (index < source.Length) {
				character = source[index];
				if (character >= ' ' || character == '\r' || character == '\n') {
					query.C = query.C + character;
				}
				index++;
			}
			query.D = global::A.D.C(values, IG.A(12657), "");
			query.E = global::A.D.C(values, IG.A(12592), "");
			query.fd = global::A.D.o(values, IG.A(14683), -1L);
			query.ff = global::A.D.o(values, IG.A(14747), -1L);
			query.fe = global::A.D.o(values, IG.A(14706), -1L);
			query.fg = global::A.D.C(values, IG.A(57404), IG.A(45242)) == IG.A(45242);
			query.G = global::A.D.C(values, IG.A(3401), "");
			query.H = global::A.D.C(values, IG.A(57273), "");
			query.M = global::A.D.C(values, IG.A(12859), "");
			query.N = global::A.D.C(values, IG.A(14830), "");
			query.F = global::A.D.C(values, IG.A(12705), "");
			query.O = global::A.D.C(values, IG.A(14803), "");
		} catch (Exception ex) {
			host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
		}
		return query;
	}

	/// <summary>
	/// Opens a record read on the gateway thread plugin whose code is the IG.A(51682) value. JAB.A
	/// is called on every gateway thread plugin, the matching one just before KAB.A receives the
	/// values, and readId records the code. Returns false for an empty or unknown code. The
	/// sequence is StartGatewayRead, then ReadGatewayRecords for batches, then EndGatewayRead.
	/// </summary>
	public bool StartGatewayRead(Hashtable values) {
		bool started = false;
		try {
			string code = global::A.D.C(values, IG.A(51682), "");
			if (code != "") {
				foreach (PluginThread pluginThread in gatewayThreads) {
					if (pluginThread.Code == code) {
						JAB.A(pluginThread.Plugin);
						KAB.A(pluginThread.Plugin, values);
						readId = code;
						started = true;
					} else {
						JAB.A(pluginThread.Plugin);
					}
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return started;
	}

	/// <summary>
	/// Returns LAB.A's result for the plugin named by readId, with 100 as the batch argument, or
	/// null when no read is open. Unlike ReadConnectorRecords, the read stays open; JAB.A is called
	/// on every other gateway thread plugin each time.
	/// </summary>
	public ArrayList ReadGatewayRecords() {
		ArrayList records = null;
		try {
			if (readId != null) {
				foreach (PluginThread pluginThread in gatewayThreads) {
					if (pluginThread.Code == readId) {
						records = LAB.A(pluginThread.Plugin, 100);
					} else {
						JAB.A(pluginThread.Plugin);
					}
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return records;
	}

	/// <summary>
	/// Calls JAB.A on every gateway thread plugin and clears readId, which also ends a connector
	/// read, since both share the field.
	/// </summary>
	public void EndGatewayRead() {
		try {
			foreach (PluginThread pluginThread in gatewayThreads) {
				JAB.A(pluginThread.Plugin);
			}
			readId = null;
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
	}

	/// <summary>
	/// Gets a control from the first user-interface plugin with the given code and records the
	/// gateway id once in gatewayInterfaceInstances. Returns null when no plugin has the code.
	/// </summary>
	public UserControl GetGatewayUserInterface(string gatewayId, string code) {
		UserControl control = null;
		PluginUserInterface plugin;
		GatewayUserInterfaceInstance instance;
		bool found;
		int index = 0;
		while (index < gatewayInterfaces.Count) {
			plugin = (PluginUserInterface)gatewayInterfaces[index];
			if (plugin.Code == code) {
				control = MAB.A(plugin.Plugin, gatewayId);
				found = false;
				int instanceIndex = 0;
				while (instanceIndex < gatewayInterfaceInstances.Count) {
					instance = (GatewayUserInterfaceInstance)gatewayInterfaceInstances[instanceIndex];
					if (instance.Id == gatewayId) {
						found = true;
						break;
					}
					instanceIndex++;
				}
				if (found) {
					break;
				}
				instance = new GatewayUserInterfaceInstance();
				instance.Id = gatewayId;
				instance.Source = plugin;
				gatewayInterfaceInstances.Add(instance);
				break;
			}
			index++;
		}
		return control;
	}

	/// <summary>
	/// Calls NAB.A on the first user-interface plugin of the gateway's type. The gateway must still
	/// be in Gateways, because its type is found by id.
	/// </summary>
	public void DeleteGatewayUserInterface(string gatewayId) {
		Gateway gateway = GetGatewayById(gatewayId);
		foreach (PluginUserInterface plugin in gatewayInterfaces) {
			if (gateway != null) {
				if (plugin.Code == gateway.Type) {
					NAB.A(plugin.Plugin, gatewayId);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Settings text from OAB.A on the plugin of the gateway's type; if several plugins share the
	/// code, the last one wins. Empty for an unknown gateway.
	/// </summary>
	public string GetGatewayUserInterfaceSettings(string gatewayId) {
		string result = "";
		PluginUserInterface plugin;
		Gateway gateway = GetGatewayById(gatewayId);
		if (gateway != null) {
			int index = 0;
			while (index < gatewayInterfaces.Count) {
				plugin = (PluginUserInterface)gatewayInterfaces[index];
				if (plugin.Code == gateway.Type) {
					result = OAB.A(plugin.Plugin);
				}
				index++;
			}
		}
		return result;
	}

	/// <summary>
	/// Passes the gateway's stored Settings to every user-interface plugin of its type through
	/// PAB.A.
	/// </summary>
	public void LoadGatewayUserInterfaceSettings(string gatewayId) {
		PluginUserInterface plugin;
		Gateway gateway = GetGatewayById(gatewayId);
		if (gateway != null) {
			int index = 0;
			while (index < gatewayInterfaces.Count) {
				plugin = (PluginUserInterface)gatewayInterfaces[index];
				if (plugin.Code == gateway.Type) {
					PAB.A(plugin.Plugin, gateway.Settings);
				}
				index++;
			}
		}
	}

	/// <summary>
	/// Control from QAB.A of the plugin matching the gateway's type; the last match wins, and the
	/// result is null when there is none.
	/// </summary>
	public UserControl GetGatewayUserInterfaceControl(string gatewayId) {
		UserControl control = null;
		PluginUserInterface plugin;
		Gateway gateway = GetGatewayById(gatewayId);
		if (gateway != null) {
			int index = 0;
			while (index < gatewayInterfaces.Count) {
				plugin = (PluginUserInterface)gatewayInterfaces[index];
				if (plugin.Code == gateway.Type) {
					control = QAB.A(plugin.Plugin);
				}
				index++;
			}
		}
		return control;
	}

	/// <summary>
	/// Copies each gateway user-interface plugin's descriptor into an info object and keeps only
	/// those for which RAB.A returns a control, in plugin list order.
	/// </summary>
	public ArrayList GetGatewayPluginInfo() {
		ArrayList result = new ArrayList();
		GatewayUserInterfaceInfo info;
		PluginUserInterface plugin;
		int index = 0;
		while (index < gatewayInterfaces.Count) {
			plugin = (PluginUserInterface)gatewayInterfaces[index];
			info = new GatewayUserInterfaceInfo();
			info.Kind = plugin.Kind;
			info.Code = plugin.Code;
			info.Name = plugin.Name;
			info.Description = plugin.Description;
			info.Details = plugin.Details;
			info.DefaultEnabled = plugin.DefaultEnabled;
			info.DefaultSend = plugin.DefaultSend;
			info.DefaultReceive = plugin.DefaultReceive;
			info.MaxInstances = plugin.MaxInstances;
			info.Source = plugin;
			if (RAB.A(plugin.Plugin) != null) {
				info.UserInterface = RAB.A(plugin.Plugin);
			}
			if (info.UserInterface != null) {
				result.Add(info);
			}
			index++;
		}
		return result;
	}

	/// <summary>
	/// A null id sends values to every gateway user-interface plugin. Otherwise, a configured
	/// gateway sends them only to the first plugin of its type, and an id that matches no gateway
	/// is tried as a plugin code, again stopping at the first match.
	/// </summary>
	public void SetGatewayUserInterfaceValues(string gatewayId, Hashtable values) {
		Gateway gateway;
		if (gatewayId == null) {
			foreach (PluginUserInterface plugin in gatewayInterfaces) {
				SAB.A(plugin.Plugin, values);
			}
		} else {
			gateway = GetGatewayById(gatewayId);
			foreach (PluginUserInterface plugin in gatewayInterfaces) {
				if (gateway != null) {
					if (plugin.Code != gateway.Type) {
						continue;
					}
					SAB.A(plugin.Plugin, values);
					break;
				}
				if (plugin.Code == gatewayId) {
					SAB.A(plugin.Plugin, values);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Starts every configured connector.
	/// </summary>
	public void StartAllConnectors() {
		StartConnectors((string)null);
	}

	/// <summary>
	/// Connector counterpart of StartGateways, with its own license limit and status texts. The
	/// start settings add the license XML, the folder list, the installation id and credentials,
	/// but not startupPath. The key that carries userDataPath for gateways carries logPath here.
	/// After the instance is recorded, the formats, credentials, settings XML and configuration XML
	/// are resent, and the connector gets the gateway status line. All of these reach only running
	/// instances, so they must follow the Add.
	/// </summary>
	public void StartConnectors(string connectorId) {
		int index, threadIndex;
		Connector connector;
		PluginThread pluginThread;
		ConnectorInstance instance;
		bool active, started;
		Hashtable settings;
		ConnectionStatus[] statuses = new ConnectionStatus[Connectors.Count];
		index = 0;
		while (index < Connectors.Count) {
			connector = (Connector)Connectors[index];
			bool found = false;
			foreach (ConnectionStatus status in Status.ConnectorStatus) {
				if (status.Id == connector.Id) {
					statuses[index] = status;
					found = true;
				}
			}
			if (!found) {
				statuses[index] = new ConnectionStatus();
				statuses[index].Name = connector.Name;
				statuses[index].Id = connector.Id;
			}
			if (connectorId == null || connector.Id == connectorId) {
				// Same license rule as for gateways, applied with MaxConnectors.
				if (License.Type != LicenseType.None && (License.MaxConnectors == -1 || runningConnectors.Count < License.MaxConnectors)) {
					try {
						active = connector.Enabled && (connector.ReceiveEnabled || connector.SendEnabled);
						if (active) {
							started = false;
							threadIndex = 0;
							while (threadIndex < connectorThreads.Count) {
								pluginThread = (PluginThread)connectorThreads[threadIndex];
								if (pluginThread.Code == connector.Type) {
									settings = new Hashtable();
									settings[IG.A(12487)] = connector.Id;
									settings[IG.A(30373)] = connector.Name;
									settings[IG.A(56037)] = connector.Xml;
									settings[IG.A(55792)] = connector.Status;
									settings[IG.A(56064)] = License.ShortName;
									settings[IG.A(56095)] = Status.Title;
									settings[IG.A(56157)] = pluginPath;
									settings[IG.A(56190)] = dataPath;
									settings[IG.A(56219)] = logPath;
									settings[IG.A(57453)] = GetLicenseXml();
									settings[IG.A(56289)] = GetPluginSettingsXml();
									settings[IG.A(55913)] = GetConnectorFoldersXml();
									settings[IG.A(53595)] = Settings.InstallationId;
									settings[IG.A(57476)] = Settings.UserName;
									settings[IG.A(57503)] = Settings.Password;
									settings[IG.A(53672)] = Settings.DateTimeFormat;
									settings[IG.A(53630)] = Settings.DateFormat;
									settings[IG.A(53651)] = Settings.TimeFormat;
									settings[IG.A(54309)] = Settings.LoadBalancing.ToString();
									settings[IG.A(56306)] = Settings.MessageFormat;
									settings[IG.A(54391)] = Settings.AutoReconnect.ToString();
									settings[IG.A(54444)] = Settings.RetryFailed.ToString();
									settings[IG.A(54503)] = Settings.StoreSent.ToString();
									settings[IG.A(54558)] = Settings.StoreReceived.ToString();
									settings[IG.A(54613)] = Settings.ConvertCharacters.ToString();
									settings[IG.A(54754)] = Settings.SplitLongMessages.ToString();
									settings[IG.A(54817)] = Settings.RequestReports.ToString();
									settings[IG.A(54713)] = Settings.GatewayTimeout.ToString();
									settings[IG.A(52217)] = connectionString;
									UZ.A(pluginThread.Plugin, connector.Id, settings);
									instance = new ConnectorInstance();
									instance.Id = connector.Id;
									instance.Source = pluginThread;
									runningConnectors.Add(instance);
									started = true;
									statuses[index].Name = connector.Name;
									statuses[index].Connected = false;
									statuses[index].Text = Localizer.GetString(IG.A(56347));
									SendSettingToConnector(connector.Id, IG.A(53595), Settings.InstallationId);
									SendSettingToConnector(connector.Id, IG.A(57476), Settings.UserName);
									SendSettingToConnector(connector.Id, IG.A(57503), Settings.Password);
									SendSettingToConnector(connector.Id, IG.A(53630), Settings.DateFormat);
									SendSettingToConnector(connector.Id, IG.A(53651), Settings.TimeFormat);
									SendSettingToConnector(connector.Id, IG.A(53672), Settings.DateTimeFormat);
									SendSettingToConnector(connector.Id, IG.A(52268), SettingsXml);
									SendSettingToConnector(connector.Id, IG.A(52026), gatewaysXml);
									SendGatewayStatusToConnectors(connector.Id);
								}
								threadIndex++;
							}
							if (!started) {
								statuses[index].Connected = false;
								statuses[index].Text = string.Format(Localizer.GetString(IG.A(57522)), connector.Type);
							}
						} else {
							statuses[index].Connected = false;
							statuses[index].Text = Localizer.GetString(IG.A(57593));
						}
					} catch (Exception ex) {
						statuses[index].Connected = false;
						statuses[index].Text = Localizer.GetString(IG.A(57593));
						host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
					}
				} else {
					statuses[index].Connected = false;
					statuses[index].Text = Localizer.GetString(IG.A(56522));
				}
			}
			// Cleared for every configured connector on each call.
			connector.Status = null;
			index++;
		}
		Status.ConnectorStatus = statuses;
	}

	public void StopConnectors(TimeSpan timeout) {
		StopConnectors((string)null, timeout);
	}

	/// <summary>
	/// Same four passes as StopGateways, applied to runningConnectors and draining into
	/// connectorMessages.
	/// </summary>
	public void StopConnectors(string connectorId, TimeSpan timeout) {
		int index;
		ConnectorInstance instance;
		DateTime deadline;
		ArrayList messages;
		bool stopped;
		Hashtable values;
		DateTime now = DateTime.Now;
		deadline = now.Add(timeout);
		stopped = false;
		index = 0;
		while (index < runningConnectors.Count) {
			instance = (ConnectorInstance)runningConnectors[index];
			if (connectorId == null || instance.Id == connectorId) {
				try {
					CAB.A(instance.Source.Plugin, instance.Id);
					foreach (ConnectionStatus status in Status.ConnectorStatus) {
						if (status.Id == instance.Id) {
							status.Connected = false;
							status.Text = Localizer.GetString(IG.A(56577));
						}
					}
				} catch (Exception ex) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				}
			}
			index++;
		}
		while (!stopped && DateTime.Now < deadline) {
			stopped = true;
			index = 0;
			while (index < runningConnectors.Count) {
				instance = (ConnectorInstance)runningConnectors[index];
				if (connectorId == null || instance.Id == connectorId) {
					try {
						values = BAB.A(instance.Source.Plugin, instance.Id);
						if (global::A.D.C(values, IG.A(55589), "") != IG.A(56618)) {
							stopped = false;
						}
					} catch (Exception ex) {
						if (host != null) {
							host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
						}
					}
				}
				index++;
			}
			System.Threading.Thread.Sleep(50);
		}
		index = 0;
		while (index < runningConnectors.Count) {
			instance = (ConnectorInstance)runningConnectors[index];
			if (connectorId == null || connectorId == instance.Id) {
				messages = YZ.A(instance.Source.Plugin, instance.Id, 100);
				while (messages != null && messages.Count > 0) {
					connectorMessages.AddRange(messages);
					messages = YZ.A(instance.Source.Plugin, instance.Id, 100);
				}
			}
			index++;
		}
		index = 0;
		while (index < runningConnectors.Count) {
			instance = (ConnectorInstance)runningConnectors[index];
			if (connectorId == null || connectorId == instance.Id) {
				XZ.A(instance.Source.Plugin, instance.Id);
				runningConnectors[index] = null;
				runningConnectors.RemoveAt(index);
				index--;
			}
			index++;
		}
	}

	/// <summary>
	/// Updates every connector status entry with the id in place; an unknown id changes nothing.
	/// </summary>
	public void SetConnectorStatus(string connectorId, string text, bool connected, bool sendEnabled, bool receiveEnabled) {
		foreach (ConnectionStatus status in Status.ConnectorStatus) {
			if (status.Id == connectorId) {
				status.Text = text;
				status.Connected = connected;
				status.SendEnabled = sendEnabled;
				status.ReceiveEnabled = receiveEnabled;
			}
		}
	}

	/// <summary>
	/// Snapshot array of running connector ids, in start order.
	/// </summary>
	public string[] GetRunningConnectorIds() {
		string[] ids = new string[runningConnectors.Count];
		int index = 0;
		while (index < runningConnectors.Count) {
			ids[index] = ((ConnectorInstance)runningConnectors[index]).Id;
			index++;
		}
		return ids;
	}

	/// <summary>
	/// Ids of running connectors that have a route to gatewayId with both Enabled and SendEnabled
	/// set. Routes from SetConfigurationXml or AddGateway keep Enabled at its default of true, so
	/// the route's send flag decides. A connector with two such routes appears twice.
	/// </summary>
	public ArrayList GetConnectorsUsingGateway(string gatewayId) {
		ArrayList ids = new ArrayList();
		Connector connector;
		foreach (ConnectorInstance instance in runningConnectors) {
			connector = GetConnectorById(instance.Id);
			foreach (Gateway route in connector.Gateways) {
				if (route.Id == gatewayId) {
					if (route.Enabled && route.SendEnabled) {
						ids.Add(instance.Id);
					}
				}
			}
		}
		return ids;
	}

	public bool IsConnectorRunning(string connectorId) {
		bool running = false;
		foreach (ConnectorInstance instance in runningConnectors) {
			if (instance.Id == connectorId) {
				running = true;
				break;
			}
		}
		return running;
	}

	public ArrayList GetConnectorMessages(int maxMessages) {
		return GetConnectorMessages((string)null, maxMessages);
	}

	/// <summary>
	/// Same buffering rules as GetGatewayMessages, applied to connector plugins.
	/// </summary>
	public ArrayList GetConnectorMessages(string connectorId, int maxMessages) {
		int index, count;
		ConnectorInstance instance;
		ArrayList messages;
		ArrayList result = null;
		if (connectorMessages.Count < maxMessages) {
			index = 0;
			while (index < runningConnectors.Count) {
				instance = (ConnectorInstance)runningConnectors[index];
				if (connectorId == null || instance.Id == connectorId) {
					messages = YZ.A(instance.Source.Plugin, instance.Id, maxMessages);
					if (messages != null) {
						if (messages.Count > 0) {
							connectorMessages.AddRange(messages);
						}
					}
				}
				index++;
			}
		}
		if (connectorMessages.Count > 0) {
			count = connectorMessages.Count;
			if (count > maxMessages) {
				count = maxMessages;
			}
			result = new ArrayList(connectorMessages.GetRange(0, count));
			connectorMessages.RemoveRange(0, count);
		}
		return result;
	}

	/// <summary>
	/// Same as AddGatewayLogEvent, except the connector id goes in the fifth argument and the sixth
	/// is empty.
	/// </summary>
	public void AddConnectorLogEvent(Hashtable values) {
		string id = "";
		DateTime time;
		string severity, message, details;
		string client = "";
		try {
			id = global::A.D.C(values, IG.A(57010), "");
			time = global::A.D.E(values, IG.A(57183), DateTime.Now);
			severity = global::A.D.C(values, IG.A(15833), "");
			message = global::A.D.C(values, IG.A(57202), "");
			details = global::A.D.C(values, IG.A(15877), "");
			client = global::A.D.C(values, IG.A(15898), "");
			host.B(time, severity, message, details, id, "", client);
		} catch (Exception ex) {
			host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
		}
	}

	/// <summary>
	/// Builds a message from a connector's table, with the time read as ticks, sets er to JB.dr and
	/// routes it at once through RouteMessage, so the returned message already carries its gateway
	/// lists. An exception, including one from routing, goes to host.A, and the partly filled
	/// message is still returned.
	/// </summary>
	public JB.EB ReadConnectorMessage(Hashtable values) {
		JB.EB message = new JB.EB();
		try {
			message.M = global::A.D.C(values, IG.A(57010), "");
			message.N = global::A.D.C(values, IG.A(57252), "");
			message.B = global::A.D.C(values, IG.A(57053), "");
			message.el = global::A.D.C(values, IG.A(57058), "");
			message.C = global::A.D.C(values, IG.A(2953), "");
			message.D = global::A.D.C(values, IG.A(12657), "");
			message.L = global::A.D.C(values, IG.A(51667), "");
			message.F = global::A.D.C(values, IG.A(12705), "");
			message.G = global::A.D.C(values, IG.A(12718), "");
			message.T = global::A.D.C(values, IG.A(12611), "");
			message.U = global::A.D.C(values, IG.A(12634), "");
			message.ew = global::A.D.o(values, IG.A(49123), 0L);
			message.W = global::A.D.C(values, IG.A(12859), "");
			message.Y = global::A.D.C(values, IG.A(14830), "");
			message.ex = new DateTime(global::A.D.o(values, IG.A(27681), 0L));
			message.ey = global::A.D.o(values, IG.A(12970), 0L);
			message.er = JB.dr;
			RouteMessage(message);
		} catch (Exception ex) {
			host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
		}
		return message;
	}

	/// <summary>
	/// Chooses gateways for a message from the routes of the connector whose id is message.M. A
	/// route qualifies only when all of these hold: its send flag is on; its filter, if enabled,
	/// accepts the chosen field; and the gateway exists, can send and is not in alarm. Chosen
	/// routes go to message.en or message.eo, and the same choices are written to message.H and
	/// message.I. Each entry is IG.A(628), the gateway id, IG.A(27379) and the value, and entries
	/// are joined by IG.A(21878). An unknown connector leaves both strings empty.
	/// </summary>
	public void RouteMessage(JB.EB message) {
		Connector connector;
		JB.DB route;
		Gateway gateway;
		Gateway routeGateway;
		string filter;
		string primaryGateways = "";
		string backupGateways = "";
		string[] gatewayLists;
		int index = 0;
		connector = null;
		// The loop ends at the first match because connector then stays non-null.
		while (connector == null && index < Connectors.Count) {
			connector = (Connector)Connectors[index];
			if (connector.Id != message.M) {
				connector = null;
			}
			index++;
		}
		if (connector != null) {
			index = 0;
			while (index < connector.Gateways.Count) {
				route = new JB.DB();
				routeGateway = (Gateway)connector.Gateways[index];
				if (routeGateway.SendEnabled) {
					route.A = routeGateway.Id;
					gateway = GetGatewayById(route.A);
					long value;
					bool added;
					// The filter reads message.B for ToAddress, message.el for FromAddress and
					// message.D for MessageType. Any other stored number turns filtering off for
					// that route.
					if (routeGateway.FilterEnabled) {
						bool knownFilter = true;
						string filterValue = "";
						if (routeGateway.FilterType == GatewayFilterType.ToAddress) {
							filterValue = message.B;
						} else if (routeGateway.FilterType == GatewayFilterType.FromAddress) {
							filterValue = message.el;
						} else if (routeGateway.FilterType == GatewayFilterType.MessageType) {
							filterValue = message.D;
						} else {
							knownFilter = false;
						}
						if (knownFilter) {
							filter = routeGateway.Filter;
							// A filter wrapped in IG.A(575) and IG.A(578) whose inner text QH.A
							// accepts goes to global::A.B.A, and an exception there drops the
							// route. Any other filter goes to MatchesFilter, ignoring case.
							if (filter.Trim().StartsWith(IG.A(575)) && filter.Trim().EndsWith(IG.A(578)) && QH.A(filter.Trim().Trim('[', ']'))) {
								try {
									if (!global::A.B.A(filterValue, new string[] { filter })) {
										gateway = null;
									}
								} catch (Exception ex) {
									gateway = null;
									host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
								}
							} else if (!MatchesFilter(filterValue, filter, true)) {
								gateway = null;
							}
						}
					}
					if (gateway != null && gateway.Enabled && gateway.SendEnabled) {
						if (!IsGatewayInAlarm(route.A)) {
							// The route priority becomes the fallback value when a list names the
							// gateway without a number or the list is blank.
							route.ek = routeGateway.Priority;
							// When message.L contains IG.A(2493), it is split on '|' into a
							// primary part and a backup part. A gateway found in the first part
							// with a value of 0 or more goes to primary; otherwise, one found in
							// the second part goes to backup. Blank parts are skipped, so with
							// both blank no route is chosen. Example: with parts "GW1:0" and
							// "GW2", GW1 goes to primary, because the test is >= 0, and GW2 goes
							// to backup. Parts beyond the second are ignored.
							if (message.L.Contains(IG.A(2493))) {
								gatewayLists = message.L.Split('|');
								if (gatewayLists.Length >= 2) {
									added = false;
									if (gatewayLists[0].Trim() != "") {
										value = GetRouteValue(gateway.Id, gatewayLists[0], route.ek);
										if (value >= 0L) {
											added = true;
											if (primaryGateways != "") {
												primaryGateways = primaryGateways + IG.A(21878);
											}
											primaryGateways = string.Concat(new object[] { primaryGateways, IG.A(628), route.A, IG.A(27379), value });
											message.en.Add(route);
										}
									}
									if (!added) {
										if (gatewayLists[1].Trim() != "") {
											value = GetRouteValue(gateway.Id, gatewayLists[1], route.ek);
											if (value >= 0L) {
												if (backupGateways != "") {
													backupGateways = backupGateways + IG.A(21878);
												}
												backupGateways = string.Concat(new object[] { backupGateways, IG.A(628), route.A, IG.A(27379), value });
												message.eo.Add(route);
											}
										}
									}
								}
							} else {
								// Without the split form, all of message.L is one list, and a
								// blank list gives every gateway the route priority. Here the
								// value must be above 0, so "GW1:0", a negative number or a
								// gateway missing from a non-blank list leaves the route out.
								// Usage then picks the list: Backup goes to backup, and Primary or
								// None go to primary.
								value = GetRouteValue(gateway.Id, message.L, route.ek);
								if (value > 0L) {
									if (routeGateway.Usage == GatewaySendUsage.Backup) {
										if (backupGateways != "") {
											backupGateways = backupGateways + IG.A(21878);
										}
										backupGateways = string.Concat(new object[] { backupGateways, IG.A(628), route.A, IG.A(27379), value });
										message.eo.Add(route);
									} else {
										if (primaryGateways != "") {
											primaryGateways = primaryGateways + IG.A(21878);
										}
										primaryGateways = string.Concat(new object[] { primaryGateways, IG.A(628), route.A, IG.A(27379), value });
										message.en.Add(route);
									}
								}
							}
						}
					}
				}
				index++;
			}
			// The connector defaults are copied whenever the connector is found, even if no route
			// was chosen.
			message.ez = connector.DefaultValidity;
			message.fa = connector.DefaultPriority;
		}
		message.H = primaryGateways;
		message.I = backupGateways;
	}

	/// <summary>
	/// Looks gatewayId up in a ';'-separated list whose items are gateway names, or ids, each
	/// optionally followed by ':' and a number. Returns defaultValue for a blank list, the item's
	/// number when present, defaultValue when the number is missing or unparsable, and -1 when the
	/// gateway is not listed. Example with defaultValue 3 and the list "GW1:5; GW2": GW1 gives 5,
	/// GW2 gives 3, and any other gateway gives -1.
	/// </summary>
	private long GetRouteValue(string gatewayId, string gatewayList, long defaultValue) {
		long result = -1L;
		if (gatewayList.Trim() == "") {
			result = defaultValue;
		} else {
			string[] parts;
			foreach (string item in gatewayList.Split(';')) {
				parts = item.Split(':');
				if (GetGatewayIdByName(parts[0].Trim()) == gatewayId) {
					result = defaultValue;
					try {
						result = long.Parse(parts[1].Trim());
					} catch {
					}
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Reads only the connector id and two message fields from an update table.
	/// </summary>
	public JB.EB ReadConnectorMessageUpdate(Hashtable values) {
		JB.EB message = new JB.EB();
		try {
			message.M = global::A.D.C(values, IG.A(57010), "");
			message.G = global::A.D.C(values, IG.A(12611), "");
			message.F = global::A.D.C(values, IG.A(12705), "");
		} catch (Exception ex) {
			host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
		}
		return message;
	}

	/// <summary>
	/// Connector counterpart of GetGatewayLastRead: with a null id the last running connector's
	/// value wins, and the result is 0 when nothing is read.
	/// </summary>
	public long GetConnectorLastRead(string connectorId, ConnectorCounter counter) {
		long result = 0L;
		int index = 0;
		while (index < runningConnectors.Count) {
			ConnectorInstance instance = (ConnectorInstance)runningConnectors[index];
			if (connectorId == null || instance.Id == connectorId) {
				try {
					Hashtable values = BAB.A(instance.Source.Plugin, instance.Id);
					if (counter == ConnectorCounter.Received) {
						result = global::A.D.o(values, IG.A(57654), 0L);
					} else if (counter == ConnectorCounter.Sent) {
						result = global::A.D.o(values, IG.A(57703), 0L);
					}
				} catch (Exception ex) {
					if (host != null) {
						host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
					}
				}
			}
			index++;
		}
		return result;
	}

	/// <summary>
	/// Sends a message back to every running instance of connectorId. When message.A is set, it
	/// sends a status command with ids, status fields and validity; otherwise, a full message
	/// command with addresses, text, ids and times as ticks. Returns true if any instance got it.
	/// </summary>
	public bool SendMessageStatusToConnector(string connectorId, JB.EB message) {
		bool sent = false;
		ConnectorInstance instance;
		Hashtable values = new Hashtable();
		ArrayList commands = new ArrayList();
		try {
			int index = 0;
			while (index < runningConnectors.Count) {
				instance = (ConnectorInstance)runningConnectors[index];
				if (connectorId == instance.Id) {
					if (message.A) {
						values[IG.A(56989)] = IG.A(57738);
						values[IG.A(57010)] = IG.A(57027);
						values[IG.A(12592)] = message.O;
						values[IG.A(12611)] = message.T;
						values[IG.A(12634)] = message.U;
						values[IG.A(12735)] = message.er.ToString();
						values[IG.A(12756)] = message.P;
						values[IG.A(12800)] = message.Q;
						values[IG.A(12819)] = message.R;
						long validUntil = message.eq.Ticks;
						values[IG.A(12569)] = validUntil.ToString();
						values[IG.A(12859)] = message.W;
						values[IG.A(12880)] = message.X;
						values[IG.A(14830)] = message.Z;
						values[IG.A(12705)] = message.F;
						values[IG.A(12718)] = message.G;
					} else {
						values[IG.A(56989)] = IG.A(39608);
						values[IG.A(57010)] = IG.A(57027);
						values[IG.A(57053)] = message.B;
						values[IG.A(57058)] = message.el;
						values[IG.A(2953)] = message.C;
						values[IG.A(12592)] = message.O;
						values[IG.A(12611)] = message.T;
						values[IG.A(12634)] = message.U;
						values[IG.A(12657)] = message.D;
						values[IG.A(12680)] = message.em.ToString();
						values[IG.A(12735)] = message.er.ToString();
						values[IG.A(12756)] = message.P;
						values[IG.A(12777)] = message.S;
						values[IG.A(12800)] = message.Q;
						values[IG.A(12819)] = message.R;
						values[IG.A(12510)] = message.J;
						values[IG.A(12529)] = message.K;
						values[IG.A(57273)] = message.E;
						long sentTime = message.ep.Ticks;
						values[IG.A(12552)] = sentTime.ToString();
						long validUntil = message.eq.Ticks;
						values[IG.A(12569)] = validUntil.ToString();
						values[IG.A(12705)] = message.F;
						values[IG.A(12718)] = message.G;
						values[IG.A(12859)] = message.W;
						values[IG.A(12487)] = message.M;
						values[IG.A(30373)] = message.N;
					}
					commands.Add(values);
					FAB.A(instance.Source.Plugin, connectorId, commands);
					sent = true;
				}
				index++;
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return sent;
	}

	/// <summary>
	/// Sends a query command with the query's fields, its two times as ticks, to every running
	/// instance with the id; returns false when none is running or the hand-over throws.
	/// </summary>
	public bool SendQueryToConnector(string connectorId, JB.FB query) {
		bool sent = false;
		ConnectorInstance instance;
		Hashtable values = new Hashtable();
		ArrayList commands = new ArrayList();
		try {
			int index = 0;
			while (index < runningConnectors.Count) {
				instance = (ConnectorInstance)runningConnectors[index];
				if (connectorId == instance.Id) {
					values[IG.A(56989)] = IG.A(14845);
					values[IG.A(57010)] = IG.A(57027);
					values[IG.A(57058)] = query.A;
					values[IG.A(57053)] = query.B;
					values[IG.A(2953)] = query.C;
					values[IG.A(12592)] = query.E;
					values[IG.A(14683)] = query.fd.ToString();
					values[IG.A(14706)] = query.fe.ToString();
					values[IG.A(14747)] = query.ff.ToString();
					values[IG.A(12657)] = query.D;
					values[IG.A(3401)] = query.G;
					values[IG.A(57273)] = query.H;
					values[IG.A(12510)] = query.I;
					values[IG.A(12529)] = query.J;
					long fromTicks = query.fh.Ticks;
					values[IG.A(12552)] = fromTicks.ToString();
					long toTicks = query.fi.Ticks;
					values[IG.A(12569)] = toTicks.ToString();
					values[IG.A(12859)] = query.M;
					values[IG.A(14830)] = query.N;
					values[IG.A(12705)] = query.F;
					values[IG.A(14803)] = query.O;
					commands.Add(values);
					FAB.A(instance.Source.Plugin, connectorId, commands);
					sent = true;
				}
				index++;
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return sent;
	}

	/// <summary>
	/// Sends the state to every running connector as a setting command under IG.A(57783), with the
	/// value as the bool text "True" or "False". The try surrounds the whole loop, so one failing
	/// connector ends it for the rest.
	/// </summary>
	public void SendStateToConnectors(bool state) {
		ConnectorInstance instance;
		Hashtable values = new Hashtable();
		ArrayList commands = new ArrayList();
		try {
			int index = 0;
			while (index < runningConnectors.Count) {
				instance = (ConnectorInstance)runningConnectors[index];
				values[IG.A(56989)] = IG.A(57137);
				values[IG.A(57010)] = IG.A(57027);
				values[IG.A(57166)] = IG.A(57783);
				values[IG.A(3774)] = state.ToString();
				commands.Add(values);
				FAB.A(instance.Source.Plugin, instance.Id, commands);
				index++;
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
	}

	/// <summary>
	/// Sends each running connector, or only connectorId, a one-line summary of its routed gateways
	/// under IG.A(57828). A route adds an entry only if its gateway has a status entry, is enabled,
	/// and can send or receive on both the gateway and the route. The entry is the gateway name and
	/// three flags (connected, can send, can receive), separated by IG.A(52206) and ended by
	/// IG.A(52209). Trim(';') drops leading and trailing semicolons. Before the first StartGateways
	/// no status entries exist, so the line is empty.
	/// </summary>
	public void SendGatewayStatusToConnectors(string connectorId) {
		Connector connector;
		Gateway gateway;
		string text = "";
		bool canSend, canReceive;
		foreach (ConnectorInstance instance in runningConnectors) {
			if (instance.Id != connectorId && connectorId != null) {
				continue;
			}
			try {
				text = "";
				connector = GetConnectorById(instance.Id);
				foreach (Gateway route in connector.Gateways) {
					foreach (ConnectionStatus status in Status.GatewayStatus) {
						if (status.Id == route.Id) {
							gateway = GetGatewayById(route.Id);
							if (!gateway.Enabled) {
								break;
							}
							canSend = gateway.SendEnabled && route.SendEnabled;
							canReceive = gateway.ReceiveEnabled && route.ReceiveEnabled;
							if (!canSend && !canReceive) {
								break;
							}
							text = string.Concat(new string[] { text, gateway.Name, IG.A(52206), status.Connected ? IG.A(45242) : IG.A(21908), IG.A(52206), canSend ? IG.A(45242) : IG.A(21908), IG.A(52206), canReceive ? IG.A(45242) : IG.A(21908), IG.A(52209) });
							break;
						}
					}
				}
				text = text.Trim(';');
				SendSettingToConnector(instance.Id, IG.A(57828), text);
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				}
			}
			// With a specific id, the loop stops after that connector.
			if (connectorId != null) {
				break;
			}
		}
	}

	/// <summary>
	/// Broadcasts the setting to every running connector.
	/// </summary>
	public void SendSettingToConnectors(string key, string value) {
		SendSettingToConnector((string)null, key, value);
	}

	/// <summary>
	/// Connector counterpart of SendSettingToGateway, without the result flag; only running
	/// connectors receive the setting.
	/// </summary>
	public void SendSettingToConnector(string connectorId, string key, string value) {
		ConnectorInstance instance;
		Hashtable values = new Hashtable();
		ArrayList commands = new ArrayList();
		values[IG.A(56989)] = IG.A(57137);
		values[IG.A(57010)] = IG.A(57027);
		values[IG.A(57166)] = key;
		values[IG.A(3774)] = value;
		commands.Add(values);
		int index = 0;
		while (index < runningConnectors.Count) {
			try {
				instance = (ConnectorInstance)runningConnectors[index];
				if (connectorId == null || connectorId == instance.Id) {
					FAB.A(instance.Source.Plugin, instance.Id, commands);
				}
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				}
			}
			index++;
		}
	}

	/// <summary>
	/// Sends a table built by the caller unchanged to the connector, or to all running connectors
	/// when the id is null.
	/// </summary>
	public void SendToConnectors(string connectorId, Hashtable values) {
		ConnectorInstance instance;
		ArrayList commands = new ArrayList();
		commands.Add(values);
		int index = 0;
		while (index < runningConnectors.Count) {
			try {
				instance = (ConnectorInstance)runningConnectors[index];
				if (connectorId == null || connectorId == instance.Id) {
					FAB.A(instance.Source.Plugin, instance.Id, commands);
				}
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				}
			}
			index++;
		}
	}

	/// <summary>
	/// Tests value against a filter in one of four forms. Null or empty never matches, and
	/// IG.A(628) always matches. A case-insensitive IG.A(631) prefix makes the text from the
	/// seventh character on a regular expression, and an IG.A(57916) prefix makes the text from the
	/// eighth on a negated one; neither form applies ignoreCase. Otherwise, the text is a list
	/// split on ',' and ';', negated by a leading IG.A(57931), and the first item that matches
	/// wins. A bad expression is passed to host.A and counts as no match, before any negation.
	/// </summary>
	private bool MatchesFilter(string value, string filter, bool ignoreCase) {
		bool matches = false;
		string[] patterns;
		Regex regex;
		string expression;
		bool negate = false;
		RegexOptions options = RegexOptions.CultureInvariant;
		if (string.IsNullOrEmpty(filter)) {
			return false;
		}
		if (filter == IG.A(628)) {
			return true;
		}
		if (ignoreCase) {
			options |= RegexOptions.IgnoreCase;
		}
		if (filter.ToLower().StartsWith(IG.A(631))) {
			try {
				regex = new Regex(filter.Substring(6).Trim(), RegexOptions.CultureInvariant);
				matches = regex.IsMatch(value);
			} catch {
				host.A(DateTime.Now, TD.C, string.Format(Localizer.GetString(IG.A(57855)), filter), "");
			}
		} else if (filter.ToLower().StartsWith(IG.A(57916))) {
			try {
				regex = new Regex(filter.Substring(7).Trim(), RegexOptions.CultureInvariant);
				matches = !regex.IsMatch(value);
			} catch {
				host.A(DateTime.Now, TD.C, string.Format(Localizer.GetString(IG.A(57855)), filter), "");
			}
		} else {
			if (filter.StartsWith(IG.A(57931))) {
				patterns = filter.Substring(1).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
				negate = true;
			} else {
				patterns = filter.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			}
			expression = "";
			foreach (string pattern in patterns) {
				expression = pattern.Trim();
				try {
					// Each item is regex-escaped, two escaped sequences are replaced, and the
					// result is wrapped in IG.A(731) and IG.A(762). Example: a filter that is only
					// IG.A(57931) has no items, so after negation it matches everything.
					expression = IG.A(731) + Regex.Escape(expression).Replace(IG.A(734), IG.A(739)).Replace(IG.A(744), IG.A(749)) + IG.A(762);
					regex = new Regex(expression, options);
					if (regex.IsMatch(value)) {
						matches = true;
						break;
					}
				} catch {
					host.A(DateTime.Now, TD.C, string.Format(Localizer.GetString(IG.A(57855)), expression), "");
				}
			}
			if (negate) {
				matches = !matches;
			}
		}
		return matches;
	}

	/// <summary>
	/// Same as StartGatewayRead, over connector thread plugins; it sets the same shared readId.
	/// </summary>
	public bool StartConnectorRead(Hashtable values) {
		bool started = false;
		try {
			string code = global::A.D.C(values, IG.A(51682), "");
			if (code != "") {
				foreach (PluginThread pluginThread in connectorThreads) {
					if (pluginThread.Code == code) {
						JAB.A(pluginThread.Plugin);
						KAB.A(pluginThread.Plugin, values);
						readId = code;
						started = true;
					} else {
						JAB.A(pluginThread.Plugin);
					}
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return started;
	}

	/// <summary>
	/// Returns one batch from the plugin named by readId. As soon as a batch is non-null, it calls
	/// JAB.A and clears readId, so each StartConnectorRead yields at most one non-null batch and
	/// later calls return null.
	/// </summary>
	public ArrayList ReadConnectorRecords() {
		ArrayList records = null;
		try {
			if (readId != null) {
				foreach (PluginThread pluginThread in connectorThreads) {
					if (pluginThread.Code == readId) {
						records = LAB.A(pluginThread.Plugin, 100);
						if (records != null) {
							JAB.A(pluginThread.Plugin);
							readId = null;
						}
					} else {
						JAB.A(pluginThread.Plugin);
					}
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
		return records;
	}

	/// <summary>
	/// Calls JAB.A on every connector thread plugin and clears the shared readId.
	/// </summary>
	public void EndConnectorRead() {
		try {
			foreach (PluginThread pluginThread in connectorThreads) {
				JAB.A(pluginThread.Plugin);
			}
			readId = null;
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			}
		}
	}

	/// <summary>
	/// Unlike the gateway version, every plugin with the code is asked for a control and the last
	/// one's control is returned; the id is still recorded only once.
	/// </summary>
	public UserControl GetConnectorUserInterface(string connectorId, string code) {
		UserControl control = null;
		PluginUserInterface plugin;
		ConnectorUserInterfaceInstance instance;
		bool found;
		int index = 0;
		while (index < connectorInterfaces.Count) {
			plugin = (PluginUserInterface)connectorInterfaces[index];
			if (plugin.Code == code) {
				control = MAB.A(plugin.Plugin, connectorId);
				found = false;
				int instanceIndex = 0;
				while (instanceIndex < connectorInterfaceInstances.Count) {
					instance = (ConnectorUserInterfaceInstance)connectorInterfaceInstances[instanceIndex];
					if (instance.Id == connectorId) {
						found = true;
					}
					instanceIndex++;
				}
				if (!found) {
					instance = new ConnectorUserInterfaceInstance();
					instance.Id = connectorId;
					instance.Source = plugin;
					connectorInterfaceInstances.Add(instance);
				}
			}
			index++;
		}
		return control;
	}

	/// <summary>
	/// Calls NAB.A on the first user-interface plugin of the connector's type; the connector must
	/// still be in Connectors.
	/// </summary>
	public void DeleteConnectorUserInterface(string connectorId) {
		Connector connector = GetConnectorById(connectorId);
		foreach (PluginUserInterface plugin in connectorInterfaces) {
			if (connector != null) {
				if (plugin.Code == connector.Type) {
					NAB.A(plugin.Plugin, connectorId);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Passes the connector's stored Settings to every user-interface plugin of its type.
	/// </summary>
	public void LoadConnectorUserInterfaceSettings(string connectorId) {
		PluginUserInterface plugin;
		Connector connector = GetConnectorById(connectorId);
		if (connector != null) {
			int index = 0;
			while (index < connectorInterfaces.Count) {
				plugin = (PluginUserInterface)connectorInterfaces[index];
				if (plugin.Code == connector.Type) {
					PAB.A(plugin.Plugin, connector.Settings);
				}
				index++;
			}
		}
	}

	/// <summary>
	/// Settings text from the last plugin of the connector's type; empty for an unknown connector.
	/// </summary>
	public string GetConnectorUserInterfaceSettings(string connectorId) {
		string result = "";
		PluginUserInterface plugin;
		Connector connector = GetConnectorById(connectorId);
		if (connector != null) {
			int index = 0;
			while (index < connectorInterfaces.Count) {
				plugin = (PluginUserInterface)connectorInterfaces[index];
				if (plugin.Code == connector.Type) {
					result = OAB.A(plugin.Plugin);
				}
				index++;
			}
		}
		return result;
	}

	/// <summary>
	/// Control from the last plugin matching the connector's type, or null.
	/// </summary>
	public UserControl GetConnectorUserInterfaceControl(string connectorId) {
		UserControl control = null;
		PluginUserInterface plugin;
		Connector connector = GetConnectorById(connectorId);
		if (connector != null) {
			int index = 0;
			while (index < connectorInterfaces.Count) {
				plugin = (PluginUserInterface)connectorInterfaces[index];
				if (plugin.Code == connector.Type) {
					control = QAB.A(plugin.Plugin);
				}
				index++;
			}
		}
		return control;
	}

	/// <summary>
	/// Connector counterpart of GetGatewayPluginInfo; only plugins for which RAB.A returns a
	/// control are listed.
	/// </summary>
	public ArrayList GetConnectorPluginInfo() {
		ArrayList result = new ArrayList();
		ConnectorUserInterfaceInfo info;
		PluginUserInterface plugin;
		int index = 0;
		while (index < connectorInterfaces.Count) {
			plugin = (PluginUserInterface)connectorInterfaces[index];
			info = new ConnectorUserInterfaceInfo();
			info.Kind = plugin.Kind;
			info.Code = plugin.Code;
			info.Name = plugin.Name;
			info.Description = plugin.Description;
			info.Details = plugin.Details;
			info.DefaultEnabled = plugin.DefaultEnabled;
			info.DefaultSend = plugin.DefaultSend;
			info.DefaultReceive = plugin.DefaultReceive;
			info.MaxInstances = plugin.MaxInstances;
			info.Source = plugin;
			if (RAB.A(plugin.Plugin) != null) {
				info.UserInterface = RAB.A(plugin.Plugin);
			}
			if (info.UserInterface != null) {
				result.Add(info);
			}
			index++;
		}
		return result;
	}

	/// <summary>
	/// A null id reaches every connector user-interface plugin. Otherwise, every plugin of the
	/// connector's type gets the values, or every plugin whose code equals the id when no connector
	/// has it. Unlike the gateway version, it does not stop at the first match.
	/// </summary>
	public void SetConnectorUserInterfaceValues(string connectorId, Hashtable values) {
		PluginUserInterface plugin;
		Connector connector;
		int index;
		if (connectorId == null) {
			foreach (PluginUserInterface item in connectorInterfaces) {
				SAB.A(item.Plugin, values);
			}
		} else {
			connector = GetConnectorById(connectorId);
			index = 0;
			while (index < connectorInterfaces.Count) {
				plugin = (PluginUserInterface)connectorInterfaces[index];
				if (connector != null) {
					if (plugin.Code == connector.Type) {
						SAB.A(plugin.Plugin, values);
					}
				} else if (plugin.Code == connectorId) {
					SAB.A(plugin.Plugin, values);
				}
				index++;
			}
		}
	}

	/// <summary>
	/// Replaces License with values read from xml, starting from the LicenseInfo defaults. A
	/// non-numeric maximum or malformed xml lands in the catch, which sets type None and both
	/// maximums to 0, so nothing can start. Missing maximum elements also leave 0. The date is read
	/// in its own try, so a bad date only leaves the constructor's value.
	/// </summary>
	public void SetLicenseXml(string xml) {
		License = new LicenseInfo();
		try {
			XmlTextReader reader = CreateXmlReader(xml);
			while (reader.Read()) {
				if (reader.Name == IG.A(57934)) {
					License.ProductName = reader.ReadString();
				}
				if (reader.Name == IG.A(57959)) {
					License.ProductUrl = reader.ReadString();
				}
				if (reader.Name == IG.A(57974)) {
					License.SupportUrl = reader.ReadString();
				}
				if (reader.Name == IG.A(57997)) {
					License.SerialNumber = reader.ReadString();
				}
				if (reader.Name == IG.A(51094)) {
					License.Organization = reader.ReadString();
				}
				if (reader.Name == IG.A(58022)) {
					License.Name = reader.ReadString();
				}
				if (reader.Name == IG.A(58045)) {
					License.Email = reader.ReadString();
				}
				if (reader.Name == IG.A(55767)) {
					License.Edition = reader.ReadString();
				}
				if (reader.Name == IG.A(58070)) {
					License.MaxGateways = int.Parse(reader.ReadString());
				}
				if (reader.Name == IG.A(58093)) {
					License.MaxConnectors = int.Parse(reader.ReadString());
				}
				if (reader.Name == IG.A(12947)) {
					License.GatewayPlugins = reader.ReadString();
				}
				if (reader.Name == IG.A(14803)) {
					License.ConnectorPlugins = reader.ReadString();
				}
				if (reader.Name == IG.A(58120)) {
					License.ExcludedGatewayPlugins = reader.ReadString();
				}
				if (reader.Name == IG.A(58157)) {
					License.ExcludedConnectorPlugins = reader.ReadString();
				}
				if (reader.Name == IG.A(58198)) {
					License.Expiry = reader.ReadString();
				}
				try {
					if (reader.Name == IG.A(58221)) {
						string dateText = reader.ReadString();
						License.Date = new DateTime(long.Parse(dateText));
						License.DateText = dateText;
					}
				} catch {
				}
				if (reader.Name == IG.A(58230)) {
					// The IG.A(45242) text gives Evaluation, two other texts give Licensed, one
					// gives Subscription, and anything else gives None.
					string type = reader.ReadString();
					License.Type = LicenseType.None;
					if (type == IG.A(45242)) {
						License.Type = LicenseType.Evaluation;
					}
					if (type == IG.A(58253)) {
						License.Type = LicenseType.Licensed;
					}
					if (type == IG.A(58256)) {
						License.Type = LicenseType.Licensed;
					}
					if (type == IG.A(58259)) {
						License.Type = LicenseType.Subscription;
					}
				}
			}
			reader.Close();
			// The short name is the product name cut before the first IG.A(9052), or the whole
			// name when that text is absent.
			License.ShortName = License.ProductName;
			if (License.ShortName.Contains(IG.A(9052))) {
				License.ShortName = License.ShortName.Substring(0, License.ShortName.IndexOf(IG.A(9052)));
			}
			// -1 means unlimited and becomes int.MaxValue, so later count comparisons need no
			// special case.
			if (License.MaxGateways == -1) {
				License.MaxGateways = int.MaxValue;
			}
			if (License.MaxConnectors == -1) {
				License.MaxConnectors = int.MaxValue;
			}
		} catch (Exception) {
			License.ProductName = IG.A(58262);
			License.ShortName = IG.A(58262);
			License.Organization = "";
			License.Name = "";
			License.Edition = IG.A(58299);
			License.Type = LicenseType.None;
			License.MaxGateways = 0;
			License.MaxConnectors = 0;
		}
		// Blank URLs fall back to fixed texts.
		if (License.ProductUrl == "") {
			License.ProductUrl = IG.A(58324);
		}
		if (License.SupportUrl == "") {
			License.SupportUrl = IG.A(58371);
		}
		// Fills the alert placeholder with the short name, as SetSettingsXml also does.
		if (Settings.AlertSubject.Contains(IG.A(54905))) {
			Settings.AlertSubject = Settings.AlertSubject.Replace(IG.A(54905), License.ShortName);
		}
		if (Settings.AlertText.Contains(IG.A(54905))) {
			Settings.AlertText = Settings.AlertText.Replace(IG.A(54905), License.ShortName);
		}
		if (Settings.AlertMessage.Contains(IG.A(54905))) {
			Settings.AlertMessage = Settings.AlertMessage.Replace(IG.A(54905), License.ShortName);
		}
	}

	/// <summary>
	/// License summary that goes into every connector's start settings. Type is written as its int,
	/// so Evaluation becomes 2, and the maximums as stored, so unlimited appears as 2147483647. The
	/// edition element appears twice. Expiry, the URLs and the exclusion lists are not written.
	/// </summary>
	public string GetLicenseXml() {
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.Formatting = Formatting.Indented;
		writer.WriteProcessingInstruction(IG.A(2020), IG.A(2027));
		writer.WriteComment(IG.A(58432));
		writer.WriteStartElement(IG.A(58574));
		writer.WriteElementString(IG.A(57934), License.ProductName);
		writer.WriteElementString(IG.A(57997), License.SerialNumber);
		writer.WriteElementString(IG.A(51094), License.Organization);
		writer.WriteElementString(IG.A(58022), License.Name);
		writer.WriteElementString(IG.A(58045), License.Email);
		writer.WriteElementString(IG.A(55767), License.Edition);
		writer.WriteElementString(IG.A(58070), License.MaxGateways.ToString());
		writer.WriteElementString(IG.A(58093), License.MaxConnectors.ToString());
		int type = (int)License.Type;
		writer.WriteElementString(IG.A(58230), type.ToString());
		writer.WriteElementString(IG.A(55767), License.Edition);
		writer.WriteElementString(IG.A(58221), License.DateText);
		writer.WriteElementString(IG.A(14803), License.ConnectorPlugins);
		writer.WriteElementString(IG.A(12947), License.GatewayPlugins);
		writer.WriteEndElement();
		writer.Close();
		return stringWriter.ToString();
	}

	/// <summary>
	/// Loads plugin assemblies first from files in pluginPath that match IG.A(58589) and end in one
	/// of two extensions, compared in lower case, then from resources embedded in this assembly.
	/// Files come first, so an embedded copy with the same file name is skipped. Each loaded file
	/// adds a line to Status.PluginVersions with its name, assembly version and write time;
	/// embedded ones add none. An error with one item goes to host.A, or to Q.A when there is no
	/// host, and loading continues.
	/// </summary>
	public void LoadPluginAssemblies() {
		string[] files = null;
		string[] resources = null;
		string[] nameParts = null;
		Assembly assembly = null;
		Status.PluginVersions.Clear();
		files = Directory.GetFiles(pluginPath, IG.A(58589));
		byte[] data;
		string resourceName;
		Stream stream;
		foreach (string file in files) {
			try {
				if (file.ToLower().EndsWith(IG.A(58600)) || file.ToLower().EndsWith(IG.A(58627))) {
					assembly = Assembly.LoadFrom(file);
					// Add throws for a second file with the same lower-case name; that file is
					// reported and skipped.
					pluginAssemblies.Add(Path.GetFileName(file).ToLower(), assembly);
					if (host != null) {
						host.A(DateTime.Now, TD.pp, string.Format(IG.A(58650), Path.GetFileName(file)), "");
					}
					DateTime modified = File.GetLastWriteTime(file);
					Status.PluginVersions.Add(string.Concat(new object[] { Path.GetFileName(file), IG.A(58691), assembly.GetName().Version, IG.A(58710), modified.ToString(IG.A(58723)) }));
				}
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				} else {
					Q.A((IWin32Window)null, ex.Message, License.ShortName, ex.ToString());
				}
			}
		}
		resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
		foreach (string resource in resources) {
			try {
				if (resource.ToLower().EndsWith(IG.A(58600)) || resource.ToLower().EndsWith(IG.A(58627))) {
					// The file name is rebuilt from the last two dot-separated parts. Example: the
					// resource "Res.Plugins.Sms.dll" gives "Sms" and "dll", joined by IG.A(749).
					nameParts = resource.Split('.');
					resourceName = nameParts[nameParts.Length - 2] + IG.A(749) + nameParts[nameParts.Length - 1];
					if (!pluginAssemblies.ContainsKey(resourceName.ToLower())) {
						stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
						try {
							// The whole resource is read into memory, and the assembly is loaded
							// from those bytes.
							data = new byte[stream.Length];
							stream.Read(data, 0, data.Length);
							assembly = Assembly.Load(data);
							pluginAssemblies.Add(Path.GetFileName(resourceName).ToLower(), assembly);
						} finally {
							if (stream != null) {
								stream.Dispose();
							}
						}
					}
				}
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				} else {
					Q.A((IWin32Window)null, ex.Message, License.ShortName, ex.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Gateway plugins are searched first. An empty result means no plugin has the code or its
	/// description is empty.
	/// </summary>
	public string GetPluginDescription(string code) {
		string description = "";
		foreach (PluginUserInterface plugin in gatewayInterfaces) {
			if (plugin.Code == code) {
				description = plugin.Description;
				break;
			}
		}
		if (description == "") {
			foreach (PluginUserInterface plugin in connectorInterfaces) {
				if (plugin.Code == code) {
					description = plugin.Description;
					break;
				}
			}
		}
		return description;
	}

	/// <summary>
	/// Searches the gateway list first, then the connector list; returns null when neither has the
	/// code.
	/// </summary>
	public PluginUserInterface FindUserInterfacePlugin(string code) {
		PluginUserInterface result = null;
		foreach (PluginUserInterface plugin in gatewayInterfaces) {
			if (plugin.Code == code) {
				result = plugin;
				break;
			}
		}
		if (result == null) {
			foreach (PluginUserInterface plugin in connectorInterfaces) {
				if (plugin.Code == code) {
					result = plugin;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Hands pluginHost to every user-interface plugin of both kinds through FBB.A. The Load
	/// methods replace these lists with new objects, which get the host only when this runs again.
	/// </summary>
	public void SetPluginHost(WeldadorMessageServer.IPluginHost pluginHost) {
		PluginUserInterface plugin;
		int index = 0;
		while (index < gatewayInterfaces.Count) {
			plugin = (PluginUserInterface)gatewayInterfaces[index];
			FBB.A(plugin.Plugin, pluginHost);
			index++;
		}
		index = 0;
		while (index < connectorInterfaces.Count) {
			plugin = (PluginUserInterface)connectorInterfaces[index];
			FBB.A(plugin.Plugin, pluginHost);
			index++;
		}
	}

	/// <summary>
	/// Runs MessageHelper.Process(data, time), builds the gateway thread plugin list, and narrows
	/// it by the license. A non-empty allow list keeps matching plugins in the order of its codes,
	/// and a non-empty deny list then removes listed codes. Example: allow "b;a" with plugins a, b
	/// and c gives b, a; deny "a" then leaves b. Any exception is dropped without a report, leaving
	/// the last list assigned.
	/// </summary>
	public void LoadGatewayPlugins(D data, DateTime time) {
		ArrayList selected = new ArrayList();
		try {
			MessageHelper.Process(data, time);
			gatewayThreads = CreatePluginThreads(IG.A(58762), IG.A(51667));
			string[] codes;
			if (License.GatewayPlugins.Length > 0) {
				codes = License.GatewayPlugins.Split(';');
				foreach (string code in codes) {
					foreach (PluginThread pluginThread in gatewayThreads) {
						if (pluginThread.Code == code) {
							selected.Add(pluginThread);
						}
					}
				}
				gatewayThreads = (ArrayList)selected.Clone();
			}
			selected.Clear();
			if (License.ExcludedGatewayPlugins.Length > 0) {
				codes = License.ExcludedGatewayPlugins.Split(';');
				foreach (PluginThread pluginThread in gatewayThreads) {
					if (Array.IndexOf(codes, pluginThread.Code) < 0) {
						selected.Add(pluginThread);
					}
				}
				gatewayThreads = (ArrayList)selected.Clone();
			}
		} catch {
		}
	}

	/// <summary>
	/// Same license filtering for connector thread plugins, without the MessageHelper step and
	/// without the catch.
	/// </summary>
	public void LoadConnectorPlugins() {
		ArrayList selected = new ArrayList();
		connectorThreads = CreatePluginThreads(IG.A(58762), IG.A(51814));
		string[] codes;
		if (License.ConnectorPlugins.Length > 0) {
			codes = License.ConnectorPlugins.Split(';');
			foreach (string code in codes) {
				foreach (PluginThread pluginThread in connectorThreads) {
					if (pluginThread.Code == code) {
						selected.Add(pluginThread);
					}
				}
			}
			connectorThreads = (ArrayList)selected.Clone();
		}
		selected.Clear();
		if (License.ExcludedConnectorPlugins.Length > 0) {
			codes = License.ExcludedConnectorPlugins.Split(';');
			foreach (PluginThread pluginThread in connectorThreads) {
				if (Array.IndexOf(codes, pluginThread.Code) < 0) {
					selected.Add(pluginThread);
				}
			}
			connectorThreads = (ArrayList)selected.Clone();
		}
	}

	/// <summary>
	/// Same license filtering for gateway user-interface plugins; each call creates new plugin
	/// objects.
	/// </summary>
	public void LoadGatewayUserInterfaces() {
		ArrayList selected = new ArrayList();
		gatewayInterfaces = CreateUserInterfacePlugins(IG.A(58789), IG.A(51667));
		string[] codes;
		if (License.GatewayPlugins.Length > 0) {
			codes = License.GatewayPlugins.Split(';');
			foreach (string code in codes) {
				foreach (PluginUserInterface plugin in gatewayInterfaces) {
					if (plugin.Code == code) {
						selected.Add(plugin);
					}
				}
			}
			gatewayInterfaces = (ArrayList)selected.Clone();
		}
		selected.Clear();
		if (License.ExcludedGatewayPlugins.Length > 0) {
			codes = License.ExcludedGatewayPlugins.Split(';');
			foreach (PluginUserInterface plugin in gatewayInterfaces) {
				if (Array.IndexOf(codes, plugin.Code) < 0) {
					selected.Add(plugin);
				}
			}
			gatewayInterfaces = (ArrayList)selected.Clone();
		}
	}

	/// <summary>
	/// Same license filtering for connector user-interface plugins.
	/// </summary>
	public void LoadConnectorUserInterfaces() {
		ArrayList selected = new ArrayList();
		connectorInterfaces = CreateUserInterfacePlugins(IG.A(58789), IG.A(51814));
		string[] codes;
		if (License.ConnectorPlugins.Length > 0) {
			codes = License.ConnectorPlugins.Split(';');
			foreach (string code in codes) {
				foreach (PluginUserInterface plugin in connectorInterfaces) {
					if (plugin.Code == code) {
						selected.Add(plugin);
					}
				}
			}
			connectorInterfaces = (ArrayList)selected.Clone();
		}
		selected.Clear();
		if (License.ExcludedConnectorPlugins.Length > 0) {
			codes = License.ExcludedConnectorPlugins.Split(';');
			foreach (PluginUserInterface plugin in connectorInterfaces) {
				if (Array.IndexOf(codes, plugin.Code) < 0) {
					selected.Add(plugin);
				}
			}
			connectorInterfaces = (ArrayList)selected.Clone();
		}
	}

	/// <summary>
	/// In every loaded assembly, instantiates each type that implements interfaceName, reads its
	/// descriptor XML from NBB.A, and keeps those whose kind text equals kind. A bad instance-count
	/// number keeps the default of 1. A ReflectionTypeLoadException from scanning an assembly has
	/// its loader errors added to the details. When a missing file's name contains IG.A(58983), the
	/// message becomes a fixed text with the short name. With no host, a message equal to the
	/// previous one is not shown again.
	/// </summary>
	public ArrayList CreateUserInterfacePlugins(string interfaceName, string kind) {
		ArrayList result = new ArrayList();
		object[] instances;
		PluginUserInterface plugin;
		XmlTextReader reader;
		string message;
		StringBuilder details;
		FileNotFoundException fileNotFound;
		foreach (Assembly assembly in pluginAssemblies.Values) {
			try {
				instances = CreateInstances(assembly, interfaceName);
				foreach (object instance in instances) {
					if (instance != null) {
						plugin = new PluginUserInterface();
						plugin.Plugin = (WeldadorMessageServer.IPluginUserInterface)instance;
						reader = CreateXmlReader(NBB.A(plugin.Plugin));
						while (reader.Read()) {
							if (reader.Name == IG.A(58830)) {
								plugin.Kind = reader.ReadString();
							}
							if (reader.Name == IG.A(51682)) {
								plugin.Code = reader.ReadString();
							}
							if (reader.Name == IG.A(58851)) {
								plugin.Name = reader.ReadString();
							}
							if (reader.Name == IG.A(58880)) {
								plugin.Description = reader.ReadString();
							}
							if (reader.Name == IG.A(58915)) {
								plugin.Details = reader.ReadString();
							}
							if (reader.Name == IG.A(51703)) {
								plugin.DefaultEnabled = reader.ReadString() == IG.A(45242);
							}
							if (reader.Name == IG.A(51718)) {
								plugin.DefaultSend = reader.ReadString() == IG.A(45242);
							}
							if (reader.Name == IG.A(51741)) {
								plugin.DefaultReceive = reader.ReadString() == IG.A(45242);
							}
							if (reader.Name == IG.A(58958)) {
								try {
									plugin.MaxInstances = long.Parse(reader.ReadString());
								} catch {
								}
							}
						}
						if (kind == plugin.Kind) {
							result.Add(plugin);
						}
					}
				}
			} catch (ReflectionTypeLoadException ex) {
				message = ex.Message;
				details = new StringBuilder();
				details.AppendLine(ex.ToString());
				foreach (Exception loaderException in ex.LoaderExceptions) {
					details.AppendLine(loaderException.ToString());
					fileNotFound = loaderException as FileNotFoundException;
					if (fileNotFound != null) {
						if (fileNotFound.FileName.Contains(IG.A(58983))) {
							message = string.Format(IG.A(59010), License.ShortName);
						}
						details.AppendLine(IG.A(59280) + fileNotFound.FileName);
						if (!string.IsNullOrEmpty(fileNotFound.FusionLog)) {
							details.AppendLine(IG.A(59303));
							details.AppendLine(fileNotFound.FusionLog);
						}
					}
					details.AppendLine();
				}
				if (host != null) {
					host.A(DateTime.Now, TD.C, message, message + IG.A(59326) + details.ToString());
				} else if (lastPluginError != message) {
					Q.A((IWin32Window)null, message, License.ShortName, message + IG.A(59326) + details.ToString());
					lastPluginError = message;
				}
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				} else if (lastPluginError != ex.Message) {
					Q.A((IWin32Window)null, ex.Message, License.ShortName, ex.ToString());
					lastPluginError = ex.Message;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Same scan for thread plugins, reading the descriptor from RBB.A and keeping kind, code,
	/// name, description and details. With no host every error goes to Q.A, without the repeat
	/// check.
	/// </summary>
	public ArrayList CreatePluginThreads(string interfaceName, string kind) {
		ArrayList result = new ArrayList();
		try {
			object[] instances;
			PluginThread pluginThread;
			XmlTextReader reader;
			string message;
			StringBuilder details;
			FileNotFoundException fileNotFound;
			foreach (Assembly assembly in pluginAssemblies.Values) {
				try {
					instances = CreateInstances(assembly, interfaceName);
					foreach (object instance in instances) {
						if (instance != null) {
							pluginThread = new PluginThread();
							pluginThread.Plugin = (WeldadorMessageServer.IPluginThread)instance;
							reader = CreateXmlReader(RBB.A(pluginThread.Plugin));
							while (reader.Read()) {
								if (reader.Name == IG.A(58830)) {
									pluginThread.Kind = reader.ReadString();
								}
								if (reader.Name == IG.A(51682)) {
									pluginThread.Code = reader.ReadString();
								}
								if (reader.Name == IG.A(58851)) {
									pluginThread.Name = reader.ReadString();
								}
								if (reader.Name == IG.A(58880)) {
									pluginThread.Description = reader.ReadString();
								}
								if (reader.Name == IG.A(58915)) {
									pluginThread.Details = reader.ReadString();
								}
							}
							if (kind == pluginThread.Kind) {
								result.Add(pluginThread);
							}
						}
					}
				} catch (ReflectionTypeLoadException ex) {
					message = ex.Message;
					details = new StringBuilder();
					details.AppendLine(ex.ToString());
					foreach (Exception loaderException in ex.LoaderExceptions) {
						details.AppendLine(loaderException.ToString());
						fileNotFound = loaderException as FileNotFoundException;
						if (fileNotFound != null) {
							if (fileNotFound.FileName.Contains(IG.A(58983))) {
								message = string.Format(IG.A(59010), License.ShortName);
							}
							details.AppendLine(IG.A(59280) + fileNotFound.FileName);
							if (!string.IsNullOrEmpty(fileNotFound.FusionLog)) {
								details.AppendLine(IG.A(59303));
								details.AppendLine(fileNotFound.FusionLog);
							}
						}
						details.AppendLine();
					}
					if (host != null) {
						host.A(DateTime.Now, TD.C, message, message + IG.A(59326) + details.ToString());
					} else {
						Q.A((IWin32Window)null, message, License.ShortName, message + IG.A(59326) + details.ToString());
					}
				} catch (Exception ex) {
					if (host != null) {
						host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
					} else {
						Q.A((IWin32Window)null, ex.Message, License.ShortName, ex.ToString());
					}
				}
			}
		} catch (Exception ex) {
			if (host != null) {
				host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
			} else {
				Q.A((IWin32Window)null, ex.Message, License.ShortName, ex.ToString());
			}
		}
		return result;
	}

	/// <summary>
	/// Creates one object per public, non-abstract type in assembly that implements an interface
	/// named interfaceName, matched ignoring case, using its parameterless constructor. A failure
	/// for one type is reported and skipped. GetTypes runs outside the per-type try, so a
	/// ReflectionTypeLoadException from it reaches the caller.
	/// </summary>
	private object[] CreateInstances(Assembly assembly, string interfaceName) {
		ArrayList instances = new ArrayList();
		Type type = null;
		Type pluginInterface = null;
		object instance = null;
		foreach (Type candidate in assembly.GetTypes()) {
			try {
				type = candidate;
				if (type.IsPublic) {
					if ((type.Attributes & TypeAttributes.Abstract) != TypeAttributes.Abstract) {
						pluginInterface = type.GetInterface(interfaceName, true);
						if (pluginInterface != null) {
							instance = assembly.CreateInstance(type.FullName);
							if (instance != null) {
								instances.Add(instance);
							}
						}
					}
				}
			} catch (Exception ex) {
				if (host != null) {
					host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
				} else {
					Q.A((IWin32Window)null, ex.Message, License.ShortName, ex.ToString());
				}
			}
		}
		return instances.ToArray();
	}

	/// <summary>
	/// For each user-interface plugin, asks MAB.A for a control with id IG.A(45245) and searches
	/// the controls ZK.B returns for a TabControl named IG.A(59335). It stores clones of the first
	/// one or two images under the plugin code with suffix IG.A(59356) or IG.A(59373). The images
	/// are cloned because the image list and the control are disposed right after. A plugin without
	/// that tab control adds nothing.
	/// </summary>
	public Dictionary<string, Image> GetPluginImages() {
		ImageList imageList;
		Dictionary<string, Image> images = new Dictionary<string, Image>();
		UserControl control;
		foreach (PluginUserInterface plugin in gatewayInterfaces) {
			imageList = null;
			control = MAB.A(plugin.Plugin, IG.A(45245));
			foreach (Control child in ZK.B(control)) {
				if (child.Name == IG.A(59335)) {
					if (child.GetType() == typeof(TabControl)) {
						imageList = ((TabControl)child).ImageList;
						break;
					}
				}
			}
			if (imageList != null) {
				if (imageList.Images.Count > 0) {
					images.Add(plugin.Code + IG.A(59356), (Image)imageList.Images[0].Clone());
					if (imageList.Images.Count > 1) {
						images.Add(plugin.Code + IG.A(59373), (Image)imageList.Images[1].Clone());
					}
				}
				imageList.Dispose();
			}
			control.Dispose();
		}
		foreach (PluginUserInterface plugin in connectorInterfaces) {
			imageList = null;
			control = MAB.A(plugin.Plugin, IG.A(45245));
			foreach (Control child in ZK.B(control)) {
				if (child.Name == IG.A(59335)) {
					if (child.GetType() == typeof(TabControl)) {
						imageList = ((TabControl)child).ImageList;
						break;
					}
				}
			}
			if (imageList != null) {
				if (imageList.Images.Count > 0) {
					images.Add(plugin.Code + IG.A(59356), (Image)imageList.Images[0].Clone());
					if (imageList.Images.Count > 1) {
						images.Add(plugin.Code + IG.A(59373), (Image)imageList.Images[1].Clone());
					}
				}
				imageList.Dispose();
			}
			control.Dispose();
		}
		return images;
	}

	/// <summary>
	/// Used both for configured gateways and for route entries in Connector.Gateways; a route entry
	/// fills only the id, flags, usage, priority and filter fields. By default, a new route is
	/// primary with priority 3 and filtering off, and its filter text IG.A(628) is one that
	/// MatchesFilter always accepts.
	/// </summary>
	public class Gateway : IComparable {
		public bool FilterEnabled;
		public string Id = "";
		public string Name = "";
		public string Type = "";
		public string Description = "";
		public string Status = "";
		public bool Enabled = true;
		public bool SendEnabled = true;
		public bool ReceiveEnabled = true;
		public GatewaySendUsage Usage = GatewaySendUsage.Primary;
		public long Priority = 3L;
		public GatewayFilterType FilterType = GatewayFilterType.ToAddress;
		public string Filter = IG.A(628);
		public string Settings = IG.A(59392);
		public string Xml = IG.A(59447);

		/// <summary>
		/// Orders by Name with culture-sensitive comparison; Gateways.Sort relies on it.
		/// </summary>
		public int CompareTo(object obj) {
			Gateway other = (Gateway)obj;
			return string.Compare(this.Name, other.Name);
		}
	}

	/// <summary>
	/// Configured connector with its own route list. DefaultValidity and DefaultPriority, -1 unless
	/// set, are copied into each message that RouteMessage handles for it.
	/// </summary>
	public class Connector : IComparable {
		public string Id = "";
		public string Name = "";
		public string Type = "";
		public string Description = "";
		public string Status = "";
		public ArrayList Gateways = new ArrayList();
		public bool Enabled = true;
		public bool SendEnabled = true;
		public bool ReceiveEnabled = true;
		public long DefaultValidity = -1L;
		public long DefaultPriority = -1L;
		public string Settings = IG.A(59486);
		public string Xml = IG.A(59549);

		/// <summary>
		/// Orders by Name with culture-sensitive comparison; Connectors.Sort relies on it.
		/// </summary>
		public int CompareTo(object obj) {
			Connector other = (Connector)obj;
			return string.Compare(this.Name, other.Name);
		}

		/// <summary>
		/// Returns Name, so converting a connector to a string gives its name.
		/// </summary>
		public override string ToString() {
			return this.Name;
		}
	}

	public class NameValue {
		public string Name = "";
		public string Value = "";
	}

	/// <summary>
	/// Server-wide settings filled by SetSettingsXml and written by GetSettingsXml. The field
	/// values below stand until an XML supplies the element.
	/// </summary>
	public class GeneralSettings {
		public bool Changed;
		public bool NotificationsEnabled;
		public bool RemoteAccessEnabled;
		public bool ForwardingEnabled;
		public bool LoadBalancing;
		public bool StoreSent;
		public bool StoreReceived;
		public bool ConvertCharacters;
		public bool EnableTrace;
		public bool SplitLongMessages;
		public bool RequestReports;
		public bool ErrorAlertsEnabled;
		public bool RetryEnabled;
		public bool PluginLogging;
		public bool WebServerEnabled;
		public bool WebServerSsl;
		public bool WebServerAuthentication;
		// The console asks for the password at start.
		public bool AskPassword;
		public string Password = IG.A(59596);
		public string UserName = IG.A(59607);
		public string LicenseKey = "";
		public string InstallationId = "";
		public string DataPath = "";
		public string DateFormat = "";
		public string TimeFormat = "";
		public string DateTimeFormat = "";
		public string NotificationSender = "";
		public string NotificationRecipient = "";
		public int RefreshInterval = 25;
		public string MailServer = "";
		public string MailAccount = "";
		public TimeSpan AlarmRepeatInterval = new TimeSpan(1, 0, 0);
		public string AlertRecipient = "";
		public string AlertSubject = IG.A(54905);
		public string AlertText = IG.A(59634);
		public string AlertMessage = IG.A(59735);
		public EventTypeOptions EventTypeFilter = EventTypeOptions.Error;
		public string SeverityFilter = IG.A(628);
		public string ClientFilter = IG.A(628);
		public string MessageFormat = IG.A(59891);
		public bool AutoReconnect = true;
		public bool RetryFailed = true;
		public int GatewayTimeout = 5;
		public LogMaintenanceOptions LogMaintenance = LogMaintenanceOptions.Limit;
		public TimeSpan LogRetention = new TimeSpan(184, 0, 0, 0);
		public int MaxMessageLog = 10000;
		public int MaxEventLog = 10000;
		public int MaxTraceLog = 10000;
		public string[] GatewayTypes = new string[0];
		public string[] ConnectorTypes = new string[0];
		public int RetryCount = 5;
		/// <summary>
		/// Minutes a running, not-connected gateway may go without a newer time before
		/// IsGatewayInAlarm reports it.
		/// </summary>
		public int AlarmMinutes = 5;
		public string WorkingFolder = "";
		public int WebServerPort = 1000;
		public int WebServerTimeout = 15;

		/// <summary>
		/// Formats come from the current culture: the short date pattern, the long time pattern,
		/// and both joined by IG.A(59904).
		/// </summary>
		public GeneralSettings() {
			CultureInfo culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
			this.DateFormat = culture.DateTimeFormat.ShortDatePattern;
			this.TimeFormat = culture.DateTimeFormat.LongTimePattern;
			this.DateTimeFormat = culture.DateTimeFormat.ShortDatePattern + IG.A(59904) + culture.DateTimeFormat.LongTimePattern;
		}
	}

	public class CounterArrays {
		public int[] Sent;
		public int[] Received;
		public int[] Failed;
	}

	/// <summary>
	/// Displayed status of one gateway or connector. The Start methods reuse these objects by id
	/// across calls, and only SetStatisticsXml sets Healthy.
	/// </summary>
	public class ConnectionStatus {
		public bool Connected;
		public bool Healthy;
		public bool SendEnabled;
		public bool ReceiveEnabled;
		public long Count;
		public string Id = "";
		public string Name = "";
		public string Text = "";
	}

	/// <summary>
	/// Counters, times and status arrays that GetStatisticsXml writes and SetStatisticsXml reads
	/// back. StartTime and ResetTime stay at DateTime.MinValue until set.
	/// </summary>
	public class ServerStatus {
		public long Sent;
		public long Failed;
		public long Received;
		public long Queued;
		public long Deleted;
		public string Title = IG.A(59907);
		public string Text = IG.A(59922);
		public string ErrorText = "";
		public string ErrorTitle = IG.A(59937);
		public string ErrorDetails = "";
		public List<string> PluginVersions = new List<string>();
		public DateTime StartTime = DateTime.MinValue;
		public DateTime ResetTime = DateTime.MinValue;
		public DateTime LastStatusTime = DateTime.Now;
		public DateTime LastSentTime = DateTime.Now;
		public DateTime LastReceivedTime = DateTime.Now;
		// When the configuration and the settings last changed; the console reloads them then.
		public DateTime ConfigurationTime = DateTime.MinValue;
		public DateTime SettingsTime = DateTime.MinValue;
		/// <summary>
		/// Concatenated names, ids and connected flags, rebuilt by SetStatisticsXml.
		/// </summary>
		public string Names = "";
		public ConnectionStatus[] GatewayStatus = new ConnectionStatus[0];
		public ConnectionStatus[] ConnectorStatus = new ConnectionStatus[0];
	}

	private class GatewayThread {
		public System.Threading.Thread Thread;
		public object Data;
		public string Id = "";
		public string Name = "";
		public long Handle = -1L;
		public bool Running = true;
	}

	/// <summary>
	/// Links a running gateway id to the thread plugin that runs it; every call into a running
	/// gateway goes through Source.Plugin.
	/// </summary>
	private class GatewayInstance {
		public PluginThread Source;
		public string Id = "";
	}

	/// <summary>
	/// Records that a control was handed out for this gateway id and which plugin gave it.
	/// </summary>
	private class GatewayUserInterfaceInstance {
		public PluginUserInterface Source;
		public string Id = "";
	}

	/// <summary>
	/// Descriptor copy returned by GetGatewayPluginInfo, together with the control from RAB.A.
	/// </summary>
	public class GatewayUserInterfaceInfo {
		public PluginUserInterface Source;
		public UserControl UserInterface;
		public string Kind = "";
		public string Code = "";
		public string Name = "";
		public string Description = "";
		public string Details = "";
		public bool DefaultEnabled = true;
		public bool DefaultSend = true;
		public bool DefaultReceive = true;
		public long MaxInstances = 1L;
	}

	private class ConnectorThread {
		public System.Threading.Thread Thread;
		public object Data;
		public string Id = "";
		public long Handle = -1L;
		public bool Running = true;
	}

	/// <summary>
	/// Links a running connector id to its thread plugin, as GatewayInstance does for gateways.
	/// </summary>
	private class ConnectorInstance {
		public PluginThread Source;
		public string Id = "";
	}

	/// <summary>
	/// Records that a control was handed out for this connector id.
	/// </summary>
	private class ConnectorUserInterfaceInstance {
		public PluginUserInterface Source;
		public string Id = "";
	}

	/// <summary>
	/// Descriptor copy returned by GetConnectorPluginInfo.
	/// </summary>
	public class ConnectorUserInterfaceInfo {
		public PluginUserInterface Source;
		public UserControl UserInterface;
		public string Kind = "";
		public string Code = "";
		public string Name = "";
		public string Description = "";
		public string Details = "";
		public bool DefaultEnabled = true;
		public bool DefaultSend = true;
		public bool DefaultReceive = true;
		public long MaxInstances = 1L;
	}

	/// <summary>
	/// License fields. The constructor's values stand until SetLicenseXml runs. Expiry holds ticks
	/// as text, with DateTime.MaxValue's count meaning no expiry. MaxGateways and MaxConnectors
	/// stay 0 until set.
	/// </summary>
	public class LicenseInfo {
		public string ProductName;
		public string ShortName;
		public string ProductUrl;
		public string SupportUrl;
		public string SerialNumber;
		public string Organization;
		public string Name;
		public string Email;
		public string Edition;
		public LicenseType Type;
		public DateTime Date;
		public int MaxGateways;
		public int MaxConnectors;
		public string ConnectorPlugins;
		public string GatewayPlugins;
		public string ExcludedConnectorPlugins;
		public string ExcludedGatewayPlugins;
		public string DateText;
		public string Expiry;

		public LicenseInfo() {
			this.ProductName = IG.A(59952);
			this.ShortName = IG.A(59952);
			ProductUrl = IG.A(59997);
			this.SupportUrl = IG.A(58371);
			this.SerialNumber = "";
			this.Organization = "";
			this.Name = "";
			this.Email = "";
			this.Edition = IG.A(58299);
			Date = DateTime.Now;
			this.ConnectorPlugins = "";
			GatewayPlugins = "";
			ExcludedConnectorPlugins = "";
			ExcludedGatewayPlugins = "";
			DateText = "";
			DateTime maxDate = DateTime.MaxValue;
			long maxTicks = maxDate.Ticks;
			Expiry = maxTicks.ToString();
		}
	}

	/// <summary>
	/// Thread plugin object plus the descriptor fields read when it was created; Code is matched
	/// against item types.
	/// </summary>
	public class PluginThread {
		public WeldadorMessageServer.IPluginThread Plugin;
		public string Kind = "";
		public string Code = "";
		public string Name = "";
		public string Description = "";
		public string Details = "";
	}

	/// <summary>
	/// User-interface plugin object plus its descriptor fields, which GetGatewayPluginInfo and
	/// GetConnectorPluginInfo copy.
	/// </summary>
	public class PluginUserInterface {
		public bool DefaultEnabled;
		public bool DefaultSend;
		public bool DefaultReceive;
		public WeldadorMessageServer.IPluginUserInterface Plugin;
		public string Kind = "";
		public string Code = "";
		public string Name = "";
		public string Description = "";
		public string Details = "";
		public long MaxInstances = 1L;
	}

	public enum ConnectionKind : int {
		Gateway = 0,
		Connector = 1,
	}

	public enum Direction : int {
		Incoming = 0,
		Outgoing = 1,
	}

	public enum ReservedOption : int {
		Default = 0,
	}

	/// <summary>
	/// Stored as its int in the settings XML.
	/// </summary>
	public enum EventTypeOptions : int {
		All = 0,
		Error = 1,
		Warning = 2,
		Information = 3,
	}

	/// <summary>
	/// Stored in route attributes as 1, 2 or 3; RouteMessage skips filtering for any other number.
	/// </summary>
	public enum GatewayFilterType : int {
		MessageType = 1,
		ToAddress = 2,
		FromAddress = 3,
	}

	/// <summary>
	/// Stored as its int in route attributes. In the plain list form, RouteMessage sends Backup to
	/// the backup list and the others, None included, to the primary list.
	/// </summary>
	public enum GatewaySendUsage : int {
		None = 0,
		Primary = 1,
		Backup = 2,
	}

	/// <summary>
	/// The older boolean element maps to Remove or None; the numeric element can hold any of these.
	/// </summary>
	public enum LogMaintenanceOptions : int {
		None = 0,
		Remove = 1,
		Limit = 2,
	}

	private enum MessageField : int {
		Id = 0,
		To = 1,
		From = 2,
		Text = 3,
		Type = 4,
		Status = 5,
		Time = 6,
	}

	/// <summary>
	/// Selects which status-table key GetGatewayLastRead returns.
	/// </summary>
	public enum GatewayCounter : int {
		Received = 0,
		Sent = 1,
	}

	private enum StatusField : int {
		Id = 0,
		Name = 1,
		Type = 2,
		State = 3,
		Text = 4,
		Count = 5,
		Time = 6,
	}

	/// <summary>
	/// Selects which status-table key GetConnectorLastRead returns.
	/// </summary>
	public enum ConnectorCounter : int {
		Received = 0,
		Sent = 1,
	}

	/// <summary>
	/// None blocks every start. SetLicenseXml maps type texts onto these values, and GetLicenseXml
	/// writes the int.
	/// </summary>
	public enum LicenseType : int {
		None = 0,
		Licensed = 1,
		Evaluation = 2,
		Subscription = 3,
	}
}
}
