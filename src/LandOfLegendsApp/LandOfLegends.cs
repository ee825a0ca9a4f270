/*
 * Hosts the main game window. The constructor sets up the global game services. Main then shows
 * the form and hands control to _splashScreen_Dismissal, which loads music and resources and
 * blocks inside the main menu loop until ExitApplication shuts everything down. If the 3D device
 * fails to start, the constructor sets DialogResult.Abort and Main exits without showing the form.
 * Game and GameForm expose the window statically. The window keeps a minimum 800x600 client area
 * and cancels close requests. ValidateRegistrationKey accepts a key that Encode maps back to a
 * positive index and stores it in the registry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LOL;
using LOL.RenderEngine;

namespace LandOfLegendsApp
{
	/// <summary>
	/// Main game window.
	/// </summary>
	public class LandOfLegends : System.Windows.Forms.Form
	{
        public static LandOfLegends Game = null;
        public static Form GameForm = null;

        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#region gameclasses
		private LOLMainMenu _myMainMenu = null;
		private DIMouse _mouse = null;
		private DIKeyboard _keyboard = null;
		#endregion

        static Registration _registration = new Registration();
        static bool _passedValidation = false;
        static System.Threading.Thread _mainAppThread = null;
        



        public LandOfLegends()
		{
            Game = this;
            GameForm = this;

            GameProfile.LoadCurrentGameProfile();

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The seed is the millisecond part of the current time, a value from 0 to 999.
			Global.Random = new Random(DateTime.Now.Millisecond);
			Global.ChecksumGenerator = new CRC32();
            Global.LoadGameOptions();

            // On failure the rest of the setup is skipped, including sound, mouse, keyboard and
            // fonts. Main then sees the Abort result and exits before showing the form.
            try
            {
                Global.Initialize3DDrawingDevice(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Land of Legends", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                this.DialogResult = DialogResult.Abort;
                return;
            }

            Global.InitializeSoundDevice(this);
            Global.InitializeSoundBuffers();

            // Initialize mouse
            _mouse = new DIMouse(this);
            _keyboard = new DIKeyboard(this);

            //need to catchup windows message pump
            Application.DoEvents();
            // Start fonts
            Global.InitializeFonts();

        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LandOfLegends));
            this.AutoSize = false;
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LandOfLegends";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Land of Legends (" + Global.Version + ")";
            this.Resize += new System.EventHandler(this._resizeHandler);
            this.Closing += new System.ComponentModel.CancelEventHandler(this._formClose);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// _splashScreen_Dismissal does not return until the menu loop ends, so the form is
			// disposed only after the game has finished running.
			using (LandOfLegends l = new LandOfLegends())
			{
                if (l == null || l.DialogResult == System.Windows.Forms.DialogResult.Abort)
                {
                    Application.Exit();
                    return;
                }


                _passedValidation = true;

                
                if (_passedValidation) 
                {
                    l.Show();
                    l._splashScreen_Dismissal();
                } 
                else 
                {
                    l.ExitApplication();
                }
			}	
		}
	
        /// <summary>
        /// DecryptKey returns 0 for a null, empty or unrecognised key. Only a positive index closes
        /// the Registration instance, saves the key under RegistrationKey and marks validation as
        /// passed.
        /// </summary>
        public static bool ValidateRegistrationKey(string key)
        {
            KeyGenerator.Encode enc = new KeyGenerator.Encode();

            int i = enc.DecryptKey(key);
            if (i > 0)
            {
                if (_registration != null)
                    _registration.Close();

                Global.Registry.SetRegistryValue("RegistrationKey", key);
                _passedValidation = true;

                return true;
            }
            else
                return false;
        }

        private void _splashScreen_Dismissal()
		{
            // StartOnLoad calls this same method, so detaching it stops a later Load event from
            // running the whole startup a second time.
            Load -= new EventHandler(this.StartOnLoad);

            // Number formatting is fixed to en-US with user overrides turned off, so numbers do
            // not depend on the machine's regional settings.
            Global.CultureInfo = new System.Globalization.CultureInfo("en-US", false);
            Global.NumFormatInfo = Global.CultureInfo.NumberFormat;

            ModInfo modInfo = new ModInfo("Default");

            // don't *have* to load these before the load screen, but I like doing it this way
            Global.SoundWrapper.AddSoundBuffer("ingamemusic_1", Global.PathToSounds + "LOL Ambient01.ogg", true);
            Global.SoundWrapper.AddSoundBuffer("ingamemusic_2", Global.PathToSounds + "LOL Ambient02.ogg", true);
            Global.SoundWrapper.AddSoundBuffer("ingamemusic_3", Global.PathToSounds + "LOL In Game Music 02 B.ogg", true);
            Global.SoundWrapper.AddSoundBuffer("ingamemusic_4", Global.PathToSounds + "LOL In Game Music 05 B.ogg", true);
            Global.SoundWrapper.AddSoundBuffer("ingamemusic_main", Global.PathToSounds + "LOL Main In-Game Music.ogg", true);
            Global.SoundWrapper.AddSoundBuffer("titlemusic", Global.PathToSounds + "Land of Legends Main Title.ogg");

            // The playlist is rebuilt from scratch, with the title theme first and ingamemusic_4
            // second, and playback starts at track 0.
            Global.SoundWrapper.ClearPlaylist();
            Global.SoundWrapper.AddTrackToPlaylist("titlemusic");
            Global.SoundWrapper.AddTrackToPlaylist("ingamemusic_4");
            Global.SoundWrapper.StartPlaylist(0);

            // This is recorded here because it is the same thread that goes on to run the menu
            // loop below.
            _mainAppThread = System.Threading.Thread.CurrentThread;




            // send in modinfo to the menu, so it can save it to the profile 
			// if the user overwrites it.
			_myMainMenu = new LOLMainMenu(_mouse, _keyboard, this, modInfo);

            // We need to load the full game resources here, since some of the sub menus are going to need the
            // cards to work properly.
			LoadScreen.LoadFullGameResources(_mouse, _keyboard);
			// default is true now. only show splash the first time the game is run per session
			LoadScreen.LoadMenuResources(true);

            // *********************** MAIN MENU LOOP ***************************
            _myMainMenu.Run();

            // This runs only once Run has returned, so leaving the menu loop ends the application.
            ExitApplication();
        }

        

        /// <summary>
        /// The menu and any running game are stopped by clearing their Running flags before sound
        /// is disposed. An exception while disposing sound is swallowed, so Application.Exit is
        /// still reached.
        /// </summary>
        public void ExitApplication()
        {
            if (_myMainMenu != null)
            {
                _myMainMenu.Running = false;
                _myMainMenu.Dispose();
            }

            if (GameInProgress.ThisGame != null)
                GameInProgress.ThisGame.Running = false;

            if (Global.SoundWrapper != null)
            {
                try
                {
                    Global.SoundWrapper.Dispose();
                }
                catch
                {
                }
            }

            Application.Exit();
        }

        /// <summary>
        /// Each dimension is clamped separately. For example, a resize to 640x700 becomes 800x700.
        /// </summary>
        public void EnforceMinWindowSize()
        {
            if (this.ClientSize.Width < 800)
            {
                this.ClientSize = new System.Drawing.Size(800, this.ClientSize.Height);
            }

            if (this.ClientSize.Height < 600)
            {
                this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, 600);
            }
        }

		private void _formClose(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Every close request is cancelled, so the window's close button does nothing and
			// shutdown has to go through ExitApplication or Application.Exit.
			e.Cancel = true;
		}

		private void Application_Exit(object sender, System.ComponentModel.CancelEventArgs e)
		{
            ExitApplication();
		}

        private void StartOnLoad(object sender, EventArgs e)
        {
            _splashScreen_Dismissal();
        }



        private void _exit_Click(object sender, System.EventArgs e)
		{
            Application.Exit();
		}

		private void _resizeHandler(object sender, System.EventArgs e)
		{
            // This is wired to Resize in InitializeComponent, so the 800x600 minimum is restored
            // after every resize.
            EnforceMinWindowSize();
		}
	}
}
