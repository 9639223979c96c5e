/*
 * Wraps WinForms message boxes and file and folder pickers in static helpers. Each message-box
 * method shows its own fixed caption and icon, and the confirmations report or act on whether OK
 * was pressed. Most pickers are extensions on a Control: they build the dialog inside a delegate
 * passed to the control's Invoke, let an optional config callback adjust it, and copy the chosen
 * path out after Invoke returns. The value-returning pickers give false and a null path when the
 * user does not press OK, and every dialog is disposed before its method returns.
 */
using System;
using System.Windows.Forms;
using SysaLix.Service;

namespace SysaLix.Service.WindowsForms
{
    internal static class DialogHelper
    {
        /// <summary>
        /// 确定对话框.
        /// <para>如您主行指定 action，提示对话框显示后，如用户按下“确定”按钮，则执行 action.</para>
        /// </summary>
        /// <param name="msg">提示.</param>
        /// <param name="action">指定用户按下“确定”后执行的代码.</param>
        public static void Confirm(string msg, System.Action action)
        {
            // Any result other than OK, including closing the box, returns without running action.
            if (System.Windows.Forms.MessageBox.Show(msg, "确认", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // A null action is accepted, in which case the box only asks and nothing follows.
            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// 显示确定提示框.
        /// </summary>
        /// <returns>如果选择确定返回true,否则返回false.</returns>
        public static bool Confirm(string msg)
        {
            return System.Windows.Forms.MessageBox.Show(msg, "确认", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// 显示提示.
        /// </summary>
        /// <param name="msg">提示.</param>
        public static void Information(string msg)
        {
            System.Windows.Forms.MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }


        /// <summary>
        /// 显示提示.
        /// </summary>
        /// <param name="msg">提示.</param>
        public static void Alert(string msg)
        {
            System.Windows.Forms.MessageBox.Show(msg, "注意", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }


        /// <summary>
        /// 显示错误信息.
        /// </summary>
        /// <param name="msg">提示.</param>
        public static void Error(string msg)
        {
            System.Windows.Forms.MessageBox.Show(msg, "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        /// <summary>
        /// Runs action on the control's UI thread and waits for it to finish. It does nothing when
        /// action is null, the control has no window handle yet, or the control is disposed.
        /// </summary>
        public static void Invoke(this System.Windows.Forms.Control ctrl, System.Action action)
        {
            if (action == null) return;
            if (!ctrl.IsHandleCreated || ctrl.IsDisposed) return;
            // This binds to the instance method Control.Invoke(Delegate), not back to this
            // extension, because an applicable instance method takes precedence over an extension
            // method.
            ctrl.Invoke(action);
        }

        public static bool SaveFileDialog(this System.Windows.Forms.Control ctrl, out string outputFileName, Action<SaveFileDialog> config = null)
        {
            // Forwards to the overload that also reports the filter index, and discards that
            // index.
            return SaveFileDialog(ctrl, out outputFileName, config, out _);
        }

        public static void SaveFileDialog(this System.Windows.Forms.Control ctrl, Action<SaveFileDialog> action, Action<SaveFileDialog> config = null)
        {
            // The dialog is created and shown through the control's Invoke. Action receives the
            // dialog after OK while it is still undisposed, so it can read FileName or
            // FilterIndex. On cancel, nothing runs after the dialog closes.
            ctrl.Invoke(new Action(() =>
            {
                using (System.Windows.Forms.SaveFileDialog d = new System.Windows.Forms.SaveFileDialog())
                {
                    config?.Invoke(d);
                    if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    action?.Invoke(d);
                }
            }));
        }

        public static bool SaveFileDialog(this System.Windows.Forms.Control ctrl, out string outputFileName, Action<SaveFileDialog> config, out int filterIndex)
        {
            // A lambda cannot assign out parameters, so results go into captured locals first.
            // Control.Invoke blocks until the delegate returns, so the locals are final when they
            // are copied out below. As in the other pickers, this call binds to the instance
            // Invoke, so the handle and disposal checks in the extension above are not applied.
            bool success = false;
            string fileName = null;
            int fIndex = 0;
            ctrl.Invoke(new Action(() =>
            {
                using (System.Windows.Forms.SaveFileDialog d = new System.Windows.Forms.SaveFileDialog())
                {
                    config?.Invoke(d);
                    if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    fileName = d.FileName;
                    // FilterIndex is one-based. With the filter "Text|*.txt|All|*.*" and the
                    // second pair chosen, filterIndex is 2. On cancel it stays 0.
                    fIndex = d.FilterIndex;
                    success = true;
                }
            }));
            outputFileName = fileName;
            filterIndex = fIndex;
            return success;
        }

        public static bool OpenFileDialog(this System.Windows.Forms.Control ctrl, out string outputFileName, Action<OpenFileDialog> config = null)
        {
            bool success = false;
            string fileName = null;
            ctrl.Invoke(new Action(() =>
            {
                using (System.Windows.Forms.OpenFileDialog d = new System.Windows.Forms.OpenFileDialog())
                {
                    config?.Invoke(d);
                    if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    fileName = d.FileName;
                    success = true;
                }
            }));
            outputFileName = fileName;
            return success;
        }

        public static bool OpenFileDialog(this System.Windows.Forms.Control ctrl, string initDir, out string outputFileName, Action<OpenFileDialog> config = null)
        {
            bool success = false;
            string fileName = null;
            ctrl.Invoke(new Action(() =>
            {
                using (System.Windows.Forms.OpenFileDialog d = new System.Windows.Forms.OpenFileDialog())
                {
                    // The initial directory is set before config runs, so config can still replace
                    // it.
                    d.InitialDirectory = initDir;
                    config?.Invoke(d);
                    if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    fileName = d.FileName;
                    success = true;
                }
            }));
            outputFileName = fileName;
            return success;
        }

        /// <summary>
        /// There is no control or Invoke here, so the dialog is shown on whichever thread calls
        /// this method.
        /// </summary>
        public static bool OpenFileDialog(out string outputFileName, Action<OpenFileDialog> config = null)
        {
            using (System.Windows.Forms.OpenFileDialog d = new System.Windows.Forms.OpenFileDialog())
            {
                config?.Invoke(d);
                if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    outputFileName = d.FileName;
                    return true;
                }
            }
            // Reached for every non-OK result, after the dialog has been disposed.
            outputFileName = null;
            return false;
        }

        public static bool SelectFolderDialog(this System.Windows.Forms.Control ctrl, out string selectedPath, Action<FolderBrowserDialog> config = null)
        {
            bool success = false;
            string fileName = null;
            ctrl.Invoke(new Action(() =>
            {
                using (System.Windows.Forms.FolderBrowserDialog d = new System.Windows.Forms.FolderBrowserDialog())
                {
                    config?.Invoke(d);
                    if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    fileName = d.SelectedPath;
                    success = true;
                }
            }));
            selectedPath = fileName;
            return success;
        }

        public static bool SelectFolderDialog(this System.Windows.Forms.Control ctrl, string initPath, out string selectedPath, Action<FolderBrowserDialog> config = null)
        {
            bool success = false;
            string fileName = null;
            ctrl.Invoke(new Action(() =>
            {
                using (System.Windows.Forms.FolderBrowserDialog d = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // Seeds the folder shown first. Config runs afterwards and may override it,
                    // and the final SelectedPath is read only after OK.
                    d.SelectedPath = initPath;
                    config?.Invoke(d);
                    if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    fileName = d.SelectedPath;
                    success = true;
                }
            }));
            selectedPath = fileName;
            return success;
        }
    }
}
