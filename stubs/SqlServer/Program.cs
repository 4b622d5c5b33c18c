// Stand-in for SQL Server, which can't be had on this machine.
// A small TDS server on 127.0.0.1 that hands the T-SQL it receives on to SQLite (Microsoft.Data.Sqlite):
// one SQLite file per database name (Initial Catalog), created with the project's schema when new.
// Only the protocol subset that System.Data.SqlClient uses here and only the T-SQL forms the
// project's SQL uses are handled. A transaction (BeginTransaction) runs on its own SQLite connection
// and holds the other sessions back until it commits or rolls back.
// Usage: dotnet SqlServer.dll <port> <data folder> <schema.sql>
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

class Program
{
    static string carpeta, esquema;
    static readonly object bloqueo = new object();
    static Sesion duena; // la sesion con una transaccion abierta

    static void Main(string[] args)
    {
        int puerto = int.Parse(args[0]);
        carpeta = args[1];
        esquema = File.ReadAllText(args[2]);
        Directory.CreateDirectory(carpeta);
        var listener = new TcpListener(IPAddress.Loopback, puerto);
        listener.Start();
        Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + puerto);
        while (true)
        {
            TcpClient cliente = listener.AcceptTcpClient();
            new Thread(() => new Sesion(cliente.GetStream()).Atender()) { IsBackground = true }.Start();
        }
    }

    // ---------- SQLite side ----------

    static string Archivo(string baseDatos) { return Path.Combine(carpeta, baseDatos.ToLowerInvariant() + ".db"); }

    static SqliteConnection Abrir(string baseDatos)
    {
        bool nueva = !File.Exists(Archivo(baseDatos));
        var cn = new SqliteConnection("Data Source=" + Archivo(baseDatos));
        cn.Open();
        // getdate returns text here, so SELECT GETDATE() reaches the client as a string column,
        // not a datetime as in SQL Server.
        cn.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        if (nueva)
        {
            foreach (string parte in Regex.Split(esquema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (parte.Trim().Length == 0) continue;
                using var cmd = cn.CreateCommand();
                cmd.CommandText = Traducir(parte, cn, baseDatos);
                cmd.ExecuteNonQuery();
            }
        }
        return cn;
    }

    // The T-SQL forms the project uses, turned into SQLite's.
    static string Traducir(string sql, SqliteConnection cn, string baseDatos)
    {
        foreach (Match m in Regex.Matches(sql, @"\[?(\w+)\]?\s*\.\s*\[?dbo\]?\s*\.", RegexOptions.IgnoreCase))
        {
            string otra = m.Groups[1].Value;
            if (!otra.Equals(baseDatos, StringComparison.OrdinalIgnoreCase) && !Adjunta(cn, otra))
            {
                Abrir(otra).Dispose();
                using var att = cn.CreateCommand();
                att.CommandText = "ATTACH DATABASE $f AS " + otra;
                att.Parameters.AddWithValue("$f", Archivo(otra));
                att.ExecuteNonQuery();
            }
        }
        sql = Regex.Replace(sql, @"\[?(\w+)\]?\s*\.\s*\[?dbo\]?\s*\.", m =>
            m.Groups[1].Value.Equals(baseDatos, StringComparison.OrdinalIgnoreCase) ? "" : m.Groups[1].Value + ".", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\[?dbo\]?\s*\.", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"WITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
        return sql;
    }

    static bool Adjunta(SqliteConnection cn, string nombre)
    {
        using var cmd = cn.CreateCommand();
        cmd.CommandText = "SELECT count(*) FROM pragma_database_list WHERE name = $n COLLATE NOCASE";
        cmd.Parameters.AddWithValue("$n", nombre);
        return (long)cmd.ExecuteScalar() > 0;
    }

    class Resultado
    {
        public List<string> Nombres = new List<string>();
        public List<string> Tipos = new List<string>();
        public List<object[]> Filas = new List<object[]>();
    }

    // Runs one request; returns the result sets and the rows changed.
    static long Ejecutar(Sesion sesion, string sql, List<KeyValuePair<string, object>> parametros, List<Resultado> resultados)
    {
        lock (bloqueo)
        {
            while (duena != null && duena != sesion) Monitor.Wait(bloqueo);
            string baseDatos = sesion.baseDatos;
            SqliteConnection cn = sesion.transaccion ?? Abrir(baseDatos);
            try
            {
                using var cmd = cn.CreateCommand();
                cmd.CommandText = Traducir(sql, cn, baseDatos);
                foreach (var p in parametros)
                {
                    if (cmd.CommandText.IndexOf(p.Key, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                }
                long antes = Cambios(cn);
                using (var lector = cmd.ExecuteReader())
                {
                    do
                    {
                        if (lector.FieldCount == 0) continue;
                        var r = new Resultado();
                        for (int i = 0; i < lector.FieldCount; i++)
                        {
                            r.Nombres.Add(lector.GetName(i));
                            r.Tipos.Add(lector.GetDataTypeName(i) ?? "");
                        }
                        while (lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            r.Filas.Add(fila);
                        }
                        resultados.Add(r);
                    } while (lector.NextResult());
                }
                return Cambios(cn) - antes;
            }
            finally { if (cn != sesion.transaccion) cn.Dispose(); }
        }
    }

    static long Cambios(SqliteConnection cn)
    {
        using var cmd = cn.CreateCommand();
        cmd.CommandText = "SELECT total_changes()";
        return (long)cmd.ExecuteScalar();
    }

    // ---------- TDS side ----------

    class Sesion
    {
        readonly NetworkStream red;
        public string baseDatos = "master";
        public SqliteConnection transaccion;

        public Sesion(NetworkStream red) { this.red = red; }

        public void Atender()
        {
            try
            {
                while (true)
                {
                    byte tipo;
                    bool reinicio;
                    byte[] datos = Leer(out tipo, out reinicio);
                    if (datos == null) return;
                    if (reinicio) lock (bloqueo) Terminar("ROLLBACK");
                    switch (tipo)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(datos); break;
                        case 0x01: Lote(datos); break;
                        case 0x03: Rpc(datos); break;
                        case 0x0E: Transaccion(datos); break;
                        // A request runs to completion before the next packet is read, so a cancel
                        // here never stops a running command, unlike SQL Server.
                        case 0x06: { var s = new MemoryStream(); Done(s, 0x20, 0, 0); Enviar(s.ToArray()); break; }
                        default: { var s = new MemoryStream(); Done(s, 0, 0, 0); Enviar(s.ToArray()); break; }
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally { lock (bloqueo) Terminar("ROLLBACK"); red.Close(); }
        }

        // TM_BEGIN_XACT (5), TM_COMMIT_XACT (7), TM_ROLLBACK_XACT (8)
        void Transaccion(byte[] d)
        {
            int pedido = BitConverter.ToUInt16(d, SaltarCabeceras(d));
            lock (bloqueo)
            {
                if (pedido == 5)
                {
                    while (duena != null && duena != this) Monitor.Wait(bloqueo);
                    Terminar("ROLLBACK");
                    transaccion = Abrir(baseDatos);
                    using (var cmd = transaccion.CreateCommand()) { cmd.CommandText = "BEGIN"; cmd.ExecuteNonQuery(); }
                    duena = this;
                }
                else if (pedido == 7 || pedido == 8) Terminar(pedido == 7 ? "COMMIT" : "ROLLBACK");
            }
            // This stub answers with DONE alone. SQL Server also sends an ENVCHANGE carrying the
            // transaction descriptor.
            var s = new MemoryStream();
            Done(s, 0, 0, 0);
            Enviar(s.ToArray());
        }

        // bajo el bloqueo: cierra la transaccion abierta, si la hay, y deja pasar a las demas sesiones
        void Terminar(string fin)
        {
            if (transaccion == null) return;
            using (var cmd = transaccion.CreateCommand()) { cmd.CommandText = fin; cmd.ExecuteNonQuery(); }
            transaccion.Dispose();
            transaccion = null;
            duena = null;
            Monitor.PulseAll(bloqueo);
        }

        byte[] Leer(out byte tipo, out bool reinicio)
        {
            var todo = new MemoryStream();
            tipo = 0;
            reinicio = false;
            while (true)
            {
                byte[] cabecera = Exacto(8);
                if (cabecera == null) return null;
                tipo = cabecera[0];
                reinicio |= (cabecera[1] & 0x08) != 0;
                int largo = (cabecera[2] << 8) | cabecera[3];
                byte[] cuerpo = Exacto(largo - 8);
                if (cuerpo == null) return null;
                todo.Write(cuerpo, 0, cuerpo.Length);
                if ((cabecera[1] & 0x01) != 0) return todo.ToArray();
            }
        }

        byte[] Exacto(int n)
        {
            byte[] b = new byte[n];
            int leidos = 0;
            while (leidos < n)
            {
                int k = red.Read(b, leidos, n - leidos);
                if (k <= 0) return null;
                leidos += k;
            }
            return b;
        }

        void Enviar(byte[] datos, byte tipo = 0x04)
        {
            const int maximo = 4096 - 8;
            int pos = 0;
            byte numero = 1;
            do
            {
                int n = Math.Min(maximo, datos.Length - pos);
                bool ultimo = pos + n >= datos.Length;
                byte[] p = new byte[8 + n];
                p[0] = tipo;
                p[1] = (byte)(ultimo ? 0x01 : 0x00);
                p[2] = (byte)((n + 8) >> 8);
                p[3] = (byte)(n + 8);
                p[6] = numero++;
                Array.Copy(datos, pos, p, 8, n);
                red.Write(p, 0, p.Length);
                pos += n;
            } while (pos < datos.Length);
        }

        void PreLogin()
        {
            // VERSION and ENCRYPTION = not supported, so no TLS follows.
            byte[] r = { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF,
                         0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 };
            Enviar(r);
        }

        void Login(byte[] d)
        {
            int ib = BitConverter.ToUInt16(d, 68), cch = BitConverter.ToUInt16(d, 70);
            string nombre = Encoding.Unicode.GetString(d, ib, cch * 2);
            if (nombre.Length > 0) baseDatos = nombre;
            var s = new MemoryStream();
            // ENVCHANGE collation
            s.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 });
            // ENVCHANGE database
            var env = new MemoryStream();
            env.WriteByte(1);
            BVarchar(env, baseDatos);
            BVarchar(env, "master");
            s.WriteByte(0xE3); U16(s, (int)env.Length); s.Write(env.ToArray());
            // LOGINACK
            var ack = new MemoryStream();
            ack.WriteByte(1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarchar(ack, "Microsoft SQL Server");
            ack.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            s.WriteByte(0xAD); U16(s, (int)ack.Length); s.Write(ack.ToArray());
            Done(s, 0, 0, 0);
            Enviar(s.ToArray());
        }

        static int SaltarCabeceras(byte[] d) { return (int)BitConverter.ToUInt32(d, 0); }

        void Lote(byte[] d)
        {
            int ini = SaltarCabeceras(d);
            Responder(Encoding.Unicode.GetString(d, ini, d.Length - ini), new List<KeyValuePair<string, object>>());
        }

        void Rpc(byte[] d)
        {
            int pos = SaltarCabeceras(d);
            int largoNombre = BitConverter.ToUInt16(d, pos); pos += 2;
            if (largoNombre == 0xFFFF) pos += 2; else pos += largoNombre * 2;
            pos += 2; // option flags
            var valores = new List<KeyValuePair<string, object>>();
            while (pos < d.Length)
            {
                int n = d[pos++];
                string nombre = Encoding.Unicode.GetString(d, pos, n * 2); pos += n * 2;
                pos++; // status
                object valor = LeerValor(d, ref pos);
                valores.Add(new KeyValuePair<string, object>(nombre, valor));
            }
            string sql = (string)valores[0].Value;
            valores.RemoveRange(0, Math.Min(2, valores.Count));
            Responder(sql, valores);
        }

        static object LeerValor(byte[] d, ref int pos)
        {
            byte tipo = d[pos++];
            switch (tipo)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
                    {
                        pos++;
                        int n = d[pos++];
                        if (n == 0) return null;
                        object v;
                        if (tipo == 0x26) v = n == 1 ? d[pos] : n == 2 ? BitConverter.ToInt16(d, pos) : n == 4 ? BitConverter.ToInt32(d, pos) : BitConverter.ToInt64(d, pos);
                        else if (tipo == 0x68) v = d[pos] != 0 ? 1 : 0;
                        else if (tipo == 0x6D) v = n == 4 ? BitConverter.ToSingle(d, pos) : BitConverter.ToDouble(d, pos);
                        else v = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, pos)).AddMilliseconds(BitConverter.ToUInt32(d, pos + 4) * 10 / 3.0).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        pos += n;
                        return v;
                    }
                case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                    {
                        pos++; pos++;
                        int escala = d[pos++];
                        int n = d[pos++];
                        if (n == 0) return null;
                        bool positivo = d[pos] == 1;
                        byte[] mag = new byte[16];
                        Array.Copy(d, pos + 1, mag, 0, n - 1);
                        pos += n;
                        decimal v = new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positivo, (byte)escala);
                        // Decimal parameters reach SQLite as double, so values beyond about 15
                        // significant digits lose precision, unlike SQL Server's exact decimal.
                        return (double)v;
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
                    {
                        int max = BitConverter.ToUInt16(d, pos); pos += 2;
                        bool binario = tipo == 0xA5 || tipo == 0xAD;
                        bool unicode = tipo == 0xE7 || tipo == 0xEF;
                        if (!binario) pos += 5;
                        byte[] b;
                        if (max == 0xFFFF)
                        {
                            ulong total = BitConverter.ToUInt64(d, pos); pos += 8;
                            if (total == ulong.MaxValue) return null;
                            var m = new MemoryStream();
                            while (true)
                            {
                                int trozo = BitConverter.ToInt32(d, pos); pos += 4;
                                if (trozo == 0) break;
                                m.Write(d, pos, trozo); pos += trozo;
                            }
                            b = m.ToArray();
                        }
                        else
                        {
                            int n = BitConverter.ToUInt16(d, pos); pos += 2;
                            if (n == 0xFFFF) return null;
                            b = new byte[n]; Array.Copy(d, pos, b, 0, n); pos += n;
                        }
                        if (binario) return b;
                        return unicode ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0x63: case 0x23: // NTEXT, TEXT
                    {
                        pos += 4 + 5;
                        int n = BitConverter.ToInt32(d, pos); pos += 4;
                        if (n < 0) return null;
                        string s = tipo == 0x63 ? Encoding.Unicode.GetString(d, pos, n) : Encoding.Latin1.GetString(d, pos, n);
                        pos += n;
                        return s;
                    }
                default:
                    throw new NotSupportedException("TDS type 0x" + tipo.ToString("X2"));
            }
        }

        void Responder(string sql, List<KeyValuePair<string, object>> parametros)
        {
            var s = new MemoryStream();
            var resultados = new List<Resultado>();
            try
            {
                long cambios = Ejecutar(this, sql, parametros, resultados);
                foreach (var r in resultados)
                {
                    Escribir(s, r);
                    Done(s, 0x11, 0xC1, r.Filas.Count);
                }
                Done(s, 0x10, 0xC3, cambios);
            }
            catch (Exception ex)
            {
                s = new MemoryStream();
                Error(s, ex.Message);
                Done(s, 0x02, 0, 0);
            }
            Enviar(s.ToArray());
        }

        // ---------- result sets ----------

        static char Clase(string declarado, List<object[]> filas, int i)
        {
            string t = declarado.ToUpperInvariant();
            if (t.Contains("BIGINT")) return 'L';
            if (t.Contains("INT")) return 'I';
            if (t.Contains("BIT")) return 'B';
            if (t.Contains("DATE") || t.Contains("TIME")) return 'D';
            if (t.Contains("DEC") || t.Contains("NUM") || t.Contains("MONEY") || t.Contains("FLOAT") || t.Contains("REAL") || t.Contains("DOUBLE")) return 'F';
            if (t.Contains("CHAR") || t.Contains("TEXT")) return 'S';
            if (t.Contains("BLOB") || t.Contains("BINARY")) return 'X';
            char c = ' ';
            foreach (var f in filas)
            {
                object v = f[i];
                if (v is long l) { if (c == ' ' || c == 'I') c = (l < int.MinValue || l > int.MaxValue) ? 'L' : 'I'; }
                else if (v is double) c = 'F';
                else if (v is string) return 'S';
                else if (v is byte[]) return 'X';
            }
            return c == ' ' ? 'S' : c;
        }

        static void Escribir(MemoryStream s, Resultado r)
        {
            var clases = new char[r.Nombres.Count];
            s.WriteByte(0x81);
            U16(s, r.Nombres.Count);
            for (int i = 0; i < r.Nombres.Count; i++)
            {
                clases[i] = Clase(r.Tipos[i], r.Filas, i);
                s.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 }); // user type, flags: nullable | updatable
                switch (clases[i])
                {
                    case 'I': s.Write(new byte[] { 0x26, 4 }); break;
                    case 'L': s.Write(new byte[] { 0x26, 8 }); break;
                    case 'B': s.Write(new byte[] { 0x68, 1 }); break;
                    // Decimal and money columns go back as 8-byte float, so the client reads a
                    // double where SQL Server would give a decimal.
                    case 'F': s.Write(new byte[] { 0x6D, 8 }); break;
                    case 'D': s.Write(new byte[] { 0x6F, 8 }); break;
                    case 'X': s.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                    default: s.Write(new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                }
                BVarchar(s, r.Nombres[i]);
            }
            foreach (var f in r.Filas)
            {
                s.WriteByte(0xD1);
                for (int i = 0; i < f.Length; i++)
                {
                    object v = f[i];
                    bool nulo = v == null || v is DBNull;
                    switch (clases[i])
                    {
                        case 'I':
                        case 'L':
                        case 'B':
                        case 'F':
                            {
                                int n = clases[i] == 'I' ? 4 : clases[i] == 'B' ? 1 : 8;
                                double num = 0;
                                if (!nulo && !double.TryParse(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out num)) nulo = true;
                                if (nulo) { s.WriteByte(0); break; }
                                s.WriteByte((byte)n);
                                if (clases[i] == 'I') s.Write(BitConverter.GetBytes((int)num));
                                else if (clases[i] == 'L') s.Write(BitConverter.GetBytes(Convert.ToInt64(v)));
                                else if (clases[i] == 'B') s.WriteByte((byte)(num != 0 ? 1 : 0));
                                else s.Write(BitConverter.GetBytes(num));
                                break;
                            }
                        case 'D':
                            {
                                DateTime fecha;
                                if (nulo || !DateTime.TryParse(Convert.ToString(v), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out fecha)) { s.WriteByte(0); break; }
                                s.WriteByte(8);
                                var cero = new DateTime(1900, 1, 1);
                                s.Write(BitConverter.GetBytes((int)(fecha.Date - cero).TotalDays));
                                s.Write(BitConverter.GetBytes((uint)Math.Round((fecha - fecha.Date).TotalMilliseconds * 3 / 10)));
                                break;
                            }
                        default:
                            {
                                if (nulo) { s.Write(BitConverter.GetBytes(ulong.MaxValue)); break; }
                                byte[] b = clases[i] == 'X' && v is byte[] bin ? bin : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                                s.Write(BitConverter.GetBytes((ulong)b.Length));
                                if (b.Length > 0) { s.Write(BitConverter.GetBytes(b.Length)); s.Write(b); }
                                s.Write(BitConverter.GetBytes(0));
                                break;
                            }
                    }
                }
            }
        }

        static void Error(MemoryStream s, string mensaje)
        {
            var e = new MemoryStream();
            e.Write(BitConverter.GetBytes(50000));
            // Every failure goes out as error 50000, class 16, with SQLite's message. SQL Server
            // sends the specific number, so code testing SqlException.Number only ever sees 50000.
            e.WriteByte(1); e.WriteByte(16);
            U16(e, mensaje.Length); e.Write(Encoding.Unicode.GetBytes(mensaje));
            BVarchar(e, "SqlServerStandIn");
            BVarchar(e, "");
            e.Write(BitConverter.GetBytes(1));
            s.WriteByte(0xAA); U16(s, (int)e.Length); s.Write(e.ToArray());
        }

        static void Done(MemoryStream s, int estado, int comando, long filas)
        {
            s.WriteByte(0xFD);
            U16(s, estado);
            U16(s, comando);
            s.Write(BitConverter.GetBytes(filas));
        }

        static void U16(Stream s, int v) { s.WriteByte((byte)v); s.WriteByte((byte)(v >> 8)); }

        static void BVarchar(Stream s, string v)
        {
            s.WriteByte((byte)v.Length);
            s.Write(Encoding.Unicode.GetBytes(v));
        }
    }
}
