/*
 * Declares the small part of Word's COM object model used for automation: an Application exposes
 * Documents and ActiveDocument, Documents.Open returns a Document, Document offers SaveAs and
 * Close, and Application offers Quit. Each interface binds to the matching Word COM interface by
 * GUID. WdSaveFormat holds only the PDF save value, and WdWindowState holds the window states.
 * CS1591 warnings about missing XML docs are turned off for this block and turned back on at the
 * end.
 */
#pragma warning disable CS1591

namespace Microsoft.Office.Interop.Word
{
	#region Interfaces

	/// <summary>
	/// This interface is called through its vtable, not through IDispatch. TypeIdentifier makes it
	/// type-equivalent to Word's own Documents interface, so no Word interop assembly is needed at
	/// run time. DefaultMember marks Item as the default member.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport()]
	[global::System.Runtime.InteropServices.Guid("0002096C-0000-0000-C000-000000000046")]
	[global::System.Reflection.DefaultMember("Item")]
	[global::System.Runtime.InteropServices.TypeIdentifier()]
	public interface Documents : global::System.Collections.IEnumerable
	{
		/// <summary>
		/// The CLR reads this name as a placeholder that reserves 15 vtable slots, so Open lands in
		/// the right slot. Removing it, or adding or reordering members before Open, shifts every
		/// later slot.
		/// </summary>
		void _VtblGap1_15();
		/// <summary>
		/// InternalCall marks a method that the runtime forwards to the COM object. DispId 19 gives
		/// the member's dispatch id, and the result is marshaled as an interface pointer.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(19)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		Document Open(
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object FileName,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object ConfirmConversions,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object ReadOnly,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object AddToRecentFiles,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object PasswordDocument,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object PasswordTemplate,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object Revert,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object WritePasswordDocument,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object WritePasswordTemplate,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object Format,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object Encoding,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object Visible,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object OpenAndRepair,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object DocumentDirection,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object NoEncodingDialog,
			[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object XMLTransform);
	}

	/// <summary>
	/// Because it is IDispatch-only, members are resolved by name at run time, so their order here
	/// does not matter and unlisted Word members can be left out.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.Guid("00020970-0000-0000-C000-000000000046"), global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
	public interface _Application
	{
		Application Application { get; }
		Documents Documents { get; }
		Document ActiveDocument { get; }
		bool Visible { get; set; }
		WdWindowState WindowState { get; set; }
		/// <summary>
		/// Each argument is a ref object, and Missing.Value lets Word use its default for that
		/// argument.
		/// </summary>
		void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
	}

	/// <summary>
	/// Has the same GUID as _Application and no members of its own, so callers can use the
	/// Application name with the inherited members.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.Guid("00020970-0000-0000-C000-000000000046"), global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
	public interface Application : _Application
	{
	}

	/// <summary>
	/// Also IDispatch-only, so SaveAs and Close are bound by name when called.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.Guid("0002096B-0000-0000-C000-000000000046"), global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
	public interface _Document
	{
		/// <summary>
		/// FileFormat takes a boxed WdSaveFormat value such as wdFormatPDF. The other arguments may
		/// be Missing.Value.
		/// </summary>
		void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
			ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
			ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
			ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks);
		/// <summary>
		/// Takes the same kind of ref object arguments as Application.Quit.
		/// </summary>
		void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
	}

	[global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.Guid("0002096B-0000-0000-C000-000000000046"), global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
	public interface Document : _Document
	{
	}

	#endregion

	#region Enumerations

	/// <summary>
	/// The scope GUID and full name in TypeIdentifier make this enum equivalent to Word's
	/// WdWindowState.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("458C4ACC-B973-3A1A-8E72-F3361D5D9F55")]
	[global::System.Runtime.InteropServices.TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdWindowState")]
	public enum WdWindowState
	{
		wdWindowStateNormal = 0,
		wdWindowStateMaximize = 1,
		wdWindowStateMinimize = 2
	}

	/// <summary>
	/// Has a single member, whose value is what SaveAs takes as FileFormat to write a PDF.
	/// </summary>
	public enum WdSaveFormat
	{
		wdFormatPDF = 17
	}

	#endregion
}
#pragma warning restore CS1591
