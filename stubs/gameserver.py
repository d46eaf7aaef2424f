# Stand-in main game server for README's start: to each client it sends one ShowText command (opcode 1001, a JSON text
# payload) in SocketClient's frames: int32 LE length of the rest, int16 LE opcode, int32 LE id, payload.
import json, socket, struct, sys

port = int(sys.argv[1]) if len(sys.argv) > 1 else 18090
payload = json.dumps({"text": "hello from the game server", "items": [1, 2]}, separators=(",", ":")).encode()
with socket.create_server(("127.0.0.1", port)) as server:
    while True:
        connection, _ = server.accept()
        with connection:
            connection.sendall(struct.pack("<ihi", 6 + len(payload), 1001, 1) + payload)
            while connection.recv(4096):
                pass
