// Stands in for SQL Server for this project's tests and example: TDS data types, read from
// client parameters and written for result columns and output parameters.
using System.Data.Common;
using System.Globalization;
using System.Text;

/// <summary>A TDS type: T is the nullable wire type (fixed types mapped onto it), L its length.</summary>
class Ty
{
	public int T, L;
	public bool Fixed;
	public string Name;
	public static readonly byte[] Coll = { 9, 4, 0xD0, 0, 0x34 };
	static readonly DateTime Epoch = new(1900, 1, 1);
	static readonly Dictionary<int, (int, int)> Fix = new()
	{
		[0x1F] = (0x1F, 0), [0x30] = (0x26, 1), [0x34] = (0x26, 2), [0x38] = (0x26, 4), [0x7F] = (0x26, 8),
		[0x32] = (0x68, 1), [0x3E] = (0x6D, 8), [0x3D] = (0x6F, 8),
	};

	public Ty() { }
	public Ty(int t, int l) { T = t; L = l; }
	/// <summary>Types with a ushort length and a collation: (n)varchar, (n)char.</summary>
	static bool Big(int t) => t >= 0xA7;
	bool Plp => Big(T) && L == 0xFFFF;

	public static Ty Read(byte[] m, ref int p)
	{
		var t = new Ty { T = m[p++] };
		if (Fix.TryGetValue(t.T, out var f))
		{
			(t.T, t.L) = f;
			t.Fixed = true;
		}
		else if (Big(t.T))
		{
			t.L = m[p] | m[p + 1] << 8;
			p += 7;
		}
		else
			t.L = m[p++];
		return t;
	}

	/// <summary>Reads a value of this type; NULL gives DBNull.</summary>
	public object Value(byte[] m, ref int p)
	{
		int n;
		byte[] b;
		if (Plp)
		{
			p += 8;
			if (BitConverter.ToInt64(m, p - 8) == -1)
				return DBNull.Value;
			var ms = new MemoryStream();
			for (; (n = BitConverter.ToInt32(m, p)) != 0; p += 4 + n)
				ms.Write(m, p + 4, n);
			p += 4;
			b = ms.ToArray();
		}
		else
		{
			if (Big(T))
			{
				n = m[p] | m[p + 1] << 8;
				p += 2;
				if (n == 0xFFFF)
					return DBNull.Value;
			}
			else if ((n = Fixed ? L : m[p++]) == 0)
				return DBNull.Value;
			b = m[p..(p + n)];
			p += n;
		}
		return Decode(b);
	}

	object Decode(byte[] b)
	{
		int n = b.Length;
		switch (T)
		{
			case 0x26: return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b) : n == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
			case 0x68: return b[0] != 0;
			case 0x6D: return n == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
			case 0x6F: return Epoch.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
			case 0x24: return new Guid(b);
			case 0xA7: case 0xAF: return Encoding.Latin1.GetString(b);
			case 0xE7: case 0xEF: return Encoding.Unicode.GetString(b);
		}
		throw new NotSupportedException($"TDS type 0x{T:X2} is not supported");
	}

	/// <summary>The type a result column of this CLR type is sent as.</summary>
	public static Ty For(DbColumn d)
	{
		var t = d.DataType;
		var y = t == typeof(bool) ? new Ty(0x68, 1)
			// COUNT(*) and other computed BIGINTs go out as int, as SQL Server's would
			: t == typeof(long) ? new Ty(0x26, string.IsNullOrEmpty(d.BaseTableName) ? 4 : 8)
			: t == typeof(ulong) || t == typeof(uint) ? new Ty(0x26, 8)
			: t == typeof(int) || t == typeof(short) || t == typeof(ushort) || t == typeof(sbyte) || t == typeof(byte) ? new Ty(0x26, 4)
			: t == typeof(float) || t == typeof(double) || t == typeof(decimal) ? new Ty(0x6D, 8)
			: t == typeof(DateTime) ? new Ty(0x6F, 8)
			: t == typeof(Guid) ? new Ty(0x24, 16)
			: new Ty(0xE7, d.ColumnSize is int z && z <= 4000 ? 8000 : 0xFFFF);
		y.Name = d.ColumnName;
		return y;
	}

	/// <summary>The type an output parameter declared as this type is returned as.</summary>
	public Ty Out() => T is 0x26 or 0x68 or 0x24 or 0x6F or 0x6D ? new Ty(T, L)
		: new Ty(0xE7, L == 0xFFFF ? 0xFFFF : 8000);

	public void Info(W w)
	{
		w.B(T);
		if (!Big(T))
			w.B(L);
		else
		{
			w.U16(L);
			w.Bs(Coll);
		}
	}

	static string Str(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);

	/// <summary>Writes a value (null or DBNull for NULL) in this type.</summary>
	public void Put(W w, object v)
	{
		bool nul = v == null || v is DBNull;
		if (v is byte[] bb)
			v = Encoding.UTF8.GetString(bb);
		if (Big(T))
		{
			var b = nul ? null : Encoding.Unicode.GetBytes(Str(v));
			if (!Plp)
			{
				if (b?.Length > L)
					b = b[..L];
				w.U16(nul ? 0xFFFF : b.Length);
			}
			else
			{
				w.I64(nul ? -1 : b.Length);
				if (!nul && b.Length > 0)
					w.I32(b.Length);
			}
			if (nul)
				return;
			w.Bs(b);
			if (Plp)
				w.I32(0);
			return;
		}
		if (nul)
		{
			w.B(0);
			return;
		}
		w.B(L);
		switch (T)
		{
			case 0x26:
				long i = Convert.ToInt64(v);
				if (L == 8) w.I64(i);
				else if (L == 4) w.I32(checked((int)i));
				else if (L == 2) w.U16((int)i);
				else w.B((int)i);
				break;
			case 0x68:
				w.B(Convert.ToBoolean(v) ? 1 : 0);
				break;
			case 0x6D: w.Bs(BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture))); break;
			case 0x24: w.Bs((v is Guid g ? g : Guid.Parse(Str(v))).ToByteArray()); break;
			case 0x6F:
				var d = Convert.ToDateTime(v, CultureInfo.InvariantCulture);
				long t = (long)Math.Round(d.TimeOfDay.Ticks * 3e-5);
				int days = (d.Date - Epoch).Days;
				if (t >= 25920000) { t = 0; days++; }
				w.I32(days);
				w.I32((int)t);
				break;
		}
	}
}
