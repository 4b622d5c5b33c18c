-- QUEUE_MQ de la base local de cada tienda (SQL Server Compact)
CREATE TABLE QUEUE_MQ (
    [queue] NVARCHAR(200),
    fecha DATETIME,
    txt NTEXT,
    MAQUINA NVARCHAR(100),
    idqueue NVARCHAR(10),
    estado NVARCHAR(10),
    IDECOMMERCE NVARCHAR(100),
    tipo NVARCHAR(10),
    idorder NVARCHAR(100),
    [group] NVARCHAR(100),
    validado NVARCHAR(10),
    IDHASH NVARCHAR(100)
)
