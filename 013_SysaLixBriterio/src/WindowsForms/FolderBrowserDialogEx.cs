/*
 * A CommonDialog that shows nothing: Reset does nothing and RunDialog just returns true.
 */
using System.Windows.Forms;
namespace SysaLix.Briterio.WindowsForms
{
    internal class FolderBrowserDialogEx : CommonDialog
    {
        #region Overrides of CommonDialog
        public override void Reset() { }

        protected override bool RunDialog(nint hwndOwner) => true;
        #endregion
    }
}
