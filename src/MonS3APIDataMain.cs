using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MonS3API
{
	/// <summary>
	/// Wraps one native library loaded at run time and marshals every call through its two exports,
	/// Call and CallFree. The handle, the four delegates and dataPath are set together by LoadDLL
	/// and cleared together by UnLoadDLL.
	/// </summary>
	public class MonS3APIDataMain 
	{
		// **** DLL Entry ****

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate uint     Call32(uint     inp);
		/// <summary>
		/// Pointer-sized arguments are passed as unsigned integers, so a 64-bit process uses the
		/// ulong delegates and a 32-bit process uses the uint ones.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate ulong    Call64(ulong    inp);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void     CallFree32(uint inp);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void     CallFree64(ulong inp);

		Call32          _call32;
		Call64          _call64;
		CallFree32      _callFree32;
		CallFree64      _callFree64;
		/// <summary>
		/// IntPtr.Zero means nothing is loaded. UnLoadDLL and _CreateParser both test for this
		/// value.
		/// </summary>
		IntPtr          dllHandle;
		/// <summary>
		/// Handle returned by the native LoadDLL call and sent with every later parser. Null means
		/// that call never succeeded, so UnLoadDLL skips the native UnLoadDLL.
		/// </summary>
		byte[]          dataPath;

		[DllImport("kernel32", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileString")]
		private static extern int GetPrivateProfileString(string sectionName, string keyName, string defaultValue, System.Text.StringBuilder value, int size, string filename);

		[DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
		private static extern IntPtr LoadLibrary(string fileName);

		[DllImport("Kernel32.dll", EntryPoint = "GetProcAddress")]
		private static extern IntPtr GetProcAddress(IntPtr module, string procName);

		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
		private static extern bool FreeLibrary(IntPtr module);

		/// <summary>
		/// Searches the common program files folders before the program files install folders, and
		/// the 64-bit folders before the x86 ones. The first existing file wins. Returns an empty
		/// string when nothing is found, never null.
		/// </summary>
		public string FindDLL(MonS3APIDLLType DLLType = MonS3APIDLLType.MonS3API)
		{
			string dllPath = string.Empty;
			// dllPath is always empty here. The same guard is repeated on every step so a step can
			// be reordered without changing the rest.
			if (String.IsNullOrEmpty(dllPath)) 
				dllPath = FindDLLForPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), DLLType);
			// The x86 folders are searched only on a 64-bit OS, where they differ from the native
			// folders.
			if (String.IsNullOrEmpty(dllPath) && Environment.Is64BitOperatingSystem)
				dllPath = FindDLLForPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), DLLType);
			if (String.IsNullOrEmpty(dllPath)) 
				dllPath = FindDLLForInstallPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), DLLType);
			if (String.IsNullOrEmpty(dllPath) && Environment.Is64BitOperatingSystem)
				dllPath = FindDLLForInstallPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), DLLType);
			return dllPath;
		}

		/// <summary>
		/// Tries the vendor-prefixed folder first, then the bare folder.
		/// </summary>
		private string FindDLLForPath(string path, MonS3APIDLLType DLLType) 
		{
			string dllPath = string.Empty;
			if (!String.IsNullOrEmpty(path)) 
			{
				if (String.IsNullOrEmpty(dllPath)) 
					dllPath = FindDLLForAppName(Path.Combine(path, "ObdeLin s.r.o\\MonTransit"), DLLType);
				if (String.IsNullOrEmpty(dllPath)) 
					dllPath = FindDLLForAppName(Path.Combine(path, "MonTransit"), DLLType);
			}
			return dllPath;
		}

		/// <summary>
		/// A library next to the folder itself wins over one found through the ProgramPath entry in
		/// ConfigClient.xml, and that wins over Config.xml.
		/// </summary>
		private string FindDLLForAppName(string path, MonS3APIDLLType DLLType) 
		{
			string dllPath = string.Empty;
			if (!String.IsNullOrEmpty(path)) 
			{
				if (String.IsNullOrEmpty(dllPath)) 
					dllPath = FindDLLForDLLPath2(path, DLLType);
				if (String.IsNullOrEmpty(dllPath)) 
					dllPath = FindDLLForDLLPath(Path.Combine(path, "ConfigSetup", "ConfigClient.xml"), DLLType);
				if (String.IsNullOrEmpty(dllPath)) 
					dllPath = FindDLLForDLLPath(Path.Combine(path, "ConfigSetup", "Config.xml"), DLLType);
			}
			return dllPath;
		}

		/// <summary>
		/// The file is read as an INI file, not XML, through GetPrivateProfileString, section
		/// Config, key ProgramPath. A missing key gives an empty string, and the next step then
		/// returns empty.
		/// </summary>
		private string FindDLLForDLLPath(string path, MonS3APIDLLType DLLType) {
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) 
				return string.Empty;

			// The buffer size passed to GetPrivateProfileString has to match this capacity, so
			// change both together.
			StringBuilder strBuild = new StringBuilder(65535);
			GetPrivateProfileString("Config", "ProgramPath", String.Empty, strBuild, 65535, path);
			return FindDLLForDLLPath2(strBuild.ToString(), DLLType);
		}

		private string FindDLLForInstallPath(string path, MonS3APIDLLType DLLType) 
		{
			string dllPath = string.Empty;
			if (!String.IsNullOrEmpty(path)) 
			{
				if (String.IsNullOrEmpty(dllPath)) 
					dllPath = FindDLLForDLLPath2(Path.Combine(path, "ProgramFolder1"), DLLType);
				if (String.IsNullOrEmpty(dllPath)) 
					dllPath = FindDLLForDLLPath2(Path.Combine(path, "ProgramFolder2"), DLLType);
			}
			return dllPath;
		}

		/// <summary>
		/// The file name must match the bitness of this process, because a 64-bit process cannot
		/// load a Win32 library and a 32-bit process cannot load an x64 one.
		/// </summary>
		private string FindDLLForDLLPath2(string path, MonS3APIDLLType DLLType) {
			if (!string.IsNullOrEmpty(path)) 
			{
				string dllPath;
				if (DLLType == MonS3APIDLLType.MonS3API)
				{
					if (Environment.Is64BitProcess)
						dllPath = Path.Combine(path, "MonS3API-x64.dll");
					else
						dllPath = Path.Combine(path, "MonS3API-Win32.dll");
				}
				else
				{
					if (Environment.Is64BitProcess)
						dllPath = Path.Combine(path, "MonS3Reader-x64.dll");
					else
						dllPath = Path.Combine(path, "MonS3Reader-Win32.dll");
				}
				if (File.Exists(dllPath))
					return dllPath;
			}
			return string.Empty;
		}

		/// <summary>
		/// Any library already loaded is released first. On failure after LoadLibrary everything is
		/// unloaded before the exception is rethrown, so the object is never left half-loaded.
		/// </summary>
		public void LoadDLL(string FullFileName, string AppName, MonS3APIDLLType DLLType = MonS3APIDLLType.MonS3API) 
		{
			IntPtr ptr1, ptr2;
			UnLoadDLL();

			if (string.IsNullOrWhiteSpace(FullFileName) || !File.Exists(FullFileName))
				throw new MonS3APIException(MonS3APIExceptionType.FileNotFound, FullFileName);

			this.dllHandle = LoadLibrary(FullFileName);
			if (this.dllHandle == IntPtr.Zero)
		  		throw new MonS3APIException(MonS3APIExceptionType.LoadDll, FullFileName);

			try 
			{
				ptr1 = GetProcAddress(this.dllHandle, "Call");
				ptr2 = GetProcAddress(this.dllHandle, "CallFree");
				// Both exports are required. If either is missing, loading fails with a LoadDll
				// exception.
				if (ptr1 == IntPtr.Zero || ptr2 == IntPtr.Zero) 
		  			throw new MonS3APIException(MonS3APIExceptionType.LoadDll, FullFileName);

				try 
				{
					if (Environment.Is64BitProcess)
					{
						this._call64 = (Call64)Marshal.GetDelegateForFunctionPointer(ptr1, typeof(Call64));
						this._callFree64 = (CallFree64)Marshal.GetDelegateForFunctionPointer(ptr2, typeof(CallFree64));
				    }
				    else
				    {
						this._call32 = (Call32)Marshal.GetDelegateForFunctionPointer(ptr1, typeof(Call32));
				      	this._callFree32 = (CallFree32)Marshal.GetDelegateForFunctionPointer(ptr2, typeof(CallFree32));
			    	}
			  	}
			  	catch 
			  	{
			    	throw new MonS3APIException(MonS3APIExceptionType.LoadDll, FullFileName);
			  	}

				// Cleared before the native LoadDLL call so that the catch block's UnLoadDLL does
				// not send UnLoadDLL to a session that never opened.
				this.dataPath = null;

				// ignoreErrors is false, so a native error here throws and ends up in the outer
				// catch.
				_MonS3APIParser parser = _CreateParser("LoadDLL", false);
				// Order and types must match what the native LoadDLL reads: a cardinal 1, the app
				// name, this library's path, then the path found by FindDLL.
				parser.AddCardinal(1);
				parser.AddStr(AppName);	
				parser.AddStr(FullFileName);
				parser.AddStr(FindDLL(DLLType));		
				parser.Call();				
				this.dataPath = parser.GetData();	

			}
			catch 
			{
				UnLoadDLL();
				throw;
			}
		}

		/// <summary>
		/// Safe to call repeatedly because it returns at once once the handle is zero. Errors from
		/// the native UnLoadDLL are ignored, so FreeLibrary still runs.
		/// </summary>
		public void UnLoadDLL() 
		{
			if (this.dllHandle == IntPtr.Zero)
				return;

			if (this.dataPath != null) 
			{
				_MonS3APIParser parser = _CreateParser("UnLoadDLL", true);
				parser.Call();				
			}

			FreeLibrary(this.dllHandle);
			
			this.dllHandle = IntPtr.Zero;
			this._call32 = null;
			this._call64 = null;
			this._callFree32 = null;
			this._callFree64 = null;
			this.dataPath = null;
		}	

		/// <summary>
		/// The finalizer calls UnLoadDLL, so the native library is released even if UnLoadDLL was
		/// never called.
		/// </summary>
		~MonS3APIDataMain () 
		{
			UnLoadDLL();
		}

		public string FindData() 
		{
			_MonS3APIParser parser = _CreateParser("FindData");
			parser.Call();		
			return parser.GetStr();	
		}

		public void SetDataPath(string FullPath) 
		{
			_MonS3APIParser parser = _CreateParser("SetDataPath");
			parser.AddStr(FullPath);	
			parser.Call();		
		}

		public MonS3APIDataProgram GetProgramInstance() 
		{	
			_MonS3APIParser parser = _CreateParser("GetProgramInstance");
			parser.Call();		
			byte[] data = parser.GetData();
			return new MonS3APIDataProgram(this, data);
		}

		public MonS3APIDataAgenda GetAgendaInstance() 
		{
			_MonS3APIParser parser = _CreateParser("GetAgendaInstance");
			parser.Call();		
			byte[] data = parser.GetData();
			return new MonS3APIDataAgenda(this, data);
		}

		public MonS3APIDataDokumenty GetDokumentyInstance() 
		{
			_MonS3APIParser parser = _CreateParser("GetDokumentyInstance");
			parser.Call();		
			byte[] data = parser.GetData();
			return new MonS3APIDataDokumenty(this, data);
		}


		// **** internals ****

		private _MonS3APIParser _CreateParser(string func, bool ignoreErrors = false) 
		{
			return _CreateParser(func, null, ignoreErrors);
		}

		/// <summary>
		/// With ignoreErrors a parser is built even when no library is loaded.
		/// </summary>
		public _MonS3APIParser _CreateParser(string func, byte[] objectGUID, bool ignoreErrors = false) 
		{
			if (dllHandle ==  IntPtr.Zero && !ignoreErrors)
				throw new MonS3APIException(MonS3APIExceptionType.DLLNotLoaded, string.Empty);
			return new _MonS3APIParser(this, dataPath, objectGUID, func, ignoreErrors);
		}

		/// <summary>
		/// The pointer is truncated to 32 bits in a 32-bit process, where it fits exactly.
		/// </summary>
		public IntPtr _Call(IntPtr inp) 
		{
			if (Environment.Is64BitProcess)
				return (IntPtr)(long)_call64.Invoke((ulong)inp.ToInt64());
			else
			    return (IntPtr)(int)_call32.Invoke((uint)inp.ToInt32());
		}

		public void _CallFree(IntPtr inp) 
		{
			if (Environment.Is64BitProcess)
				_callFree64.Invoke((ulong)inp.ToInt64());
			else
				_callFree32.Invoke((uint)inp.ToInt32());
		}

		// **** types ****

		public enum MonS3APIDLLType 
		{
			MonS3API = 1,
			MonS3Reader = 2
		}
	}
}
