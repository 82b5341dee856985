using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Db.Model.Ceg;
using Db.Utils;
using LinqToDB;

namespace Bridario.Tests
{
    /// <summary>Steps the tests share: the payroll program's part of a job call and a user's Hungarian settings.</summary>
    public static class TestSupport
    {
        /// <summary>Does the payroll program's part: the parameters XML under a new Id in Queue_Paramters
        /// (Connection.LinqCon), the Id to the job.</summary>
        public static T Call<T>(Func<string, T> job, string xml = "<XML></XML>")
        {
            var id = Guid.NewGuid();
            Connection.LinqCon.Insert(new QueueParamter { Id = id, Paramter = xml });
            return job(id.ToString());
        }

        /// <summary>Runs the call as a user with Hungarian settings would (decimal comma).</summary>
        public static T Hungarian<T>(Func<T> call)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            try { return call(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }
    }

    /// <summary>Answers this thread's dialogs in turn as a user would: a file dialog gets the path typed and
    /// Open/Save (null: Cancel), the folder dialog the folder clicked in its tree and OK; a message box is read and closed,
    /// any other window closed, so a test cannot hang. Dialogs need an X display: the README's command runs the tests under xvfb-run.</summary>
    public sealed class User : IDisposable
    {
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>The message boxes' texts.</summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>What each other window showed when it was closed: its title, then its grids' rows ("a;b;c").</summary>
        public readonly List<string> Closed = new List<string>();

        public User(params string[] answers)
        {
            // Mono's file dialog falls back to the Desktop when its last folder is gone, and stops on a missing one.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            var paths = new Queue<string>(answers);
            Form last = null;
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != last && !f.InvokeRequired);
                if (form == null) return;
                last = form;
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null) { Messages.Add((string)text.GetValue(form)); form.Close(); return; }
                string path = paths.Count > 0 ? paths.Dequeue() : null;
                try
                {
                    var tree = form.Controls.OfType<TreeView>().FirstOrDefault();
                    if (path != null && tree != null)
                    {
                        TreeNode n = tree.Nodes[0].Nodes.Cast<TreeNode>().First(x => x.Text == "My Computer");
                        foreach (string part in ("/" + path).Split('/').Skip(1))
                        {
                            n.Expand();
                            n = n.Nodes.Cast<TreeNode>().First(x => part == "" ? "/".Equals(x.Tag) : x.Text == part);
                        }
                        tree.SelectedNode = n;
                    }
                    else if (path != null) form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                    form.Controls.OfType<Button>().First(b => path == null ? b.Text == "Cancel" : b.Text == "Open" || b.Text == "Save" || b.Text == "OK").PerformClick();
                }
                catch
                {
                    Closed.Add(string.Join("\n", new[] { form.Text }.Concat(form.Controls.OfType<DataGridView>().SelectMany(g => g.Rows.Cast<DataGridViewRow>())
                        .Select(r => string.Join(";", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))))));
                    form.Close();
                }
            };
            timer.Start();
        }

        public void Dispose() => timer.Dispose();
    }
}
