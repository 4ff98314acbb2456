/*
 * Hosts one Lua interpreter and exposes engine objects to scripts through it. DoString and its
 * variants, DoFilePure and LoadFromFile create the interpreter on first use through Init, which
 * binds the Scripting_ functions and then loads the String resource. RegisterClass maps a name to
 * one of two paths. registerClass binds a C# object's RegisterFunction under a Lua name and runs a
 * Lua resource script. wrap generates a Lua table with one entry per public method. Flags kept in
 * ScriptingBase, or an existing Lua table, stop a registration from running twice until Clear
 * resets the flags.
 */
namespace Common
{
    using Common.Scripted;
    using Common.Scripted._3D;
    using Common.Scripted.UI;
    using Common.Scripted.UI.Containers;
    using DRALETEC.Class;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using System.Threading;
    using System.Windows.Forms;

    public sealed class Scripting : ScriptingBase
    {
        /// <summary>
        /// Init runs this before any resource script, so FunctionInfo2 exists from the start as a
        /// global Lua function that does nothing.
        /// </summary>
        private string baseScript = "function FunctionInfo2(class, text) end";
        private string path;
        /// <summary>
        /// Holds the message of the last error DoStringSimple caught. DoString stays quiet on a
        /// LuaException whose message equals it, so the same failure is not reported again.
        /// </summary>
        private string lastMSG;

        /// <summary>
        /// Builds a fresh interpreter with UTF-8 strings. The four Scripting_ functions are bound
        /// to the Engine.Scripting instance rather than to this object, so script calls to them act
        /// on that instance's flags and state.
        /// </summary>
        private void Init()
        {
            Lua = new LuaInterface.Lua();
            Lua.State.Encoding = System.Text.Encoding.UTF8;
            Lua.RegisterFunction("Scripting_RegisterClass", Engine.Scripting, Engine.Scripting.GetType().GetMethod("RegisterClass"));
            Lua.RegisterFunction("Scripting_UnregisterClass", Engine.Scripting, Engine.Scripting.GetType().GetMethod("UnregisterClass"));
            Lua.RegisterFunction("Scripting_ThrowError", Engine.Scripting, Engine.Scripting.GetType().GetMethod("ThrowError"));
            Lua.RegisterFunction("Scripting_RegisterFunction", Engine.Scripting, Engine.Scripting.GetType().GetMethod("RegisterFunctionDLL"));
            Lua.DoString(baseScript);
            this.registerString();
        }

        public void DoFile(string _filename)
        {
            // Looks the name up in ScriptingResources, decrypts the stored text and runs it
            // through DoStringPure, which reports errors under the given name and skips a null
            // text.
            this.DoStringPure(Common.Class.CryptorEngine.Decrypt(Common.Class.ScriptingResources.GetString(_filename), true), _filename);
        }

        public void RegisterClass(string className)
        {
            // The extension checks use Contains, not EndsWith, and run before the switch. Any name
            // holding ".lua" or ".vlua" anywhere counts as a resource script, and ".lua" is
            // checked first, so "a.lua.dll" goes to DoFile.
            if (className.ToLowerInvariant().Contains(".lua") || className.ToLowerInvariant().Contains(".vlua"))
            {
                this.DoFile(className);
                return;
            }
            if (className.ToLowerInvariant().Contains(".dll"))
            {
                // Hands the path under the scripts folder to the interpreter's own DoFile, with no
                // decryption step.
                Lua.DoFile(System.IO.Path.Combine(Common.Setting.FileLocations.ScriptsFolder, className));
                return;
            }
            // Names match without regard to case. A name with no case here is ignored without
            // error.
            switch (className.ToLowerInvariant())
            {
            case "actors":
                this.registerActors();
                break;
            case "all":
                // registeredAll guards only this branch. Each call below still has its own guard,
                // either a flag or an existing table, so classes already registered singly are not
                // run again.
                if (!this.registeredAll)
                {
                    this.wrap(new UIColor(), "Color");
                    this.registerPlayer();
                    this.registerItems();
                    this.wrap(new Music(), "Music");
                    this.wrap(new Sound(), "Sound");
                    this.registerCamera();
                    this.registerGameboard();
                    this.registerEvents();
                    this.registerActors();
                    this.registerUI();
                    this.registerEngine();
                    this.registerInput();
                    this.registerLanguage();
                    this.registerLights();
                    this.registerNetwork();
                    this.registerTcpServer();
                    this.registerTcpClient();
                    this.registerFtpClient();
                    this.registerString();
                    this.registerLicence();
                    this.wrap(new Objects3D(), "Objects3D");
                    this.wrap(new VideoSettings(), "VideoSettings");
                    this.wrap(new Window(), "Window");
                    // Set only after every call above has returned. If one throws, the flag stays
                    // false and a later "all" starts over, while the finished steps are skipped by
                    // their guards.
                    this.registeredAll = true;
                }
                break;
            case "camera":
                this.registerCamera();
                break;
            case "color":
                this.wrap(new UIColor(), "Color");
                break;
            case "engine":
                this.registerEngine();
                break;
            case "events":
                this.registerEvents();
                break;
            case "ftpclient":
                this.registerFtpClient();
                break;
            case "gameboard":
                this.registerGameboard();
                break;
            case "input":
                this.registerInput();
                break;
            case "items":
                this.registerItems();
                break;
            case "language":
                this.registerLanguage();
                break;
            case "licence":
                this.registerLicence();
                break;
            case "lights":
                this.registerLights();
                break;
            case "music":
                this.wrap(new Music(), "Music");
                break;
            case "network":
                this.registerNetwork();
                break;
            case "objects3d":
                this.wrap(new Objects3D(), "Objects3D");
                break;
            case "player":
                this.registerPlayer();
                break;
            case "sound":
                this.wrap(new Sound(), "Sound");
                break;
            case "string":
                this.registerString();
                break;
            case "tcpclient":
                this.registerTcpClient();
                break;
            case "tcpserver":
                this.registerTcpServer();
                break;
            case "ui":
                this.registerUI();
                break;
            case "videosettings":
                this.wrap(new VideoSettings(), "VideoSettings");
                break;
            case "window":
                this.wrap(new Window(), "Window");
                break;
            }
        }
        
        /// <summary>
        /// Resets the registration flags but keeps the interpreter and its tables. Later
        /// registerClass calls therefore run their resource scripts again in the same state.
        /// Wrapped classes stay skipped, because their tables still exist.
        /// </summary>
        public void Clear()
        {
            this.registeredAll = false;
            this.registeredItems = false;
            this.registeredMsgBox = false;
            this.registeredPlayer = false;
            this.registeredCamera = false;
            this.registeredGameboard = false;
            this.registeredEvents = false;
            this.registeredNPCs = false;
            this.registeredUI = false;
            this.registeredEngine = false;
            this.registeredCharacterDialog = false;
            this.registeredVideoSettings = false;
            this.registeredBackpack = false;
            this.registeredSpells = false;
            this.registeredVideo = false;
            this.registeredInput = false;
            this.registeredLanguage = false;
            this.registeredObjects3D = false;
            this.registeredLights = false;
            this.registeredNetwork = false;
            this.registeredTcpServer = false;
            this.registeredString = false;
            this.registeredLicence = false;
            this.registeredTcpClient = false;
            this.registeredFtpClient = false;
        }

        /// <summary>
        /// Runs the String resource once per flag state, without binding any C# object.
        /// </summary>
        private void registerString()
        {
            this.registerLua(ref this.registeredString, "String");
        }

        private void registerLicence()
        {
            this.registerClass(ref this.registeredLicence, "Licence_RegisterFunction", Engine.Licence, "Licence");
        }

        private void registerLights()
        {
            this.registerClass(ref this.registeredLights, "Lights_RegisterFunction", Engine.Sence.Lights, "Lights");
        }

        private void registerLanguage()
        {
            // Goes through the table check instead of a flag, so registeredLanguage is never set
            // here; Language is generated once per interpreter.
            this.registerClassAll("Language_RegisterFunction", Engine.Language, "Language");
        }

        private void registerInput()
        {
            this.registerClass(ref this.registeredInput, "Input_RegisterFunction", Engine.Input, "Input");
        }

        /// <summary>
        /// Registriert eine C#-Funktion beim Scriptsystem.
        /// </summary>
        public LuaInterface.LuaFunction RegisterFunction(object _object, string _objectFunctionName, string _scriptFunctionName)
        {
            // Binds the named public method of _object under _scriptFunctionName. On failure the
            // error is reported and null is returned, so callers must check for null. A name with
            // several overloads makes GetMethod throw AmbiguousMatchException, which the second
            // catch handles.
            try
            {
                return Lua.RegisterFunction(_scriptFunctionName, _object, _object.GetType().GetMethod(_objectFunctionName));
            }
            catch (NLua.Exceptions.LuaException ex)
            {
                this.Error("Lua script error. Failed to register function (" + _scriptFunctionName + "). " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                this.Error("Lua script error. Failed to register function (" + _scriptFunctionName + "). " + ex.Message, ex);
            }
            return null;
        }

        public string Path
        {
            get
            {
                // Built once and then cached; the result always ends in a backslash.
                if (this.path == null)
                {
                    this.path = Application.StartupPath + "\\Scripting\\Base\\";
                }
                return this.path;
            }
        }

        /// <summary>
        /// Binds the object's own RegisterFunction method under _luaFunctionName, then runs the
        /// resource named _fileName. The binding comes first, so the resource script can already
        /// call it while it runs. The flag is set only when both steps succeed; an exception leaves
        /// it false, and the next call repeats both steps.
        /// </summary>
        private void registerClass(ref bool _registered, string _luaFunctionName, object _class, string _fileName)
        {
            if (!_registered)
            {
                Lua.RegisterFunction(_luaFunctionName, _class, _class.GetType().GetMethod("RegisterFunction"));
                // Convert.ToString turns a missing resource (null) into an empty string, so a
                // missing script runs as an empty chunk instead of throwing.
                string script = Convert.ToString(new ResourceManager("Common.Properties.Resources", this.GetType().Assembly).GetObject(_fileName));
                Lua.DoString(script);
                _registered = true;
            }
        }

        /// <summary>
        /// Same as registerClass without the binding: runs the named resource once, then sets the
        /// flag.
        /// </summary>
        private void registerLua(ref bool _registered, string _fileName)
        {
            if (!_registered)
            {
                string script = Convert.ToString(new ResourceManager("Common.Properties.Resources", this.GetType().Assembly).GetObject(_fileName));
                Lua.DoString(script);
                _registered = true;
            }
        }

        private void registerEngine()
        {
            this.registerClass(ref this.registeredEngine, "Engine_RegisterFunction", Engine.Scripted, "Engine");
        }

        /// <summary>
        /// UI must be wrapped before the UI.* entries, because their generated code assigns fields
        /// such as UI.InputClass into the UI table, which has to exist already. Each entry is
        /// guarded only by registerClassAll's table check, not by registeredUI.
        /// </summary>
        private void registerUI()
        {
            this.wrap(Engine.Interface, "UI");
            this.wrap(new UIInput(), "UI.Input");
            this.wrap(new UIEquipment(), "UI.Equipment");
            this.wrap(new UISpellBooks(), "UI.Spellbook");
            this.wrap(new UIBackpacks(), "UI.Backpack");
            this.wrap(new UIDialog(), "UI.Dialog");
            this.wrap(new UIDialog(), "UI.Dialog");
            this.wrap(new UISlider(), "UI.Slider");
            this.wrap(new UIPicture(), "UI.Picture");
            this.wrap(new UILabel(), "UI.Label");
            this.wrap(new UIButton(), "UI.Button");
            this.wrap(new UICheckBox(), "UI.CheckBox");
            this.wrap(new UIRadioButton(), "UI.RadioButton");
            this.wrap(new UITextBox(), "UI.TextBox");
            this.wrap(new UIListBox(), "UI.ListBox");
            this.wrap(new UIListBox(), "UI.ListBox");
            this.wrap(new UIComboBox(), "UI.ComboBox");
        }

        /// <summary>
        /// Derives the binding name from the class name, e.g. "Music" gives Music_RegisterFunction.
        /// </summary>
        private void wrap(object _class, string _ClassName)
        {
            this.registerClassAll(_ClassName + "_RegisterFunction", _class, _ClassName);
        }

        /// <summary>
        /// Does nothing if a global table with this name already exists. Otherwise it binds the
        /// object's RegisterFunction, then builds and runs a Lua chunk. The chunk creates one table
        /// that stores, for each public instance method other than RegisterFunction and the four
        /// System.Object ones, the value the bound function returns for that method's name.
        /// </summary>
        private void registerClassAll(string _luaFunctionName, object _class, string _ClassName)
        {
            if (Lua.GetTable(_ClassName) != null)
            {
                return;
            }

            Lua.RegisterFunction(_luaFunctionName, _class, _class.GetType().GetMethod("RegisterFunction"));

            // GetMethods also returns property accessors such as get_X and every overload. Each
            // accessor gets its own entry, and an overloaded name is written once per overload to
            // the same key.
            System.Reflection.MethodInfo[] methodsArray = _class.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            // For "Music" with one method Play, the finished chunk is: MusicClass = { } function
            // MusicClass.create() local class = {} setmetatable(class,MusicClass) class.Play =
            // Music_RegisterFunction('Play') return class end Music = MusicClass.create();
            // MusicClass = nil;
            string luaClassCode = _ClassName + "Class = { }\r\n"
                                    + "function " + _ClassName + "Class.create()\r\n"
                                        + "local class = {}\r\n"
                                        + "setmetatable(class," + _ClassName + "Class)\r\n";
            foreach(System.Reflection.MethodInfo mInfo in methodsArray)
            {
                if(mInfo.Name != "RegisterFunction" 
                        && mInfo.Name != "ToString"
                        && mInfo.Name != "Equals"
                        && mInfo.Name != "GetHashCode"
                        && mInfo.Name != "GetType"
                        )
                {
                    luaClassCode += "   class." + mInfo.Name + " = " + _luaFunctionName + "('" + mInfo.Name + "')\r\n";
                }
            }
            // The global helper name is cleared after use, so only the instance under _ClassName
            // remains; its metatable still refers to the helper table.
            luaClassCode += "return class end\r\n" +
                            _ClassName + " = " + _ClassName + "Class.create(); " + _ClassName + "Class = nil;";
            Lua.DoString(luaClassCode);
        }

        private void registerClassAll(ref bool _registered, string _luaFunctionName, object _class, string _ClassName)
        {
            if (!_registered)
            {
                registerClassAll(_luaFunctionName, _class, _ClassName);
                _registered = true;
            }
        }

        private void registerGameboard()
        {
            this.registerClass(ref this.registeredGameboard, "Gameboard_RegisterFunction", Engine.GameBoard, "Gameboard");
        }

        private void registerActors()
        {
            // The Actors registration is tracked by registeredNPCs.
            this.registerClass(ref this.registeredNPCs, "Actors_RegisterFunction", Engine.GameBoard.Actors, "Actors");
        }

        private void registerEvents()
        {
            this.registerClass(ref this.registeredEvents, "Events_RegisterFunction", Engine.GameBoard.Events, "Events");
        }

        private void registerPlayer()
        {
            this.registerClass(ref this.registeredPlayer, "Player_RegisterFunction", Engine.GameBoard.Player, "Player");
        }

        private void registerItems()
        {
            this.registerClass(ref this.registeredItems, "Items_RegisterFunction", Engine.GameBoard.Items, "Items");
        }

        private void registerCamera()
        {
            this.registerClass(ref this.registeredCamera, "Camera_RegisterFunction", PlayScreen.Camera, "Camera");
        }

        private void registerNetwork()
        {
            this.registerClass(ref this.registeredNetwork, "Network_RegisterFunction", Engine.Internet, "Network");
        }

        private void registerTcpServer()
        {
            this.registerClass(ref this.registeredTcpServer, "TcpServer_RegisterFunction", Engine.TcpServer, "TcpServer");
        }
        private void registerTcpClient()
        {
            this.registerClass(ref this.registeredTcpClient, "TcpClient_RegisterFunction", Engine.TcpClient, "TcpClient");
        }
        private void registerFtpClient()
        {
            this.registerClass(ref this.registeredFtpClient, "FtpClient_RegisterFunction", Engine.FtpClient, "FtpClient");
        }

        /// <summary>
        /// Runs a script file straight from disk, without the decryption DoFile applies. For a
        /// LuaException the message of the inner exception is used when there is one.
        /// </summary>
        public void DoFilePure(string _file)
        {
            if (Lua == null)
            {
                Init();
            }

            try
            {
                Lua.DoFile(_file);
            }
            catch (NLua.Exceptions.LuaException ex)
            {
                Error("Lua script error in (" + _file + "). " + (ex.InnerException ?? ex).Message, ex);
            }
            catch (Exception ex)
            {
                Error("Lua script error in (" + _file + "). " + ex.Message, ex);
            }
        }

        /// <summary>
        /// In editor mode the plain file under the project's Scripts folder is run. Otherwise the
        /// name is looked up in the encrypted resources. Script errors in that branch are caught
        /// inside DoStringPure, so these catches handle failures in the lookup and decryption.
        /// </summary>
        public void LoadFromFile(string _fileName)
        {
            if (Lua == null)
            {
                Init();
            }

            try
            {
                if (Common.Setting.App.ISEDITOR)
                {
                    Lua.DoFile(Common.EditorClass.ProjectPath + Engine.ProjectName + @"\Scripts\" + _fileName);
                }
                else
                {
                    DoFile(_fileName);
                }
            }
            catch (NLua.Exceptions.LuaException ex)
            {
                Error("Lua script error in (" + _fileName + "). " + (ex.InnerException ?? ex).Message, ex);
            }
            catch (Exception ex)
            {
                Error("Lua script error in (" + _fileName + "). " + ex.Message, ex);
            }
        }

        public LuaInterface.LuaTable ConvertPointToTable(System.Drawing.Point point)
        {
            // Uses the field directly, so the interpreter must already exist. Point(3, 4) runs
            // "return {3, 4}" and yields a table with 3 at index 1 and 4 at index 2.
            return (LuaInterface.LuaTable)lua.DoString("return {" + point.X + ", " + point.Y + "}")[0];
        }

        /// <summary>
        /// Ignores a null string. Errors are reported with the command text appended, except when
        /// that text contains "Window_Resize". A LuaException is also not reported when its message
        /// equals lastMSG from the last DoStringSimple failure.
        /// </summary>
        public void DoString(string _str)
        {
            if (_str == null)
                return;
            if(Lua == null)
            {
                Init();
            }

            try
            {
                Lua.DoString(_str);
            }
            catch (NLua.Exceptions.LuaException ex)
            {
                if (!_str.Contains("Window_Resize") && lastMSG != ex.Message)
                {
                    Error("Lua script error. " + (ex.InnerException ?? ex).Message + "\r\nLastCommand = " + _str, ex);
                }
            }
            catch (Exception ex)
            {
                if (!_str.Contains("Window_Resize"))
                {
                    Error("Lua script error. " + ex.Message + "\r\nLastCommand = " + _str, ex);
                }
            }
        }

        /// <summary>
        /// Like DoString, but labels errors with the given file name instead of repeating the
        /// command, and suppresses nothing. DoFile runs through here.
        /// </summary>
        public void DoStringPure(string _str, string filename)
        {
            if (_str == null)
            {
                return;
            }

            if (Lua == null)
            {
                Init();
            }

            try
            {
                Lua.DoString(_str);
            }
            catch (NLua.Exceptions.LuaException ex)
            {
                Error("Lua script error in (" + filename + "). " + (ex.InnerException ?? ex).Message, ex);
            }
            catch (System.Exception ex)
            {
                Error("Lua script error in (" + filename + "). " + ex.Message, ex);
            }
        }

        /// <summary>
        /// All error reports from this class end up here.
        /// </summary>
        public void Error(string message, Exception ex)
        {
            LEError.Catch.Error(message, ex, true);
        }

        /// <summary>
        /// Drops any error without reporting it. The caller sees no sign of failure except a delay:
        /// 500 ms after a LuaException and 50 ms after any other exception.
        /// </summary>
        public void DoStringSilent(string _str)
        {
            if (Lua == null)
            {
                Init();
            }

            try
            {
                Lua.DoString(_str);
            }
            catch (NLua.Exceptions.LuaException)
            {
                Thread.Sleep(500);
            }
            catch (Exception)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Leaves reporting to the caller. Any failure is recorded in lastMSG and rethrown as an
        /// ArgumentException with "Script Error: " in front of the message, without the original
        /// exception as inner exception.
        /// </summary>
        public void DoStringSimple(string _str)
        {
            if (Lua == null)
            {
                Init();
            }

            try
            {
                Lua.DoString(_str);
            }
            catch (NLua.Exceptions.LuaException ex)
            {
                this.lastMSG = ex.Message;
                throw new ArgumentException("Script Error: " + lastMSG);
            }
            catch (Exception ex)
            {
                lastMSG = ex.Message;
                throw new ArgumentException("Script Error: " + lastMSG);
            }
        }

        /// <summary>
        /// Static, so one Window value is shared by all Scripting instances.
        /// </summary>
        public static Window Window { get; set; }
    }
}
