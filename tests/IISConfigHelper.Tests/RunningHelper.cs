using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The program runs on its own UI thread; one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IISConfigHelper.Tests
{
    /// <summary>
    /// Starts IISConfigHelper.exe's entry point on a UI thread of its own and runs test steps on
    /// that thread, as a user's clicks would; disposing closes the main window.
    /// </summary>
    internal sealed class RunningHelper : IDisposable
    {
        private readonly Thread _ui;
        private Exception _error;

        public RunningHelper()
        {
            Form before = Program.MainForm;
            _ui = new Thread(() =>
            {
                try { typeof(MainForm).Assembly.EntryPoint.Invoke(null, null); }
                catch (TargetInvocationException e) { _error = e.InnerException; }
            }) { IsBackground = true };
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            Until(() => _error != null || (Program.MainForm != before && Program.MainForm.IsHandleCreated));
            if (_error != null)
                throw new InvalidOperationException("the window did not open (WinForms under Mono needs a display: xvfb-run)", _error);
            Form = (MainForm)Program.MainForm;
            // Loaded: the last step of loading starts the process scan, which colours its branch.
            Until(() => Run(() => Form.treeView.Nodes.Count == 4 && !Form.treeView.Nodes[3].ForeColor.IsEmpty));
        }

        public MainForm Form { get; }

        public T Run<T>(Func<T> step) => (T)Form.Invoke(step);

        public static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Form.Invoke(new Action(Form.Close));
            _ui.Join(10000);
        }
    }
}
