#!/usr/bin/env python3
"""Stand-in NAS: not a device, only a plain replacement that answers what NasUtil asks.

It runs every device of nas_stub.json at once, each on its own 127.0.0.x addresses:
HTTP on the device's port, HTTPS (a self-signed certificate made at start) on its SSL
port and, for a device with a service port, on that port too; and it answers the UDP
discovery request sent to 127.255.255.255 port 8097: on port 8097 of the sender, or where
the device's "replyTo" says, "sender" (the port the request came from) or 9500. Every answer
comes from the device's own settings and state (sessions, iSCSI service); a query is decoded
as a CGI form is, "+" as a space. Start:
    python3 stubs/nas_stub.py [config.json]
It prints "ready" once every address listens, and runs until it is stopped.
"""
import base64, json, os, socket, ssl, subprocess, sys, tempfile, threading, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote_plus

DISCOVERY = ("127.255.255.255", 8097)


def cdata(tag, value):
    return "<%s><![CDATA[%s]]></%s>" % (tag, value, tag)


class Device:
    def __init__(self, conf):
        self.conf = conf
        self.sessions = set()
        self.iscsi_enabled = False
        self.iscsi_port = "3260"
        self.lock = threading.Lock()

    def ips(self):
        return [i["ip"] for i in self.conf["interfaces"]]

    def model(self):
        return "<model>%s%s%s</model>" % (cdata("displayModelName", self.conf["model"]),
                                           cdata("internalModelName", self.conf["internalModel"]),
                                           cdata("storage_v2", "1"))

    def login(self, query):
        if "user" not in query:
            return cdata("authPassed", "0") + cdata("is_standby", "NO")
        try:
            pwd = base64.b64decode(query.get("pwd", "")).decode()
        except ValueError:
            pwd = None
        if query["user"] != self.conf["user"] or pwd != self.conf["password"]:
            return cdata("authPassed", "0")
        sid = uuid.uuid4().hex[:8]
        with self.lock:
            self.sessions.add(sid)
        return cdata("authPassed", "1") + cdata("authSid", sid) + cdata("is_standby", "NO")

    def sysinfo(self, query):
        ctrls = self.conf["controllers"]
        if len(ctrls) == 1:
            root = cdata("serial_number", ctrls[0]["serial"])
        else:
            def info(descript, key):
                cells = "".join(cdata(side, c[key]) for side, c in zip(("sca", "scb"), ctrls))
                return "<info>%s%s</info>" % (cdata("descript", descript), cells)
            root = "<sys_info>%s%s</sys_info>" % (info("Server name", "name"), info("Serial number", "serial"))
        return (self.model() + "<firmware>%s</firmware>" % cdata("version", self.conf["firmware"])
                + cdata("hostname", self.conf["hostname"]) + "<func><ownContent><root>%s</root></ownContent></func>" % root)

    def net_setting(self, query):
        if query.get("action") == "get_all_eth_ip":
            rows = "".join("<IPConfig>%s%s</IPConfig>" % (cdata("IP", i["ip"]), cdata("ethdev", i["name"]))
                           for i in self.conf["interfaces"])
            return "<func><ownContent>%s</ownContent></func>" % rows
        out = ""
        for i in self.conf["interfaces"]:
            parts = i["ip"].split(".")
            out += ("<IPInfo>" + cdata("interfaceName", i["name"]) + cdata("interfaceSlotid", i["slot"])
                    + cdata("isManagePort", "1" if i.get("manage") else "0") + cdata("IPType", i["ipType"])
                    + "".join(cdata("IP%d" % (n + 1), p) for n, p in enumerate(parts))
                    + cdata("status", "1") + cdata("macAddress", i["mac"]) + "</IPInfo>")
        return out

    def sys_setting(self, query):
        return "<func><ownContent><system>%s</system></ownContent></func>" % cdata(
            "Serviceport", self.conf.get("servicePort", 0))

    def service_binding(self, query):
        names = sorted(i["name"] for i in self.conf["interfaces"])
        mask = sum(1 << names.index(i["name"]) for i in self.conf["interfaces"] if i.get("service"))
        # the eleventh tagService is the one bound to the service port
        tags = [cdata("tagService", (1 << len(names)) - 1) for _ in range(10)] + [cdata("tagService", mask)]
        return self.model() + "".join(cdata("tagEthnet", n) for n in names) + "".join(tags)

    def iscsi(self, query):
        if query.get("func") == "set":
            with self.lock:
                self.iscsi_enabled = query.get("bServiceEnable") == "1"
                self.iscsi_port = query.get("servicePort") or self.iscsi_port
            return ""
        return "<iSCSIPortal>%s%s</iSCSIPortal>" % (cdata("bServiceEnable", "1" if self.iscsi_enabled else "0"),
                                                   cdata("servicePort", self.iscsi_port))

    def limitation(self, query):
        return self.model() + cdata("IS_FLEXIBLE_VOLUME_SUPPORT", "1")

    ROUTES = {
        ("/cgi-bin/management/manaRequest.cgi", "sysinfo"): sysinfo,
        ("/cgi-bin/sys/sysRequest.cgi", "net_setting"): net_setting,
        ("/cgi-bin/sys/sysRequest.cgi", "sys_setting"): sys_setting,
        ("/cgi-bin/sys/servicebindingrequest.cgi", "service_binding"): service_binding,
        ("/cgi-bin/disk/iscsi_portal_setting.cgi", None): iscsi,
        ("/cgi-bin/disk/disk_manage.cgi", None): limitation,
    }

    def answer(self, path, query):
        if path == "/cgi-bin/authLogin.cgi":
            return self.login(query)
        route = self.ROUTES.get((path, query.get("subfunc")))
        if route is None:
            return None
        if query.get("sid") not in self.sessions:
            return cdata("authPassed", "0")
        return cdata("authPassed", "1") + route(self, query)

    def discovery_reply(self):
        major, minor, build = (int(n) for n in self.conf["firmware"].split("."))
        firmware = bytes([major << 4 | minor, 0xFE, 0x30 | build]) + bytes(5)
        name, model = self.conf["hostname"].encode(), self.conf["model"].encode()
        mac = bytes(int(b, 16) for b in self.conf["interfaces"][0]["mac"].split(":"))
        # the model name twice: as the two-controller reply path reads it (0x29) and as the others do (0x49)
        body = (bytes([0x01, len(name)]) + name + bytes([0x29, len(model) + 2]) + model + bytes(2)
                + bytes([0x49, len(model) + 1]) + model + bytes(1)
                + bytes([0x02, len(firmware)]) + firmware
                + bytes([0xCA, 6]) + (564).to_bytes(4, "little") + bytes([0, 1]))
        packet = mac + bytes(10) + body
        return packet + bytes(max(0, 120 - len(packet)))


def make_handler(device):
    class Handler(BaseHTTPRequestHandler):
        def do_GET(self):
            path, _, raw = self.path.partition("?")
            query = {}
            for pair in raw.split("&"):
                if pair:
                    key, _, value = pair.partition("=")
                    query[unquote_plus(key)] = unquote_plus(value)
            body = device.answer(path, query)
            if body is None:
                self.send_error(404)
                return
            data = ('<?xml version="1.0" encoding="UTF-8"?><QDocRoot version="1.0">%s</QDocRoot>' % body).encode()
            self.send_response(200)
            self.send_header("Content-Type", "text/xml")
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def log_message(self, *args):
            pass
    return Handler


def discovery(devices):
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    sock.bind(DISCOVERY)
    senders = []
    for device in devices:
        sender = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        sender.bind((device.ips()[0], 0))
        senders.append((sender, device))

    def serve():
        while True:
            data, (host, port) = sock.recvfrom(2048)
            if len(data) == 16 and data[6:8] == b"\x43\x6c":
                for sender, device in senders:
                    reply_to = device.conf.get("replyTo", 8097)
                    sender.sendto(device.discovery_reply(), (host, port if reply_to == "sender" else reply_to))
    threading.Thread(target=serve, daemon=True).start()


def main():
    path = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "nas_stub.json")
    with open(path) as f:
        devices = [Device(c) for c in json.load(f)["devices"]]
    certdir = tempfile.mkdtemp()
    cert, key = os.path.join(certdir, "cert.pem"), os.path.join(certdir, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2", "-subj", "/CN=nas-stub",
                    "-keyout", key, "-out", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    for device in devices:
        ports = [(device.conf["port"], False), (device.conf["sslPort"], True)]
        if "servicePort" in device.conf:
            ports.append((device.conf["servicePort"], True))
        for ip in device.ips():
            for port, secure in ports:
                server = ThreadingHTTPServer((ip, port), make_handler(device))
                if secure:
                    server.socket = context.wrap_socket(server.socket, server_side=True)
                threading.Thread(target=server.serve_forever, daemon=True).start()
    discovery(devices)
    print("ready", flush=True)
    threading.Event().wait()


if __name__ == "__main__":
    main()
