-- Stand-in application server: seed data of its in-memory database.
CREATE TABLE usuarios (usuario TEXT PRIMARY KEY, clave TEXT NOT NULL);
INSERT INTO usuarios VALUES ('admin', 'admin123'), ('consulta', 'consulta1');

CREATE TABLE programas (codigo TEXT PRIMARY KEY, ruta TEXT NOT NULL, salidas INTEGER NOT NULL DEFAULT 0);
INSERT INTO programas VALUES ('NM001', 'C:\Programas\Nomina.exe', 0), ('CT002', 'C:\Programas\Contabilidad.exe', 0);

CREATE TABLE empleados (codigo INTEGER PRIMARY KEY, nombre TEXT NOT NULL, salario DOUBLE);
INSERT INTO empleados VALUES (1, 'Ana Gomez', 2500000), (2, 'Luis Perez', 1800000), (3, 'Marta Ruiz', 3100000);

CREATE TABLE ciudades (codigo TEXT PRIMARY KEY, nombre TEXT NOT NULL);
INSERT INTO ciudades VALUES ('BOG', 'Bogota'), ('MED', 'Medellin');

CREATE TABLE rmt (empresa TEXT, periodo TEXT, valor DOUBLE);
INSERT INTO rmt VALUES ('001', '2026-01', 1000);
