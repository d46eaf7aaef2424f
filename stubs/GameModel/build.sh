#!/bin/bash
# Builds the stand-in hot-fix module, packs it into the bundle that ResourceConstant.gameResourceName names
# (stubs/server/AssetBundles/gamemodel.ab, one entry "gamemodel" holding the module's bytes), then writes the
# resource list of every file under stubs/server/AssetBundles (RemoteResourceList.zip, lines name,md5,length)
# and its MD5 (ResourceListMD5.txt), as CheckUpdate and ResourceMap read them.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
bundles="$here/../server/AssetBundles"
out="$(mktemp -d)"
dotnet build "$here/GameModel.csproj" -c Release -o "$out" -nologo -v q
mkdir -p "$bundles"
python3 - "$out/GameModel.dll" "$bundles" <<'PY'
import hashlib, os, sys, zipfile

def pack(path, name, data):
    with zipfile.ZipFile(path, "w", zipfile.ZIP_DEFLATED) as z:
        z.writestr(zipfile.ZipInfo(name, (2020, 1, 1, 0, 0, 0)), data, zipfile.ZIP_DEFLATED)

module, bundles = sys.argv[1], sys.argv[2]
pack(os.path.join(bundles, "gamemodel.ab"), "gamemodel", open(module, "rb").read())
lines = []
for root, dirs, files in os.walk(bundles):
    for f in sorted(files):
        name = os.path.relpath(os.path.join(root, f), bundles).replace(os.sep, "/")
        if name not in ("RemoteResourceList.zip", "ResourceListMD5.txt"):
            data = open(os.path.join(bundles, name), "rb").read()
            lines.append("%s,%s,%d" % (name, hashlib.md5(data).hexdigest(), len(data)))
text = "\n".join(sorted(lines)).encode("utf-8")
pack(os.path.join(bundles, "RemoteResourceList.zip"), "RemoteResourceList.txt", text)
open(os.path.join(bundles, "ResourceListMD5.txt"), "w").write(hashlib.md5(text).hexdigest())
PY
rm -rf "$out"
echo "module packed into $bundles/gamemodel.ab"
