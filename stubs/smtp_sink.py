#!/usr/bin/env python3
# Stand-in for the mail server that 004 ExlViewer sends reports through: an SMTP sink on
# 127.0.0.1 that offers AUTH PLAIN/LOGIN (MailKit signs in), takes each message and keeps it
# as <n>.eml in a folder that a run can read. Nothing is relayed.
# Usage: python3 stubs/smtp_sink.py [port, default 8045] [folder, default /tmp/smtp-sink]
import os, socketserver, sys

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8045
OUT = sys.argv[2] if len(sys.argv) > 2 else "/tmp/smtp-sink"


class Session(socketserver.StreamRequestHandler):
    def say(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.say("220 localhost SMTP sink")
        mail_from, rcpts = "", []
        while True:
            line = self.rfile.readline()
            if not line:
                return
            cmd = line.decode("utf-8", "replace").strip()
            verb = cmd.split(" ")[0].upper()
            if verb in ("EHLO", "HELO"):
                self.say("250-localhost")
                self.say("250-AUTH PLAIN LOGIN")
                self.say("250-8BITMIME")
                self.say("250 SIZE 52428800")
            elif verb == "AUTH":
                parts = cmd.split(" ")
                if parts[1].upper() == "LOGIN":
                    for prompt in ("VXNlcm5hbWU6", "UGFzc3dvcmQ6"):
                        self.say("334 " + prompt)
                        self.rfile.readline()
                elif len(parts) < 3:
                    self.say("334 ")
                    self.rfile.readline()
                self.say("235 2.7.0 Authentication successful")
            elif verb == "MAIL":
                mail_from, rcpts = cmd[10:].strip(), []
                self.say("250 OK")
            elif verb == "RCPT":
                rcpts.append(cmd[8:].strip())
                self.say("250 OK")
            elif verb == "DATA":
                self.say("354 End data with <CR><LF>.<CR><LF>")
                data = []
                while True:
                    l = self.rfile.readline()
                    if not l or l in (b".\r\n", b".\n"):
                        break
                    data.append(l[1:] if l.startswith(b"..") else l)
                os.makedirs(OUT, exist_ok=True)
                name = os.path.join(OUT, "%d.eml" % (len(os.listdir(OUT)) + 1))
                with open(name, "wb") as f:
                    f.write(("X-Sink-From: %s\r\nX-Sink-To: %s\r\n" % (mail_from, ", ".join(rcpts))).encode())
                    f.writelines(data)
                print("kept", name, flush=True)
                self.say("250 OK kept")
            elif verb == "RSET" or verb == "NOOP":
                self.say("250 OK")
            elif verb == "QUIT":
                self.say("221 Bye")
                return
            else:
                self.say("502 Command not implemented")


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    with Server(("127.0.0.1", PORT), Session) as s:
        print("SMTP sink on 127.0.0.1:%d, messages in %s" % (PORT, OUT), flush=True)
        s.serve_forever()
