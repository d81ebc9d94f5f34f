namespace Interop.AspenSplash
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// The splash screen of the installed splash COM library, with only the members that
	/// LicenseTreeViewModel calls. The GUIDs here are this project's own and must match the
	/// registered type library.
	/// </summary>
	[Guid("3529B1FB-5B25-4ACB-A729-5DF1CEE16AB7")]
	[TypeIdentifier()]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[CoClass(typeof(SplashWindowClass))]
	public interface SplashWindow
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetSplashTimeout([In] int timeout);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ShowSplash2([In][MarshalAs(UnmanagedType.BStr)] string appName, [In][MarshalAs(UnmanagedType.BStr)] string suiteName, [In][MarshalAs(UnmanagedType.BStr)] string version, [In] int beginCopyYear, [In] short endCopyYear, [In][MarshalAs(UnmanagedType.BStr)] string copyright);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetStatusText([In][MarshalAs(UnmanagedType.BStr)] string text);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void HideSplash();
	}

	[Guid("1B752A26-8447-4539-9054-7E94A3A95D7D")]
	[ComImport()]
	[ClassInterface(ClassInterfaceType.None)]
	public class SplashWindowClass
	{
	}
}
