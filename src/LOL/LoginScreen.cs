/*
 * Runs a modal login screen. ShowLoginScreen builds the username, password, remember-me and button
 * controls, then loops over keyboard input, mouse input, drawing and Windows message pumping until
 * a result is set. Login, Cancel, Enter in either textbox and ExitApplication all set
 * _currentMenuAction, which ends the loop. A validation failure instead opens a popup that
 * receives input alongside the controls until dismissed. On exit, the remember-me box decides
 * whether the username is stored in the user profile, and the chosen result is returned.
 */
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;
using IWClient;

namespace LOL
{
    public class LoginScreen
    {
        private static UIControlContainer _UIControls = null;
        private static DIMouse _mouse = null;
        private static DIKeyboard _keyboard = null;
        /// <summary>
        /// Only ExitApplication sets this false, and nothing in this class resets it. Once false,
        /// any later ShowLoginScreen call skips its input loop.
        /// </summary>
        private static bool _running = true;
        private static LobbyLoginScreenResults _currentMenuAction = LobbyLoginScreenResults.None;
        private static int _fps = 0;
        /// <summary>
        /// This is non-null only while _showingPopup is true. _tryLogin creates it, and
        /// _popupDismissal clears both.
        /// </summary>
        private static UIInfoPopup _connectionPopup = null;
        private static bool _showingPopup = false;
        private static BufferedDataCollection KeysPressedNow;

        /// <summary>
        /// These limits are enforced by _validateUsername and _validatePassword, and the maximum
        /// values also size the two textboxes.
        /// </summary>
        private const int PasswordMinLength = 1;
        private const int PasswordMaxLength = 15;
        private const int UsernameMinLength = 3;
        private const int UsernameMaxLength = 15;

        public static LobbyLoginScreenResults ShowLoginScreen(DIMouse mouse, DIKeyboard keyboard)
        {
            _showingPopup = false;
            // The stored username is prefilled, and the password always starts empty.
            InternetGameSettings.Username = UserProfile.CurrentUserProfile.InternetUserName;
            InternetGameSettings.Password = "";
            _mouse = mouse;
            _keyboard = keyboard;
            
            QPTimer tmpTimer = new QPTimer();
            tmpTimer.Start(QPTimer.Counter);

            _UIControls = new UIControlContainer();
            _UIControls.Add("LoginBackgroundBox", new UIBox(_UIControls, 40, 280, 355, 275, Color.FromArgb(160, 0, 0, 0), Color.White));
            _UIControls.Add("LabelUsername", new UILabel(_UIControls, "Username:", "GeneralBoldFont", 60, 302, Color.Gold, Color.Gold));
            _UIControls.Add("TextboxUsername", new UITextbox(_UIControls, 150, 300, 220, 25, "12ptBoldFont", UsernameMaxLength, Color.Black, Color.Gold, false, 1, InternetGameSettings.Username));
            ((UITextbox)_UIControls["TextboxUsername"]).OnSubmit += new UITextbox.OnSubmitEventHandler(_usernameSubmit);
            _UIControls.Add("LabelPassword", new UILabel(_UIControls, "Password:", "GeneralBoldFont", 60, 342, Color.Gold, Color.Gold));
            _UIControls.Add("TextboxPassword", new UITextbox(_UIControls, 150, 340, 220, 25, "12ptBoldFont", PasswordMaxLength, Color.Black, Color.Gold, true, 2, ""));
            ((UITextbox)_UIControls["TextboxPassword"]).OnSubmit += new UITextbox.OnSubmitEventHandler(_passwordSubmit);
            
            _UIControls.Add("ButtonLogin", new UIButton(_UIControls, 153, 26, 217, 420, "LoginButton"));
            _UIControls["ButtonLogin"].OnClick += new UIControl.ClickEventHandler(_tryLogin);
            _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 217, 450, "CancelButton"));
            _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_cancelLogin);
            
            bool tmpIsChecked = false;
            // A prefilled username triggers FocusNext and makes the remember-me box start checked.
            // The box is added after this check so its constructor can take that state.
            if (_UIControls["TextboxUsername"].Value != "")
            {
                _UIControls.FocusNext();
                tmpIsChecked = true;
            }

            _UIControls.Add("RememberMeCheckbox", new UICheckbox(_UIControls, 150, 380, tmpIsChecked));
            _UIControls.Add("RememberMeCheckboxLabel", new UILabel(_UIControls, "Remember Username", "GeneralBoldFont", 180, 382, Color.Gold, Color.DarkGray));


            _UIControls.Add("LabelAccountCreationHint", new UILabel(_UIControls, "NOTE:", "GeneralBoldFont", 50, 500, Color.Gold, Color.Gold));
            _UIControls.Add("LabelAccountCreationHint2", new UILabel(_UIControls, "If you do not have an account, go to ", "GeneralFont", 100, 500, Color.Gold, Color.Gold));

            _currentMenuAction = LobbyLoginScreenResults.None;
            // Turning on buffered keyboard input
            _keyboard.SetUpBuffered(100);
            
            // Handlers that fire during input processing set _currentMenuAction. The loop
            // condition sees it on the next pass, after this pass's frame is drawn.
            while (_currentMenuAction == LobbyLoginScreenResults.None && _running)
            {
                // Record time at start of loop
                tmpTimer.Record();
                _processKeyboard(_showingPopup);
                _processMouse(_showingPopup);
                
                
                // Update Graphics
                _fps = (int)(1.00f / tmpTimer.TicksPerSecond);
                tmpTimer.Start(tmpTimer.RecordTime);

                _updateGraphics(_showingPopup);
                // Process events to avoid "Not Responding" messages
                System.Windows.Forms.Application.DoEvents();

            }

            // The checkbox state at exit decides the stored value, and unchecked clears any stored
            // name. The profile is saved in every case, including Cancel.
            if (((UICheckbox)_UIControls["RememberMeCheckbox"]).IsChecked)
            {
                UserProfile.CurrentUserProfile.InternetUserName = _UIControls["TextboxUsername"].Value;
            }
            else
            {
                UserProfile.CurrentUserProfile.InternetUserName = "";
            }

            UserProfile.SaveCurrentUserProfile();

            // Clear the stuff we initialized in this screen before exiting
            _UIControls.Controls.Clear();

            return _currentMenuAction;


        }

        public static void ExitApplication()
        {
            _currentMenuAction = LobbyLoginScreenResults.ExitApplication;
            _running = false;
        }

        /// <summary>
        /// Buffered data is refreshed before the state update. Input then goes to the controls with
        /// the popup flag and, while a popup is shown, to the popup as well.
        /// </summary>
        private static void _processKeyboard(bool underPopup)
        {
            _keyboard.UpdateBufferedData();
            _keyboard.Update();

            KeysPressedNow = _keyboard.KeysPressed;


            if (KeysPressedNow != null)
            {
                foreach (BufferedData key in KeysPressedNow)
                {


                }
            }

            _UIControls.ProcessKeyboard(_keyboard, underPopup);

            if (underPopup)
            {
                _connectionPopup.ProcessKeyboard(_keyboard);
            }
        }

        private static void _processMouse(bool underPopup)
        {
            _mouse.Update();
            _UIControls.ProcessMouse(_mouse, underPopup);

            if (underPopup)
            {
                _connectionPopup.ProcessMouse(_mouse);
            }
        }

        private static void _updateGraphics(bool underPopup)
        {

            #region check for lost device
            // When SceneBegin reports failure, the whole frame is skipped. Otherwise the
            // background, controls, popup and FPS text are drawn in that order, so later items
            // appear on top.
            if (Global.DrawingWrapper.SceneBegin(Color.Olive) == false)
            {
                // Can't draw now..is device lost?

            }
            else
            {
                LoadScreen.DrawLoadScreenBackground();
                _UIControls.Draw();

                if (_showingPopup)
                {
                    _connectionPopup.Draw(true);
                }


                // Show FPS
                //-------------------------------------------
                if (Global.ShowFPS)
                {
                    Global.DrawingWrapper.FontBegin("GeneralFont");
                    Global.DrawingWrapper.DrawText("FPS:  " + _fps.ToString(), 730, 1, Color.Black);
                    Global.DrawingWrapper.FontEnd();
                }
                //-------------------------------------------

                Global.DrawingWrapper.SceneEnd();

            }
            #endregion
        }

        /// <summary>
        /// Returns an empty string when the name is valid, otherwise the message to show. For
        /// example, "ab" fails the 3-character minimum, and a 16-character name fails the
        /// 15-character maximum.
        /// </summary>
        private static string _validateUsername(string username)
        {
            if (username.Length < UsernameMinLength) return "Usernames may not be less than " + UsernameMinLength.ToString() + " characters long.";
            if (username.Length > UsernameMaxLength) return "Usenames must be " + UsernameMaxLength.ToString() + " characters or less.";
            return "";
        }

        private static string _validatePassword(string password)
        {

            if (password.Length < PasswordMinLength) return "Passwords may not be less than " + PasswordMinLength.ToString() + " characters long.";
            if (password.Length > PasswordMaxLength) return "Passwords must be " + PasswordMaxLength.ToString() + " characters or less.";
            return "";
        }

        #region ui handlers

        private static void _popupDismissal()
        {
            _showingPopup = false;
            _connectionPopup = null;
        }

        /// <summary>
        /// The password is checked only once the username passes, so the popup shows one message at
        /// a time. On success, the entered values go to InternetGameSettings and the result becomes
        /// LoginToLobbyServer, which ends the loop.
        /// </summary>
        private static void _tryLogin()
        {
            string errorMessage = "";

            errorMessage = _validateUsername(_UIControls["TextboxUsername"].Value);
            if (errorMessage == "") errorMessage = _validatePassword(_UIControls["TextboxPassword"].Value);

            if (errorMessage != "")
            {
                _showingPopup = true;
                _connectionPopup = new UIInfoPopup(new System.Drawing.Size(300, 200), errorMessage, "PopupTemplate", new System.Drawing.Size(40, 40));
                _connectionPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
            }
            else
            {
                InternetGameSettings.Username = _UIControls["TextboxUsername"].Value;
                InternetGameSettings.Password = _UIControls["TextboxPassword"].Value;

                _currentMenuAction = LobbyLoginScreenResults.LoginToLobbyServer;
            }
        }

        private static void _cancelLogin()
        {
            _currentMenuAction = LobbyLoginScreenResults.ExitToMainMenu;
        }

        /// <summary>
        /// Enter in either textbox runs the same path as the Login button. The submitted value is
        /// ignored, and the textbox's current value is read instead.
        /// </summary>
        private static void _usernameSubmit(string submitValue)
        {
            _tryLogin();
        }

        private static void _passwordSubmit(string submitValue)
        {
            _tryLogin();
        }

        #endregion
    }
}
