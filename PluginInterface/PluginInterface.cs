using System.Collections;
using System.Windows.Forms;

namespace WeldadorMessageServer
{
    /// <summary>
    /// The message server as a plug-in's user interface sees it.
    /// </summary>
    public interface IPluginHost
    {
        void PostMessageToHost(Hashtable message);
    }

    /// <summary>
    /// A plug-in's worker manager: one worker per id, and one test run.
    /// </summary>
    public interface IPluginThread
    {
        string Manifest { get; }
        void Start(string id, Hashtable configuration);
        void Stop(string id);
        void Unload(string id);
        Hashtable GetStatus(string id);
        void PostMessageList(string id, ArrayList messageList);
        ArrayList PeekMessageList(string id, int maxMessages);
        void StartTest(Hashtable testCommand);
        ArrayList PeekTestMessageList(int maxMessages);
        void UnloadTest();
    }

    /// <summary>
    /// A plug-in's setup wizard, setup dialog and status panels.
    /// </summary>
    public interface IPluginUserInterface
    {
        IPluginHost PluginHost { get; set; }
        string Manifest { get; }
        string Configuration { get; set; }
        UserControl SetupDialogPages { get; }
        UserControl SetupWizardPages { get; }
        UserControl RemoveWizardPages { get; }
        UserControl AddStatusPanel(string pluginId);
        void RemoveStatusPanel(string pluginId);
        void PostMessageToUserInterface(Hashtable message);
    }

    /// <summary>
    /// The plug-in that runs a script, as the script sees it.
    /// </summary>
    public interface IScriptHost
    {
        void PostMessagePacket(Hashtable packet);
    }

    /// <summary>
    /// A user's script, compiled at run time.
    /// </summary>
    public interface IScript
    {
        void OnLoad(IScriptHost host);
        void OnMessagePacket(Hashtable packet);
        void OnUnload();
    }
}
