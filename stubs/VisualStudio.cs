// A stand-in for Visual Studio, the host that loads the add-in. It is not Visual Studio: it serves
// the real EnvDTE interfaces through proxies, with one code window over a file's lines, one Windows
// Forms designer window (Mono's real DesignSurface), a debugger that knows the variables it is given,
// and the add-in's AddIn object. Only the members that the add-in calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;

namespace VisualStudio
{
	/// <summary>
	/// Hands each call made through an EnvDTE interface to the member of the same name on a stand-in object
	/// </summary>
	public class StandInProxy : RealProxy, IRemotingTypeInfo
	{
		public readonly object Target;

		public StandInProxy( object target ) : base( typeof( IDisposable ) ) { Target = target; }

		public string TypeName { get; set; }

		public bool CanCastTo( Type fromType, object o ) { return true; }

		public override IMessage Invoke( IMessage msg )
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			object[] args = call.Args.Select( a => RemotingServices.IsTransparentProxy( a ) ? ( (StandInProxy)RemotingServices.GetRealProxy( a ) ).Target : a ).ToArray();
			try {
				object result = Target.GetType().GetMethod( call.MethodName, (Type[])call.MethodSignature ).Invoke( Target, args );
				StandIn standIn = result as StandIn;
				return new ReturnMessage( standIn != null ? standIn.Proxy : result, null, 0, call.LogicalCallContext, call );
			} catch ( TargetInvocationException e ) {
				return new ReturnMessage( e.InnerException, call );
			}
		}
	}

	/// <summary>
	/// A plain object of the stand-in, handed out through its one proxy
	/// </summary>
	public abstract class StandIn
	{
		private object _proxy;

		public object Proxy { get { return _proxy ?? ( _proxy = new StandInProxy( this ).GetTransparentProxy() ); } }
	}

	/// <summary>
	/// The IDE (DTE2): its windows, the code window's document and the debugger
	/// </summary>
	public class Ide : StandIn
	{
		public WindowList Windows { get; } = new WindowList();
		public readonly StandInWindow CodeWindow;
		public readonly StandInWindow DesignerWindow;
		public StandInDebugger Debugger { get; } = new StandInDebugger();
		public readonly DesignSurface Surface;
		public readonly IDesignerHost Host;
		public StandInWindow ActiveWindow { get; set; }
		private TextDocument _document;

		public Ide()
		{
			CodeWindow = new StandInWindow( Windows, null );
			Surface = new DesignSurface( typeof( Form ) );
			Host = (IDesignerHost)Surface.GetService( typeof( IDesignerHost ) );
			Host.RootComponent.Site.Name = ( (Control)Host.RootComponent ).Name = "Form1";
			DesignerWindow = new StandInWindow( Windows, Host );
			Windows.Items.Add( DesignerWindow );
			ActiveWindow = DesignerWindow;
		}

		public TextDocument ActiveDocument { get { return Windows.Items.Contains( CodeWindow ) ? _document : null; } }

		/// <summary>
		/// Shows the file in the code window, caret at line 1, column 1, and makes it active
		/// </summary>
		public void Open( string file )
		{
			_document = new TextDocument( File.ReadAllText( file ).Replace( "\r\n", "\n" ).Split( '\n' ) );
			if ( !Windows.Items.Contains( CodeWindow ) ) Windows.Items.Add( CodeWindow );
			ActiveWindow = CodeWindow;
		}

		/// <summary>
		/// Moves the caret; with select, the text from the old caret to there is selected
		/// </summary>
		public void MoveCaret( int line, int column, bool select )
		{
			TextPoint point = new TextPoint( _document.Lines, line, column );
			_document.Selection.Anchor = select ? _document.Selection.ActivePoint : point;
			_document.Selection.ActivePoint = point;
		}

		/// <summary>
		/// Adds a control of System.Windows.Forms to the form, or into the named parent control
		/// </summary>
		public void AddControl( string type, string name, Rectangle bounds, string parent )
		{
			Control control = (Control)Host.CreateComponent( typeof( Form ).Assembly.GetType( "System.Windows.Forms." + type, true ), name );
			control.Name = name;
			control.Bounds = bounds;
			( (Control)( parent == null ? Host.RootComponent : Host.Container.Components[ parent ] ) ).Controls.Add( control );
		}
	}

	public class WindowList : StandIn
	{
		public readonly List<StandInWindow> Items = new List<StandInWindow>();

		public IEnumerator GetEnumerator() { return Items.Select( w => w.Proxy ).ToList().GetEnumerator(); }
	}

	public class StandInWindow : StandIn
	{
		private readonly WindowList _windows;

		public StandInWindow( WindowList windows, object windowObject ) { _windows = windows; Object = windowObject; }

		/// <summary>
		/// The designer's IDesignerHost in the designer window; nothing in the code window
		/// </summary>
		public object Object { get; private set; }

		/// <summary>
		/// The saveChanges argument is ignored here; Visual Studio's Window.Close uses it to decide
		/// whether to save.
		/// </summary>
		public void Close( EnvDTE.vsSaveChanges saveChanges ) { _windows.Items.Remove( this ); }
	}

	public class TextDocument : StandIn
	{
		public readonly string[] Lines;

		public TextDocument( string[] lines ) { Lines = lines; Selection = new Selection( new TextPoint( lines, 1, 1 ) ); }

		public string Type { get { return "Text"; } }

		public Selection Selection { get; private set; }
	}

	public class Selection : StandIn
	{
		public Selection( TextPoint caret ) { Anchor = ActivePoint = caret; }

		public TextPoint Anchor { get; set; }

		public TextPoint ActivePoint { get; set; }

		public bool IsEmpty { get { return Anchor.Offset == ActivePoint.Offset; } }

		public string Text { get { return Anchor.GetText( ActivePoint ); } }
	}

	/// <summary>
	/// A point in the lines of a document, 1-based; serves as VirtualPoint and EditPoint
	/// </summary>
	public class TextPoint : StandIn
	{
		private readonly string[] _lines;

		public TextPoint( string[] lines, int line, int lineCharOffset ) { _lines = lines; Line = line; LineCharOffset = lineCharOffset; }

		public int Line { get; private set; }

		public int LineCharOffset { get; private set; }

		public int Offset { get { return _lines.Take( Line - 1 ).Sum( l => l.Length + 1 ) + LineCharOffset - 1; } }

		public TextPoint CreateEditPoint() { return new TextPoint( _lines, Line, LineCharOffset ); }

		public void StartOfLine() { LineCharOffset = 1; }

		public void EndOfLine() { LineCharOffset = _lines[ Line - 1 ].Length + 1; }

		public void EndOfDocument() { Line = _lines.Length; EndOfLine(); }

		/// <summary>
		/// Only a point is taken here; a count throws on the cast, whereas EnvDTE's
		/// EditPoint.GetText also accepts a character count.
		/// </summary>
		public string GetText( object pointOrCount )
		{
			int other = ( (TextPoint)pointOrCount ).Offset;
			return string.Join( "\n", _lines ).Substring( Math.Min( Offset, other ), Math.Abs( Offset - other ) );
		}
	}

	public class StandInDebugger : StandIn
	{
		public readonly Dictionary<string, string> Locals = new Dictionary<string, string>();

		/// <summary>
		/// The auto-expand and timeout arguments are ignored; an unknown name gives the error text
		/// as the value.
		/// </summary>
		public Expression GetExpression( string expressionText, bool useAutoExpandRules, int timeout )
		{
			string value;
			if ( !Locals.TryGetValue( expressionText, out value ) )
				value = string.Format( "error CS0103: The name '{0}' does not exist in the current context", expressionText );
			return new Expression { Value = value };
		}
	}

	public class Expression : StandIn
	{
		public string Value { get; set; }
	}

	public class StandInAddIn : StandIn
	{
		public object Object { get; set; }
	}
}
