namespace Interop.ASPENABOUTBOXLib
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// The about box of the installed about box COM library, with only the members that
	/// LicenseTreeViewModel calls. The GUIDs here are this project's own and must match the
	/// registered type library.
	/// </summary>
	[Guid("1E4E75BE-7DCB-494A-AA19-3222DB5104D9")]
	[TypeIdentifier()]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[CoClass(typeof(AspenAboutBoxClass))]
	public interface AspenAboutBox
	{
		string AppName
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string AppVersion
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string ExternalVersion
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string BeginCopyDate
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string EndCopyDate
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Show();
	}

	[Guid("B997EA90-4B43-4DB7-BEAB-46121E352EBC")]
	[ComImport()]
	[ClassInterface(ClassInterfaceType.None)]
	public class AspenAboutBoxClass
	{
	}
}
