# Test host for the SES tests: serves moto's SES backend (classic Query API) over Python's
# http.server on 127.0.0.1, checks the AWS3-HTTPS request signature against the secret, answers
# GET /time with a Date header (the time URL) and GET /raw with the last raw message moto stored.
# Usage: python3 ses_server.py SECRET   (binds a free port and prints it on the first line)
import base64, hashlib, hmac, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from moto.core.responses import EmptyResult
from moto.ses.models import ses_backends
from moto.ses.responses import EmailResponse
from werkzeug.test import EnvironBuilder

SECRET = sys.argv[1].encode()


class Response(EmailResponse):
	# moto has no DeleteVerifiedEmailAddress; it is DeleteIdentity for an address
	def delete_verified_email_address(self):
		self.backend.delete_identity(self._get_param("EmailAddress"))
		return EmptyResult()


def signed(headers):
	auth = dict(p.strip().split("=", 1) for p in headers.get("X-Amzn-Authorization", "x=").split(" ", 1)[-1].split(","))
	digest = {"HmacSHA256": hashlib.sha256, "HmacSHA1": hashlib.sha1}.get(auth.get("Algorithm"))
	if digest is None or "Date" not in headers:
		return False
	mac = base64.b64encode(hmac.new(SECRET, headers["Date"].encode(), digest).digest()).decode()
	return hmac.compare_digest(mac, auth.get("Signature", ""))


class Handler(BaseHTTPRequestHandler):
	def answer(self, status, body, ctype="text/xml"):
		body = body.encode() if isinstance(body, str) else body
		self.send_response(status)
		self.send_header("Content-Type", ctype)
		self.send_header("Content-Length", str(len(body)))
		self.end_headers()
		self.wfile.write(body)

	def handle_ses(self):
		if self.path.startswith("/time"):
			return self.answer(200, "")
		if self.path.startswith("/raw"):
			sent = ses_backends["123456789012"]["us-east-1"].sent_messages
			return self.answer(200, sent[-1].raw_data if sent else "", "text/plain")
		if not signed(self.headers):
			return self.answer(403, "<ErrorResponse><Error><Type>Sender</Type><Code>SignatureDoesNotMatch</Code>"
				"<Message>The request signature does not match.</Message></Error><RequestId>0</RequestId></ErrorResponse>")
		data = self.rfile.read(int(self.headers.get("Content-Length", 0)))
		request = EnvironBuilder(method=self.command, path=self.path, headers=dict(self.headers), data=data).get_request()
		try:
			status, headers, body = Response.dispatch(request, "https://email.us-east-1.amazonaws.com" + self.path, dict(self.headers))
		except Exception as e:
			status, body = 400, "<ErrorResponse><Error><Type>Sender</Type><Code>InvalidAction</Code><Message>%s</Message></Error></ErrorResponse>" % e
		self.answer(int(status), body)

	do_GET = do_POST = handle_ses

	def log_message(self, *args):
		pass


server = HTTPServer(("127.0.0.1", 0), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()
