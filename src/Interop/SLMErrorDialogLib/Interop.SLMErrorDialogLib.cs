namespace Interop.SLMErrorDialogLib
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// The common error dialog of the installed error dialog COM library, with only the members
	/// that LicenseTreeViewModel calls. The GUIDs here are this project's own and must match the
	/// registered type library.
	/// </summary>
	[Guid("FB500FD4-8765-491F-9E0C-C19B5838DF10")]
	[TypeIdentifier()]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[CoClass(typeof(SLMCommonErrorDialogObjectClass))]
	public interface SLMCommonErrorDialogObject
	{
		int InformationFlag
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Display([In][MarshalAs(UnmanagedType.BStr)] string license, [In][MarshalAs(UnmanagedType.BStr)] string error);
	}

	[Guid("36D3675D-4147-4BFB-AAE7-FCD3A2A93495")]
	[ComImport()]
	[ClassInterface(ClassInterfaceType.None)]
	public class SLMCommonErrorDialogObjectClass
	{
	}
}
