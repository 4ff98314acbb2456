using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Common;
using Common.Class;
using Common.Class.EditorClasses;
using Common.UI;
using Common.Setting;

using LEError;

using Language;
#if EDITOR
using LEEditor;
#endif
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Microsoft.Xna.Framework.Input;

namespace DRALETEC
{
    public class FrmMain : Form, IFrameworkCallback, IDeviceCreation
    {
        
        public FrmMain(Framework f)
        {
            Engine.Framework = f;
        }      

        [STAThread]
        static int Main(string[] args)
        {
            Trow.Start();
            System.Windows.Forms.Application.EnableVisualStyles();
            using (Framework engineFramework = new Framework())
            {
                return engineMode(engineFramework, args);
            }
        }

        private static int UpdatesCheck()
        {
            if (ProjectSettings.Engine.VersionScript.Length > 0 && ProjectSettings.Engine.UpdatePath.Length > 0)
            {
                string result = Engine.Internet.HTTPFileToString("", ProjectSettings.Engine.VersionScript, 5000).Replace("???", "");
                string newsdata = Engine.Internet.HTTPFileToString("", ProjectSettings.Engine.UpdateNotesPath, 5000).Replace("???", "");

                if (result != null && result.Length > 0)
                {
                    result = result.Trim();
                    if (result != ProjectSettings.Engine.ProjectVersion)
                    {
                        if (ProjectSettings.Engine.ForceUpdate)
                        { // force update
                            if (Engine.Scripted.RunUpdate(ProjectSettings.Engine.UpdatePath,
                                ProjectSettings.Form.Text, ProjectSettings.Form.Icon,
                                ProjectSettings.Engine.UpdateRunArguments,
                                ProjectSettings.Engine.UpdateRestart, newsdata,
                                false, ProjectSettings.Engine.UpdateNotesShowAfterInstall) == true)
                                return -1;
                        }
                        else if (ProjectSettings.Engine.UpdateMessage.Length > 0)
                        {
                            string Title = ProjectSettings.Engine.UpdateMessageTitle.Replace("[version]",
                                result).Replace("[name]", ProjectSettings.Form.Text);
                            string Message = ProjectSettings.Engine.UpdateMessage.Replace("[version]",
                                result).Replace("[name]", ProjectSettings.Form.Text);

                            using (FrmUpdateAsk updAsk = new FrmUpdateAsk(Title,
                                Message, ProjectSettings.Form.Icon, newsdata))
                            {
                                if (updAsk.ShowDialog() == DialogResult.Yes &&
                                    Engine.Scripted.RunUpdate(ProjectSettings.Engine.UpdatePath,
                                    ProjectSettings.Form.Text, ProjectSettings.Form.Icon,
                                    ProjectSettings.Engine.UpdateRunArguments,
                                    ProjectSettings.Engine.UpdateRestart, newsdata,
                                    updAsk.UpdateNotesOpen,
                                    ProjectSettings.Engine.UpdateNotesShowAfterInstall) == true)
                                    return -1;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        public static int engineLoad(Framework _framework, string[] args)
        {
            string step = "start engine at all";
            try
            {
                step = "load main window";
                FrmMain _engine = new FrmMain(_framework);

                step = "load engine settings";
                initApplicationForm(_framework);

                step = "check for updates";
                if (UpdatesCheck() == -1)
                    return -1;

                step = "set engine FPS";
                App.FPS = ProjectSettings.Engine.FPS;
                App.Timing = -1f;

                step = "load sound system";
                Engine.Sound.Init();

                step = "set render target";
                Engine.Framework.ApplicationWindow = _engine;
                Engine.Framework.RenderTo = _framework.WindowForm;

                step = "load map resources";
                MapsResources.Init();

                step = "load sound resources";
                SoundResources.Init();

                step = "load music system";
                Engine.Music.Init();

                step = "load model resources";
                MeshResources.Init();

                step = "load script resources";
                ScriptingResources.Init();

                step = "load texture resources";
                LESprite.TextureResources.Init("");

                step = "set device events";
                _framework.DeviceReset += new DeviceEventHandler(_engine.OnResetDevice);

                step = "set events";
                Events events = new Events();
                events.HookEvents(_framework.Window);
                _framework.SetWndProcCallback(_engine.OnMsgProc);

                step = "set video device";
                setDevice(_engine, _framework, _engine);
                if (Engine.Framework.Device == null)
                {
                    Trow.Error("Unable to run this game on your system. You do not have a valid video card, and or need to fix your driver(s).");
                    return -1;
                }

                step = "load GUI";
                GUISettings guiLoad = new GUISettings();
                guiLoad.Load();

                Engine.CurrentState = Engine.State.GUI;
                Thread.Sleep(1000);
                Engine.Internet.HTTPFileToString("", "http://ValleRo.example/Stats.aspx?ref=" +
                    ProjectSettings.Form.Text + "&v=" + ProjectSettings.Engine.ProjectVersion + "&p=" +
                    (!ProjectSettings.Data.Trial).ToString().ToLower() +
                    "&t=" + ProjectSettings.Data.TrackCode, 10000);

                if (ProjectSettings.Data.Trial)
                {
                    MessageBox.Show("The engine detects " + ProjectSettings.Form.Text + " was built on a [Trial Version] of ValleRo Entertainment Visual RPG Studio. The [Full Version] of Visual RPG Studio does not contain this message.");
                }

                Engine.Interface.Load(ProjectSettings.Script.StartScript, true);
                global::Common.Offset.Left = 0;
                global::Common.Offset.Top = 0;
                global::Common.Offset.Width = Engine.Framework.WindowForm.Width;

                step = "set last event";
                _framework.HandlePossibleSizeChange();

                step = "be done";
            }
            catch (TypeInitializationException exTI)
            {
                if (step == "set video device" && exTI.Message.ToLowerInvariant().Contains("microsoft.directx.direct3dx"))
                {
                    Trow.Error("The DirectX 9 drivers could not be located on your system. Reinstall the application and run the Microsoft DirectX setup all the way. The engine will now shutdown.");
                }
                else
                {
                    Error.GameError("TypeInitializationException: Unknown error occurred while loading (Stage:" + step + ").  Must shut down.\r\n", exTI, true, "Loading Error", true);
                }
                return -1;
            }
            catch (FileNotFoundException exFL)
            {
                Trow.Error(exFL.Message + " Reinstall the game.");
                return -1;
            }
            catch (Exception ex)
            {
                if (step == "set video device")
                {
                    Error.UserLevel("No video card was found that can handle gaming graphics. You need to buy a video card and or update your video drivers.");
                }
                else
                {
                    Error.GameError("Fail to [" + step + "] for unknown reason. The engine will now shutdown.", ex, true, "Engine Load Error", true);
                }
                return -1;
            }
            return 0; // no error :)
        }

        private static int engineMode(Framework _framework, string[] args)
        {
            if (engineLoad(_framework, args) == -1)
                return -1;

            try
            {
                MainLoop(_framework);
            }
            catch (Exception errExit)
            {
                Error.GameError("Credital Error. The engine will now shutdown.", errExit, true, "Init Engine Load Error", false);

                return _framework.ExitCode == 0 ? 1 : _framework.ExitCode;
            }
            return _framework.ExitCode;
        }

#if EDITOR
        private static int editorMode(Framework _framework, string[] args)
        {
            if (editorLoad(_framework, args) == -1)
                return -1;

            FrmSplashScreen.SplashMsg = "Running Framework Main Loop";
            try
            {
                MainLoop(_framework);
            }
            catch (Exception errExit)
            {
                Error.AppError("Credital Error. Must shut down.\r\n(Stage:" +
                    FrmSplashScreen.SplashMsg + ")\r\n", errExit, true, "Unknown Error", true);

                return _framework.ExitCode == 0 ? 1 : _framework.ExitCode;
            }
            return _framework.ExitCode;
        }

#endif
        private static void setDevice(IFrameworkCallback _callback, Framework _framework, FrmMain _engine)
        {
            _framework.Disposing += new EventHandler(_engine.OnDestroyDevice);
            _framework.DeviceLost += new EventHandler(_engine.OnLostDevice);
            
            _framework.SetCallbackInterface(_callback);
            _framework.CreateDevice(0, true, 640, 480, _engine);
        }

#if EDITOR
        private static int editorLoad(Framework _framework, string[] args)
        {
            try
            {
                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadSplashScreen0");
                Thread th = new Thread(new ThreadStart(FrmSplashScreen.SplashThread));
                th.Priority = ThreadPriority.AboveNormal;
                th.Start();

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadSplashScreen1");
                if (Directory.Exists(FileLocations.VRSDocuments) == false)
                {
                    FrmSplashScreen.SplashRun = false;
                    Error.UserLevel(Framework.GlobalLang.GetString("@LoadSplashScreen1Error"));
                    Process.Start("http://ValleRo.example?ref=MissingDocFolder");
                    return -1;
                }

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadSplashScreen2");
                FrmEditor _editor = new FrmEditor();
                _editor.StartLanguageScreen();

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@Welcome");
                Engine.CurrentState = Engine.State.Delay;

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadingSettings");
                Settings _settings = new Settings();
                _settings.Read();
                _editor.PassAppSettings();

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadingWindow");
                FrmMain _engine = new FrmMain(_framework);
                initApplicationForm(_framework);
                Engine.Framework.ApplicationWindow = _framework.WindowForm;

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@CheckingUpdates");
                if (_editor.UpdatesCheck() == -1)
                {
                    FrmSplashScreen.SplashRun = false;
                    return -1; // shut down
                }

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@CheckingAccount");
                if (Editor.Class.Activate.Check())
                {
                    FrmSplashScreen.SplashRun = false;
                    return _framework.ExitCode;
                }

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadingSound");
                Sound.Init();
                Engine.Music.Init();

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadingComponents");
                _editor.Initialize();
                Engine.Framework.RenderTo = _editor.pnlRender;

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadingVideoDevice");
                _framework.DeviceReset += new DeviceEventHandler(_editor.OnResetDevice);
                _framework.SetWndProcCallback(_editor.OnMsgProc);

                setDevice(_editor, _framework, _engine);

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadingEvents");
                Engine.Framework.Window.Resize += new EventHandler(_editor.FrmMain_Resize);
                Engine.Framework.WindowForm.MouseCaptureChanged += new EventHandler(_editor.ProjectRefreshFiles);
                _editor.pnlRender.MouseMove += new MouseEventHandler(_editor.OnMouseMove);
                _editor.pnlRender.MouseUp += new MouseEventHandler(_editor.OnMouseUp);
                Engine.Framework.WindowForm.FormClosing += new FormClosingEventHandler(_editor.Closing);
                _editor.pnlRender.MouseDown += new MouseEventHandler(_editor.OnMouseDown);
                Engine.Framework.Window.MouseWheel += new MouseEventHandler(_editor.Window_MouseWheel);
                Engine.Framework.WindowForm.Load += new EventHandler(_editor.Editor_Load);

                _framework.DeviceCreated += new DeviceEventHandler(_editor.OnCreateDevice);

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@AddingEditorControls");
                while (_editor.Controls.Count > 0)
                    _engine.Controls.Add(_editor.Controls[0]);

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@AddingEngineControls");
                while (_engine.Controls.Count > 0)
                    Framework.Control.Controls.Add(_engine.Controls[0]);

                FrmSplashScreen.SplashMsg = Framework.GlobalLang.GetString("@LoadSplashScreen6");
                foreach (string s in args)
                    _editor.OpenProject(s);

                FrmSplashScreen.SplashRun = false; 
            }
            catch (TypeInitializationException exTI)
            {
                if (FrmSplashScreen.SplashMsg == Framework.GlobalLang.GetString("@LoadingVideoDevice") && exTI.Message.ToLowerInvariant().Contains("microsoft.directx.direct3dx"))
                {
                    Trow.Error(Framework.GlobalLang.GetString("@ErrorDriversNotFound"));
                }
                else
                {
                    Error.AppError(Framework.GlobalLang.GetString("@TypeInitializationException") + " (Stage:" + FrmSplashScreen.SplashMsg + ")." + Framework.GlobalLang.GetString("@ShutDown"), exTI, true, Framework.GlobalLang.GetString("@ErrorLoadLoading"), true);
                }
                FrmSplashScreen.SplashRun = false;
                return _framework.ExitCode == 0 ? 1 : _framework.ExitCode;
            }
            catch (Language.NoLanguageFilesException ex1)
            {
                new Trow(ex1.Message + " If you need help with this error goto " +
                    "http://ValleRo.example\r\n\r\nPath: " + ex1.Path);

                FrmSplashScreen.SplashRun = false;
                return _framework.ExitCode == 0 ? 1 : _framework.ExitCode;
            }
            catch (Exception ex)
            {
                if (FrmSplashScreen.SplashMsg == Framework.GlobalLang.GetString("@LoadingVideoDevice"))
                {
                    Error.UserLevel(Framework.GlobalLang.GetString("@NoValidVideoCard"));
                }
                else
                {
                    Error.AppError(Framework.GlobalLang.GetString("@FailUnknownReason4") + " (Stage:" + FrmSplashScreen.SplashMsg + ")." + Framework.GlobalLang.GetString("@ShutDown"), ex, true, Framework.GlobalLang.GetString("@ErrorLoadLoading"), true);
                }
                FrmSplashScreen.SplashRun = false;
                return _framework.ExitCode == 0 ? 1 : _framework.ExitCode;
            }
            return 1;
        }
#endif

        public static void MainLoop(Framework fw)
        {
            if (fw.isDisposed) 
                return;

            if (fw.State.IsInsideDeviceCallback || fw.State.IsInsideMainloop)
            {
                fw.State.ApplicationExitCode = 1;
                throw new InvalidOperationException(Framework.GlobalLang.GetString("@ErrorReentrensy"));
            }
            fw.State.IsInsideMainloop = true;

            if (!fw.State.WasDeviceCreated)
            {
                if (fw.State.WasDeviceCreateCalled)
                {
                    fw.State.ApplicationExitCode = 1;
                    throw new InvalidOperationException(Framework.GlobalLang.GetString("@ErrorDeviceMissing"));
                }

                try
                {
                    fw.CreateDevice(0, true, 640, 480, null);
                }
                catch
                {
                    fw.State.ApplicationExitCode = 1;
                    throw;
                }
            }

            if(!fw.State.IsInited || !fw.State.WasWindowCreated || !fw.State.WasDeviceCreated)
            {
                fw.State.ApplicationExitCode = 1;
                throw new InvalidOperationException(Framework.GlobalLang.GetString("@ErrorNoInitialization"));
            }

            using (System.Windows.Forms.Control windowForm = fw.Window)
            {
                Application.Idle += fw.OnApplicationIdle;
                if (windowForm is Form)
                {
                    Form mainForm = windowForm as Form;
                    mainForm.BringToFront();
                    Application.Run(mainForm);
                    mainForm.Activate();
                }
                else
                {
                    windowForm.Show();
                    Application.Run();
                }
            }
            fw.State.IsInsideMainloop = false;
        }

        public bool IsDeviceAcceptable(Caps caps, Microsoft.DirectX.Direct3D.Format adapterFormat, Microsoft.DirectX.Direct3D.Format backBufferFormat, bool windowed)
        {
            if (!Manager.CheckDeviceFormat(caps.AdapterOrdinal, caps.DeviceType, adapterFormat, Usage.QueryPostPixelShaderBlending, ResourceType.Textures, backBufferFormat))
            {
                return false;
            }
            return true;
        }

        public void ModifyDeviceSettings(DeviceSettings settings, Caps caps)
        {
            DeviceCaps deviceCaps = caps.DeviceCaps;
            if (!deviceCaps.SupportsHardwareTransformAndLight || caps.VertexShaderVersion < new Version(1, 1))
            {
                settings.BehaviorFlags = CreateFlags.SoftwareVertexProcessing;
            }
            else
            {
                settings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;
            }
            if (caps.DeviceCaps.SupportsPureDevice && ((settings.BehaviorFlags & CreateFlags.HardwareVertexProcessing) != 0))
            {
                settings.BehaviorFlags |= CreateFlags.PureDevice;
            }
        }

        public void OnResetDevice(object sender, DeviceEventArgs e)
        {
            int step = 0;
            try
            {
                Engine.SurfaceDescription = e.BackBufferDescription;

                step = 1;
                if (Engine.CurrentGameType == Engine.GameType.World)
                {
                    Engine.skyboxSprite = new Microsoft.DirectX.Direct3D.Sprite(e.Device);
                    Engine.batchSprite = new Microsoft.DirectX.Direct3D.Sprite(e.Device);

                    step = 2;
                    PlayScreen.UpdateVisible();

                    step = 3;
                    if (global::Common.BoardGrid.Display)
                        global::Common.BoardGrid.Init(Engine.Framework);

                    step = 4;
                    if (Engine.GameBoard.Background != null)
                        Engine.GameBoard.Background.SetDestinationSize(Engine.Framework.Window.Width, Engine.Framework.Window.Height);
                }
                else
                {
                    step = 2;
                    Engine.Sence.Refresh(e.Device);

                    step = 3;
                    PlayScreen.UpdateVisible();

                    step = 4;
                }

                step = 5;
                try
                {
                    Engine.Scripting.DoString("Window_Resize()");
                }
                catch { }

                step = 6;
            }
            catch (Exception ex)
            {
                Error.GameError("Unknown error occurred when resetting the device. (Stage:" + step + ")", ex, true, "Device Reset Error", false);
            }
        }

        private void OnLostDevice(object sender, EventArgs e)
        {
            if (Engine.skyboxSprite != null)
            {
                Engine.skyboxSprite.Dispose();
                Engine.skyboxSprite = null;
            }
            if (Engine.Sence != null)
                Engine.Sence.OnLostDevice();

            if (Engine.batchSprite != null)
            {
                Engine.batchSprite.Dispose();
                Engine.batchSprite = null;
            }
        }

        private void OnDestroyDevice(object sender, EventArgs e)
        {
            Engine.Dispose();
            Application.ExitThread();
        }

        private bool pushed;
        public void Update(Microsoft.DirectX.Direct3D.Device device, double appTime, float elapsedTime)
        {
            int step = 0;
            try
            {
                step = 1;
                if (Engine.Framework.Window.Focused)
                {
                    step = 2;
                    GamePadState controllerState = GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One);

                    step = 3;
                    Engine.Sound.Update();

                    step = 4;
                    if (controllerState.IsConnected)
                    {
                        step = 5;
                        Engine.Interface.MsgControllerProc(controllerState);
                    }
                    step = 6;

                    if (Engine.CurrentState == Engine.State.Inplay)
                    {
                        step = 7;
                        if (Engine.CurrentGameType == Engine.GameType.World)
                        {
                            step = 8;
                            Engine.GameBoard.Update(elapsedTime, controllerState);
                        }
                        else
                        {
                            step = 9;
                            Engine.Sence.UpdateEngine(elapsedTime);
                        }
                    }
                    else if (Engine.CurrentState == Engine.State.GUI)
                    {
                        step = 10;
                        UpdateGUI(controllerState);
                    }
                    step = 11;
                }
            }
            catch (Exception ex)
            {
                Error.GameError("Unknown error occurred in the engine update loop logic. Debug Area:" + step, ex, true, "Engine Update Loop Error", true);
            }
        }

        private void UpdateGUI(GamePadState _currentState)
        {
            #region Bottom Image
            for (int i = 0; i < Engine.Interface.Dialogs.Count; i++)
            {
                foreach (global::Common.UI.Control control in Engine.Interface.Dialogs[i].controlList)
                {
                    if (control != null && control.GetType() == typeof(Picture))
                    {
                        (control as Picture).Texture.AdvanceFrame();
                    }
                }
            }
            #endregion

            #region Move the buttons up and down
            if (Engine.Interface.DialogOnId != -1)
            {
                if (Engine.Interface.DialogIndexFromID(Engine.Interface.DialogOnId) >= 0)
                {
                    #region Gamepad Controller Dialog Controls Movement
                    bool goDown = false, goUp = false;
                    Dialog _ourDialog = Engine.Interface.Dialogs[Engine.Interface.DialogIndexFromID(Engine.Interface.DialogOnId)];
                    if (_ourDialog.IsUsingKeyboard)
                    {
                        Microsoft.DirectX.DirectInput.KeyboardState state = Engine.InputX.ReadImmediateData();
                        if (state != null) goDown = state[Microsoft.DirectX.DirectInput.Key.DownArrow] || state[Microsoft.DirectX.DirectInput.Key.LeftArrow];
                        if (state != null) goUp = state[Microsoft.DirectX.DirectInput.Key.UpArrow] || state[Microsoft.DirectX.DirectInput.Key.RightArrow];
                    }

                    if (_ourDialog.IsUsingXboxControl)
                    {
                        if (pushed == false)
                        {
                            if (Engine.Interface.DialogIndexFromID(Engine.Interface.DialogOnId) >= 0)
                            {
                                if (_currentState.ThumbSticks.Left.Y < 0 || goDown)
                                {
                                    // Never past the last control that navigation stops at.
                                    uint last = 0;
                                    foreach (global::Common.UI.Control control in _ourDialog.controlList)
                                        if (control != null && !control.NavigationStop && control.NavigationIndex > last)
                                            last = control.NavigationIndex;
                                    if (_ourDialog.SelectedID < last)
                                        ++_ourDialog.SelectedID;
                                    pushed = true;
                                }
                                else if (_currentState.ThumbSticks.Left.Y > 0 || goUp)
                                {
                                    if (_ourDialog.SelectedID != 0)
                                        --_ourDialog.SelectedID;
                                    pushed = true;
                                }
                                else
                                {
                                    pushed = false;
                                }
                            }
                        }
                        else
                        {
                            if (_currentState.ThumbSticks.Left.Y == 0 && !goDown && !goUp)
                                pushed = false;
                        }
                        if (pushed == true)
                        {
                            int id = 0;
                            if (Engine.Interface.DialogIndexFromID(Engine.Interface.DialogOnId) >= 0)
                            {
                                foreach (global::Common.UI.Control control in _ourDialog.controlList)
                                {
                                    if (control != null)
                                    {
                                        if ((_ourDialog.SelectedID) == control.NavigationIndex &&
                                            control.NavigationStop == false)
                                        {
                                            Dialog.RequestFocus(control);
                                            break;
                                        }
                                        else id++;
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            #endregion
        }      

        public void Draw(Microsoft.DirectX.Direct3D.Device device, double appTime, float elapsedTime)
        {
            try
            {
                switch (Engine.CurrentState)
                {
                    case Engine.State.Inplay:
                        {
                            #region Run World Props
                            if (Engine.CurrentGameType == Engine.GameType.World)
                            {
                                if (Engine.batchSprite != null)
                                {
                                    Engine.BeginScene(Engine.MapProperties.BackgroundColor);
                                    Engine.Draw(elapsedTime);
                                    PlayScreen.Camera.Update();
                                }
                            }
                            else
                            {
                                #region Sence
                                Engine.Sence.Draw(device);
                                Engine.Sence.Draw(device, null, null);
                                Engine.Interface.Draw(elapsedTime);
                                #endregion
                            }
                            break;
                            #endregion
                        }
                    case Engine.State.GUI:
                        {
                            #region Draw GUI
                            if (Engine.batchSprite != null)
                            {
                                Engine.BeginScene(Color.Black);
                                Engine.Interface.Draw(elapsedTime);
                            }
                            #endregion
                            break;
                        }
                }
            }
            catch (Microsoft.DirectX.Direct3D.Direct3DXException exDX)
            {
                Error.GameError("Direct3DXException: Unknown error occurred in the engine main render logic.", exDX, true, "Engine Render Error", true);
            }
            catch (Exception ex)
            {
                if(ex.Message == "ShadowStart")
                    Error.UserLevel("It looks like your computer does not have a video card  that can handle shadows. You need a video card with Pixel Shader 2.0 or higher to run this game.", true);
                else
                    Error.GameError("Unknown error occurred in the engine main render logic.", ex, true, "Engine Render Error", true);
            }
            finally {
                Engine.EndScene();
            }
        }

       

        public IntPtr OnMsgProc(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
        {
            noFurtherProcessing = Engine.Interface.OnMsgProc(hWnd, msg, wParam, lParam);
            if (noFurtherProcessing) 
                return IntPtr.Zero;  
            return IntPtr.Zero;
        }
     
        static void initApplicationForm(Framework engineFramework)
        {
            engineFramework.SetCursorSettings(true, true);
            engineFramework.Initialize(true);

            ProjectSettings.Load(Application.StartupPath);
            ProjectSettings.LoadGameData();
            ProjectSettings.SetWindow(engineFramework, ProjectSettings.Form.Icon);
        }

    }
}
