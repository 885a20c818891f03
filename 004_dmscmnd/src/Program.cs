/*
 * Turns "key:value" command-line arguments into a form-encoded HTTP POST, sends it to one or more
 * hosts in turn, and prints the reply. Each argument is split at its first colon. "host" values
 * become base URLs, and the last "command" value names the page. All other pairs are URL-encoded
 * into the POST body. Hosts are tried in argument order until one replies with text not starting
 * with "error". With no host argument, the initial "ERROR:300 Unknown error" is what gets printed.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace dmscmnd
    {
    class Program
        {
        static public void Main (string[] args)
            {
            // Intitiate Return Value
            string strReturnValue = "ERROR:300 Unknown error";

            // Target ArrayList
            ArrayList arrHosts = new ArrayList ();

            // Command String
            string strCommand = "";

            // POST String
            string strPOST = "";

            // Usage
            if ((args.Length == 0) || ((args.Length == 1) && (args[0] == "-h")))
                {
                // Usage is shown only when there are no arguments or the single argument is "-h".
                // A lone "-h" alongside other arguments is treated as an ordinary argument.
                Console.WriteLine ("Weldador SMS Server CommandLine Client 1.0.0.0");
                Console.WriteLine ("");
                Console.WriteLine ("Usage:");
                Console.WriteLine ("dmscmnd.exe \"key1:value1\" \"key2:value2\" \"key3:value3\" ...");
                Console.WriteLine ("");
                Console.WriteLine ("Manditory key names:");
                Console.WriteLine ("      host:    The host name and port number of the Web Connector.");
                Console.WriteLine ("               Use multiple host keys/value combination for redundancy support.");
                Console.WriteLine ("               e.g. \"host:host1:9710\" \"host:host2:9710\"");
                Console.WriteLine ("      command: HTTP page name, e.g. \"command:send-message\"");
                Console.WriteLine ("");
                Console.WriteLine ("Other key names are optional or dependent on the command.");
                Console.WriteLine ("See the Web Connector HTTP API specifications for command");
                Console.WriteLine ("names, parameters and return values.");
                Console.WriteLine ("");
                Console.WriteLine ("Example:");
                Console.WriteLine ("dmscmnd.exe \"host:localhost:9710\" \"command:send-message\" ^");
                Console.WriteLine ("\"to:+44xxxxxxxx\" \"message:Message to send\"");

                // Returns before any request is made, so nothing else is printed.
                return;
                }

            // Iterate Parameters
            foreach (string strParameter in args)
                {
                // The IndexOf check below skips arguments with no colon or a leading colon.
                // Anything thrown while parsing one argument is swallowed, so the loop moves on to
                // the next argument.
                try
                    {
                    // Parameter Syntax
                    if (strParameter.IndexOf (':') > 0)
                        {
                        // Parse KEY and VALUE Pairs
                        string strKey = strParameter.Substring (0, strParameter.IndexOf (':'));
                        // Only the first colon splits the pair, so "host:host1:9710" yields key
                        // "host" and value "host1:9710", and colons inside a message value are
                        // kept. The host branch then keeps an explicit port, or appends ":9710"
                        // when the value has no colon after its first character.
                        string strValue = strParameter.Substring (strParameter.IndexOf (':') + 1);

                        // Host
                        if (strKey.ToLower () == "host")
                            {
                            // Append Port
                            if (strValue.IndexOf (':') > 0)
                                arrHosts.Add ("http://" + strValue + "/http/");
                            // Append Default Port
                            else
                                arrHosts.Add ("http://" + strValue + ":9710/http/");
                            }
                        // Command
                        else if (strKey.ToLower () == "command")
                            {
                            // Set Command
                            strCommand = strValue;
                            }
                        // Parameters
                        else
                            {
                            // Apppend Pair Separator
                            if (strPOST.Length > 0)
                                strPOST += "&";

                            // Append Parameter
                            strPOST += HttpUtility.UrlEncode (strKey) + "=" + HttpUtility.UrlEncode (strValue);
                            }
                        }
                    }
                catch
                    {
                    }
                }

            // Try all Hosts
            foreach (string strHost in arrHosts)
                {
                // A reply starting with "error" (any case) or a thrown exception both move on to
                // the next host. strReturnValue is overwritten on each try, so after a total
                // failure it holds the last host's outcome.
                try
                    {
                    // Create Request
                    HttpWebRequest objHWR = (HttpWebRequest) WebRequest.Create (strHost + strCommand);
                    // The body is sent as a form-encoded POST. Keys and values were already
                    // URL-encoded while parsing, so the body bytes match this content type.
                    objHWR.ContentType = "application/x-www-form-urlencoded";
                    objHWR.Method = "POST";
                    byte[] arrBytes = Encoding.UTF8.GetBytes (strPOST);
                    // ContentLength must equal the UTF-8 byte count that is written to the request
                    // stream below, not the string's character count.
                    objHWR.ContentLength = arrBytes.Length;

                    // Set Request Stream
                    using (Stream objRequestStream = objHWR.GetRequestStream ())
                        objRequestStream.Write (arrBytes, 0, arrBytes.Length);

                    // Get Response
                    using (HttpWebResponse objHWResponse = (HttpWebResponse) objHWR.GetResponse ())
                        strReturnValue = (new StreamReader (objHWResponse.GetResponseStream ()).ReadToEnd ());

                    // Done if SUCCESS
                    if (!strReturnValue.ToLower ().StartsWith ("error"))
                        break;
                    }
                catch (Exception ex)
                    {
                    // A network or HTTP failure is recorded with code 301 and the exception
                    // message, then the loop continues with the next host.
                    strReturnValue = "ERROR:301 " + ex.Message;
                    }
                }

            // Display Return Value
            Console.WriteLine (strReturnValue);
            }
        }
    }
