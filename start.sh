#!/usr/bin/env bash
# Startet DalreTec mit allem, was es braucht: MariaDB mit Datenbank, Benutzer und Schema, die Einstellungen
# (Registry, über die SettingsFile-Klasse des Programms), den Netzwerkordner für Bilder und Anhänge und eine Anzeige.
set -euo pipefail
cd "$(dirname "$0")"

DB_SERVER=${DALRETEC_DB_SERVER:-127.0.0.1}
DB_PORT=${DALRETEC_DB_PORT:-3306}
DB_NAME=${DALRETEC_DB:-dalretec}
DB_USER=${DALRETEC_DB_USER:-dalretec}
DB_PASSWORD=${DALRETEC_DB_PASSWORD:-dalretec}
NETWORK=${DALRETEC_NETWORK:-$HOME/.local/share/dalretec}

# SnapCam und der Videokompressor rufen ffmpeg auf
command -v ffmpeg >/dev/null || { apt-get update && apt-get install -y ffmpeg; }
# Dateien und Adressen öffnet das Programm mit xdg-open; hat die Maschine kein Programm dafür, nimmt xdg-open $BROWSER:
# den Stand-in, der sie in opened/ des Netzwerkordners ablegt (README: Stand-ins)
command -v xdg-open >/dev/null || { apt-get update && apt-get install -y xdg-utils; }
export BROWSER=${BROWSER:-$PWD/stubs/opened.sh}
# Monos Standardschrift "Microsoft Sans Serif" als Liberation Sans: in DejaVu Sans zeichnet der Kalender keine Tage
# (README: Stand-ins)
dpkg -s fonts-liberation >/dev/null 2>&1 || { apt-get update && apt-get install -y fonts-liberation; }
export FONTCONFIG_FILE=${FONTCONFIG_FILE:-$PWD/stubs/fonts.conf}
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS \`$DB_NAME\` CHARACTER SET utf8mb4;
	CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
	CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
	GRANT ALL ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
	GRANT ALL ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';"
mysql "$DB_NAME" < 003_DalreTec/schema.sql

dotnet build -v q -nologo
mkdir -p "$NETWORK/media" "$NETWORK/objects"
cd bin/Debug/net48
# Nur beim ersten Start: danach gelten die Einstellungen, die das Programm selbst speichert.
csharp -r:./DalreTec.exe -e "var s = new DalreTec.Base.SettingsFile(\"\"); if (s.Server == \"\") {
	s.Server = \"$DB_SERVER\"; s.Port = $DB_PORT; s.DatabaseName = \"$DB_NAME\"; s.Root = \"$DB_USER\";
	s.DBPassword = \"$DB_PASSWORD\"; s.NetworkPath = \"$NETWORK\"; s.Save(DalreTec.Base.SettingsSaveMode.smDatabase); }"
# Ohne Kamera nimmt SnapCam das Testbild von ffmpeg (README: Camera), solange keine Kamera gewählt ist
ls /dev/video* >/dev/null 2>&1 || csharp -e 'using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DALRETEC Automotive\Settings\User"))
	if (k.GetValue("SnapCam") == null) k.SetValue("SnapCam", "-re -f lavfi -i testsrc=size=1280x720:rate=25");'

if [ -n "${DISPLAY:-}" ]; then
	exec mono DalreTec.exe
else
	exec xvfb-run -a -s "-screen 0 1280x800x24" mono DalreTec.exe
fi
