# Local SMTP server for the tests (Debian's python3-aiosmtpd): accepts AUTH LOGIN/PLAIN without TLS for one
# user and stores every message in a maildir. Usage: smtp_server.py PORT MAILDIR USER PASSWORD
import sys
import threading
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

port, maildir, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3].encode(), sys.argv[4].encode()


def authenticate(server, session, envelope, mechanism, auth_data):
    # handled=False lets the server answer a failure with 535 itself.
    return AuthResult(success=auth_data.login == user and auth_data.password == password, handled=False)


controller = Controller(Mailbox(maildir), hostname="127.0.0.1", port=port,
                        authenticator=authenticate, auth_require_tls=False)
controller.start()
print("ready", flush=True)
threading.Event().wait()
