using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Windows.Forms;
using ManageableServicesConsole;

namespace ESB.Tests
{
    // The console on a repository folder of its own that the snap-in seeds, and the answers to its modal dialogs.
    public abstract class ConsoleTestBase : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "esb-console-" + Guid.NewGuid().ToString("N"));
        protected readonly LocalRepositorySnapIn snapIn;
        protected readonly RepositoryDataContext repository;
        protected readonly List<string> boxes = new List<string>(); // the captions of the modal dialogs answered
        private readonly TransactionScope noTransaction;

        protected ConsoleTestBase()
        {
            // Mono's help-page listener of a ServiceHost with an http base address leaves a TransactionScope open on the
            // thread that opened the host, and its Transaction.Current setter throws once the host completed it: the console
            // starts under a scope without a transaction, which fails the test if the console leaves a scope of its own open
            noTransaction = new TransactionScope(TransactionScopeOption.Suppress);
            System.AppDomain.CurrentDomain.SetData("DataDirectory", folder + Path.DirectorySeparatorChar); // the settings' repository: <DataDirectory>LocalRepository
            snapIn = new LocalRepositorySnapIn();
            repository = snapIn.Repository;
        }

        public void Dispose()
        {
            noTransaction.Dispose();
            Directory.Delete(folder, true);
        }

        // Runs an action of the console; each modal dialog it opens goes to the handler, else is answered with the button.
        protected T Answer<T>(DialogResult answer, Func<T> run, Func<Form, bool> handler = null)
        {
            HashSet<Form> handled = new HashSet<Form>(), custom = new HashSet<Form>();
            bool busy = false;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    if (busy) return;
                    busy = true;
                    foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                        if (form.Modal && !form.InvokeRequired)
                        {
                            // a box is answered on every tick until it closes: one answered before its loop began stays open
                            if (handled.Add(form))
                            {
                                boxes.Add(form.Text);
                                if (handler != null && handler(form))
                                    custom.Add(form);
                            }
                            if (!custom.Contains(form))
                                form.DialogResult = answer;
                        }
                    busy = false;
                };
                timer.Start();
                return run();
            }
        }
    }
}
