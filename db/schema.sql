-- Tablas que usa la capa de colas (T-SQL de SQL Server)
CREATE TABLE [dbo].[QUEUE_MQ] (
    id INT IDENTITY(1,1) PRIMARY KEY,
    [queue] NVARCHAR(200) NULL,
    fecha DATETIME NULL,
    txt NVARCHAR(MAX) NULL,
    idqueue NVARCHAR(10) NULL,
    estado NVARCHAR(10) NULL,
    IDECOMMERCE NVARCHAR(100) NULL,
    IDORDER NVARCHAR(100) NULL,
    tipo NVARCHAR(10) NULL,
    idpersona NVARCHAR(100) NULL,
    fechaproceso DATETIME NULL,
    [group] NVARCHAR(100) NULL,
    MAQUINA NVARCHAR(100) NULL,
    IDHASH NVARCHAR(100) NULL,
    IDMESSAGE NVARCHAR(100) NULL,
    destination NVARCHAR(200) NULL,
    validado NVARCHAR(10) NULL
)
GO
-- torberio_faro: documentos de venta emitidos
CREATE TABLE [dbo].[CABECERA_DOCUMENTO] (
    IDSUCURSAL INT NOT NULL,
    CODIGO_DOCUMENTO NVARCHAR(10) NOT NULL,
    NUMERO_SERIE INT NOT NULL,
    NUMERO_DOCUMENTO INT NOT NULL
)
GO
-- Pedidos
CREATE TABLE [dbo].[PEDIDOS] (
    IDPEDIDO INT IDENTITY(1,1) PRIMARY KEY,
    IDECOMMERCE NVARCHAR(100) NULL,
    IDORDER NVARCHAR(100) NULL,
    IDALMACEN INT NULL,
    IDSUCURSAL INT NULL,
    IDPEDIDO_TIPO INT NULL,
    IDVENDEDOR INT NULL,
    IDPERSONA INT NULL,
    CODIGO_DOCUMENTO_GENERAR NVARCHAR(10) NULL,
    UBIGEO_DINET NVARCHAR(10) NULL,
    NRO_TELEFONO NVARCHAR(50) NULL,
    EMAIL_CONTACTO NVARCHAR(200) NULL,
    DNI_CONTACTO NVARCHAR(20) NULL,
    NOM_CONTACTO NVARCHAR(200) NULL,
    VALES_APLICADOS NVARCHAR(MAX) NULL,
    PORCENTAJE_IMPUESTO DECIMAL(18,4) NULL,
    IMPORTE_NETO DECIMAL(18,4) NULL,
    IMPORTE_IMPUESTO DECIMAL(18,4) NULL,
    IMPORTE_TOTAL DECIMAL(18,4) NULL,
    IMPORTE_DESCUENTO DECIMAL(18,4) NULL,
    PORC_DESCUENTO DECIMAL(18,4) NULL,
    DESCUENTO_IMPORTE DECIMAL(18,4) NULL,
    FECHA DATETIME NULL
)
GO
CREATE TABLE [dbo].[PEDIDOS_DETALLE] (
    IDPEDIDO INT NOT NULL,
    CODIGO_PRODUCTO NVARCHAR(50) NULL,
    CANTIDAD DECIMAL(18,4) NULL,
    PRECIO_PUBLICO DECIMAL(18,4) NULL,
    DESCUENTO DECIMAL(18,4) NULL,
    PORCENTAJE_IMPUESTO DECIMAL(18,4) NULL,
    IMPORTE_NETO DECIMAL(18,4) NULL,
    IMPORTE_IMPUESTO DECIMAL(18,4) NULL,
    IMPORTE_TOTAL DECIMAL(18,4) NULL
)
GO
-- Personas (clientes, proveedores, leads)
CREATE TABLE [dbo].[PERSONA] (
    idpersona INT IDENTITY(1,1) PRIMARY KEY,
    idempresa INT NOT NULL,
    codigo NVARCHAR(20) NULL,
    persona NVARCHAR(200) NULL,
    tipo_identidad NVARCHAR(2) NULL,
    numero_identidad NVARCHAR(20) NULL,
    email1 NVARCHAR(200) NULL,
    movil NVARCHAR(50) NULL,
    direccion_entrega NVARCHAR(500) NULL,
    departamento NVARCHAR(100) NULL,
    ciudad NVARCHAR(100) NULL,
    distrito NVARCHAR(100) NULL,
    ubigeo NVARCHAR(10) NULL,
    observacion NVARCHAR(MAX) NULL,
    flag_multiple NVARCHAR(1) NULL,
    codigo_estado NVARCHAR(2) NULL,
    codigo_forpag NVARCHAR(10) NULL,
    fecha_creacion DATETIME NULL,
    fecha_modificacion DATETIME NULL
)
GO
CREATE TABLE [dbo].[PERSONA_CONTACTO] (
    idpersona INT NOT NULL,
    persona NVARCHAR(200) NULL,
    email1 NVARCHAR(200) NULL,
    celular NVARCHAR(50) NULL
)
GO
CREATE TABLE [dbo].[PERSONA_CANAL_VENTA] (
    idpersona INT NOT NULL,
    idcanal INT NOT NULL,
    idlista INT NULL,
    idprecio INT NULL
)
GO
CREATE TABLE [dbo].[PERSONA_RS] (
    idpersona INT NOT NULL,
    txt NVARCHAR(MAX) NULL,
    fecha DATETIME NULL
)
GO
CREATE TABLE [dbo].[UBIGEO] (
    pais NVARCHAR(50) NOT NULL,
    departamento NVARCHAR(100) NOT NULL,
    provincia NVARCHAR(100) NOT NULL,
    distrito NVARCHAR(100) NOT NULL,
    ubiRealDistrito NVARCHAR(10) NOT NULL
)
GO
CREATE TABLE [dbo].[SUCURSAL] (
    idsucursal INT NOT NULL PRIMARY KEY,
    idlista INT NULL,
    idprecio INT NULL
)
GO
CREATE TABLE [dbo].[VTEX_ALMACENES_WHITELABELS] (
    WHITELABEL NVARCHAR(100) NOT NULL,
    IDALMACEN INT NULL,
    IDSUCURSAL INT NULL
)
GO
CREATE TABLE [dbo].[PARAMETRO] (
    anio INT NOT NULL,
    mes INT NOT NULL,
    variable NVARCHAR(50) NOT NULL,
    valor DECIMAL(18,4) NULL
)
GO
-- Kardex (guias, partes de entrada y salida)
CREATE TABLE [dbo].[KARDEX] (
    idkardex INT IDENTITY(1,1) PRIMARY KEY,
    idempresa INT NULL,
    idalmacen INT NULL,
    idmovimiento INT NULL,
    fecha DATETIME NULL,
    fecha_traslado DATETIME NULL,
    idkardex_origen INT NULL,
    idalmacen_destino INT NULL,
    idkardex_destino INT NULL,
    idkardex_origen_transito INT NULL,
    idkardex_origen_transito_idkardex_origen INT NULL,
    codigo_estado NVARCHAR(2) NULL,
    usuario_creacion NVARCHAR(50) NULL,
    fecha_creacion DATETIME NULL
)
GO
CREATE TABLE [dbo].[KARDEX_DETALLE] (
    idkardex INT NOT NULL,
    codigo_producto NVARCHAR(50) NULL,
    cantidad DECIMAL(18,4) NULL
)
GO
CREATE TABLE [dbo].[KARDEX_ESTADOS] (
    idkardex INT NOT NULL,
    codigo_estado NVARCHAR(2) NULL,
    glosa NVARCHAR(200) NULL,
    fecha DATETIME NULL
)
GO
-- Almacenes y colas por almacen
CREATE TABLE [dbo].[ALMACEN] (
    idalmacen INT NOT NULL PRIMARY KEY,
    flag_concesionario NVARCHAR(1) NULL
)
GO
CREATE TABLE [dbo].[ALMACEN_MOVIMIENTO] (
    idmovimiento INT NOT NULL PRIMARY KEY,
    descripcion NVARCHAR(100) NULL
)
GO
CREATE TABLE [dbo].[ALMACENES_PERMISOS_QUEUE] (
    idempresa INT NOT NULL,
    idalmacen INT NOT NULL,
    tipo INT NOT NULL,
    cola NVARCHAR(200) NOT NULL
)
GO
-- Productos
CREATE TABLE [dbo].[PRODUCTO] (
    codigo_producto NVARCHAR(50) NOT NULL PRIMARY KEY,
    descripcion NVARCHAR(200) NULL,
    codigo_padre NVARCHAR(50) NULL,
    idtalla INT NULL,
    idcolor INT NULL,
    precio DECIMAL(18,4) NULL,
    idpersona INT NULL,
    idempresa INT NULL
)
GO
CREATE TABLE [dbo].[PRODUCTO_MASIVO] (
    codigo_producto NVARCHAR(50) NOT NULL,
    codigo_padre NVARCHAR(50) NULL,
    descripcion_padre NVARCHAR(200) NULL,
    idtalla INT NULL,
    idcolor INT NULL,
    precio DECIMAL(18,4) NULL,
    idpersona INT NULL,
    idempresa INT NULL
)
GO
CREATE TABLE [dbo].[CARACTERISTICA_ITEM] (
    idcaracteristica INT NOT NULL,
    iditem INT NOT NULL,
    item NVARCHAR(100) NULL,
    abreviado NVARCHAR(10) NULL
)
GO
-- Planeamiento (planes BA) y compras
CREATE TABLE [dbo].[PLAN_BA] (
    idplan INT NOT NULL,
    idplan_ba INT NOT NULL,
    idorden INT NULL,
    titulo NVARCHAR(200) NULL,
    codigo_solicitante NVARCHAR(20) NULL,
    idproveedor INT NULL,
    idalmacen INT NULL,
    fecha_compra_oc DATETIME NULL,
    fecha_ampliada DATETIME NULL,
    origen NVARCHAR(20) NULL,
    codigo_padre NVARCHAR(50) NULL,
    nombre_estilo NVARCHAR(200) NULL,
    descripcion NVARCHAR(200) NULL,
    tallas NVARCHAR(100) NULL,
    idtemporada INT NULL,
    temporada_abreviado NVARCHAR(10) NULL,
    codigo_marca INT NULL,
    marca NVARCHAR(100) NULL,
    marca_abreviado NVARCHAR(10) NULL,
    idcategoria INT NULL,
    idsubcategoria INT NULL,
    idlinea INT NULL,
    linea NVARCHAR(100) NULL,
    linea_abreviado NVARCHAR(10) NULL,
    idsublinea INT NULL,
    idcolor INT NULL,
    color NVARCHAR(100) NULL,
    color_abreviado NVARCHAR(10) NULL,
    idempaque INT NULL,
    idtejido INT NULL,
    idtipotrabajo INT NULL,
    idMaterial INT NULL,
    COLECCION NVARCHAR(100) NULL,
    pvp DECIMAL(18,4) NULL,
    costo_unit_me_ajus DECIMAL(18,4) NULL,
    porcentaje_dscto DECIMAL(18,4) NULL,
    unds1 DECIMAL(18,4) NULL,
    unds2 DECIMAL(18,4) NULL,
    unds3 DECIMAL(18,4) NULL,
    unds4 DECIMAL(18,4) NULL,
    unds5 DECIMAL(18,4) NULL,
    unds6 DECIMAL(18,4) NULL,
    unds7 DECIMAL(18,4) NULL,
    unds8 DECIMAL(18,4) NULL,
    unds_totales DECIMAL(18,4) NULL
)
GO
CREATE TABLE [dbo].[PARAMETROS_COMPRAS] (
    dias_vencimiento_local INT NOT NULL,
    dias_vencimiento_exterior INT NOT NULL,
    idtipo_costeo_importacion INT NOT NULL,
    idtipo_embarque INT NOT NULL
)
GO
CREATE TABLE [dbo].[TIPO_CAMBIO] (
    codigo_moneda NVARCHAR(2) NOT NULL,
    fecha DATETIME NOT NULL,
    venta DECIMAL(18,4) NOT NULL
)
GO
CREATE TABLE [dbo].[FACTOR_IMPORTACION_PROVEEDOR] (
    idpersona INT NOT NULL,
    estandar NVARCHAR(1) NULL,
    factorestandar DECIMAL(18,4) NULL,
    mayorigual DECIMAL(18,4) NULL,
    factorgrande DECIMAL(18,4) NULL,
    factorchico DECIMAL(18,4) NULL
)
GO
CREATE TABLE [dbo].[CRITERIOS_EXTERIOR] (
    idcriterio INT NOT NULL,
    observacion NVARCHAR(500) NULL,
    flag_impresion NVARCHAR(1) NULL
)
GO
CREATE TABLE [dbo].[COMPRA_ORDEN] (
    idorden INT IDENTITY(1,1) PRIMARY KEY,
    codigo_estado NVARCHAR(2) NULL,
    codigo_documento NVARCHAR(3) NULL,
    fecha_emision DATETIME NULL,
    fecha_entrega DATETIME NULL,
    fecha_vencimiento DATETIME NULL,
    idpersona INT NULL,
    local_exterior NVARCHAR(1) NULL,
    codigo_moneda NVARCHAR(2) NULL,
    flag_sin_interface NVARCHAR(1) NULL,
    area_trabajo NVARCHAR(10) NULL,
    codigo_forpag NVARCHAR(10) NULL,
    direccion_entrega NVARCHAR(500) NULL,
    incluye_impuesto NVARCHAR(1) NULL,
    solicitante NVARCHAR(20) NULL,
    tipo_cambio DECIMAL(18,4) NULL,
    porc_impuesto DECIMAL(18,4) NULL,
    titulo_uso NVARCHAR(200) NULL,
    porcentaje DECIMAL(18,4) NULL,
    idtipo_costeo_importacion INT NULL,
    idtipo_embarque INT NULL,
    importe_subtotal DECIMAL(18,4) NULL,
    importe_descuento DECIMAL(18,4) NULL,
    importe_impuesto DECIMAL(18,4) NULL,
    importe_total DECIMAL(18,4) NULL
)
GO
CREATE TABLE [dbo].[COMPRA_ORDEN_DETALLE] (
    idorden INT NOT NULL,
    codigo_producto NVARCHAR(50) NULL,
    descripcion_articulo NVARCHAR(200) NULL,
    marca NVARCHAR(100) NULL,
    cantidad DECIMAL(18,4) NULL,
    precio_unitario DECIMAL(18,4) NULL,
    porc_descuento DECIMAL(18,4) NULL,
    precio_total DECIMAL(18,4) NULL,
    codigo_unimed NVARCHAR(2) NULL,
    obs NVARCHAR(200) NULL,
    idalmacen INT NULL,
    fecha_entrega DATETIME NULL
)
GO
CREATE TABLE [dbo].[COMPRA_ORDEN_DISTRIBUCION] (
    idorden INT NOT NULL,
    codigo_producto NVARCHAR(50) NULL,
    idalmacen INT NULL,
    centro_costo NVARCHAR(20) NULL,
    cantidad_solicitada DECIMAL(18,4) NULL,
    porcentaje INT NULL,
    importe DECIMAL(18,4) NULL
)
GO
CREATE TABLE [dbo].[COMPRA_ORDEN_CRITERIOS] (
    idorden INT NOT NULL,
    idcriterio INT NOT NULL,
    observacion NVARCHAR(500) NULL,
    flag_impresion NVARCHAR(1) NULL
)
GO
