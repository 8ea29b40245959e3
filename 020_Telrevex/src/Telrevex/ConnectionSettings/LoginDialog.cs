using System.Windows.Forms;

namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// Modal dialog asking for the proxy user name and password.
    /// </summary>
    public static class LoginDialog
    {
        public static LoginInfo GetLoginInfo(string title, string heading, string userLabel, string passwordLabel,
            string savePasswordLabel, string okText, string cancelText)
        {
            using (Form form = new Form { Text = title, Width = 360, Height = 230, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, MaximizeBox = false, MinimizeBox = false })
            {
                Label head = new Label { Text = heading, Left = 10, Top = 10, Width = 320 };
                Label userL = new Label { Text = userLabel, Left = 10, Top = 40, Width = 100 };
                TextBox user = new TextBox { Left = 120, Top = 38, Width = 210 };
                Label passL = new Label { Text = passwordLabel, Left = 10, Top = 72, Width = 100 };
                TextBox pass = new TextBox { Left = 120, Top = 70, Width = 210, UseSystemPasswordChar = true };
                CheckBox save = new CheckBox { Text = savePasswordLabel, Left = 120, Top = 100, Width = 210 };
                Button ok = new Button { Text = okText, Left = 160, Top = 140, DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = cancelText, Left = 250, Top = 140, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { head, userL, user, passL, pass, save, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                bool accepted = form.ShowDialog() == DialogResult.OK;
                return new LoginInfo { UserCanceled = !accepted, UserName = user.Text, Password = pass.Text, SavePassword = save.Checked };
            }
        }
    }
}
