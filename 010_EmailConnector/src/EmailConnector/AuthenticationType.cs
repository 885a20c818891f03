/*
 * Names the three sign-in kinds: username and password, Google, Microsoft.
 */
using Newtonsoft.Json;

namespace EmailConnector
{
	public enum AuthenticationType
	{
		UsernamePassword,
		Google,
		Microsoft
	}
}
