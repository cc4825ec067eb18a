/*
 * Two-stage login. Enter serves the edit box, the button and barcode scans alike: the first stage
 * resolves a user, the second takes a password. A non-null _user or _userName switches to the
 * password stage. _userName is set only under forced server authorization, where both values are
 * stored on AuthorizationService unchecked and the form closes. Otherwise the user is looked up
 * locally by id, then by name. The user logs in at once if the empty password passes, or else must
 * give a password that passes CheckPassword.
 */
using Alnotor.CompactForms;
using Alnotor.Infrastructure;
using Android.Text;
using Android.Widget;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// Login: the user id or name is typed or scanned, then the password when the user has one. The user is left in
    /// Session["currentUser"]. For an application with server authorization the user and password are only collected.
    /// </summary>
    public class BarcodeLoginForm : Form
    {
        private TextView _prompt;
        private EditText _input;
        /// <summary>
        /// Set after a local lookup when that user needs a password.
        /// </summary>
        private User _user;
        /// <summary>
        /// Set only under forced authorization: the typed name, kept until the password is given.
        /// </summary>
        private string _userName;

        protected override void OnLoad()
        {
            // with server authorization BaseForm has titled it
            if (!AuthorizationService.IsForceAuth)
                Text = LR.Get("Login");
            _prompt = AddLabel(LR.Get("Scan or enter the user ID"));
            _input = new EditText(Context);
            _input.SetSingleLine();
            SetFont(_input);
            _input.EditorAction += (s, e) =>
            {
                // Handled suppresses the editor's default action, and every editor action submits
                // the current text.
                e.Handled = true;
                Enter(_input.Text);
            };
            Content.AddView(_input);
            AddButton(LR.Get("Log in"), () => Enter(_input.Text));
        }

        public override void OnBarcodeScan(string barcode)
        {
            Enter(barcode);
        }

        private bool WaitingPassword
        {
            get { return _user != null || _userName != null; }
        }

        private void Enter(string text)
        {
            // Null becomes "" and whitespace is trimmed, so a scanned code with a trailing newline
            // still matches.
            text = (text ?? "").Trim();
            if (WaitingPassword)
            {
                EnterPassword(text);
            }
            else
            {
                EnterUser(text);
            }
        }

        private void EnterUser(string text)
        {
            if (text == "")
            {
                MessageBox.Show(LR.Get("Enter the user ID"));
                return;
            }

            if (AuthorizationService.IsForceAuth)
            {
                _userName = text;
                AskPassword(text);
                return;
            }

            // Id is tried first, so a text that is one user's id and another user's name picks the
            // id match.
            var user = Environment.Users.FindById(text) ?? Environment.Users.FindByName(text);
            if (user == null)
            {
                // The field is cleared but the stage is unchanged, so the next entry is again
                // taken as a user.
                _input.Text = "";
                MessageBox.Show(LR.Get("User not found"));
                return;
            }

            // A user whose empty password passes skips the password stage.
            if (AuthorizationService.CheckPassword(user, ""))
            {
                Login(user);
                return;
            }

            _user = user;
            AskPassword(user.ToString());
        }

        private void AskPassword(string userName)
        {
            _prompt.Text = string.Format(LR.Get("Enter the password of {0}"), userName);
            _input.Text = "";
            // The input stays masked until the form closes, including after a wrong password.
            _input.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
        }

        private void EnterPassword(string text)
        {
            if (_userName != null)
            {
                if (text == "")
                {
                    MessageBox.Show(LR.Get("Enter the password"));
                    return;
                }

                // Stored without any check here; the form closes without setting
                // Session["currentUser"].
                AuthorizationService.ForceAuthUser = _userName;
                AuthorizationService.ForceAuthPwd = text;
                Close();
                return;
            }

            if (!AuthorizationService.CheckPassword(_user, text))
            {
                // Stays in the password stage with no limit on attempts.
                _input.Text = "";
                MessageBox.Show(LR.Get("Wrong password"));
                return;
            }

            Login(_user);
        }

        private void Login(User user)
        {
            Log.Write("Login: " + user.Id, Log.LogType.Info);
            FormStack.Session["currentUser"] = user;
            Close();
        }
    }
}
