-- Prosody for the tests: the virtual host consultant.example on 127.0.0.1:5222 only, without TLS,
-- with PLAIN authentication, stream management and the roster. Relative paths are taken from the
-- current directory, which start.sh and stop.sh set to this folder.
run_as_root = true
data_path = "run/data"
pidfile = "prosody.pid"
certificates = "."
log = { info = "run/prosody.log" }

interfaces = { "127.0.0.1" }
c2s_interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_plain"
storage = "internal"

modules_enabled = { "roster", "saslauth", "disco", "smacks", "ping", "posix" }
modules_disabled = { "s2s", "tls" }

VirtualHost "consultant.example"
