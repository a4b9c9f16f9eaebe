/*
 * Shows the wait cursor on a control for the lifetime of a using block.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SMI2
{
    public class WaitCursor : IDisposable
    {
        private Control form;
        private Cursor prev;
        private static bool isCreated;
        private bool created;
       
        public WaitCursor(Control form)
        {
            // The static flag makes an instance created while another is active inert. Its Dispose
            // changes nothing, so only the outer one restores the cursor.
            if (isCreated) return;
            isCreated = true;
            created = true;
            this.form = form;
            this.prev = form.Cursor;
            this.form.Cursor = Cursors.Wait;
        }

        public void Dispose()
        {
            if (created)
            {
                this.form.Cursor = this.prev;
                isCreated = false;
            }
            GC.SuppressFinalize(this);
        }
    }
}
