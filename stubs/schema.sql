-- Stand-in for the host's configuration database (bwCfg.mdb): the host's tables that the
-- project's code reads, in the plainest form that its SQL needs, with a few sample rows
-- that let each program start. Setup runs it on a new SQLite file.
CREATE TABLE pDevice (
    DeviceIdbw   INTEGER PRIMARY KEY,
    ProjIdbw     INTEGER,
    ProjNodeIdbw INTEGER,
    ComportIdbw  INTEGER,
    ComportNbr   INTEGER,
    DeviceName   TEXT,
    DeviceType   TEXT,
    Description  TEXT,
    DeviceText1  TEXT
);
INSERT INTO pDevice VALUES (1, 1, 1, 1, 1, 'DEV1', 'MODSIM', 'sample device', 'COM1/');
INSERT INTO pDevice VALUES (2, 1, 1, 1, 1, 'DEV2', 'MODSIM', 'sample device', 'COM2');
INSERT INTO pDevice VALUES (3, 1, 1, 2, 2, 'DEV3', 'MODSIM', 'sample device', '192.168.0.1//');
