// This source initalizes all the services required to run the interactive chat system.

using System;
using LEError;
using Common;
using Common.Class.EngineClasses;

namespace Engine
{
	/// <summary>
	/// The engine's core initalizes all the required services for the chat
	/// engine. The core will then call the Framework to run the chat engine.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The main thread runs in a single-threaded COM apartment.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			Trow.Start("http://chat-engine.example","2.3.37.0");

			// Initalize the framework
			using(Framework fw = new Framework())
			{
				// Load the engine core
				Core core = new Core();

				// Load the required files
				int status = core.Load(fw,args);

				// The error code tells what part of the engine failed to load.
				if (status == (-1))
					return (-1);

				// Only the loop is guarded, so an exception thrown by Load is not caught here.
				// Every return inside the using block still disposes the framework.
				try
				{
					// Run the framework loop
					fw.Loop();
				}

				// Unknown system error causes the system to shutdown
				catch (Exception exx)
				{
					Catch.Error("Credital Error. The engine will now shutdown.\n\nSYSTEM MESSAGE: "+exx.Message,exx,false);
					return 1;
				}
			}

			// Return 0 as the sign that the application exited without a problem
			return 0;
		}
	}
}
