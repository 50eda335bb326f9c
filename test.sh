#!/usr/bin/env bash
# Builds everything, starts the service with start.sh, runs the tests against it and stops it.
set -e
cd "$(dirname "$0")"
export OCR_PORT=${OCR_PORT:-8080} OCR_RUN=${OCR_RUN:-/tmp/ocr-web}
dotnet build tests
gcc -shared -fPIC -O2 -o OCRWebService/bin/libChCardOCR.so stubs/ChCardOCR/ChCardOCR.c \
    $(pkg-config --cflags --libs tesseract lept)
mkdir -p "$OCR_RUN"
setsid bash start.sh > "$OCR_RUN/start.log" 2>&1 &
trap "kill -- -$! 2>/dev/null" EXIT
for i in $(seq 60); do curl -sfo /dev/null "http://127.0.0.1:$OCR_PORT/Service.svc/TestService/up" && break; sleep 1; done
dotnet test tests --no-build
