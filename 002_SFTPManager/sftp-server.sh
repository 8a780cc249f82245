#!/bin/bash
# Sets up and starts the local SFTP server that the app is tried and tested against: Debian's
# openssh-server as its own sshd on 127.0.0.1 port 22 (its own config and ed25519 host key,
# password login, internal-sftp) and a local user with a password. Run as root; safe to run twice.
# SFTP_USER and SFTP_PASSWORD name the user (default: sftpuser / sftppass).
set -e
user=${SFTP_USER:-sftpuser}
password=${SFTP_PASSWORD:-sftppass}
dir=/etc/sftp-manager-sshd

if [ ! -x /usr/sbin/sshd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y openssh-server
fi
id "$user" >/dev/null 2>&1 || useradd -m -s /bin/bash "$user"
echo "$user:$password" | chpasswd
mkdir -p "$dir" /run/sshd
[ -f "$dir/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$dir/host_key"
cat > "$dir/sshd_config" <<CONFIG
ListenAddress 127.0.0.1
Port 22
HostKey $dir/host_key
PidFile $dir/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
Subsystem sftp internal-sftp
CONFIG
# A listener left by an earlier run may live in another network namespace, where reloading it
# would serve nothing here: stop every listener of this config and start one here.
listener="sshd -f $dir/sshd_config"
pkill -f "$listener" || true
while pgrep -f "$listener" >/dev/null; do sleep 0.1; done
/usr/sbin/sshd -f "$dir/sshd_config"
echo "sshd on 127.0.0.1:22, user $user"
