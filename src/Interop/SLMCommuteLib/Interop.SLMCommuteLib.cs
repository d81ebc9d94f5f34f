/*
 * Declares COM interop types for a licensing library: two enums, the ICSSCommute interface that
 * the commute code calls, the ISecServer interface with checkout, validate and release calls,
 * three member-less interfaces, and the SecServer/SecServerClass pair that lets C# create the COM
 * object with new. Method bodies come from the runtime's COM call path (InternalCall, Runtime),
 * and strings cross as BSTRs. TypeIdentifier marks types that the runtime treats as equivalent to
 * other declarations with the same GUID and name.
 */
namespace Interop.SLMCommuteLib
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Values follow declaration order: liNotCritical = 0 and liCritical = 1. These numbers must
	/// match the COM library.
	/// </summary>
	[TypeIdentifier("1460FDB3-752B-11D4-B067-0090271CF383", "Interop.SLMCommuteLib.LicenseImportance_enum")]
	public enum LicenseImportance_enum
	{
		liNotCritical,
		liCritical
	}

	/// <summary>
	/// ls_NOLIC = 0, ls_Pending = 1, ls_OK = 2, by declaration order.
	/// </summary>
	[TypeIdentifier("1460FDB3-752B-11D4-B067-0090271CF383", "Interop.SLMCommuteLib.LicenseStatus_enum")]
	public enum LicenseStatus_enum
	{
		ls_NOLIC,
		ls_Pending,
		ls_OK
	}

	/// <summary>
	/// This is an IUnknown-based interface, so each method's vtable slot follows its position in
	/// this declaration. Reordering or inserting methods would make calls land on the wrong native
	/// method.
	/// </summary>
	[Guid("1460FDB9-752B-11D4-B067-0090271CF383")]
	[TypeIdentifier()]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICSSCommute
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetBroadcastServerList();

		/// <summary>
		/// Returns two strings: the return value and the forceServers out BSTR.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetConfiguredServerList([MarshalAs(UnmanagedType.BStr)] out string forceServers);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetServerLicenseList([In][MarshalAs(UnmanagedType.BStr)] string server);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetCommutedLicenseList();

		/// <summary>
		/// licenses uses the comma-separated entry format described in SLMData, and days is a plain
		/// int.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string CommuteLicenses([In][MarshalAs(UnmanagedType.BStr)] string server, [In][MarshalAs(UnmanagedType.BStr)] string licenses, [In] int days);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string UnCommuteLicenses([In][MarshalAs(UnmanagedType.BStr)] string server, [In][MarshalAs(UnmanagedType.BStr)] string licenses);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetCommutedLicenses();

		/// <summary>
		/// Like GetConfiguredServerList, this yields both a returned string and an out string.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetCommuterLicensesOnServer([In][MarshalAs(UnmanagedType.BStr)] string server, [MarshalAs(UnmanagedType.BStr)] out string licenses);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		bool IsInsideVirtualMachine();

		/// <summary>
		/// Takes a token count as well as the day count used by CommuteLicenses.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string CommuteLicensesByTokens([In][MarshalAs(UnmanagedType.BStr)] string server, [In][MarshalAs(UnmanagedType.BStr)] string licenses, [In] int tokens, [In] int days);
	}

	/// <summary>
	/// The runtime does not place base-interface members in this vtable, so ISecServer's own
	/// methods take the slots right after IUnknown's.
	/// </summary>
	[Guid("A61D34E7-943C-4B91-A7CB-EFEC599ED919")]
	[TypeIdentifier()]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISecServer : ISecServer4
	{
		/// <summary>
		/// The Optional attribute lets callers omit the callback and importance arguments.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string CheckoutLicense(
		[In][MarshalAs(UnmanagedType.BStr)] string license,
		[In][MarshalAs(UnmanagedType.BStr)] string licversion,
		out int cookie, [In][Optional][MarshalAs(UnmanagedType.Interface)] ISecCallback lostLicenseCallback,
		[In][Optional] LicenseImportance_enum importance);

		/// <summary>
		/// waitforit is passed as an int, not a bool.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		LicenseStatus_enum ValidateLicense([In] int cookie, [In] int waitforit);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ReleaseLicense([In] int cookie);

		/// <summary>
		/// errstring is passed by ref as a BSTR, so the callee can replace the caller's string.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void InitStandaloneSystem([MarshalAs(UnmanagedType.BStr)] string LicenseName, [MarshalAs(UnmanagedType.BStr)] string LicenseVersion, [MarshalAs(UnmanagedType.BStr)] ref string errstring);
	}

	/// <summary>
	/// The base of ISecServer. Nothing here calls its members, so none are declared.
	/// </summary>
	[Guid("59A23826-1603-41E8-A877-C97EE06991A0")]
	[TypeIdentifier()]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISecServer4
	{
	}

	/// <summary>
	/// The callback that CheckoutLicense takes for a lost license; the callers pass null.
	/// </summary>
	[Guid("0E76232A-22AD-4FDC-97F0-30EA4D149958")]
	[TypeIdentifier()]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISecCallback
	{
	}

	/// <summary>
	/// A further interface of the SecServer object; the callers only query for it.
	/// </summary>
	[Guid("D3EECAFA-84E0-4600-BED9-F12906ADB774")]
	[TypeIdentifier()]
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISLMUtility
	{
	}

	/// <summary>
	/// Coclass interface of ISecServer: "new SecServer()" creates the COM class SecServerClass,
	/// the same class that Type.GetTypeFromCLSID reaches with its CLSID. It has no TypeIdentifier:
	/// with ISecServer's Guid that would make the two one equivalent type.
	/// </summary>
	[Guid("A61D34E7-943C-4B91-A7CB-EFEC599ED919")]
	[ComImport()]
	[CoClass(typeof(SecServerClass))]
	public interface SecServer : ISecServer
	{
	}

	/// <summary>
	/// ClassInterfaceType.None means no class interface is generated; its members are reached only
	/// through the interfaces. This Guid is the CLSID that new SecServer() creates.
	/// </summary>
	[Guid("1460FDB4-752B-11D4-B067-0090271CF383")]
	[ComImport()]
	[ClassInterface(ClassInterfaceType.None)]
	public class SecServerClass
	{
	}
}
