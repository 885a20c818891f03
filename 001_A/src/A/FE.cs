/*
 * Keeps two caches of panels keyed by name, one built from the factory's gateway interface and one
 * from its connector interface, and controls which single panel is on screen. A(name, caption) and
 * B(name, caption) return a cached panel, or create and cache a new one; when the factory returns
 * null they fall back to a plain control holding a label. A(name) and cli(name) show one panel,
 * build its tab pages on its first show and load the selected page with -6, then hide the other
 * panels in both lists. clh and C reload the selected page of a named panel, while A(), B(),
 * B(name) and D(name) tear cached panels down. Every tab wrapper shares the links, factory, store
 * and session passed to the constructor.
 */
using System.Collections;
using System.Windows.Forms;
using System;

namespace A
{
	public class FE
	{
		private CD panelFactory;
		private BB serverLink;
		private BC logLink;
		private D dataStore;
		private TD userSession;
		private UserControl dockedPanel;
		/// <summary>
		/// Holds DE entries with at most one per name, because A(name, caption) returns an existing
		/// entry before it ever adds a new one.
		/// </summary>
		private ArrayList primaryPanels = new ArrayList();
		/// <summary>
		/// Holds EE entries with at most one per name, for the same reason via B(name, caption).
		/// </summary>
		private ArrayList secondaryPanels = new ArrayList();

		public FE(CD factory, BB server, BC log, D store, TD session)
		{
			panelFactory = factory;
			serverLink = server;
			logLink = log;
			dataStore = store;
			userSession = session;
		}

		/// <summary>
		/// Returns the cached primary panel for name, or creates and caches one; caption is used
		/// only when creating. A found entry is copied into a fresh DE only to reach its control,
		/// so the cached entry is never changed here.
		/// </summary>
		public UserControl A(string name, string caption)
		{
			Label label;
			DE entry = new DE();
			bool found = false;
			DE existing;
			Control child;
			IEnumerator panels = primaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					existing = (DE)panels.Current;

					// Matching is exact, case-sensitive string equality on the name.
					if (existing.td == name)
					{
						entry.td = existing.td;
						entry.te = existing.te;
						found = true;
						break;
					}
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (!found)
			{
				entry.td = name;
				entry.te = panelFactory.GetGatewayUserInterface(name, caption);

				if (entry.te != null)
				{
					// A factory panel fills its parent but stays hidden until A(name) shows it.
					entry.te.Dock = DockStyle.Fill;
					entry.te.Visible = false;
					IEnumerator controls = entry.te.Controls.GetEnumerator();

					try
					{
						while (controls.MoveNext())
						{
							child = (Control)controls.Current;

							// The first child that passes the marker test and whose runtime type
							// is exactly TabControl becomes the tab host; a subclass does not
							// match. If none matches, tf stays null and A(name) returns false for
							// this panel.
							if (ACB.A(child) == IG.A(59335))
							{
								if (child.GetType() == typeof(TabControl))
								{
									entry.tf = (TabControl)child;
									break;
								}
							}
						}
					}
					finally
					{
						IDisposable disposable = controls as IDisposable;

						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
				else
				{
					// Placeholder used when the factory returns null: visible at once and tagged
					// with the name, with a label made of a localized prefix plus the caption. It
					// has no tab control, so A(name) never builds tabs for it.
					entry.te = new UserControl();
					entry.te.Tag = name;
					entry.te.Visible = true;
					label = new Label();
					label.Text = Localizer.GetString(IG.A(67989)) + caption;
					label.Font = LKB.A();
					label.Anchor = AnchorStyles.None;
					label.AutoSize = true;
					entry.te.Controls.Add(label);
				}

				primaryPanels.Add(entry);
			}

			return entry.te;
		}

		/// <summary>
		/// Shows the named primary panel and hides all others; returns true only when that panel
		/// has a tab control. If no entry has this name, every primary and secondary panel ends up
		/// hidden and false is returned.
		/// </summary>
		public bool A(string name)
		{
			bool shown = false;
			DE entry, other;
			EE secondary;
			IEnumerator panels = primaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					entry = (DE)panels.Current;

					if (entry.td == name)
					{
						if (entry.tf != null)
						{
							shown = true;

							// tg null marks a panel whose tabs are not built; all four wrappers
							// are created together, so testing tg alone is enough.
							if (entry.tg == null)
							{
								entry.tg = new ZD(serverLink, panelFactory, dataStore, userSession, name, "");
								// Hooked once, on the first build, so later tab switches load
								// their page through DE.A.
								entry.tf.SelectedIndexChanged += new EventHandler(entry.A);
								entry.tf.TabPages.Add(entry.tg.sw);
								entry.th = new AE(serverLink, panelFactory, userSession, name, "");
								entry.tf.TabPages.Add(entry.th.sy);
								entry.ti = new BE(serverLink, panelFactory, userSession, name, "");
								entry.tf.TabPages.Add(entry.ti.ta);
								entry.tj = new CE(serverLink, panelFactory, userSession, name, "");
								entry.tf.TabPages.Add(entry.tj.A);
								PK.B(entry.tf, false);
							}

							entry.te.Dock = DockStyle.Fill;
							entry.te.Visible = true;
							entry.te.Enabled = true;
							entry.te.BringToFront();

							// Only the page selected right now is loaded on show; the CE page has
							// no load call.
							if (entry.tf.SelectedTab == entry.tg.sw)
							{
								entry.tg.A(-6L);
							}

							if (entry.tf.SelectedTab == entry.th.sy)
							{
								entry.th.A(-6L);
							}

							if (entry.tf.SelectedTab == entry.ti.ta)
							{
								entry.ti.A(-6L);
							}
						}
					}
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			// Second pass hides every other primary; a name with no entry hides them all.
			IEnumerator others = primaryPanels.GetEnumerator();

			try
			{
				while (others.MoveNext())
				{
					other = (DE)others.Current;

					if (other.td != name)
					{
						other.te.Visible = false;
						other.te.Enabled = false;
					}
				}
			}
			finally
			{
				IDisposable disposable = others as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			// Every secondary is hidden too, so at most one panel from either list stays visible.
			IEnumerator secondaries = secondaryPanels.GetEnumerator();

			try
			{
				while (secondaries.MoveNext())
				{
					secondary = (EE)secondaries.Current;
					secondary.tm.Visible = false;
					secondary.tm.Enabled = false;
				}
			}
			finally
			{
				IDisposable disposable = secondaries as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			return shown;
		}

		/// <summary>
		/// Reloads whichever page is selected on the named primary panel: ZD through B, AE and BE
		/// through A(). Panels with no built tabs fall through the null checks, and the loop stops
		/// at the first entry with the name.
		/// </summary>
		public void clh(string name)
		{
			DE entry;
			IEnumerator panels = primaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					entry = (DE)panels.Current;

					if (entry.td == name)
					{
						if (entry.tg != null)
						{
							if (entry.tf.SelectedTab == entry.tg.sw)
							{
								entry.tg.B();
							}
						}

						if (entry.th != null)
						{
							if (entry.tf.SelectedTab == entry.th.sy)
							{
								entry.th.A();
							}
						}

						// Breaks either way; the combined test only skips the BE reload when its
						// page is not selected or was never built.
						if (entry.ti == null || entry.tf.SelectedTab != entry.ti.ta)
						{
							break;
						}

						entry.ti.A();
						break;
					}
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// Disposes every primary panel control, which in Windows Forms also disposes its child
		/// controls, including the tab control and its pages, then empties the list.
		/// </summary>
		public void A()
		{
			DE entry;
			IEnumerator panels = primaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					entry = (DE)panels.Current;
					entry.te.Dispose();
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			primaryPanels.Clear();
		}

		/// <summary>
		/// Disposes the control of the entry with this name and removes that entry. Removal waits
		/// until after the loop, because changing an ArrayList while enumerating it makes the
		/// enumerator throw. Only the last match is kept in removed, which suffices with one entry
		/// per name.
		/// </summary>
		public void B(string name)
		{
			DE removed = null;
			DE entry;
			IEnumerator panels = primaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					entry = (DE)panels.Current;

					if (entry.td == name)
					{
						entry.te.Dispose();
						removed = entry;
					}
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (removed != null)
			{
				primaryPanels.Remove(removed);
			}
		}

		/// <summary>
		/// Secondary counterpart of A(name, caption). Unlike the primary path, a factory panel is
		/// not docked here (cli docks it on show), while the placeholder is docked to fill at once.
		/// </summary>
		public UserControl B(string name, string caption)
		{
			Label label;
			EE entry = new EE();
			bool found = false;
			EE existing;
			Control child;
			IEnumerator panels = secondaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					existing = (EE)panels.Current;

					if (existing.tl == name)
					{
						entry.tl = existing.tl;
						entry.tm = existing.tm;
						found = true;
						break;
					}
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (!found)
			{
				entry.tl = name;
				entry.tm = panelFactory.GetConnectorUserInterface(name, caption);

				if (entry.tm != null)
				{
					entry.tm.Visible = false;
					IEnumerator controls = entry.tm.Controls.GetEnumerator();

					try
					{
						while (controls.MoveNext())
						{
							child = (Control)controls.Current;

							if (ACB.A(child) == IG.A(59335))
							{
								if (child.GetType() == typeof(TabControl))
								{
									entry.tn = (TabControl)child;
									break;
								}
							}
						}
					}
					finally
					{
						IDisposable disposable = controls as IDisposable;

						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
				else
				{
					entry.tm = new UserControl();
					entry.tm.Tag = name;
					entry.tm.Visible = true;
					entry.tm.Dock = DockStyle.Fill;
					label = new Label();
					label.Text = Localizer.GetString(IG.A(68054)) + caption;
					label.Font = LKB.A();
					label.Anchor = AnchorStyles.None;
					label.AutoSize = true;
					entry.tm.Controls.Add(label);
				}

				secondaryPanels.Add(entry);
			}

			return entry.tm;
		}

		/// <summary>
		/// Secondary counterpart of A(name): on the first show it builds five pages, a YD page
		/// using the log link followed by ZD, AE, BE and CE. It then hides the other secondaries
		/// and every primary, and returns true only when the panel has a tab control.
		/// </summary>
		public bool cli(string name)
		{
			bool shown = false;
			EE entry, other;
			DE primary;
			IEnumerator panels = secondaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					entry = (EE)panels.Current;

					if (entry.tl == name)
					{
						if (entry.tn != null)
						{
							shown = true;

							// tp null marks a panel whose tabs are not built.
							if (entry.tp == null)
							{
								entry.to = new YD(logLink, panelFactory, dataStore, userSession, "", name);
								entry.tn.TabPages.Add(entry.to.su);
								entry.tp = new ZD(serverLink, panelFactory, dataStore, userSession, "", name);
								entry.tn.SelectedIndexChanged += new EventHandler(entry.A);
								entry.tn.TabPages.Add(entry.tp.sw);
								entry.tr = new AE(serverLink, panelFactory, userSession, "", name);
								entry.tn.TabPages.Add(entry.tr.sy);
								entry.tq = new BE(serverLink, panelFactory, userSession, "", name);
								entry.tn.TabPages.Add(entry.tq.ta);
								entry.ts = new CE(serverLink, panelFactory, userSession, "", name);
								entry.tn.TabPages.Add(entry.ts.A);
							}

							entry.tm.Dock = DockStyle.Fill;
							entry.tm.Visible = true;
							entry.tm.Enabled = true;
							entry.tm.BringToFront();

							// Only the selected page is loaded with -6 on show; the CE page has no
							// load call.
							if (entry.tn.SelectedTab == entry.to.su)
							{
								entry.to.A(-6L);
							}

							if (entry.tn.SelectedTab == entry.tp.sw)
							{
								entry.tp.A(-6L);
							}

							if (entry.tn.SelectedTab == entry.tr.sy)
							{
								entry.tr.A(-6L);
							}

							if (entry.tn.SelectedTab == entry.tq.ta)
							{
								entry.tq.A(-6L);
							}
						}
					}
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			IEnumerator others = secondaryPanels.GetEnumerator();

			try
			{
				while (others.MoveNext())
				{
					other = (EE)others.Current;

					if (other.tl != name)
					{
						other.tm.Visible = false;
						other.tm.Enabled = false;
					}
				}
			}
			finally
			{
				IDisposable disposable = others as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			// Every primary is hidden, so only this secondary stays visible.
			IEnumerator primaries = primaryPanels.GetEnumerator();

			try
			{
				while (primaries.MoveNext())
				{
					primary = (DE)primaries.Current;
					primary.te.Visible = false;
					primary.te.Enabled = false;
				}
			}
			finally
			{
				IDisposable disposable = primaries as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (dockedPanel != null)
			{
				dockedPanel.Dock = DockStyle.None;
			}

			return shown;
		}

		/// <summary>
		/// Reloads whichever page is selected on the named secondary panel: YD, AE and BE through
		/// A(), ZD through B(). The loop stops at the first entry with the name.
		/// </summary>
		public void C(string name)
		{
			EE entry;
			IEnumerator panels = secondaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					entry = (EE)panels.Current;

					if (entry.tl == name)
					{
						if (entry.to != null)
						{
							if (entry.tn.SelectedTab == entry.to.su)
							{
								entry.to.A();
							}
						}

						if (entry.tp != null)
						{
							if (entry.tn.SelectedTab == entry.tp.sw)
							{
								entry.tp.B();
							}
						}

						if (entry.tr != null)
						{
							if (entry.tn.SelectedTab == entry.tr.sy)
							{
								entry.tr.A();
							}
						}

						if (entry.tq == null || entry.tn.SelectedTab != entry.tq.ta)
						{
							break;
						}

						entry.tq.A();
						break;
					}
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// Tears down every secondary entry: only its ZD view is disposed and taken off its page,
		/// tp is cleared, and the list is then emptied. The panel controls themselves are not
		/// disposed here.
		/// </summary>
		public void B()
		{
			EE entry;
			IEnumerator panels = secondaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					entry = (EE)panels.Current;

					if (entry.tp != null)
					{
						entry.tp.A();
					}

					entry.tp = null;
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			secondaryPanels.Clear();
		}

		/// <summary>
		/// Same teardown as B() for the one entry with this name. Removal is deferred past the loop
		/// because the list cannot change while it is being enumerated.
		/// </summary>
		public void D(string name)
		{
			EE removed = null;
			EE entry;
			IEnumerator panels = secondaryPanels.GetEnumerator();

			try
			{
				while (panels.MoveNext())
				{
					entry = (EE)panels.Current;

					if (entry.tl == name)
					{
						removed = entry;

						if (entry.tp != null)
						{
							entry.tp.A();
						}

						entry.tp = null;
					}
				}
			}
			finally
			{
				IDisposable disposable = panels as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (removed != null)
			{
				secondaryPanels.Remove(removed);
			}
		}

		/// <summary>
		/// Wraps an OF view that fills the tab page su, titled with a localized string; callers add
		/// su to a TabControl, and both A overloads forward to the view.
		/// </summary>
		public class YD
		{
			private OF view;
			public TabPage su = new TabPage();

			public YD(BC log, CD factory, D store, TD session, string primaryName, string secondaryName)
			{
				view = new OF(log, factory, store, session, primaryName, secondaryName);
				su.Controls.Add(view);
				view.Dock = DockStyle.Fill;
				su.Text = Localizer.GetString(IG.A(68127));
			}

			public void A(long position)
			{
				view.A(position);
			}

			public void A()
			{
				view.A();
			}
		}

		/// <summary>
		/// Wraps an MF view in the page sw: A(long) calls getMessages, B() calls refreshMessages
		/// and A() disposes the view.
		/// </summary>
		public class ZD
		{
			private MF view;
			public TabPage sw = new TabPage();

			public ZD(BB server, CD factory, D store, TD session, string primaryName, string secondaryName)
			{
				view = new MF(server, factory, store, session, primaryName, secondaryName);
				sw.Controls.Add(view);
				view.Dock = DockStyle.Fill;
				sw.Text = Localizer.GetString(IG.A(68174));
			}

			/// <summary>
			/// After this, view is null, so the wrapper must not be used again; B() and D(name)
			/// drop their reference to it right away.
			/// </summary>
			public void A()
			{
				view.Dispose();
				sw.Controls.Remove(view);
				view = null;
			}

			public void A(long position)
			{
				view.getMessages(position);
			}

			public void B()
			{
				view.refreshMessages();
			}
		}

		/// <summary>
		/// Wraps an HF view in the page sy; both A overloads forward to the view.
		/// </summary>
		public class AE
		{
			private HF view;
			public TabPage sy = new TabPage();

			public AE(BB server, CD factory, TD session, string primaryName, string secondaryName)
			{
				view = new HF(server, factory, session, primaryName, secondaryName);
				sy.Controls.Add(view);
				view.Dock = DockStyle.Fill;
				sy.Text = Localizer.GetString(IG.A(68217));
			}

			public void A(long position)
			{
				view.A(position);
			}

			public void A()
			{
				view.A();
			}
		}

		/// <summary>
		/// Wraps a VD view in the page ta; both A overloads forward to the view.
		/// </summary>
		public class BE
		{
			private VD view;
			public TabPage ta = new TabPage();

			public BE(BB server, CD factory, TD session, string primaryName, string secondaryName)
			{
				view = new VD(server, factory, session, primaryName, secondaryName);
				ta.Controls.Add(view);
				view.Dock = DockStyle.Fill;
				ta.Text = Localizer.GetString(IG.A(68266));
			}

			public void A(long position)
			{
				view.A(position);
			}

			public void A()
			{
				view.A();
			}
		}

		/// <summary>
		/// Wraps a JF view in the page A. It has no load or reload methods, so showing a panel or
		/// switching tabs never loads this page.
		/// </summary>
		public class CE
		{
			private JF view;
			public TabPage A = new TabPage();

			public CE(BB server, CD factory, TD session, string primaryName, string secondaryName)
			{
				view = new JF(server, factory, session, primaryName, secondaryName);
				this.A.Controls.Add(view);
				view.Dock = DockStyle.Fill;
				this.A.Text = Localizer.GetString(IG.A(68311));
			}
		}

		/// <summary>
		/// State of one primary panel: name td, control te, and tab control tf, which stays null
		/// when no marked tab control is found. It also holds four page wrappers that A(name)
		/// builds on the panel's first show.
		/// </summary>
		public class DE
		{
			public UserControl te;
			public TabControl tf;
			public ZD tg;
			public AE th;
			public BE ti;
			public CE tj;
			private bool lastTabVisited;
			public string td = "";

			public DE()
			{
			}

			/// <summary>
			/// SelectedIndexChanged handler hooked by FE.A(name): it loads the newly selected ZD,
			/// AE or BE page with -6, and choosing the CE page only sets the flag the first time.
			/// </summary>
			public void A(object sender, EventArgs e)
			{
				if (tf.SelectedTab == tg.sw)
				{
					tg.A(-6L);
					return;
				}

				if (tf.SelectedTab == th.sy)
				{
					th.A(-6L);
					return;
				}

				if (tf.SelectedTab == ti.ta)
				{
					ti.A(-6L);
					return;
				}

				if (tf.SelectedTab == tj.A && !lastTabVisited)
				{
					lastTabVisited = true;
				}
			}
		}

		/// <summary>
		/// State of one secondary panel with five page wrappers. tp marks whether the tabs are
		/// built, and teardown clears it.
		/// </summary>
		public class EE
		{
			public UserControl tm;
			public TabControl tn;
			public YD to;
			public ZD tp;
			public BE tq;
			public AE tr;
			public CE ts;
			private bool lastTabVisited;
			public string tl = "";

			public EE()
			{
			}

			/// <summary>
			/// The YD branch does not return, so control falls through to the other tests; they
			/// cannot match, because only one page is selected at a time.
			/// </summary>
			public void A(object sender, EventArgs e)
			{
				if (tn.SelectedTab == to.su)
				{
					to.A(-6L);
				}

				if (tn.SelectedTab == tp.sw)
				{
					tp.A(-6L);
					return;
				}

				if (tn.SelectedTab == tr.sy)
				{
					tr.A(-6L);
					return;
				}

				if (tn.SelectedTab == tq.ta)
				{
					tq.A(-6L);
					return;
				}

				if (tn.SelectedTab == ts.A && !lastTabVisited)
				{
					lastTabVisited = true;
				}
			}
		}
	}
}
