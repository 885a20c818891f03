/*
 * Main administration window for a message server, implementing WeldadorMessageServer.IPluginHost.
 * The constructor wires it up, and OnTreeAfterSelect then shows one of the docked views in
 * panelBottom: server root, "client" entries (CD.Gateway items in server.Gateways), "gateway"
 * entries (CD.Connector items in server.Connectors) and a manage group. Despite the names, every
 * client method works on server.Gateways and every gateway method on server.Connectors. A 3-second
 * timer starts a background thread that reads status and license values and marshals them back
 * with Invoke; a license change rebuilds menus, toolbar and tree. Window placement and group
 * expansion persist under HKEY_CURRENT_USER, and installed license files are checked locally
 * before being stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace A
{
	public class XE : System.Windows.Forms.Form, WeldadorMessageServer.IPluginHost
	{
		/// <summary>
		/// The nine docked views below are created once in the constructor; BuildTreeView re-adds
		/// them to panelBottom on every rebuild, and OnTreeAfterSelect makes at most one of them
		/// visible.
		/// </summary>
		private PF serverView;
		private OD gatewaysView;
		private ME clientsView;
		private System.Windows.Forms.Label messageLabel;
		private JF manageView;
		private OF payloadsView;
		private MF logView;
		private HF securityView;
		/// <summary>
		/// Shared with the stores, the plugin control host and the views; ApplyStatus calls
		/// statusHandler.A after every poll.
		/// </summary>
		private TD statusHandler;
		private VD monitorView;
		/// <summary>
		/// Replaced by a new FE whenever RefreshSelectedView sees a license change, so no other
		/// code should keep a reference to the old instance.
		/// </summary>
		private FE pluginControls;
		private D settings;
		private BB messageStore;
		private BC logStore;
		private T infoFile;
		private CD server;
		/// <summary>
		/// Held in a field only while the properties dialog is open; it is reset to null after
		/// ShowDialog returns.
		/// </summary>
		private IE propertiesDialog;
		/// <summary>
		/// Non-null only while an FF dialog is open; PostMessageToHost forwards plugin messages to
		/// it, and drops them when it is null.
		/// </summary>
		private FF setupDialog;

		/// <summary>
		/// Image count from the designer resources, captured before any plugin icons are added, so
		/// LoadCustomIcons can strip plugin icons back to this base before reloading them.
		/// </summary>
		private int baseIconCount;
		/// <summary>
		/// True when either attempt in the constructor to set ServicePointManager.SecurityProtocol
		/// succeeded; passed to the ZE options dialog.
		/// </summary>
		private bool securityProtocolsSet;
		/// <summary>
		/// True only when the first protocol attempt, with the extra flag value, succeeded.
		/// </summary>
		private bool tls13Enabled;
		/// <summary>
		/// Set on the UI thread just before LoadClientControlData starts, then read by that thread
		/// and by ShowClientControl; a second call before the thread runs overwrites them.
		/// </summary>
		private string clientAddress;
		private string clientStatus;
		/// <summary>
		/// Same handoff as the client pair, but for OpenGatewayControl, LoadGatewayControlData and
		/// ShowGatewayControl.
		/// </summary>
		private string gatewayAddress;
		private string gatewayStatus;
		/// <summary>
		/// Plugin user controls added to panelBottom for each tree entry; cleared only when
		/// BuildTreeView rebuilds an existing tree.
		/// </summary>
		private ArrayList clientControls = new ArrayList();
		private ArrayList gatewayControls = new ArrayList();
		private string manageFolder = "";
		private string clientDataFolder = "";
		private string gatewayDataFolder = "";
		private string applicationFile = "";
		private string helpFile = "";
		/// <summary>
		/// Used as the caption for every Q.A error call and for the about dialog.
		/// </summary>
		private string messageCaption = IG.A(58262);
		/// <summary>
		/// Service controller for the background service. ExecuteCommand calls on it are wrapped in
		/// empty catches, so a missing or stopped service does not block saving settings.
		/// </summary>
		private ServiceController service = new ServiceController(IG.A(78747));
		/// <summary>
		/// Last license string accepted by ApplyLicense. It starts empty, so an empty stored
		/// license never triggers an apply.
		/// </summary>
		private string currentLicense = "";
		/// <summary>
		/// Last seen server.Status.Names. ApplyStatus recomputes tree icons only when it changes.
		/// </summary>
		private string lastStatus = "";
		private string propertiesFolder = "";
		private string optionsFolder = "";
		/// <summary>
		/// Splitter distances of splitContainer2 and splitContainer1, recorded only while the
		/// window is in Normal state and written to the registry on close; 143 and 723 are the
		/// values used if nothing is restored.
		/// </summary>
		private int yd = 143;
		private int ye = 723;
		/// <summary>
		/// Limits taken from the license by ApplyLicense, with negative license values widened to
		/// int.MaxValue. Until a license is applied they stay -1, which hides or disables every add
		/// action.
		/// </summary>
		private int maxClients = -1;
		private int maxGateways = -1;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripSeparator maintenanceSeparator2;
		private System.Windows.Forms.ToolStripMenuItem clearQueueToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearMessagesToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator maintenanceSeparator1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripReady;
		private System.Windows.Forms.StatusStrip toolStrip;
		private System.Windows.Forms.ToolStripStatusLabel toolStripClientAddress;
		private System.Windows.Forms.ToolStripStatusLabel toolStripServerAddress;
		private System.Windows.Forms.ToolStripMenuItem buyLicenseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpContentsToolStripMenuItem;
		private System.Windows.Forms.ImageList imageListSmall;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ToolStripMenuItem exportConfigurationToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator exportSeparator;
		private System.Windows.Forms.ToolStripMenuItem compactDatabaseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem resetStatisticsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem maintenanceToolStripMenuItem;
		private System.Windows.Forms.MenuStrip mainMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem editGatewayContextMenuItem;
		private System.Windows.Forms.ToolStripSeparator gatewayContextSeparator;
		private System.Windows.Forms.ToolStripMenuItem deleteGatewayContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addGatewayContextMenuItem;
		private System.Windows.Forms.ContextMenuStrip gatewayContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem addClientContextMenuItem;
		private System.Windows.Forms.ContextMenuStrip clientContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem deleteClientContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editClientContextMenuItem;
		private System.Windows.Forms.ToolStripSeparator clientContextSeparator;
		private System.Windows.Forms.Timer refreshTimer;
		private System.Windows.Forms.ToolStrip toolStripButtons;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator fileSeparator;
		private System.Windows.Forms.ToolStripMenuItem exportStatisticsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportMessagesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gatewayToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clientToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem installLicenseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem serverToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem licenseInfoToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator helpSeparator1;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private JD bottomBar;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private DoubleBufferedPanel panelTop;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator helpSeparator2;

		/// <summary>
		/// Builds the window in a fixed order. Localization is set first, then the designer layout,
		/// file paths and stores. The license comes before plugin interfaces and configuration, so
		/// the add limits exist when the toolbar and tree are built. The polling timer starts last.
		/// </summary>
		public XE()
		{
			try
			{
				// Must run before InitializeComponent and every Localizer.GetString call below.
				Localizer.SetResource(IG.A(78788));
				InitializeComponent();
				// Taken straight after InitializeComponent, before LoadCustomIcons appends plugin
				// images to the same list.
				baseIconCount = imageList.Images.Count;
				statusHandler = new TD(toolStrip, imageList);

				try
				{
					// Presumably sets the start folder that file dialogs open in; a failure, such
					// as no desktop folder, is ignored.
					Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
				}
				catch {}

				// Shared data lives under CommonApplicationData in two nested folders; the
				// properties, manage, data, options, store and settings paths all derive from it.
				string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				commonFolder = Path.Combine(commonFolder, IG.A(78797));
				commonFolder = Path.Combine(commonFolder, IG.A(59952));
				propertiesFolder = Path.Combine(commonFolder, IG.A(78812));
				manageFolder = Path.Combine(commonFolder, IG.A(72323));
				clientDataFolder = Path.Combine(manageFolder, IG.A(78846));
				gatewayDataFolder = Path.Combine(manageFolder, IG.A(78889));
				optionsFolder = Path.Combine(manageFolder, IG.A(78936));

				string applicationFolder, pluginFolder, settingsPath;
				string messageStorePath = Path.Combine(commonFolder, IG.A(10926));
				string logStorePath = Path.Combine(commonFolder, IG.A(78951));
				settingsPath = Path.Combine(commonFolder, IG.A(78994));
				// Help file, plugin folder and the file read by infoFile all sit next to the
				// executable, not in the shared data folder.
				applicationFolder = new FileInfo(Application.ExecutablePath).DirectoryName;
				helpFile = Path.Combine(applicationFolder, IG.A(79035));
				pluginFolder = Path.Combine(applicationFolder, IG.A(79084));
				applicationFile = Path.Combine(applicationFolder, IG.A(79099));

				settings = new D(settingsPath, statusHandler, false);
				messageStore = new BB(messageStorePath, statusHandler, false);
				logStore = new BC(logStorePath, statusHandler, false);
				infoFile = new T(applicationFile);
				// The server object is built with only paths and the executable's version info;
				// configuration is loaded into it below through the Set*Xml calls.
				server = new CD(null, Application.ExecutablePath, FileVersionInfo.GetVersionInfo(Application.ExecutablePath), pluginFolder, commonFolder, null, null);

				// Applied before anything reads maxClients or maxGateways. If the stored value is
				// empty, ApplyLicense skips it and the limits stay -1.
				ApplyLicense(settings.A(IG.A(57453), ""));
				server.LoadGatewayUserInterfaces();
				server.LoadConnectorUserInterfaces();
				// Registers this form as the plugin host, which routes plugin messages to
				// PostMessageToHost.
				server.SetPluginHost((WeldadorMessageServer.IPluginHost)this);

				// Configuration is loaded first, then the settings pair (main and extra XML), then
				// statistics. ApplyStatus reloads the same values later, when their timestamps
				// change.
				string configuration = settings.A(IG.A(56037), "");
				server.SetConfigurationXml(configuration);
				configuration = settings.A(IG.A(55102), "");
				string extraConfiguration = settings.A(IG.A(73466), "");
				server.SetSettingsXml(configuration, extraConfiguration);
				string status = settings.A(IG.A(71388), "");
				server.SetStatisticsXml(status);

				// Built only after server has its configuration and settings, since it receives
				// the configured server.
				pluginControls = new FE(server, messageStore, logStore, settings, statusHandler);

				// The current culture is cloned because the process culture can be read-only; the
				// copy gets the server's date and time patterns and becomes this thread's culture.
				CultureInfo culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
				culture.DateTimeFormat.ShortDatePattern = server.Settings.DateFormat;
				culture.DateTimeFormat.LongTimePattern = server.Settings.TimeFormat;
				Thread.CurrentThread.CurrentCulture = culture;

				serverView = new PF(server, service, settings, imageListSmall);
				serverView.Dock = DockStyle.Fill;

				gatewaysView = new OD(server, settings, imageListSmall);
				gatewaysView.Dock = DockStyle.Fill;
				// The gateways and clients views raise add, edit and delete events, which are
				// wired to the same methods that the menus and toolbar use.
				gatewaysView.oc += new LD(AddGateway);
				gatewaysView.od += new MD(EditGateway);
				gatewaysView.oe += new ND(DeleteGateway);

				clientsView = new ME(server, infoFile, settings, imageListSmall);
				clientsView.Dock = DockStyle.Fill;
				clientsView.vx += new JE(AddClient);
				clientsView.vy += new KE(EditClient);
				clientsView.vz += new LE(DeleteClient);

				// The remaining views are built with empty strings for their last two arguments;
				// each is docked to fill panelBottom and stacked there by BuildTreeView.
				manageView = new JF(messageStore, server, statusHandler, "", "");
				manageView.Dock = DockStyle.Fill;
				payloadsView = new OF(logStore, server, settings, statusHandler, "", "");
				payloadsView.Dock = DockStyle.Fill;
				logView = new MF(messageStore, server, settings, statusHandler, "", "");
				logView.Dock = DockStyle.Fill;
				securityView = new HF(messageStore, server, statusHandler, "", "");
				securityView.Dock = DockStyle.Fill;
				monitorView = new VD(messageStore, server, statusHandler, "", "");
				monitorView.Dock = DockStyle.Fill;

				// panelBottom sits directly below the painted header; OnSplitContainerResize keeps
				// its height at the container height minus the header.
				panelBottom.Top = panelTop.Height;
				bottomBar.Text = Localizer.GetString(IG.A(73096));

				// Toolbar and bottom bar read the license limits; tree construction needs the
				// plugin icons loaded first, because node icons are looked up by key.
				BuildToolBar();
				BuildBottomBar();
				LoadCustomIcons();
				BuildTreeView(true);
				RestoreFormPlacement();

				// Enabled last so the first tick finds views, tree and stores fully built.
				refreshTimer.Enabled = true;
			}
			catch (Exception ex)
			{
				// Any setup failure is reported and the rest of the setup is skipped, yet the form
				// object is still created; the protocol block below runs either way.
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}

			// Sets process-wide HTTP defaults. The first attempt adds a protocol flag given as a
			// raw number; if the runtime rejects that value the catch retries without it, leaving
			// tls13Enabled false.
			try
			{
				ServicePointManager.Expect100Continue = true;
				ServicePointManager.DefaultConnectionLimit = 9999;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | (SecurityProtocolType)12288;
				tls13Enabled = true;
				securityProtocolsSet = true;
			}
			catch (Exception)
			{
				try
				{
					ServicePointManager.Expect100Continue = true;
					ServicePointManager.DefaultConnectionLimit = 9999;
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
					securityProtocolsSet = true;
				}
				catch (Exception) {}
			}
		}

		/// <summary>
		/// Keeps the header and content panels sized to the left pane of splitContainer1;
		/// panelBottom takes all height below panelTop.
		/// </summary>
		private void OnSplitContainerResize(object sender, System.EventArgs e)
		{
			panelTop.Width = splitContainer1.Panel1.Width;
			panelBottom.Width = splitContainer1.Panel1.Width;
			panelBottom.Height = splitContainer1.Height - panelTop.Height;
		}

		/// <summary>
		/// Repeats the resize layout, then records both splitter distances only in Normal state, so
		/// a maximized layout never overwrites the saved ones.
		/// </summary>
		private void OnSplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			panelTop.Width = splitContainer1.Panel1.Width;
			panelBottom.Width = splitContainer1.Panel1.Width;
			panelBottom.Height = splitContainer1.Height - panelTop.Height;

			if (WindowState == System.Windows.Forms.FormWindowState.Normal)
			{
				yd = splitContainer2.SplitterDistance;
				ye = splitContainer1.SplitterDistance;
			}
		}

		/// <summary>
		/// Paints the header: a vertical gradient, the selected node's icon at (5,14), and its text
		/// drawn twice, once one pixel right and down in the caption color as a shadow, then in the
		/// text color on top. Nothing is drawn when no node is selected.
		/// </summary>
		private void OnPanelTopPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				if (treeView.SelectedNode != null)
				{
					Rectangle r = new Rectangle(0, 0, panelTop.Width, panelTop.Height);
					System.Drawing.Drawing2D.LinearGradientBrush b = new System.Drawing.Drawing2D.LinearGradientBrush(r, SystemColors.ActiveCaption, SystemColors.Control, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
					e.Graphics.FillRectangle(b, r);

					// A node whose ImageIndex is negative (-1, falling back to the tree default)
					// is drawn with icon 0 instead.
					int iconIndex = treeView.SelectedNode.ImageIndex;

					if (treeView.SelectedNode.ImageIndex < 0)
					{
						iconIndex = 0;
					}

					// A missing image, for example when a plugin key was not found, only skips the
					// icon and still draws the text.
					try
					{
						e.Graphics.DrawImage(treeView.ImageList.Images[iconIndex], 5, 14);
					}
					catch {}

					e.Graphics.DrawString(treeView.SelectedNode.Text, new Font(SystemFonts.DefaultFont.FontFamily, 16f), new SolidBrush(SystemColors.ActiveCaption), new PointF(26f, 6f));
					e.Graphics.DrawString(treeView.SelectedNode.Text, new Font(SystemFonts.DefaultFont.FontFamily, 16f), new SolidBrush(SystemColors.ControlText), new PointF(25f, 5f));
				}
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Combined first-time setup for both kinds of entry: FF opens in mode CF.C with both type
		/// lists and the current settings. On OK the settings are stored, one client node and one
		/// gateway node are added for the ids FF returns, and the service is told to reload.
		/// </summary>
		private void EditConfiguration()
		{
			try
			{
				setupDialog = new FF(server, applicationFile, imageListSmall);
				setupDialog.Text = Localizer.GetString(IG.A(71047));
				setupDialog.A(FF.CF.C);
				setupDialog.C(server.Settings.GatewayTypes);
				setupDialog.D(server.Settings.ConnectorTypes);
				setupDialog.A(server.Settings);

				if (setupDialog.ShowDialog() == DialogResult.OK)
				{
					// Settings from the dialog replace the server's before serialization, so the
					// stored XML includes the changes.
					server.Settings = setupDialog.E();

					string m = server.GetSettingsXml();
					settings.chy(IG.A(55102), m);
					// Each Add*Node call also persists the configuration and shows the QF progress
					// dialog through ApplyConfigurationChange.
					AddClientNode(IG.A(71108) + server.GetGatewayName(setupDialog.A()) + IG.A(71135), setupDialog.A());
					AddGatewayNode(IG.A(71140) + server.GetConnectorName(setupDialog.B()) + IG.A(71135), setupDialog.B());

					try
					{
						// Custom command 128; failures, such as the service not being installed or
						// running, are ignored because the settings are already stored.
						service.ExecuteCommand((int)ServiceCommand.ReloadConfiguration);
					}
					catch {}
				}

				setupDialog = null;
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Adds one plugin control and one tree node per entry in server.Gateways. A single entry
		/// goes directly under the root; two or more go under a group node (image 7) created on the
		/// first pass, and later passes add to that group through n1.
		/// </summary>
		private void BuildClientNodes()
		{
			System.Windows.Forms.TreeNode n2;
			System.Windows.Forms.TreeNode n1 = new System.Windows.Forms.TreeNode();

			try
			{
				// Presumably resets the plugin host's client controls before they are re-added
				// below.
				pluginControls.A();

				for (int i = 0; i < server.Gateways.Count; i++)
				{
					CD.Gateway conn = (CD.Gateway) server.Gateways[i];
					System.Windows.Forms.UserControl v = pluginControls.A(conn.Id, conn.Type);
					panelBottom.Controls.Add(v);
					clientControls.Add(v);

					// Default icon is the entry's Type plus one suffix key; it switches to the
					// Type plus the other suffix only when a status entry with the same Id exists
					// and reports Connected. IndexOfKey yields -1 when no plugin image has that
					// key.
					int iconIndex = treeView.ImageList.Images.IndexOfKey(conn.Type + IG.A(59373));
					foreach (CD.ConnectionStatus aa in server.Status.GatewayStatus)
					{
						if (aa.Id == conn.Id)
						{
							if (!aa.Connected)
							{
								break;
							}

							iconIndex = treeView.ImageList.Images.IndexOfKey(conn.Type + IG.A(59356));
							break;
						}
					}

					n2 = new System.Windows.Forms.TreeNode(conn.Name, iconIndex, iconIndex);
					// Every client node and the client toolbar items share this name, which lets
					// selection, toolbar filtering and the context menu recognize client nodes.
					n2.Name = IG.A(51667);
					n2.ToolTipText = conn.Description;
					n2.Tag = conn;
					n2.ContextMenuStrip = clientContextMenuStrip;

					// The layout is decided on the first pass only, so n1 stays the group created
					// here for every later pass; with one entry the loop never reaches the else
					// branch.
					if (i == 0)
					{
						if (server.Gateways.Count == 1)
						{
							treeView.Nodes[0].Nodes.Add(n2);
						}
						else
						{
							n1 = new System.Windows.Forms.TreeNode(Localizer.GetString(IG.A(71171)), 7, 7);
							n1.Name = IG.A(51650);
							n1.ContextMenuStrip = clientContextMenuStrip;

							treeView.Nodes[0].Nodes.Add(n1);
							n1.Nodes.Add(n2);
						}
					}
					else
					{
						n1.Nodes.Add(n2);
					}
				}

				// Every control in panelBottom, including the docked views, is sized to the
				// primary screen's working area.
				foreach (System.Windows.Forms.Control v in panelBottom.Controls)
				{
					System.Windows.Forms.Control vv = v;
					Rectangle r = Screen.PrimaryScreen.WorkingArea;
					vv.Size = r.Size;
				}
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Runs LoadClientControlData on a background thread so the settings reads stay off the UI
		/// thread; address and status reach it through fields, not parameters.
		/// </summary>
		private void OpenClientControl(string address, string status)
		{
			try
			{
				clientAddress = address;
				clientStatus = status;

				Thread t = new Thread(new ThreadStart(this.LoadClientControlData));
				t.IsBackground = true;
				t.Start();
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Background half of the client refresh: reads the per-client statistics key (built as
		/// prefix + address + suffix) and the configuration XML, then hands both to
		/// ShowClientControl on the UI thread with Invoke.
		/// </summary>
		private void LoadClientControlData()
		{
			try
			{
				string m = settings.A(IG.A(55852) + clientAddress + IG.A(55869), "");
				string s = settings.A(IG.A(56037), "");

				// Skips Invoke once the form is disposed; any exception from a race with closing
				// goes to the catch.
				if (!this.IsDisposed)
				{
					Invoke(new XE.ClientControlCallback(this.ShowClientControl), new object[]{m, s});
				}
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Runs on the UI thread. Builds a Hashtable of fixed keys plus the client address, data
		/// folder, application file, statistics, status and configuration, and pushes it to the
		/// plugin interface for that address before pluginControls.clh(address) is called.
		/// </summary>
		public void ShowClientControl(string connectorStatistics, string configurationXmlString)
		{
			try
			{
				Hashtable sharedData = new Hashtable();
				sharedData.Add(IG.A(68354), IG.A(71238));
				sharedData.Add(IG.A(68400), IG.A(71261));
				sharedData.Add(IG.A(57010), clientAddress);
				sharedData.Add(IG.A(71286), clientDataFolder);
				sharedData.Add(IG.A(68426), applicationFile);
				sharedData.Add(IG.A(71353), connectorStatistics);
				sharedData.Add(IG.A(71388), clientStatus);
				sharedData.Add(IG.A(56037), configurationXmlString);
				
				server.SetGatewayUserInterfaceValues(clientAddress, sharedData);
				pluginControls.clh(clientAddress);
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Opens the properties dialog only if the server has a plugin interface control for this
		/// client. On OK, the node is updated with one of two localized captions, chosen by
		/// propertiesDialog.A().
		/// </summary>
		private void EditClient(string address)
		{
			try
			{
				if (server.GetGatewayUserInterfaceControl(address) != null)
				{
					propertiesDialog = new IE(server, applicationFile, propertiesFolder, address, currentLicense, imageListSmall);
					propertiesDialog.Text = Localizer.GetString(IG.A(71421));
					propertiesDialog.A(IE.GE.A);

					if (propertiesDialog.ShowDialog() == DialogResult.OK)
					{
						if (propertiesDialog.A())
						{
							this.UpdateClientNode(Localizer.GetString(IG.A(71484)) + server.GetGatewayName(address), address);
						}
						else
						{
							this.UpdateClientNode(Localizer.GetString(IG.A(71531)) + server.GetGatewayName(address), address);
						}
					}

					propertiesDialog = null;
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Runs FF in mode CF.A with the gateway type list. On OK the node is added first, which
		/// persists the configuration, and then the possibly changed type list is stored as
		/// settings XML.
		/// </summary>
		public void AddClient()
		{
			try
			{
				setupDialog = new FF(server, applicationFile, imageListSmall);
				setupDialog.Text = Localizer.GetString(IG.A(71047));
				setupDialog.A(FF.CF.A);
				setupDialog.C(server.Settings.GatewayTypes);

				if (setupDialog.ShowDialog() == DialogResult.OK)
				{
					this.AddClientNode(IG.A(71108) + server.GetGatewayName(setupDialog.A()) + IG.A(71135), setupDialog.A());
					server.Settings.GatewayTypes = setupDialog.F();

					string m = server.GetSettingsXml();
					settings.chy(IG.A(55102), m);
				}

				setupDialog = null;
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Scans server.Gateways for the id and asks for confirmation by name. On Yes the entry is
		/// deleted on the server and its tree node removed with reset set to true.
		/// </summary>
		public void DeleteClient(string address)
		{
			try
			{
				CD.Gateway conn;

				int i = 0;
				while (i < server.Gateways.Count) 
				{
					conn = (CD.Gateway) server.Gateways[i];
					if (conn.Id == address) 
					{
						string s = Localizer.GetString(IG.A(71572))+conn.Name;
						if (MessageBox.Show(s, Localizer.GetString(IG.A(71633)), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							server.DeleteGateway(address);
							this.RemoveClientNode(IG.A(71700) + conn.Name + IG.A(71135), address, true);
						}
					}

					i++;
				}			
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Adds a newly created client to the tree in sorted position, after persisting the
		/// configuration and rebuilding the toolbar and bottom bar so the add limits reflect the
		/// new count. The client entry is always at index 0 under the root (k).
		/// </summary>
		private void AddClientNode(string addingCaption, string address)
		{
			CD.Gateway conn;
			System.Windows.Forms.UserControl v;
			int iconIndex;
			System.Windows.Forms.TreeNode n3, n2, n1;

			int j = 0;
			try
			{
				// Persists before counting, so server.Gateways.Count below already includes the
				// new entry.
				this.ApplyConfigurationChange(addingCaption, address, "", false);
				this.BuildToolBar();
				BuildBottomBar();
				int k = 0;
				conn = server.GetGatewayById(address);
				v = pluginControls.A(conn.Id, conn.Type);
				panelBottom.Controls.Add(v);
				clientControls.Add(v);

				iconIndex = treeView.ImageList.Images.IndexOfKey(conn.Type + IG.A(59373));
				foreach (CD.ConnectionStatus aa in server.Status.GatewayStatus)
				{
					if (aa.Id == conn.Id)
					{
						if (!aa.Connected)
						{
							break;
						}

						iconIndex = treeView.ImageList.Images.IndexOfKey(conn.Type + IG.A(59356));
						break;
					}
				}

				n3 = new System.Windows.Forms.TreeNode(conn.Name, iconIndex, iconIndex);
				n3.Name = IG.A(51667);
				n3.ToolTipText = conn.Description;
				n3.Tag = conn;
				n3.ContextMenuStrip = clientContextMenuStrip;

				// With one client, the node goes first under the root. With the second, the
				// existing single node is replaced by a group holding both in string.Compare
				// order. From the third on, it goes into the existing group at its sorted
				// position.
				if (server.Gateways.Count == 1)
				{
					treeView.Nodes[0].Nodes.Insert(0, n3);
				}
				else if (server.Gateways.Count == 2)
				{
					n2 = treeView.Nodes[0].Nodes[k];
					treeView.Nodes.Remove(n2);

					n1 = new System.Windows.Forms.TreeNode(Localizer.GetString(IG.A(71171)), 7, 7);
					n1.Name = IG.A(51650);
					n1.ContextMenuStrip = clientContextMenuStrip;

					if (string.Compare(n3.Text, n2.Text) > 0)
					{
						n1.Nodes.Add(n2);
						n1.Nodes.Add(n3);
					}
					else
					{
						n1.Nodes.Add(n3);
						n1.Nodes.Add(n2);
					}

					treeView.Nodes[0].Nodes.Insert(0, n1);
				}
				else if (server.Gateways.Count > 2)
				{
					// j counts group members that sort before the new name. Example: group [Alpha,
					// Delta], adding Beta: Alpha sorts before, j = 1; Delta does not, loop stops;
					// Beta is inserted at 1.
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes[k].Nodes)
					{
						if (string.Compare(n3.Text, n.Text) <= 0)
						{
							break;
						}

						j++;
					}

					treeView.Nodes[0].Nodes[k].Nodes.Insert(j, n3);
				}

				// Selecting the new node fires OnTreeAfterSelect, which shows its plugin control.
				this.SelectClientNode(server.GetGatewayName(address));
				clientsView.A(address);
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Called after the server has deleted the entry, so server.Gateways.Count is the remaining
		/// count. At 0, the single node is removed; at 1, the group is replaced by its surviving
		/// node at index 0; above 1, only the matching child leaves the group.
		/// </summary>
		private void RemoveClientNode(string removingCaption, string address, bool removed)
		{
			System.Windows.Forms.TreeNode n1 = null;
			System.Windows.Forms.TreeNode n2 = null;

			try
			{
				this.ApplyConfigurationChange(removingCaption, address, "", removed);
				this.BuildToolBar();
				BuildBottomBar();
				int k = 0;

				if (server.Gateways.Count == 0)
				{
					treeView.Nodes.Remove(treeView.Nodes[0].Nodes.Find(IG.A(51667), false)[0]);
				}
				else if (server.Gateways.Count == 1)
				{
					n2 = treeView.Nodes[0].Nodes.Find(IG.A(51650), false)[0];
					// The loop keeps the last child whose id differs from the deleted one, which
					// with one survivor is exactly that survivor.
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes[k].Nodes)
					{
						if (((CD.Gateway) n.Tag).Id != address)
						{
							n1 = n;
						}
					}

					treeView.Nodes.Remove(n2);
					treeView.Nodes[0].Nodes.Insert(k, n1);

					this.SelectClientNode(n1.Text);
				}
				else if (server.Gateways.Count > 1)
				{
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes[k].Nodes)
					{
						if (((CD.Gateway) n.Tag).Id == address)
						{
							treeView.Nodes.Remove(n);

							break;
						}
					}
				}

				// Presumably drops the plugin control for this address from the control host, then
				// tells the clients view about the address.
				pluginControls.B(address);
				clientsView.A(address);
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// After an edit, renames the client's node and moves it to its new sorted position. i is
		/// the target index and k the current index; both stay -1 for a single client, so no move
		/// happens.
		/// </summary>
		private void UpdateClientNode(string editingCaption, string address)
		{
			System.Windows.Forms.TreeNode n3 = null;
			int i = -1;
			int k = -1;

			try
			{
				this.ApplyConfigurationChange(editingCaption, address, "", false);
				CD.Gateway conn;
				int j = 0;
				conn = server.GetGatewayById(address);

				if (server.Gateways.Count == 1)
				{
					n3 = treeView.Nodes[0].Nodes[j];
				}
				else if (server.Gateways.Count > 1)
				{
					i = 0;
					k = 0;
					// i counts siblings whose current text sorts before the new name, the edited
					// node's old text included. Example: [A, C, E] with C renamed to F gives i = 3
					// and k = 1.
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes[j].Nodes)
					{
						if (string.Compare(conn.Name, n.Text) > 0)
						{
							i++;
						}

						if (((CD.Gateway) n.Tag).Id == address)
						{
							n3 = n;
							k = n.Index;
						}
					}

					// When the node is ahead of its target, removing it shifts later indexes down
					// by one. In the example i becomes 2: [A, E] plus F at 2 gives [A, E, F].
					if (k < i)
					{
						i--;
					}
				}

				if (n3 != null)
				{
					n3.Text = conn.Name;
					n3.ToolTipText = conn.Description;

					if (i != k)
					{
						treeView.Nodes.Remove(n3);
						treeView.Nodes[0].Nodes[j].Nodes.Insert(i, n3);
					}

					// Re-expands the client group, which the remove and insert may have collapsed.
					if (treeView.Nodes.Count > 0)
					{
						foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes)
						{
							if (n.Name == IG.A(51650))
							{
								n.Expand();
								break;
							}
						}
					}

					this.SelectClientNode(server.GetGatewayName(address));
					clientsView.A(address);
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Gateway counterpart of BuildClientNodes over server.Connectors: one node directly under
		/// the root, or a group node (image 3) created on the first pass. It runs after
		/// BuildClientNodes, so the gateway entry sits after the client entry.
		/// </summary>
		private void BuildGatewayNodes()
		{
			System.Windows.Forms.TreeNode n2;
			System.Windows.Forms.TreeNode n1 = new System.Windows.Forms.TreeNode();

			try
			{
				pluginControls.B();

				for (int i = 0; i < server.Connectors.Count; i++)
				{
					CD.Connector gate = (CD.Connector) server.Connectors[i];
					System.Windows.Forms.UserControl v = pluginControls.B(gate.Id, gate.Type);
					panelBottom.Controls.Add(v);
					gatewayControls.Add(v);

					int iconIndex = treeView.ImageList.Images.IndexOfKey(gate.Type + IG.A(59373));
					foreach (CD.ConnectionStatus aa in server.Status.ConnectorStatus)
					{
						if (aa.Id == gate.Id)
						{
							if (!aa.Connected)
							{
								break;
							}

							iconIndex = treeView.ImageList.Images.IndexOfKey(gate.Type + IG.A(59356));
							break;
						}
					}

					n2 = new System.Windows.Forms.TreeNode(gate.Name, iconIndex, iconIndex);
					// Shared name for gateway nodes and gateway toolbar items, matched by
					// selection, EnableToolBarButtons and the gateway context menu.
					n2.Name = IG.A(51814);
					n2.ToolTipText = gate.Description;
					n2.Tag = gate;
					n2.ContextMenuStrip = gatewayContextMenuStrip;

					if (i == 0)
					{
						if (server.Connectors.Count == 1)
						{
							treeView.Nodes[0].Nodes.Add(n2);
						}
						else
						{
							n1 = new System.Windows.Forms.TreeNode(Localizer.GetString(IG.A(71737)), 3, 3);
							n1.Name = IG.A(51793);
							n1.ContextMenuStrip = gatewayContextMenuStrip;

							treeView.Nodes[0].Nodes.Add(n1);
							n1.Nodes.Add(n2);
						}
					}
					else
					{
						n1.Nodes.Add(n2);
					}
				}
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Same background handoff as OpenClientControl, using the gateway fields.
		/// </summary>
		private void OpenGatewayControl(string address, string status)
		{
			try
			{
				gatewayAddress = address;
				gatewayStatus = status;

				Thread t = new Thread(new ThreadStart(LoadGatewayControlData));
				t.IsBackground = true;
				t.Start();
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Reads the per-gateway statistics key and the configuration XML off the UI thread, then
		/// invokes ShowGatewayControl.
		/// </summary>
		private void LoadGatewayControlData()
		{
			try
			{
				string m = settings.A(IG.A(55892) + gatewayAddress + IG.A(55869), "");
				string s = settings.A(IG.A(56037), "");

				if (!this.IsDisposed)
				{
					Invoke(new XE.GatewayControlCallback(ShowGatewayControl), new object[]{m, s});
				}
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Like ShowClientControl, but also passes the server's date-time, date and time formats,
		/// and uses the gateway data folder and statistics keys.
		/// </summary>
		private void ShowGatewayControl(string connectorStatistics, string configurationXmlString)
		{
			try
			{
				Hashtable sharedData = new Hashtable();
				sharedData.Add(IG.A(68354), IG.A(71238));
				sharedData.Add(IG.A(68400), IG.A(71261));
				sharedData.Add(IG.A(57010), gatewayAddress);
				sharedData.Add(IG.A(71808), gatewayDataFolder);
				sharedData.Add(IG.A(68426), applicationFile);
				sharedData.Add(IG.A(71879), connectorStatistics);
				sharedData.Add(IG.A(71388), gatewayStatus);
				sharedData.Add(IG.A(56037), configurationXmlString);
				sharedData.Add(IG.A(53672), server.Settings.DateTimeFormat);
				sharedData.Add(IG.A(53630), server.Settings.DateFormat);
				sharedData.Add(IG.A(53651), server.Settings.TimeFormat);

				server.SetConnectorUserInterfaceValues(gatewayAddress, sharedData);
				pluginControls.C(gatewayAddress);
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Gateway counterpart of EditClient; it requires a connector interface control for the
		/// address.
		/// </summary>
		private void EditGateway(string address)
		{
			try
			{
				if (server.GetConnectorUserInterfaceControl(address) != null)
				{
					propertiesDialog = new IE(server, applicationFile, propertiesFolder, address, currentLicense, imageListSmall);
					propertiesDialog.Text = Localizer.GetString(IG.A(71918));
					propertiesDialog.A(IE.GE.B);

					if (propertiesDialog.ShowDialog() == DialogResult.OK)
					{
						if (propertiesDialog.A())
						{
							UpdateGatewayNode(Localizer.GetString(IG.A(71985)) + server.GetConnectorName(address), address);
						}
						else
						{
							UpdateGatewayNode(Localizer.GetString(IG.A(72036)) + server.GetConnectorName(address), address);
						}
					}

					propertiesDialog = null;
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Runs FF in mode CF.B with the connector type list; on OK it adds the node, then stores
		/// the updated type list as settings XML.
		/// </summary>
		public void AddGateway()
		{
			try
			{
				setupDialog = new FF(server, applicationFile, imageListSmall);
				setupDialog.Text = Localizer.GetString(IG.A(72081));
				setupDialog.A(FF.CF.B);
				setupDialog.D(server.Settings.ConnectorTypes);

				if (setupDialog.ShowDialog() == DialogResult.OK)
				{
					AddGatewayNode(IG.A(71140) + server.GetConnectorName(setupDialog.B()) + IG.A(71135), setupDialog.B());
					server.Settings.ConnectorTypes = setupDialog.G();

					string m = server.GetSettingsXml();
					settings.chy(IG.A(55102), m);
				}

				setupDialog = null;
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// After confirmation, deletes the connector's plugin interface, removes the entry from
		/// server.Connectors at index i, then removes its tree node.
		/// </summary>
		public void DeleteGateway(string address)
		{
			try
			{
				CD.Connector gate;

				int i = 0;
				while (i < server.Connectors.Count) 
				{
					gate = (CD.Connector) server.Connectors[i];
					if (gate.Id == address) 
					{
						string s = Localizer.GetString(IG.A(72146))+gate.Name;
						if (MessageBox.Show(s, Localizer.GetString(IG.A(72211)), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							server.DeleteConnectorUserInterface(address);
							server.Connectors.RemoveAt(i);
							this.RemoveGatewayNode(IG.A(72282) + gate.Name + IG.A(71135), address, true);
						}
					}

					i++;
				}			
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Sorted insert for a new gateway. The gateway entry sits just before the manage node,
		/// which is always last under the root; k locates it.
		/// </summary>
		private void AddGatewayNode(string addingCaption, string address)
		{
			CD.Connector gate;
			System.Windows.Forms.UserControl v;
			int iconIndex;
			System.Windows.Forms.TreeNode n3, n2, n1;

			int j = 0;
			try
			{
				this.ApplyConfigurationChange(addingCaption, "", address, false);
				this.BuildToolBar();
				BuildBottomBar();

				int k;
				// With the first connector there is no gateway entry yet, so k = Count - 1 is the
				// manage node's index and the insert puts the new node before it. Otherwise the
				// existing entry is second to last, Count - 2.
				if (server.Connectors.Count == 1)
				{
					k = treeView.Nodes[0].Nodes.Count - 1;
				}
				else
				{
					k = treeView.Nodes[0].Nodes.Count - 2;
				}

				gate = server.GetConnectorById(address);
				v = pluginControls.B(gate.Id, gate.Type);
				panelBottom.Controls.Add(v);
				gatewayControls.Add(v);

				iconIndex = treeView.ImageList.Images.IndexOfKey(gate.Type + IG.A(59373));
				foreach (CD.ConnectionStatus aa in server.Status.ConnectorStatus)
				{
					if (aa.Id == gate.Id)
					{
						if (!aa.Connected)
						{
							break;
						}

						iconIndex = treeView.ImageList.Images.IndexOfKey(gate.Type + IG.A(59356));
						break;
					}
				}

				n3 = new System.Windows.Forms.TreeNode(gate.Name, iconIndex, iconIndex);
				n3.Name = IG.A(51814);
				n3.ToolTipText = gate.Description;
				n3.Tag = gate;
				n3.ContextMenuStrip = gatewayContextMenuStrip;

				// Same one, two and many cases as AddClientNode, applied at index k instead of 0.
				if (server.Connectors.Count == 1)
				{
					treeView.Nodes[0].Nodes.Insert(k, n3);
				}
				else if (server.Connectors.Count == 2)
				{
					n2 = treeView.Nodes[0].Nodes[k];
					treeView.Nodes.Remove(n2);

					n1 = new System.Windows.Forms.TreeNode(Localizer.GetString(IG.A(71737)), 3, 3);
					n1.Name = IG.A(51793);
					n1.ContextMenuStrip = gatewayContextMenuStrip;

					if (string.Compare(n3.Text, n2.Text) > 0)
					{
						n1.Nodes.Add(n2);
						n1.Nodes.Add(n3);
					}
					else
					{
						n1.Nodes.Add(n3);
						n1.Nodes.Add(n2);
					}

					treeView.Nodes[0].Nodes.Insert(k, n1);
				}
				else if (server.Connectors.Count > 2)
				{
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes[k].Nodes)
					{
						if (string.Compare(n3.Text, n.Text) <= 0)
						{
							break;
						}

						j++;
					}

					treeView.Nodes[0].Nodes[k].Nodes.Insert(j, n3);
				}

				this.SelectGatewayNode(server.GetConnectorName(address));
				gatewaysView.A(address);
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Gateway counterpart of RemoveClientNode, with the entry at Count - 2, just before the
		/// manage node. Uses server.Connectors.Count after removal.
		/// </summary>
		private void RemoveGatewayNode(string removingCaption, string address, bool removed)
		{
			System.Windows.Forms.TreeNode n1 = null;
			System.Windows.Forms.TreeNode n2 = null;

			try
			{
				this.ApplyConfigurationChange(removingCaption, "", address, removed);
				this.BuildToolBar();
				BuildBottomBar();
				int k = treeView.Nodes[0].Nodes.Count - 2;

				if (server.Connectors.Count == 0)
				{
					treeView.Nodes.Remove(treeView.Nodes[0].Nodes[k]);
				}
				else if (server.Connectors.Count == 1)
				{
					n2 = treeView.Nodes[0].Nodes[k];
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes[k].Nodes)
					{
						if (((CD.Connector) n.Tag).Id != address)
						{
							n1 = n;
						}
					}

					treeView.Nodes.Remove(n2);
					treeView.Nodes[0].Nodes.Insert(k, n1);

					this.SelectGatewayNode(n1.Text);
				}
				else if (server.Connectors.Count > 1)
				{
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes[k].Nodes)
					{
						if (((CD.Connector) n.Tag).Id == address)
						{
							treeView.Nodes.Remove(n);

							break;
						}
					}
				}

				pluginControls.D(address);
				gatewaysView.A(address);
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Gateway counterpart of UpdateClientNode, with the gateway entry at Count - 2 under the
		/// root.
		/// </summary>
		private void UpdateGatewayNode(string editingCaption, string address)
		{
			System.Windows.Forms.TreeNode n3 = null;
			int i = -1;
			int k = -1;

			try
			{
				this.ApplyConfigurationChange(editingCaption, "", address, false);
				CD.Connector gate;
				int j = treeView.Nodes[0].Nodes.Count - 2;
				gate = server.GetConnectorById(address);

				if (server.Connectors.Count == 1)
				{
					n3 = treeView.Nodes[0].Nodes[j];
				}
				else if (server.Connectors.Count > 1)
				{
					i = 0;
					k = 0;
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes[j].Nodes)
					{
						if (string.Compare(gate.Name, n.Text) > 0)
						{
							i++;
						}

						if (((CD.Connector) n.Tag).Id == address)
						{
							n3 = n;
							k = n.Index;
						}
					}

					if (k < i)
					{
						i--;
					}
				}

				if (n3 != null)
				{
					n3.Text = gate.Name;
					n3.ToolTipText = gate.Description;

					if (i != k)
					{
						treeView.Nodes.Remove(n3);
						treeView.Nodes[0].Nodes[j].Nodes.Insert(i, n3);
					}

					if (treeView.Nodes.Count > 0)
					{
						foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes)
						{
							if (n.Name == IG.A(51793))
							{
								n.Expand();
								break;
							}
						}
					}

					this.SelectGatewayNode(server.GetConnectorName(address));
					gatewaysView.A(address);
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Strips plugin images added earlier, back to baseIconCount, then appends each image from
		/// server.GetPluginImages() under its key, so repeated calls do not pile up duplicates.
		/// </summary>
		private void LoadCustomIcons()
		{
			while (treeView.ImageList.Images.Count > baseIconCount)
			{
				treeView.ImageList.Images.RemoveAt(treeView.ImageList.Images.Count - 1);
			}

			Dictionary<string, System.Drawing.Image> icons = server.GetPluginImages();
			foreach (string key in icons.Keys)
			{
				treeView.ImageList.Images.Add(key, icons[key]);
			}
		}

		/// <summary>
		/// Rebuilds panelBottom and the whole tree from server state. Group expansion is kept from
		/// the existing tree, or read from the registry on the first build, and the nodes are
		/// rebuilt in order: root, client entries, gateway entries, then the manage group.
		/// </summary>
		private void BuildTreeView(bool selectRoot)
		{
			System.Windows.Forms.TreeNode manageNode;
			string rootText;
			bool clientsExpanded = true;
			bool gatewaysExpanded = true;
			bool manageExpanded = true;

			try
			{
				// Clearing removes the plugin controls as well; the message label and the nine
				// views are re-added, and BuildClientNodes and BuildGatewayNodes add fresh plugin
				// controls.
				panelBottom.Controls.Clear();
				messageLabel = new System.Windows.Forms.Label();
				messageLabel.Text = "";
				messageLabel.Dock = DockStyle.Fill;
				messageLabel.TextAlign = ContentAlignment.MiddleCenter;
				panelBottom.Controls.Add(messageLabel);
				panelBottom.Controls.Add(serverView);
				panelBottom.Controls.Add(gatewaysView);
				panelBottom.Controls.Add(clientsView);
				panelBottom.Controls.Add(manageView);
				panelBottom.Controls.Add(payloadsView);
				panelBottom.Controls.Add(logView);
				panelBottom.Controls.Add(securityView);
				panelBottom.Controls.Add(monitorView);

				// A non-empty tree means this is a rebuild, so the current expansion state is used
				// and the old control lists are cleared.
				if (treeView.Nodes.Count > 0)
				{
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes)
					{
						if (n.Name == IG.A(51650))
						{
							clientsExpanded = n.IsExpanded;
						}

						if (n.Name == IG.A(51793))
						{
							gatewaysExpanded = n.IsExpanded;
						}

						if (n.Name == IG.A(72323))
						{
							manageExpanded = n.IsExpanded;
						}
					}

					treeView.Nodes.Clear();
					clientControls.Clear();
					gatewayControls.Clear();
				}
				else
				{
					try
					{
						// First build: a registry value expands its group only when it equals the
						// IG.A(45242) string that SaveFormPlacement writes for expanded; a missing
						// value keeps the default true.
						RegistryKey configurationKey = Registry.CurrentUser.OpenSubKey(IG.A(72332));

						if (configurationKey != null)
						{
							if (configurationKey.GetValue(IG.A(72437)) != null)
							{
								clientsExpanded = (string) configurationKey.GetValue(IG.A(72437)) == IG.A(45242);
							}

							if (configurationKey.GetValue(IG.A(72476)) != null)
							{
								gatewaysExpanded = (string) configurationKey.GetValue(IG.A(72476)) == IG.A(45242);
							}

							if (configurationKey.GetValue(IG.A(72519)) != null)
							{
								manageExpanded = (string) configurationKey.GetValue(IG.A(72519)) == IG.A(45242);
							}
						}
					}
					catch {}
				}

				// Item 0 of each context menu is its add item, shown only while under the license
				// limit; with limits at -1 both are hidden.
				clientContextMenuStrip.Items[0].Visible = server.Gateways.Count < maxClients;
				gatewayContextMenuStrip.Items[0].Visible = server.Connectors.Count < maxGateways;

				rootText = server.License.ProductName;
				// Root text is the product name cut at the first occurrence of the IG.A(9052)
				// marker, if present; ApplyLicense trims the window title the same way.
				if (rootText.Contains(IG.A(9052)))
				{
					rootText = rootText.Substring(0, rootText.IndexOf(IG.A(9052)));
				}

				treeView.Nodes.Add(IG.A(72550), rootText, 2, 2);
				this.BuildClientNodes();
				this.BuildGatewayNodes();

				manageNode = new System.Windows.Forms.TreeNode(Localizer.GetString(IG.A(72559)), 12, 12);
				manageNode.Name = IG.A(72323);
				// Manage children use fixed names that OnTreeAfterSelect and RefreshSelectedView
				// match, with image indexes 19, 14, 13 and 11 from the designer list.
				manageNode.Nodes.Add(IG.A(72618), Localizer.GetString(IG.A(72637)), 19, 19);
				manageNode.Nodes.Add(IG.A(20970), Localizer.GetString(IG.A(72706)), 14, 14);
				manageNode.Nodes.Add(IG.A(21319), Localizer.GetString(IG.A(72771)), 13, 13);
				manageNode.Nodes.Add(IG.A(72842), Localizer.GetString(IG.A(72859)), 11, 11);
				treeView.Nodes[0].Nodes.Add(manageNode);
				treeView.Nodes[0].Expand();

				if (treeView.Nodes.Count > 0)
				{
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes)
					{
						if (n.Name == IG.A(51650))
						{
							if (clientsExpanded)
							{
								n.Expand();
							}
						}

						if (n.Name == IG.A(51793))
						{
							if (gatewaysExpanded)
							{
								n.Expand();
							}
						}

						if (n.Name == IG.A(72323))
						{
							if (manageExpanded)
							{
								n.Expand();
							}
						}
					}
				}

				if (selectRoot)
				{
					treeView.SelectedNode = treeView.Nodes[0];
				}
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Maps the selected node's name to one view. Data views are loaded with argument -6L, and
		/// plugin nodes trigger an immediate status refresh. Then the chosen view is brought to
		/// front and made the only visible one; the menus, bottom bar and toolbar follow the
		/// selection.
		/// </summary>
		private void OnTreeAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			bool serverSelected = false;
			bool gatewaysSelected = false;
			bool gatewaySelected = false;
			bool clientsSelected = false;
			bool clientSelected = false;
			bool manage = false;
			bool payloads = false;
			bool log = false;
			bool security = false;
			bool monitor = false;

			string toolBarName = null;

			try
			{
				if (e.Node.Name == IG.A(72550))
				{
					serverSelected = true;
					serverView.Dock = DockStyle.Fill;
					serverView.B();
				}
				else if (e.Node.Name == IG.A(51793))
				{
					gatewaysView.Dock = DockStyle.Fill;
					gatewaysSelected = true;
				}
				else if (e.Node.Name == IG.A(51650))
				{
					clientsView.Dock = DockStyle.Fill;
					clientsSelected = true;
				}
				else if (e.Node.Name == IG.A(72323))
				{
					manage = true;
				}
				else if (e.Node.Name == IG.A(72618))
				{
					payloads = true;
					payloadsView.A(-6L);
				}
				else if (e.Node.Name == IG.A(20970))
				{
					log = true;
					logView.getMessages(-6L);
				}
				else if (e.Node.Name == IG.A(21319))
				{
					security = true;
					securityView.A(-6L);
				}
				else if (e.Node.Name == IG.A(72842))
				{
					monitor = true;
					monitorView.A(-6L);
				}

				// For a gateway node, when pluginControls.cli returns false for the address,
				// messageLabel gets a localized text plus the connector Type; with no view
				// visible, the label and plugin controls are what remain in panelBottom.
				if (e.Node.Name == IG.A(51814))
				{
					string address = ((CD.Connector) e.Node.Tag).Id;
					OnRefreshTimerTick(this, EventArgs.Empty);

					if (!pluginControls.cli(address))
					{
						messageLabel.Text = Localizer.GetString(IG.A(68054)) + ((CD.Connector) e.Node.Tag).Type;
					}

					gatewaySelected = true;
				}

				if (e.Node.Name == IG.A(51667))
				{
					string address = ((CD.Gateway) e.Node.Tag).Id;
					OnRefreshTimerTick(this, EventArgs.Empty);

					if (!pluginControls.A(address))
					{
						messageLabel.Text = Localizer.GetString(IG.A(67989)) + ((CD.Gateway) e.Node.Tag).Type;
					}

					clientSelected = true;
				}

				// serverView receives the selection flag itself; the other views only get Visible
				// set below.
				serverView.A(serverSelected);

				if (serverSelected)
				{
					serverView.BringToFront();
				}

				if (gatewaysSelected)
				{
					gatewaysView.BringToFront();
				}

				if (clientsSelected)
				{
					clientsView.BringToFront();
				}

				if (manage)
				{
					manageView.BringToFront();
				}

				if (payloads)
				{
					payloadsView.BringToFront();
				}

				if (log)
				{
					logView.BringToFront();
				}

				if (security)
				{
					securityView.BringToFront();
				}

				if (monitor)
				{
					monitorView.BringToFront();
				}

				serverView.Visible = serverSelected;
				gatewaysView.Visible = gatewaysSelected;
				clientsView.Visible = clientsSelected;
				manageView.Visible = manage;
				payloadsView.Visible = payloads;
				logView.Visible = log;
				securityView.Visible = security;
				monitorView.Visible = monitor;

				// Visible is written only when it changes; toolsToolStripMenuItem stays hidden on
				// every selection.
				if (clientToolStripMenuItem.Visible != clientSelected)
				{
					clientToolStripMenuItem.Visible = clientSelected;
				}

				if (gatewayToolStripMenuItem.Visible != gatewaySelected)
				{
					gatewayToolStripMenuItem.Visible = gatewaySelected;
				}

				toolsToolStripMenuItem.Visible = false;

				// toolBarName stays null unless a single client or gateway node is selected, which
				// leaves only the always-shown items.
				if (clientSelected)
				{
					toolBarName = IG.A(51667);
				}

				if (gatewaySelected)
				{
					toolBarName = IG.A(51814);
				}

				bottomBar.B(toolBarName);
				this.EnableToolBarButtons(toolBarName);
				panelTop.Invalidate();
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Shows toolbar items named IG.A(70131) in every case, plus the items whose name equals
		/// toolBarName; a null name matches none of them.
		/// </summary>
		private void EnableToolBarButtons(string toolBarName)
		{
			try
			{
				foreach (System.Windows.Forms.ToolStripItem i in toolStripButtons.Items)
				{
					bool visible = false;
					if (i.Name == IG.A(70131))
					{
						visible = true;
					}
					else
					{
						visible = toolBarName == i.Name;
					}
					i.Visible = visible;
				}
			}
			catch (Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Persists the server's configuration XML through settings.chy and reloads it into the
		/// server. It then shows a modal QF with the caption, the edited client or gateway address
		/// (one of them empty), and the reset flag as IG.A(45242) or IG.A(21908). QF failures are
		/// ignored.
		/// </summary>
		private void ApplyConfigurationChange(string message, string editingClientAddress, string editingGatewayAddress, bool reset)
		{
			string s;
			QF f;

			Hashtable data = new Hashtable();

			try
			{
				s = server.GetConfigurationXml();
				settings.chy(IG.A(56037), s);
				server.SetConfigurationXml(s);

				try
				{
					f = new QF(message, settings);
					data.Add(IG.A(68400), IG.A(72926));
					data.Add(IG.A(12510), editingClientAddress);
					data.Add(IG.A(12487), editingGatewayAddress);
					data.Add(IG.A(72953), reset ? IG.A(45242) : IG.A(21908));

					f.A(data);

					// When the main form is hidden, for example during startup, the dialog is
					// centered on the screen instead of on its owner.
					if (!Visible) 
					{
						f.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
					}

					f.ShowDialog();
				}
				catch {}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Selects the gateway node whose text equals text, searching the root's direct children
		/// and one level below. If nothing ends up selected, the root is selected.
		/// </summary>
		private void SelectGatewayNode(string text)
		{
			try
			{
				System.Windows.Forms.TreeNode n;
				System.Windows.Forms.TreeNode n1;

				int i = 0;

				// The scan does not stop at the first match, so with duplicate names the last
				// match wins.
				while (i < treeView.Nodes[0].Nodes.Count)
				{
					n = treeView.Nodes[0].Nodes[i];

					if (n.Name == IG.A(51814))
					{
						if (n.Text == text)
						{
							treeView.SelectedNode = n;
						}
					}

					int j = 0;

					while (j < n.Nodes.Count)
					{
						n1 = n.Nodes[j];

						if (n1.Name == IG.A(51814))
						{
							if (n1.Text == text)
							{
								treeView.SelectedNode = n1;
							}
						}

						j++;
					}

					i++;
				}

				if (treeView.SelectedNode == null)
				{
					treeView.SelectedNode = treeView.Nodes[0];
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Client counterpart of SelectGatewayNode; it matches by node name IG.A(51667) and text.
		/// </summary>
		private void SelectClientNode(string text)
		{
			try
			{
				System.Windows.Forms.TreeNode n;
				System.Windows.Forms.TreeNode n1;

				int i = 0;

				while (i < treeView.Nodes[0].Nodes.Count)
				{
					n = treeView.Nodes[0].Nodes[i];

					if (n.Name == IG.A(51667))
					{
						if (n.Text == text)
						{
							treeView.SelectedNode = n;
						}
					}

					int j = 0;

					while (j < n.Nodes.Count)
					{
						n1 = n.Nodes[j];

						if (n1.Name == IG.A(51667))
						{
							if (n1.Text == text)
							{
								treeView.SelectedNode = n1;
							}
						}

						j++;
					}

					i++;
				}

				if (treeView.SelectedNode == null)
				{
					treeView.SelectedNode = treeView.Nodes[0];
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Recreates the server, client and gateway drop-downs and every toolbar button on each
		/// call. Items are named IG.A(70131), IG.A(51667) or IG.A(51814), so EnableToolBarButtons
		/// can show them by selection.
		/// </summary>
		private void BuildToolBar()
		{
			try
			{
				serverToolStripMenuItem.DropDownItems.Clear();
				clientToolStripMenuItem.DropDownItems.Clear();
				gatewayToolStripMenuItem.DropDownItems.Clear();
				toolsToolStripMenuItem.DropDownItems.Clear();
				toolStripButtons.Items.Clear();

				System.Windows.Forms.ToolStripMenuItem i = new System.Windows.Forms.ToolStripMenuItem(Localizer.GetString(IG.A(71047)), imageList.Images[8], new EventHandler(this.OnAddClientClick), IG.A(70131));
				serverToolStripMenuItem.DropDownItems.Add(i);

				System.Windows.Forms.ToolStripButton j = new System.Windows.Forms.ToolStripButton(Localizer.GetString(IG.A(71047)), imageList.Images[8], new EventHandler(this.OnAddClientClick), IG.A(70131));
				j.DisplayStyle = ToolStripItemDisplayStyle.Image;
				j.Margin = new System.Windows.Forms.Padding(5, 0, 3, 0);
				toolStripButtons.Items.Add(j);

				// The add client menu item and button are disabled once server.Gateways.Count
				// reaches maxClients, and always while maxClients is -1.
				if (maxClients <= server.Gateways.Count)
				{
					i.Enabled = false;
					j.Enabled = false;
				}

				i = new System.Windows.Forms.ToolStripMenuItem(Localizer.GetString(IG.A(72081)), imageList.Images[4], new EventHandler(this.OnAddGatewayClick), IG.A(70131));
				serverToolStripMenuItem.DropDownItems.Add(i);

				j = new System.Windows.Forms.ToolStripButton(Localizer.GetString(IG.A(72081)), imageList.Images[4], new EventHandler(this.OnAddGatewayClick), IG.A(70131));
				j.DisplayStyle = ToolStripItemDisplayStyle.Image;
				toolStripButtons.Items.Add(j);

				if (maxGateways <= server.Connectors.Count)
				{
					i.Enabled = false;
					j.Enabled = false;
				}

				serverToolStripMenuItem.DropDownItems.Add(IG.A(57931));

				// Separators carry the group names too, so each separator appears and hides with
				// its buttons.
				System.Windows.Forms.ToolStripSeparator s = new System.Windows.Forms.ToolStripSeparator();
				s.Name = IG.A(51667);
				s.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
				toolStripButtons.Items.Add(s);

				s = new System.Windows.Forms.ToolStripSeparator();
				s.Name = IG.A(51814);
				s.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
				toolStripButtons.Items.Add(s);

				serverToolStripMenuItem.DropDownItems.Add(Localizer.GetString(IG.A(72986)), imageList.Images[15], new EventHandler(this.OnOptionsClick));

				clientToolStripMenuItem.DropDownItems.Add(Localizer.GetString(IG.A(71421)), imageList.Images[10], new EventHandler(OnEditClientClick));

				j = new System.Windows.Forms.ToolStripButton(Localizer.GetString(IG.A(71421)), imageList.Images[10], new EventHandler(OnEditClientClick), IG.A(51667));
				j.DisplayStyle = ToolStripItemDisplayStyle.Image;
				toolStripButtons.Items.Add(j);

				clientToolStripMenuItem.DropDownItems.Add(Localizer.GetString(IG.A(71633)), imageList.Images[9], new EventHandler(OnDeleteClientClick));

				j = new System.Windows.Forms.ToolStripButton(Localizer.GetString(IG.A(71633)), imageList.Images[9], new EventHandler(OnDeleteClientClick), IG.A(51667));
				j.DisplayStyle = ToolStripItemDisplayStyle.Image;
				toolStripButtons.Items.Add(j);

				j = new System.Windows.Forms.ToolStripButton(Localizer.GetString(IG.A(71918)), imageList.Images[6], new EventHandler(OnEditGatewayClick), IG.A(51814));
				j.DisplayStyle = ToolStripItemDisplayStyle.Image;
				toolStripButtons.Items.Add(j);

				gatewayToolStripMenuItem.DropDownItems.Add(Localizer.GetString(IG.A(71918)), imageList.Images[6], new EventHandler(OnEditGatewayClick));

				gatewayToolStripMenuItem.DropDownItems.Add(Localizer.GetString(IG.A(72211)), imageList.Images[5], new EventHandler(OnDeleteGatewayClick));

				j = new System.Windows.Forms.ToolStripButton(Localizer.GetString(IG.A(72211)), imageList.Images[5], new EventHandler(OnDeleteGatewayClick), IG.A(51814));
				j.DisplayStyle = ToolStripItemDisplayStyle.Image;
				toolStripButtons.Items.Add(j);

				s = new System.Windows.Forms.ToolStripSeparator();
				s.Name = IG.A(70131);
				s.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
				toolStripButtons.Items.Add(s);

				j = new System.Windows.Forms.ToolStripButton(Localizer.GetString(IG.A(73049)), imageList.Images[1], new EventHandler(OnHelpContentsClick), IG.A(70131));
				j.DisplayStyle = ToolStripItemDisplayStyle.Image;
				toolStripButtons.Items.Add(j);
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Refills bottomBar: add entries only while under the limits, options always, buy and
		/// install entries only when the license type is not Licensed. Two named sections follow,
		/// using the names that OnTreeAfterSelect later passes to bottomBar.B.
		/// </summary>
		private void BuildBottomBar()
		{
			try 
			{
				bottomBar.C();
				bottomBar.A(Localizer.GetString(IG.A(73096)));

				if (maxClients > server.Gateways.Count)
				{
					bottomBar.A(Localizer.GetString(IG.A(71047)), (string) null, imageList.Images[8], new EventHandler(this.OnAddClientClick));
				}

				if (maxGateways > server.Connectors.Count)
				{
					bottomBar.A(Localizer.GetString(IG.A(72081)), (string) null, imageList.Images[4], new EventHandler(this.OnAddGatewayClick));
				}

				bottomBar.A(Localizer.GetString(IG.A(72986)), (string) null, imageList.Images[15], new EventHandler(this.OnOptionsClick));

				if (server.License.Type != CD.LicenseType.Licensed)
				{
					bottomBar.A(Localizer.GetString(IG.A(73149)), (string) null, imageList.Images[16], new EventHandler(OnBuyLicenseClick));
					bottomBar.A(Localizer.GetString(IG.A(73202)), (string) null, (System.Drawing.Image) null, new EventHandler(this.OnInstallLicenseClick));
				}	

				bottomBar.B(Localizer.GetString(IG.A(73273)), IG.A(51667));
				bottomBar.A(Localizer.GetString(IG.A(71421)), IG.A(51667), imageList.Images[10], new EventHandler(OnEditClientClick));
				bottomBar.A(Localizer.GetString(IG.A(71633)), IG.A(51667), imageList.Images[9], new EventHandler(OnDeleteClientClick));

				bottomBar.B(Localizer.GetString(IG.A(73340)), IG.A(51814));
				bottomBar.A(Localizer.GetString(IG.A(71918)), IG.A(51814), imageList.Images[6], new EventHandler(OnEditGatewayClick));
				bottomBar.A(Localizer.GetString(IG.A(72211)), IG.A(51814), imageList.Images[5], new EventHandler(OnDeleteGatewayClick));
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Applies a license string only when it differs from currentLicense. Sets the buy item,
		/// both limits, the window title and root text, and reloads settings XML, then returns
		/// true. A throw leaves currentLicense unchanged, so the next poll retries.
		/// </summary>
		private bool ApplyLicense(string license)
		{
			bool res = false;

			try
			{
				if (license != currentLicense)
				{
					server.SetLicenseXml(license);
					buyLicenseToolStripMenuItem.Visible = !(server.License.Type == CD.LicenseType.Licensed);

					// A negative license limit means unlimited here; for example -1 becomes
					// int.MaxValue, so Count < maxGateways always holds.
					maxGateways = server.License.MaxConnectors;
					if (maxGateways < 0)
					{
						maxGateways = int.MaxValue;
					}

					maxClients = server.License.MaxGateways;
					if (maxClients < 0)
					{
						maxClients = int.MaxValue;
					}

					string title;
					// Licensed title: product name, separator, localized label and organization,
					// or the licensee name when the organization is empty. Unlicensed title:
					// product name and edition.
					if (server.License.Type == CD.LicenseType.Licensed)
					{
						if (server.License.Organization != "")
						{
							title = server.License.ProductName + IG.A(59904) + Localizer.GetString(IG.A(73411)) + server.License.Organization;
						}
						else
						{
							title = server.License.ProductName + IG.A(59904) + Localizer.GetString(IG.A(73411)) + server.License.Name;
						}
					}
					else
					{
						title = server.License.ProductName + IG.A(59904) + server.License.Edition;
					}

					if (Text != title)
					{
						Text = title;

						// The root node gets the same title, cut at the IG.A(9052) marker.
						if (treeView.Nodes.Count > 0)
						{
							if (title.Contains(IG.A(9052)))
							{
								title = title.Substring(0, title.IndexOf(IG.A(9052)));
							}

							treeView.Nodes[0].Text = title;
							panelTop.Invalidate();
						}
					}

					// Settings XML is reapplied after the license, in case the license changes how
					// the server reads it.
					string configuration = settings.A(IG.A(55102), "");
					string extraConfiguration = settings.A(IG.A(73466), "");
					server.SetSettingsXml(configuration, extraConfiguration);

					// Set last, so true is returned only after every step above has succeeded.
					currentLicense = license;
					res = true;
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}

			return res;
		}

		/// <summary>
		/// Records splitter distances only in Normal state, matching OnSplitterMoved.
		/// </summary>
		private void OnFormResize(object sender, EventArgs e)
		{
			if (WindowState == System.Windows.Forms.FormWindowState.Normal)
			{
				yd = splitContainer2.SplitterDistance;
				ye = splitContainer1.SplitterDistance;
			}
		}

		/// <summary>
		/// Writes position, size, splitter distances, the maximized flag and the expansion of the
		/// three groups under the registry key that RestoreFormPlacement and BuildTreeView read.
		/// </summary>
		private void SaveFormPlacement()
		{
			try
			{
				RegistryKey configurationKey = Registry.CurrentUser.CreateSubKey(IG.A(72332));

				if (WindowState == System.Windows.Forms.FormWindowState.Normal)
				{
					configurationKey.SetValue(IG.A(45669), this.Location.X);
					configurationKey.SetValue(IG.A(45672), this.Location.Y);
					configurationKey.SetValue(IG.A(45675), this.Width);
					configurationKey.SetValue(IG.A(45686), this.Height);
				}
				else
				{
					// While minimized or maximized, RestoreBounds holds the normal-state bounds,
					// so the stored size is the one to restore into.
					configurationKey.SetValue(IG.A(45669), this.RestoreBounds.Location.X);
					configurationKey.SetValue(IG.A(45672), this.RestoreBounds.Location.Y);
					configurationKey.SetValue(IG.A(45675), this.RestoreBounds.Width);
					configurationKey.SetValue(IG.A(45686), this.RestoreBounds.Height);
				}

				configurationKey.SetValue(IG.A(73515), yd);
				configurationKey.SetValue(IG.A(73556), ye);
				configurationKey.SetValue(IG.A(45732), this.WindowState == System.Windows.Forms.FormWindowState.Maximized ? IG.A(45242) : IG.A(21908));

				if (treeView.Nodes.Count > 0)
				{
					foreach (System.Windows.Forms.TreeNode n in treeView.Nodes[0].Nodes)
					{
						if (n.Name == IG.A(51650))
						{
							configurationKey.SetValue(IG.A(72437), n.IsExpanded ? IG.A(45242) : IG.A(21908));
						}

						if (n.Name == IG.A(51793))
						{
							configurationKey.SetValue(IG.A(72476), n.IsExpanded ? IG.A(45242) : IG.A(21908));
						}

						if (n.Name == IG.A(72323))
						{
							configurationKey.SetValue(IG.A(72519), n.IsExpanded ? IG.A(45242) : IG.A(21908));
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Restores what SaveFormPlacement wrote. Location is set only when both coordinates exist.
		/// The (int) casts match the integers SetValue stored. The maximized flag is compared with
		/// IG.A(45242).
		/// </summary>
		private void RestoreFormPlacement()
		{
			try
			{
				RegistryKey configurationKey = Registry.CurrentUser.OpenSubKey(IG.A(72332));

				if (configurationKey != null)
				{
					if (configurationKey.GetValue(IG.A(45669)) != null)
					{
						if (configurationKey.GetValue(IG.A(45672)) != null)
						{
							Location = new System.Drawing.Point((int) configurationKey.GetValue(IG.A(45669)), (int) configurationKey.GetValue(IG.A(45672)));
						}
					}

					if (configurationKey.GetValue(IG.A(45675)) != null)
					{
						Width = (int) configurationKey.GetValue(IG.A(45675));
					}

					if (configurationKey.GetValue(IG.A(45686)) != null)
					{
						Height = (int) configurationKey.GetValue(IG.A(45686)); 
					}

					if (configurationKey.GetValue(IG.A(73515)) != null)
					{
						// Sets the splitter and the remembered distance together, so an immediate
						// close saves the restored value.
						yd = splitContainer2.SplitterDistance = (int) configurationKey.GetValue(IG.A(73515));
					}

					if (configurationKey.GetValue(IG.A(73556)) != null)
					{
						ye = splitContainer1.SplitterDistance = (int) configurationKey.GetValue(IG.A(73556));
					}

					if ((string) configurationKey.GetValue(IG.A(45732)) == IG.A(45242))
					{
						WindowState = System.Windows.Forms.FormWindowState.Maximized;
					}

					configurationKey.Close();
				}
				else
				{
					// No saved key, so this is a first run: centered, 950 by 640 pixels, tree pane
					// 200 pixels wide.
					StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

					Width = 950;
					Height = 640;

					splitContainer2.SplitterDistance = 200;
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			try
			{
				SaveFormPlacement();
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnFormActivated(object sender, System.EventArgs e)
		{
			try
			{
				panelTop.Invalidate();
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// A right click selects the node under the pointer before the context menu opens, so its
		/// Opening handler and the click handlers act on that node; on empty space SelectedNode
		/// becomes null.
		/// </summary>
		private void OnTreeMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				if (e.Button == System.Windows.Forms.MouseButtons.Right)
				{
					treeView.SelectedNode = treeView.GetNodeAt(e.X, e.Y);
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Cancels user collapses of the root node, so the root children stay visible; other nodes
		/// collapse normally.
		/// </summary>
		private void OnTreeViewBeforeCollapse(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			try
			{
				if (treeView.Nodes.Count > 0)
				{
					if (e.Action == System.Windows.Forms.TreeViewAction.Collapse)
					{
						if (e.Node == treeView.Nodes[0])
						{
							e.Cancel = true;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Asks for a target file and calls messageStore.A with its path; a failure shows the
		/// IG.A(2804) message with the file name instead of the generic error path.
		/// </summary>
		private void OnExportMessagesClick(object sender, System.EventArgs e)
		{
			try
			{
				Weldador.SaveFileDialogCore dialog = new Weldador.SaveFileDialogCore();
				dialog.Filter = Localizer.GetString(IG.A(73599));
				dialog.Title = Localizer.GetString(IG.A(73688));
				dialog.FileName = IG.A(73763);

				if (dialog.ShowDialog(FindForm().Handle) == DialogResult.OK)
				{
					try
					{
						messageStore.A(dialog.FileName);
					}
					catch
					{
						MessageBox.Show(IG.A(2804) + dialog.FileName, server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Same flow as the messages export, calling messageStore.B.
		/// </summary>
		private void OnExportLogClick(object sender, System.EventArgs e)
		{
			try
			{
				Weldador.SaveFileDialogCore dialog = new Weldador.SaveFileDialogCore();
				dialog.Filter = Localizer.GetString(IG.A(73599));
				dialog.Title = Localizer.GetString(IG.A(73786));
				dialog.FileName = IG.A(73867);

				if (dialog.ShowDialog(FindForm().Handle) == DialogResult.OK)
				{
					try
					{
						messageStore.B(dialog.FileName);
					}
					catch
					{
						MessageBox.Show(IG.A(2804) + dialog.FileName, server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Same flow, calling messageStore.D.
		/// </summary>
		private void OnExportStatisticsClick(object sender, System.EventArgs e)
		{
			try
			{
				Weldador.SaveFileDialogCore dialog = new Weldador.SaveFileDialogCore();
				dialog.Filter = Localizer.GetString(IG.A(73599));
				dialog.Title = Localizer.GetString(IG.A(73896));
				dialog.FileName = IG.A(73975);

				if (dialog.ShowDialog(FindForm().Handle) == DialogResult.OK)
				{
					try
					{
						messageStore.D(dialog.FileName);
					}
					catch
					{
						MessageBox.Show(IG.A(2804) + dialog.FileName, server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnExitClick(object sender, System.EventArgs e)
		{
			try
			{
				Close();
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnAddGatewayClick(object sender, System.EventArgs e)
		{
			try
			{
				AddGateway();
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnAddClientClick(object sender, System.EventArgs e)
		{
			try
			{
				this.AddClient();
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Opens ZE with the current settings, both protocol flags and the infoFile text, which
		/// stays empty if reading it fails. On OK it replaces the server settings, reapplies date
		/// and time patterns to this thread's culture, stores the XML and asks the service to
		/// reload.
		/// </summary>
		private void OnOptionsClick(object sender, System.EventArgs e)
		{
			ZE dialog;
			string configuration;
			CultureInfo culture;
			string information = "";

			try
			{
				information = infoFile.B(IG.A(74000));
			}
			catch {}

			try
			{
				dialog = new ZE(server, optionsFolder, settings, securityProtocolsSet, tls13Enabled, information);
				dialog.A(clientDataFolder);
				dialog.A(server.Settings);

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					server.Settings = dialog.A();
					configuration = server.GetSettingsXml();

					// Clones the current culture rather than editing it, since a culture in use
					// can be read-only.
					culture = (CultureInfo) Thread.CurrentThread.CurrentCulture.Clone();
					culture.DateTimeFormat.ShortDatePattern = server.Settings.DateFormat;
					culture.DateTimeFormat.LongTimePattern = server.Settings.TimeFormat;
					Thread.CurrentThread.CurrentCulture = culture;

					settings.chy(IG.A(55102), configuration);

					try
					{
						service.ExecuteCommand((int)ServiceCommand.ReloadConfiguration);
					}
					catch {}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Acts only when the selected node's tag is exactly CD.Gateway, then starts an immediate
		/// status refresh so the node shows the edit.
		/// </summary>
		private void OnEditClientClick(object sender, System.EventArgs e)
		{
			try
			{
				if (treeView.SelectedNode != null)
				{
					if (treeView.SelectedNode.Tag.GetType() == typeof(CD.Gateway))
					{
						this.EditClient(((CD.Gateway) treeView.SelectedNode.Tag).Id);
						OnRefreshTimerTick(this, EventArgs.Empty);
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnDeleteClientClick(object sender, System.EventArgs e)
		{
			try
			{
				if (treeView.SelectedNode != null)
				{
					if (treeView.SelectedNode.Tag.GetType() == typeof(CD.Gateway))
					{
						this.DeleteClient(((CD.Gateway) treeView.SelectedNode.Tag).Id);
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnEditGatewayClick(object sender, System.EventArgs e)
		{
			try
			{
				if (treeView.SelectedNode != null)
				{
					if (treeView.SelectedNode.Tag.GetType() == typeof(CD.Connector))
					{
						EditGateway(((CD.Connector) treeView.SelectedNode.Tag).Id);
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnDeleteGatewayClick(object sender, System.EventArgs e)
		{
			try
			{
				if (treeView.SelectedNode != null)
				{
					if (treeView.SelectedNode.Tag.GetType() == typeof(CD.Connector))
					{
						this.DeleteGateway(((CD.Connector) treeView.SelectedNode.Tag).Id);
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Opens the compiled help file at its table of contents; any failure shows the IG.A(74055)
		/// message.
		/// </summary>
		private void OnHelpContentsClick(object sender, System.EventArgs e)
		{
			try
			{
				Help.ShowHelp(this, helpFile, HelpNavigator.TableOfContents);
			}
			catch (System.Exception)
			{
				MessageBox.Show(IG.A(74055), server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Installs a license file, only while the service is Running: extracts the license text,
		/// checks it locally for product IG.A(74351), stores it under IG.A(2088), and sends
		/// ReloadLicense (130). A read failure shows the IG.A(2573) message with the file name.
		/// </summary>
		private void OnInstallLicenseClick(object sender, System.EventArgs e)
		{
			try
			{
				if (service.Status != ServiceControllerStatus.Running)
				{
					MessageBox.Show(Localizer.GetString(IG.A(74112)) + server.License.ShortName, server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else
				{
					Weldador.OpenFileDialogCore dialog = new Weldador.OpenFileDialogCore();
					dialog.Filter = Localizer.GetString(IG.A(74189));
					dialog.Title = Localizer.GetString(IG.A(74272));

					if (dialog.ShowDialog(FindForm().Handle) == DialogResult.OK)
					{
						try
						{
							string license, m;

							using (StreamReader r = new StreamReader(dialog.FileName))
							{
								license = ExtractLicense(r.ReadToEnd());
							}

							if (VerifyLicense(IG.A(74351), license))
							{
								settings.chy(IG.A(2088), license);

								try
								{
									service.ExecuteCommand((int)ServiceCommand.ReloadLicense);
								}
								catch {}

								m = Localizer.GetString(IG.A(74398)) + server.License.ShortName;
								MessageBox.Show(m, server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
							else
							{
								m = Localizer.GetString(IG.A(74447)) + server.License.ShortName;
								MessageBox.Show(m, server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							}
						}
						catch
						{
							MessageBox.Show(IG.A(2573) + dialog.FileName, server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Collects every run of exactly 80 ASCII letters or digits, each ended by any other
		/// character or the end of text, and joins them, each followed by IG.A(21881). Runs of
		/// other lengths, such as a 20-letter header line, are dropped; text with no such run
		/// yields an empty string.
		/// </summary>
		private string ExtractLicense(string text)
		{
			string license = "";
			ArrayList blocks = new ArrayList();
			StringBuilder block = new StringBuilder();

			try
			{
				foreach (char c in text)
				{
					bool alphanumeric = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');

					if (alphanumeric)
					{
						block.Append(c);
					}
					else
					{
						if (block.Length == 80)
						{
							blocks.Add(block.ToString());
						}

						block = new StringBuilder();
					}
				}

				// The last run is not followed by a separator character, so it is checked again
				// here.
				if (block.Length == 80)
				{
					blocks.Add(block.ToString());
				}

				foreach (string b in blocks)
				{
					license = license + b + IG.A(21881);
				}
			}
			catch
			{
				license = text;
			}

			return license.Trim();
		}

		private void OnLicenseInfoClick(object sender, System.EventArgs e)
		{
			try
			{
				new AboutForm(server).ShowDialog();
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Checks a license string locally. The separators are removed and hex pairs parsed into
		/// bytes; at least 120 bytes are needed. Bytes 0–39 decode to the product name, 40–79 to an
		/// expected MD5 hash, and 80–119 to a decimal payload length. The payload follows from byte
		/// 120, and the license is valid when its MD5 equals the expected hash and the product name
		/// equals product.
		/// </summary>
		private bool VerifyLicense(string product, string license)
		{
			byte[] data, payload;
			byte[] block = new byte[40];
			bool valid = false;
			int i;
			string licensedProduct;
			byte[] expectedHash, actualHash;
			bool hashMatches = false;
			int length = 0;
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

			try
			{
				license = license.Replace(IG.A(21881), "");
				// Each byte takes two hex characters, so an odd trailing character is ignored, and
				// a non-hex pair throws and yields false. 120 bytes need 240 hex characters, which
				// is three 80-character blocks.
				data = new byte[license.Length / 2];

				for (i = 0; i < data.Length; i++)
				{
					data[i] = Convert.ToByte(license.Substring(2 * i, 2), 16);
				}

				if (data.Length >= 120)
				{
					Array.Copy(data, 0, block, 0, 40);
					licensedProduct = Encoding.ASCII.GetString(DecodeBlock(block));

					Array.Copy(data, 40, block, 0, 40);
					expectedHash = DecodeBlock(block);

					Array.Copy(data, 80, block, 0, 40);
					length = int.Parse(Encoding.ASCII.GetString(DecodeBlock(block)));

					// Example: a decoded length of 16 needs at least 136 bytes; bytes 120 to 135
					// are hashed.
					if (data.Length >= 120 + length)
					{
						payload = new byte[length];
						Array.Copy(data, 120, payload, 0, length);
						actualHash = md5.ComputeHash(payload);

						// The match starts true only for equal, non-empty lengths, and any
						// differing byte clears it.
						if (actualHash.Length == expectedHash.Length && actualHash.Length > 0)
						{
							hashMatches = true;
						}

						for (i = 0; i < actualHash.Length; i++)
						{
							if (actualHash[i] != expectedHash[i])
							{
								hashMatches = false;
							}
						}

						if (hashMatches)
						{
							if (licensedProduct == product)
							{
								valid = true;
							}
						}
					}
				}
			}
			catch
			{
				valid = false;
			}

			return valid;
		}

		/// <summary>
		/// Decodes a 40-byte block: byte 0 is a key, byte 1 XOR the key is the length, and the next
		/// length bytes are XORed with the key. Example: bytes 0x10, 0x13 give length 3, so bytes
		/// 2–4 are XORed with 0x10. A length above 38 reads past the block and throws, which
		/// VerifyLicense's catch turns into false.
		/// </summary>
		private byte[] DecodeBlock(byte[] block)
		{
			byte length = (byte)(block[1] ^ block[0]);
			byte[] result = new byte[length];

			for (int i = 0; i < length; i++)
			{
				result[i] = (byte)(block[i + 2] ^ block[0]);
			}

			return result;
		}

		/// <summary>
		/// Runs on the UI thread after each poll. It refreshes whatever the selected node shows; if
		/// ApplyLicense reports a changed license, it reloads the plugin interfaces, recreates
		/// pluginControls and rebuilds toolbar, bottom bar, icons and tree with the root selected.
		/// </summary>
		private void RefreshSelectedView(string status, string license)
		{
			try
			{
				if (treeView.SelectedNode != null)
				{
					if (treeView.SelectedNode.Name == IG.A(72550))
					{
						serverView.B();
					}

					if (treeView.SelectedNode.Name == IG.A(51667))
					{
						string address = ((CD.Gateway) treeView.SelectedNode.Tag).Id;
						// A plugin node's status refresh goes back through a background thread; a
						// data view's refresh is called directly.
						OpenClientControl(address, status);
					}
					else if (treeView.SelectedNode.Name == IG.A(51814))
					{
						string address = ((CD.Connector) treeView.SelectedNode.Tag).Id;
						this.OpenGatewayControl(address, status);
					}
					else if (treeView.SelectedNode.Name == IG.A(72618))
					{
						payloadsView.A();
					}
					else if (treeView.SelectedNode.Name == IG.A(20970))
					{
						logView.refreshMessages();
					}
					else if (treeView.SelectedNode.Name == IG.A(21319))
					{
						securityView.A();
					}
					else if (treeView.SelectedNode.Name == IG.A(72842))
					{
						monitorView.A();
					}
				}

				if (ApplyLicense(license))
				{
					server.LoadGatewayUserInterfaces();
					server.LoadConnectorUserInterfaces();
					server.SetPluginHost((WeldadorMessageServer.IPluginHost)this);
					pluginControls = new FE(server, messageStore, logStore, settings, statusHandler);

					this.BuildToolBar();
					BuildBottomBar();
					this.LoadCustomIcons();
					BuildTreeView(true);
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Walks the tree recursively. Each client and gateway node's icon is recomputed from its
		/// Type and current connection status, with the same key rule used when the node was built;
		/// the server root refreshes serverView.
		/// </summary>
		private void UpdateNodeIcons(System.Windows.Forms.TreeNodeCollection nodes)
		{
			try
			{
				CD.Gateway conn;
				CD.Connector gate;
				int iconIndex;

				foreach (System.Windows.Forms.TreeNode n in nodes)
				{
					if (n.Name == IG.A(72550))
					{
						serverView.B();
					}
					else if (n.Name == IG.A(51667))
					{
						conn = (CD.Gateway) n.Tag;
						iconIndex = treeView.ImageList.Images.IndexOfKey(conn.Type + IG.A(59373));

						foreach (CD.ConnectionStatus aa in server.Status.GatewayStatus)
						{
							if (aa.Id == conn.Id)
							{
								if (!aa.Connected)
								{
									break;
								}

								iconIndex = treeView.ImageList.Images.IndexOfKey(conn.Type + IG.A(59356));
								break;
							}
						}

						n.ImageIndex = iconIndex;
						n.SelectedImageIndex = iconIndex;
					}
					else if (n.Name == IG.A(51814))
					{
						gate = (CD.Connector) n.Tag;
						iconIndex = treeView.ImageList.Images.IndexOfKey(gate.Type + IG.A(59373));

						foreach (CD.ConnectionStatus aa in server.Status.ConnectorStatus)
						{
							if (aa.Id == gate.Id)
							{
								if (!aa.Connected)
								{
									break;
								}

								iconIndex = treeView.ImageList.Images.IndexOfKey(gate.Type + IG.A(59356));
								break;
							}
						}

						n.ImageIndex = iconIndex;
						n.SelectedImageIndex = iconIndex;
					}

					this.UpdateNodeIcons(n.Nodes);
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Called by the 3000 ms timer and directly after some selections and edits; each call
		/// starts a new background LoadStatus thread, so the reads never block the UI.
		/// </summary>
		private void OnRefreshTimerTick(object sender, System.EventArgs e)
		{
			try
			{
				Thread t = new Thread(new ThreadStart(LoadStatus));
				t.IsBackground = true;
				t.Start();
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Reads the status and license values from settings off the UI thread, then passes both to
		/// ApplyStatus through Invoke, unless the form is already disposed.
		/// </summary>
		private void LoadStatus()
		{
			string status = "";
			string license = "";

			try
			{
				status = settings.A(IG.A(71388), "");
				license = settings.A(IG.A(57453), "");

				if (!this.IsDisposed)
				{
					Invoke(new XE.StatusCallback(ApplyStatus), new object[]{status, license});
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Applies polled statistics. The configuration and settings timestamps are captured first,
		/// so configuration and settings are reloaded only if SetStatisticsXml changed those times;
		/// tree icons are recomputed only when the status names changed; the selected view is then
		/// refreshed.
		/// </summary>
		private void ApplyStatus(string status, string license)
		{
			DateTime clientsChanged = server.Status.ConfigurationTime;
			DateTime configurationChanged = server.Status.SettingsTime;

			try
			{
				server.SetStatisticsXml(status);

				string configuration;
				if (server.Status.ConfigurationTime != clientsChanged)
				{
					configuration = settings.A(IG.A(56037), "");
					server.SetConfigurationXml(configuration);
				}

				if (server.Status.SettingsTime != configurationChanged)
				{
					configuration = settings.A(IG.A(55102), "");
					string extraConfiguration = settings.A(IG.A(73466), "");
					server.SetSettingsXml(configuration, extraConfiguration);
				}

				if (lastStatus != server.Status.Names)
				{
					this.UpdateNodeIcons(treeView.Nodes);
					lastStatus = server.Status.Names;
					panelTop.Invalidate();
				}

				this.RefreshSelectedView(status, license);
				statusHandler.A();
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Double-clicking a client or gateway node opens its properties, dispatched on the tag's
		/// exact type; group, root and manage nodes are ignored.
		/// </summary>
		private void OnTreeNodeDoubleClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			try
			{
				if (e.Node != null)
				{
					if (e.Node.Tag != null)
					{
						if (e.Node.Tag.GetType() == typeof(CD.Gateway))
						{
							OnEditClientClick(sender, EventArgs.Empty);
						}
						else if (e.Node.Tag.GetType() == typeof(CD.Connector))
						{
							OnEditGatewayClick(sender, EventArgs.Empty);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// After confirmation, shows QF with a caption and one IG.A(68400) entry naming the
		/// operation. Reset statistics, clear messages, clear log and clear queue below follow the
		/// same pattern with their own keys.
		/// </summary>
		private void OnCompactDatabaseClick(object sender, System.EventArgs e)
		{
			QF f;
			string question;
			Hashtable data = new Hashtable();

			try
			{
				question = IG.A(74512);

				if (MessageBox.Show(question, IG.A(74605), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					f = new QF(IG.A(74638), settings);
					data.Add(IG.A(68400), IG.A(74679));
					f.A(data);

					f.ShowDialog();
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnResetStatisticsClick(object sender, System.EventArgs e)
		{
			QF f;
			string question;
			Hashtable data = new Hashtable();

			try
			{
				question = IG.A(74710);

				if (MessageBox.Show(question, IG.A(74842), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					f = new QF(IG.A(74875), settings);
					data.Add(IG.A(68400), IG.A(74916));
					f.A(data);

					f.ShowDialog();
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		public void ProcessArguments(object sender, string[] args)
		{
			try
			{
				if (args != null)
				{
					_ = args.Length;
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// First-show checks. Unlicensed installs get the RD dialog, whose choice either opens the
		/// support URL or runs the license install. With no clients or gateways configured and both
		/// limits above zero, the combined setup dialog opens.
		/// </summary>
		private void OnFormShown(object sender, System.EventArgs e)
		{
			try
			{
				if (server.License.Type != CD.LicenseType.Licensed)
				{
					RD dialog = new RD(server);
					dialog.ShowDialog();

					if (dialog.A() == RD.QD.B)
					{
						try
						{
							Process.Start(server.License.SupportUrl);
						}
						catch (Win32Exception)
						{
							MessageBox.Show(IG.A(60238), server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
					else if (dialog.A() == RD.QD.C)
					{
						this.OnInstallLicenseClick(this, EventArgs.Empty);
					}
				}

				if (server.Gateways.Count == 0)
				{
					if (server.Connectors.Count == 0 && maxClients > 0 && maxGateways > 0)
					{
						this.EditConfiguration();
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Writes the settings XML and the configuration XML, each indented by FormatXml, into one
		/// file, separated by an empty line.
		/// </summary>
		private void OnExportConfigurationClick(object sender, System.EventArgs e)
		{
			try
			{
				Weldador.SaveFileDialogCore dialog = new Weldador.SaveFileDialogCore();
				dialog.Filter = Localizer.GetString(IG.A(74945));
				dialog.FileName = IG.A(75020);
				dialog.Title = Localizer.GetString(IG.A(75055));

				if (dialog.ShowDialog(FindForm().Handle) == DialogResult.OK)
				{
					try
					{
						using (StreamWriter w = new StreamWriter(dialog.FileName))
						{
							string content = FormatXml(settings.A(IG.A(55102), ""));
							content = content + Environment.NewLine + Environment.NewLine + FormatXml(settings.A(IG.A(56037), ""));
							w.Write(content);
						}
					}
					catch (System.Exception)
					{
						MessageBox.Show(IG.A(2804) + dialog.FileName, server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Pretty-prints XML with indentation, returning the input unchanged if parsing or writing
		/// fails, including for an empty string. XmlResolver is null, so no external resources are
		/// fetched while loading.
		/// </summary>
		public static string FormatXml(string xml) 
		{ 
			string text = xml; 

			try 
			{ 
				MemoryStream stream1 = new MemoryStream();  
				XmlTextWriter writer1 = new XmlTextWriter(stream1, Encoding.Unicode);
				XmlDocument document1 = new XmlDocument();
				document1.XmlResolver = null;
				document1.LoadXml(xml);
				writer1.Formatting = System.Xml.Formatting.Indented;
				document1.WriteContentTo(writer1);
				writer1.Flush();
				stream1.Flush();
				stream1.Position = 0;
				StreamReader reader1 = new StreamReader(stream1);
				string text1 = reader1.ReadToEnd();
				text = text1;
				writer1.Close();
				stream1.Close();
			}
			catch {} 

			return text; 
		} 

		/// <summary>
		/// Context menu items follow the designer order: add, delete, separator, edit. Delete (1)
		/// and edit (3) are enabled only when a single client node is selected, not the group.
		/// </summary>
		private void OnClientContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				if (treeView.SelectedNode.Name == IG.A(51667))
				{
					clientContextMenuStrip.Items[1].Enabled = true;
					clientContextMenuStrip.Items[3].Enabled = true;
				}
				else
				{
					clientContextMenuStrip.Items[1].Enabled = false;
					clientContextMenuStrip.Items[3].Enabled = false;
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// Same index layout as the client menu, enabled only for a single gateway node.
		/// </summary>
		private void OnGatewayContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				if (treeView.SelectedNode.Name == IG.A(51814))
				{
					gatewayContextMenuStrip.Items[1].Enabled = true;
					gatewayContextMenuStrip.Items[3].Enabled = true;
				}
				else
				{
					gatewayContextMenuStrip.Items[1].Enabled = false;
					gatewayContextMenuStrip.Items[3].Enabled = false;
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnBuyLicenseClick(object sender, System.EventArgs e) 
		{
			Process.Start(server.License.SupportUrl);
		}

		/// <summary>
		/// Plugin-to-host callback. The IG.A(68354) value picks the action: one forwards the
		/// message to an open setup dialog and drops it otherwise; the other shows a QF dialog and
		/// sends its result back to the plugin interface of the id it names.
		/// </summary>
		public void PostMessageToHost(Hashtable message)
		{
			try
			{
				Hashtable dm;
				string r = global::A.D.C(message, IG.A(68354), "");

				if (r == IG.A(75142))
				{
					if (setupDialog != null)
					{
						setupDialog.A(message);
					}
				}
				else if (r == IG.A(75165))
				{
					string v;
					string k;
					string n = global::A.D.C(message, IG.A(75192), IG.A(75217));

					QF f = new QF(n, settings);
					f.A(message);

					if (!Visible) 
					{
						f.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
					}
					f.ShowDialog();

					// The dialog result is converted to a Hashtable. Its IG.A(58830) value selects
					// the target, client name IG.A(51667) or gateway name IG.A(51814), and an
					// empty id sends nothing.
					dm = global::A.D.cia(f.A());

					v = global::A.D.C(dm, IG.A(51682), "");
					k = global::A.D.C(dm, IG.A(58830), "");

					if (v != "")
					{
						if (k == IG.A(51667))
						{
							server.SetGatewayUserInterfaceValues(v, dm);
						}
						else if (k == IG.A(51814))
						{
							server.SetConnectorUserInterfaceValues(v, dm);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnClearMessagesClick(object sender, System.EventArgs e)
		{
			QF f;
			string question;
			Hashtable data = new Hashtable();

			try
			{
				question = IG.A(75244);

				if (MessageBox.Show(question, IG.A(75371), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					f = new QF(IG.A(75400), settings);
					data.Add(IG.A(68400), IG.A(75437));
					f.A(data);

					f.ShowDialog();
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnClearLogClick(object sender, System.EventArgs e)
		{
			QF f;
			string question;
			Hashtable data = new Hashtable();

			try
			{
				question = IG.A(75462);

				if (MessageBox.Show(question, IG.A(75596), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					f = new QF(IG.A(75631), settings);
					data.Add(IG.A(68400), IG.A(75674));
					f.A(data);

					f.ShowDialog();
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnClearQueueClick(object sender, System.EventArgs e)
		{
			QF f;
			string question;
			Hashtable data = new Hashtable();

			try
			{
				question = IG.A(75705);

				if (MessageBox.Show(question, IG.A(75835), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					f = new QF(IG.A(75866), settings);
					data.Add(IG.A(68400), IG.A(75905));
					f.A(data);

					f.ShowDialog();
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		/// <summary>
		/// When AskPassword is set, shows a login form before the window appears. Cancel, or OK
		/// with input that checker.A rejects, closes the form; any other dialog result leaves it
		/// open.
		/// </summary>
		private void OnFormLoad(object sender, System.EventArgs e)
		{
			WD loginForm;
			DialogResult res;
			FD checker = new FD("", server.Settings.InstallationId);
			string reference = IG.A(59596);

			try
			{
				if (server.Settings.AskPassword)
				{
					loginForm = new WD();
					res = loginForm.ShowDialog();

					if (res == DialogResult.Cancel)
					{
						Close();
					}
					else if (res == DialogResult.OK)
					{
						if (!checker.A(ref reference, loginForm.A()))
						{
							MessageBox.Show(IG.A(75932), loginForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							Close();
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Q.A(this, ex.Message, messageCaption, ex.ToString());
			}
		}

		private void OnAboutClick(object sender, System.EventArgs e)
		{
			new PD(messageCaption).ShowDialog(); 
		}

		/// <summary>
		/// Disposes the designer container, which owns the image lists, timer and context menus
		/// created with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. splitContainer2 holds the tree in a fixed Panel1 and splitContainer1 in
		/// Panel2. splitContainer1's Panel1 holds panelTop above panelBottom, and its fixed Panel2
		/// holds bottomBar. Both containers share the resize and splitter handlers. The timer ticks
		/// every 3000 ms, and context menu item order is relied on by index elsewhere.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XE));
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.treeView = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.panelTop = new DoubleBufferedPanel();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.bottomBar = new JD();
			this.toolStripButtons = new System.Windows.Forms.ToolStrip();
			this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportStatisticsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.exportConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.maintenanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.resetStatisticsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.maintenanceSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.clearMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearQueueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.maintenanceSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.compactDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fileSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clientToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gatewayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpContentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.buyLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.installLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.licenseInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshTimer = new System.Windows.Forms.Timer(this.components);
			this.clientContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addClientContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteClientContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clientContextSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.editClientContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gatewayContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addGatewayContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteGatewayContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gatewayContextSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.editGatewayContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageListSmall = new System.Windows.Forms.ImageList(this.components);
			this.toolStripServerAddress = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripClientAddress = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStrip = new System.Windows.Forms.StatusStrip();
			this.toolStripReady = new System.Windows.Forms.ToolStripStatusLabel();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.mainMenuStrip.SuspendLayout();
			this.clientContextMenuStrip.SuspendLayout();
			this.gatewayContextMenuStrip.SuspendLayout();
			this.toolStrip.SuspendLayout();
			this.SuspendLayout();
			resources.ApplyResources(this.splitContainer2, IG.A(75981));
			this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer2.Name = IG.A(75981);
			this.splitContainer2.Panel1.BackColor = System.Drawing.SystemColors.Window;
			this.splitContainer2.Panel1.Controls.Add(this.treeView);
			this.splitContainer2.Panel2.Controls.Add(this.splitContainer1);
			this.splitContainer2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			this.splitContainer2.Resize += new System.EventHandler(this.OnSplitContainerResize);
			resources.ApplyResources(this.treeView, IG.A(76018));
			this.treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeView.HideSelection = false;
			this.treeView.ImageList = this.imageList;
			this.treeView.ItemHeight = 21;
			this.treeView.Name = IG.A(76018);
			this.treeView.ShowNodeToolTips = true;
			this.treeView.ShowRootLines = false;
			this.treeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnTreeViewBeforeCollapse);
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnTreeAfterSelect);
			this.treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnTreeNodeDoubleClick);
			this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeMouseDown);
			this.imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject(IG.A(76049));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, IG.A(76108));
			this.imageList.Images.SetKeyName(1, IG.A(76125));
			this.imageList.Images.SetKeyName(2, IG.A(76154));
			this.imageList.Images.SetKeyName(3, IG.A(76181));
			this.imageList.Images.SetKeyName(4, IG.A(76210));
			this.imageList.Images.SetKeyName(5, IG.A(76247));
			this.imageList.Images.SetKeyName(6, IG.A(76290));
			this.imageList.Images.SetKeyName(7, IG.A(76337));
			this.imageList.Images.SetKeyName(8, IG.A(76362));
			this.imageList.Images.SetKeyName(9, IG.A(76395));
			this.imageList.Images.SetKeyName(10, IG.A(76434));
			this.imageList.Images.SetKeyName(11, IG.A(76477));
			this.imageList.Images.SetKeyName(12, IG.A(76502));
			this.imageList.Images.SetKeyName(13, IG.A(76519));
			this.imageList.Images.SetKeyName(14, IG.A(76548));
			this.imageList.Images.SetKeyName(15, IG.A(76571));
			this.imageList.Images.SetKeyName(16, IG.A(76596));
			this.imageList.Images.SetKeyName(17, IG.A(76631));
			this.imageList.Images.SetKeyName(18, IG.A(46122));
			this.imageList.Images.SetKeyName(19, IG.A(76664));
			resources.ApplyResources(this.splitContainer1, IG.A(76691));
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer1.Name = IG.A(76691);
			this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Window;
			this.splitContainer1.Panel1.Controls.Add(this.panelTop);
			this.splitContainer1.Panel1.Controls.Add(this.panelBottom);
			this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Window;
			this.splitContainer1.Panel2.Controls.Add(this.bottomBar);
			this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			this.splitContainer1.Resize += new System.EventHandler(this.OnSplitContainerResize);
			resources.ApplyResources(this.panelTop, IG.A(76730));
			this.panelTop.Name = IG.A(76730);
			this.panelTop.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPanelTopPaint);
			resources.ApplyResources(this.panelBottom, IG.A(76751));
			this.panelBottom.BackColor = System.Drawing.SystemColors.Window;
			this.panelBottom.Name = IG.A(76751);
			resources.ApplyResources(this.bottomBar, IG.A(76776));
			this.bottomBar.A("");
			this.bottomBar.Name = IG.A(76776);
			this.toolStripButtons.BackColor = System.Drawing.SystemColors.Control;
			this.toolStripButtons.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStripButtons.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			resources.ApplyResources(this.toolStripButtons, IG.A(76797));
			this.toolStripButtons.Name = IG.A(76797);
			this.toolStripButtons.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.serverToolStripMenuItem,
            this.clientToolStripMenuItem,
            this.gatewayToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
			resources.ApplyResources(this.mainMenuStrip, IG.A(76816));
			this.mainMenuStrip.Name = IG.A(76816);
			this.mainMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportToolStripMenuItem,
            this.maintenanceToolStripMenuItem,
            this.fileSeparator,
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = IG.A(46315);
			resources.ApplyResources(this.fileToolStripMenuItem, IG.A(46315));
			this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportMessagesToolStripMenuItem,
            this.exportLogToolStripMenuItem,
            this.exportStatisticsToolStripMenuItem,
            this.exportSeparator,
            this.exportConfigurationToolStripMenuItem});
			this.exportToolStripMenuItem.Name = IG.A(76843);
			resources.ApplyResources(this.exportToolStripMenuItem, IG.A(76843));
			this.exportMessagesToolStripMenuItem.Name = IG.A(76890);
			resources.ApplyResources(this.exportMessagesToolStripMenuItem, IG.A(76890));
			this.exportMessagesToolStripMenuItem.Click += new System.EventHandler(this.OnExportMessagesClick);
			this.exportLogToolStripMenuItem.Name = IG.A(76939);
			resources.ApplyResources(this.exportLogToolStripMenuItem, IG.A(76939));
			this.exportLogToolStripMenuItem.Click += new System.EventHandler(this.OnExportLogClick);
			this.exportStatisticsToolStripMenuItem.Name = IG.A(76994);
			resources.ApplyResources(this.exportStatisticsToolStripMenuItem, IG.A(76994));
			this.exportStatisticsToolStripMenuItem.Click += new System.EventHandler(this.OnExportStatisticsClick);
			this.exportSeparator.Name = IG.A(77045);
			resources.ApplyResources(this.exportSeparator, IG.A(77045));
			this.exportConfigurationToolStripMenuItem.Name = IG.A(77128);
			resources.ApplyResources(this.exportConfigurationToolStripMenuItem, IG.A(77128));
			this.exportConfigurationToolStripMenuItem.Click += new System.EventHandler(this.OnExportConfigurationClick);
			this.maintenanceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetStatisticsToolStripMenuItem,
            this.maintenanceSeparator1,
            this.clearMessagesToolStripMenuItem,
            this.clearLogToolStripMenuItem,
            this.clearQueueToolStripMenuItem,
            this.maintenanceSeparator2,
            this.compactDatabaseToolStripMenuItem});
			this.maintenanceToolStripMenuItem.Name = IG.A(77189);
			resources.ApplyResources(this.maintenanceToolStripMenuItem, IG.A(77189));
			this.resetStatisticsToolStripMenuItem.Name = IG.A(77234);
			resources.ApplyResources(this.resetStatisticsToolStripMenuItem, IG.A(77234));
			this.resetStatisticsToolStripMenuItem.Click += new System.EventHandler(this.OnResetStatisticsClick);
			this.maintenanceSeparator1.Name = IG.A(77287);
			resources.ApplyResources(this.maintenanceSeparator1, IG.A(77287));
			this.clearMessagesToolStripMenuItem.Name = IG.A(77324);
			resources.ApplyResources(this.clearMessagesToolStripMenuItem, IG.A(77324));
			this.clearMessagesToolStripMenuItem.Click += new System.EventHandler(this.OnClearMessagesClick);
			this.clearLogToolStripMenuItem.Name = IG.A(77375);
			resources.ApplyResources(this.clearLogToolStripMenuItem, IG.A(77375));
			this.clearLogToolStripMenuItem.Click += new System.EventHandler(this.OnClearLogClick);
			this.clearQueueToolStripMenuItem.Name = IG.A(77432);
			resources.ApplyResources(this.clearQueueToolStripMenuItem, IG.A(77432));
			this.clearQueueToolStripMenuItem.Click += new System.EventHandler(this.OnClearQueueClick);
			this.maintenanceSeparator2.Name = IG.A(46872);
			resources.ApplyResources(this.maintenanceSeparator2, IG.A(46872));
			this.compactDatabaseToolStripMenuItem.Name = IG.A(77485);
			resources.ApplyResources(this.compactDatabaseToolStripMenuItem, IG.A(77485));
			this.compactDatabaseToolStripMenuItem.Click += new System.EventHandler(this.OnCompactDatabaseClick);
			this.fileSeparator.Name = IG.A(77540);
			resources.ApplyResources(this.fileSeparator, IG.A(77540));
			resources.ApplyResources(this.exitToolStripMenuItem, IG.A(77579));
			this.exitToolStripMenuItem.Name = IG.A(77579);
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.OnExitClick);
			this.serverToolStripMenuItem.Name = IG.A(77622);
			resources.ApplyResources(this.serverToolStripMenuItem, IG.A(77622));
			this.clientToolStripMenuItem.Name = IG.A(77669);
			resources.ApplyResources(this.clientToolStripMenuItem, IG.A(77669));
			this.gatewayToolStripMenuItem.Name = IG.A(77718);
			resources.ApplyResources(this.gatewayToolStripMenuItem, IG.A(77718));
			this.toolsToolStripMenuItem.Name = IG.A(77771);
			resources.ApplyResources(this.toolsToolStripMenuItem, IG.A(77771));
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpContentsToolStripMenuItem,
            this.helpSeparator1,
            this.buyLicenseToolStripMenuItem,
            this.installLicenseToolStripMenuItem,
            this.aboutToolStripMenuItem,
            this.helpSeparator2,
            this.licenseInfoToolStripMenuItem});
			this.helpToolStripMenuItem.Name = IG.A(77814);
			resources.ApplyResources(this.helpToolStripMenuItem, IG.A(77814));
			resources.ApplyResources(this.helpContentsToolStripMenuItem, IG.A(77857));
			this.helpContentsToolStripMenuItem.Name = IG.A(77857);
			this.helpContentsToolStripMenuItem.Click += new System.EventHandler(this.OnHelpContentsClick);
			this.helpSeparator1.Name = IG.A(62215);
			resources.ApplyResources(this.helpSeparator1, IG.A(62215));
			this.buyLicenseToolStripMenuItem.Name = IG.A(77910);
			resources.ApplyResources(this.buyLicenseToolStripMenuItem, IG.A(77910));
			this.buyLicenseToolStripMenuItem.Click += new System.EventHandler(this.OnBuyLicenseClick);
			resources.ApplyResources(this.installLicenseToolStripMenuItem, IG.A(77957));
			this.installLicenseToolStripMenuItem.Name = IG.A(77957);
			this.installLicenseToolStripMenuItem.Click += new System.EventHandler(this.OnInstallLicenseClick);
			this.aboutToolStripMenuItem.Name = IG.A(78022);
			resources.ApplyResources(this.aboutToolStripMenuItem, IG.A(78022));
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.OnAboutClick);
			this.helpSeparator2.Name = IG.A(78091);
			resources.ApplyResources(this.helpSeparator2, IG.A(78091));
			resources.ApplyResources(this.licenseInfoToolStripMenuItem, IG.A(78130));
			this.licenseInfoToolStripMenuItem.Name = IG.A(78130);
			this.licenseInfoToolStripMenuItem.Click += new System.EventHandler(this.OnLicenseInfoClick);
			this.refreshTimer.Interval = 3000;
			this.refreshTimer.Tick += new System.EventHandler(this.OnRefreshTimerTick);
			this.clientContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addClientContextMenuItem,
            this.deleteClientContextMenuItem,
            this.clientContextSeparator,
            this.editClientContextMenuItem});
			this.clientContextMenuStrip.Name = IG.A(78173);
			resources.ApplyResources(this.clientContextMenuStrip, IG.A(78232));
			this.clientContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnClientContextMenuOpening);
			this.addClientContextMenuItem.Name = IG.A(78273);
			resources.ApplyResources(this.addClientContextMenuItem, IG.A(78273));
			this.addClientContextMenuItem.Click += new System.EventHandler(this.OnAddClientClick);
			this.deleteClientContextMenuItem.Name = IG.A(78328);
			resources.ApplyResources(this.deleteClientContextMenuItem, IG.A(78328));
			this.deleteClientContextMenuItem.Click += new System.EventHandler(this.OnDeleteClientClick);
			this.clientContextSeparator.Name = IG.A(4950);
			resources.ApplyResources(this.clientContextSeparator, IG.A(4950));
			resources.ApplyResources(this.editClientContextMenuItem, IG.A(62271));
			this.editClientContextMenuItem.Name = IG.A(62271);
			this.editClientContextMenuItem.Click += new System.EventHandler(this.OnEditClientClick);
			this.gatewayContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addGatewayContextMenuItem,
            this.deleteGatewayContextMenuItem,
            this.gatewayContextSeparator,
            this.editGatewayContextMenuItem});
			this.gatewayContextMenuStrip.Name = IG.A(78375);
			resources.ApplyResources(this.gatewayContextMenuStrip, IG.A(78375));
			this.gatewayContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnGatewayContextMenuOpening);
			this.addGatewayContextMenuItem.Name = IG.A(78420);
			resources.ApplyResources(this.addGatewayContextMenuItem, IG.A(78420));
			this.addGatewayContextMenuItem.Click += new System.EventHandler(this.OnAddGatewayClick);
			this.deleteGatewayContextMenuItem.Name = IG.A(78485);
			resources.ApplyResources(this.deleteGatewayContextMenuItem, IG.A(78485));
			this.deleteGatewayContextMenuItem.Click += new System.EventHandler(this.OnDeleteGatewayClick);
			this.gatewayContextSeparator.Name = IG.A(46957);
			resources.ApplyResources(this.gatewayContextSeparator, IG.A(46957));
			resources.ApplyResources(this.editGatewayContextMenuItem, IG.A(78534));
			this.editGatewayContextMenuItem.Name = IG.A(78534);
			this.editGatewayContextMenuItem.Click += new System.EventHandler(this.OnEditGatewayClick);
			this.imageListSmall.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject(IG.A(66100));
			this.imageListSmall.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListSmall.Images.SetKeyName(0, IG.A(46122));
			this.imageListSmall.Images.SetKeyName(1, IG.A(66149));
			this.imageListSmall.Images.SetKeyName(2, IG.A(66166));
			this.imageListSmall.Images.SetKeyName(3, IG.A(46177));
			this.imageListSmall.Images.SetKeyName(4, IG.A(46196));
			this.imageListSmall.Images.SetKeyName(5, IG.A(46154));
			this.imageListSmall.Images.SetKeyName(6, IG.A(66191));
			this.imageListSmall.Images.SetKeyName(7, IG.A(66222));
			this.imageListSmall.Images.SetKeyName(8, IG.A(66239));
			this.imageListSmall.Images.SetKeyName(9, IG.A(66262));
			this.imageListSmall.Images.SetKeyName(10, IG.A(66287));
			this.imageListSmall.Images.SetKeyName(11, IG.A(66310));
			this.imageListSmall.Images.SetKeyName(12, IG.A(66331));
			this.imageListSmall.Images.SetKeyName(13, IG.A(66358));
			this.imageListSmall.Images.SetKeyName(14, IG.A(66383));
			this.imageListSmall.Images.SetKeyName(15, IG.A(66408));
			this.imageListSmall.Images.SetKeyName(16, IG.A(66441));
			this.imageListSmall.Images.SetKeyName(17, IG.A(66460));
			resources.ApplyResources(this.toolStripServerAddress, IG.A(78591));
			this.toolStripServerAddress.Name = IG.A(78591);
			this.toolStripClientAddress.Name = IG.A(78624);
			resources.ApplyResources(this.toolStripClientAddress, IG.A(78624));
			this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripReady});
			resources.ApplyResources(this.toolStrip, IG.A(78665));
			this.toolStrip.Name = IG.A(78665);
			this.toolStripReady.Name = IG.A(78696);
			resources.ApplyResources(this.toolStripReady, IG.A(78696));
			resources.ApplyResources(this, IG.A(78719));
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer2);
			this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.toolStripButtons);
			this.Controls.Add(this.mainMenuStrip);
			this.Name = IG.A(78730);
			this.Activated += new System.EventHandler(this.OnFormActivated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.Shown += new System.EventHandler(this.OnFormShown);
			this.Resize += new System.EventHandler(this.OnFormResize);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.mainMenuStrip.ResumeLayout(false);
			this.mainMenuStrip.PerformLayout();
			this.clientContextMenuStrip.ResumeLayout(false);
			this.gatewayContextMenuStrip.ResumeLayout(false);
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Custom service control codes sent with ServiceController.ExecuteCommand; Windows accepts
		/// custom commands only in the range 128 to 255, which these values use.
		/// </summary>
		public enum ServiceCommand : int
		{
			ReloadConfiguration = 128,
			ReloadStatus = 129,
			ReloadLicense = 130,
			ReloadConnections = 131,
		}

		/// <summary>
		/// Signatures for the Invoke calls that carry data from the background threads to the
		/// UI-thread handlers.
		/// </summary>
		public delegate void ClientControlCallback(string gatewayStatistics, string configurationXmlString);

		public delegate void GatewayControlCallback(string connectorStatistics, string configurationXmlString);

		public delegate void StatusCallback(string serverStatistics, string licenseString);

		public delegate void ArgumentsCallback(object sender, string[] args);
	}
}
