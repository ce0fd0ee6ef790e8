using System;
using System.Runtime.InteropServices;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using fsapi;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text; //for stringbuilder - do not delete

namespace VisualStudioJawsAddin
{
	/// <summary>
	/// COM clients create this add-in through this ProgId, so it must stay in step with the name
	/// the add-in is registered under.
	/// </summary>
	[ProgId("VisualStudioJawsAddin.Connect")]
	public class Connect : IDTExtensibility2 
	{
		private DTE2 _applicationObject;
		private AddIn _addInInstance;
		private DebuggerEvents _DebuggerEvents;

		#region class-local IDE mode enum
		/// <summary>
		/// Values start at 1, so no mode equals zero; the field below starts explicitly in Design.
		/// </summary>
		private enum IDEMode
		{
			Design = 1, 
			Debug = 2,
			Run = 3
		}
		#endregion
		private IDEMode _IDEMode = IDEMode.Design;

		public Connect()
		{
		}

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			_applicationObject = (DTE2) application;
			_addInInstance = (AddIn) addInInst;
			// Publishing this instance as AddIn.Object lets automation clients reach the public
			// methods below through the add-in object.
			_addInInstance.Object = this;
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}

		/// <summary>
		/// Every window except the active one is closed; vsSaveChangesPrompt asks the user about
		/// unsaved changes instead of discarding them.
		/// </summary>
		public void CloseNonactiveWindows()
		{
			foreach(Window window in _applicationObject.Windows)
			{
				// The active window is read again on each pass.
				Window activeWindow = _applicationObject.ActiveWindow;
				if ( window != activeWindow ) window.Close( vsSaveChanges.vsSaveChangesPrompt );
			}
			return;
		}

		/// <summary>
		/// Returns the 1-based caret line, or 0 when there is no active document or it is not a
		/// text document.
		/// </summary>
		public int CurrentLineNum()
		{
			Document doc = this._applicationObject.ActiveDocument;
			if (doc == null)
				return 0;

			if (doc.Type != "Text")
				return 0;

			TextSelection sel = (TextSelection)doc.Selection;
			EditPoint editPoint = sel.ActivePoint.CreateEditPoint();
			return editPoint.Line;

		}

		#region GetUIInformation

		#region helper methods
		/// <summary>
		/// Returns an empty string unless the active window is a designer whose primary selection
		/// is a Control. Example output: "button1 10 20 is contained in panel1 which is a Panel",
		/// followed by any overlap text.
		/// </summary>
		public string GetLocation()
		{

			// Get the Designer's host and also our current selected component within the designer
			IDesignerHost host = _applicationObject.ActiveWindow.Object as IDesignerHost;
			if ( host == null )
				return "";
			ISelectionService service = host.GetService( typeof( ISelectionService ) ) as ISelectionService;
			if ( service == null )
				return "";
			Control comp = service.PrimarySelection as Control;
			if ( comp == null )
				return "";

			// start building our return string
			StringBuilder sb = new StringBuilder();

			sb.Append( comp.Name );
			// if this is a UserControl then just return it's size since locations 
			// are irrelevant
			if ( comp is UserControl || comp is Form ) {
				sb.AppendFormat( " is a form with size: {0} {1}", comp.Size.Width, comp.Size.Height );

			} else {
				sb.AppendFormat( " {0} {1}", comp.Location.X, comp.Location.Y );
				// The container is named only when it is not the form or user control itself.
				if ( ( !( comp.Parent is UserControl ) && !( comp.Parent is Form ) ) ) {
					sb.AppendFormat( " is contained in {0} which is a {1}", comp.Parent.Name, comp.Parent.GetType().Name );
				}
			}

			// check if we are overlapping anything in our parent container
			sb.Append( CheckOverlap( comp ) );

			return sb.ToString();
		}

		/// <summary>
		/// Returns one "name is of type class" entry per component, joined with '|' in container
		/// order; MoveToComponent takes a 1-based position in this same order.
		/// </summary>
		public string GetComponentList()
		{

			// Get the Designer's host and also our current selected component within the designer
			IDesignerHost host = _applicationObject.ActiveWindow.Object as IDesignerHost;
			if ( host == null ) return "";

			ComponentCollection comps = host.Container.Components;

			// Support for something other than Controls - ie Components with no visual rep
			// will need to change this test here - this means these controls will not
			// be searchable in JAWS
			string[] items = new string[ comps.Count ];
			int i = 0;
			foreach ( object comp in comps ) {

				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties( comp );
				// The name is read through TypeDescriptor, so this loop does not require each
				// component to be a Control.
				PropertyDescriptor descriptor = properties[ "Name" ];

				items[ i ] = descriptor.GetValue( comp ) + " is of type " + TypeDescriptor.GetClassName( comp );
				i++;
			}

			return string.Join( "|", items );
		}

		public bool MoveToComponent( int iSelectedComponent )
		{
			// Get the Designer's host and also our current selected component within the designer
			// this call comes in to us with an index based on one so we need to subtract
			// 1 to get a proper array indx..
			IDesignerHost host = _applicationObject.ActiveWindow.Object as IDesignerHost;
			if ( host == null ) return false;

			ComponentCollection comps = host.Container.Components;

			// Position 1 maps to comps[0].
			IComponent comp = comps[ iSelectedComponent - 1 ];

			ISelectionService myService = (ISelectionService)host.GetService( typeof( ISelectionService ) );

			IComponent[] selectedControls = new IComponent[ 1 ];
			selectedControls[ 0 ] = comp;

			// Replace drops the previous selection so only this component stays selected.
			myService.SetSelectedComponents( selectedControls, SelectionTypes.Replace );
			return true;
		}
		#endregion

		#region winforms/webforms COM methods

		#region Control Navigation helpers

		/// <summary>
		/// Returns the number of the last line, 0 when there is no text document, and -1 when the
		/// edit point cannot be created or moved.
		/// </summary>
		public int NumLines()
		{

			Document doc = this._applicationObject.ActiveDocument;
			if ( doc == null )
				return 0;

			if ( doc.Type != "Text" )
				return 0;

			int numLines = 0;
			try {
				TextSelection sel = (TextSelection)doc.Selection;
				EditPoint editPoint = sel.ActivePoint.CreateEditPoint();
				// EndOfDocument moves only this edit point, so the caret stays where it was.
				editPoint.EndOfDocument();
				numLines = editPoint.Line;
			} catch ( Exception ) {
				numLines = -1;
			}
			return numLines;
		}

		/// <summary>
		/// Checks to see if current control overlaps any other controls
		/// </summary>
		/// <param name="current"></param>
		/// <returns></returns>
		private string CheckOverlap( Control current )
		{
			StringBuilder returnString = new StringBuilder();

			// Location is relative to the parent, so all bounds compared here share the parent's
			// coordinates. IntersectsWith needs a real overlap: a 10x10 control at 0,0 and one at
			// 10,0 only touch and are not reported.
			Rectangle currentBounds = new Rectangle( current.Location, current.Size );
			foreach ( Control parentControl in current.Parent.Controls ) {
				if ( parentControl != current ) {
					Rectangle bounds = new Rectangle( parentControl.Location, parentControl.Size );
					if ( currentBounds.IntersectsWith( bounds ) ) {
						// Entries are appended with no separator; an empty result means nothing
						// overlaps.
						returnString.AppendFormat( "{0} overlaps {1}", current.Name, parentControl.Name );
					}
				}
			}
			return returnString.ToString();
		}
		#endregion

		#region variable/symbol helpers
		public string GetVariableValue()
		{
			if ( this._applicationObject == null ) return null; //generally when the IDE is closing itself
			string symbol = SymbolFinder.GetSymbolAtCaret( this._applicationObject.ActiveDocument );
			if ( symbol == null ) return null; //no symbol under the caret
			// Evaluates the symbol in the current debugger context with auto-expand rules and a
			// 500 ms timeout.
			Expression exp = _applicationObject.Debugger.GetExpression( symbol, true, 500 );

			// Example result: "count = 3".
			return String.Format( "{0} = {1}", symbol,exp.Value.ToString() );
		}
		#endregion

		#endregion

		#endregion

		#region Debugger event handlers

		/// <summary>
		/// These handlers match the DebuggerEvents delegate signatures and only record which mode
		/// the IDE is in.
		/// </summary>
		private void OnEnterBreakMode( EnvDTE.dbgEventReason Reason, ref EnvDTE.dbgExecutionAction ExecutionAction )
		{
			// Change mode
			_IDEMode = Connect.IDEMode.Debug;
		}

		private void OnEnterDesignMode( EnvDTE.dbgEventReason Reason )
		{
			// Change mode
			_IDEMode = Connect.IDEMode.Design;
		}

		private void OnEnterRunMode( EnvDTE.dbgEventReason Reason)
		{
			// Change mode
			_IDEMode = Connect.IDEMode.Run;
		}
		

		#endregion

		#region Standalone SayIt
		/// <summary>
		/// Say things without going through the JawsApi object - JAWS
		/// will announce what is spoken even if no code window is active
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private bool SayIt( string s )
		{
			// A new JAWS COM object is created on every call.
			JawsApiClass api = new JawsApiClass();

			api.SayString( s, false );
			return true;
		}

		/// <summary>
		/// Say things without going through the JawsApi object - JAWS
		/// will announce what is spoken even if no code window is active
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private bool SayIt( string s, params object[] args )
		{
			JawsApiClass api = new JawsApiClass();

			// s is a composite format string, so literal braces in it must be doubled.
			api.SayString( String.Format( s, args ), false );
			return true;
		}
		#endregion

	}
}
