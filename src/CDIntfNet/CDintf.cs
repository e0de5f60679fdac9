/*
 * Binds the exported functions of cdintf500.dll to static C# methods through P/Invoke, and defines
 * option enums in the CDIntf namespace. Nearly every function takes an IntPtr handle first:
 * DriverInit and PDFDriverInit return IntPtr values, and DocOpen writes one through its ref
 * parameter. Strings reach native code three ways: default ANSI conversion for imports without a
 * CharSet, UTF-16 for the W entry points, and hand-built ASCII byte arrays for parameter names and
 * the password. The three managed overloads at the end build those arrays and forward to the
 * Unicode externs.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CDIntfNet
{

	public class CDintfDll
	{
		/// <summary>
		/// Every import names this library; the runtime loads it on the first extern call, so a
		/// missing file or entry point shows up then as DllNotFoundException or
		/// EntryPointNotFoundException.
		/// </summary>
		private const string cdintfdllimport = "cdintf500.dll";
		/// <summary>
		/// Imports without a CharSet use default ANSI marshaling, so strings such as szPrinter are
		/// converted to the system code page and characters outside it can be replaced.
		/// </summary>
		[DllImport(cdintfdllimport)]
		public static extern IntPtr DriverInit(string szPrinter);

		[DllImport(cdintfdllimport)]
		public static extern void DriverEnd(IntPtr hIntf);

		[DllImport(cdintfdllimport)]
		public static extern IntPtr PDFDriverInit(string szPrinter);

		[DllImport(cdintfdllimport)]
		public static extern void PDFDriverEnd(IntPtr hIntf);
        
        // SetPrinterParamStr: we need a special wrapper
        // see below.
		[DllImport(cdintfdllimport, EntryPoint = "SetPrinterParamStrW", CharSet = CharSet.Unicode )]
        public static extern int SetPrinterParamStr(IntPtr hPrinter, byte[] szParam, string szValue);

        // GetPrinterParamStr: same thing.
		[DllImport(cdintfdllimport, EntryPoint = "GetPrinterParamStrW", CharSet = CharSet.Unicode)]
        public static extern int GetPrinterParamStr(IntPtr hPrinter, byte[] szParam,
                                                    [Out] StringBuilder szValue, int nLen);

		/// <summary>
		/// Unlike the string variants above, the parameter name here is a plain string marshaled as
		/// ANSI rather than a prebuilt byte array.
		/// </summary>
		[DllImport(cdintfdllimport)]
		public static extern int SetPrinterParamInt(IntPtr hPrinter, string szParam, int nValue);
		[DllImport(cdintfdllimport)]
		public static extern int GetPrinterParamInt(IntPtr hPrinter, string szParam);

		[DllImport(cdintfdllimport)]
		public static extern int SetDefaultPrinter(IntPtr hPrinter);
		
		[DllImport(cdintfdllimport)]
		public static extern int GetImageOptions(IntPtr hPrinter);
		[DllImport(cdintfdllimport)]
		public static extern void SetImageOptions(IntPtr hPrinter, int nValue);
		
		[DllImport(cdintfdllimport)]
		public static extern int GetPrinterLanguage(IntPtr hPrinter);
		[DllImport(cdintfdllimport)]
		public static extern void SetPrinterLanguage(IntPtr hPrinter, int nValue);

        [DllImport(cdintfdllimport)]
		public static extern int RestoreDefaultPrinter(IntPtr hPrinter);

		/// <summary>
		/// A bool argument is marshaled by default as a four-byte Win32 BOOL, and the bool return
		/// of SetLicenseKey is read the same way, so any nonzero result becomes true.
		/// </summary>
		[DllImport(cdintfdllimport)]
		public static extern int CaptureEvents(IntPtr hPrinter,bool bCapture);
		[DllImport(cdintfdllimport)]
		public static extern int SendMessagesTo(IntPtr hPrinter,string szWndClass);

		/// <summary>
		/// The marshaler sizes the native buffer from the StringBuilder's capacity, so the builder
		/// needs room for at least MaxMsg characters before the call.
		/// </summary>
		[DllImport(cdintfdllimport)]
		public static extern void GetLastErrorMsg(StringBuilder Msg,int MaxMsg);

		/// <summary>
		/// Takes an IntPtr named hDC rather than a printer handle, the same kind of value the
		/// CDIntf event delegates pass.
		/// </summary>
		[DllImport(cdintfdllimport)]
		public static extern int SetBookmark(IntPtr hDC, int Parent, string Title);

		[DllImport(cdintfdllimport)]
		public static extern int EnablePrinter(IntPtr hPrinter,string Company,string Code);

		/// <summary>
		/// Filename goes as UTF-16 while the password stays a raw byte array; the ref parameter
		/// lets the native function write a handle back into the caller's variable.
		/// </summary>
		[DllImport(cdintfdllimport,EntryPoint = "DocOpenW",CharSet = CharSet.Unicode)]
		public static extern int DocOpen(ref IntPtr phDoc,string Filename,byte[] password);
		
		[DllImport(cdintfdllimport)]
		public static extern int DocClose(IntPtr hDoc);
		
		[DllImport(cdintfdllimport)]
		public static extern int DocAppend(IntPtr hDoc,IntPtr hDocSrc);
		
		[DllImport(cdintfdllimport)]
		public static extern int DocMerge( IntPtr hDoc, IntPtr hDocSrc,bool Repeat,bool Above); 

		[DllImport(cdintfdllimport)]
		public static extern int DocEncrypt(IntPtr hDoc, string OwnerPassword,string UserPassword,
						int Permissions);
		
		[DllImport(cdintfdllimport)]
		public static extern int DocEncrypt128(IntPtr hDoc, string OwnerPassword,string UserPassword,
						int Permissions);
		
		[DllImport(cdintfdllimport)]
		public static extern int DocLinearize(IntPtr hDoc);

		[DllImport(cdintfdllimport)]
		public static extern int DocSave(IntPtr hDoc,string Filename);

		[DllImport(cdintfdllimport)]
		public static extern int DocOptimize(IntPtr hDoc,int Level);
		
		[DllImport(cdintfdllimport)]
		public static extern int DocConvertToHTML(IntPtr hDoc,string FileName, uint Options);

		[DllImport(cdintfdllimport)]
		public static extern int DocConvertToRTF(IntPtr hDoc,string FileName,
			uint Options,bool UseTab);

		[DllImport(cdintfdllimport)]
		public static extern int DocConvertToJPEG(IntPtr hDoc, string FileName,uint Resolution,uint Level);
		
		[DllImport(cdintfdllimport)]
		public static extern int DocConvertToEXCEL(IntPtr hDoc,string FileName,uint Options);
		
		[DllImport(cdintfdllimport)]
		public static extern int DocPrint(IntPtr hDoc, string PrinterName, 
					int lStartPage, int lEndPage, int lCopies);

		[DllImport(cdintfdllimport)]
		public static extern int DocDigitalSignature(IntPtr hDoc, string SignedBy, 
					string Reason, string ImageFile, string Location, 
					int PageNumber, int HorzPos, int VertPos, int Width, int Height, 
					int Flags);

        [DllImport(cdintfdllimport)]
        public static extern bool SetLicenseKey(string Company, string Code);

		[DllImport(cdintfdllimport)]
		public static extern void SetSimPostscript(IntPtr hPrinter, bool SimPostscriptValue);

		[DllImport(cdintfdllimport)]
		public static extern int SetDefaultConfig(IntPtr hPrinter);
		
		[DllImport(cdintfdllimport)]
		public static extern int SetHorizontalMargin(IntPtr hPrinter,int Margin);
		
		[DllImport(cdintfdllimport)]
		public static extern int SetVerticalMargin(IntPtr hPrinter,int Margin);
		
		[DllImport(cdintfdllimport)]
		public static extern int GetHorizontalMargin(IntPtr hPrinter);
		
		[DllImport(cdintfdllimport)]
		public static extern int GetVerticalMargin(IntPtr hPrinter);
		
		[DllImport(cdintfdllimport)]
		public static extern int BatchConvertEx(IntPtr hPrinter,string FileName);
		
		[DllImport(cdintfdllimport)]
		public static extern int SetWatermark( IntPtr hPrinter, string szWatermark,
			string szFont, int fontSize, int Orientation,
			int color, int xPos, int yPos, bool bForeground);
		
		[DllImport(cdintfdllimport)]
		public static extern int SetPaperSize( IntPtr hPrinter, int nPaperSize );
		
		[DllImport(cdintfdllimport)]
		public static extern int GetPaperSize( IntPtr hPrinter );
		
		[DllImport(cdintfdllimport)]
		public static extern int SetOrientation( IntPtr hPrinter, int nOrientation );
		
		[DllImport(cdintfdllimport)]
		public static extern int GetOrientation( IntPtr hPrinter );

        [DllImport(cdintfdllimport)]
		public static extern int SetResolution( IntPtr hPrinter, int nResolution );
		
		[DllImport(cdintfdllimport)]
		public static extern int GetResolution( IntPtr hPrinter );

        [DllImport(cdintfdllimport)]
		public static extern int GetJPEGCompression( IntPtr hPrinter );

		[DllImport(cdintfdllimport)]
		public static extern int SetJPEGCompression( IntPtr hPrinter, int bCompression );

		[DllImport(cdintfdllimport)]
		public static extern int GetJPegLevel( IntPtr hPrinter );
        
		[DllImport(cdintfdllimport)]
		public static extern int SetJPegLevel( IntPtr hPrinter, int nLevel );
        
		/// <summary>
		/// Lock, Unlock and SetDocFileProps use W entry points, so their strings arrive as UTF-16
		/// without code-page loss.
		/// </summary>
		[DllImport(cdintfdllimport,EntryPoint="LockW",CharSet=CharSet.Unicode)]
		public static extern int Lock(IntPtr hPrinter,string LockName);
        
		[DllImport(cdintfdllimport,EntryPoint="UnlockW",CharSet=CharSet.Unicode)]
		public static extern int Unlock(IntPtr hPrinter,string LockName,Int64 Timeout);
        
		[DllImport(cdintfdllimport,EntryPoint="SetDocFilePropsW",CharSet=CharSet.Unicode)]
		public static extern int SetDocFileProps(IntPtr hPrinter,
			string DocTitle,Int64 Options,string FileDir,string FileName);

		/// <summary>
		/// Encoding.ASCII turns each character into one byte, replacing non-ASCII characters with
		/// 63, and the collection expression appends a 0 terminator, so "ab" becomes [97, 98, 0].
		/// Since the argument is now byte[], overload resolution picks the extern instead of
		/// recursing. A null szParam throws ArgumentNullException from GetBytes before any native
		/// call.
		/// </summary>
		public static int SetPrinterParamStr(IntPtr hPrinter, string szParam, string szValue)
		{
			return SetPrinterParamStr(hPrinter, [.. Encoding.ASCII.GetBytes(szParam), 0], szValue);
		}

        /// <summary>
        /// Same conversion for the lookup name; szValue is filled by the native call, so its
        /// capacity should be at least nLen characters.
        /// </summary>
        public static int GetPrinterParamStr(IntPtr hPrinter, string szParam, [Out] StringBuilder szValue, int nLen)
        {
            return GetPrinterParamStr(hPrinter, [.. Encoding.ASCII.GetBytes(szParam), 0], szValue, nLen);
        }

		/// <summary>
		/// Only the password becomes terminated ASCII bytes; Filename stays a string for UTF-16
		/// marshaling, and a null Password throws before the native call.
		/// </summary>
		public static int DocOpen(ref IntPtr phDoc, string Filename, string Password)
		{
            return DocOpen(ref phDoc, Filename, [.. Encoding.ASCII.GetBytes(Password), 0]);
        }
	}

}

namespace CDIntf
{

	/// <summary>
	/// Numbering starts at 1, so default(acHtmlExportOptions) is 0 and matches no named member.
	/// </summary>
	public enum acHtmlExportOptions
	{
		acHtmlExportOptionsLayers = 1,
		acHtmlExportOptionsSinglePage = 2,
		acHtmlExportOptionsMultiplePages = 3
	}

    /// <summary>
    /// Here and in acExcelExportOptions the first member is 0, so an unset value equals the first
    /// option.
    /// </summary>
    public enum acRtfExportOptions
	{
		acRtfExportOptionsAdvancedRTF = 0,
		acRtfExportOptionsFullRTF = 1,
		acRtfExportOptionsRTFText = 2,
		acRtfExportOptionsText = 3
	}

    public enum acExcelExportOptions
	{
		acExcelExportOptionsSingleSheet = 0,
		acExcelExportOptionsMultipleSheets = 1
	}

    /// <summary>
    /// Apart from the 0 default, each member packs two numbers into one int: the first shifted into
    /// the upper 16 bits, the second in the low bits.
    /// </summary>
    public enum acJpegExportOptions
    {
		acJpegExportOptionsDefault = 0,
		/// <summary>
		/// 150 &lt;&lt; 16 is 9,830,400, and OR 3 gives 9,830,403; value &gt;&gt; 16 recovers 150
		/// and value &amp; 0xFFFF recovers 3.
		/// </summary>
		acJpegExportOptionsLow = ((150 << 16) | 3),
		/// <summary>
		/// Same packing: 300 and 7 give 19,660,807, and 600 and 9 give 39,321,609.
		/// </summary>
		acJpegExportOptionsMedium = ((300 << 16) | 7),
		acJpegExportOptionsHigh = ((600 << 16) | 9)
    }

}
