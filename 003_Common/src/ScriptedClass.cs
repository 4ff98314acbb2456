using System;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// Base of every engine object that scripts reach. Scripting binds RegisterFunction under
    /// "<Name>_RegisterFunction"; a script then asks it for each method by name.
    /// </summary>
    public abstract class ScriptedClass
    {
        /// <summary>
        /// Binds the public instance method of that name (the first, if overloaded) to a hidden
        /// Lua name and returns the bound function; an unknown name gives null.
        /// </summary>
        public LuaInterface.LuaFunction RegisterFunction(string methodName)
        {
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.Name == methodName && method.DeclaringType != typeof(object))
                {
                    return Engine.Scripting.Lua.RegisterFunction("__" + GetType().Name + "_" + methodName, this, method);
                }
            }
            return null;
        }

        /// <summary>The engine's board, for scripts that work on it.</summary>
        protected static GameBoard GameBoard { get { return Engine.GameBoard; } }

        /// <summary>The engine's framework, for scripts that work on the window or the device.</summary>
        protected static Framework Framework { get { return Engine.Framework; } }
    }

    /// <summary>
    /// Describes the parameters of a method that scripts call, for the editor's script help.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PublicAttribute : Attribute
    {
        public PublicAttribute(string parameters)
        {
            Parameters = parameters;
        }

        public string Parameters { get; private set; }
    }
}
