# Stand-in for the WhatsApp gateway that Notificaciones.Enviar calls, which can't be had here.
# Listens on 127.0.0.1:<port>; GET /enviar?texto=... keeps the text (one line each, in memory and in
# the file given), GET /recibidos answers every text received so far, one per line.
# Usage: python3 pasarela.py <port> <file>
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

recibidos = []


class Pasarela(BaseHTTPRequestHandler):
    def do_GET(self):
        ruta, _, consulta = self.path.partition('?')
        if ruta == '/enviar' and consulta.startswith('texto='):
            texto = urllib.parse.unquote_plus(consulta[len('texto='):])
            recibidos.append(texto)
            with open(sys.argv[2], 'a', encoding='utf-8') as f:
                f.write(texto + '\n')
            respuesta = 'ok'
        elif ruta == '/recibidos':
            respuesta = '\n'.join(recibidos)
        else:
            self.send_error(404)
            return
        cuerpo = respuesta.encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(cuerpo)))
        self.end_headers()
        self.wfile.write(cuerpo)

    def log_message(self, *args):
        pass


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Pasarela).serve_forever()
