/*
 * Shows a borderless wait dialog while a request goes to a Windows service. A(Hashtable) keeps the
 * request, writes it to the shared D store and calls TMB.A with the service and 131.
 * PollTimer_Tick then reads the store for a reply and passes DialogResult.OK or Cancel to KGB.A.
 * A() returns that reply, or a BuildResponse status string after a failure or a cancel. Call the
 * constructor, then A(Hashtable), before reading A().
 */
using System;
using System.Collections;
using System.Drawing;
using System.ServiceProcess;
using System.Windows.Forms;

namespace A
{
    public class QF : Form
    {
        /// <summary>
        /// The catch sets this together with commandFailed, so the tick has to test commandFailed
        /// first.
        /// </summary>
        private bool commandSent;
        private D store;
        private bool commandFailed;
        private string result;
        private Hashtable request;
        private System.ComponentModel.IContainer components;
        private Button cancelButton;
        private Panel mainPanel;
        private Label messageLabel;
        private PictureBox waitPicture;
        private System.Windows.Forms.Timer pollTimer;

        public QF(string message, D settings)
        {
            InitializeComponent();
            IK.A(messageLabel, message);
            store = settings;
        }

        public string A()
        {
            return result;
        }

        public void A(Hashtable parameters)
        {
            ServiceController service = JUB.A(IG.A(78747));

            request = parameters;

            store.chy(IG.A(100440), D.B(parameters));

            // This uses the same key the tick later reads the reply from, and it runs before the
            // command goes out.
            store.A(IG.A(100467));

            try
            {
                TMB.A(service, 131);
                commandSent = true;
            }
            catch
            {
                // The failed call is not rethrown; PollTimer_Tick turns it into a failure reply
                // built by BuildResponse.
                commandFailed = true;
                commandSent = true;
            }
            YPB.A(pollTimer, 1000);
            DMB.A(pollTimer, true);

        }

        private void PollTimer_Tick(object sender, EventArgs args)
        {
            if (commandFailed)
            {
                result = BuildResponse(IG.A(100510));
                DMB.A(pollTimer, false);
                REB.A(waitPicture, false);
                KGB.A(this, DialogResult.Cancel);
            }
            else if (commandSent)
            {
                result = store.A(IG.A(100467), "");

                if (!HJ.A(result, ""))
                {
                    return;
                }

                Hashtable response = D.cia(result);

                // A matching field marks an interim reply: only the label text changes, with
                // HK.A(messageLabel) as the fallback, and polling continues.
                if (GH.A(D.C(response, IG.A(56989), ""), IG.A(71261)))
                {
                    IK.A(messageLabel, D.C(response, IG.A(55589), HK.A(messageLabel)));
                }
                else
                {
                    // A missing code defaults to -1, so only an explicit 0 gives OK; for example,
                    // 0 gives OK, while 2 or -1 give Cancel.
                    long resultCode = D.o(response, IG.A(79642), -1L);
                    if (resultCode == 0L)
                    {
                        DMB.A(pollTimer, false);
                        REB.A(waitPicture, false);
                        KGB.A(this, DialogResult.OK);
                    }
                    else
                    {
                        DMB.A(pollTimer, false);
                        REB.A(waitPicture, false);
                        KGB.A(this, DialogResult.Cancel);
                    }
                }
            }
            else
            {
                DMB.A(pollTimer, false);
            }
        }

        private void CancelButton_Click(object sender, EventArgs args)
        {
            DMB.A(pollTimer, false);
            // This stops polling and stores a cancel-status reply for A() to return.
            result = BuildResponse(IG.A(100551));
        }

        /// <summary>
        /// Five request fields are copied, one of them from a different key, with "" for any that
        /// are missing, then a fixed code and the given status are added.
        /// </summary>
        private string BuildResponse(string status)
        {
            Hashtable response = UJ.A();
            NJ.A(response, IG.A(68400), D.C(request, IG.A(68400), ""));
            NJ.A(response, IG.A(68354), D.C(request, IG.A(100572), ""));
            NJ.A(response, IG.A(100599), D.C(request, IG.A(100599), ""));
            NJ.A(response, IG.A(51682), D.C(request, IG.A(51682), ""));
            NJ.A(response, IG.A(58830), D.C(request, IG.A(58830), ""));
            NJ.A(response, IG.A(79642), IG.A(45242));
            NJ.A(response, IG.A(79669), status);
            return D.B(response);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                FI.A(this.components);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is in pixels: the label spans x 65 to 505, and the 24-wide button runs from 509
        /// to 533 inside the 547 by 69 panel, which AL.A also sets as the client size.
        /// </summary>
        private void InitializeComponent()
        {
         this.components = GQ.A();
         System.ComponentModel.ComponentResourceManager resources = JN.A(KN.A(typeof(QF).TypeHandle));
         this.pollTimer = RQB.A(this.components);
         this.waitPicture = IN.A();
         this.messageLabel = PL.A();
         this.cancelButton = NL.A();
         this.mainPanel = HN.A();
         GN.A(this.waitPicture);
         ML.B(this.mainPanel);
         ML.A(this);
         XPB.A(this.pollTimer, new EventHandler(this.PollTimer_Tick));
         EN.A(this.waitPicture, (Image) FN.A(resources, IG.A(100640)));
         IL.A(this.waitPicture, new Point(15, 14));
         IP.B(this.waitPicture, new Padding(4, 4, 4, 4));
         UK.B(this.waitPicture, IG.A(100673));
         HL.A(this.waitPicture, new Size(43, 39));
         CN.A(this.waitPicture, 0);
         BN.A(this.waitPicture, false);
         WP.A(this.messageLabel, XP.A(IG.A(61784), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0));
         IL.A(this.messageLabel, new Point(65, 14));
         IP.B(this.messageLabel, new Padding(4, 0, 4, 0));
         UK.B(this.messageLabel, IG.A(91567));
         HL.A(this.messageLabel, new Size(440, 39));
         GL.A(this.messageLabel, 1);
         IK.A(this.messageLabel, IG.A(2315));
         JDB.A(this.messageLabel, ContentAlignment.MiddleLeft);
         ZM.A(this.cancelButton, YX.A());
         LUB.A(this.cancelButton, ImageLayout.Zoom);
         JL.A(this.cancelButton, DialogResult.Cancel);
         ZJB.A(YJB.A(this.cancelButton), 0);
         VJB.A(this.cancelButton, FlatStyle.Flat);
         UJB.A(this.cancelButton, (Image) FN.A(resources, IG.A(100694)));
         IL.A(this.cancelButton, new Point(509, 10));
         IP.B(this.cancelButton, new Padding(0));
         UK.B(this.cancelButton, IG.A(2968));
         HL.A(this.cancelButton, new Size(24, 22));
         GL.A(this.cancelButton, 2);
         KUB.A(this.cancelButton, TextImageRelation.ImageBeforeText);
         FL.A(this.cancelButton, false);
         KL.A(this.cancelButton, new EventHandler(this.CancelButton_Click));
         CT.B(this.mainPanel, BorderStyle.FixedSingle);
         YK.A(ZK.B(this.mainPanel), this.messageLabel);
         YK.A(ZK.B(this.mainPanel), this.cancelButton);
         YK.A(ZK.B(this.mainPanel), this.waitPicture);
         YM.A(this.mainPanel, DockStyle.Fill);
         IL.A(this.mainPanel, new Point(0, 0));
         IP.B(this.mainPanel, new Padding(4, 4, 4, 4));
         UK.B(this.mainPanel, IG.A(2915));
         HL.A(this.mainPanel, new Size(547, 69));
         GL.A(this.mainPanel, 3);
         DL.A(this, new SizeF(8f, 16f));
         CL.A(this, AutoScaleMode.Font);
         ZM.A(this, AN.A());
         AL.A(this, new Size(547, 69));
         YK.A(ZK.A(this), this.mainPanel);
         XK.A(this, FormBorderStyle.None);
         RX.A(this, new Padding(4, 4, 4, 4));
         UK.A(this, IG.A(100729));
         PR.A(this, false);
         SK.A(this, FormStartPosition.CenterParent);
         IK.A(this, IG.A(100762));
         XM.A(this.waitPicture);
         PK.B(this.mainPanel, false);
         PK.A(this, false);
        }
    }
}
