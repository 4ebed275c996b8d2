#!/bin/bash
# Starts the loopback mail servers for EvleMex (dovecot POP3 110 / IMAP 143, aiosmtpd SMTP 2525); safe to run again.
set -e
dir=$(cd "$(dirname "$0")" && pwd)
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
install -d -o mail -g mail /var/mail/evlemex
listening 110 && listening 143 || dovecot -c "$dir/dovecot.conf"
listening 2525 || setsid /usr/bin/python3 "$dir/smtp.py" </dev/null >>/var/log/evlemex-smtp.log 2>&1 &
for i in $(seq 50); do
    listening 110 && listening 143 && listening 2525 && exit 0
    sleep 0.2
done
echo "mail servers did not start" >&2
exit 1
