/*
 * Main runs GG.cie, NRB.A and MRB.A(false) in that order, then creates MyApplication and passes it
 * to LRB.A with the command-line arguments.
 */
namespace A {
    sealed class Program {
        public Program() {
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [System.STAThread]
        private static void Main(string[] args) {
            try {
                GG.cie();
                NRB.A();
                MRB.A(false);
                MyApplication application = new MyApplication();
                LRB.A(application, args);
            }
            catch (System.Exception ex) {
                System.Windows.Forms.DialogResult result = Q.A(default(System.Windows.Forms.IWin32Window), AI.A(ex), IG.A(58262), OG.A(ex));
            }
        }
    }
}
