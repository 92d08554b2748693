#!/bin/sh
# Stand-in für Browser, Mail-, PDF- und Tabellenprogramm: xdg-open ruft ihn als letzten Ausweg auf ($BROWSER, von
# start.sh gesetzt), wenn die Maschine für eine Datei oder Adresse kein Programm hat. Eine Datei legt er unverändert in
# den Ordner opened/ des Netzwerkordners, eine Adresse schreibt er als Zeile in opened/addresses.txt (README: Stand-ins).
dir="${DALRETEC_NETWORK:-$HOME/.local/share/dalretec}/opened"
mkdir -p "$dir"
if [ -f "${1#file://}" ]; then cp "${1#file://}" "$dir/"; else echo "$1" >> "$dir/addresses.txt"; fi
