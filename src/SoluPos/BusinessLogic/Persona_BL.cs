/*
 * Reads and writes customer records in PERSONA and their child rows. Lookups go through Consultar,
 * which runs a parameterised query and returns a DataTable, and Obtener turns one row into a
 * Persona_BE. Nuevo and Actualiza share the parameter list built by Parametros; Nuevo also adds
 * contacts and sales channels in one transaction. ProcesoPersonasRs ties these together for a
 * social-network lead: it looks the person up by document, creates or updates the record, then
 * logs the raw text in PERSONA_RS.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using SoluPos.BusinessEntities;

namespace SoluPos.BusinessLogic
{
    public class Persona_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        /// <summary>
        /// Runs the caller's query with the caller's parameters. The command arrives without text
        /// or connection, and both are set here. SqlDataAdapter.Fill opens the closed connection
        /// itself and closes it when done, so no Open call is needed; the using block then disposes
        /// it.
        /// </summary>
        private static DataTable Consultar(string query, SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cmd.CommandText = query;
                cmd.Connection = cn;
                new SqlDataAdapter(cmd).Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// The ciudad argument is matched against the provincia column. Returns every matching
        /// ubiRealDistrito row, or an empty table.
        /// </summary>
        public static DataTable GetUbigeo(string pais, string departamento, string ciudad, string distrito)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@pais", pais ?? "");
            cmd.Parameters.AddWithValue("@departamento", departamento ?? "");
            cmd.Parameters.AddWithValue("@ciudad", ciudad ?? "");
            cmd.Parameters.AddWithValue("@distrito", distrito ?? "");
            return Consultar(" SELECT ubiRealDistrito FROM UBIGEO WITH(NOLOCK) WHERE pais = @pais AND departamento = @departamento AND provincia = @ciudad AND distrito = @distrito ", cmd);
        }

        public static int Obtener_IdPersona(int idempresa, string codigo, string tipo_identidad, string numero_identidad)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@idempresa", idempresa);
            cmd.Parameters.AddWithValue("@codigo", codigo ?? "");
            cmd.Parameters.AddWithValue("@tipo", tipo_identidad ?? "");
            cmd.Parameters.AddWithValue("@numero", numero_identidad ?? "");
            DataTable dt = Consultar(" SELECT idpersona FROM PERSONA WITH(NOLOCK) WHERE idempresa = @idempresa AND (@codigo = '' OR codigo = @codigo) AND tipo_identidad = @tipo AND numero_identidad = @numero ", cmd);
            return dt.Rows.Count == 0 ? 0 : Convert.ToInt32(dt.Rows[0]["idpersona"]);
        }

        /// <summary>
        /// Returns every column of all matching rows, which may be more than one, or an empty
        /// table.
        /// </summary>
        public static DataTable Obtener_Persona_X_DNI(int idempresa, string tipo_identidad, string numero_identidad)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@idempresa", idempresa);
            cmd.Parameters.AddWithValue("@tipo", tipo_identidad ?? "");
            cmd.Parameters.AddWithValue("@numero", numero_identidad ?? "");
            return Consultar(" SELECT * FROM PERSONA WITH(NOLOCK) WHERE idempresa = @idempresa AND tipo_identidad = @tipo AND numero_identidad = @numero ", cmd);
        }

        /// <summary>
        /// When no row exists, the result is a new Persona_BE with default values rather than null,
        /// so callers must check IdPersona.
        /// </summary>
        public static Persona_BE Obtener(int idpersona)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@idpersona", idpersona);
            DataTable dt = Consultar(" SELECT * FROM PERSONA WITH(NOLOCK) WHERE idpersona = @idpersona ", cmd);
            Persona_BE BE = new Persona_BE();
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                BE.IdPersona = Convert.ToInt32(dr["idpersona"]);
                // ToString on a NULL column (DBNull) gives "", so NULL text columns arrive as
                // empty strings.
                BE.persona = dr["persona"].ToString();
                BE.Tipo_Identidad = dr["tipo_identidad"].ToString();
                BE.Numero_Identidad = dr["numero_identidad"].ToString();
                BE.email1 = dr["email1"].ToString();
                BE.Movil = dr["movil"].ToString();
                BE.Direccion_entrega = dr["direccion_entrega"].ToString();
                BE.departamento = dr["departamento"].ToString();
                BE.ciudad = dr["ciudad"].ToString();
                BE.distrito = dr["distrito"].ToString();
                BE.Ubigeo = dr["ubigeo"].ToString();
                BE.observacion = dr["observacion"].ToString();
                BE.Flag_Multiple = dr["flag_multiple"].ToString();
                BE.Codigo_Estado = dr["codigo_estado"].ToString();
                // codigo_forpag is read here, but Parametros does not supply it, so Actualiza
                // keeps the stored value and Nuevo does not set it.
                BE.Codigo_forpag = dr["codigo_forpag"].ToString();
            }
            return BE;
        }

        private static void Parametros(SqlCommand cmd, Persona_BE BE, int idempresa)
        {
            cmd.Parameters.AddWithValue("@idempresa", idempresa);
            cmd.Parameters.AddWithValue("@persona", BE.persona ?? "");
            cmd.Parameters.AddWithValue("@tipo", BE.Tipo_Identidad ?? "");
            cmd.Parameters.AddWithValue("@numero", BE.Numero_Identidad ?? "");
            cmd.Parameters.AddWithValue("@email1", BE.email1 ?? "");
            cmd.Parameters.AddWithValue("@movil", BE.Movil ?? "");
            cmd.Parameters.AddWithValue("@direccion", BE.Direccion_entrega ?? "");
            cmd.Parameters.AddWithValue("@departamento", BE.departamento ?? "");
            cmd.Parameters.AddWithValue("@ciudad", BE.ciudad ?? "");
            cmd.Parameters.AddWithValue("@distrito", BE.distrito ?? "");
            cmd.Parameters.AddWithValue("@ubigeo", BE.Ubigeo ?? "");
            cmd.Parameters.AddWithValue("@observacion", BE.observacion ?? "");
            cmd.Parameters.AddWithValue("@flag_multiple", BE.Flag_Multiple ?? "");
            cmd.Parameters.AddWithValue("@codigo_estado", BE.Codigo_Estado ?? "");
        }

        /// <summary>
        /// Overwrites every column that Parametros supplies, including idempresa, with the entity's
        /// values, so fields left null in BE are stored as "". Returns true when a row with
        /// BE.IdPersona existed and was updated, and false when none matched. Errors come back as a
        /// plain Exception with only the message.
        /// </summary>
        public static bool Actualiza(Persona_BE BE, int idempresa)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                try
                {
                    cn.Open();
                    SqlCommand cmd = new SqlCommand(" UPDATE PERSONA SET idempresa = @idempresa, persona = @persona, tipo_identidad = @tipo, numero_identidad = @numero, email1 = @email1, movil = @movil, direccion_entrega = @direccion, departamento = @departamento, ciudad = @ciudad, distrito = @distrito, ubigeo = @ubigeo, observacion = @observacion, flag_multiple = @flag_multiple, codigo_estado = @codigo_estado, fecha_modificacion = GETDATE() WHERE idpersona = @idpersona ", cn);
                    Parametros(cmd, BE, idempresa);
                    cmd.Parameters.AddWithValue("@idpersona", BE.IdPersona);
                    return cmd.ExecuteNonQuery() > 0;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Inserts the person, then its contacts and sales channels, in one transaction, so a
        /// failing child insert also removes the person. Returns the new id, which is also written
        /// into BE.IdPersona before the child rows use it.
        /// </summary>
        public static int Nuevo(Persona_BE BE, int idempresa)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cn.Open();
                SqlTransaction tr = cn.BeginTransaction();
                try
                {
                    SqlCommand cmd = new SqlCommand(" INSERT INTO PERSONA(idempresa,persona,tipo_identidad,numero_identidad,email1,movil,direccion_entrega,departamento,ciudad,distrito,ubigeo,observacion,flag_multiple,codigo_estado,fecha_creacion) VALUES(@idempresa,@persona,@tipo,@numero,@email1,@movil,@direccion,@departamento,@ciudad,@distrito,@ubigeo,@observacion,@flag_multiple,@codigo_estado,GETDATE()); SELECT SCOPE_IDENTITY() ", cn, tr);
                    Parametros(cmd, BE, idempresa);
                    // SCOPE_IDENTITY gives this batch's new identity as a decimal; it must be read
                    // before the loops below, which need it.
                    BE.IdPersona = Convert.ToInt32(cmd.ExecuteScalar());

                    // Null Contactos or CanalVenta lists are skipped, so a person can be saved
                    // without child rows.
                    if (BE.Contactos != null)
                    {
                        foreach (Persona_BE.ContactoBE contacto in BE.Contactos)
                        {
                            cmd = new SqlCommand(" INSERT INTO PERSONA_CONTACTO(idpersona,persona,email1,celular) VALUES(@idpersona,@persona,@email1,@celular) ", cn, tr);
                            cmd.Parameters.AddWithValue("@idpersona", BE.IdPersona);
                            cmd.Parameters.AddWithValue("@persona", contacto.persona ?? "");
                            cmd.Parameters.AddWithValue("@email1", contacto.email1 ?? "");
                            cmd.Parameters.AddWithValue("@celular", contacto.Celular ?? "");
                            cmd.ExecuteNonQuery();
                        }
                    }
                    if (BE.CanalVenta != null)
                    {
                        foreach (Persona_BE.ClienteCanalVenta canal in BE.CanalVenta)
                        {
                            cmd = new SqlCommand(" INSERT INTO PERSONA_CANAL_VENTA(idpersona,idcanal,idlista,idprecio) VALUES(@idpersona,@idcanal,@idlista,@idprecio) ", cn, tr);
                            cmd.Parameters.AddWithValue("@idpersona", BE.IdPersona);
                            cmd.Parameters.AddWithValue("@idcanal", canal.Idcanal);
                            cmd.Parameters.AddWithValue("@idlista", canal.Idlista);
                            cmd.Parameters.AddWithValue("@idprecio", canal.Idprecio);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // The commit runs only after every child insert has succeeded.
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    tr.Rollback();
                    throw new Exception(ex.Message);
                }
            }
            return BE.IdPersona;
        }

        // Persona de un lead de redes sociales: se crea, o se actualiza si su documento ya esta; 0 si no se grabo
        public static int ProcesoPersonasRs(Persona_BE BE, int idempresa, string cadena)
        {
            // Without a document number the person cannot be matched, so nothing is written, not
            // even the PERSONA_RS log row.
            if (string.IsNullOrEmpty(BE.Numero_Identidad))
                return 0;

            // The lookup passes an empty code, so only company, document type and number decide
            // whether the person exists.
            BE.IdPersona = Obtener_IdPersona(idempresa, "", BE.Tipo_Identidad, BE.Numero_Identidad);
            if (BE.IdPersona == 0)
            {
                // A new person starts with flag "N" and state "01".
                BE.Flag_Multiple = "N";
                BE.Codigo_Estado = "01";
                Nuevo(BE, idempresa);
            }
            else
            {
                // An existing person keeps its stored flag and state; Actualiza writes every
                // column from BE and would otherwise replace them with the caller's values.
                Persona_BE anterior = Obtener(BE.IdPersona);
                BE.Flag_Multiple = anterior.Flag_Multiple;
                BE.Codigo_Estado = anterior.Codigo_Estado;
                Actualiza(BE, idempresa);
            }

            // The log insert uses its own connection outside any transaction. If it fails, the
            // person created or updated above stays saved and the exception reaches the caller.
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(" INSERT INTO PERSONA_RS(idpersona,txt,fecha) VALUES(@idpersona,@txt,GETDATE()) ", cn);
                cmd.Parameters.AddWithValue("@idpersona", BE.IdPersona);
                cmd.Parameters.AddWithValue("@txt", cadena ?? "");
                cmd.ExecuteNonQuery();
            }
            // Returns the new id set by Nuevo, or the existing id found by the lookup.
            return BE.IdPersona;
        }
    }
}
