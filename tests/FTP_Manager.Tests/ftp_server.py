# Test FTP server on 127.0.0.1:21 for the app's default login: plain, or explicit FTPS with "tls".
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, TLS_FTPHandler
from pyftpdlib.servers import FTPServer

handler = TLS_FTPHandler if sys.argv[2:] == ["tls"] else FTPHandler
handler.certfile = "server.pem"
handler.authorizer = DummyAuthorizer()
handler.authorizer.add_user("ftp", "ftp@ftp.com", sys.argv[1], perm="elradfmwMT")
FTPServer(("127.0.0.1", 21), handler).serve_forever()
