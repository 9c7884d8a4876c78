#!/usr/bin/env bash
# Builds Security and runs every test: installs what is missing, starts the SFTP server the tests use
# on 127.0.0.1, runs `dotnet test Security.sln`, stops what it started.
set -uo pipefail
cd "$(dirname "$0")"
root=$PWD

need=()
for pkg in mono-complete openssl openssh-server xvfb socat; do
    dpkg -s "$pkg" >/dev/null 2>&1 || need+=("$pkg")
done
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null || exit 1
fi

export PATH="$root/stubs:$PATH" DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
export no_proxy="localhost,127.0.0.1${no_proxy:+,$no_proxy}" NO_PROXY="localhost,127.0.0.1${NO_PROXY:+,$NO_PROXY}"

# SFTP for 003's tests: Debian's sshd on a loopback port with a password user.
export SFTP_HOST=127.0.0.1 SFTP_PORT=${SFTP_PORT:-2222} SFTP_USER=sftptest SFTP_PASSWORD=sftptest
id "$SFTP_USER" >/dev/null 2>&1 || useradd -m "$SFTP_USER"
echo "$SFTP_USER:$SFTP_PASSWORD" | chpasswd
mkdir -p /run/sshd && ssh-keygen -A >/dev/null
/usr/sbin/sshd -D -p "$SFTP_PORT" -o ListenAddress=127.0.0.1 -o PasswordAuthentication=yes \
    -o PidFile=/run/sshd-security.pid &
sshd_pid=$!
trap 'kill $sshd_pid 2>/dev/null' EXIT

dotnet build Security.sln -v q -nologo || exit 1
dotnet test Security.sln --no-build 2>&1 | tee /tmp/security-test.log
status=${PIPESTATUS[0]}
grep -E '^(Passed|Failed)!' /tmp/security-test.log |
    sed -E 's/.*Failed: *([0-9]+), Passed: *([0-9]+), Skipped: *([0-9]+).*/\1 \2 \3/' |
    awk '{f+=$1; p+=$2; s+=$3} END {printf "%d passed, %d failed, %d skipped\n", p, f, s}'
exit "$status"
