/*
 * Reads commands from standard input line by line and drives the Ide object and the add-in's
 * Connect with them. Connect is first connected to the Ide and StandInAddIn proxies and told
 * startup is complete. Each line is then dispatched on its first word: open, caret, select, local,
 * activate and control change the Ide's state, and any other word is called by name on
 * addIn.Object, with its result printed. At end of input the shutdown and disconnection calls run,
 * then the design surface is disposed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using VisualStudio;
using VisualStudioJawsAddin;

namespace Example
{
	/// <summary>
	/// Does Visual Studio's and JAWS's part: loads the add-in into the stand-in, then runs the commands of standard input
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			Ide ide = new Ide();
			StandInAddIn addIn = new StandInAddIn();
			// One empty custom array is passed by reference to all four lifecycle calls.
			Array custom = new object[ 0 ];
			Connect connect = new Connect();
			// The casts succeed because StandInProxy.CanCastTo answers true for any type.
			connect.OnConnection( (DTE2)ide.Proxy, ext_ConnectMode.ext_cm_AfterStartup, (AddIn)addIn.Proxy, ref custom );
			connect.OnStartupComplete( ref custom );

			string line;
			while ( ( line = Console.ReadLine() ) != null ) {
				// RemoveEmptyEntries keeps repeated spaces from making empty words, so a blank
				// line yields no words and is skipped.
				string[] words = line.Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
				if ( words.Length == 0 ) continue;
				switch ( words[ 0 ] ) {
					case "open": ide.Open( words[ 1 ] ); break;
					case "caret": ide.MoveCaret( int.Parse( words[ 1 ] ), int.Parse( words[ 2 ] ), false ); break;
					case "select": ide.MoveCaret( int.Parse( words[ 1 ] ), int.Parse( words[ 2 ] ), true ); break;
					// Split on spaces, so a local's name and value are single words.
					case "local": ide.Debugger.Locals[ words[ 1 ] ] = words[ 2 ]; break;
					case "activate": ide.ActiveWindow = words[ 1 ] == "code" ? ide.CodeWindow : ide.DesignerWindow; break;
					case "control":
						// "control Button button1 20 20 75 23 panel1": words 3 to 6 are x, y,
						// width and height, and an optional eighth word names the parent; fewer
						// than seven words makes box indexing throw.
						int[] box = words.Skip( 3 ).Take( 4 ).Select( int.Parse ).ToArray();
						ide.AddControl( words[ 1 ], words[ 2 ], new Rectangle( box[ 0 ], box[ 1 ], box[ 2 ], box[ 3 ] ), words.Length > 7 ? words[ 7 ] : null );
						break;
					default:
						// a JAWS script's call: late-bound on AddIn.Object, as over COM
						object[] args = words.Skip( 1 ).Select( w => (object)int.Parse( w ) ).ToArray();
						Console.WriteLine( addIn.Object.GetType().InvokeMember( words[ 0 ], BindingFlags.InvokeMethod, null, addIn.Object, args ) );
						break;
				}
			}

			connect.OnBeginShutdown( ref custom );
			connect.OnDisconnection( ext_DisconnectMode.ext_dm_HostShutdown, ref custom );
			ide.Surface.Dispose();
		}
	}
}
