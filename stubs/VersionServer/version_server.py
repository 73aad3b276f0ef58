# Stand-in for the camera maker's version server, which can't be had: serves the version infos
# in the JSON files beside this script (daction/, tz/) on 127.0.0.1, where the program's
# Properties/Resources.resx points its four version URLs.
# Usage: python3 stubs/VersionServer/version_server.py [port]   (default 8360)
import functools
import http.server
import os
import sys

port = int(sys.argv[1]) if len(sys.argv) > 1 else 8360
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=os.path.dirname(os.path.abspath(__file__)))
http.server.ThreadingHTTPServer(("127.0.0.1", port), handler).serve_forever()
