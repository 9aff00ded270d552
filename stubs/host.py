#!/usr/bin/env python3
"""Stand-in for cvtcore's host, the desktop program (not rebuilt): it serves the pipe that
libpipeipc.so connects to, starts `cvtcore.exe <pipe-name> 1` as the host starts a worker,
answers get_task with each task file in turn (task_id 1, 2, ... unless the file has one), then
with cmd "none", answers every other message with {"result": 1, "info": ""}, prints every
message it receives, and ends after exit with cvtcore's exit code.

usage: host.py [--exe PATH/cvtcore.exe] task.json [task.json ...]
"""
import json
import os
import socket
import struct
import subprocess
import sys


def read_exact(conn, size):
    data = b""
    while len(data) < size:
        chunk = conn.recv(size - len(data))
        if not chunk:
            return None
        data += chunk
    return data


def main(argv):
    exe = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "bin", "Debug", "net48", "cvtcore.exe")
    if len(argv) > 1 and argv[0] == "--exe":
        exe, argv = argv[1], argv[2:]
    tasks = []
    for number, path in enumerate(argv, 1):
        with open(path, encoding="utf-8") as f:
            task = json.load(f)
        task.setdefault("task_id", number)
        tasks.append(task)

    name = "cvtcore_host_%d" % os.getpid()
    sock_path = "/tmp/%s.sock" % name
    server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
    server.bind(sock_path)
    server.listen(1)
    worker = subprocess.Popen(["mono", exe, name, "1"])
    server.settimeout(60)
    try:
        conn, _ = server.accept()
        while True:
            head = read_exact(conn, 4)
            if head is None:
                break
            message = read_exact(conn, struct.unpack("<I", head)[0]).decode("utf-8")
            print(message, flush=True)
            cmd = json.loads(message).get("cmd")
            if cmd == "get_task":
                reply = tasks.pop(0) if tasks else {"cmd": "none"}
            else:
                reply = {"result": 1, "info": ""}
            data = json.dumps(reply, ensure_ascii=False).encode("utf-8")
            conn.sendall(struct.pack("<I", len(data)) + data)
            if cmd == "exit":
                break
    finally:
        server.close()
        os.unlink(sock_path)
    return worker.wait()


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
