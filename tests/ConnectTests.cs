/*
 * Checks Connect's script methods against the Ide object, with a fresh Ide, StandInAddIn and
 * Connect for every test and the design surface disposed after each. Each test shapes the Ide
 * first, by opening a temporary file in the code window, adding controls to the designer form,
 * setting debugger locals or moving the caret. It then calls Connect directly and checks its
 * answer or the Ide's state. Until Open runs, the code window is absent from the window list, so
 * ActiveDocument is null.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using VisualStudio;
using Xunit;

namespace VisualStudioJawsAddin.Tests
{
	/// <summary>
	/// The add-in's jobs, loaded into the Visual Studio stand-in as the example loads it
	/// </summary>
	public class ConnectTests : IDisposable
	{
		private readonly Ide _ide = new Ide();
		private readonly StandInAddIn _addIn = new StandInAddIn();
		private readonly Connect _connect = new Connect();

		/// <summary>
		/// Only OnConnection runs here; OnStartupComplete is called only in LoadingHandsTheAddInOn.
		/// </summary>
		public ConnectTests()
		{
			Array custom = new object[ 0 ];
			_connect.OnConnection( (DTE2)_ide.Proxy, ext_ConnectMode.ext_cm_AfterStartup, (AddIn)_addIn.Proxy, ref custom );
		}

		public void Dispose()
		{
			_ide.Surface.Dispose();
		}

		private void Open( string text )
		{
			// Ide.Open reads the whole file into lines at once, so the file can be deleted right
			// after.
			string file = Path.GetTempFileName();
			File.WriteAllText( file, text );
			_ide.Open( file );
			File.Delete( file );
		}

		/// <summary>
		/// Builds Form1 holding panel1 (which holds button1), label1 and checkBox1, in that
		/// creation order. label1 spans x 300 to 380 and y 10 to 30, and checkBox1 spans x 320 to
		/// 420 and y 15 to 35, so the two overlap.
		/// </summary>
		private void AddControls()
		{
			_ide.AddControl( "Panel", "panel1", new Rectangle( 10, 10, 200, 100 ), null );
			_ide.AddControl( "Button", "button1", new Rectangle( 20, 20, 75, 23 ), "panel1" );
			_ide.AddControl( "Label", "label1", new Rectangle( 300, 10, 80, 20 ), null );
			_ide.AddControl( "CheckBox", "checkBox1", new Rectangle( 320, 15, 100, 20 ), null );
		}

		[Fact]
		public void LoadingHandsTheAddInOn()
		{
			Array custom = new object[ 0 ];
			_connect.OnStartupComplete( ref custom );
			Assert.Same( _connect, _addIn.Object );
			_connect.OnBeginShutdown( ref custom );
			_connect.OnDisconnection( ext_DisconnectMode.ext_dm_HostShutdown, ref custom );
		}

		[Fact]
		public void CurrentLineNumIsTheCaretsLine()
		{
			Open( "int a;\nint b;\nint c;" );
			_ide.MoveCaret( 2, 3, false );
			Assert.Equal( 2, _connect.CurrentLineNum() );
		}

		[Fact]
		public void NumLinesCountsTheDocumentsLines()
		{
			Open( "int a;\nint b;\nint c;" );
			Assert.Equal( 3, _connect.NumLines() );
		}

		[Fact]
		public void CodeMethodsAnswerNothingWithNoDocument()
		{
			Assert.Equal( 0, _connect.CurrentLineNum() );
			Assert.Equal( 0, _connect.NumLines() );
			Assert.Null( _connect.GetVariableValue() );
		}

		/// <summary>
		/// Columns are 1-based: column 10 of "total = count + 1;" is the 'o' of count, column 7 of
		/// "x = a.b;" is 'b', and column 8 of "x = p-&gt;x;" is the x after "-&gt;". When caret
		/// equals selectTo the selection is empty and the symbol at the caret is used; in the last
		/// row, columns 5 to 20 select offsets 4 to 18, "other.total + 1".
		/// </summary>
		[Theory]
		[InlineData( "total = count + 1;", 10, 10, "count" )]
		[InlineData( "x = a.b;", 7, 7, "a.b" )]
		[InlineData( "x = p->x;", 8, 8, "p->x" )]
		[InlineData( "total = count", 9, 9, "count" )]
		[InlineData( "x = other.total + 1;", 5, 20, "other.total + 1" )]
		public void GetVariableValueEvaluatesTheSymbolAtTheCaretOrTheSelection( string line, int caret, int selectTo, string symbol )
		{
			Open( line );
			_ide.Debugger.Locals[ symbol ] = "4";
			_ide.MoveCaret( 1, caret, false );
			_ide.MoveCaret( 1, selectTo, true );
			Assert.Equal( symbol + " = 4", _connect.GetVariableValue() );
		}

		[Theory]
		[InlineData( 6 )]
		[InlineData( 15 )]
		public void GetVariableValueOnWhitespaceOrPastTheLinesEndAnswersNothing( int caret )
		{
			Open( "total = count;" );
			_ide.MoveCaret( 1, caret, false );
			Assert.Null( _connect.GetVariableValue() );
		}

		[Fact]
		public void GetComponentListNamesEachComponentAndItsType()
		{
			AddControls();
			Assert.Equal( "Form1 is of type System.Windows.Forms.Form|panel1 is of type System.Windows.Forms.Panel|button1 is of type System.Windows.Forms.Button"
				+ "|label1 is of type System.Windows.Forms.Label|checkBox1 is of type System.Windows.Forms.CheckBox", _connect.GetComponentList() );
		}

		[Fact]
		public void MoveToComponentSelectsTheNthComponent()
		{
			AddControls();
			// Components count from 1 in creation order: Form1 is 1, panel1 is 2, button1 is 3.
			Assert.True( _connect.MoveToComponent( 3 ) );
			Assert.Same( _ide.Host.Container.Components[ "button1" ], ( (ISelectionService)_ide.Host.GetService( typeof( ISelectionService ) ) ).PrimarySelection );
		}

		[Theory]
		[InlineData( 1, "Form1 is a form with size: 300 300" )]
		[InlineData( 2, "panel1 10 10" )]
		[InlineData( 3, "button1 20 20 is contained in panel1 which is a Panel" )]
		[InlineData( 4, "label1 300 10label1 overlaps checkBox1" )]
		public void GetLocationTellsWhereTheSelectedControlStands( int component, string location )
		{
			// button1's 20 20 are the bounds it was given inside panel1, and in row 4 the overlap
			// note follows label1's coordinates with no separator.
			AddControls();
			_connect.MoveToComponent( component );
			Assert.Equal( location, _connect.GetLocation() );
		}

		[Fact]
		public void DesignerMethodsAnswerNothingInTheCodeWindow()
		{
			// Open makes the code window active, so the designer methods answer empty text or
			// false.
			Open( "int a;" );
			Assert.Equal( "", _connect.GetComponentList() );
			Assert.False( _connect.MoveToComponent( 1 ) );
			Assert.Equal( "", _connect.GetLocation() );
		}

		[Fact]
		public void CloseNonactiveWindowsClosesAllButTheActiveWindow()
		{
			Open( "int a;" );
			// Both windows are listed after Open, so closing the non-active ones must leave only
			// the designer.
			_ide.ActiveWindow = _ide.DesignerWindow;
			_connect.CloseNonactiveWindows();
			Assert.Equal( new[] { _ide.DesignerWindow }, _ide.Windows.Items );
		}
	}
}
