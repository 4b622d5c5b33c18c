/*
 * Turns JSON text payloads into records saved through the business-logic layer: sales orders with
 * their customers, paired inventory movements, store reception parts, and generated products with
 * purchase orders. Every public entry point follows the same pattern. It first replaces the text
 * &nbsp; with a space, then deserializes the payload into entity objects, fills in defaults or
 * derived amounts, and calls the matching save method. On a successful pass it returns true. Any
 * failure is rethrown as a plain Exception that carries only the original message. The plan flow
 * runs in a fixed order: OrdenData builds product rows, the products are mass-created and their
 * codes listed, and only then does Grabar_Orden_Compra look those codes up to build one purchase
 * order per provider, warehouse and purchase date.
 */
using Newtonsoft.Json;
using SoluPos.BusinessEntities;
using SoluPos.BusinessEntities.RabbitMQ_BE;
using SoluPos.BusinessLogic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RabbitMQ
{
    /// <summary>
    /// Holds no fields, so every method works only on its arguments and on what the business-logic
    /// calls return, and one instance can serve any number of calls.
    /// </summary>
    public class CargarDataTorbeRioMQ
    {
        /// <summary>
        /// Saves an order payload exactly as deserialized, with no defaults, customer handling or
        /// amount calculation, unlike CargarDataPedidosEC.
        /// </summary>
        public bool CargarDataPedidos(string Cadena)
        {
            bool resultado = false;
            try
            {
                Pedidos_BE BE = new Pedidos_BE();

                // The same JSON text is used for the whole order, so its detail lines and header
                // fields must already be complete and consistent in the payload.
                BE = JsonConvert.DeserializeObject<Pedidos_BE>(Cadena.Replace("&nbsp;", " "));

                Pedidos_BL BL = new Pedidos_BL();

                BL.nuevo(BE);
                resultado = true;
            }
            catch (Exception ex)
            {
                // Rethrowing with only ex.Message discards the original exception type and stack
                // trace, so callers see a generic Exception; the false initial value of resultado
                // is never returned.
                throw new Exception(ex.Message);
            }
            return resultado;
        }

        /// <summary>
        /// Creates a new customer from the order data, stores the new id in BE.IDPERSONA and also
        /// returns it; the caller assigns the return value to the same field again. BE.IDSUCURSAL
        /// must already be resolved before this runs, because the branch supplies the price list
        /// and price type.
        /// </summary>
        private int CrearCliente(string Cadena, Persona_BE BEPersona, Persona_BE.ContactoBE BEPersonaContacto, Pedidos_BE BE)
        {
            List<Persona_BE.ContactoBE> Contactos = new List<Persona_BE.ContactoBE>();

            Sucursal_BE objetoSucursal = new Sucursal_BE();

            List<Persona_BE.ClienteCanalVenta> CanalVenta = new List<Persona_BE.ClienteCanalVenta>();
            Persona_BE.ClienteCanalVenta objetoCC = new Persona_BE.ClienteCanalVenta();

            // The branch is loaded here only to copy its idlista and idprecio onto the single
            // sales-channel entry, whose channel id is fixed at 1.
            objetoSucursal = Sucursal_BL.traerSucursalPorID(BE.IDSUCURSAL);

            objetoCC.Idcanal = 1;
            objetoCC.Idlista = objetoSucursal.idlista;
            objetoCC.Idprecio = objetoSucursal.idprecio;

            CanalVenta.Add(objetoCC);

            BEPersona.CanalVenta = CanalVenta;

            #region UBIGEO
            // Resolves the ubigeo code from department, city and district names with the country
            // fixed as PERU, and takes only the first row when several match.
            DataTable dtUbigeo = Persona_BL.GetUbigeo("PERU", BEPersona.departamento, BEPersona.ciudad, BEPersona.distrito);

            if (dtUbigeo != null)
            {
                if (dtUbigeo.Rows.Count > 0)
                {
                    DataRow drUbigeo = dtUbigeo.Rows[0];
                    BEPersona.Ubigeo = drUbigeo["ubiRealDistrito"].ToString();
                }
                else
                {
                    // When the lookup returns no rows, the customer gets a fixed default ubigeo
                    // code plus an observation text, so the record can still be saved and the
                    // fallback is visible afterwards.
                    BEPersona.Ubigeo = "150101";
                    BEPersona.observacion = "No se encontro el Ubigeo y se le coloco el ubigeo de Lima";
                }
            }
            else
            {
                // A null table gets the same fallback as an empty one, so the customer is never
                // saved without a ubigeo.
                BEPersona.Ubigeo = "150101";
                BEPersona.observacion = "No se encontro el Ubigeo y se le coloco el ubigeo de Lima";
            } 
            #endregion

            // The single contact deserialized from the payload becomes the customer's only
            // contact.
            Contactos.Add(BEPersonaContacto);
            BEPersona.Contactos = Contactos;

            // The new customer always gets these flag and status codes; neither is taken from the
            // payload.
            BEPersona.Flag_Multiple = "N";
            BEPersona.Codigo_Estado = "01";

            // Persona_BL.Nuevo is called with company 1 and returns the new person id, which is
            // written straight into the order so that the later save links the order to this
            // customer.
            BE.IDPERSONA = Persona_BL.Nuevo(BEPersona, 1);

            return BE.IDPERSONA;
        }

        /// <summary>
        /// Saves an order payload after filling in missing ids, resolving or creating the customer,
        /// recomputing the per-line tax amounts and applying any vouchers. The steps must run in
        /// this order: the branch id has to be known before a customer is created, and the line
        /// totals have to exist before the voucher discount is worked out from them.
        /// </summary>
        public bool CargarDataPedidosEC(string Cadena)
        {
            bool resultado = false;
            try
            {
                Pedidos_BE BE = new Pedidos_BE();

                Persona_BE BEPersona = new Persona_BE();
                Persona_BE BEPersonaEtiquetado = new Persona_BE();

                Persona_BE.ContactoBE BEPersonaContacto = new Persona_BE.ContactoBE();

                // The same cleaned string is deserialized three times, once each as order, person
                // and contact. So the payload is one flat JSON object whose fields feed all three
                // entities, and the escaped eñe sequences are turned into literal characters
                // first.
                BE = JsonConvert.DeserializeObject<Pedidos_BE>(Cadena.Replace("&nbsp;", " ").
                                                Replace(@"\u00d1", "Ñ").
                                                Replace(@"\u00f1", "ñ"));

                BEPersonaEtiquetado = JsonConvert.DeserializeObject<Persona_BE>(Cadena.Replace("&nbsp;", " ").
                                                Replace(@"\u00d1", "Ñ").
                                                Replace(@"\u00f1", "ñ"));

                BEPersonaContacto = JsonConvert.DeserializeObject<Persona_BE.ContactoBE>(Cadena.Replace("&nbsp;", " ").
                                                Replace(@"\u00d1", "Ñ").
                                                Replace(@"\u00f1", "ñ"));

                // The contact's mobile number comes from the person view of the payload rather
                // than from the contact view.
                BEPersonaContacto.Celular = BEPersonaEtiquetado.Movil;

                // These copies move payload fields into the contact and delivery columns that the
                // order entity saves, so each target is set from its source field before the order
                // is persisted.
                BE.UBIGEO_DINET = BE.codUbigeoDinet;
                BE.NRO_TELEFONO = BE.movil;
                BE.EMAIL_CONTACTO = BE.email1;
                BE.DNI_CONTACTO = BE.numero_identidad;
                BE.NOM_CONTACTO = BE.persona;

                // A zero id means the payload did not supply one. One specific whitelabel gets a
                // fixed warehouse, and every other whitelabel has its warehouse looked up by
                // column name from the whitelabel table.
                if (BE.IDALMACEN == 0)
                {
                    if (BE.whitelabel == "jallatix")
                    {
                        BE.IDALMACEN = 116;
                    }
                    else
                    {
                        BE.IDALMACEN = VTEX_ALMACENES_WHITELABELS_BL.Listar_ID_Almacenes_WhiteLabels("IDALMACEN", BE.whitelabel, "");
                    }
                }

                // Branch resolution follows the warehouse rule and must happen before
                // CrearCliente, which reads BE.IDSUCURSAL to pick the price list.
                if (BE.IDSUCURSAL == 0)
                {
                    if (BE.whitelabel == "jallatix")
                    {
                        BE.IDSUCURSAL = 307;
                    }
                    else
                    {
                        BE.IDSUCURSAL = VTEX_ALMACENES_WHITELABELS_BL.Listar_ID_Almacenes_WhiteLabels("IDSUCURSAL", BE.whitelabel, "");
                    }
                }

                // An order with no type gets a fixed default type id.
                if (BE.IDPEDIDO_TIPO == 0)
                {
                    BE.IDPEDIDO_TIPO = 7;
                }

                // Only the special whitelabel gets a fixed seller; for all others a missing seller
                // stays 0.
                if (BE.IDVENDEDOR == 0)
                {
                    if (BE.whitelabel == "jallatix")
                    {
                        BE.IDVENDEDOR = 39;
                    }
                    else
                    {
                        BE.IDVENDEDOR = 0;
                    }
                }

                // The identity document type depends on the document to be generated: code 068
                // maps to type 02 and anything else to type 01. The lookup and any new customer
                // then use this type.
                if (BE.CODIGO_DOCUMENTO_GENERAR == "068")
                    BEPersonaEtiquetado.Tipo_Identidad = "02";
                else
                    BEPersonaEtiquetado.Tipo_Identidad = "01";

                int IdPersona = 0;
                // A return value of 0 means no person matches this identity type and number in
                // company 1, and in that case a new customer is created straight away.
                IdPersona = Persona_BL.Obtener_IdPersona(1, "", BEPersonaEtiquetado.Tipo_Identidad, BEPersonaEtiquetado.Numero_Identidad);

                if (IdPersona == 0)
                {
                    BE.IDPERSONA = CrearCliente(Cadena, BEPersonaEtiquetado, BEPersonaContacto, BE);
                }
                else
                {
                    DataTable dt_Persona = new DataTable();
                    // The person id is confirmed again against the rows returned for the same
                    // document. If the id is missing from those rows, a new customer is created
                    // instead of updating one.
                    dt_Persona = Persona_BL.Obtener_Persona_X_DNI(1, BEPersonaEtiquetado.Tipo_Identidad, BEPersonaEtiquetado.Numero_Identidad);

                    DataRow[] drPersona = dt_Persona.Select("idpersona='" + IdPersona.ToString() + "'");

                    if (drPersona.Length > 0)
                    {
                        IdPersona = int.Parse(drPersona[0]["IdPersona"].ToString());
                        BE.IDPERSONA = IdPersona;

                        // The stored person is reloaded so that only its delivery address, and
                        // possibly its observation, change before the update; the other stored
                        // data is kept.
                        BEPersona = Persona_BL.Obtener(IdPersona);

                        // Addresses longer than 500 characters are split. The first 499 characters
                        // go to the address and the rest overwrites the observation, so a
                        // 620-character address leaves 499 in the address and 121 in the
                        // observation. An address of exactly 500 characters is kept whole, and a
                        // null address makes the Length check throw.
                        if (BEPersonaEtiquetado.Direccion_entrega.Length > 500)
                        {
                            string dirEtiquetado = BEPersonaEtiquetado.Direccion_entrega;
                            string dirEtiquetado2 = BEPersonaEtiquetado.Direccion_entrega;
                            BEPersona.Direccion_entrega = dirEtiquetado.Substring(0, 499);
                            BEPersona.observacion = dirEtiquetado2.Substring(499);
                        }
                        else
                        {
                            BEPersona.Direccion_entrega = BEPersonaEtiquetado.Direccion_entrega;
                        }

                        Persona_BL.Actualiza(BEPersona, 1);
                    }
                    else
                    {
                        // The address is split here before CrearCliente. CrearCliente may later
                        // overwrite the observation with its ubigeo fallback message, and the
                        // overflow text is then lost.
                        if (BEPersonaEtiquetado.Direccion_entrega.Length > 500)
                        {
                            string dirEtiquetado = BEPersonaEtiquetado.Direccion_entrega;
                            string dirEtiquetado2 = BEPersonaEtiquetado.Direccion_entrega;
                            BEPersonaEtiquetado.Direccion_entrega = dirEtiquetado.Substring(0, 499);
                            BEPersonaEtiquetado.observacion = dirEtiquetado2.Substring(499);
                        }

                        BE.IDPERSONA = CrearCliente(Cadena, BEPersonaEtiquetado, BEPersonaContacto, BE);
                    }
                }

                decimal PORCENTAJE_IMPUESTO = 0;
                // The tax rate is read for the current year and month under the tasa_igv variable
                // and is treated as a percentage, so 18 means 18 percent. The same rate is written
                // on the header and on every line.
                PORCENTAJE_IMPUESTO = Parametro_BL.Obtener_Variable(DateTime.Now.Year, DateTime.Now.Month, "tasa_igv");

                BE.PORCENTAJE_IMPUESTO = PORCENTAJE_IMPUESTO;

                decimal Total = new decimal(0);
                // Gift-card orders carry no tax and no line discount. A line of 2 units at 50 gets
                // total 100, net 100 and tax 0.
                if (BE.flag_tarjeta_regalo == "S")
                {
                    foreach (var detalle in BE.Detalles)
                    {
                        detalle.PORCENTAJE_IMPUESTO = new decimal(0);
                        detalle.IMPORTE_TOTAL = detalle.PRECIO_PUBLICO * detalle.CANTIDAD;
                        detalle.IMPORTE_NETO = detalle.PRECIO_PUBLICO * detalle.CANTIDAD;
                        detalle.IMPORTE_IMPUESTO = new decimal(0);
                        Total += detalle.IMPORTE_TOTAL;
                    }
                }
                else
                {
                    // With N the public prices include tax, so tax is taken out of the discounted
                    // total. For 1 unit at 118 with no discount and an 18 rate: total 118, net 118
                    // / 1.18 = 100, tax 100 × 0.18 = 18.
                    if (BE.FLAG_PRECIO_IMPONIBLE == "N")
                    {
                        //Se calcula el impuesto a partir de los precios totales
                        foreach (var detalle in BE.Detalles)
                        {
                            detalle.PORCENTAJE_IMPUESTO = PORCENTAJE_IMPUESTO;
                            detalle.IMPORTE_TOTAL = (detalle.PRECIO_PUBLICO * detalle.CANTIDAD) - detalle.DESCUENTO;
                            detalle.IMPORTE_NETO = detalle.IMPORTE_TOTAL / (1 + (PORCENTAJE_IMPUESTO / 100));
                            detalle.IMPORTE_IMPUESTO = detalle.IMPORTE_NETO * (PORCENTAJE_IMPUESTO / 100);

                            Total += detalle.IMPORTE_TOTAL;
                        }
                    }
                    else
                    {
                        //El impuesto solo se calcula segun el importe neto y hacemos recalculo del total
                        foreach (var detalle in BE.Detalles)
                        {
                            // Otherwise the prices are taxable bases and tax is added on top. For
                            // 1 unit at 100 with an 18 rate: net 100, tax 18, total 118.
                            detalle.IMPORTE_NETO = (detalle.PRECIO_PUBLICO * detalle.CANTIDAD) - detalle.DESCUENTO;
                            detalle.IMPORTE_IMPUESTO = detalle.IMPORTE_NETO * (PORCENTAJE_IMPUESTO / 100);
                            detalle.IMPORTE_TOTAL = detalle.IMPORTE_NETO + detalle.IMPORTE_IMPUESTO;
                            detalle.PORCENTAJE_IMPUESTO = PORCENTAJE_IMPUESTO;

                            Total += detalle.IMPORTE_TOTAL;
                        }
                    }
                }

                //INICIO VALIDACION PARA APLICAR VALES
                if (BE.VALES_APLICADOS != null)
                {
                    // VALES_APLICADOS holds a JSON array of applied vouchers as text. A null or
                    // blank value skips the voucher step and leaves the header totals as they came
                    // in the payload.
                    if (BE.VALES_APLICADOS.Trim() != "")
                    {
                        List<Documento_Transaccion_BE.Vales_AplicadosBE> PagosDetalleVale = JsonConvert.DeserializeObject<List<Documento_Transaccion_BE.Vales_AplicadosBE>>(BE.VALES_APLICADOS);

                        decimal ImporteAplicacion = new decimal(0);

                        foreach (Documento_Transaccion_BE.Vales_AplicadosBE ValeAplicado in PagosDetalleVale)
                        {
                            // Each voucher amount is parsed from a string with Decimal.Parse under
                            // the current culture, so a non-numeric amount throws and the whole
                            // order is rejected.
                            ImporteAplicacion += Decimal.Parse(ValeAplicado.importe_aplicado);
                        }

                        // The header is recomputed only when the order has lines. For example,
                        // with line totals of 200, vouchers of 50 and an 18 rate: total 150,
                        // discount 50, discount percent 25, net 150 / 1.18 ≈ 127.12, tax ≈ 22.88.
                        // If Total is 0 the percentage division throws.
                        if (BE.Detalles.Count > 0)
                        {
                            BE.IMPORTE_TOTAL = Total - ImporteAplicacion;
                            BE.IMPORTE_DESCUENTO = ImporteAplicacion;
                            BE.PORC_DESCUENTO = (ImporteAplicacion / Total) * 100;

                            BE.PORCENTAJE_IMPUESTO = PORCENTAJE_IMPUESTO;
                            BE.IMPORTE_NETO = BE.IMPORTE_TOTAL / (1 + (PORCENTAJE_IMPUESTO / 100));

                            BE.IMPORTE_IMPUESTO = BE.IMPORTE_NETO * (PORCENTAJE_IMPUESTO / 100);

                            BE.DESCUENTO_IMPORTE = ImporteAplicacion;
                            BE.IMPORTE_DESCUENTO = ImporteAplicacion;
                        }
                    }
                }
                //FIN VALIDACION PARA APLICAR VALES

                Pedidos_BL BL = new Pedidos_BL();

                // The order is saved with the resolved ids, the customer link and the recomputed
                // amounts; nothing is saved if any earlier step throws.
                BL.nuevo(BE);
                resultado = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return resultado;
        }

        /// <summary>
        /// Shifts a timestamp back five hours, with no change to its Kind. For example, 10:00
        /// becomes 05:00, and 03:00 becomes 22:00 on the previous day.
        /// </summary>
        public static DateTime FechaNueva(DateTime Fecha)
        {
            Fecha = Fecha.AddHours(-5);

            return Fecha;
        }

        /// <summary>
        /// Saves two related kardex movements in one call. Both dates on each movement are shifted
        /// with FechaNueva first, so the stored times differ from the payload times by five hours.
        /// </summary>
        public bool CargarDataGuias(string Cadena1, string Cadena2)
        {
            bool resultado = false;
            int NuevoId = 0;
            try
            {
                Kardex_BE BE = new Kardex_BE();

                BE = JsonConvert.DeserializeObject<Kardex_BE>(Cadena1.Replace("&nbsp;", " "));

                Kardex_BE BE2 = new Kardex_BE();

                BE2 = JsonConvert.DeserializeObject<Kardex_BE>(Cadena2.Replace("&nbsp;", " "));

                BE.Fecha = FechaNueva(BE.Fecha);
                BE.Fecha_traslado = FechaNueva(BE.Fecha_traslado);
                BE2.Fecha = FechaNueva(BE2.Fecha);
                BE2.Fecha_traslado = FechaNueva(BE2.Fecha_traslado);


                // Both movements go to Kardex_BL.Nuevo together, so they are saved as one paired
                // operation; the new id it returns is kept only in a local variable.
                NuevoId = Kardex_BL.Nuevo(BE, BE2, null, null, null);

                resultado = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return resultado;
        }

        /// <summary>
        /// Receives a store dispatch given by its kardex id. It builds the reception part and the
        /// reverse movement out of the transit warehouse, marks both source kardex records with
        /// status 10, saves everything in one call, and then may publish the received items to a
        /// queue.
        /// </summary>
        public bool RecepcionDespachoTDA(string Cadena1)
        {
            bool resultado = false;
            try
            {
                Kardex_BE kardex = new Kardex_BE();
                Kardex_BE movimientoTransito = new Kardex_BE();
                Kardex_BE movimientoDespacho = new Kardex_BE();
                Kardex_BE movimientoRecepcion = new Kardex_BE();
                Kardex_BE kardexRecepcionDespacho = new Kardex_BE();
                DataTable detalleRecepcionTDA = new DataTable();

                Almacen_Movimiento_BE movimientoObjeto = new Almacen_Movimiento_BE();

                // Only IdKardex is used from the payload; every other value is reloaded from
                // stored records.
                kardex = JsonConvert.DeserializeObject<Kardex_BE>(Cadena1.Replace("&nbsp;", " "));

                //genero parte de recepcion
                kardexRecepcionDespacho = Kardex_BL.Obtener_Cabecera(kardex.IdKardex);
                // The origin of the reception-dispatch kardex is the transit movement. Its
                // destination warehouse and destination kardex drive the reverse movement further
                // down.
                movimientoTransito = Kardex_BL.Obtener_Cabecera(kardexRecepcionDespacho.Idkardex_origen);

                // The same detail table feeds both the reception part and the reverse movement, so
                // both carry identical products and quantities.
                detalleRecepcionTDA = Kardex_BL.Listar_Todos_Detalles(kardexRecepcionDespacho.IdKardex, kardexRecepcionDespacho.IdAlmacen);

                movimientoObjeto = Almacen_Movimiento_BL.Obtener(movimientoTransito.IdMovimiento);

                DescargarColaConcesionario descargarCola = new DescargarColaConcesionario();
                // Grabar_Parte builds the reception movement for the dispatch's warehouse and
                // movement type from those details.
                movimientoRecepcion = descargarCola.Grabar_Parte(kardexRecepcionDespacho.IdAlmacen, kardexRecepcionDespacho.IdMovimiento, detalleRecepcionTDA);

                movimientoTransito.idkardex_origen_transito = movimientoTransito.IdKardex;
                movimientoTransito.idkardex_origen_transito_idkardex_origen = movimientoTransito.Idkardex_origen;

                //Ahora se hace el parte inverso
                movimientoDespacho = descargarCola.movimientoInverso(movimientoTransito.Idalmacen_destino, 17, movimientoTransito.Idkardex_destino, detalleRecepcionTDA);
                movimientoDespacho.idempresa = 1;
                

                #region Guardar Kardex Estados
                Kardex_BE.DetalleIdKardexEstadosBE detalle = new Kardex_BE.DetalleIdKardexEstadosBE();
                List<Kardex_BE.DetalleIdKardexEstadosBE> lista = new List<Kardex_BE.DetalleIdKardexEstadosBE>();
                // Both the reception-dispatch kardex and the transit kardex get the same status
                // code 10 and text. The list is attached to the reception movement, so the status
                // change is stored by the same Kardex_BL.Nuevo call.
                detalle.idkardex = kardexRecepcionDespacho.IdKardex;
                detalle.glosa = "CAMBIO AL ESTADO ATENTIDO";
                detalle.codigo_estado = "10";
                lista.Add(detalle);

                Kardex_BE.DetalleIdKardexEstadosBE detalle_2 = new Kardex_BE.DetalleIdKardexEstadosBE();
                detalle_2.idkardex = movimientoTransito.IdKardex;
                detalle_2.glosa = "CAMBIO AL ESTADO ATENTIDO";
                detalle_2.codigo_estado = "10";
                lista.Add(detalle_2);

                movimientoRecepcion.kardexEstados = lista;

                #endregion
                // The reception and the reverse movement are saved together, and this save comes
                // before any queue message is sent.
                int nuevoKardex = Kardex_BL.Nuevo(movimientoRecepcion, movimientoDespacho, null, null, null);

                //Ejecutar Colas de RECEPCION Física - RMCN_KI - Kardex Ingreso
                string colaMQ = AlmacenesPermisosQueue_BL.VerificarPermisoCola(movimientoDespacho.idempresa, movimientoDespacho.IdAlmacen, 5, "");
                if (colaMQ != "")
                {
                    EnviarColaMQ envia = new EnviarColaMQ();
                    List<DetalleColaBE> detallesCola = new List<DetalleColaBE>();
                    DetalleColaBE _detalle;
                    // Builds one queue item per reverse-movement detail. The quantity goes through
                    // Convert.ToInt32, so it is sent as a whole number.
                    foreach (Kardex_BE.DetalleBE itemDetalle in movimientoDespacho.Detalles)
                    {
                        _detalle = new DetalleColaBE();
                        _detalle = Kardex_BL.EnviarColasRabbitItem(movimientoDespacho.IdAlmacen.ToString(), movimientoDespacho.idempresa.ToString(), "5", itemDetalle.Codigo_Producto, Convert.ToInt32(itemDetalle.Cantidad), "b.flag_concesionario='S'");
                        detallesCola.Add(_detalle);
                    }

                    string valConexionMQ = General.ConexionMQ();
                    string valConexionLocalMQSQLCompact = General.ConexionMQSQLCompact();
                    string valMaquina = Definiciones.Maquina();
                    string valPrefijoNombreCola = General.PrefijoColas;

                    // The queue name is the permitted name followed by the configured prefix
                    // value. The connection strings and machine name are read just before sending.
                    envia.sendQueue(colaMQ + valPrefijoNombreCola, detallesCola, "", valConexionMQ, valConexionLocalMQSQLCompact, valMaquina);
                }
                resultado = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return resultado;
        }

        /// <summary>
        /// Receives a list of plan and plan-BA id pairs. It generates the products for those plans,
        /// then creates their purchase orders. If product generation throws, no order is attempted.
        /// </summary>
        public bool CargarDataPlanBA(string Cadena)
        {
            bool resultado = false;
            try
            {
                List<DetalleColaPlanBA> listaRecibe = new List<DetalleColaPlanBA>();

                listaRecibe = JsonConvert.DeserializeObject<List<DetalleColaPlanBA>>(Cadena.Replace("&nbsp;", " "));

                String _idplan = String.Empty;
                String _idplan_ba = String.Empty;

                foreach (DetalleColaPlanBA item in listaRecibe)
                {
                    // The ids are joined with commas and closed with a trailing 0. Items 3/11 and
                    // 5/12 give 3,5,0 and 11,12,0, and an empty list gives just 0, so the lists
                    // are always well-formed for the plan queries.
                    _idplan = _idplan + item.idplan.ToString() + ",";
                    _idplan_ba = _idplan_ba + item.idplan_ba.ToString() + ",";
                }

                _idplan = _idplan + "0";
                _idplan_ba = _idplan_ba + "0";

                DataTable dtGenerar = new DataTable();
                DataTable dtProductosGenerados = new DataTable();

                // Builds one product row per plan row and size, in the column layout the mass
                // product load expects.
                dtGenerar = OrdenData(_idplan, _idplan_ba);

                // The mass load receives the table by reference and may change it. The codes
                // listed next are the products it generated, and they must exist before
                // Grabar_Orden_Compra looks up its detail codes.
                Producto_BL.CargaProductoMasivo(ref dtGenerar, 1);
                dtProductosGenerados = Producto_BL.Listar_Codigos_Masivos();
                Producto_BL.Inserta_Codigos_Masivo(1);

                //Hacemos la orden de compra
                Grabar_Orden_Compra(dtProductosGenerados, _idplan, _idplan_ba);


                resultado = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return resultado;
        }

        /// <summary>
        /// Queries the plan rows for the given id lists and expands each one into one product row
        /// per size in its dash-separated size list, with fixed unit, product type, price list and
        /// company values.
        /// </summary>
        private DataTable OrdenData(String idplan, String idplan_ba)
        {
            Planeamiento_BL objPlanBL = new Planeamiento_BL();

            DataTable dtOrden = objPlanBL.TraerPlanBAParaCola(idplan, idplan_ba);

            DataTable dtGenerar = new DataTable();
            // The table was just created, so this check always passes and the columns are defined
            // once per call.
            if (dtGenerar.Columns.Count == 0)
            {
                dtGenerar.Columns.Add("CODIGO_PRODUCTO", typeof(String));
                dtGenerar.Columns.Add("IDTEMPORADA", typeof(int));
                dtGenerar.Columns.Add("ABR_TEMPORADA", typeof(string));
                dtGenerar.Columns.Add("CODIGO_MARCA", typeof(int));
                dtGenerar.Columns.Add("ABR_MARCA", typeof(string));
                dtGenerar.Columns.Add("IDCATEGORIA", typeof(int));
                dtGenerar.Columns.Add("IDLINEA", typeof(int));
                dtGenerar.Columns.Add("DSLINEA", typeof(string));
                dtGenerar.Columns.Add("ABR_LINEA", typeof(string));
                dtGenerar.Columns.Add("IDSUBLINEA", typeof(int));
                dtGenerar.Columns.Add("CODIGO_UNIMED", typeof(string));
                dtGenerar.Columns.Add("NOMBRE_PRODUCTO", typeof(string));
                dtGenerar.Columns.Add("TIPO_PRODUCTO", typeof(int));
                dtGenerar.Columns.Add("CODIGO_PADRE", typeof(string));
                dtGenerar.Columns.Add("CODIGO_HIJO", typeof(string));
                dtGenerar.Columns.Add("PRODUCTO", typeof(string));
                dtGenerar.Columns.Add("PRODUCTO2", typeof(string));
                dtGenerar.Columns.Add("IDTALLA", typeof(int));
                dtGenerar.Columns.Add("DSTALLA", typeof(string));
                dtGenerar.Columns.Add("ABR_TALLA", typeof(string));
                dtGenerar.Columns.Add("IDCOLOR", typeof(int));
                dtGenerar.Columns.Add("DSCOLOR", typeof(string));
                dtGenerar.Columns.Add("ABR_COLOR", typeof(string));
                dtGenerar.Columns.Add("PRECIO", typeof(decimal));
                dtGenerar.Columns.Add("IDLISTAPRECIO", typeof(int));
                dtGenerar.Columns.Add("CODIGO_BARRAS", typeof(string));
                dtGenerar.Columns.Add("CODIGO_REFERENCIA", typeof(string));
                dtGenerar.Columns.Add("IDHECHO", typeof(int));
                dtGenerar.Columns.Add("IDTIPCOMPRA", typeof(int));
                dtGenerar.Columns.Add("IDGENERO", typeof(int));
                dtGenerar.Columns.Add("IDEMPAQUE", typeof(int));
                dtGenerar.Columns.Add("IDTEJIDO", typeof(int));
                dtGenerar.Columns.Add("IDCOLECCION", typeof(int));
                dtGenerar.Columns.Add("IDTIPOPROD", typeof(int));
                dtGenerar.Columns.Add("FLAG_PADRE", typeof(string));
                dtGenerar.Columns.Add("IDEMPRESA", typeof(int));
                dtGenerar.Columns.Add("IDSUBCATEGORIA", typeof(int));
                dtGenerar.Columns.Add("IDMATERIAL", typeof(int));
                dtGenerar.Columns.Add("IDPERSONA", typeof(int));
                dtGenerar.Columns.Add("COLECCION", typeof(String));
                dtGenerar.AcceptChanges();
            }

            DataRow drGenerar;

            SoluPos.BusinessLogic.Caracteristicas_BL unCaracteristica_BL = new SoluPos.BusinessLogic.Caracteristicas_BL();
            // Size items come from characteristic 18. The plan's size abbreviations are matched
            // against the abreviado column of these items.
            DataTable tablaDatosTalla = unCaracteristica_BL.traerItemsPorCaracteristica(18);

            foreach (DataRow fila in dtOrden.Rows)
            {
                String cadenaTalla = fila["tallas"].ToString();
                // Sizes are separated by dashes, so S-M-L yields three product rows for the same
                // parent, color and style.
                String[] arrayCadenaTalla = cadenaTalla.Split('-');

                foreach (String valor in arrayCadenaTalla)
                {
                    DataRow drTallaHija;
                    // ESTANDAR is stored under the abbreviation ES. Any size with no match leaves
                    // drTallaHija null, and reading its columns below throws.
                    if (valor == "ESTANDAR")
                    {
                        drTallaHija = tablaDatosTalla.Select("abreviado='ES'").FirstOrDefault();
                    }
                    else
                        drTallaHija = tablaDatosTalla.Select("abreviado='" + valor + "'").FirstOrDefault();

                    drGenerar = dtGenerar.NewRow();

                    // The product code column gets the parent code; CODIGO_HIJO is left empty.
                    drGenerar["CODIGO_PRODUCTO"] = fila["codigo_padre"];
                    drGenerar["IDTEMPORADA"] = fila["idtemporada"];
                    drGenerar["ABR_TEMPORADA"] = fila["temporada_abreviado"];
                    drGenerar["CODIGO_MARCA"] = fila["codigo_marca"];
                    drGenerar["ABR_MARCA"] = fila["marca_abreviado"];
                    drGenerar["IDCATEGORIA"] = fila["idcategoria"];
                    drGenerar["IDLINEA"] = fila["idlinea"];
                    drGenerar["DSLINEA"] = fila["linea"];
                    drGenerar["ABR_LINEA"] = fila["linea_abreviado"];
                    drGenerar["IDSUBLINEA"] = fila["idsublinea"];
                    drGenerar["CODIGO_UNIMED"] = "01";
                    drGenerar["NOMBRE_PRODUCTO"] = fila["nombre_estilo"];
                    drGenerar["TIPO_PRODUCTO"] = 2;
                    drGenerar["CODIGO_HIJO"] = "";
                    drGenerar["PRODUCTO"] = fila["nombre_estilo"];
                    drGenerar["PRODUCTO2"] = fila["descripcion"];
                    drGenerar["IDTALLA"] = drTallaHija["iditem"];
                    drGenerar["DSTALLA"] = drTallaHija["item"];
                    drGenerar["ABR_TALLA"] = drTallaHija["abreviado"];
                    drGenerar["IDCOLOR"] = fila["idcolor"];
                    drGenerar["DSCOLOR"] = fila["color"];
                    drGenerar["ABR_COLOR"] = fila["color_abreviado"];
                    drGenerar["PRECIO"] = fila["pvp"];
                    drGenerar["IDLISTAPRECIO"] = 27;
                    drGenerar["CODIGO_BARRAS"] = DBNull.Value;
                    drGenerar["CODIGO_REFERENCIA"] = DBNull.Value;
                    // Local products get both a fixed made-in id and a fixed purchase-type id.
                    // Other origins get only their own purchase-type id, so IDHECHO stays DBNull.
                    if (fila["origen"].ToString() == "LOCAL")
                    {
                        drGenerar["IDHECHO"] = 896;
                        drGenerar["IDTIPCOMPRA"] = 915;
                    }
                    else
                    {
                        drGenerar["IDTIPCOMPRA"] = 916;
                    }
                    drGenerar["IDGENERO"] = DBNull.Value;
                    drGenerar["IDEMPAQUE"] = fila["idempaque"];
                    drGenerar["IDTEJIDO"] = fila["idtejido"];
                    drGenerar["IDCOLECCION"] = DBNull.Value;
                    drGenerar["IDTIPOPROD"] = fila["idtipotrabajo"];
                    drGenerar["FLAG_PADRE"] = DBNull.Value;
                    drGenerar["IDEMPRESA"] = 1;
                    // A 0 subcategory or material is stored as DBNull instead of the id 0.
                    if (fila["idsubcategoria"].ToString() == "0")
                        drGenerar["IDSUBCATEGORIA"] = DBNull.Value;
                    else
                        drGenerar["IDSUBCATEGORIA"] = fila["idsubcategoria"];

                    if (fila["idMaterial"].ToString() == "0")
                        drGenerar["IDMATERIAL"] = DBNull.Value;
                    else
                        drGenerar["IDMATERIAL"] = fila["idMaterial"];
                    drGenerar["IDPERSONA"] = fila["idproveedor"];
                    drGenerar["COLECCION"] = fila["COLECCION"];

                    dtGenerar.Rows.Add(drGenerar);
                }
            }

            // AcceptChanges leaves every added row in the Unchanged state before the table is
            // handed to the mass load.
            dtGenerar.AcceptChanges();
            return dtGenerar;
        }

        /// <summary>
        /// Builds and saves one purchase order for each group of plan rows sharing the same
        /// provider, warehouse and purchase date. Each order's header comes from the group's first
        /// row and it has one detail per size. After saving, the plan rows of that order are linked
        /// to the new order id. It returns true whenever it completes, and any exception goes to
        /// the caller.
        /// </summary>
        public bool Grabar_Orden_Compra(DataTable TB_Generar, String idplan, String idplan_ba)
        {
            SoluPos.BusinessLogic.CriteriosExterior_BL criExterior_BL = new CriteriosExterior_BL();
            // The export criteria are loaded once and copied onto every order whose origin is not
            // local.
            DataTable dt = criExterior_BL.exportarCriterios();

            ParametrosCompras_BE objParam = new ParametrosCompras_BE();
            Compra_Orden_BE objOrden = new Compra_Orden_BE();

            Planeamiento_BL objPlanBL = new Planeamiento_BL();

            objParam = ParametrosCompras_BL.Obtener();

            decimal tc = 1;
            // The sale exchange rate for currency 02 on the current date is set on every order
            // header.
            tc = Tipo_Cambio_BL.Obtener_TC_Venta("02", DateTime.Now);

            // The plan rows are queried again with the same id lists that OrdenData used, so both
            // passes work on the same plans.
            DataTable dtOrden = objPlanBL.TraerPlanBAParaCola(idplan, idplan_ba);
            decimal porcentajeIgv = 0;
            porcentajeIgv = Parametro_BL.Obtener_Variable(DateTime.Now.Year, DateTime.Now.Month, "tasa_igv");

            var groupedRows = dtOrden.AsEnumerable()
                .GroupBy(rows => new { idproveedor = rows["idproveedor"], idalmacen = rows["idalmacen"], fecha_compra_oc = rows["fecha_compra_oc"] }, grp => grp);

            foreach (var grp in groupedRows)
            {
                DataTable dtGrupos = grp.CopyToDataTable();
                objOrden = new Compra_Orden_BE();
                int row_count = 0;
                int diasVencimiento = 0;

                List<Compra_Orden_BE.DetalleBE> listaDetalle = new List<Compra_Orden_BE.DetalleBE>();

                String planesEnviados = String.Empty;

                decimal importeDescuento = 0;
                decimal importeTotal = 0;

                DataTable dtOrdenDetalles = new DataTable();
                // The distribution rows listed for id 0 are later filtered per product code and
                // warehouse to fill each detail's cost-center distribution. The same table is also
                // passed to Compra_Orden_BL.Nuevo.
                dtOrdenDetalles = Compra_Orden_BL.Listar_Todos_Detalles_Distribuciones_centrocosto(0);

                foreach (DataRow row in dtGrupos.Rows)
                {
                    // row_count becomes 1 after the first row, so only the group's first row sets
                    // the header fields.
                    if (row_count == 0)
                    {
                        /*Cabecera*/
                        objOrden.Codigo_Estado = "03";
                        objOrden.Codigo_documento = "013";
                        objOrden.IdOrden = 0;
                        objOrden.IdAuditoria = 0;
                        objOrden.Fecha_Emision = DateTime.Today;
                        objOrden.IdPersona = Int32.Parse(row["idproveedor"].ToString());

                        Persona_BE persona = Persona_BL.Obtener(objOrden.IdPersona);

                        // Only the first letter of the origin decides local versus exterior. It
                        // sets currency, interface flag, work area and the due-days parameter, and
                        // an empty origin makes Substring throw.
                        if (row["origen"].ToString().Substring(0, 1) == "L")
                        {
                            objOrden.Local_Exterior = "L";
                            objOrden.Codigo_Moneda = "01";
                            objOrden.flag_sin_interface = "N";
                            diasVencimiento = objParam.dias_vencimiento_local;
                            objOrden.area_trabajo = "66";
                        }
                        else
                        {
                            objOrden.Local_Exterior = "E";
                            objOrden.Codigo_Moneda = "02";
                            objOrden.flag_sin_interface = "S";
                            objOrden.area_trabajo = "67";
                            diasVencimiento = objParam.dias_vencimiento_exterior;
                        }

                        // Delivery takes the extended date only when it is later than the purchase
                        // date. The due date always counts from the purchase date. With purchase
                        // on day 1, extended to day 10, and 30 due days, delivery is day 10 and
                        // the due date is day 31.
                        if (row["fecha_ampliada"].ToString() == "")
                        {
                            objOrden.Fecha_Entrega = DateTime.Parse(row["fecha_compra_oc"].ToString());
                            objOrden.Fecha_Vencimiento = DateTime.Parse(row["fecha_compra_oc"].ToString()).AddDays(diasVencimiento);
                        }
                        else
                        {
                            if (DateTime.Parse(row["fecha_compra_oc"].ToString()) < DateTime.Parse(row["fecha_ampliada"].ToString()))
                            {
                                objOrden.Fecha_Entrega = DateTime.Parse(row["fecha_ampliada"].ToString());
                                objOrden.Fecha_Vencimiento = DateTime.Parse(row["fecha_compra_oc"].ToString()).AddDays(diasVencimiento);
                            }
                            else
                            {
                                objOrden.Fecha_Entrega = DateTime.Parse(row["fecha_compra_oc"].ToString());
                                objOrden.Fecha_Vencimiento = DateTime.Parse(row["fecha_compra_oc"].ToString()).AddDays(diasVencimiento);
                            }
                        }

                        // The provider's payment form is copied only when it is non-blank;
                        // otherwise the order keeps its default.
                        if (persona.Codigo_forpag.ToString().Trim() != "")
                        {
                            objOrden.Codigo_ForPag = persona.Codigo_forpag;
                        }

                        objOrden.Direccion_Entrega = persona.Direccion_entrega;

                        objOrden.Incluye_Impuesto = "N";
                        objOrden.Solicitante =  row["codigo_solicitante"].ToString();

                        objOrden.Tipo_Cambio = tc;
                        objOrden.Porc_Impuesto = porcentajeIgv;

                        objOrden.importe_percepcion = 0;
                        // The usage title joins the row's title and plan id with no separator.
                        objOrden.titulo_uso = row["titulo"].ToString() + row["idplan"].ToString();
                        objOrden.referencia = "";
                        objOrden.Importe_descuento_global = 0;
                        objOrden.Flag_PreDistribuida = "N";
                        objOrden.Flag_comparativo = "N";

                        ParametrosCompras_BE objParametro = new ParametrosCompras_BE();
                        objParametro = ParametrosCompras_BL.Obtener();

                        // Import factors apply only when the costing type is not 1. A standard
                        // provider uses factorestandar. Otherwise the group's sum of total units
                        // times adjusted unit cost is compared with mayorigual: 100 units at 5
                        // gives 500, so a threshold of 400 selects factorgrande and a threshold of
                        // 600 selects factorchico.
                        if (objParametro.idTipo_Costeo_importacion != 1)
                        {
                            DataTable dtFactor = new DataTable();
                            FactorImportacionProveedor_BL factor = new FactorImportacionProveedor_BL();

                            dtFactor = factor.traerTodos(" and a.idpersona ='" + objOrden.IdPersona + "'");
                            if (dtFactor.Rows.Count > 0)
                            {
                                if (dtFactor.Rows[0]["estandar"].ToString().ToUpper() == "S")
                                {
                                    objOrden.Porcentaje = decimal.Parse(dtFactor.Rows[0]["factorestandar"].ToString());
                                }
                                else if (dtGrupos.AsEnumerable().Sum(r => decimal.Parse(r["unds_totales"].ToString()) * decimal.Parse(r["costo_unit_me_ajus"].ToString())) >= decimal.Parse(dtFactor.Rows[0]["mayorigual"].ToString()))
                                {
                                    objOrden.Porcentaje = decimal.Parse(dtFactor.Rows[0]["factorgrande"].ToString());
                                }
                                else
                                    objOrden.Porcentaje = decimal.Parse(dtFactor.Rows[0]["factorchico"].ToString());
                            }
                            objOrden.IdTipo_Costeo_Importacion = objParametro.idTipo_Costeo_importacion;
                            objOrden.IdTipo_Embarque = objParametro.idtipo_embarque;
                        }

                        row_count++;
                    }
                    /*detalles*/
                    //marcamos lo que se grabo en la orden
                    planesEnviados = row["idplan_ba"].ToString() + "," + planesEnviados;

                    String cadenaTalla = row["tallas"].ToString();
                    String[] arrayCadenaTalla = cadenaTalla.Split('-');
                    int count_hijo = 0;
                    // Sizes are counted by position, so the quantity for the nth size comes from
                    // column unds followed by n. With S-M-L, size S reads unds1, M reads unds2 and
                    // L reads unds3.
                    foreach (String valor in arrayCadenaTalla)
                    {
                        DataRow drHijo;
                        if (valor == "ESTANDAR")
                        {
                            // The child product code is the parent code, then the color
                            // abbreviation, then the size abbreviation, with ESTANDAR mapped to
                            // ES. For example, AB12 with color NE and size M gives AB12NEM. If no
                            // generated product matches, drHijo is null and the next reads throw.
                            drHijo = TB_Generar.Select("codigo_producto='" + row["codigo_padre"].ToString() + row["color_abreviado"].ToString() + "ES'").FirstOrDefault();
                        }
                        else
                            drHijo = TB_Generar.Select("codigo_producto='" + row["codigo_padre"].ToString() + row["color_abreviado"].ToString() + valor + "'").FirstOrDefault();

                        Compra_Orden_BE.DetalleBE objDetallesOrden = new Compra_Orden_BE.DetalleBE();

                        count_hijo++;
                        objDetallesOrden.Codigo_Producto = drHijo["codigo_producto"].ToString();
                        objDetallesOrden.Descripcion_Articulo = drHijo["descripcion_padre"].ToString();
                        objDetallesOrden.Marca = row["marca"].ToString();
                        objDetallesOrden.Flag_Inafecto = "N";
                        objDetallesOrden.Flag_acuerdo = "N";
                        objDetallesOrden.Cantidad = decimal.Parse(row["unds" + count_hijo.ToString()].ToString());
                        objDetallesOrden.Precio_Unitario = decimal.Parse(row["costo_unit_me_ajus"].ToString());

                        // Discounts add to the order's discount total, but the line and order
                        // totals are built from quantity times cost with no discount taken off.
                        if (row["porcentaje_dscto"].ToString() != "") 
                        { 
                            importeDescuento = importeDescuento + (objDetallesOrden.Cantidad * objDetallesOrden.Precio_Unitario * decimal.Parse(row["porcentaje_dscto"].ToString()) / 100);
                            objDetallesOrden.Porc_Descuento = decimal.Parse(row["porcentaje_dscto"].ToString());
                        }
                        
                        objDetallesOrden.Precio_Total = objDetallesOrden.Cantidad * decimal.Parse(row["costo_unit_me_ajus"].ToString());

                        // The subtotal adds up quantity times adjusted unit cost over every size
                        // of every row in the group.
                        importeTotal = importeTotal + (objDetallesOrden.Cantidad * decimal.Parse(row["costo_unit_me_ajus"].ToString()));

                        objDetallesOrden.Codigo_UniMed = "01";
                        objDetallesOrden.Obs = "Creado desde BA";
                        objDetallesOrden.idalmacen = Int32.Parse(row["idalmacen"].ToString());
                        objDetallesOrden.Flag_complementario = "N";
                        objDetallesOrden.Cantidad_Atendida = 0;
                        objDetallesOrden.fecha_entrega = DateTime.Parse(row["fecha_compra_oc"].ToString());

                        listaDetalle.Add(objDetallesOrden);

                        int dc_count = 0;
                        List<Compra_Orden_BE.DetalleBE.DetalleDistribucionBE> listaDistribucion = new List<Compra_Orden_BE.DetalleBE.DetalleDistribucionBE>();
                        Compra_Orden_BE.DetalleBE.DetalleDistribucionBE objDetalleDistribucion;
                        // Distribution rows are matched by product code and warehouse; the
                        // warehouse value is put into the filter unquoted.
                        DataRow[] dtItemsEncontrados = dtOrdenDetalles.Select("codigo_producto='" + drHijo["codigo_producto"].ToString() + "' and idalmacen=" + row["idalmacen"] + "");

                            foreach (System.Data.DataRow fila in dtItemsEncontrados)
                            {
                                objDetalleDistribucion = new Compra_Orden_BE.DetalleBE.DetalleDistribucionBE();
                                dc_count++;
                                objDetalleDistribucion.Codigo_producto = fila["codigo_producto"].ToString();
                                objDetalleDistribucion.IdAlmacen = Int32.Parse(fila["idalmacen"].ToString());
                                objDetalleDistribucion.Centro_Costo = fila["centro_costo"].ToString();
                                objDetalleDistribucion.Cantidad_Solicitada = new Decimal(0);
                                objDetalleDistribucion.Porcentaje = Int32.Parse(fila["porcentaje"].ToString());
                                objDetalleDistribucion.Importe = decimal.Parse(fila["importe"].ToString());

                                listaDistribucion.Add(objDetalleDistribucion);
                            }

                            objDetallesOrden.Distribuciones = listaDistribucion;

                        //TRATAMIENTO CRITERIOS EXTERIOR
                        if (row["origen"].ToString().Substring(0, 1) != "L")
                        {
                            List<Compra_Orden_BE.CriteriosExterior_BE> listcriterios = new List<Compra_Orden_BE.CriteriosExterior_BE>();
                            foreach (DataRow fila in dt.Rows)
                            {
                                Compra_Orden_BE.CriteriosExterior_BE objCriterios = new Compra_Orden_BE.CriteriosExterior_BE();
                                objCriterios.idorden = objOrden.IdOrden;
                                objCriterios.idcriterio = int.Parse(fila["idcriterio"].ToString());
                                objCriterios.observacion = fila["observacion"].ToString();
                                objCriterios.flag_impresion = fila["flag_impresion"].ToString();
                                listcriterios.Add(objCriterios);
                            }
                            objOrden.criterios = listcriterios;
                        }
                        objOrden.Detalles = listaDetalle;
                    } //end foreach hijos
                }//end grupos
                objOrden.Importe_SubTotal = importeTotal;
                objOrden.Importe_Inafecto = 0;
                objOrden.Importe_Descuento = importeDescuento;
                // Tax is the percentage applied to the undiscounted subtotal. A subtotal of 1000
                // at an 18 rate gives 180. Importe_Total is set to the subtotal, without tax or
                // discount.
                objOrden.Importe_Impuesto = (importeTotal) * (porcentajeIgv) / 100;
                objOrden.Importe_Total = importeTotal;

                // The order and its distribution table are saved, and the new order id is used to
                // mark the plan rows it came from.
                int nuevoIDOrden = Compra_Orden_BL.Nuevo(objOrden, dtOrdenDetalles, null);

                planesEnviados = planesEnviados + "0";
                // A trailing 0 closes the id list. The plan-BA rows of this group are updated with
                // the new order id one order at a time, so a failure on a later group leaves
                // earlier orders saved and linked.
                objPlanBL.ActualizarIdOrden(planesEnviados, nuevoIDOrden);
            } //end foreach

            bool retorno = true;
            return retorno;
        }
    }
}
