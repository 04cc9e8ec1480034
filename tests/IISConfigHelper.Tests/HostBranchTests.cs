using System.Windows.Forms;
using Xunit;

namespace IISConfigHelper.Tests
{
    /// <summary>
    /// The parts of the COM+, service and process branches that run here. The COM+ catalog
    /// and the service manager are not in Mono.
    /// </summary>
    public class HostBranchTests
    {
        [Fact]
        public void ManagedPECheck_TellsManagedFromNative()
        {
            Assert.True(DotnetManaged.IsManagedFromPE(typeof(MainForm).Assembly.Location));
            Assert.False(DotnetManaged.IsManagedFromPE(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "native", "CodeCoverage.exe")));
        }

        [Fact]
        public void ProcessScan_RunsToTheEnd()
        {
            using (var helper = new RunningHelper())
            {
                TreeNode node = helper.Run(() => helper.Form.treeView.Nodes[3]);
                // The scan colours the branch and shows its progress in the text; the title comes
                // back when it ends.
                RunningHelper.Until(() => helper.Run(() => !node.ForeColor.IsEmpty && node.Text == "Running .NET Process"));
                helper.Run(() =>
                {
                    foreach (TreeNode process in node.Nodes)
                    {
                        var entry = (AppPoolItemEntry)process.Tag;
                        Assert.Equal(AppType.EXE, entry.AppType);
                        Assert.True(File.Exists(entry.FilePath));
                    }
                    return 0;
                });
            }
        }
    }
}
