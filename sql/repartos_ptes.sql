-- Tabla del servidor MySQL que comparte RepartosNet con la app de los repartidores
-- (TramitarReparto.Pasar_DatosMYSQL): una fila por licencia y documento (tipo + número).
-- Los textos guardan lo que envía RepartosNet (fechas dd/MM/yy, horas hh:mm); la app rellena
-- los datos de la entrega (fentregado ... firma) y cambia procesoid.
CREATE TABLE IF NOT EXISTS repartos_ptes (
  docid         VARCHAR(11)  NOT NULL,
  licencia      VARCHAR(30)  NOT NULL,
  procesoid     VARCHAR(1)   NOT NULL DEFAULT '',
  rutaid        VARCHAR(2)   NOT NULL DEFAULT '',
  ruta          VARCHAR(30)  NOT NULL DEFAULT '',
  zonaid        VARCHAR(2)   NOT NULL DEFAULT '',
  zona          VARCHAR(30)  NOT NULL DEFAULT '',
  repartidorid  VARCHAR(10)  NOT NULL DEFAULT '',
  repartidor    VARCHAR(30)  NOT NULL DEFAULT '',
  fdocumento    VARCHAR(10)  NOT NULL DEFAULT '',
  fentrega      VARCHAR(10)  NOT NULL DEFAULT '',
  hentrega      VARCHAR(8)   NOT NULL DEFAULT '',
  comentario    VARCHAR(90)  NOT NULL DEFAULT '',
  codcliente    VARCHAR(10)  NOT NULL DEFAULT '',
  nomcliente    VARCHAR(40)  NOT NULL DEFAULT '',
  dircliente    VARCHAR(40)  NOT NULL DEFAULT '',
  pobcliente    VARCHAR(30)  NOT NULL DEFAULT '',
  procliente    VARCHAR(20)  NOT NULL DEFAULT '',
  paicliente    VARCHAR(20)  NOT NULL DEFAULT '',
  cpocliente    VARCHAR(5)   NOT NULL DEFAULT '',
  telcliente    VARCHAR(30)  NOT NULL DEFAULT '',
  emacliente    VARCHAR(60)  NOT NULL DEFAULT '',
  contacto      VARCHAR(40)  NOT NULL DEFAULT '',
  fentregado    VARCHAR(10)  NOT NULL DEFAULT '',
  hentregado    VARCHAR(8)   NOT NULL DEFAULT '',
  nomentregado  VARCHAR(40)  NOT NULL DEFAULT '',
  nifentregado  VARCHAR(15)  NOT NULL DEFAULT '',
  obsentregado  TEXT         NOT NULL,
  firma         LONGBLOB     NOT NULL,
  ordenentrega  INT          NOT NULL DEFAULT 0,
  importe       VARCHAR(12)  NOT NULL DEFAULT '',
  PRIMARY KEY (licencia, docid)
) DEFAULT CHARSET=utf8mb4;
