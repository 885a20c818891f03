/*
 * Lists the gateways: rows come from server.Gateways as id, name, type and description. Add shows
 * only while fewer than server.License.MaxGateways exist, and add, edit and delete raise vx, vy
 * and vz, which do nothing without a handler.
 */
using System.Collections;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The list of the gateways.
	/// </summary>
	public class ME : ItemList
	{
		public event JE vx;
		public event KE vy;
		public event LE vz;

		public ME(CD server, T infoFile, D settings, ImageList images) : base(server, images)
		{
		}

		/// <summary>
		/// The base constructor calls this before this class's constructor body runs, so it uses
		/// only server, which the base sets first.
		/// </summary>
		protected override ArrayList Items()
		{
			return server.Gateways;
		}

		protected override int Limit()
		{
			return server.License.MaxGateways;
		}

		protected override string[] Row(object item)
		{
			CD.Gateway gateway = (CD.Gateway)item;
			return new string[] { gateway.Id, gateway.Name, gateway.Type, gateway.Description };
		}

		protected override void Add()
		{
			vx?.Invoke();
		}

		protected override void Edit(string id)
		{
			vy?.Invoke(id);
		}

		protected override void Delete(string id)
		{
			vz?.Invoke(id);
		}
	}
}
