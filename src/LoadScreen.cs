/*
 * Loads the resources for the main menu and for a game instance while drawing an animated load
 * screen with a progress bar. Each public Load call resets the shared PercentageTracker and starts
 * a worker thread. The worker builds a resource list, sizes the tracker to it, and loads each
 * item, calling StepCompleted after each one. Meanwhile the calling thread runs a render and input
 * loop that reads the tracker's percentage for the bar and polls IsComplete to know when to
 * return. LoadFullGameResources must run first because it creates the textures and input devices
 * that the loops use.
 */
using System;
using System.Xml;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Device = Microsoft.DirectX.Direct3D.Device;
using System.Threading;
using System.Drawing;
using LOL;
using LOL.RenderEngine;

/// <summary>
/// this is the LoadScreen handler, that controls the load screens for LoL.  This one contains the background for the load screens, plus it has member fields to handle loading resources for the main menu and the game instances
/// </summary>
public class LoadScreen {
    #region SpriteToLoad Class

    /// <summary>used to store a sprite's information for use by the load screen graphics handler, there is no direct usage for any other application</summary>
    public class SpriteToLoad {
        /// <summary>
        /// The name is the key the sprite is registered under in Global.DrawingWrapper, and
        /// FileName is the path its image is read from.
        /// </summary>
        public string SpriteName = "";
        public string FileName = "";
        /// <summary>
        /// Passed unchanged to MakeTexture. Entries with no frame size use Size.Empty.
        /// </summary>
        public System.Drawing.Size FrameSize;
        public bool Is32Bit = false;

        /// <summary>constructor that accepts and stores all relevant data to the sprite</summary>
        public SpriteToLoad(string spriteName, string fileName, System.Drawing.Size frameSize, bool is32Bit)
        {
            // Each argument is copied straight into the field of the same meaning; no validation
            // is done.
            SpriteName = spriteName;
            FileName = fileName;
            FrameSize = frameSize;
            Is32Bit = is32Bit;
        }
    }

    #endregion

    #region BitmapToLoad Class

    /// <summary>used to store a bitmap's information for use by the load screen graphics handler, there is no direct usage for any other application</summary>
    public class BitmapToLoad {
        /// <summary>
        /// BitmapName is the key MakeReusableBitmap registers the image under, and FileName is the
        /// path it is read from.
        /// </summary>
        public string BitmapName = "";
        public string FileName = "";

        /// <summary>constructor that accepts and stores all relevant data to the bitmap</summary>
        public BitmapToLoad(string bitmapName, string fileName) {
            BitmapName = bitmapName;
            FileName = fileName;
        }
    }

    #endregion

    #region SoundToLoad Class

    /// <summary>used to store a sound's information for use by the load screen graphics handler, there is no direct usage for any other application</summary>
    public class SoundToLoad {
        /// <summary>
        /// SoundName is the key passed to Global.SoundWrapper.AddSoundBuffer, and FileName is the
        /// full path built from Global.PathToSounds.
        /// </summary>
        public string SoundName = "";
        public string FileName = "";

        /// <summary>constructor that accepts and stores all relevant data to the sound</summary>
        public SoundToLoad(string soundName, string fileName) {
            SoundName = soundName;
            FileName = fileName;
        }
    }

    #endregion

    #region PercentageTracker Class

    /// <summary>
    /// this class determines a percentage complete, given a number of steps to complete something and informing it when each step is done.  This particular accessing property returns a decimal percentage complete for the total step count.
    /// </summary>
    public class PercentageTracker {
        /// <summary>
        /// The denominator of CurrentPercentage. It is fixed by the constructor, so a larger
        /// resource list needs a new tracker rather than a change to this one.
        /// </summary>
        private int _numberOfSteps = 0;
        /// <summary>
        /// Only ever incremented by StepCompleted. Nothing resets it, so each load pass creates a
        /// fresh tracker.
        /// </summary>
        private int _currentStep = 0;
        /// <summary>
        /// Set by the worker thread and read by the render loop as its exit condition. It is
        /// independent of _currentStep, so the percentage can reach 1.0 without ending the loop.
        /// </summary>
        private bool _isComplete = false;

        /// <summary>accessing property for the percentage of the steps completed</summary>
        public float CurrentPercentage {
            get {
                // Both operands are cast to float so the result is fractional. For example, 3 of 4
                // steps gives 0.75, where integer division would give 0.
                float p = (float)_currentStep / (float)_numberOfSteps;
                // Capped at 1.0 so that extra StepCompleted calls beyond the declared count can
                // never draw a bar wider than its full width.
                if (p > 1.0f) {
                    p = 1.0f;
                }
                return p;
            }
        }

        /// <summary>accessing property to determine whether or not the last step has been completed</summary>
        public bool IsComplete {
            get {
                return _isComplete;
            }
            // The loading workers set this to true once they have finished their own step loops.
            // That releases the while loop in LoadMenuResources or LoadGameInstanceResources.
            set {
                _isComplete = value;
            }
        }

        /// <summary>constructor for this class, which starts everything</summary>
        /// <param name="numberOfSteps">the total number of steps that this percentage collator will track</param>
        public PercentageTracker(int numberOfSteps) {
            // The constructor only records the step count. The current step starts at zero, so a
            // new tracker always reports 0% until StepCompleted is called.
            _numberOfSteps = numberOfSteps;
            _isComplete = false;
        }

        /// <summary>informs the percentage collator that a step has been completed, and should be added to the total number of completed steps</summary>
        public void StepCompleted() {
            // One call per loaded resource. The worker's calls must match the count given to the
            // constructor for the bar to reach exactly full.
            _currentStep++;
        }
    }

    #endregion

    private static bool _inLoop = false;
    /// <summary>
    /// Written by the loading loops each frame and only read when Global.ShowFPS is on.
    /// </summary>
    private static int _fps = 0;
    /// <summary>
    /// Supplied by LoadFullGameResources. _processMouse and _processKeyboard use these without a
    /// null check, so that call must come before any Load*Resources loop.
    /// </summary>
    private static DIMouse _mouse = null;
    private static DIKeyboard _keyboard = null;
    /// <summary>
    /// Replaced with a new, empty container by _initializeUIControls at the start of each loading
    /// loop, so controls do not carry over between loads.
    /// </summary>
    private static UIControlContainer _UIControls = null;
    /// <summary>
    /// The start point of the sky scroll animation. DrawLoadScreenBackground measures elapsed time
    /// from here, and LoadFullGameResources resets it.
    /// </summary>
    private static DateTime _timeSkyScrollStarted = DateTime.Now;

    /// <summary>
    /// Shared between the UI thread, which reads the percentage and IsComplete, and the worker
    /// thread, which replaces the tracker and advances it. Starts with one step so the bar reads 0%
    /// before any list is built.
    /// </summary>
    private static PercentageTracker _percentageTracker = new PercentageTracker(1);
    /// <summary>
    /// Stored as object[] because Queue.ToArray returns object[]. The loaders cast each element
    /// back to its concrete type. The initial empty arrays make the loops over them do nothing
    /// until a list is set up.
    /// </summary>
    private static object[] _menuSpritesToLoad = new SpriteToLoad[0];
    private static object[] _menuBitmapsToLoad = new BitmapToLoad[0];
    private static object[] _menuSoundsToLoad = new SoundToLoad[0];
    /// <summary>
    /// Filled by _setupGameInstanceResourcesList and read both by the game loader and by
    /// FlushGameInstanceResources, which disposes the same sprite names.
    /// </summary>
    private static object[] _gameSpritesToLoad = new SpriteToLoad[0];

    /// <summary>
    /// Assigned in LoadGameInstanceResources before the worker thread starts. Both the worker and
    /// FlushGameInstanceResources read the races and map from it.
    /// </summary>
    private static GameSetup.GameSetupInfo _gameSetupInfo;

    #region accesing properties
    /// <summary>accessing property for the time that the load screen sky scroll started to move</summary>
    public static DateTime TimeSkyScrollStarted {
        get {
            // Exposed read-only so other screens can read the moment the sky scroll started. Only
            // LoadFullGameResources moves it.
            return _timeSkyScrollStarted;
        }
    }
    #endregion

    #region main loop logic handlers

    /// <summary>logic handler to do the mouse code for this load screen</summary>
    private static void _processMouse(bool underPopup) {
        // The mouse state is refreshed before the UI controls see it, so the controls act on the
        // current frame's input.
        _mouse.Update();
        _UIControls.ProcessMouse(_mouse, underPopup);
    }

    /// <summary>logic handler to do the keyboard code for this load screen</summary>
    private static void _processKeyboard(bool underPopup) {
        // Buffered data is read before the immediate state is updated. Both then reach the UI
        // controls through ProcessKeyboard.
        _keyboard.UpdateBufferedData();
        _keyboard.Update();
        if (_keyboard.KeysPressed != null) {
            foreach (BufferedData bd in _keyboard.KeysPressed) {
            }
        }
        // underPopup is passed through unchanged. The loading loops always pass false.
        _UIControls.ProcessKeyboard(_keyboard, underPopup);
    }

    #endregion

    #region main loop rendering handlers

    /// <summary>graphics handler to render the graphics for the main menu load screens</summary>
    private static void _renderGraphicsLoop(bool showingPopup) {
        // When the scene cannot begin, the whole frame is skipped and SceneEnd is not called, so
        // the begin and end calls stay paired.
        if (!Global.DrawingWrapper.SceneBegin(Color.Olive)) {
            // couldn't start the scene
            return;
        }
        // Drawn first so that the UI controls, FPS text and progress bar all render on top of the
        // sky and background.
        DrawLoadScreenBackground();

        #region UI Container drawing
        // Drawn after the background and before the loading panel, so the panel and bar appear
        // above any controls.
        _UIControls.Draw();
        #endregion

        #region when the FPS is being shown
        // The FPS text is drawn with the GeneralFont inside its own FontBegin and FontEnd pair, at
        // a fixed position near the top of the screen.
        if (Global.ShowFPS)
        {
            Global.DrawingWrapper.FontBegin("GeneralFont");
            Global.DrawingWrapper.DrawText("FPS:  " + _fps.ToString(), 730, 1, Color.Black);
            Global.DrawingWrapper.FontEnd();
        }
        #endregion

        // The positions are fixed screen coordinates. With these values the bar's top is 495, its
        // left cap is at 79 and its middle starts at 94.
        int loadingBackgroundTop = 450;
        int loadingBackgroundLeft = 50;
        int progressBarTop = loadingBackgroundTop + 45;
        int progressBarLeftEnd = loadingBackgroundLeft + 29;
        int progressBarLeftMid = progressBarLeftEnd + 15;
        int progressBarMidWidth = 158;
        // The bar's width scales with progress. At 0.5 progress the middle is (int)(158 * 0.5) =
        // 79 pixels wide, and at 0 it is 0, so only the two caps are drawn.
        int progressBarCompletedMidWidth = (int)((float)progressBarMidWidth * _percentageTracker.CurrentPercentage);
        // The right cap follows the filled width. At 79 pixels it sits at 94 + 79 = 173, and at
        // full progress at 94 + 158 = 252.
        int progressBarRightEnd = progressBarLeftMid + progressBarCompletedMidWidth;

        #region Loading Screen drawing

        // Errors while drawing the panel and bar are swallowed so that a missing texture does not
        // stop the loading loop. The rest of the frame still ends normally.
        try {
            Global.DrawingWrapper.SpriteBegin("LoadingBackground");
            Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, loadingBackgroundLeft, loadingBackgroundTop);
            Global.DrawingWrapper.SpriteEnd();

            Global.DrawingWrapper.SpriteBegin("ProgressBar");
            // Tile 0 of the ProgressBar texture is the left cap. ProgressBar is cut into 15x27
            // frames by LoadFullGameResources, which is why the middle advances in steps of 15.
            Global.DrawingWrapper.DrawSpriteTile(0, 1.0F, progressBarLeftEnd, progressBarTop);
            // Draws only whole 15-pixel middle tiles. At 79 pixels the condition holds for i = 0
            // to 4, so five tiles cover x 94 to 168, and the last 4 pixels are left for the
            // partial draw below.
            for (int i = 0; ((i + 1) * 15) <= progressBarCompletedMidWidth; i++) {
                Global.DrawingWrapper.DrawSpriteTile(1, 1.0F, progressBarLeftMid + (i * 15), progressBarTop);
            }
            
            // Tile 2 is the right cap, placed at the end of the filled width rather than after the
            // last whole tile.
            Global.DrawingWrapper.DrawSpriteTile(2, 1.0F, progressBarRightEnd, progressBarTop);
            Global.DrawingWrapper.SpriteEnd();
            // Draws the leftover part of a middle tile that the loop could not fit. At 79 pixels
            // it is 79 % 15 = 4 pixels wide, at x = 94 + (79 / 15) * 15 = 169.
            Global.DrawingWrapper.DrawSectionHorizontal("ProgressBar", 
                1,
                1.0F,
                0,
                progressBarCompletedMidWidth % 15,
                progressBarLeftMid + ((progressBarCompletedMidWidth / 15) * 15),
                progressBarTop);

        }
        catch {
            // nothing to do, just ignore the error
        }

        #endregion

        // Closes the scene opened by SceneBegin. It is reached on every frame that began,
        // including those where the bar drawing threw an error.
        Global.DrawingWrapper.SceneEnd();
    }

    /// <summary>graphics handler to render the graphics for the game instance load screens</summary>
    private static void _renderGameInstanceGraphicsLoop(bool showingPopup) {
        // Same frame structure as _renderGraphicsLoop, used while a game instance loads. Only the
        // try block's coverage differs.
        if (!Global.DrawingWrapper.SceneBegin(Color.Olive)) {
            // couldn't start the scene
            return;
        }
        DrawLoadScreenBackground();

        #region UI Container drawing
        _UIControls.Draw();
        #endregion

        #region when the FPS is being shown
        if (Global.ShowFPS)
        {
            Global.DrawingWrapper.FontBegin("GeneralFont");
            Global.DrawingWrapper.DrawText("FPS:  " + _fps.ToString(), 730, 1, Color.Black);
            Global.DrawingWrapper.FontEnd();
        }
        #endregion

        int loadingBackgroundTop = 450;
        int loadingBackgroundLeft = 50;
        int progressBarTop = loadingBackgroundTop + 45;
        int progressBarLeftEnd = loadingBackgroundLeft + 29;
        int progressBarLeftMid = progressBarLeftEnd + 15;
        int progressBarMidWidth = 158;
        // Uses the same formula as the menu loop, with the tracker that
        // _setupGameInstanceResourcesList sizes for this game's races and players.
        int progressBarCompletedMidWidth = (int)((float)progressBarMidWidth * _percentageTracker.CurrentPercentage);
        int progressBarRightEnd = progressBarLeftMid + progressBarCompletedMidWidth;

        #region Loading Screen drawing

        // Unlike the menu version, the loading panel is drawn outside the try block, so an error
        // here reaches the caller instead of being ignored.
        Global.DrawingWrapper.SpriteBegin("LoadingBackground");
        Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, loadingBackgroundLeft, loadingBackgroundTop);
        Global.DrawingWrapper.SpriteEnd();

        // Only the progress bar tiles are guarded here. The tile layout and the partial-tile
        // arithmetic match _renderGraphicsLoop.
        try {
            Global.DrawingWrapper.SpriteBegin("ProgressBar");
            Global.DrawingWrapper.DrawSpriteTile(0, 1.0F, progressBarLeftEnd, progressBarTop);
            for (int i = 0; ((i + 1) * 15) <= progressBarCompletedMidWidth; i++) {
                Global.DrawingWrapper.DrawSpriteTile(1, 1.0F, progressBarLeftMid + (i * 15), progressBarTop);
            }
            
            Global.DrawingWrapper.DrawSpriteTile(2, 1.0F, progressBarRightEnd, progressBarTop);
            Global.DrawingWrapper.SpriteEnd();
            Global.DrawingWrapper.DrawSectionHorizontal("ProgressBar", 
                1,
                1.0F,
                0,
                progressBarCompletedMidWidth % 15,
                progressBarLeftMid + ((progressBarCompletedMidWidth / 15) * 15),
                progressBarTop);
        }
        catch {
            // nothing to do, just ignore the error
        }

        #endregion

        // Ends the frame after the bar, in the same order as the menu render loop.
        Global.DrawingWrapper.SceneEnd();
    }

    #endregion

    #region main loop initialization handlers

    /// <summary>initialization handler for everything needed related to the UI controls</summary>
    private static void _initializeUIControls() {
        // A new container is created for each loading loop. Nothing is added to it here, so Draw
        // and the input calls act on an empty set unless other code fills it.
        _UIControls = new UIControlContainer();
    }

    /// <summary>initialization handler for the preloaded list of sounds in the game</summary>
    private static Queue _createSoundFileListFromXML() {
        // Entries are queued in the order their Sound elements appear in Sounds.xml, and that
        // order is kept through ToArray into the load loop.
        Queue soundsFound = new Queue();

        // The XML is read through Global.GetWadItem rather than straight from disk.
        // _loadMenuResources calls Global.CloseWad after all menu items are loaded.
        XmlTextReader xtr = new XmlTextReader(Global.GetWadItem(Global.PathToData + "Sounds.xml"));
        // Setting the resolver to null stops the reader from fetching external DTDs or entities
        // referenced by the file.
        xtr.XmlResolver = null;
        // These values are declared outside the loop, so a Sound element that lacks an ID or
        // Filename attribute reuses the value from the previous element. Before any element they
        // are empty.
        string currentID = "";
        string currentFilename = "";
        while (xtr.Read()) {
            // each Sound element holds its ID and file name as attributes
            if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "Sound") {
                // Walks every attribute of the element, and attributes with other names are
                // ignored. If one name appears twice, the later value wins.
                while (xtr.MoveToNextAttribute()) {
                    switch (xtr.Name) {
                        case "ID":
                            currentID = xtr.Value;
                            break;
                        case "Filename":
                            // The filename attribute is relative and gets Global.PathToSounds
                            // prepended here, so entries hold full paths.
                            currentFilename = Global.PathToSounds + xtr.Value;
                            break;
                    }
                }
                // One entry is queued per Sound element, even when neither attribute was present.
                soundsFound.Enqueue(new SoundToLoad(currentID, currentFilename));
            }
        }

        // The caller converts the queue to an array and adds its length to the step count, so each
        // sound is one progress step.
        return soundsFound;
    }

    /// <summary>initialization handler for the pre-populated menu resource list, which will eventually get flushed after the sprites and bitmaps have been saved</summary>
    private static void _setupMenuResourcesList() {
        // Accumulates sprites, bitmaps and sounds into a single total, so the bar covers all three
        // phases of _loadMenuResources as one range.
        int numberOfResources = 0;
        Queue newSpritesToLoad = new Queue();

        #region constructing sprites array items

        // The entries are registered under these names, and other screens look them up by the same
        // string keys, so renaming one here breaks its users. Frame sizes given as Size values are
        // passed on to MakeTexture.
        newSpritesToLoad.Enqueue(new SpriteToLoad("PopupTemplate", Global.PathToUIImages + "Popup2.gif", new Size(40, 40), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("PopupBackground", Global.PathToUIImages + "Popup_bg.gif", Size.Empty, true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("RandomMap", Global.PathToImages + "RandomMap.gif", Size.Empty, false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("RandomMapSmall", Global.PathToImages + "RandomMapSmall.gif", Size.Empty, false));
        // setup
        newSpritesToLoad.Enqueue(new SpriteToLoad("SetupBackground", Global.PathToUIImages + "setup_background.gif", Size.Empty, false));
        // campaign sprites           
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignBackground", Global.PathToUIImages + "campaign_bg.gif", Size.Empty, false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignMissionCard", Global.PathToUIImages + "campaign_mission_card.gif", new Size(755, 99), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignStartButton", Global.PathToUIImages + "campaign_start.gif", new Size(111, 26), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignTabCenter", Global.PathToUIImages + "campaign_tab_center.gif", new Size(86, 55), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignTabLeft", Global.PathToUIImages + "campaign_tab_left.gif", new Size(86, 55), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignTabRight", Global.PathToUIImages + "campaign_tab_right.gif", new Size(86, 55), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignCheckmarks", Global.PathToUIImages + "campaign_tab_check.gif", new Size(18, 16), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignTitle", Global.PathToUIImages + "campaign_title.gif", Size.Empty, false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignCompleted", Global.PathToUIImages + "campaign_completed.gif", Size.Empty, false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CampaignMissionBackground", Global.PathToUIImages + "campaign_mission_bg.gif", Size.Empty, false));
        // popup cancel button
        newSpritesToLoad.Enqueue(new SpriteToLoad("CancelButton", Global.PathToUIImages + "button_cancel.gif", new Size(153, 26), true));

        // lobby, open challenge, in-game sprites
        newSpritesToLoad.Enqueue(new SpriteToLoad("StartButton", Global.PathToUIImages + "setup_start_button.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("QuitButton", Global.PathToUIImages + "setup_quit_button.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("LoginButton", Global.PathToUIImages + "button_login.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("LoadButton", Global.PathToUIImages + "load_game.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("SaveButton", Global.PathToUIImages + "save_game.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("SaveAndQuitButton", Global.PathToUIImages + "save_quit.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("NewGameButton", Global.PathToUIImages + "new_game.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("ConcedeButton", Global.PathToUIImages + "concede.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("RematchButton", Global.PathToUIImages + "Rematch.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("ContinueButton", Global.PathToUIImages + "Continue.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("RetryButton", Global.PathToUIImages + "Retry.gif", new Size(153, 26), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("OKButton", Global.PathToUIImages + "button_ok.gif", new Size(153, 26), true));
        // chat send button
        newSpritesToLoad.Enqueue(new SpriteToLoad("SendButtonSmall", Global.PathToUIImages + "Button_Send_Small.gif", new Size(64, 20), true));

        // main menu
        newSpritesToLoad.Enqueue(new SpriteToLoad("MainMenuWidget", Global.PathToUIImages + "main_menu_bg_2.gif", Size.Empty, true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("MainMenuProfileBackground", Global.PathToUIImages + "main_menu_bg_2_user.gif", Size.Empty, true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("MainMenuCampaign", Global.PathToUIImages + "main_menu_campaign_button.gif", new Size(275, 41), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("MainMenuInternet", Global.PathToUIImages + "main_menu_internet_button.gif", new Size(275, 41), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("MainMenuSkirmish", Global.PathToUIImages + "main_menu_skirmish.gif", new Size(275, 41), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("MainMenuOptions", Global.PathToUIImages + "main_menu_options.gif", new Size(275, 41), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("MainMenuQuit", Global.PathToUIImages + "main_menu_quit_button.gif", new Size(275, 41), true));
        // lobby
        newSpritesToLoad.Enqueue(new SpriteToLoad("ButtonSendSmall", Global.PathToUIImages + "button_send_small.gif", new Size(64, 20), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("LobbyButtonChallenge", Global.PathToUIImages + "lobby_challenge.gif", new Size(115, 27), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("LobbyButtonAccept", Global.PathToUIImages + "lobby_accept.gif", new Size(115, 27), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("LobbyButtonDecline", Global.PathToUIImages + "lobby_decline.gif", new Size(115, 27), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("LobbyButtonCancel", Global.PathToUIImages + "lobby_cancel.gif", new Size(115, 27), true));
        //stat tabs
        newSpritesToLoad.Enqueue(new SpriteToLoad("StatsTab", Global.PathToUIImages + "StatsTab.gif", new Size(113, 23), false));
        //arrows mini-graphic for picker boxes (Against Unit, against element, etc)
        newSpritesToLoad.Enqueue(new SpriteToLoad("PickerArrows", Global.PathToUIImages + "PickerArrows_20x20.gif", new Size(20, 20), true));
        //checkbox mini-graphic for dialogs
        newSpritesToLoad.Enqueue(new SpriteToLoad("Checkbox", Global.PathToUIImages + "Checkbox_20x20.gif", new Size(20, 20), true));
        //scrollbar mini-graphics
        newSpritesToLoad.Enqueue(new SpriteToLoad("ScrollbarArrows", Global.PathToUIImages + "ScrollBarArrows_20x20.gif", new Size(20, 20), false));

        //radio buttons
        newSpritesToLoad.Enqueue(new SpriteToLoad("RadioButtons", Global.PathToUIImages + "RadioButtons_20x20.gif", new Size(20, 20), true));

        //smaller buttons
        newSpritesToLoad.Enqueue(new SpriteToLoad("ChangeButtonSmall", Global.PathToUIImages + "change_button.gif", new Size(65, 21), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CancelButtonSmall", Global.PathToUIImages + "popup_cancel.gif", new Size(65, 21), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("NewButtonSmall", Global.PathToUIImages + "popup_new.gif", new Size(65, 21), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("OKButtonSmall", Global.PathToUIImages + "popup_ok.gif", new Size(65, 21), true));

        // buy screen
        newSpritesToLoad.Enqueue(new SpriteToLoad("BuyCard", Global.PathToUIImages + "buy_card.gif", new Size(200, 233), true));

        //stat icon, for hover popup
        newSpritesToLoad.Enqueue(new SpriteToLoad("OldStatIcons", Global.PathToImages + "StatIcons.gif", new Size(40, 40), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("OldLargeStatIcons", Global.PathToImages + "StatIcons_Large.gif", new Size(80, 80), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("StatIcons", Global.PathToUIImages + "StatIcons_25x22.gif", new Size(25, 22), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("StatIconsSmall", Global.PathToUIImages + "StatIcons_18x14.gif", new Size(18, 14), true));

        // unit info card
        newSpritesToLoad.Enqueue(new SpriteToLoad("UnitInfoBackground", Global.PathToUIImages + "main_unitcard.gif", Size.Empty, true));
        //HP bar graphic
        newSpritesToLoad.Enqueue(new SpriteToLoad("HPBars", Global.PathToUIImages + "HPBar_101x24.gif", new Size(101, 24), false));
        // status area and player indicator
        newSpritesToLoad.Enqueue(new SpriteToLoad("StatusAreaBackground", Global.PathToUIImages + "main_ui_bg.gif", Size.Empty, true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CurrentPlayerLight", Global.PathToUIImages + "main_team_color_light.gif", Size.Empty, true));
        // tile images
        newSpritesToLoad.Enqueue(new SpriteToLoad("TerrainSquares", Global.PathToImages + "TerrainImages.gif", new Size(40, 40), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TerrainSquaresLarge", Global.PathToImages + "TerrainImages_Large.gif", new Size(80, 80), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("SelectedTile", Global.PathToImages + "SelectedTileFrame.gif", new Size(40, 40), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("FlagPole", Global.PathToImages + "Flagpole.gif", new Size(40, 40), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("FlagPoleLarge", Global.PathToImages + "Flagpole_large.gif", new Size(80, 80), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("Crown", Global.PathToImages + "Crown.gif", Size.Empty, false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("CrownLarge", Global.PathToImages + "Crown_large.gif", Size.Empty, false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("MovementArrows", Global.PathToImages + "MovementArrows.gif", new Size(40, 40), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("MiscGraphics", Global.PathToImages + "Misc.gif", new Size(40, 40), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("StatusEffectTileIcons", Global.PathToImages + "StatusIcons.gif", new Size(7, 7), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("StatusEffectTileIconsLarge", Global.PathToImages + "StatusIcons_large.gif", new Size(14, 14), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TerrainAbilityIcons", Global.PathToImages + "TerrainAbilityIcons.gif", new Size(40, 40), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TerrainAbilityIconsLarge", Global.PathToImages + "TerrainAbilityIcons_large.gif", new Size(80, 80), false));
        // tutorial hover and ability icons
        newSpritesToLoad.Enqueue(new SpriteToLoad("TutorialHover", Global.PathToUIImages + "TutorialHover1.gif", new Size(Global.TutorialHoverWidth, Global.TutorialHoverHeight), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TutorialHoverUp", Global.PathToUIImages + "TutorialHover1_Up.gif", new Size(Global.TutorialHoverWidth, Global.TutorialHoverHeight), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AbilityIcons", Global.PathToImages + "AbilityIcons.gif", new Size(40, 40), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("vsImage", Global.PathToImages + "vs.gif", Size.Empty, false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("helpsImage", Global.PathToImages + "helps.gif", Size.Empty, false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AbilityPopupActionTop", Global.PathToUIImages + "ability_popup_action_top.gif", new Size(320, 115), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AbilityPopupPassiveTop", Global.PathToUIImages + "ability_popup_passive_top.gif", new Size(320, 115), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AbilityPopupMiddle", Global.PathToUIImages + "ability_popup_middle.gif", new Size(320, 60), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AbilityPopupBottom", Global.PathToUIImages + "ability_popup_bottom.gif", new Size(320, 25), true));
        // terrain info popup
        newSpritesToLoad.Enqueue(new SpriteToLoad("TerrainInfoBackground", Global.PathToUIImages + "main_terraincard.gif", Size.Empty, true));
        // slideup x
        newSpritesToLoad.Enqueue(new SpriteToLoad("SlideupX", Global.PathToUIImages + "SlideupX.gif", new Size(12, 12), false));
        // end turn button
        newSpritesToLoad.Enqueue(new SpriteToLoad("ButtonEndTurn", Global.PathToUIImages + "EndTurnButton_153x26.gif", new Size(153, 26), true));
        // buy popup cancel button
        newSpritesToLoad.Enqueue(new SpriteToLoad("BuyCancel", Global.PathToUIImages + "buy_cancel.gif", new Size(300, 26), true));
        // top ui buttons
        newSpritesToLoad.Enqueue(new SpriteToLoad("TopButtons1Undo", Global.PathToUIImages + "main_ui_top_buttons_1.gif", new Size(27, 28), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TopButtons2Chat", Global.PathToUIImages + "main_ui_top_buttons_2_chat1.gif", new Size(27, 28), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TopButtons2Save", Global.PathToUIImages + "main_ui_top_buttons_2_save.gif", new Size(27, 28), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TopButtons2Objectives", Global.PathToUIImages + "main_ui_top_buttons_2_objectives.gif", new Size(27, 28), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TopButtons3Concede", Global.PathToUIImages + "main_ui_top_buttons_3.gif", new Size(27, 28), true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("TopButtons4Options", Global.PathToUIImages + "main_ui_top_buttons_4.gif", new Size(27, 28), true));
        // attack popup's bottom retal and no retal
        newSpritesToLoad.Enqueue(new SpriteToLoad("AttackPopupBottomNoRetal", Global.PathToUIImages + "AbilityTargetingBottomNoretal1.gif", Size.Empty, true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AttackPopupBottomRetal", Global.PathToUIImages + "AbilityTargetingBottomRetaliation.gif", Size.Empty, true));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AttackPopupTop", Global.PathToUIImages + "AbilityTargetingTop.gif", Size.Empty, true));
        // small icons for hover text
        newSpritesToLoad.Enqueue(new SpriteToLoad("TerrainSquaresSmall", Global.PathToImages + "TerrainImages_small.gif", new Size(20, 20), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AbilityIconsSmall", Global.PathToImages + "AbilityIcons_small.gif", new Size(20, 20), false));
        newSpritesToLoad.Enqueue(new SpriteToLoad("AbilityIconsLarge", Global.PathToImages + "AbilityIcons_large.gif", new Size(80, 80), false));
        //lobby options button
        newSpritesToLoad.Enqueue(new SpriteToLoad("LobbyOptionsButton", Global.PathToUIImages + "Lobby_Options.gif", new Size(27, 28), false));

        //battleEffects graphics
        foreach (BattleEffect be in BattleEffect.BattleEffects.Values) {
            // Battle effects with an empty Image are skipped, so they add no step to the progress
            // count. Each other effect is registered under its Image name, loaded from
            // PathToBattleEffects plus its file name.
            if (be.Image != "") {
                newSpritesToLoad.Enqueue(new SpriteToLoad(
                    be.Image,
                    Global.PathToBattleEffects + be.ImageFileName,
                    Size.Empty,
                    true));
            }
        }

        #endregion
        
        // The fixed entries come first and the battle effect entries follow, in the order
        // BattleEffect.BattleEffects.Values returns them.
        _menuSpritesToLoad = newSpritesToLoad.ToArray();
        // For example, with 100 sprites, 5 bitmaps and 40 sounds, the total becomes 145 by the end
        // of the method.
        numberOfResources += _menuSpritesToLoad.Length;

        #region group photos
        Queue newBitmapsToLoad = new Queue();

        // One bitmap is queued per race ID returned. The loop runs to GetUpperBound(0), so an
        // empty list queues none and only the random photo below remains.
        string[] raceID = Race.GetAllRaceIDList(false);
        for (int i = 0; i <= raceID.GetUpperBound(0); i++) {
            // Each race's group photo is keyed as "GroupPhotoSourceGif" plus the race ID and read
            // from that race's image folder.
            newBitmapsToLoad.Enqueue(new BitmapToLoad(
                "GroupPhotoSourceGif" + raceID[i],
                Global.PathToImages + "\\" + raceID[i] + "\\Group.gif"));
        }

        // deal with the random pictures
        newBitmapsToLoad.Enqueue(new BitmapToLoad("GroupPhotoSourceGifRandom", Global.PathToImages + "\\RandomGroupPhoto.gif"));

        // The race photos come first and the random photo last, which is the order
        // MakeReusableBitmap receives them in.
        _menuBitmapsToLoad = newBitmapsToLoad.ToArray();
        numberOfResources += _menuBitmapsToLoad.Length;
        #endregion

        #region sounds
        // The sound list is read from XML at setup time, so its length and its share of the
        // progress bar depend on the file's contents.
        Queue newSoundsToLoad = _createSoundFileListFromXML();
        _menuSoundsToLoad = newSoundsToLoad.ToArray();
        numberOfResources += _menuSoundsToLoad.Length;
        #endregion

        // Replaces the one-step tracker created by LoadMenuResources. Until this runs on the
        // worker thread, the bar shows 0%.
        _percentageTracker = new PercentageTracker(numberOfResources);
    }

    /// <summary>initialization handler for the pre-populated list of resources used in the game instance</summary>
    private static void _setupGameInstanceResourcesList() {
        // The count must match the StepCompleted calls in _loadGameInstanceResources. That method
        // calls it twice per player and race and once per flag.
        int numberOfResources = 0;

        // now do stuff for each race in this game
        for (int playerNumber = 0; playerNumber <= 2; playerNumber++) {
            // Each player and race pair counts two steps here: one for the unit tile textures, and
            // one for either the full color-swapped images or the mask. With 2 races that gives 3
            // * 2 * 2 = 12.
            foreach (Race r in _gameSetupInfo.GetRacesForGame()) {
                // The first step covers both tile textures, small and large, which are created
                // together before a single StepCompleted call.
                numberOfResources++;
                if (playerNumber > 0) {
                    numberOfResources++;
                }
                else {
                    numberOfResources++;
                }
            }
        }

        Queue newSpritesToLoad = new Queue();

        // The queue gets no entries, so this array is empty and adds nothing to the count, and the
        // sprite loops over it in loading and flushing do not run.
        _gameSpritesToLoad = newSpritesToLoad.ToArray();
        numberOfResources += _gameSpritesToLoad.Length;

        // for each player, we need a flag image
        numberOfResources += 3;

        // Continuing the example of 2 races, the tracker is built with 12 + 0 + 3 = 15 steps.
        _percentageTracker = new PercentageTracker(numberOfResources);
    }

    #endregion

    #region loading thread (worker) routines

    /// <summary>THREAD routine to load all the menu's resources</summary>
    private static void _loadMenuResources() {
        // Runs on the worker thread. It rebuilds all three lists and replaces the shared tracker
        // before any item is loaded.
        _setupMenuResourcesList();

        #region loading sprites

        // Each iteration loads one texture and advances the shared tracker by one step. The render
        // loop picks up the new percentage on its next frame.
        for (int i = 0; i < _menuSpritesToLoad.Length; i++) {
            SpriteToLoad s = (LoadScreen.SpriteToLoad)_menuSpritesToLoad[i];
            // The texture is registered under SpriteName. The render code and other screens later
            // refer to it only by that key.
            Global.DrawingWrapper.MakeTexture(s.SpriteName, s.FileName, s.FrameSize, s.Is32Bit);
            _percentageTracker.StepCompleted();
            // DoEvents is called after each item so that pending Windows messages are handled
            // while loading continues.
            System.Windows.Forms.Application.DoEvents();
        }

        #endregion

        #region loading bitmaps

        // Bitmaps are loaded after all the sprites, so their steps fill the part of the bar after
        // the sprite share.
        for (int i = 0; i < _menuBitmapsToLoad.Length; i++) {
            BitmapToLoad b = (LoadScreen.BitmapToLoad)_menuBitmapsToLoad[i];
            Global.DrawingWrapper.MakeReusableBitmap(b.BitmapName, b.FileName);
            _percentageTracker.StepCompleted();
            System.Windows.Forms.Application.DoEvents();
        }

        #endregion

        #region loading sounds

        // Sounds are loaded last. Each entry's name and full path go to the sound wrapper, and
        // each one counts as a single step.
        for (int i = 0; i < _menuSoundsToLoad.Length; i++) {
            SoundToLoad be = (LoadScreen.SoundToLoad)_menuSoundsToLoad[i];
            Global.SoundWrapper.AddSoundBuffer(be.SoundName, be.FileName);
            _percentageTracker.StepCompleted();
            System.Windows.Forms.Application.DoEvents();
        }

        #endregion

        // Setting this ends the while loop in LoadMenuResources. The UI thread may return as soon
        // as it sees the flag, while this thread goes on to the next line.
        _percentageTracker.IsComplete = true;

        // Closes the archive opened by GetWadItem and the texture loads, once every menu resource
        // has been read.
        Global.CloseWad();
   }

    /// <summary>THREAD routine to load all the game instance's resources</summary>
    private static void _loadGameInstanceResources() {
        // Runs on the worker thread and sizes the tracker before any step is counted. It reads
        // _gameSetupInfo, so that field must be set before the thread starts.
        _setupGameInstanceResourcesList();

        #region game logic
        string mapFile = _gameSetupInfo.Map.Filename;
        // The map is built from the setup's map file. The last GameMap argument is true only for a
        // campaign setup and false for any other type.
        if (_gameSetupInfo.TypeOfSetup == GameSetup.TypeOfSetup.Campaign) {
            GameInProgress.ThisGame.InitializeGameMap(new GameMap(mapFile, GameInProgress.ThisGame, true));
        }
        else {
            GameInProgress.ThisGame.InitializeGameMap(new GameMap(mapFile, GameInProgress.ThisGame, false));
        }
        System.Windows.Forms.Application.DoEvents();

        // Players must exist before the texture loop below, because it reads
        // Player.Players[playerNumber].PlayerColor for players 1 and 2.
        Player.InitializePlayers(_gameSetupInfo);
        System.Windows.Forms.Application.DoEvents();
        #endregion

        #region graphics
        // now do stuff for each race in this game
        for (int playerNumber = 0; playerNumber <= 2; playerNumber++) {
            // Player numbers 0 to 2 are handled. Number 0 uses the mod's neutral colors, and
            // players 1 and 2 use their own colors, giving each race's units a separate texture
            // set per player.
            foreach (Race r in _gameSetupInfo.GetRacesForGame()) {
                Color[] swapColors;
                if (playerNumber == 0) {
                    swapColors = GameInProgress.ThisGame.MyModInfo.NeutralColor;
                }
                else {
                    // The player's colors replace the mod's replacement color in the images, so
                    // each player's units are drawn in that player's colors.
                    swapColors = Player.Players[playerNumber].PlayerColor;
                }
                // Both tile texture names combine the race ID and player number, for example
                // "UnitTiles_" + ID + "_Player1". FlushGameInstanceResources disposes textures
                // built the same way.
                Global.DrawingWrapper.MakeTextureColorSwap("UnitTiles_" + r.ID + "_Player" + playerNumber.ToString(), Global.PathToImages + r.ID + "\\TileImages.gif", GameInProgress.ThisGame.MyModInfo.ReplacementColor, swapColors, new Size(40, 40));
                Global.DrawingWrapper.MakeTextureColorSwap("UnitTilesLarge_" + r.ID + "_Player" + playerNumber.ToString(), Global.PathToImages + r.ID + "\\TileImages_Large.gif", GameInProgress.ThisGame.MyModInfo.ReplacementColor, swapColors, new Size(80, 80));
                // This one step covers both the small and large tile textures made just above.
                _percentageTracker.StepCompleted();
                System.Windows.Forms.Application.DoEvents();
                // Players 1 and 2 get color-swapped full images at 400x600 frames. Player 0
                // instead gets a mask built from the same file, named per race only, without a
                // player number.
                if (playerNumber > 0) {
                    Global.DrawingWrapper.MakeTextureColorSwap("UnitFullImages_" + r.ID + "_Player" + playerNumber.ToString(), Global.PathToImages + r.ID + "\\FullImages.gif", GameInProgress.ThisGame.MyModInfo.ReplacementColor, swapColors, new Size(400, 600));
                    _percentageTracker.StepCompleted();
                    System.Windows.Forms.Application.DoEvents();
                }
                else {
                    // need the masks
                    Global.DrawingWrapper.MakeTextureMask("UnitFullImages_" + r.ID + "_Mask", Global.PathToImages + r.ID + "\\FullImages.gif", Color.Empty, new Size(400, 600));
                    // Exactly one step is counted on either branch, so each player and race pair
                    // adds two steps in total, matching the count in
                    // _setupGameInstanceResourcesList.
                    _percentageTracker.StepCompleted();
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        #region loading sprites
        // This runs over _gameSpritesToLoad in the same way as the menu sprite loop. With the
        // current empty list it does nothing.
        for (int i = 0; i < _gameSpritesToLoad.Length; i++) {
            SpriteToLoad s = (LoadScreen.SpriteToLoad)_gameSpritesToLoad[i];
            Global.DrawingWrapper.MakeTexture(s.SpriteName, s.FileName, s.FrameSize, s.Is32Bit);
            _percentageTracker.StepCompleted();
            System.Windows.Forms.Application.DoEvents();
        }
        #endregion

        // load the players' flag images
        for (int playerNumber = 0; playerNumber <= 2; playerNumber++) {
            // Flag images are made by each Player object. The three calls account for the "+= 3"
            // in the step count.
            Player.Players[playerNumber].InitializeFlagImagesForPlayer();
            _percentageTracker.StepCompleted();
        }

        #endregion

        // Releases the loop in LoadGameInstanceResources once the map, players, textures and flags
        // are all ready.
        _percentageTracker.IsComplete = true;

        // Closes the archive after all game instance reads. This runs after IsComplete is set, so
        // the UI thread may already have returned.
        Global.CloseWad();
    }

    #endregion

    #region flush resource routines

    /// <summary>resource flushing handler to flush the list of loaded main menu resources</summary>
    private static void _flushMenuResources() {
        // Disposes every menu sprite by the same names used to create it. Bitmaps and sounds
        // loaded alongside them are not touched here.
        for (int i = 0; i < _menuSpritesToLoad.Length; i++) {
            SpriteToLoad s = (LoadScreen.SpriteToLoad)_menuSpritesToLoad[i];
            Global.DrawingWrapper.SpriteDispose(s.SpriteName);
            System.Windows.Forms.Application.DoEvents();
        }
    }
    #endregion

    #region other general public routines

    /// <summary>public routine to draw the load screen background</summary>
    public static void DrawLoadScreenBackground() {
        // determine the scroll amount for the sky background;
        TimeSpan tsElapsed = DateTime.Now - _timeSkyScrollStarted;
        // One full minute of elapsed time equals 1.0. For example, 30 seconds gives 0.5.
        float pixelPercent = (float)tsElapsed.TotalMilliseconds / 60000f;
        // The sky moves 800 pixels per minute, so 30 seconds gives 400. The modulo then wraps the
        // offset back to 0 every 60 seconds.
        int pixelOffset = (int)(pixelPercent * 800f);
        pixelOffset = pixelOffset % 800;

        try {
            // Two calls draw the sky, with the values 800 - pixelOffset and pixelOffset swapped
            // between them, so the image scrolls and wraps across the 800-pixel span.
            Global.DrawingWrapper.DrawSectionHorizontal("LoadScreenSky", 0,
                0, 800 - pixelOffset, pixelOffset, 0);
            Global.DrawingWrapper.DrawSectionHorizontal("LoadScreenSky", 0,
                800 - pixelOffset, pixelOffset, 0, 0);

            // The static background is drawn over the sky at the origin, using tile 0 of its
            // texture.
            Global.DrawingWrapper.SpriteBegin("LoadScreenBackground");
            Global.DrawingWrapper.DrawSpriteTile(0, 1.0F, 0, 0);
            Global.DrawingWrapper.SpriteEnd();
        }
        catch {
            // do nothing, just a "pcs" drawing item
        }
        
    }
    #endregion

    #region publically accessible functions

    /// <summary>public routine to load the resources used in the load screens, and set up all the member fields necessary</summary>
    public static void LoadFullGameResources(DIMouse mouse, DIKeyboard keyboard) {
        // Creates the four textures the load screens draw. The render loops refer to them by these
        // names, so this must run before LoadMenuResources or LoadGameInstanceResources.
        Global.DrawingWrapper.MakeTexture("LoadScreenBackground", Global.PathToImages + "BigBackground.gif", true);
        Global.DrawingWrapper.MakeTexture("LoadScreenSky", Global.PathToImages + "Skyscroll.gif", true);
        // The progress bar texture is split into 15x27 frames. Tiles 0, 1 and 2 serve as the left
        // cap, the middle and the right cap in the render loops.
        Global.DrawingWrapper.MakeTexture("ProgressBar", Global.PathToUIImages + "ProgressBar.gif", new System.Drawing.Size(15, 27), true);
        Global.DrawingWrapper.MakeTexture("LoadingBackground", Global.PathToUIImages + "loading_bg.gif", true);
        
        // The devices are kept in static fields for every later loading loop. Calling again
        // replaces them.
        _mouse = mouse;
        _keyboard = keyboard;

        // The scroll restarts from its starting position each time these resources are loaded.
        _timeSkyScrollStarted = DateTime.Now;
    }

    /// <summary>fushes the image for the load screen</summary>
    public static void FlushLoadScreenGraphics() {
        // Only the background texture is disposed. The sky, progress bar and loading panel
        // textures stay registered.
        Global.DrawingWrapper.SpriteDispose("LoadScreenBackground");
    }

    /// <summary>public routine to load all the resources used in the main menu loading screens</summary>
    public static void LoadMenuResources(bool isSplashScreen) {
        // The tracker is reset before the worker starts. Without this, a tracker left complete by
        // an earlier load would end the loop below at once.
        _percentageTracker = new PercentageTracker(1);

        _inLoop = true;
        bool showingPopup = false;

        // initialize the Qptimer that handles the frames per second
        QPTimer qpt = new QPTimer();
        // The frame timer is started before the loop so that the first frame's FPS value has a
        // starting point.
        qpt.Start(QPTimer.Counter);

        // The UI controls are recreated before the loop's first frame, since _processMouse and the
        // render loop use them right away.
        _initializeUIControls();
        
        // The worker thread does the loading while this thread keeps drawing and reading input.
        // The two share only the static fields.
        Thread loadThread = new Thread(new ThreadStart(_loadMenuResources));
        loadThread.Start();

        // Blocks the caller until the worker sets IsComplete, drawing one frame per pass with the
        // current percentage.
        while (!_percentageTracker.IsComplete) {
            qpt.Record();

            _processMouse(showingPopup);
            _processKeyboard(showingPopup);
            // The FPS value is taken from the timer's reading for this pass and truncated to an
            // int for display.
            _fps = (int)(1 / qpt.TicksPerSecond);
            _renderGraphicsLoop(showingPopup);

            // Handles pending Windows messages so the window stays responsive during the loop.
            System.Windows.Forms.Application.DoEvents();

            // The timer is restarted from the time just recorded, so the next reading covers the
            // next frame.
            qpt.Start(qpt.RecordTime);
        }
    }

    /// <summary>flushes the main menu resources</summary>
    public static void FlushMenuResources() {
    }

    /// <summary>public routine to load all the resources used in the game instance loading screens</summary>
    public static void LoadGameInstanceResources(GameSetup.GameSetupInfo gameSetupInfo, LOLMainMenu myMainMenu, ModInfo myModInfo, GameSetup gameSetup, CampaignMission campaignMission) {
        // Same reset as in LoadMenuResources, so the loop does not exit because of a tracker left
        // complete by an earlier load.
        _percentageTracker = new PercentageTracker(1);

        _inLoop = true;
        bool showingPopup = false;

        // initialize the Qptimer that handles the frames per second
        QPTimer qpt = new QPTimer();
        qpt.Start(QPTimer.Counter);

        // The controls are recreated, and _gameSetupInfo is stored before the worker starts,
        // because the worker reads the races and map from it right away.
        _initializeUIControls();
        // initialize the game setup info
        _gameSetupInfo = gameSetupInfo;

        // The worker builds the map, the players and the textures. This thread only renders and
        // handles input until IsComplete is set.
        Thread loadThread = new Thread(new ThreadStart(_loadGameInstanceResources));
        loadThread.Start();

        // The bar uses _renderGameInstanceGraphicsLoop, which draws the loading panel outside its
        // try block.
        while (!_percentageTracker.IsComplete) {
            qpt.Record();

            _processMouse(showingPopup);
            _processKeyboard(showingPopup);
            _fps = (int)(1 / qpt.TicksPerSecond);
            _renderGameInstanceGraphicsLoop(showingPopup);

            System.Windows.Forms.Application.DoEvents();

            qpt.Start(qpt.RecordTime);
        }
    }

    /// <summary>flushes the game instance resources</summary>
    public static void FlushGameInstanceResources() {
        #region graphics
        // now do stuff for each race in this game
        for (int playerNumber = 0; playerNumber <= 2; playerNumber++) {
            // The texture names are rebuilt from _gameSetupInfo, so it must still hold the setup
            // used by the last LoadGameInstanceResources call.
            foreach (Race r in _gameSetupInfo.GetRacesForGame()) {
                // Disposes the small tile textures created for each race and player. The name
                // format must match the one used in _loadGameInstanceResources.
                Global.DrawingWrapper.SpriteDispose("UnitTiles_" + r.ID + "_Player" + playerNumber.ToString());
                if (playerNumber > 0) {
                    Global.DrawingWrapper.SpriteDispose("UnitFullImages_" + r.ID + "_Player" + playerNumber.ToString());
                }
                Global.DrawingWrapper.SpriteDispose("UnitFullImages_" + r.ID + "_Mask");
            }
        }

        #region loading sprites
        // Disposes the game sprites by name. With the current empty list, nothing is disposed
        // here.
        for (int i = 0; i < _gameSpritesToLoad.Length; i++) {
            SpriteToLoad s = (LoadScreen.SpriteToLoad)_gameSpritesToLoad[i];
            Global.DrawingWrapper.SpriteDispose(s.SpriteName);
        }
        #endregion

        // flush the players' flag images
        for (int playerNumber = 0; playerNumber <= 2; playerNumber++) {
            // Each player removes its own flag images. Player.Players must still hold the players
            // created during loading.
            Player.Players[playerNumber].FlushFlagImagesForPlayer();
        }
        #endregion

        #region game logic
        // Clearing the game reference comes last, after every texture and flag that depended on it
        // has been disposed.
        GameInProgress.ThisGame = null;
        #endregion
    }
    #endregion
}
