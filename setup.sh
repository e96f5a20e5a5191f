#!/usr/bin/env bash
# Installs what the project needs on a new machine (Debian packages; NuGet packages come with the
# build), builds everything, native stand-ins included, and puts the native unroll stand-in where
# the plug-in looks for it (CommonApplicationData is /usr/share under Mono).
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for package in mono-complete libgdiplus xvfb; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
dotnet build CurveTools.slnx
mkdir -p /usr/share/LormeMex
cp stubs/native/bin/nativeUnrollRh.dll /usr/share/LormeMex/
