// Stands in for SQL Server for this project's tests and example: speaks the part of TDS 7.4 that
// System.Data.SqlClient uses and hands every statement on to MariaDB (MySqlConnector).
// Arguments: [host 127.0.0.1] [port 1433] [mariadb host 127.0.0.1] [mariadb port 3307]
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
	static void Main(string[] a)
	{
		string A(int i, string d) => a.Length > i ? a[i] : d;
		var l = new TcpListener(IPAddress.Parse(A(0, "127.0.0.1")), int.Parse(A(1, "1433")));
		l.Start();
		Console.WriteLine($"TDS stand-in listening on {l.LocalEndpoint}");
		while (true)
		{
			var c = l.AcceptTcpClient();
			c.NoDelay = true;
			new Thread(() => new Session(c, A(2, "127.0.0.1"), int.Parse(A(3, "3307"))).Run()) { IsBackground = true }.Start();
		}
	}
}

/// <summary>Little-endian token writer.</summary>
class W : MemoryStream
{
	public void B(int v) => WriteByte((byte)v);
	public void U16(int v) { B(v); B(v >> 8); }
	public void I32(int v) => Write(BitConverter.GetBytes(v));
	public void I64(long v) => Write(BitConverter.GetBytes(v));
	public void Bs(byte[] b) => Write(b, 0, b.Length);
	/// <summary>B_VARCHAR: char count byte + UTF-16.</summary>
	public void BV(string s) { s ??= ""; B(s.Length); Bs(Encoding.Unicode.GetBytes(s)); }
	/// <summary>US_VARCHAR: char count ushort + UTF-16.</summary>
	public void UV(string s) { U16(s.Length); Bs(Encoding.Unicode.GetBytes(s)); }
	/// <summary>Token with a ushort length before its body.</summary>
	public void Tok(int t, Action<W> body)
	{
		var w = new W();
		body(w);
		B(t);
		U16((int)w.Length);
		w.WriteTo(this);
	}
}

/// <summary>Reads a request message (TDS packets up to EOM) and writes replies in packets.</summary>
class Wire
{
	readonly Stream s;
	public int Size = 4096;
	public Wire(Stream s) => this.s = s;

	void Fill(byte[] b, int n)
	{
		for (int o = 0, k; o < n; o += k)
			if ((k = s.Read(b, o, n - o)) <= 0)
				throw new EndOfStreamException();
	}

	/// <summary>Payload of the next message, or null at end of stream.</summary>
	public byte[] Read(out int type, out int status)
	{
		var h = new byte[8];
		var m = new MemoryStream();
		type = status = 0;
		try
		{
			for (bool first = true; ; first = false)
			{
				Fill(h, 8);
				if (first) { type = h[0]; status = h[1]; }
				var b = new byte[(h[2] << 8 | h[3]) - 8];
				Fill(b, b.Length);
				m.Write(b);
				if ((h[1] & 1) != 0)
					return m.ToArray();
			}
		}
		catch (Exception e) when (e is EndOfStreamException || e is IOException)
		{
			return null;
		}
	}

	public void Send(W w, int type = 4)
	{
		var d = w.ToArray();
		int max = Size - 8, id = 1, o = 0;
		do
		{
			int n = Math.Min(max, d.Length - o);
			var p = new byte[n + 8];
			p[0] = (byte)type;
			p[1] = (byte)(o + n >= d.Length ? 1 : 0);
			p[2] = (byte)((n + 8) >> 8);
			p[3] = (byte)(n + 8);
			p[6] = (byte)id++;
			Array.Copy(d, o, p, 8, n);
			s.Write(p);
			o += n;
		}
		while (o < d.Length);
		s.Flush();
	}
}
