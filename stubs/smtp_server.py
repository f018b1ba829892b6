# SMTP host for the tests: a launcher around Debian's aiosmtpd (run it with /usr/bin/python3).
# It listens on --host/--port and stores each received message in --out as NNNN.eml (the raw
# DATA) and NNNN.json (envelope with the parameters as sent, headers with encoded words
# decoded, and the decoded leaf parts). Options: --dsn advertises DSN and accepts its MAIL/RCPT
# parameters; --xact advertises X-ACT, answers XACT and appends the given name=value lines to
# the final DATA reply; --refuse ADDR answers RCPT for ADDR with 550; --drop ADDR closes the
# connection on RCPT for ADDR. Further server features (AUTH, TLS) belong in smtp_kwargs() and
# in the Server class below.
import argparse, base64, email, email.policy, itertools, json, os, signal, threading

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import SMTP

DSN_PARAMS = {"RET", "ENVID", "NOTIFY", "ORCPT"}
counter = itertools.count(1)


def params_of(arg):
    """The parameters after the <address> of a MAIL or RCPT argument, as sent."""
    return arg.split(">", 1)[1].split() if ">" in arg else arg.split()[1:]


class Server(SMTP):
    """aiosmtpd's SMTP with the raw command argument kept and extension parameters accepted."""

    def __init__(self, handler, options, **kwargs):
        super().__init__(handler, **kwargs)
        self.options = options
        self.raw_arg = ""

    def _getparams(self, params):
        result = super()._getparams(params)
        if result is not None and self.options.dsn:
            for key in DSN_PARAMS:
                result.pop(key, None)
        return result

    async def smtp_MAIL(self, arg):
        self.raw_arg = arg or ""
        await super().smtp_MAIL(arg)

    async def smtp_RCPT(self, arg):
        self.raw_arg = arg or ""
        await super().smtp_RCPT(arg)

    async def smtp_XACT(self, arg):
        await self.push("250 OK" if self.options.xact is not None else "500 Error: command \"XACT\" not recognized")


class Handler:
    def __init__(self, options):
        self.options = options

    async def handle_EHLO(self, server, session, envelope, hostname, responses):
        session.host_name = hostname
        extra = (["250-DSN"] if self.options.dsn else []) + (["250-X-ACT"] if self.options.xact is not None else [])
        return responses[:-1] + extra + responses[-1:]

    async def handle_MAIL(self, server, session, envelope, address, mail_options):
        envelope.mail_from = address
        envelope.mail_options = params_of(server.raw_arg)
        return "250 OK"

    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        if address.lower() in self.options.drop:
            server.transport.close()
            return "421 Closing connection"
        if address.lower() in self.options.refuse:
            return "550 5.1.1 Mailbox unavailable: " + address
        envelope.rcpt_tos.append(address)
        envelope.rcpt_options.append(params_of(server.raw_arg))
        return "250 OK"

    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(self.options.out, "%04d" % next(counter))
        raw = envelope.original_content or envelope.content
        with open(name + ".eml", "wb") as f:
            f.write(raw)
        record = {"MailFrom": envelope.mail_from, "MailOptions": envelope.mail_options,
                  "RcptTos": envelope.rcpt_tos, "RcptOptions": envelope.rcpt_options}
        record.update(parse(raw))
        with open(name + ".tmp", "w", encoding="utf-8") as f:
            json.dump(record, f)
        os.replace(name + ".tmp", name + ".json")
        lines = ["250-2.6.0 " + field for field in self.options.xact or []]
        return "\r\n".join(lines + ["250 OK"])


def parse(raw):
    """Headers with encoded words decoded, and every leaf part decoded to text (or base64 data)."""
    msg = email.message_from_bytes(raw, policy=email.policy.default)
    headers = []
    for name, value in msg.raw_items():
        try:
            value = str(msg.policy.header_factory(name, value.replace("\r", "").replace("\n", "")))
        except Exception:
            pass
        headers.append({"Name": name, "Value": value})
    parts = []
    for part in msg.walk():
        if part.is_multipart():
            continue
        payload = part.get_payload(decode=True) or b""
        entry = {"Type": part.get_content_type(), "Charset": part.get_content_charset(),
                 "Encoding": part.get("Content-Transfer-Encoding"), "FileName": part.get_filename()}
        if part.get_content_maintype() == "text":
            entry["Text"] = payload.decode(part.get_content_charset() or "ascii", "replace")
        else:
            entry["Data"] = base64.b64encode(payload).decode("ascii")
        parts.append(entry)
    return {"Headers": headers, "Parts": parts}


def smtp_kwargs(options):
    """Keyword arguments for aiosmtpd's SMTP (the place for AUTH and TLS settings)."""
    return {"server_hostname": "smtp.test", "data_size_limit": None}


def main():
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--out", required=True)
    parser.add_argument("--dsn", action="store_true")
    parser.add_argument("--xact", nargs="*", metavar="NAME=VALUE")
    parser.add_argument("--refuse", action="append", default=[], type=str.lower)
    parser.add_argument("--drop", action="append", default=[], type=str.lower)
    options = parser.parse_args()

    class Factory(Controller):
        def factory(self):
            return Server(self.handler, options, **self.SMTP_kwargs)

    controller = Factory(Handler(options), hostname=options.host, port=options.port, **smtp_kwargs(options))
    controller.start()
    stop = threading.Event()
    signal.signal(signal.SIGTERM, lambda *a: stop.set())
    signal.signal(signal.SIGINT, lambda *a: stop.set())
    stop.wait()
    controller.stop()


if __name__ == "__main__":
    main()
