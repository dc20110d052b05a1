using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MonS3API {
	/// <summary>
	/// Builds one request for the native Call export and reads its answer. The byte layout, all
	/// numbers little-endian:
	/// <list type="bullet">
	/// <item>An item is a type word (ushort, a <c>ValType</c> member) and then its raw value: Empty
	/// nothing; Byte 1 byte; Word ushort; Cardinal uint; Int int; Int64 long; Ext an IEEE double;
	/// Str a uint byte count and UTF-8 bytes (null is sent as ""); Bool 1 byte, 0 or 1; Date ushort
	/// year, byte month, byte day; Time byte hour, byte minute, byte second, ushort millisecond;
	/// DateTime a raw Date and a raw Time; Data a uint byte count and the bytes; Array a uint count
	/// of the items that follow, each an item of its own.</item>
	/// <item>A request is a uint, the byte length of the whole buffer, then the items: the session
	/// handle (Data, Empty before LoadDLL), the object id (Data, Empty for the calls of
	/// MonS3APIDataMain itself), the function name (Str), then the arguments in the order they
	/// are added.</item>
	/// <item>An answer is a uint, the byte length of the whole buffer, then a Cardinal error code.
	/// 0 is followed by the results in the order they are read. Any other code is a
	/// <c>MonS3APIExceptionType</c> value followed by a Str detail text.</item>
	/// </list>
	/// The native side allocates the answer and releases it in CallFree.
	/// </summary>
	public class _MonS3APIParser {
		/// <summary>
		/// Typ položky v požadavku i v odpovědi.
		/// </summary>
		public enum ValType : ushort {
			Empty, Byte, Word, Cardinal, Int, Int64, Ext, Str, Bool, Date, Time, DateTime, Data, Array
		}

		private readonly MonS3APIDataMain _parent;
		private readonly string _func;
		private readonly bool _ignoreErrors;
		private readonly MemoryStream _request = new MemoryStream();
		private readonly BinaryWriter _writer;
		private BinaryReader _reader;

		public _MonS3APIParser( MonS3APIDataMain parent, byte[] dataPath, byte[] objectGUID, string func, bool ignoreErrors ) {
			_parent = parent;
			_func = func;
			_ignoreErrors = ignoreErrors;
			_writer = new BinaryWriter( _request, Encoding.UTF8 );
			_writer.Write( (uint)0 );
			_AddHandle( dataPath );
			_AddHandle( objectGUID );
			AddStr( func );
		}

		private void _AddHandle( byte[] handle ) {
			if( handle == null )
				AddEmpty();
			else
				AddData( handle );
		}

		/// <summary>
		/// Odešle požadavek a načte odpověď. Chybu odpovědi vyhodí jako <c>MonS3APIException</c>;
		/// s ignoreErrors spolkne každou chybu, i když není načtené žádné DLL.
		/// </summary>
		public void Call() {
			try {
				_writer.Flush();
				byte[] request = _request.ToArray();
				BitConverter.GetBytes( (uint)request.Length ).CopyTo( request, 0 );
				byte[] answer;
				IntPtr inp = Marshal.AllocHGlobal( request.Length ), outp;
				try {
					Marshal.Copy( request, 0, inp, request.Length );
					outp = _parent._Call( inp );
				} finally {
					Marshal.FreeHGlobal( inp );
				}
				try {
					answer = new byte[Marshal.ReadInt32( outp )];
					Marshal.Copy( outp, answer, 0, answer.Length );
				} finally {
					_parent._CallFree( outp );
				}
				_reader = new BinaryReader( new MemoryStream( answer, 4, answer.Length - 4 ), Encoding.UTF8 );
				uint error = GetCardinal();
				if( error != 0 )
					throw new MonS3APIException( (MonS3APIExceptionType)error, GetStr() );
			} catch when( _ignoreErrors ) {
			}
		}

		// **** request ****

		private void _AddType( ValType type ) { _writer.Write( (ushort)type ); }

		public void AddEmpty() { _AddType( ValType.Empty ); }
		public void AddByte( byte value ) { _AddType( ValType.Byte ); _writer.Write( value ); }
		public void AddCardinal( uint value ) { _AddType( ValType.Cardinal ); _writer.Write( value ); }
		public void AddArray( uint count ) { _AddType( ValType.Array ); _writer.Write( count ); }
		public void AddInt( int value ) { _AddType( ValType.Int ); _writer.Write( value ); }
		public void AddInt64( long value ) { _AddType( ValType.Int64 ); _writer.Write( value ); }
		public void AddExt( decimal value ) { _AddType( ValType.Ext ); _writer.Write( (double)value ); }
		public void AddBool( bool value ) { _AddType( ValType.Bool ); _writer.Write( value ); }

		public void AddStr( string value ) {
			_AddType( ValType.Str );
			_WriteBytes( Encoding.UTF8.GetBytes( value ?? string.Empty ) );
		}

		public void AddData( byte[] value ) {
			_AddType( ValType.Data );
			_WriteBytes( value ?? new byte[0] );
		}

		public void AddDate( DateTime value ) { _AddType( ValType.Date ); _WriteDate( value ); }
		public void AddTime( DateTime value ) { _AddType( ValType.Time ); _WriteTime( value ); }
		public void AddDateTime( DateTime value ) { _AddType( ValType.DateTime ); _WriteDate( value ); _WriteTime( value ); }

		private void _WriteBytes( byte[] value ) {
			_writer.Write( (uint)value.Length );
			_writer.Write( value );
		}

		private void _WriteDate( DateTime value ) {
			_writer.Write( (ushort)value.Year );
			_writer.Write( (byte)value.Month );
			_writer.Write( (byte)value.Day );
		}

		private void _WriteTime( DateTime value ) {
			_writer.Write( (byte)value.Hour );
			_writer.Write( (byte)value.Minute );
			_writer.Write( (byte)value.Second );
			_writer.Write( (ushort)value.Millisecond );
		}

		// **** answer: items with their type word ****

		private void _Expect( ValType type ) {
			ValType read = (ValType)_ReadWord();
			if( read != type )
				throw new MonS3APIException( MonS3APIExceptionType.Unknown, _func + ": " + type + " expected, " + read + " read" );
		}

		public byte GetByte() { _Expect( ValType.Byte ); return _reader.ReadByte(); }
		public ushort GetWord() { _Expect( ValType.Word ); return _ReadWord(); }
		public uint GetCardinal() { _Expect( ValType.Cardinal ); return _reader.ReadUInt32(); }
		public uint GetArray() { _Expect( ValType.Array ); return _reader.ReadUInt32(); }
		public int GetInt() { _Expect( ValType.Int ); return _ReadInt(); }
		public bool GetBool() { _Expect( ValType.Bool ); return _ReadBool(); }
		public string GetStr() { _Expect( ValType.Str ); return _ReadStr(); }
		public DateTime GetDate() { _Expect( ValType.Date ); return _ReadDate(); }
		public byte[] GetData() { _Expect( ValType.Data ); return _ReadData(); }

		// **** answer: raw values, no type word ****

		public ushort _ReadWord() { return _reader.ReadUInt16(); }
		public int _ReadInt() { return _reader.ReadInt32(); }
		public long _ReadInt64() { return _reader.ReadInt64(); }
		public decimal _ReadDecimal() { return (decimal)_reader.ReadDouble(); }
		public bool _ReadBool() { return _reader.ReadByte() != 0; }
		public string _ReadStr() { return Encoding.UTF8.GetString( _ReadData() ); }
		public byte[] _ReadData() { return _reader.ReadBytes( (int)_reader.ReadUInt32() ); }

		public DateTime _ReadDate() {
			int year = _reader.ReadUInt16(), month = _reader.ReadByte(), day = _reader.ReadByte();
			return new DateTime( year, month, day );
		}

		/// <summary>
		/// Čas vrací jako 1. 1. 2000 s daným časem, stejně jako ho <c>AddTime</c> dostává.
		/// </summary>
		public DateTime _ReadTime() {
			int hour = _reader.ReadByte(), minute = _reader.ReadByte(), second = _reader.ReadByte(), ms = _reader.ReadUInt16();
			return new DateTime( 2000, 1, 1, hour, minute, second, ms );
		}

		public DateTime _ReadDateTime() {
			DateTime date = _ReadDate();
			return date.Add( _ReadTime().TimeOfDay );
		}
	}
}
