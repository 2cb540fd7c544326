# Test SMTP server for the CI runs (aiosmtpd, Debian's python3-aiosmtpd; start with /usr/bin/python3).
# AUTH PLAIN/LOGIN against USERS (535 on a wrong password); every accepted mail is written to the sink
# Maildir (argv[1]) and, for local recipients, also into the Dovecot user's Maildir (argv[2]/<local>/Maildir).
import asyncio, mailbox, os, sys
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

SINK, MAILROOT, PORT = sys.argv[1], sys.argv[2], int(sys.argv[3])
USERS = {"alice@ixnevio.test": "pw1", "bob@ixnevio.test": "pw2"}

def auth(server, session, envelope, mechanism, data):
    ok = USERS.get(data.login.decode()) == data.password.decode()
    return AuthResult(success=ok, handled=False, auth_data=data if ok else None)

class Handler:
    async def handle_DATA(self, server, session, envelope):
        sink = mailbox.Maildir(SINK, create=True)
        raw = envelope.original_content or envelope.content
        head = f"X-Envelope-From: {envelope.mail_from}\r\nX-Envelope-To: {', '.join(envelope.rcpt_tos)}\r\nX-Authenticated: {session.authenticated} {getattr(session.auth_data, 'login', b'-').decode() if session.auth_data else '-'}\r\n".encode()
        sink.add(head + raw)
        for rcpt in envelope.rcpt_tos:
            local, _, domain = rcpt.partition("@")
            if domain.lower() == "ixnevio.test" and rcpt.lower() in USERS:
                box = os.path.join(MAILROOT, local.lower(), "Maildir")
                if os.path.isdir(box):
                    mailbox.Maildir(box, create=False).add(raw)
        print("DELIVERED", envelope.mail_from, envelope.rcpt_tos, flush=True)
        return "250 OK"

c = Controller(Handler(), hostname="127.0.0.1", port=PORT, authenticator=auth, auth_require_tls=False)
c.start()
print("smtpd on", PORT, flush=True)
asyncio.get_event_loop().run_forever()
