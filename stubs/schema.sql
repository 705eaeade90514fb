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

-- 004 ExlViewer: the node's projects, sign-in, mail settings, report configurations,
-- templates, tags, alarms, data sources and event logs that its pages read.
CREATE TABLE pProject (
    ProjIdbw INTEGER PRIMARY KEY,
    ProjName TEXT
);
INSERT INTO pProject VALUES (1, 'Proj1');
CREATE TABLE pNode (
    ProjNodeIdbw INTEGER PRIMARY KEY,
    ProjIdbw     INTEGER,
    NodeName     TEXT,
    NodeDesc     TEXT DEFAULT '',
    ReservedInt1 INTEGER DEFAULT 0,
    Address      TEXT DEFAULT '',
    ReservedText1 TEXT DEFAULT '',
    PortNbr1     INTEGER DEFAULT 0,
    NodeTimeOut  INTEGER DEFAULT 0,
    AccessSecurityCode TEXT DEFAULT ''
);
INSERT INTO pNode (ProjNodeIdbw, ProjIdbw, NodeName) VALUES (1, 1, 'Node1');
INSERT INTO pNode (ProjNodeIdbw, ProjIdbw, NodeName) VALUES (2, 1, 'Node2');
CREATE TABLE pUserPassword (
    UserName  TEXT,
    Password  TEXT,
    Password2 TEXT,
    CRC       INTEGER DEFAULT 0,
    Area000 INTEGER DEFAULT 0,
    Area001 INTEGER DEFAULT 0,
    Area002 INTEGER DEFAULT 0,
    Area003 INTEGER DEFAULT 0,
    Area004 INTEGER DEFAULT 0,
    Area005 INTEGER DEFAULT 0,
    Area006 INTEGER DEFAULT 0,
    Area007 INTEGER DEFAULT 0,
    Area008 INTEGER DEFAULT 0,
    Area009 INTEGER DEFAULT 0,
    Area010 INTEGER DEFAULT 0,
    Area011 INTEGER DEFAULT 0,
    Area012 INTEGER DEFAULT 0,
    Area013 INTEGER DEFAULT 0,
    Area014 INTEGER DEFAULT 0,
    Area015 INTEGER DEFAULT 0,
    Area016 INTEGER DEFAULT 0,
    Area017 INTEGER DEFAULT 0,
    Area018 INTEGER DEFAULT 0,
    Area019 INTEGER DEFAULT 0,
    Area020 INTEGER DEFAULT 0,
    Area021 INTEGER DEFAULT 0,
    Area022 INTEGER DEFAULT 0,
    Area023 INTEGER DEFAULT 0,
    Area024 INTEGER DEFAULT 0,
    Area025 INTEGER DEFAULT 0,
    Area026 INTEGER DEFAULT 0,
    Area027 INTEGER DEFAULT 0,
    Area028 INTEGER DEFAULT 0,
    Area029 INTEGER DEFAULT 0,
    Area030 INTEGER DEFAULT 0,
    Area031 INTEGER DEFAULT 0,
    Area032 INTEGER DEFAULT 0,
    Area033 INTEGER DEFAULT 0,
    Area034 INTEGER DEFAULT 0,
    Area035 INTEGER DEFAULT 0,
    Area036 INTEGER DEFAULT 0,
    Area037 INTEGER DEFAULT 0,
    Area038 INTEGER DEFAULT 0,
    Area039 INTEGER DEFAULT 0,
    Area040 INTEGER DEFAULT 0,
    Area041 INTEGER DEFAULT 0,
    Area042 INTEGER DEFAULT 0,
    Area043 INTEGER DEFAULT 0,
    Area044 INTEGER DEFAULT 0,
    Area045 INTEGER DEFAULT 0,
    Area046 INTEGER DEFAULT 0,
    Area047 INTEGER DEFAULT 0,
    Area048 INTEGER DEFAULT 0,
    Area049 INTEGER DEFAULT 0,
    Area050 INTEGER DEFAULT 0,
    Area051 INTEGER DEFAULT 0,
    Area052 INTEGER DEFAULT 0,
    Area053 INTEGER DEFAULT 0,
    Area054 INTEGER DEFAULT 0,
    Area055 INTEGER DEFAULT 0,
    Area056 INTEGER DEFAULT 0,
    Area057 INTEGER DEFAULT 0,
    Area058 INTEGER DEFAULT 0,
    Area059 INTEGER DEFAULT 0,
    Area060 INTEGER DEFAULT 0,
    Area061 INTEGER DEFAULT 0,
    Area062 INTEGER DEFAULT 0,
    Area063 INTEGER DEFAULT 0,
    Area064 INTEGER DEFAULT 0,
    Area065 INTEGER DEFAULT 0,
    Area066 INTEGER DEFAULT 0,
    Area067 INTEGER DEFAULT 0,
    Area068 INTEGER DEFAULT 0,
    Area069 INTEGER DEFAULT 0,
    Area070 INTEGER DEFAULT 0,
    Area071 INTEGER DEFAULT 0,
    Area072 INTEGER DEFAULT 0,
    Area073 INTEGER DEFAULT 0,
    Area074 INTEGER DEFAULT 0,
    Area075 INTEGER DEFAULT 0,
    Area076 INTEGER DEFAULT 0,
    Area077 INTEGER DEFAULT 0,
    Area078 INTEGER DEFAULT 0,
    Area079 INTEGER DEFAULT 0,
    Area080 INTEGER DEFAULT 0,
    Area081 INTEGER DEFAULT 0,
    Area082 INTEGER DEFAULT 0,
    Area083 INTEGER DEFAULT 0,
    Area084 INTEGER DEFAULT 0,
    Area085 INTEGER DEFAULT 0,
    Area086 INTEGER DEFAULT 0,
    Area087 INTEGER DEFAULT 0,
    Area088 INTEGER DEFAULT 0,
    Area089 INTEGER DEFAULT 0,
    Area090 INTEGER DEFAULT 0,
    Area091 INTEGER DEFAULT 0,
    Area092 INTEGER DEFAULT 0,
    Area093 INTEGER DEFAULT 0,
    Area094 INTEGER DEFAULT 0,
    Area095 INTEGER DEFAULT 0,
    Area096 INTEGER DEFAULT 0,
    Area097 INTEGER DEFAULT 0,
    Area098 INTEGER DEFAULT 0,
    Area099 INTEGER DEFAULT 0,
    Area100 INTEGER DEFAULT 0,
    Area101 INTEGER DEFAULT 0,
    Area102 INTEGER DEFAULT 0,
    Area103 INTEGER DEFAULT 0,
    Area104 INTEGER DEFAULT 0,
    Area105 INTEGER DEFAULT 0,
    Area106 INTEGER DEFAULT 0,
    Area107 INTEGER DEFAULT 0,
    Area108 INTEGER DEFAULT 0,
    Area109 INTEGER DEFAULT 0,
    Area110 INTEGER DEFAULT 0,
    Area111 INTEGER DEFAULT 0,
    Area112 INTEGER DEFAULT 0,
    Area113 INTEGER DEFAULT 0,
    Area114 INTEGER DEFAULT 0,
    Area115 INTEGER DEFAULT 0,
    Area116 INTEGER DEFAULT 0,
    Area117 INTEGER DEFAULT 0,
    Area118 INTEGER DEFAULT 0,
    Area119 INTEGER DEFAULT 0,
    Area120 INTEGER DEFAULT 0,
    Area121 INTEGER DEFAULT 0,
    Area122 INTEGER DEFAULT 0,
    Area123 INTEGER DEFAULT 0,
    Area124 INTEGER DEFAULT 0,
    Area125 INTEGER DEFAULT 0,
    Area126 INTEGER DEFAULT 0,
    Area127 INTEGER DEFAULT 0
);
INSERT INTO pUserPassword (UserName, Password, Password2, CRC) VALUES ('admin', '0123456789ABCDEF', 'FEDCBA9876543210', 0);
CREATE TABLE pSystem (
    ProjIdbw     INTEGER,
    ProjNodeIdbw INTEGER,
    Section      TEXT,
    "Key"        TEXT,
    "Value"      TEXT
);
INSERT INTO pSystem (ProjNodeIdbw, "Key", "Value") VALUES (1, 'EMAIL_SERVER', '127.0.0.1');
INSERT INTO pSystem (ProjNodeIdbw, "Key", "Value") VALUES (1, 'EMAIL_PORT', '8045');
INSERT INTO pSystem (ProjNodeIdbw, "Key", "Value") VALUES (1, 'EMAIL_ADDRESS', 'reports@localhost');
INSERT INTO pSystem (ProjNodeIdbw, "Key", "Value") VALUES (1, 'EMAIL_FROM', 'Reports');
INSERT INTO pSystem (ProjNodeIdbw, "Key", "Value") VALUES (1, 'EMAIL_TO_SRPT', 'operator@localhost');
INSERT INTO pSystem (ProjNodeIdbw, "Key", "Value") VALUES (1, 'EMAIL_CC_SRPT', '');
INSERT INTO pSystem (ProjNodeIdbw, "Key", "Value") VALUES (1, 'EMAIL_USER', 'mailer');
INSERT INTO pSystem (ProjNodeIdbw, "Key", "Value") VALUES (1, 'EMAIL_PASSWORD', 'secret');
CREATE TABLE rRptTemplate (
    TemplateId   INTEGER PRIMARY KEY AUTOINCREMENT,
    TemplateName TEXT,
    Description  TEXT,
    TagsLimit    INTEGER,
    ImageName    TEXT,
    Type         INTEGER
);
INSERT INTO rRptTemplate VALUES (1, 'Value.xlsx', 'values of tags', 50, '', 0);
INSERT INTO rRptTemplate VALUES (2, 'Alarm.xlsx', 'alarms', 50, '', 1);
CREATE TABLE rRptCfg (
    ProjNodeIdbw        INTEGER,
    RptId               INTEGER PRIMARY KEY AUTOINCREMENT,
    RptName             TEXT,
    TemplateId          INTEGER,
    Description         TEXT,
    TimeInterval        INTEGER,
    SpeTimeFmt          INTEGER,
    MultiTimeOffset     INTEGER,
    FileType            INTEGER,
    LastValue           INTEGER,
    AttachmentType      INTEGER,
    Mailto              TEXT,
    CCto                TEXT,
    Priority            INTEGER,
    AlarmSymbol         INTEGER,
    Filter              TEXT,
    OdbcDataSrc         TEXT,
    DataSourceId        INTEGER,
    DecimalPlace        INTEGER,
    SendMailWhenManully INTEGER
);
INSERT INTO rRptCfg VALUES (1, 1, 'Daily', 1, '', 1, 4, 1, 1, NULL, 1, 'manager@localhost', '', 0, 0, '', NULL, NULL, NULL, 0);
CREATE TABLE rRptTags (
    Seq          INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjNodeIdbw INTEGER,
    RptId        INTEGER,
    TagName      TEXT,
    TagType      INTEGER
);
INSERT INTO rRptTags (ProjNodeIdbw, RptId, TagName, TagType) VALUES (1, 1, 'AI_01', 0);
CREATE TABLE rRptTime (
    Seq          INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjNodeIdbw INTEGER,
    RptId        INTEGER,
    StartTime    DATETIME,
    EndTime      DATETIME
);
INSERT INTO rRptTime (ProjNodeIdbw, RptId, StartTime, EndTime) VALUES (1, 1, '2026-01-01 00:00:00', '2026-01-01 23:59:59');
CREATE TABLE tAnalog (
    ProjNodeIdbw INTEGER,
    TagName      TEXT,
    Datalog      INTEGER,
    ReservedInt1 INTEGER,
    Description  TEXT DEFAULT '',
    ArrayItemNumber INTEGER DEFAULT 0,
    DeviceIdbw   INTEGER DEFAULT 0
);
CREATE TABLE tDiscrete (
    ProjNodeIdbw INTEGER,
    TagName      TEXT,
    Datalog      INTEGER,
    ReservedInt1 INTEGER,
    Description  TEXT DEFAULT '',
    ArrayItemNumber INTEGER DEFAULT 0,
    DeviceIdbw   INTEGER DEFAULT 0
);
CREATE TABLE tText (
    ProjNodeIdbw INTEGER,
    TagName      TEXT,
    Datalog      INTEGER,
    ReservedInt1 INTEGER,
    Description  TEXT DEFAULT '',
    ArrayItemNumber INTEGER DEFAULT 0,
    DeviceIdbw   INTEGER DEFAULT 0
);
CREATE TABLE tAcc (
    ProjNodeIdbw INTEGER,
    TagName      TEXT,
    Datalog      INTEGER,
    ReservedInt1 INTEGER,
    Description  TEXT DEFAULT '',
    ArrayItemNumber INTEGER DEFAULT 0,
    DeviceIdbw   INTEGER DEFAULT 0
);
CREATE TABLE tCalcAnalog (
    ProjNodeIdbw INTEGER,
    TagName      TEXT,
    Datalog      INTEGER,
    ReservedInt1 INTEGER,
    Description  TEXT DEFAULT '',
    ArrayItemNumber INTEGER DEFAULT 0,
    DeviceIdbw   INTEGER DEFAULT 0
);
CREATE TABLE tCalcDiscrete (
    ProjNodeIdbw INTEGER,
    TagName      TEXT,
    Datalog      INTEGER,
    ReservedInt1 INTEGER,
    Description  TEXT DEFAULT '',
    ArrayItemNumber INTEGER DEFAULT 0,
    DeviceIdbw   INTEGER DEFAULT 0
);
INSERT INTO tAnalog (ProjNodeIdbw, TagName, Datalog, ReservedInt1) VALUES (1, 'AI_01', 1, 1);
INSERT INTO tAnalog (ProjNodeIdbw, TagName, Datalog, ReservedInt1) VALUES (1, 'AI_02', 1, 65536);
INSERT INTO tDiscrete (ProjNodeIdbw, TagName, Datalog, ReservedInt1) VALUES (1, 'DI_01', 1, 0);
INSERT INTO tText (ProjNodeIdbw, TagName, Datalog, ReservedInt1) VALUES (1, 'TX_01', 0, 1);
CREATE TABLE pAlarmAnalog (
    ProjNodeIdbw INTEGER,
    RefTagName   TEXT
);
CREATE TABLE pAlarmDiscrete (
    ProjNodeIdbw INTEGER,
    RefTagName   TEXT
);
INSERT INTO pAlarmAnalog VALUES (1, 'AI_01');
INSERT INTO pAlarmDiscrete VALUES (1, 'DI_01');
CREATE TABLE pODBCSrcEnc (
    ProjIdbw     INTEGER,
    DataSourceId INTEGER,
    DataSource   TEXT,
    Description  TEXT,
    Active       INTEGER,
    TextData1    TEXT,
    TextData2    TEXT
);
INSERT INTO pODBCSrcEnc VALUES (1, 1, 'bwpdata_Access', 'data logs', 1, 'Access', 0);
INSERT INTO pODBCSrcEnc VALUES (1, 2, 'mongo_logs', 'logs in MongoDB', 0, 'MongoDB', 0);
CREATE TABLE pNoSqlODBCSrcOption (
    DataSourceId INTEGER,
    OptionKey    TEXT,
    OptionValue  TEXT
);
INSERT INTO pNoSqlODBCSrcOption VALUES (2, 'DBName', 'walogs');
CREATE TABLE pEventLogA (
    ProjNodeIdbw INTEGER,
    EventLogId   INTEGER,
    EventLogName TEXT
);
INSERT INTO pEventLogA VALUES (1, 1, 'PumpStart');

-- 006 WaCloudWhitelist: a second sign-in table (users other than admin), the node's ports,
-- its tags (pTag.TagType: 0 acc, 1-2 calc, 3-5 const, 6-8 IO, 9-12 system, b block), and its
-- cloud settings (CLOUD_PASSWORD_ENCRYPT: the stand-in's Blowfish of 'cloudpw').
UPDATE pNode SET NodeDesc = 'sample node', ReservedInt1 = 2, Address = '127.0.0.1', PortNbr1 = 4592, NodeTimeOut = 5 WHERE ProjNodeIdbw = 1;
CREATE TABLE pAdmin AS SELECT * FROM pUserPassword WHERE 0;
INSERT INTO pAdmin SELECT * FROM pUserPassword WHERE UserName = 'admin';
UPDATE pAdmin SET UserName = 'engineer', Password = 'engineer1';
CREATE TABLE pComport (
    ProjIdbw      INTEGER,
    ProjNodeIdbw  INTEGER,
    ComportIdbw   INTEGER,
    InterfaceName TEXT,
    ComportNbr    INTEGER,
    Description   TEXT
);
INSERT INTO pComport VALUES (1, 1, 1, 'SERIAL', 1, 'COM1');
INSERT INTO pComport VALUES (1, 1, 2, 'TCPIP', 2, 'Ethernet');
CREATE TABLE pTag (
    ProjIdbw     INTEGER,
    ProjNodeIdbw INTEGER,
    TagName      TEXT,
    TagType      TEXT,
    DeviceIdbw   INTEGER,
    ComportIdbw  INTEGER
);
INSERT INTO pTag VALUES (1, 1, 'ACC_01', '0', 0, 0);
INSERT INTO pTag VALUES (1, 1, 'CALC_A', '1', 0, 0);
INSERT INTO pTag VALUES (1, 1, 'CALC_D', '2', 0, 0);
INSERT INTO pTag VALUES (1, 1, 'CONST_1', '3', 0, 0);
INSERT INTO pTag VALUES (1, 1, 'SYS_1', '9', 0, 0);
INSERT INTO pTag VALUES (1, 1, 'AI_01', '6', 1, 1);
INSERT INTO pTag VALUES (1, 1, 'DI_01', '7', 1, 1);
INSERT INTO pTag VALUES (1, 1, 'TX_01', '8', 2, 1);
INSERT INTO pTag VALUES (1, 1, 'AI_02', '6', 3, 2);
INSERT INTO pTag VALUES (1, 1, 'BLK1', 'b', 1, 1);
INSERT INTO pTag VALUES (1, 2, 'AI_01', '6', 1, 1);
INSERT INTO tAcc (ProjNodeIdbw, TagName, Description, ArrayItemNumber) VALUES (1, 'ACC_01', 'energy total', 0);
INSERT INTO tCalcAnalog (ProjNodeIdbw, TagName, Description) VALUES (1, 'CALC_A', 'flow sum');
INSERT INTO tCalcDiscrete (ProjNodeIdbw, TagName, Description) VALUES (1, 'CALC_D', 'pump or valve');
INSERT INTO tAnalog (ProjNodeIdbw, TagName, Description) VALUES (1, 'CONST_1', 'setpoint');
INSERT INTO tAnalog (ProjNodeIdbw, TagName, Description) VALUES (1, 'SYS_1', 'cpu load');
INSERT INTO tAnalog (ProjNodeIdbw, TagName, Description, ArrayItemNumber, DeviceIdbw) VALUES (1, 'BLK1:PV', 'block value', 0, 1);
INSERT INTO tAnalog (ProjNodeIdbw, TagName, Description) VALUES (2, 'AI_01', 'node 2 input');
UPDATE tAnalog SET Description = 'level', DeviceIdbw = 1 WHERE ProjNodeIdbw = 1 AND TagName = 'AI_01';
UPDATE tAnalog SET Description = 'pressure', DeviceIdbw = 3 WHERE TagName = 'AI_02';
UPDATE tDiscrete SET Description = 'pump run', DeviceIdbw = 1 WHERE TagName = 'DI_01';
UPDATE tText SET Description = 'batch id', DeviceIdbw = 2 WHERE TagName = 'TX_01';
INSERT INTO pSystem VALUES (1, 1, 'NODE_INFO', 'CLOUD_ENABLE', '1');
INSERT INTO pSystem VALUES (1, 1, 'NODE_INFO', 'CLOUD_BROKER_IP', '127.0.0.1');
INSERT INTO pSystem VALUES (1, 1, 'NODE_INFO', 'CLOUD_BROKER_PORT', '1883');
INSERT INTO pSystem VALUES (1, 1, 'NODE_INFO', 'CLOUD_USER_NAME', 'cloud');
INSERT INTO pSystem VALUES (1, 1, 'NODE_INFO', 'CLOUD_PASSWORD_ENCRYPT', '20ffdec0cbf440c6');
INSERT INTO pSystem VALUES (1, 1, 'NODE_INFO', 'WPCLOUD_ENABLE', '1');
INSERT INTO pSystem VALUES (1, 1, 'NODE_INFO', 'WPCLOUD_PRIMARY_SCADA_ID', 'scada-1');

-- 001 ElviRio: report 1 of node 1 ('Boiler': 3 shifts of 8 hours from 06:00 in 60-minute
-- slots; ShiftInterval = slot minutes * 65536 + shift minutes; ReportSummary = one byte of
-- summary bits per report type, shift | daily << 8 | monthly << 16, bits max, min, avg, last,
-- total), its tags per report type, its print attributes, its data source (ReportData2 =
-- pODBCSrcEnc.DataSourceId), and the data logs (BwAnalogTable) of May 2024, hourly, made here.
CREATE TABLE pSchReport (
    ReportId       INTEGER,
    ProjNodeIdbw   INTEGER,
    ReportName     TEXT,
    ShiftCount     INTEGER,
    ShiftStartTime INTEGER,
    ShiftInterval  INTEGER,
    ReportSummary  INTEGER,
    Title1         TEXT,
    Title2         TEXT,
    Title3         TEXT,
    ReportData2    INTEGER
);
INSERT INTO pSchReport VALUES (1, 1, 'Boiler', 3, 360, 3932640, 1115935, 'Plant A', 'Boiler house', '', 1);
CREATE TABLE pSchReportTag (
    ReportId   INTEGER,
    ReportType INTEGER,
    SeqNbr     INTEGER,
    TagName    TEXT,
    DispMethod INTEGER,
    DispDigit  INTEGER,
    DispFactor TEXT,
    Title1     TEXT,
    Title2     TEXT,
    Title3     TEXT,
    Title4     TEXT
);
INSERT INTO pSchReportTag VALUES (1, 1, 1, 'TT101', 1, 1, '1', 'Temperature', 'degC', '', '');
INSERT INTO pSchReportTag VALUES (1, 1, 2, 'FT201', 4, 2, '1', 'Flow', 'm3/h', '', '');
INSERT INTO pSchReportTag VALUES (1, 2, 1, 'TT101', 2, 1, '1', 'Temperature', 'degC', '', '');
INSERT INTO pSchReportTag VALUES (1, 2, 2, 'FT201', 1, 2, '1', 'Flow', 'm3/h', '', '');
INSERT INTO pSchReportTag VALUES (1, 3, 1, 'TT101', 1, 1, '1', 'Temperature', 'degC', '', '');
INSERT INTO pSchReportTag VALUES (1, 3, 2, 'FT201', 5, 0, '1', 'Flow', 'm3', '', '');
CREATE TABLE pSchReportPrt (
    ReportId INTEGER,
    ShiftPrt TEXT,
    DailyPrt TEXT,
    MonthPrt TEXT
);
INSERT INTO pSchReportPrt VALUES (1, 'A;A4;0;10;1', 'A;A4;0;9;1', 'A;A3;1;8;1');
CREATE TABLE BwAnalogTable (
    ProjNodeId INTEGER,
    TagName    TEXT,
    LogDate    TEXT,
    LogTime    TEXT,
    MaxValue   DOUBLE,
    MinValue   DOUBLE,
    AvgValue   DOUBLE,
    LastValue  DOUBLE
);
INSERT INTO BwAnalogTable
WITH RECURSIVE h(n) AS (SELECT 0 UNION ALL SELECT n + 1 FROM h WHERE n < 31 * 24 - 1),
v AS (SELECT n / 24 + 1 AS d, n % 24 AS hr, 60 + (n % 24) * 0.5 + (n / 24) * 0.1 AS t, 100 + (n % 7) * 1.5 AS f FROM h)
SELECT 1, 'TT101', printf('05/%02d/2024', d), printf('%02d:00', hr), t + 2, t - 2, t, t + 1 FROM v
UNION ALL
SELECT 1, 'FT201', printf('05/%02d/2024', d), printf('%02d:00', hr), f + 5, f - 5, f, f + 0.5 FROM v;
