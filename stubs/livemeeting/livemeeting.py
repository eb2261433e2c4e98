#!/usr/bin/env python3
"""Stand-in for the Live Meeting service, for the web parts to run against on this machine.

Conference center: plain HTTP on 127.0.0.1:8081, which the site reaches for www.livemeeting.com
through http_proxy. Portal web service (tickets): HTTPS on 127.0.0.1:8443 with the self-signed
certificate portal.pem. Users, meetings and recordings come from data.json beside this file.
GET /_user?id=ID on the conference center port chooses the user the portal answers for.
"""
import datetime, json, os, secrets, ssl, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.etree import ElementTree as ET
from xml.sax.saxutils import escape, quoteattr

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = json.load(open(os.path.join(HERE, "data.json")))
NOW = datetime.datetime.now(datetime.timezone.utc).replace(microsecond=0)
STATE = {"user": DATA["currentUser"], "tickets": {}}
LOCK = threading.Lock()
PORTAL_NS = "urn:LMPortal"
SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/"
FIELDS = {  # request -> field -> option element
    "ListMeetingsRequest": {"name": "StringOption", "mid": "StringOption", "title": "StringOption",
                            "owner": "StringOption", "startTime": "TimeOption", "duration": "DurationOption",
                            "isOngoing": "BooleanOption", "audiencePassword": "StringOption",
                            "presenterPassword": "StringOption"},
    "ListRecordings4Request": {"name": "StringOption", "reid": "StringOption", "title": "StringOption",
                               "owner": "StringOption", "startTime": "TimeOption", "duration": "DurationOption",
                               "password": "StringOption"},
}


def start_time(item):
    return NOW + datetime.timedelta(hours=item["start"])


def iso(when):
    return when.strftime("%Y-%m-%dT%H:%M:%SZ")


def parse_iso(text):
    return datetime.datetime.strptime(text, "%Y-%m-%dT%H:%M:%SZ").replace(tzinfo=datetime.timezone.utc)


def fault(code):
    return "<PlaceWareConfCenter><Fault><FaultCode>%s</FaultCode></Fault></PlaceWareConfCenter>" % escape(code)


def conf_center_reply(body):
    """Runs one PlaceWareConfCenter request over the data and returns the reply XML."""
    root = ET.fromstring(body)
    with LOCK:
        user, expires = STATE["tickets"].get(root.get("authTicket"), (None, None))
    if user is None:
        return fault("Client.Authorization.InvalidTicket")
    if datetime.datetime.now(datetime.timezone.utc) >= expires:
        return fault("Client.Authorization.TicketExpired")
    request = root[0]
    fields = FIELDS.get(request.tag)
    if fields is None:
        return fault("Client.InvalidRequest.UnknownRequest")
    wanted = [n.text for n in request.findall("FieldList/Name")]
    if any(name not in fields for name in wanted):
        return fault("Client.InvalidRequest.AttributeList")
    if request.tag == "ListRecordings4Request":
        items = DATA["recordings"]
    else:
        items = DATA["meetings"] + DATA["meetNow"]
    interval = request.find("TimeIntervalQuery/TimeInterval")
    query = request.find("StringQuery")
    if interval is not None:
        low, high = parse_iso(interval.get("startTime")), parse_iso(interval.get("endTime"))
        found = [i for i in items if i["owner"] == user and "personalPlaceOf" not in i and low <= start_time(i) <= high]
    elif query is not None and query.get("operator") == "=":
        field, value = query.get("fieldName"), query.get("value")
        found = [i for i in items if i.get(field) == value and (field == "personalPlaceOf") == ("personalPlaceOf" in i)]
    else:
        return fault("Client.InvalidRequest.Query")
    out = ["<PlaceWareConfCenter><%s>" % request.tag.replace("Request", "Reply")]
    for item in found:
        out.append("<OptionList>")
        for name in wanted:
            value = iso(start_time(item)) if name == "startTime" else item[name]
            if isinstance(value, bool):
                value = str(value).lower()
            out.append("<%s name=%s value=%s/>" % (fields[name], quoteattr(name), quoteattr(str(value))))
        out.append("</OptionList>")
    out.append("</%s></PlaceWareConfCenter>" % request.tag.replace("Request", "Reply"))
    return "".join(out)


def ticket_reply(operation, user_id):
    user = next((u for u in DATA["users"] if u["id"] == user_id), None)
    status, ticket, name, role, timeout = "NoAccount_NotEntitled", "", "", "", 0
    if user is not None:
        status, name, role = user["status"], user["name"], user["role"]
        timeout = user.get("ticketTimeout", DATA["ticketTimeout"])
        if status == "Success":
            code = secrets.token_hex(8)
            with LOCK:
                STATE["tickets"][code] = (user_id, datetime.datetime.now(datetime.timezone.utc) + datetime.timedelta(seconds=timeout))
            ticket = "https://www.livemeeting.com/cc/%s/portal?ticket=%s" % (DATA["conferenceCenter"], code)
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>'
            '<%sResponse xmlns="%s"><%sResult>%s</%sResult><userId>%s</userId><name>%s</name><role>%s</role>'
            '<ticket>%s</ticket><ticketTimeout>%d</ticketTimeout></%sResponse></soap:Body></soap:Envelope>'
            % (SOAP_NS, operation, PORTAL_NS, operation, status, operation, escape(user_id), escape(name),
               escape(role), escape(ticket), timeout, operation))


WSDL = """<?xml version="1.0" encoding="utf-8"?>
<wsdl:definitions xmlns:wsdl="http://schemas.xmlsoap.org/wsdl/" xmlns:soap="http://schemas.xmlsoap.org/wsdl/soap/"
  xmlns:s="http://www.w3.org/2001/XMLSchema" xmlns:tns="urn:LMPortal" targetNamespace="urn:LMPortal">
  <wsdl:types><s:schema elementFormDefault="qualified" targetNamespace="urn:LMPortal">
    <s:element name="GetTicket"><s:complexType/></s:element>
    <s:element name="GetTicketFor"><s:complexType><s:sequence><s:element name="userName" type="s:string"/></s:sequence></s:complexType></s:element>
    <s:complexType name="TicketReply"><s:sequence><s:element name="Result" type="s:string"/><s:element name="userId" type="s:string"/>
      <s:element name="name" type="s:string"/><s:element name="role" type="s:string"/><s:element name="ticket" type="s:string"/>
      <s:element name="ticketTimeout" type="s:int"/></s:sequence></s:complexType>
    <s:element name="GetTicketResponse" type="tns:TicketReply"/><s:element name="GetTicketForResponse" type="tns:TicketReply"/>
  </s:schema></wsdl:types>
  <wsdl:message name="GetTicketIn"><wsdl:part name="parameters" element="tns:GetTicket"/></wsdl:message>
  <wsdl:message name="GetTicketOut"><wsdl:part name="parameters" element="tns:GetTicketResponse"/></wsdl:message>
  <wsdl:message name="GetTicketForIn"><wsdl:part name="parameters" element="tns:GetTicketFor"/></wsdl:message>
  <wsdl:message name="GetTicketForOut"><wsdl:part name="parameters" element="tns:GetTicketForResponse"/></wsdl:message>
  <wsdl:portType name="LMWebServiceSoap">
    <wsdl:operation name="GetTicket"><wsdl:input message="tns:GetTicketIn"/><wsdl:output message="tns:GetTicketOut"/></wsdl:operation>
    <wsdl:operation name="GetTicketFor"><wsdl:input message="tns:GetTicketForIn"/><wsdl:output message="tns:GetTicketForOut"/></wsdl:operation>
  </wsdl:portType>
  <wsdl:service name="LMWebService"><wsdl:port name="LMWebServiceSoap" binding="tns:LMWebServiceSoap">
    <soap:address location="https://localhost:8443/LMPortal/LMWebService.asmx"/></wsdl:port></wsdl:service>
</wsdl:definitions>
"""


class Handler(BaseHTTPRequestHandler):
    def send(self, code, body, content_type="text/xml; charset=utf-8"):
        data = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("cp1252")


class ConfCenter(Handler):
    def do_GET(self):
        url = urlsplit(self.path)
        parts = url.path.strip("/").split("/")
        if url.path == "/_user":
            user = parse_qs(url.query).get("id")
            if user:
                STATE["user"] = user[0]
            return self.send(200, STATE["user"], "text/plain")
        if len(parts) == 5 and parts[0] == "cc" and parts[4] == "GetPostingURLRequest" and parts[1] == DATA["conferenceCenter"]:
            return self.send(200, '<GetPostingURLReply url="http://www.livemeeting.com/cc/%s/xml/4.0/"/>' % parts[1])
        self.send(404, "no such conference center", "text/plain")

    def do_POST(self):
        if urlsplit(self.path).path != "/cc/%s/xml/4.0/" % DATA["conferenceCenter"]:
            return self.send(404, "no such conference center", "text/plain")
        try:
            reply = conf_center_reply(self.body())
        except ET.ParseError:
            reply = fault("Client.InvalidRequest.Xml")
        self.send(200, reply)


class Portal(Handler):
    def do_GET(self):
        if urlsplit(self.path).query.upper() == "WSDL":
            return self.send(200, WSDL)
        self.send(404, "not found", "text/plain")

    def do_POST(self):
        call = ET.fromstring(self.body()).find("{%s}Body" % SOAP_NS)[0]
        operation = call.tag.split("}")[1]
        if operation == "GetTicketFor":
            user_id = call.findtext("{%s}userName" % PORTAL_NS, "")
        else:
            user_id = STATE["user"]
        self.send(200, ticket_reply(operation, user_id))


def main():
    cc = ThreadingHTTPServer(("127.0.0.1", 8081), ConfCenter)
    portal = ThreadingHTTPServer(("127.0.0.1", 8443), Portal)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(HERE, "portal.pem"))
    portal.socket = context.wrap_socket(portal.socket, server_side=True)
    threading.Thread(target=portal.serve_forever, daemon=True).start()
    print("Live Meeting stand-in: conference center http://127.0.0.1:%d, portal https://localhost:%d"
          % (cc.server_address[1], portal.server_address[1]), flush=True)
    cc.serve_forever()


if __name__ == "__main__":
    main()
