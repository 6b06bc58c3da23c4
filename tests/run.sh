#!/usr/bin/env bash
# Construit la solution, lance sur 127.0.0.1 les serveurs dont les tests ont besoin,
# passe tous les tests (sous Xvfb, pour les contrôles Windows Forms), puis arrête les serveurs.
set -euo pipefail
cd "$(dirname "$0")/.."
RUN=$(mktemp -d)
chmod 755 "$RUN"
PIDS=()
arreter() {
    for p in "${PIDS[@]}"; do
        if [ "$p" = pg ]; then su postgres -c "$PGBIN/pg_ctl -D $RUN/pg -m fast stop" > /dev/null 2>&1 || true
        else kill "$p" 2>/dev/null || true; fi
    done
    wait 2>/dev/null || true
    rm -rf "$RUN"
}
trap arreter EXIT

# FTP : vsftpd anonyme en écriture, dossier pub/
mkdir -p "$RUN/ftp/pub" "$RUN/vide"
chmod 555 "$RUN/ftp"
chown ftp "$RUN/ftp/pub"
cat > "$RUN/vsftpd.conf" <<CONF
listen=YES
listen_address=127.0.0.1
listen_port=2121
background=NO
anonymous_enable=YES
local_enable=NO
write_enable=YES
anon_upload_enable=YES
anon_mkdir_write_enable=YES
anon_other_write_enable=YES
anon_world_readable_only=NO
anon_root=$RUN/ftp
anon_umask=022
no_anon_password=YES
pasv_enable=YES
pasv_min_port=40000
pasv_max_port=40100
pasv_address=127.0.0.1
port_enable=YES
connect_from_port_20=NO
seccomp_sandbox=NO
secure_chroot_dir=$RUN/vide
xferlog_enable=NO
CONF
/usr/sbin/vsftpd "$RUN/vsftpd.conf" &
PIDS+=($!)
export FTP_TEST_URL="pftp://anonymous:test@127.0.0.1:2121/pub"

# SFTP : openssh-server sur le port 2222, sa clé d'hôte faite ici ; le compte d'essai sftpessai
# (mot de passe essai, ou la clé faite ici) n'a que SFTP, dans le dossier sftp/
id sftpessai > /dev/null 2>&1 || useradd -M -d /nonexistent -s /usr/sbin/nologin sftpessai
echo sftpessai:essai | chpasswd
mkdir -p "$RUN/sftp" /run/sshd
chown sftpessai "$RUN/sftp"
ssh-keygen -q -t ed25519 -N "" -f "$RUN/hote_ssh"
ssh-keygen -q -t ed25519 -N "" -f "$RUN/cle_sftp"
cat > "$RUN/sshd_config" <<CONF
ListenAddress 127.0.0.1
Port 2222
HostKey $RUN/hote_ssh
PidFile none
UsePAM no
StrictModes no
PasswordAuthentication yes
AuthorizedKeysFile $RUN/cle_sftp.pub
AllowUsers sftpessai
Subsystem sftp internal-sftp
ForceCommand internal-sftp -d $RUN/sftp
CONF
/usr/sbin/sshd -D -e -f "$RUN/sshd_config" 2> "$RUN/sshd.log" &
PIDS+=($!)
export SFTP_TEST_URL="sftp://sftpessai:privkey://$RUN/cle_sftp@127.0.0.1:2222"

# SMTP : puits aiosmtpd (Debian python3-aiosmtpd), les mails reçus rangés dans la Maildir mail/
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$RUN/mail" &
PIDS+=($!)
export SMTP_TEST_HOTE="127.0.0.1:2525" SMTP_TEST_DOSSIER="$RUN/mail"

# Remplaçants (stubs/) : le service SMS Rensaren Mailing (un compte d'essai) et l'API des photos du superviseur
/usr/bin/python3 stubs/RensarenMailing/serveur.py 127.0.0.1:5380 ESSAI:essai:100:50 &
PIDS+=($!)
mkdir -p "$RUN/medias"
/usr/bin/python3 stubs/MediasSuperviseur/serveur.py 127.0.0.1:5381 "$RUN/medias" &
PIDS+=($!)
export MEDIAS_TEST_URL="http://127.0.0.1:5381/" MEDIAS_TEST_DOSSIER="$RUN/medias"
# et Google Drive et Sheets (GoogleDrive), son dossier fait ici, qui n'accepte que le jeton jeton-essai
mkdir -p "$RUN/google"
/usr/bin/python3 stubs/GoogleDrive/serveur.py 127.0.0.1:5382 "$RUN/google" jeton-essai &
PIDS+=($!)
export GESTION_API_GOOGLE="http://127.0.0.1:5382/" GOOGLE_TEST_DOSSIER="$RUN/google" GOOGLE_TEST_JETON=jeton-essai

# PostgreSQL : une base jetable sur 127.0.0.1:5433, le schéma chargé
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
mkdir -p "$RUN/pg" "$RUN/pgrun"
chown postgres "$RUN/pg" "$RUN/pgrun"
su postgres -c "$PGBIN/initdb -D $RUN/pg -A trust -U postgres -E UTF8 --locale=C.UTF-8" > "$RUN/pgrun/initdb.log"
su postgres -c "$PGBIN/pg_ctl -D $RUN/pg -w -l $RUN/pgrun/pg.log -o '-p 5433 -k $RUN/pgrun -c listen_addresses=127.0.0.1' start" > /dev/null
PIDS+=("pg")
su postgres -c "$PGBIN/createdb -h 127.0.0.1 -p 5433 gestion"
su postgres -c "psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 5433 -d gestion -f $(pwd)/schema/schema.sql"
export PG_TEST_CONNECTION="Host=127.0.0.1;Port=5433;Username=postgres;Database=gestion"

# Service central (stubs/ApiRensaren) : HTTPS sur 127.0.0.1:8443, son certificat fait ici
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout "$RUN/api.key" -out "$RUN/api.crt" 2> /dev/null
python3 stubs/ApiRensaren/serveur.py 127.0.0.1 8443 "$RUN/api.crt" "$RUN/api.key" &
PIDS+=($!)
export GESTION_API_CENTRALE="https://127.0.0.1:8443/api/Core"
GESTION_API_CENTRALE_EMPREINTE=$(openssl x509 -in "$RUN/api.crt" -noout -fingerprint -sha1 | cut -d= -f2 | tr -d :)
export GESTION_API_CENTRALE_EMPREINTE

dotnet build Gestion.slnx -nologo -v q -m:1
set +e
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo 2>&1 | tee "$RUN/test.log"
rc=${PIPESTATUS[0]}
set -e
grep -E "^(Passed|Failed)!" "$RUN/test.log" | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+), Skipped: +([0-9]+).*/tests: \2 passed, \1 failed, \3 skipped/'
exit $rc
