/*
 * Wraps the WinForms message boxes and the open, save and folder dialogs behind one-call helpers
 * that return the user's choice. Most dialog helpers marshal the dialog onto a control's thread
 * through Control.Invoke. They gather the results in locals captured by a lambda and copy those
 * into out parameters once Invoke returns. Each dialog is created, optionally configured by a
 * caller delegate, shown modally and disposed within the call. One OpenFileDialog overload takes
 * no control and shows the dialog on the calling thread.
 */
using System;
using System.Windows.Forms;

namespace SysaLix.Briterio.WindowsForms
{
    public static class DialogHelper
    {
        /// <summary>
        /// Returns true only when OK is pressed; Cancel or closing the box gives false.
        /// </summary>
        public static bool Confirm(string msg, string title = "确认")
        {
            return MessageBox.Show(msg, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }

        public static void Information(string msg, string title = "提示")
        {
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void Alert(string msg, string title = "注意")
        {
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void Error(string msg, string title = "错误")
        {
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Runs the action on the control's thread and waits for it, but returns without running
        /// anything when the action is null, the control has no window handle yet, or the control
        /// is disposed.
        /// </summary>
        public static void Invoke(this Control ctrl, Action action)
        {
            if (null == action) return;
            if (false == ctrl.IsHandleCreated) return;
            if (ctrl.IsDisposed) return;
            // The cast to Delegate selects Control's own Invoke rather than this extension, so the
            // call does not recurse.
            ctrl.Invoke((Delegate)action);
        }

        public static bool SaveFileDialog(this Control ctrl, out string outputFileName, Action<SaveFileDialog> config = null)
        {
            // Forwards to the fuller overload below and discards its filter index.
            return SaveFileDialog(ctrl, out outputFileName, config, out int _);
        }

        public static void SaveFileDialog(this Control ctrl, Action<SaveFileDialog> action, Action<SaveFileDialog> config = null)
        {
            // Invoke blocks until the dialog closes; action runs only after OK and inside the
            // using block, so it can still read any property of the dialog.
            ctrl.Invoke(new Action(() =>
            {
                using (var d = new SaveFileDialog())
                {
                    config?.Invoke(d);
                    if(d.ShowDialog()!= DialogResult.OK) return;
                    action?.Invoke(d);
                }
            }));
        }

        public static bool SaveFileDialog(this Control ctrl, out string outputFileName, Action<SaveFileDialog> config, out int filterIndex)
        {
            // Out parameters cannot be used inside a lambda, so captured locals carry the results
            // out; on Cancel they keep false, null and 0.
            var success = false;
            string fileName = null;
            int fIndex = 0;
            ctrl.Invoke(new Action(() =>
            {
                using (var d = new SaveFileDialog())
                {
                    config?.Invoke(d);
                    if (d.ShowDialog() != DialogResult.OK) return;
                    fileName = d.FileName;
                    // FilterIndex is one-based, so choosing the first filter in the list gives 1.
                    fIndex = d.FilterIndex;
                    success = true;
                }
            }));
            outputFileName = fileName;
            filterIndex = fIndex;
            return success;
        }

        public static bool OpenFileDialog(this Control ctrl, out string outputFileName, Action<OpenFileDialog> config = null)
        {
            bool success = false;
            string fileName = null;
            ctrl.Invoke(new Action(() =>
            {
                using (var d = new OpenFileDialog())
                {
                    config?.Invoke(d);
                    if (d.ShowDialog() != DialogResult.OK) return;
                    fileName = d.FileName;
                    success = true;
                }
            }));
            outputFileName = fileName;
            return success;
        }

        public static bool OpenFileDialog(this Control ctrl, string initDir, out string outputFileName, Action<OpenFileDialog> config = null)
        {
            bool success = false;
            string fileName = null;
            ctrl.Invoke(new Action(() =>
            {
                using (var d = new OpenFileDialog())
                {
                    // Set before config runs, so the caller's delegate can still override it.
                    d.InitialDirectory = initDir;
                    config?.Invoke(d);
                    if (d.ShowDialog() != DialogResult.OK) return;
                    fileName = d.FileName;
                    success = true;
                }
            }));
            outputFileName = fileName;
            return success;
        }

        /// <summary>
        /// Unlike the control overloads, this one shows the dialog on whichever thread calls it,
        /// with no marshalling.
        /// </summary>
        public static bool OpenFileDialog(out string outputFileName, Action<OpenFileDialog> config = null)
        {
            using (var d = new OpenFileDialog())
            {
                config?.Invoke(d);
                if (d.ShowDialog() == DialogResult.OK)
                {
                    outputFileName = d.FileName;
                    return true;
                }
            }
            outputFileName = null;
            return false;
        }


        public static bool SelectFolderDialog(this Control ctrl, out string selectedPath, Action<FolderBrowserDialog> config = null)
        {
            bool success = false;
            string fileName = null;
            ctrl.Invoke(new Action(() =>
            {
                using (var d = new FolderBrowserDialog())
                {
                    config?.Invoke(d);
                    if (d.ShowDialog() != DialogResult.OK) return;
                    fileName = d.SelectedPath;
                    success = true;
                }
            }));
            selectedPath = fileName;
            return success;
        }

        public static bool SelectFolderDialog(this Control ctrl, string initPath, out string selectedPath, Action<FolderBrowserDialog> config = null)
        {
            bool success = false;
            string fileName = null;
            ctrl.Invoke(new Action(() =>
            {
                using (var d = new FolderBrowserDialog())
                {
                    // Set before config runs, so a SelectedPath set by config takes precedence.
                    d.SelectedPath = initPath;
                    config?.Invoke(d);
                    if (d.ShowDialog() != DialogResult.OK) return;
                    fileName = d.SelectedPath;
                    success = true;
                }
            }));
            selectedPath = fileName;
            return success;
        }
    }
}
