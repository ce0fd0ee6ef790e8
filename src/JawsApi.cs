/*
 * Declares COM interop bindings for the JAWS automation object, which the add-in's SayIt methods
 * create and call to speak text. IJawsApi lists six dispatchable calls by DispId, JawsApi ties
 * that interface to its creatable coclass, and JawsApiClass provides extern members that the
 * runtime forwards to the COM object.
 */
using System.Runtime.InteropServices;

namespace fsapi
{
	[ComImport, Guid( "123DEDB4-2CF6-429C-A2AB-CC809E5516CE" ), TypeLibType( TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable )]
	public interface IJawsApi
	{
		[DispId( 1 )]
		bool RunScript( [In, MarshalAs( UnmanagedType.BStr )] string ScriptName );
		[DispId( 2 )]
		bool SayString( [In, MarshalAs( UnmanagedType.BStr )] string StringToSpeak, [In] bool bFlush );
		[DispId( 3 )]
		void StopSpeech();
		[DispId( 4 )]
		bool Enable( [In] bool vbNoDDIHooks );
		[DispId( 5 )]
		bool Disable();
		[DispId( 6 )]
		bool RunFunction( [In, MarshalAs( UnmanagedType.BStr )] string FunctionName );
	}

	/// <summary>
	/// The CoClass attribute lets code write new JawsApi() and receive a JawsApiClass instance.
	/// </summary>
	[ComImport, Guid( "123DEDB4-2CF6-429C-A2AB-CC809E5516CE" ), CoClass( typeof( JawsApiClass ) )]
	public interface JawsApi : IJawsApi
	{
	}

	[ComImport, ClassInterface( ClassInterfaceType.None ), Guid( "CCE5B1E5-B2ED-45D5-B09F-8EC54B75ABF4" ), TypeLibType( TypeLibTypeFlags.FCanCreate )]
	public class JawsApiClass : JawsApi, IJawsApi
	{
		/// <summary>
		/// Each DispId here matches the same-named method on IJawsApi, although the declaration
		/// order differs.
		/// </summary>
		[DispId( 5 )]
		public virtual extern bool Disable();
		[DispId( 4 )]
		public virtual extern bool Enable( [In] bool vbNoDDIHooks );
		[DispId( 6 )]
		public virtual extern bool RunFunction( [In, MarshalAs( UnmanagedType.BStr )] string FunctionName );
		[DispId( 1 )]
		public virtual extern bool RunScript( [In, MarshalAs( UnmanagedType.BStr )] string ScriptName );
		[DispId( 2 )]
		public virtual extern bool SayString( [In, MarshalAs( UnmanagedType.BStr )] string StringToSpeak, [In] bool bFlush );
		[DispId( 3 )]
		public virtual extern void StopSpeech();
	}
}
