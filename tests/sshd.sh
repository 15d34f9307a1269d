#!/bin/bash
# Starts a local OpenSSH server on 127.0.0.1:22 for the tests and the tester.
# User rctest, password rctest-password; its private key is $DIR/id_ed25519. Safe to run twice.
set -e
DIR=/var/lib/remotecontrol-sshd
USER_NAME=rctest
PASSWORD=rctest-password

if [ ! -x /usr/sbin/sshd ]; then
    apt-get update
    apt-get install -y openssh-server
fi

mkdir -p "$DIR" /run/sshd
if ! id "$USER_NAME" >/dev/null 2>&1; then
    useradd -m -s /bin/bash "$USER_NAME"
fi
echo "$USER_NAME:$PASSWORD" | chpasswd

[ -f "$DIR/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$DIR/host_key"
[ -f "$DIR/id_ed25519" ] || ssh-keygen -q -t ed25519 -N '' -f "$DIR/id_ed25519"
HOME_DIR=$(getent passwd "$USER_NAME" | cut -d: -f6)
install -d -m 700 -o "$USER_NAME" "$HOME_DIR/.ssh"
install -m 600 -o "$USER_NAME" "$DIR/id_ed25519.pub" "$HOME_DIR/.ssh/authorized_keys"

cat > "$DIR/sshd_config" <<CONFIG
ListenAddress 127.0.0.1
Port 22
HostKey $DIR/host_key
PidFile $DIR/sshd.pid
PasswordAuthentication yes
PubkeyAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
AllowTcpForwarding yes
CONFIG

if ! (exec 3<>/dev/tcp/127.0.0.1/22) 2>/dev/null; then
    /usr/sbin/sshd -f "$DIR/sshd_config"
fi
