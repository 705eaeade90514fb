#!/usr/bin/env bash
# Puts on this machine all that the builds, tests and starts need: Debian packages, the
# stand-ins of stubs/, the sample host folder with its database, the ODBC data sources.
# Safe to run twice; the sample database is made anew from stubs/schema.sql each time.
set -euo pipefail
cd "$(dirname "$0")"
HOST_DIR=${BW_HOST_DIR:-/opt/bwhost}

packages="mono-complete mono-fastcgi-server4 nginx-light xvfb curl unixodbc libsqliteodbc libsqlite3-dev sqlite3 gcc patchelf python3"
missing=""
for p in $packages; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

mkdir -p "$HOST_DIR/bin" "$HOST_DIR/config"
gcc -shared -fPIC -O2 -o "$HOST_DIR/bin/access_ext.so" stubs/access_ext.c
gcc -shared -fPIC -O2 -o "$HOST_DIR/bin/libkernel32.so" stubs/kernel32/kernel32.c

# Debian's SQLite can't parse Right(...): a copy of its SQLite3 ODBC driver runs on the
# current SQLite engine from NuGet, registered as the driver SQLite3Access.
dotnet restore stubs/sqlite/SqliteEngine.csproj >/dev/null
nuget_dir=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
case "$(uname -m)" in aarch64) rid=linux-arm64 ;; *) rid=linux-x64 ;; esac
cp --remove-destination "$nuget_dir/sqlitepclraw.lib.e_sqlite3/3.53.3/runtimes/$rid/native/libe_sqlite3.so" "$HOST_DIR/bin/"
driver=$(dpkg -L libsqliteodbc | grep '/libsqlite3odbc.so$')
cp --remove-destination "$driver" "$HOST_DIR/bin/libsqlite3odbc.so"
patchelf --replace-needed libsqlite3.so.0 libe_sqlite3.so "$HOST_DIR/bin/libsqlite3odbc.so"
patchelf --set-rpath "$HOST_DIR/bin" "$HOST_DIR/bin/libsqlite3odbc.so"
printf '[SQLite3Access]\nDescription=SQLite3 ODBC Driver on the current SQLite\nDriver=%s\nSetup=%s\n' \
    "$HOST_DIR/bin/libsqlite3odbc.so" "$HOST_DIR/bin/libsqlite3odbc.so" > /tmp/driver.$$
odbcinst -i -d -r < /tmp/driver.$$ >/dev/null
rm -f /tmp/driver.$$

rm -f "$HOST_DIR/config/bwCfg.mdb.new"
sqlite3 "$HOST_DIR/config/bwCfg.mdb.new" < stubs/schema.sql
mv -f "$HOST_DIR/config/bwCfg.mdb.new" "$HOST_DIR/config/bwCfg.mdb"

# The data sources that the code names, on the sample database, and their DBQ values in
# Mono's registry (HKLM), where AccessSqlManager looks a DSN's file up.
for dsn in bwdb_Access bwpdata_Access; do
    odbcinst -u -s -l -n "$dsn" >/dev/null 2>&1 || true
    printf '[%s]\nDriver=SQLite3Access\nDatabase=%s\nLoadExt=%s\n' \
        "$dsn" "$HOST_DIR/config/bwCfg.mdb" "$HOST_DIR/bin/access_ext.so" > /tmp/dsn.$$
    odbcinst -i -s -l -f /tmp/dsn.$$ >/dev/null
    rm -f /tmp/dsn.$$
    csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\ODBC\\ODBC.INI\\$dsn\", \"DBQ\", \"$HOST_DIR/config/bwCfg.mdb\");"
done

# 006: the host's install folder under its App Paths key (where ServerConfig looks), and the
# host's server settings file in it.
cp stubs/bwserver.ini "$HOST_DIR/bwserver.ini"
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\BroadWinExe\", \"Path\", \"$HOST_DIR\");"

# 004 ExlViewer: the install-folder key that getWaPath reads, the sample host's settings
# (bwserver.ini, bwclient.ini), the web root whose broadweb/WaExlViewer is the site folder,
# and the stand-in of the report agent where the site starts it.
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\WebAccess\", \"svDir\", \"$HOST_DIR\");"
sed -i "s|/opt/bwhost|$HOST_DIR|" "$HOST_DIR/bwserver.ini"
cp stubs/bwclient.ini "$HOST_DIR/bwclient.ini"
mkdir -p "$HOST_DIR/www/broadweb" "$HOST_DIR/WaRptAgent"
ln -sfn "$(pwd)/ExlViewer" "$HOST_DIR/www/broadweb/WaExlViewer"
for template in Value Alarm; do
    [ -f "ExlViewer/templates/$template.xlsx" ] || cp ExlViewer/templates/blank.xlsx "ExlViewer/templates/$template.xlsx"
done
mcs -out:"$HOST_DIR/WaRptAgent/WaRptAgent.exe" stubs/WaRptAgent/WaRptAgent.cs >/dev/null
# Mail starts it by its bare name in that folder as working directory; Mono's shell execute
# looks such a name up on PATH, so a launcher of that name goes there too.
printf '#!/bin/sh\nexec mono "%s/WaRptAgent/WaRptAgent.exe" "$@"\n' "$HOST_DIR" > /usr/local/bin/WaRptAgent.exe
chmod +x /usr/local/bin/WaRptAgent.exe
