/*
 * Declares managed views of three Windows Shell COM interfaces that lead from a folder item to its
 * verbs: FolderItem.Verbs returns a FolderItemVerbs collection, which can be enumerated, and each
 * FolderItemVerb has a Name and a DoIt that runs it. Each interface is tied to its native
 * counterpart by its Guid and marked TypeIdentifier for type equivalence. Members must sit at
 * fixed vtable positions, so the _VtblGap methods fill the slots of members not declared here.
 */
using System;

namespace Shell32
{
	/// <summary>
	/// Name carries both DispId 0 and the DefaultMember attribute, so it is the default property of
	/// a folder item.
	/// </summary>
	[System.Runtime.InteropServices.TypeIdentifier]
	[System.Runtime.InteropServices.Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
	[System.Reflection.DefaultMember("Name")]
	[System.Runtime.InteropServices.ComImport]
	public interface FolderItem
	{
		// Properties
		void _VtblGap1_2();
		/// <summary>
		/// The _VtblGap1_2 entry above reserves two vtable slots, so Name begins at the third;
		/// removing or reordering it would bind Name to the wrong native method.
		/// </summary>
		[System.Runtime.InteropServices.DispId(0)]
		string Name
		{
			// InternalCall with no body: the runtime forwards the call to the COM object and
			// marshals the returned BSTR into a string.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			// The setter passes the new name in as a BSTR, and it shares DispId 0 with the getter
			// as one property.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0)]
			[param: System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}

		// Methods
		void _VtblGap2_11();
		/// <summary>
		/// Comes after an eleven-slot gap, so its position depends on both gaps above; the result
		/// is marshalled as a COM interface pointer wrapped as FolderItemVerbs.
		/// </summary>
		[System.Runtime.InteropServices.DispId(0x6002000F)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		FolderItemVerbs Verbs();
	}
	[System.Runtime.InteropServices.TypeIdentifier]
	[System.Runtime.InteropServices.ComImport]
	[System.Runtime.InteropServices.Guid("08EC3E00-50B0-11CF-960C-0080C7F4EE85")]
	[System.Reflection.DefaultMember("Name")]
	public interface FolderItemVerb
	{
		// Properties
		void _VtblGap1_2();
		/// <summary>
		/// Only a getter is declared, so Name is read-only through this view; it also follows a
		/// two-slot gap.
		/// </summary>
		[System.Runtime.InteropServices.DispId(0)]
		string Name
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
		}

		// Methods
		[System.Runtime.InteropServices.DispId(0x60020003)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void DoIt();
	}
	/// <summary>
	/// Extends IEnumerable, so a foreach over the verbs goes through the GetEnumerator declared
	/// below.
	/// </summary>
	[System.Runtime.InteropServices.TypeIdentifier]
	[System.Runtime.InteropServices.ComImport]
	[System.Runtime.InteropServices.Guid("1F8352C0-50B0-11CF-960C-0080C7F4EE85")]
	public interface FolderItemVerbs : System.Collections.IEnumerable
	{
		// Methods
		void _VtblGap1_4();
		/// <summary>
		/// DispId -4 is the standard COM new-enum id, and four slots are skipped before it. The
		/// custom marshaler turns the returned IEnumVARIANT into a .NET IEnumerator, and new
		/// redeclares IEnumerable.GetEnumerator with that marshalling.
		/// </summary>
		[System.Runtime.InteropServices.DispId(-4)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		new System.Collections.IEnumerator GetEnumerator();
	}
}
