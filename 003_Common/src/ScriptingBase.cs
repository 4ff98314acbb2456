namespace Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Holds the Lua state and the registration flags used by Scripting. Scripts call ThrowError,
    /// UnregisterClass and RegisterFunctionDLL through the Scripting_* bindings.
    /// </summary>
    public class ScriptingBase
    {
        private static string luaKey = "luaKey";
        public LuaInterface.Lua lua;
        protected bool registeredBase;
        protected bool registeredAll;
        protected bool registeredItems;
        protected bool registeredMsgBox;
        protected bool registeredPlayer;
        protected bool registeredCamera;
        protected bool registeredGameboard;
        protected bool registeredEvents;
        protected bool registeredNPCs;
        protected bool registeredUI;
        protected bool registeredEngine;
        protected bool registeredCharacterDialog;
        protected bool registeredVideoSettings;
        protected bool registeredEquipment;
        protected bool registeredBackpack;
        protected bool registeredSpellbook;
        protected bool registeredSpells;
        protected bool registeredVideo;
        protected bool registeredInput;
        protected bool registeredLanguage;
        protected bool registeredObjects3D;
        protected bool registeredLights;
        protected bool registeredLicence;
        protected bool registeredNetwork;
        protected bool registeredTcpServer;
        protected bool registeredTcpClient;
        protected bool registeredFtpClient;
        protected bool registeredString;

        #region Scripting
        /// <summary>
        /// Löst einen (Lua)-Fehler aus.
        /// </summary>
        /// <example>
        /// Scripting.ThrowError("my wrong!!!");
        /// </example>
        [Common.Public("string error")]
        public void ThrowError(string error)
        {
            // Always throws a LuaException carrying the given text. Scripts reach the Lua
            // function of the same name that the String resource defines instead: NLua hands a
            // .NET exception to pcall as userdata, not as its text.
            throw new NLua.Exceptions.LuaException(error);
        }
        /// <summary>
        /// Meldet eine Scriptklasse vom Scriptsystem ab.
        /// </summary>
        /// <example>
        /// Scripting.UnregisterClass("Window");
        /// Scripting.UnregisterClass("All");
        /// </example>
        /// <param name="className">Unterstützt werden die Klassen 'Music', 'Sound', 'Window', 'UI', 'Color', 'VideoSettings', 'Objects3D' sowie 'All'. Die entsprechende Klasse wird durch dieses Kommando wieder aus dem Scriptsystem entfernt.</param>
        public void UnregisterClass(string className)
        {
            // Ignores case. Only the listed wrapped classes can be removed, and other names do
            // nothing. registeredAll is reset, so a later "All" wraps what was removed again.
            string name = className.ToLowerInvariant();
            registeredAll = false;

            switch (name)
            {
            case "music":
                unwrap("Music");
                break;
            case "sound":
                unwrap("Sound");
                break;
            case "window":
                unwrap("Window");
                break;
            case "ui":
                unwrapUI();
                break;
            case "color":
                unwrap("Color");
                break;
            case "videosettings":
                unwrap("VideoSettings");
                break;
            case "objects3d":
                unwrap("Objects3D");
                break;
            case "all":
                unwrap("Color");
                unwrap("Window");
                unwrap("Sound");
                unwrap("Music");
                unwrap("VideoSettings");
                unwrap("Objects3D");
                unwrapUI();
                break;
            }
        }

        private void unwrapUI()
        {
            // UI is cleared last. The other names are fields of the UI table, and assigning
            // "UI.Dialog = nil" while UI is nil raises a Lua error.
            unwrap("UI.Backpacks");
            unwrap("UI.Spellbook");
            unwrap("UI.Equipment");
            unwrap("UI.Dialog");
            unwrap("UI.Slider");
            unwrap("UI.Picture");
            unwrap("UI.Label");
            unwrap("UI.Button");
            unwrap("UI.CheckBox");
            unwrap("UI.RadioButton");
            unwrap("UI.TextBox");
            unwrap("UI.ListBox");
            unwrap("UI.ComboBox");
            unwrap("UI.Input");
            unwrap("UI");
        }

        #region private void unwrap(string luaClass)
        private void unwrap(string luaClass)
        {
            // Names are pasted unescaped into Lua code, so each must be a valid Lua variable path.
            Lua.DoString(luaClass + " = nil; " + luaClass + "Class = nil;");
        }
        #endregion

        #region public LuaInterface.Lua Lua
        public LuaInterface.Lua Lua
        {
            get
            {
                // The lock covers only reading and replacing the reference, not the calls made on
                // the returned state.
                lock (luaKey)
                {
                    return this.lua;
                }
            }
            set
            {
                lock (luaKey)
                {
                    this.lua = value;
                }
            }
        }
        #endregion
        #region public LuaInterface.LuaTable CreateTable()
        public LuaInterface.LuaTable CreateTable()
        {
            // Uses the field directly, so the state must already exist.
            return (LuaInterface.LuaTable)lua.DoString("return {}")[0];
        }
        #endregion

        /// <summary>
        /// Loads the assembly from the scripts folder and binds MethodName on every class whose
        /// full name ends with "." + ClassName. "Shop" matches "Plugins.Shop" but not
        /// "Plugins.MyShop" or a type in the global namespace. When several types match, each binds
        /// newCommand again and the last one wins. A name leading outside the folder is refused.
        /// </summary>
        public void RegisterFunctionDLL(string AssemblyName, string ClassName, string MethodName, string newCommand)
        {
            Assembly SampleAssembly;

            String pathToDLL = System.IO.Path.GetFullPath(System.IO.Path.Combine(Common.Setting.FileLocations.ScriptsFolder, AssemblyName));
            if (!pathToDLL.StartsWith(System.IO.Path.GetFullPath(Common.Setting.FileLocations.ScriptsFolder) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The assembly is not in the scripts folder: " + AssemblyName);

            SampleAssembly = Assembly.LoadFrom(pathToDLL);

            // in this dll, loop over all classes, to allow for an employment of
            // more than one class
            foreach (Type type in SampleAssembly.GetTypes())
            {
                // check if it matched the desired classname, dependent upon 
                // its programming class it may possibly have another classname
                if (type.IsClass == true && (type.FullName.EndsWith(((".") + ClassName))))
                {
                    // we now look in our list of instantiated class between one
                    // of the existing instances of the given class / type (this 
                    // is important because we may easily have more than one instance)
                    // if a hit is found we do not instantiate the class but return it
                    Object classInstance = null;
                    foreach (Object instancedObject in CustomInstances)
                    {
                        // With several stored instances of the type, the last one found is used.
                        if (instancedObject.GetType().Equals(type))
                        {
                            classInstance = instancedObject;
                        }
                    }

                    // no instance of the given class exists, instantiate one and save it
                    // in our list of instantiated classes
                    if (classInstance == null)
                    {
                        // Needs a public parameterless constructor. The instance is kept, so later
                        // registrations for the same type reuse it.
                        classInstance = Activator.CreateInstance(type);
                        CustomInstances.Add(classInstance);
                    }
                    Lua.RegisterFunction(newCommand, classInstance, classInstance.GetType().GetMethod(MethodName));
                }
            }
        }

        public List<Object> CustomInstances = new List<Object>();

        #endregion
    }
}
