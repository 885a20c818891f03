using System;
using System.Collections;

namespace A
{
	/// <summary>
	/// The records the server exchanges with its plug-ins and keeps in the message store: messages
	/// (EB), route choices (DB), queries (FB) and delete requests (GB), with the message states.
	/// </summary>
	public class JB
	{
		// Message states: dr is the state of a message just read from a connector.
		public const long dr = 0;
		public const long dt = 1;
		public const long du = 2;
		public const long dv = 3;
		public const long dw = 4;

		/// <summary>
		/// A message. A marks a status-only update; en and eo are the primary and backup routes.
		/// </summary>
		public class EB
		{
			public bool A;
			public string B = "", C = "", D = "", E = "", F = "", G = "", H = "", I = "", J = "", K = "", L = "", M = "", N = "", O = "", P = "", Q = "", R = "", S = "", T = "", U = "", W = "", X = "", Y = "", Z = "", el = "";
			public long et, er = dr, em = 1, ew, ey, ez, fa;
			public bool es, ev, fb = true, fc;
			public DateTime ep = DateTime.Now, eq = DateTime.MaxValue, ex;
			public ArrayList en = new ArrayList(), eo = new ArrayList();
		}

		/// <summary>
		/// One gateway a message may take, with its priority.
		/// </summary>
		public class DB
		{
			public string A = "";
			public long ek;
		}

		/// <summary>
		/// A query from a gateway, handed on to a connector.
		/// </summary>
		public class FB
		{
			public string A = "", B = "", C = "", D = "", E = "", F = "", G = "", H = "", I = "", J = "", M = "", N = "", O = "";
			public long fd, fe, ff;
			public bool fg;
			public DateTime fh, fi;
		}

		/// <summary>
		/// A request to delete a message on a gateway, by its reference.
		/// </summary>
		public class GB
		{
			public string fm = "";
		}
	}
}
