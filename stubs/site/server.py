# Stand-in for the classification website www.pelvaza.gov, which cannot be reached from here: a small
# static web server that programs reach as their proxy (http_proxy=http://127.0.0.1:PORT). It maps
# the absolute path of a proxy request onto the sample pages beside it and sends each file's time as
# Last-Modified.  Usage: python3 stubs/site/server.py PORT
import functools, http.server, os, sys, urllib.parse

class Handler(http.server.SimpleHTTPRequestHandler):
	def translate_path(self, path):
		return super().translate_path(urllib.parse.urlsplit(path).path)

	def log_message(self, format, *args):
		pass

http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), functools.partial(Handler, directory=os.path.dirname(os.path.abspath(__file__)))).serve_forever()
