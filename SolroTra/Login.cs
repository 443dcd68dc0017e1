/*
 * Modal dialog that asks for the server, database, user name and password. It stores the first
 * three under the current user's registry key and pre-fills them next time. Run shows the dialog
 * and reports OK or Cancel. OK rejects the sa account, builds a SQL Server connection string and
 * tests it. It then looks up the user and saves the three entries. Only when a user id is found
 * does it write the connection, database, server and id into LibTools. Every other outcome shows a
 * message and closes with Abort, so Run reports neither flag.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using SolroTra.Library;
using SolroTra.Shared;

namespace SolroTra
{
    /// <summary>
    /// The Log In dialog: asks for the server, database, user name and password, checks them
    /// against the ledger and leaves the connection in LibTools.
    /// </summary>
    public class Login : Form
    {
        #region Constants
        private const string REGISTRY_SUBKEY = "eXcellent";
        private const string REGISTRY_SERVER = "Server";
        private const string REGISTRY_DATABASE = "Database";
        private const string REGISTRY_USER_NAME = "UserName";
        private const string SA_USER = "sa";
        /// <summary>
        /// The SQL Server error number for a failed login, used to tell a rejected password from
        /// other connection failures.
        /// </summary>
        private const int LOGIN_FAILED = 18456;
        #endregion

        #region Fields
        private readonly TextBox _serverTextBox = new TextBox();
        private readonly TextBox _databaseTextBox = new TextBox();
        private readonly TextBox _userNameTextBox = new TextBox();
        private readonly TextBox _passwordTextBox = new TextBox();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();
        #endregion

        #region Constructor
        /// <summary>
        /// Private: the dialog is created only through Run.
        /// </summary>
        private Login()
        {
            Text = SharedTools.AppName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(340, 170);
            // The last argument is the row, placed 30 pixels below the previous one. For example,
            // row 2 puts its box at y 72.
            AddField("Server", "serverTextBox", _serverTextBox, 0);
            AddField("Database", "databaseTextBox", _databaseTextBox, 1);
            AddField("User name", "userNameTextBox", _userNameTextBox, 2);
            AddField("Password", "passwordTextBox", _passwordTextBox, 3);
            _passwordTextBox.UseSystemPasswordChar = true;
            AddButton(_okButton, "okButton", "OK", 160);
            AddButton(_cancelButton, "cancelButton", "Cancel", 250);
            // Cancel closes the dialog through DialogResult with no handler, while OK runs
            // OkButton_Click, which sets the result itself.
            _cancelButton.DialogResult = DialogResult.Cancel;
            _okButton.Click += OkButton_Click;
            AcceptButton = _okButton;
            CancelButton = _cancelButton;

            // An entry missing from the registry falls back to an empty string.
            _serverTextBox.Text = Remembered(REGISTRY_SERVER);
            _databaseTextBox.Text = Remembered(REGISTRY_DATABASE);
            _userNameTextBox.Text = Remembered(REGISTRY_USER_NAME);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shows the dialog. OK that connects sets connectionWasMade; Cancel sets connectionWasCanceled;
        /// a refused try closes the dialog with neither.
        /// </summary>
        public static void Run(ref bool connectionWasMade, ref bool connectionWasCanceled)
        {
            using (var login = new Login())
            {
                DialogResult result = login.ShowDialog();
                // Any other result, such as Abort after a refused try, leaves both flags false.
                connectionWasMade = result == DialogResult.OK;
                connectionWasCanceled = result == DialogResult.Cancel;
            }
        }
        #endregion

        #region Private Methods
        private void AddField(string caption, string name, TextBox textBox, int line)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(12, 15 + line * 30), AutoSize = true });
            textBox.Name = name;
            textBox.Location = new Point(100, 12 + line * 30);
            textBox.Width = 228;
            Controls.Add(textBox);
        }

        private void AddButton(Button button, string name, string text, int left)
        {
            button.Name = name;
            button.Text = text;
            button.Location = new Point(left, 134);
            Controls.Add(button);
        }

        private static string Remembered(string entryName)
        {
            return MivirixRegistry.GetStringValue(REGISTRY_SUBKEY, entryName, string.Empty, MivirixRegistry.Key.HKEY_CURRENT_USER);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string server = _serverTextBox.Text.Trim();
            string database = _databaseTextBox.Text.Trim();
            string userName = _userNameTextBox.Text.Trim();
            // The check ignores case, so SA or Sa is also refused; returning here leaves the
            // dialog open for another try.
            if (string.Equals(userName, SA_USER, StringComparison.OrdinalIgnoreCase))
            {
                SharedTools.ShowMsg(Resources.Login_SAUser);
                return;
            }
            // The password is used exactly as typed, without trimming; the builder quotes any
            // value that contains separators such as semicolons.
            var connStr = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                UserID = userName,
                Password = _passwordTextBox.Text
            }.ConnectionString;

            // a refused try closes the dialog too: the session counts the tries
            DialogResult result = DialogResult.Abort;
            try
            {
                ExcelGetUserBOC.TestConnection(connStr);
                ExcelGetUserBOC users;
                // The connection is disposed right after the lookup, while the returned collection
                // is kept.
                using (var conn = new SqlConnection(connStr))
                {
                    users = ExcelGetUserBOC.GetBOC(userName, conn);
                }
                // The entries are saved before the user check, so they are remembered even when
                // the lookup then finds no id.
                MivirixRegistry.SetStringValue(MivirixRegistry.Key.HKEY_CURRENT_USER, REGISTRY_SUBKEY, REGISTRY_SERVER, server);
                MivirixRegistry.SetStringValue(MivirixRegistry.Key.HKEY_CURRENT_USER, REGISTRY_SUBKEY, REGISTRY_DATABASE, database);
                MivirixRegistry.SetStringValue(MivirixRegistry.Key.HKEY_CURRENT_USER, REGISTRY_SUBKEY, REGISTRY_USER_NAME, userName);
                // An empty result and a row with a null userid both count as an unknown user, and
                // LibTools is left unchanged.
                if (users.Count == 0 || users[0].userid == null)
                {
                    SharedTools.ShowMsg(string.Format(Resources.Login_InvalidUser, userName));
                }
                else
                {
                    LibTools.ConnStr = connStr;
                    LibTools.Database = database;
                    LibTools.ServerName = server;
                    LibTools.UserID = users[0].userid.Value;
                    result = DialogResult.OK;
                }
            }
            catch (SqlException ex) when (ex.Number == LOGIN_FAILED)
            {
                SharedTools.ShowMsg(Resources.Login_InvalidPassword);
            }
            catch (SqlException)
            {
                SharedTools.ShowMsg(string.Format(Resources.Login_ConnectionFailed, server));
            }
            catch (Exception ex)
            {
                // Any other failure shows its innermost exception message.
                SharedTools.ShowMsg(string.Format(Resources.Login_Error, ex.GetInnerMostExceptionMessage()));
            }
            // Setting DialogResult closes the modal form, with OK only on success and Abort for
            // every other outcome that reaches this line.
            DialogResult = result;
        }
        #endregion
    }
}
