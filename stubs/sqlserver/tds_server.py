#!/usr/bin/env python3
"""Stand-in for SQL Server: a small TDS 7.4 server over SQLite, for running UpgradeTool here.

No SQL Server runs on this machine, so System.Data.SqlClient talks to this instead, unchanged.
Usage: tds_server.py PORT USER PASSWORD   (listens on 127.0.0.1:PORT)

It does what the tool's calls need and no more: PRELOGIN without TLS (encryption "not supported"),
LOGIN7 that checks the one user and password (else SQL Server's error 18456), and SQL batches run by
sqlite3. Each database name is its own in-memory SQLite store for the life of the process. A query's
rows come back as a result set, a statement's error as an ERROR token with SQLite's message. T-SQL
that SQLite doesn't know fails with SQLite's message.
"""
import socketserver
import sqlite3
import struct
import sys
import threading

DATABASES = {}
LOCK = threading.Lock()
PACKET = 4096


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def done(status, count=0, command=0xC1):
    return struct.pack("<BHHQ", 0xFD, status, command, count)


def error(number, state, level, message):
    body = struct.pack("<iBB", number, state, level) + us_varchar(message) + b_varchar("tds_server") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body


def result_set(cursor, rows):
    columns = []
    for index, column in enumerate(cursor.description):
        values = [row[index] for row in rows if row[index] is not None]
        kind = "int" if all(isinstance(v, int) for v in values) else "float" if all(isinstance(v, (int, float)) for v in values) else "text"
        columns.append((column[0], kind))
    meta = struct.pack("<BH", 0x81, len(columns))
    for name, kind in columns:
        meta += struct.pack("<IH", 0, 0x01)
        meta += {"int": b"\x26\x08", "float": b"\x6D\x08"}.get(kind, b"\xE7\x40\x1F" + b"\x09\x04\xD0\x00\x34")
        meta += b_varchar(name)
    data = b""
    for row in rows:
        data += b"\xD1"
        for value, (name, kind) in zip(row, columns):
            if value is None:
                data += b"\xFF\xFF" if kind == "text" else b"\x00"
            elif kind == "int":
                data += b"\x08" + struct.pack("<q", value)
            elif kind == "float":
                data += b"\x08" + struct.pack("<d", value)
            else:
                text = str(value).encode("utf-16-le")
                data += struct.pack("<H", len(text)) + text
    return meta + data


def statements(sql):
    pending = ""
    for piece in sql.split(";"):
        pending += piece + ";"
        if sqlite3.complete_statement(pending):
            yield pending
            pending = ""
    if pending[:-1].strip():
        yield pending[:-1]


class Handler(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, data = None, b""
        while True:
            header = self.read_exactly(8)
            if not header:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            data += self.read_exactly(length - 8)
            if status & 0x01:
                return kind, data

    def read_exactly(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                return b""
            data += chunk
        return data

    def send_message(self, payload):
        chunks = [payload[i:i + PACKET - 8] for i in range(0, len(payload), PACKET - 8)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            status = 0x01 if number == len(chunks) else 0x00
            self.request.sendall(struct.pack(">BBHHBB", 0x04, status, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def handle(self):
        database = None
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            if kind == 0x12:
                options = [(0, b"\x0F\x00\x07\xD0\x00\x00"), (1, b"\x02"), (2, b"\x00"), (4, b"\x00")]
                offset, head, body = 5 * len(options) + 1, b"", b""
                for token, value in options:
                    head += struct.pack(">BHH", token, offset + len(body), len(value))
                    body += value
                self.send_message(head + b"\xFF" + body)
            elif kind == 0x10:
                database = self.login(data)
            elif kind == 0x01 and database is not None:
                self.send_message(self.batch(database, data[struct.unpack("<I", data[:4])[0]:].decode("utf-16-le")))
            elif kind == 0x06:
                self.send_message(done(0x20))
            else:
                self.send_message(done(0x00))

    def login(self, data):
        def field(position):
            offset, length = struct.unpack("<HH", data[position:position + 4])
            return data[offset:offset + 2 * length]
        user = field(40).decode("utf-16-le")
        password = bytes(((b ^ 0xA5) >> 4) | (((b ^ 0xA5) & 0x0F) << 4) for b in field(44)).decode("utf-16-le")
        database = field(68).decode("utf-16-le") or "master"
        if (user, password) != (USER, PASSWORD):
            self.send_message(error(18456, 1, 14, "Login failed for user '%s'." % user) + done(0x02))
            return None
        env = b"\x01" + b_varchar(database) + b_varchar("master")
        ack = b"\x01" + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("tds_server") + bytes([15, 0, 0, 0])
        self.send_message(struct.pack("<BH", 0xE3, len(env)) + env + struct.pack("<BH", 0xAD, len(ack)) + ack + done(0x00))
        return database

    def batch(self, database, sql):
        with LOCK:
            connection = DATABASES.setdefault(database, sqlite3.connect(":memory:", isolation_level=None, check_same_thread=False))
            replies = []
            for statement in statements(sql):
                try:
                    cursor = connection.execute(statement)
                except sqlite3.Error as exc:
                    replies.append((error(50000, 1, 16, str(exc)), 0x02, 0, 0xC1))
                    break
                rows = cursor.fetchall() if cursor.description else None
                if rows is None:
                    replies.append((b"", 0x10 if cursor.rowcount >= 0 else 0x00, max(cursor.rowcount, 0), 0xC5))
                else:
                    replies.append((result_set(cursor, rows), 0x10, len(rows), 0xC1))
        replies = replies or [(b"", 0x00, 0, 0xC1)]
        last = len(replies) - 1
        return b"".join(body + done(status | (0x01 if index < last else 0), count, command) for index, (body, status, count, command) in enumerate(replies))

if __name__ == "__main__":
    PORT, USER, PASSWORD = int(sys.argv[1]), sys.argv[2], sys.argv[3]
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", PORT), Handler)
    print("listening on 127.0.0.1:%d" % PORT, flush=True)
    server.serve_forever()
