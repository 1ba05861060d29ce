#!/usr/bin/env bash
# Starts the desktop app against the stand-in server (stubs/Server):
#   builds both, starts the server, puts the server's appsettings.json beside the app, and runs the
#   app; where the system's glibc is older than 2.38 (Photino's native part needs 2.38 and WebKitGTK
#   4.1), inside a Debian 13 root made once with debootstrap and entered with proot; where there is
#   no DISPLAY, on an Xvfb screen.
# Settings (environment):
#   TRIXIE_ROOT       where the Debian 13 root is (made when missing; default /opt/trixie-root)
#   STUB_SERVER_LOG   the server's log (default /tmp/stub-server.log)
#   XVFB_SCREEN       size of the Xvfb screen (default 1920x1080x24)
set -euo pipefail

REPO="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
APP_PROJECT="$REPO/Blazor.UI.LinuxDesktop/Blazor.UI.LinuxDesktop.csproj"
APP_DIR="$REPO/Blazor.UI.LinuxDesktop/bin/Debug/net10.0"
APP_DLL="Blazor.UI.LinuxDesktop.dll"
SERVER_DIR="$REPO/stubs/Server"
TRIXIE_ROOT="${TRIXIE_ROOT:-/opt/trixie-root}"
STUB_SERVER_LOG="${STUB_SERVER_LOG:-/tmp/stub-server.log}"
XVFB_SCREEN="${XVFB_SCREEN:-1920x1080x24}"

# What this script starts (app, server, Xvfb) ends with it, the last started first.
started_pids=()
cleanup() {
    local i
    for ((i = ${#started_pids[@]} - 1; i >= 0; i--)); do
        kill "${started_pids[$i]}" 2>/dev/null || true
    done
}
trap cleanup EXIT
trap 'exit 130' INT TERM

apt_updated=""
# Installs the Debian packages whose command is missing: ensure_packages COMMAND PACKAGE ...
ensure_packages() {
    local command="$1"; shift
    command -v "$command" >/dev/null 2>&1 && return 0
    if [ -z "$apt_updated" ]; then
        apt-get update -qq
        apt_updated=1
    fi
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "$@" >/dev/null
}

glibc_older_than_2_38() {
    local version
    version="$(ldd --version 2>/dev/null | head -n1 | grep -oE '[0-9]+\.[0-9]+$' || echo 0.0)"
    [ "$(printf '%s\n2.38\n' "$version" | sort -V | head -n1)" != "2.38" ]
}

# The components' utility classes get their stylesheet from the Tailwind CSS command line (npm,
# Styles/package.json), made before the build so that the library serves it; the sky atlas viewer
# (aladin-lite, from the same package.json) is put where the library serves it too.
ensure_packages npm npm
echo "Making the stylesheet..."
npm install --prefix "$REPO/Blazor.UI.RCL/Styles" --no-audit --no-fund --silent
"$REPO/Blazor.UI.RCL/Styles/node_modules/.bin/tailwindcss" -i "$REPO/Blazor.UI.RCL/Styles/app.css" \
    -o "$REPO/Blazor.UI.RCL/wwwroot/css/app.css" --minify
install -D -m 644 "$REPO/Blazor.UI.RCL/Styles/node_modules/aladin-lite/dist/aladin.js" \
    "$REPO/Blazor.UI.RCL/wwwroot/lib/aladin-lite/aladin.js"

echo "Building the stand-in server and the app..."
dotnet build "$SERVER_DIR/Server.csproj" -v q -nologo -clp:ErrorsOnly
dotnet build "$APP_PROJECT" -v q -nologo -clp:ErrorsOnly

ensure_packages curl curl
server_health() {
    curl -sf --cacert "$SERVER_DIR/certs/stub-server.crt" https://127.0.0.1:7443/stub/health >/dev/null 2>&1
}
if server_health; then
    echo "The stand-in server is already running."
else
    echo "Starting the stand-in server (log: $STUB_SERVER_LOG)..."
    (cd "$SERVER_DIR" && exec dotnet bin/Debug/net10.0/StubServer.dll --Store:SeedFile seed.example.json) >"$STUB_SERVER_LOG" 2>&1 &
    server_pid=$!
    started_pids+=("$server_pid")
    for _ in $(seq 1 120); do
        server_health && break
        kill -0 "$server_pid" 2>/dev/null || { echo "The stand-in server stopped; see $STUB_SERVER_LOG" >&2; exit 1; }
        sleep 1
    done
    server_health || { echo "The stand-in server did not answer; see $STUB_SERVER_LOG" >&2; exit 1; }
fi

# The app reads appsettings.json beside itself; this one points it at the stand-in server, whose
# certificate the CA bundle makes trusted. stubs/ first on PATH puts the stand-in xdg-open (the
# browser of the sign-in) in place.
cp "$SERVER_DIR/appsettings.json" "$APP_DIR/"
export SSL_CERT_FILE="$SERVER_DIR/certs/ca-bundle.crt"
export STUB_SERVER_CA="$SERVER_DIR/certs/stub-server.crt"
export PATH="$REPO/stubs:$PATH"

run_in_root=""
if glibc_older_than_2_38; then
    run_in_root=1
    # The root's WebKitGTK lies in the machine's own multiarch directory (x86_64-linux-gnu,
    # aarch64-linux-gnu, ...).
    ensure_packages dpkg-architecture dpkg-dev
    webkit_library="$TRIXIE_ROOT/usr/lib/$(dpkg-architecture -qDEB_HOST_MULTIARCH)/libwebkit2gtk-4.1.so.0"
    if [ ! -e "$webkit_library" ]; then
        ensure_packages debootstrap debootstrap
        echo "Making the Debian 13 root in $TRIXIE_ROOT (once; this takes a while)..."
        # Some desktop packages fail to configure here and debootstrap then exits non-zero, yet
        # the libraries are unpacked and enough: the library decides, not the exit status. The
        # sign-in's xdg-open stand-in needs python3's whole standard library (html, http).
        debootstrap --variant=minbase \
            --include=libwebkit2gtk-4.1-0,libnotify4,dbus-user-session,python3,ca-certificates,libgl1-mesa-dri,libegl-mesa0 \
            trixie "$TRIXIE_ROOT" || true
        if [ ! -e "$webkit_library" ]; then
            echo "The Debian 13 root in $TRIXIE_ROOT has no WebKitGTK 4.1." >&2
            exit 1
        fi
    fi
    ensure_packages proot proot
fi

if [ -z "${DISPLAY:-}" ]; then
    ensure_packages Xvfb xvfb
    display=99
    while [ -e "/tmp/.X11-unix/X$display" ] || [ -e "/tmp/.X$display-lock" ]; do
        display=$((display + 1))
    done
    Xvfb ":$display" -screen 0 "$XVFB_SCREEN" -nolisten tcp >/tmp/xvfb-$display.log 2>&1 &
    started_pids+=("$!")
    for _ in $(seq 1 50); do
        [ -e "/tmp/.X11-unix/X$display" ] && break
        sleep 0.2
    done
    export DISPLAY=":$display"
    echo "Xvfb runs on DISPLAY=$DISPLAY."
fi

DOTNET_ROOT="${DOTNET_ROOT:-$(dirname "$(readlink -f "$(command -v dotnet)")")}"
echo "Starting the app..."
if [ -n "$run_in_root" ]; then
    proot -R "$TRIXIE_ROOT" -b "$DOTNET_ROOT" -b "$REPO" -w "$APP_DIR" "$DOTNET_ROOT/dotnet" "$APP_DLL" &
else
    (cd "$APP_DIR" && exec dotnet "$APP_DLL") &
fi
app_pid=$!
started_pids+=("$app_pid")
# Closing the window ends the app, and then the script with the app's exit code.
wait "$app_pid"
