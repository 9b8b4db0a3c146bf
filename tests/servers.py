"""The tests' servers on loopback until standard input closes: FTP and FTPS (pyftpdlib, user "user",
password "secret") and SFTP (OpenSSH's sshd, for the system user sftptest with password secret)."""
import logging, os, socket, subprocess, sys, tempfile, threading, time
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, TLS_FTPHandler
from pyftpdlib.servers import FTPServer

ftp_port, ftps_port, sftp_port = map(int, sys.argv[1:4])
work = tempfile.mkdtemp()
open(os.path.join(work, "readme.txt"), "w").write("test\n")
run = lambda *args: subprocess.run(args, check=True, capture_output=True)
run("openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-subj", "/CN=localhost", "-days", "1",
    "-keyout", work + "/key.pem", "-out", work + "/cert.pem")
run("ssh-keygen", "-q", "-t", "ed25519", "-N", "", "-f", work + "/host_key")
os.makedirs("/run/sshd", exist_ok=True)
sshd = subprocess.Popen(["/usr/sbin/sshd", "-D", "-e", "-f", "/dev/null", "-p", str(sftp_port), "-o", "ListenAddress=127.0.0.1",
                         "-o", "HostKey=" + work + "/host_key", "-o", "UsePAM=no", "-o", "PasswordAuthentication=yes",
                         "-o", "Subsystem=sftp internal-sftp", "-o", "PidFile=none"], stderr=subprocess.DEVNULL)

authorizer = DummyAuthorizer()
authorizer.add_user("user", "secret", work, perm="elr")
FTPHandler.authorizer = authorizer
TLS_FTPHandler.certfile, TLS_FTPHandler.keyfile = work + "/cert.pem", work + "/key.pem"
FTPServer(("127.0.0.1", ftps_port), TLS_FTPHandler)
server = FTPServer(("127.0.0.1", ftp_port), FTPHandler)
while sshd.poll() is None and socket.socket().connect_ex(("127.0.0.1", sftp_port)):
    time.sleep(0.1)
logging.basicConfig(level=logging.ERROR)
threading.Thread(target=lambda: (sys.stdin.read(), sshd.kill(), os._exit(0)), daemon=True).start()
print("ready", flush=True)
server.serve_forever()
