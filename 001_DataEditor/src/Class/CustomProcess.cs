/*
 * Holds one external command's settings: an enable flag, a wait flag, and the command and argument
 * text.
 */
namespace DataEditor.Class
{
    public class CustomProcess
    {
        public bool Enable;
        public bool Wait;
        public string Command;
        public string Arguments;

        public CustomProcess(bool enable, bool wait, string command, string arguments)
        {
            Enable = enable;
            Wait = wait;
            Command = command;
            Arguments = arguments;
        }

        /// <summary>
        /// Leaves both flags false and uses empty strings rather than null.
        /// </summary>
        public CustomProcess()
        {
            Command = "";
            Arguments = "";
        }
    }
}
