/*
 * Sets up a single-instance Windows Forms application whose main form is an XE, and sends the
 * arguments of later launches to that form. The constructor sets instance, style and shutdown
 * options and passes a next-instance handler to ORB.A. OnCreateMainForm builds the form, and
 * OnNextInstanceStarted copies the new launch's arguments and passes them, with the form, to
 * UIB.B. Each step catches its exceptions and hands them to Q.A instead of rethrowing.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows.Forms;

namespace A {
    using Microsoft.VisualBasic;
    using System;
    
    
    internal class MyApplication : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase {
        public MyApplication() {
            try {
                // With single-instance mode on, a second launch raises the next-instance event in
                // the first process instead of opening its own form.
                this.IsSingleInstance = true;
                this.EnableVisualStyles = true;
                this.ShutdownStyle = Microsoft.VisualBasic.ApplicationServices.ShutdownMode.AfterMainFormCloses;
                ORB.A(this, new Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventHandler(this.OnNextInstanceStarted));
            }
            catch (System.Exception ex) {
                System.Windows.Forms.DialogResult result = Q.A(default(System.Windows.Forms.IWin32Window), AI.A(ex), IG.A(58262), OG.A(ex));
            }
        }

        protected override void OnCreateMainForm() {
            try {
                this.MainForm = new XE();
            }
            catch (System.Exception ex) {
                System.Windows.Forms.DialogResult result = Q.A(default(System.Windows.Forms.IWin32Window), AI.A(ex), IG.A(58262), OG.A(ex));
            }
        }

        protected  void OnNextInstanceStarted(object sender, Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs e) {
            try {
                string[] argSs = new string[WRB.A(VRB.A(e))];
                URB.A(VRB.A(e), argSs, 0);
                object[] argArgs1 = new object[] {
                        this.MainForm,
                        argSs};
                // The delegate's target is MainForm cast to XE, the same instance that
                // OnCreateMainForm stores.
                object invokeResult = UIB.B(this.MainForm, new XE.ArgumentsCallback(((XE)(this.MainForm)).ProcessArguments), argArgs1);
            }
            catch (System.Exception ex) {
                System.Windows.Forms.DialogResult result = Q.A(default(System.Windows.Forms.IWin32Window), AI.A(ex), IG.A(89114), OG.A(ex));
            }
        }
    }
}
