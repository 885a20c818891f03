using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using Weldador;
using WeldadorMessageServer;

namespace HTTPGateway
{
	/// <summary>
	/// Carries a packet from the script to the gateway, or to the test that loaded it.
	/// </summary>
	public delegate void PostMessagePacketEventHandler(Hashtable packet);

	/// <summary>
	/// Runs a provider script for the HTTP gateway. The script is compiled in memory with a
	/// reference to PluginInterface.dll and the references its "// AddReference X.dll" lines name,
	/// and its public IScript class is created, as the scripting gateway does. Packets go to the
	/// script through OnMessagePacket and come back through PostMessagePacketEvent. After OnLoad
	/// the script gets one "Settings" packet with the gateway's settings and its variables' values.
	///
	/// A script declares its name, its settings and links for the settings pages in comment lines,
	/// as it declares its references (C# "//", Visual Basic "'"):
	///   // ScriptName Example SMS
	///   // ScriptVariable Username=User name
	///   // ScriptVariable Sender=Sender name=Example      (the text after a second '=' is the default)
	///   // ScriptAdvancedVariable Url=Server address=https://sms.example.com/send   (shown only with the advanced options)
	///   // ScriptLink https://sms.example.com/signup=Open an account
	/// </summary>
	public class ScriptingClient : IScriptHost
	{
		public enum TraceLogType
		{
			General,
			Send,
			Receive,
			NewLine
		}

		public class EventRecord
		{
			public DateTime eventTime = DateTime.Now;
			public string eventType = ThreadBase.EventError;
			public string eventString = "";
			public string eventTrace = "";
		}

		public class TraceLogRecord
		{
			public DateTime traceLogTime = DateTime.Now;
			public TraceLogType traceLogType = TraceLogType.General;
			public string traceLogString = "";
		}

		public event PostMessagePacketEventHandler PostMessagePacketEvent;

		private IScript script;
		private ArrayList eventList = new ArrayList();
		private ArrayList traceLogList = new ArrayList();

		/// <summary>
		/// Compiles and starts the script. False when it does not compile or can't be started;
		/// the reasons wait in the event list.
		/// </summary>
		public bool LoadScript(string scriptSource, string pluginInterfaceFileName, PluginData.ScriptLanguage scriptLanguage,
			Dictionary<string, string> scriptVariableList, Dictionary<string, string> scriptParameters)
		{
			try
			{
				CodeDomProvider provider = scriptLanguage == PluginData.ScriptLanguage.VisualBasic ? (CodeDomProvider)new VBCodeProvider() : new CSharpCodeProvider();
				CompilerParameters parameters = new CompilerParameters();
				parameters.GenerateExecutable = false;
				parameters.GenerateInMemory = true;
				parameters.IncludeDebugInformation = false;
				parameters.ReferencedAssemblies.Add(pluginInterfaceFileName);
				string folder = Path.GetDirectoryName(pluginInterfaceFileName);
				foreach (string reference in GatewayScriptEditorForm.GetReferenceListFromScript(scriptSource, scriptLanguage, new string[0]))
				{
					parameters.ReferencedAssemblies.Add(File.Exists(Path.Combine(folder, reference)) ? Path.Combine(folder, reference) : reference);
				}

				CompilerResults results = provider.CompileAssemblyFromSource(parameters, scriptSource);
				string errorText = "";
				foreach (CompilerError compilerError in results.Errors)
				{
					if (!compilerError.IsWarning)
					{
						errorText += "\r\n    Line " + compilerError.Line + ": " + compilerError.ErrorText;
						AddTraceLog(TraceLogType.General, "Line " + compilerError.Line + ": " + compilerError.ErrorText);
					}
				}
				if (errorText != "")
				{
					AddEvent(Resources.GetString("Gateway.Error.ScriptHasErrors"), Resources.GetString("Gateway.Error.ScriptHasErrors") + errorText);
					return false;
				}

				foreach (Type type in results.CompiledAssembly.GetTypes())
				{
					if (script == null && type.IsPublic && !type.IsAbstract && type.GetInterface("WeldadorMessageServer.IScript", true) != null)
					{
						script = (IScript)results.CompiledAssembly.CreateInstance(type.FullName);
					}
				}
				if (script == null)
				{
					AddEvent(Resources.GetString("Gateway.Error.ScriptLoad"), "No public class of the script implements WeldadorMessageServer.IScript.");
					return false;
				}

				script.OnLoad(this);
				Hashtable settings = new Hashtable();
				foreach (KeyValuePair<string, string> parameter in scriptParameters)
				{
					settings[parameter.Key] = parameter.Value;
				}
				foreach (KeyValuePair<string, string> variable in scriptVariableList)
				{
					settings[variable.Key] = variable.Value;
				}
				settings["PacketName"] = "Settings";
				script.OnMessagePacket(settings);
				AddTraceLog(TraceLogType.General, "Script \"" + GetScriptNameFromScript(scriptSource, scriptLanguage, "") + "\" loaded.");
				return true;
			}
			catch (Exception e)
			{
				script = null;
				AddEvent(e.Message, e.ToString());
				return false;
			}
		}

		public void UnloadScript()
		{
			if (script != null)
			{
				try
				{
					script.OnUnload();
				}
				catch (Exception e)
				{
					AddEvent(e.Message, e.ToString());
				}
				script = null;
			}
		}

		public void HandleScriptMessageOut(Hashtable packet)
		{
			LoadedScript().OnMessagePacket(packet);
		}

		public void HandleScriptStatusRequest(Hashtable packet)
		{
			LoadedScript().OnMessagePacket(packet);
		}

		/// <summary>IScriptHost: a packet from the script goes to whoever listens.</summary>
		public void PostMessagePacket(Hashtable packet)
		{
			PostMessagePacketEventHandler handler = PostMessagePacketEvent;
			if (handler != null)
			{
				handler(packet);
			}
		}

		/// <summary>The events since the last call (EventRecord), or null when there are none.</summary>
		public ArrayList GetEventList()
		{
			return TakeList(ref eventList);
		}

		/// <summary>The trace lines since the last call (TraceLogRecord), or null when there are none.</summary>
		public ArrayList GetTraceLogList()
		{
			return TakeList(ref traceLogList);
		}

		/// <summary>The name the script declares in a "ScriptName" line, else the default.</summary>
		public static string GetScriptNameFromScript(string scriptSource, PluginData.ScriptLanguage scriptLanguage, string defaultName)
		{
			foreach (string[] declaration in GetDeclarationList(scriptSource, scriptLanguage))
			{
				if (declaration[0] == "ScriptName" && declaration[1] != "")
				{
					return declaration[1];
				}
			}
			return defaultName;
		}

		/// <summary>
		/// Fills the two-column panel with a label and a text box for each variable the script
		/// declares, holding its value from valueList or its default, and a link for each
		/// ScriptLink line. The panel's Tag becomes the map of variable name (a link's address) to
		/// control. Advanced variables are left off the panel unless showAdvancedOptions is set, but
		/// stay in the map, so their values are kept.
		/// </summary>
		public static void GetScriptVariableControlList(string scriptSource, TableLayoutPanel panel, Dictionary<string, string> valueList,
			bool clearPanel, bool showAdvancedOptions)
		{
			Dictionary<string, Control> controlList = new Dictionary<string, Control>();

			panel.SuspendLayout();
			if (clearPanel)
			{
				panel.Controls.Clear();
				panel.RowStyles.Clear();
				panel.RowCount = 0;
			}
			foreach (string[] declaration in GetDeclarationList(scriptSource, PluginData.ScriptLanguage.CSharp))
			{
				string[] fields = declaration[1].Split(new char[] { '=' }, 3);
				string name = fields[0].Trim();
				string text = fields.Length > 1 ? fields[1].Trim() : name;
				Control control;
				if (declaration[0] == "ScriptLink")
				{
					// The address itself holds a ':' but no '='; the text follows the first '='.
					LinkLabel link = new LinkLabel();
					link.AutoSize = true;
					link.Text = text;
					link.Links[0].LinkData = name;
					control = link;
				}
				else if (declaration[0] == "ScriptVariable" || declaration[0] == "ScriptAdvancedVariable")
				{
					TextBox textBox = new TextBox();
					textBox.Dock = DockStyle.Fill;
					textBox.Text = valueList.ContainsKey(name) ? valueList[name] : (fields.Length > 2 ? fields[2].Trim() : "");
					control = textBox;
					if (declaration[0] == "ScriptAdvancedVariable" && !showAdvancedOptions)
					{
						controlList[name] = control;
						continue;
					}
				}
				else
				{
					continue;
				}
				controlList[name] = control;

				panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
				panel.Controls.Add(new Label() { Text = control is LinkLabel ? "" : text, AutoSize = true, Anchor = AnchorStyles.Left }, 0, panel.RowCount);
				panel.Controls.Add(control, 1, panel.RowCount);
				panel.RowCount++;
			}
			panel.Tag = controlList;
			panel.ResumeLayout();
		}

		/// <summary>The value of each variable control of the map; links are left out.</summary>
		public static Dictionary<string, string> GetScriptVariableValueList(Dictionary<string, Control> controlList)
		{
			Dictionary<string, string> valueList = new Dictionary<string, string>();
			foreach (KeyValuePair<string, Control> entry in controlList)
			{
				if (!(entry.Value is LinkLabel))
				{
					valueList[entry.Key] = entry.Value.Text;
				}
			}
			return valueList;
		}

		/// <summary>
		/// The declaration lines of a script in order, each as { keyword, text after it }: comment
		/// lines whose text starts with ScriptName, ScriptVariable, ScriptAdvancedVariable or ScriptLink.
		/// </summary>
		private static List<string[]> GetDeclarationList(string scriptSource, PluginData.ScriptLanguage scriptLanguage)
		{
			List<string[]> declarationList = new List<string[]>();
			string marker = scriptLanguage == PluginData.ScriptLanguage.VisualBasic ? "'" : "//";
			foreach (string line in (scriptSource ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.StartsWith(marker))
				{
					string text = line.Substring(marker.Length).Trim();
					foreach (string keyword in new string[] { "ScriptName", "ScriptVariable", "ScriptAdvancedVariable", "ScriptLink" })
					{
						if (text.StartsWith(keyword + " "))
						{
							declarationList.Add(new string[] { keyword, text.Substring(keyword.Length).Trim() });
						}
					}
				}
			}
			return declarationList;
		}

		private IScript LoadedScript()
		{
			if (script == null)
			{
				throw new InvalidOperationException("No script is loaded.");
			}
			return script;
		}

		private void AddEvent(string eventString, string eventTrace)
		{
			EventRecord eventRecord = new EventRecord();
			eventRecord.eventString = eventString;
			eventRecord.eventTrace = eventTrace;
			lock (this)
			{
				eventList.Add(eventRecord);
			}
		}

		private void AddTraceLog(TraceLogType traceLogType, string traceLogString)
		{
			TraceLogRecord traceLogRecord = new TraceLogRecord();
			traceLogRecord.traceLogType = traceLogType;
			traceLogRecord.traceLogString = traceLogString;
			lock (this)
			{
				traceLogList.Add(traceLogRecord);
			}
		}

		private ArrayList TakeList(ref ArrayList list)
		{
			lock (this)
			{
				ArrayList taken = list;
				list = new ArrayList();
				return taken.Count > 0 ? taken : null;
			}
		}
	}
}
