# Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1:1433 that hands each statement
# from System.Data.SqlClient to SQLite and answers with the real rows and row counts.
# Usage: python3 stubs/sqlserver.py DATABASE-FILE SCHEMA.sql [DATA.sql...]  (the files run on a new database)
import re, socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(sys.argv[1], check_same_thread=False, isolation_level=None)
lock = threading.Lock()


def sqlite(sql):
    sql = re.sub(r'\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)', 'integer', sql, flags=re.I)
    return re.sub(r'@@identity', 'last_insert_rowid()', sql, flags=re.I)


if not db.execute("select 1 from sqlite_master").fetchone():
    for name in sys.argv[2:]:
        db.executescript(sqlite(open(name, encoding='utf-8').read()))


def us(text):  # B_VARCHAR: length in characters, then UCS-2
    return bytes([len(text)]) + text.encode('utf-16-le')


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(status, count=0):
    return b'\xfd' + struct.pack('<HHQ', status, 0, count)


COLLATION = b'\x09\x04\xd0\x00\x34'  # SQL_Latin1_General_CP1_CI_AS


class Tds(socketserver.BaseRequestHandler):
    def recv(self, n):
        data = b''
        while len(data) < n:
            part = self.request.recv(n - len(data))
            if not part:
                raise EOFError
            data += part
        return data

    def message(self):
        kind, payload, status = 0, b'', 0
        while not status & 1:  # until END OF MESSAGE
            kind, status, length = struct.unpack('>BBH4x', self.recv(8))
            payload += self.recv(length - 8)
        return kind, payload

    def reply(self, data):
        for i in range(0, len(data), 4088):
            part = data[i:i + 4088]
            last = 1 if i + 4088 >= len(data) else 0
            self.request.sendall(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, 1, 0) + part)

    def handle(self):
        try:
            while True:
                kind, data = self.message()
                if kind == 0x12:  # PRELOGIN: VERSION, ENCRYPTION = NOT_SUP
                    self.reply(b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes([16, 0, 0, 0, 0, 0, 2]))
                elif kind == 0x10:  # LOGIN7
                    self.reply(token(0xe3, b'\x07\x05' + COLLATION + b'\x00')
                               + token(0xad, b'\x01\x74\x00\x00\x04' + us('SQL Server') + b'\x10\x00\x00\x00') + done(0))
                elif kind == 0x01:  # SQL batch, after ALL_HEADERS
                    self.reply(run(data[struct.unpack('<I', data[:4])[0]:].decode('utf-16-le'), {}))
                elif kind == 0x03:  # RPC to sp_executesql
                    self.reply(run(*rpc(data)))
        except EOFError:
            pass


def rpc(data):
    pos = struct.unpack('<I', data[:4])[0] + 6  # ALL_HEADERS, 0xFFFF, proc id 10, option flags
    values = []
    while pos < len(data):
        name = data[pos + 1:pos + 1 + 2 * data[pos]].decode('utf-16-le')
        pos += 2 + 2 * data[pos]  # name and status flags
        kind = data[pos]
        if kind == 0x26:  # INTN
            size = data[pos + 2]
            value = int.from_bytes(data[pos + 3:pos + 3 + size], 'little', signed=True) if size else None
            pos += 3 + size
        else:  # NVARCHAR 0xE7 or BIGVARCHAR 0xA7, with collation
            size = struct.unpack('<H', data[pos + 8:pos + 10])[0]
            raw = data[pos + 10:pos + 10 + size] if size != 0xffff else None
            value = raw if raw is None else raw.decode('utf-16-le' if kind == 0xe7 else 'cp1252')
            pos += 10 + (0 if raw is None else size)
        values.append((name.lstrip('@'), value))
    return values[0][1], dict(values[2:])  # @stmt, @params, then the parameters


def run(sql, params):
    out = []
    with lock:
        statements = [s for s in sqlite(sql).split(';') if s.strip()]
        for i, statement in enumerate(statements):
            more = 1 if i < len(statements) - 1 else 0
            cursor = db.execute(statement, params)
            if cursor.description is None:
                out.append(done(more | (0x10 if cursor.rowcount >= 0 else 0), max(cursor.rowcount, 0)))
                continue
            rows = cursor.fetchall()
            ints = [all(type(row[c]) in (int, type(None)) for row in rows) for c in range(len(cursor.description))]
            meta = struct.pack('<H', len(ints))
            for (name, *_), isint in zip(cursor.description, ints):
                meta += b'\x00\x00\x00\x00\x01\x00' + (b'\x26\x08' if isint else b'\xe7\x40\x1f' + COLLATION) + us(name)
            out.append(b'\x81' + meta)
            for row in rows:
                out.append(b'\xd1')
                for value, isint in zip(row, ints):
                    if isint:
                        out.append(b'\x00' if value is None else b'\x08' + struct.pack('<q', value))
                    else:
                        text = str(value).encode('utf-16-le')
                        out.append(b'\xff\xff' if value is None else struct.pack('<H', len(text)) + text)
            out.append(done(more | 0x10, len(rows)))
    return b''.join(out)


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Tds).serve_forever()
