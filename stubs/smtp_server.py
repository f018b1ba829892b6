# SMTP host for the tests: a launcher around Debian's aiosmtpd (run it with /usr/bin/python3).
# It listens on --host/--port and stores each received message in --out as NNNN.eml (the raw
# DATA) and NNNN.json (envelope with the parameters as sent, headers with encoded words
# decoded, and the decoded leaf parts). Options: --dsn advertises DSN and accepts its MAIL/RCPT
# parameters; --xact advertises X-ACT, answers XACT and appends the given name=value lines to
# the final DATA reply; --refuse ADDR answers RCPT for ADDR with 550; --drop ADDR closes the
# connection on RCPT for ADDR; --auth USER PASSWORD offers AUTH LOGIN, PLAIN, CRAM-MD5, NTLM
# (NTLMv1 LM and NT responses checked with MD4 and DES) and XOAUTH (the base64 of
# "user=USER^Aauth=Bearer PASSWORD^A^A"), each checking that user and password; --starttls CERT KEY
# offers STARTTLS, --tls CERT KEY speaks TLS from the first byte. Each record notes the AUTH
# mechanism that succeeded ("Auth") and whether the session was encrypted ("Tls").
import argparse, base64, email, email.policy, hmac, itertools, json, os, signal, ssl, struct, threading

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import SMTP, AuthResult, LoginPassword, MISSING
from Cryptodome.Cipher import DES
from Cryptodome.Hash import MD4

DSN_PARAMS = {"RET", "ENVID", "NOTIFY", "ORCPT"}
counter = itertools.count(1)


def des(key7, data):
    """DES-ECB of data with a 7-byte key spread over 8 bytes (parity bits left 0)."""
    k = int.from_bytes(key7, "big")
    return DES.new(bytes(((k >> (49 - 7 * i)) & 0x7F) << 1 for i in range(8)), DES.MODE_ECB).encrypt(data)


def ntlm_response(hash16, challenge):
    """NTLMv1 response: the challenge encrypted under the three 7-byte thirds of the zero-padded hash."""
    key = hash16.ljust(21, b"\0")
    return b"".join(des(key[i:i + 7], challenge) for i in (0, 7, 14))


def params_of(arg):
    """The parameters after the <address> of a MAIL or RCPT argument, as sent."""
    return arg.split(">", 1)[1].split() if ">" in arg else arg.split()[1:]


class Server(SMTP):
    """aiosmtpd's SMTP with the raw command argument kept and extension parameters accepted."""

    def __init__(self, handler, options, **kwargs):
        super().__init__(handler, **kwargs)
        self.options = options
        self.raw_arg = ""
        self.mechanism = None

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

    async def smtp_AUTH(self, arg):
        self.mechanism = (arg or "").split(" ")[0].upper()
        await super().smtp_AUTH(arg)

    def result(self, user, secret_ok):
        """235 when the user and the secret match --auth, else 535."""
        ok = secret_ok and user == self.options.auth[0]
        return AuthResult(success=ok, handled=False, auth_data=LoginPassword(user.encode(), b""))

    async def auth_CRAM__MD5(self, _, args):
        challenge = "<%s@smtp.test>" % os.urandom(8).hex()
        answer = await self.challenge_auth(challenge)
        if answer is MISSING:
            return AuthResult(success=False)
        user, _, digest = answer.decode().rpartition(" ")
        expected = hmac.new(self.options.auth[1].encode(), challenge.encode(), "md5").hexdigest()
        return self.result(user, digest == expected)

    async def auth_NTLM(self, _, args):
        if len(args) != 2 or not base64.b64decode(args[1]).startswith(b"NTLMSSP\0\1\0\0\0"):
            return AuthResult(success=False, handled=False)
        challenge = os.urandom(8)
        # Type 2: empty target name, flags Unicode | NTLM | always sign, the challenge, no context.
        answer = await self.challenge_auth(b"NTLMSSP\0" + struct.pack("<IHHII", 2, 0, 0, 40, 0x8201) + challenge + bytes(8))
        if answer is MISSING or not answer.startswith(b"NTLMSSP\0\3\0\0\0"):
            return AuthResult(success=False, handled=False)
        field = lambda i: (lambda n, o: answer[o:o + n])(*struct.unpack_from("<H2xI", answer, 12 + 8 * i))
        text = lambda b: b.decode("utf-16-le" if struct.unpack_from("<I", answer, 60)[0] & 1 else "ascii")
        password = self.options.auth[1]
        lm_key = password.upper().encode("ascii")[:14].ljust(14, b"\0")
        lm_hash = des(lm_key[:7], b"KGS!@#$%") + des(lm_key[7:], b"KGS!@#$%")
        nt_hash = MD4.new(password.encode("utf-16-le")).digest()
        return self.result(text(field(3)), field(0) == ntlm_response(lm_hash, challenge) and field(1) == ntlm_response(nt_hash, challenge))

    async def auth_XOAUTH(self, _, args):
        user, password = self.options.auth
        text = base64.b64decode(args[1]).decode() if len(args) == 2 else ""
        return self.result(user, text == "user=%s\x01auth=Bearer %s\x01\x01" % (user, password))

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
                  "RcptTos": envelope.rcpt_tos, "RcptOptions": envelope.rcpt_options,
                  "Auth": server.mechanism if session.authenticated else None,
                  "Tls": server.transport.get_extra_info("sslcontext") is not None}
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
    """Keyword arguments for aiosmtpd's Controller and SMTP (AUTH and TLS settings)."""
    kwargs = {"server_hostname": "smtp.test", "data_size_limit": None}
    if options.auth:
        user, password = (s.encode() for s in options.auth)
        kwargs["auth_require_tls"] = False
        kwargs["authenticator"] = lambda server, session, envelope, mechanism, data: AuthResult(
            success=(data.login, data.password) == (user, password), handled=False)
    else:
        kwargs["auth_exclude_mechanism"] = ["CRAM-MD5", "NTLM", "XOAUTH"]
    for name, files in (("tls_context", options.starttls), ("ssl_context", options.tls)):
        if files:
            kwargs[name] = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
            kwargs[name].load_cert_chain(*files)
    return kwargs


def main():
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--out", required=True)
    parser.add_argument("--dsn", action="store_true")
    parser.add_argument("--xact", nargs="*", metavar="NAME=VALUE")
    parser.add_argument("--refuse", action="append", default=[], type=str.lower)
    parser.add_argument("--drop", action="append", default=[], type=str.lower)
    parser.add_argument("--auth", nargs=2, metavar=("USER", "PASSWORD"))
    parser.add_argument("--starttls", nargs=2, metavar=("CERT", "KEY"))
    parser.add_argument("--tls", nargs=2, metavar=("CERT", "KEY"))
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
