/*
 * Lists the connectors: rows come from server.Connectors, each as id, name, type and description.
 * Add shows only while fewer than server.License.MaxConnectors exist, and add, edit and delete
 * raise oc, od and oe, which do nothing when no handler is attached.
 */
using System.Collections;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The list of the connectors.
	/// </summary>
	public class OD : ItemList
	{
		public event LD oc;
		public event MD od;
		public event ND oe;

		public OD(CD server, D settings, ImageList images) : base(server, images)
		{
		}

		/// <summary>
		/// The base constructor calls this before this class's constructor body runs, so it relies
		/// only on server, which the base sets first.
		/// </summary>
		protected override ArrayList Items()
		{
			return server.Connectors;
		}

		protected override int Limit()
		{
			return server.License.MaxConnectors;
		}

		protected override string[] Row(object item)
		{
			CD.Connector connector = (CD.Connector)item;
			return new string[] { connector.Id, connector.Name, connector.Type, connector.Description };
		}

		protected override void Add()
		{
			oc?.Invoke();
		}

		protected override void Edit(string id)
		{
			od?.Invoke(id);
		}

		protected override void Delete(string id)
		{
			oe?.Invoke(id);
		}
	}
}
