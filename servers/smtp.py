# Loopback SMTP for EvleMex on 127.0.0.1:2525: delivers each mail into /var/mail/evlemex/<local part of each recipient>.
import mailbox, os, pwd, time
from aiosmtpd.controller import Controller

ROOT = '/var/mail/evlemex'


class Deliver:
    async def handle_DATA(self, server, session, envelope):
        for rcpt in envelope.rcpt_tos:
            mailbox.Maildir(os.path.join(ROOT, rcpt.split('@')[0].lower())).add(envelope.content)
        return '250 OK'


user = pwd.getpwnam('mail')
os.setgid(user.pw_gid)
os.setuid(user.pw_uid)
Controller(Deliver(), hostname='127.0.0.1', port=2525).start()
while True:
    time.sleep(3600)
