/*
 * Defines the Windows Forms windows: the main form, which is reached through IForm, and a modal
 * dialog that shows an exception's full text.
 */
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Forms;

public interface IForm
{
    Form ToForm();
}

public class FrmMain : Form, IForm
{
    /// <summary>
    /// The test that opens the main window checks this exact title.
    /// </summary>
    public FrmMain() => Text = "Remote Desktop Manager";

    Form IForm.ToForm() => this;
}

public class FrmErrorMessage : Form
{
    public const string DefaultTitle = "Remote Desktop Manager";

    /// <summary>
    /// ShowDialog blocks until the user closes the dialog, and the using then disposes it.
    /// Exception.ToString puts the type, message and stack trace into a read-only box that scrolls
    /// and fills the window.
    /// </summary>
    public static void ShowErrorMessage(UIEngine engine, Exception exception, string title)
    {
        using var form = new FrmErrorMessage { Text = title };
        form.Controls.Add(new TextBox { Text = exception.ToString(), ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill });
        form.ShowDialog();
    }
}
