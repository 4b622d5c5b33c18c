using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class Producto_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // deja en PRODUCTO_MASIVO (en lugar de las que tenia la empresa) cada fila generada, con su codigo: padre + color + talla
        public static void CargaProductoMasivo(ref DataTable tabla, int idempresa)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cn.Open();
                // The delete and the inserts share no transaction. If an insert fails, the
                // company's earlier rows are already gone and only the rows inserted so far
                // remain.
                SqlCommand borrar = new SqlCommand(" DELETE FROM PRODUCTO_MASIVO WHERE idempresa = @idempresa ", cn);
                borrar.Parameters.AddWithValue("@idempresa", idempresa);
                borrar.ExecuteNonQuery();
                foreach (DataRow fila in tabla.Rows)
                {
                    // Plain concatenation, written back into the caller's table, which needs a
                    // CODIGO_HIJO column. For example, P100 + RJ + M gives P100RJM.
                    fila["CODIGO_HIJO"] = fila["CODIGO_PRODUCTO"].ToString() + fila["ABR_COLOR"].ToString() + fila["ABR_TALLA"].ToString();
                    SqlCommand cmd = new SqlCommand(" INSERT INTO PRODUCTO_MASIVO(codigo_producto,codigo_padre,descripcion_padre,idtalla,idcolor,precio,idpersona,idempresa) VALUES(@codigo_producto,@codigo_padre,@descripcion_padre,@idtalla,@idcolor,@precio,@idpersona,@idempresa) ", cn);
                    cmd.Parameters.AddWithValue("@codigo_producto", fila["CODIGO_HIJO"]);
                    cmd.Parameters.AddWithValue("@codigo_padre", fila["CODIGO_PRODUCTO"]);
                    cmd.Parameters.AddWithValue("@descripcion_padre", fila["PRODUCTO"]);
                    cmd.Parameters.AddWithValue("@idtalla", fila["IDTALLA"]);
                    cmd.Parameters.AddWithValue("@idcolor", fila["IDCOLOR"]);
                    cmd.Parameters.AddWithValue("@precio", fila["PRECIO"]);
                    cmd.Parameters.AddWithValue("@idpersona", fila["IDPERSONA"]);
                    cmd.Parameters.AddWithValue("@idempresa", idempresa);
                    cmd.ExecuteNonQuery();
                }
            }
            // Runs only when every insert succeeded, and leaves the CODIGO_HIJO edits with no
            // pending changes.
            tabla.AcceptChanges();
        }

        /// <summary>
        /// Returns the rows of every company, with no idempresa filter.
        /// </summary>
        public static DataTable Listar_Codigos_Masivos()
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conexion))
                new SqlDataAdapter(" SELECT * FROM PRODUCTO_MASIVO WITH(NOLOCK) ", cn).Fill(dt);
            return dt;
        }

        // crea los productos de PRODUCTO_MASIVO que aun no existen
        public static void Inserta_Codigos_Masivo(int idempresa)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cn.Open();
                // NOT IN checks codigo_producto across all companies, so a code that another
                // company already has is skipped. Codes repeated within PRODUCTO_MASIVO are all
                // inserted.
                SqlCommand cmd = new SqlCommand(" INSERT INTO PRODUCTO(codigo_producto,descripcion,codigo_padre,idtalla,idcolor,precio,idpersona,idempresa) SELECT codigo_producto,descripcion_padre,codigo_padre,idtalla,idcolor,precio,idpersona,idempresa FROM PRODUCTO_MASIVO WHERE idempresa = @idempresa AND codigo_producto NOT IN (SELECT codigo_producto FROM PRODUCTO) ", cn);
                cmd.Parameters.AddWithValue("@idempresa", idempresa);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
