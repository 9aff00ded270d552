/*
 * P/Invoke bindings for the native pmconvert.dll, all using the cdecl convention and UTF-16
 * strings. MarioFun runs the operation chosen by a code constant on a JSON input string and can
 * return a native string through outstr. KQueryFileInfo copies that string and then passes the
 * pointer to MarioRelease.
 */
using System;
using System.Runtime.InteropServices;


namespace fpconvert
{
	public class PDF
	{
		public static int SUBCODE_UPDATE_PROGRESS = 1;

		public static int CODE_PDF_EXTRACT_IMAGES = 1;
		public static int CODE_PDF_TO_IMAGE       = 2;
		public static int CODE_IMAGE_TO_PDF       = 3;
		/// <summary>
		/// Used by KQueryFileInfo for the CAD check. These codes are public static fields, so they
		/// can be reassigned at run time.
		/// </summary>
		public static int CODE_PDF_CANTO_CAD      = 4;
		public static int CODE_COMPRESS_PDF       = 5;
		
		/// <summary>
		/// A delegate passed as the callback has to stay reachable while native code may call it,
		/// or the garbage collector can reclaim it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int MarioCallback(int code, int subcode, int taskid,
			[MarshalAs(UnmanagedType.LPWStr)]string wstr, ref IntPtr outstr);

		[DllImport("pmconvert.dll", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern int MarioFun(MarioCallback callback, int code, int taskid,
			[MarshalAs(UnmanagedType.LPWStr)]string instr, ref IntPtr outstr );
		[DllImport("pmconvert.dll", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern int MarioRelease(ref IntPtr pstr);
		[DllImport("pmconvert.dll", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern int MarioAlloc(ref IntPtr newstr, [MarshalAs(UnmanagedType.LPWStr)]string instr);

	}
}
