#!/usr/bin/env python3
"""Sends one command with tagged values to the service on 127.0.0.1:4407 and prints the reply.
Usage: client.py COMMAND [i:INT] [b:0|1] [s:TEXT] [l:LONG] ...   e.g. client.py 1 (checkToolStatus)
COMMAND is a dsclient_commands number: their order from 1 (checkToolStatus) to 26 (StartSync)."""
import socket, struct, sys

FMT = {1: "<i", 2: "<?", 4: "<q"}  # tag: 1 int, 2 bool, 3 zero-terminated string, 4 long; 127 ends
TAG = {"i": 1, "b": 2, "l": 4}

def request(cmd, values):
    msg = struct.pack("<h", cmd)
    for v in values:
        kind, text = v.split(":", 1)
        if kind == "s":
            msg += struct.pack("<h", 3) + text.encode("latin-1") + b"\0"
        else:
            msg += struct.pack("<h", TAG[kind]) + struct.pack(FMT[TAG[kind]], int(text))
    return msg + struct.pack("<h", 127)

def decode(data):
    status, = struct.unpack_from("<h", data)
    i, values = 2, []
    while True:
        tag, = struct.unpack_from("<h", data, i)
        i += 2
        if tag == 127:
            return status, values
        if tag == 3:
            end = data.index(b"\0", i)
            values.append(data[i:end].decode("latin-1"))
            i = end + 1
        else:
            values.append(struct.unpack_from(FMT[tag], data, i)[0])
            i += struct.calcsize(FMT[tag])

with socket.create_connection(("127.0.0.1", 4407)) as s:
    s.sendall(request(int(sys.argv[1]), sys.argv[2:]))
    data = b""
    while True:
        data += s.recv(1024) or sys.exit("connection closed")
        try:
            status, values = decode(data)
            break
        except (struct.error, ValueError):
            pass
print("success" if status == 0 else "error", *map(repr, values))
